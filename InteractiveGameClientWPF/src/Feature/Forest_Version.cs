/*
 * Declares two enums: Forest2Version with one member, and ForestVersion with client = 0 and
 * dedicated_server = 1.
 */
namespace InteractiveGameClientWPF.Feature
{
    public enum Forest2Version
    {
        client_bep_in_ex
    }
    public enum ForestVersion
    {
        client,
        dedicated_server
    }
}
