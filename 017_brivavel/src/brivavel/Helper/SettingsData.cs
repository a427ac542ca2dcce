namespace brivavel.Helper
{
    /// <summary>
    /// Defaults used whenever no provider is set or the provider throws.
    /// </summary>
    public class SettingsData
    {
        public bool isAllPlayers = true;
    }
}
