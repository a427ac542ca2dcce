/*
 * Three survival members, numbered 0 to 2 in declaration order, so inserting a member shifts the
 * later values.
 */
namespace InteractiveGameClientWPF.Feature
{
    public enum HytaleVersion
    {
        survival_curseforge, 
        survival_standalone, 
        survival_dedicated_server
    }
}
