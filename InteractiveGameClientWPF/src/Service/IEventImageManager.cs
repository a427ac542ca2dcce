/*
 * Returns a BitmapImage for an event id through one synchronous call.
 */
using System.Windows.Media.Imaging;

namespace InteractiveGameClientWPF.Service
{
	public interface IEventImageManager
	{
		BitmapImage GetImage(string eventID);
	}
}
