/*
 * Two-member enum: standalone = 0 and mod_loader = 1, in declaration order.
 */
namespace InteractiveGameClientWPF.Feature
{
    public enum Hades2Version
    {
        standalone,
        mod_loader
    }
}
