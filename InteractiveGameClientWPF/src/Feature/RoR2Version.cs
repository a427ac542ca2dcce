/*
 * Two-member enum: standalone = 0 and bep_in_ex = 1.
 */
namespace InteractiveGameClientWPF.Feature
{
    public enum RoR2Version
    {
        standalone,
        bep_in_ex
    }
}
