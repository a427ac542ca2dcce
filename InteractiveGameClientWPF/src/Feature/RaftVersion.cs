/*
 * Two-member enum: doorstop = 0 and mod_loader = 1.
 */
namespace InteractiveGameClientWPF.Feature
{
    public enum RaftVersion
    {
        doorstop,
        mod_loader
    }
}
