/*
 * Settings type that SettingsFactory loads and exposes; it declares no members.
 */
using ModHelper;

namespace forest_mod.Helpers
{
    public class SettingsData
    {
    }
}
