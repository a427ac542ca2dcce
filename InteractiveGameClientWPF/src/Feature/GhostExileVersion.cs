/*
 * Enum with one member, official, whose underlying value is 0.
 */
namespace InteractiveGameClientWPF.Feature
{
    public enum GhostExileVersion
    {
        official
    }
}
