/*
 * Forwards the injected start call directly to Preloader.Main, which does all setup.
 */
using ModLoader;

namespace Doorstop
{
	internal class Entrypoint
	{
		public static void Start()
		{
			Preloader.Main();
		}
	}
}
