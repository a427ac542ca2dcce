/*
 * Six members, from v2_0_20 = 0 to v2_3_1 = 5, in declaration order.
 */
namespace InteractiveGameClientWPF.Feature
{
	public enum SkyrimVersion
	{
		v2_0_20,
		v2_2_2,
        v2_2_5,
        v2_2_6,
		v2_3_0,
		v2_3_1,
	}
}
