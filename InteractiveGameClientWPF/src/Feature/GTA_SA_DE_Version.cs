/*
 * Enum with one member, gta_sa, whose underlying value is 0.
 */
namespace InteractiveGameClientWPF.Feature
{
	public enum GTA_SA_DE_Version
	{
        gta_sa
    }
}
