// Stand-in for Steamworks (Steam's P2P send types and ids), not the library: only what the older brivavel
// folders name, as plain types.
namespace Steamworks
{
    public enum EP2PSend { k_EP2PSendReliable = 2 }

    public struct CSteamID
    {
        public ulong Id;
    }
}
