/*
 * Two-member enum: curseforge = 0 and standalone = 1.
 */
namespace InteractiveGameClientWPF.Feature
{
	public enum MinecraftFabricVersion
	{
		curseforge,
		standalone
	}
}
