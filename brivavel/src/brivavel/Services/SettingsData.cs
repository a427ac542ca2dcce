/*
 * Mod settings; applyEffectsToAll defaults to true, which makes host-forwarded events target every
 * client.
 */
namespace brivavel.Services
{
    public sealed class SettingsData
    {
        public bool applyEffectsToAll = true;
    }
}
