namespace brivavel.Helper
{
    /// <summary>
    /// Defaults used whenever no provider is set or the provider throws.
    /// </summary>
    public class SettingsData
    {
        public bool isAllPlayers = true;
        public float savedResolve;

        /// <summary>
        /// Resolve added to the player's own (Patch/PlayerActualResolve.cs).
        /// </summary>
        public float GetCurrentSavedResolve() => savedResolve;
    }
}
