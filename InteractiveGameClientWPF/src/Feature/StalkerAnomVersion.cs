/*
 * Two-member enum: v1_5_1 = 0 and v1_5_2 = 1.
 */
namespace InteractiveGameClientWPF.Feature
{
    public enum StalkerAnomVersion
    {
        v1_5_1,
        v1_5_2
    }
}
