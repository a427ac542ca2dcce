/*
 * Enum with one member, road_with_vehicles, whose underlying value is 0.
 */
namespace InteractiveGameClientWPF.Feature
{
	public enum GTA5_Challenge_Version
	{
		road_with_vehicles
    }
}
