/*
 * Two-member enum: standalone = 0 and bep_in_ex = 1.
 */
namespace InteractiveGameClientWPF.Feature
{
    public enum PeakVersion
    {
        standalone,
        bep_in_ex
    }
}
