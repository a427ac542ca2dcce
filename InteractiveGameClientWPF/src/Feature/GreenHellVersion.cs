/*
 * Two-member enum: doorstop = 0 and mod_loader = 1, in declaration order.
 */
namespace InteractiveGameClientWPF.Feature
{
    public enum GreenHellVersion
    {
        doorstop,
        mod_loader
    }
}
