/*
 * Two-member enum whose values are 0 and 1 in declaration order, so reordering the members changes
 * their numbers.
 */
namespace InteractiveGameClientWPF.Feature
{
	public enum EldenRingVersion
	{
        elden_ring_v1d10,
        elden_ring_seamless
	}
}
