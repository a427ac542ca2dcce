/*
 * Identifiers for the supported games; GameNamesMethods gives every member except is_empty a
 * display name.
 */
namespace HelperIO
{
    public enum GameNames
    {
        /// <summary>
        /// Values are implicit by position, so inserting a member renumbers every member after it.
        /// </summary>
        doom_eternal,
        gta_sa_de,
        gta5_modes,
        zomboid,
        sbgolf,
        pratfall,
        hytale,
        ghost_exile,
        peak,
        repo,
        ugc,
        jumpscare,
        hades2,
        minecraft,
        mc_fabric,
        eldenring,
        stalker_anom,
        valheim,
        skyrim,
        forest2,
        forest,
        witcher3,
        dst,
        gta5_challenge,
        gta5,
        raft,
        greenhell,
        dota2,
        ror2,
        hades,
        rl2,
        etg,
        gta_sa,
        is_empty,
    }
}
