/*
 * Two-member enum: doorstop = 0 and bepinex = 1.
 */
namespace InteractiveGameClientWPF.Feature
{
    public enum ValheimVersion
    {
        doorstop,
        bepinex
    }
}
