/*
 * Spawns a number of armed guards near the player and attaches them to the player's side. The
 * guard model depends on which story character is being played, with a rare chance of hens
 * instead. Each guard is added to the player's ped group, or, when that does not raise the group's
 * member count, given the player's relationship group. A rifle is handed out on a short timer
 * afterwards.
 */
using System.Collections.Generic;
using ModHelper;
using GTA;
using GTA.Native;

namespace InteractiveGTA5.Events
{
    public class BodyGuards : IStoryModeConsoleCommand
    {
        public string Id => "bodyguards";

        public bool Execute(IEnumerable<string> args)
        {
            var argsEnumerator = args?.GetEnumerator();
            // A single optional argument, the guard count, defaulting to 4.
            int count = HelperServices.inst.commandArgsReader.ReadInt(argsEnumerator, 4);
            ActivateBodyGuards(count);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        void ActivateBodyGuards(int count)
        {
            Ped player = GTA.Game.Player.Character;

            PedHash guardPedHash;
            // The model follows the current player character; any other player model gets the same
            // model as Trevor.
            if (player.Model == PedHash.Trevor)
            {
                guardPedHash = (PedHash)GTA.Game.GenerateHash("a_m_o_acult_02");
            }
            else if (player.Model == PedHash.Franklin)
            {
                guardPedHash = (PedHash)GTA.Game.GenerateHash("g_m_y_famdnf_01");
            }
            else if (player.Model == PedHash.Michael)
            {
                guardPedHash = (PedHash)GTA.Game.GenerateHash("s_m_y_clubbar_01");
            }
            else
            {
                guardPedHash = (PedHash)GTA.Game.GenerateHash("a_m_o_acult_02");
            }

            // Exactly one value out of 0–99 matches, so about 1 in 100 commands spawn hens
            // instead.
            if (Tools.rnd.Next(0, 100) == 13)
            {
                guardPedHash = PedHash.Hen;
            }

            Tools.Log($"chose ped guard with model: {guardPedHash}");

            for (int i = 0; i < count; i++)
            {
                // Tries a second time if the first spawn returns null; after two failures this
                // guard is skipped.
                Ped spawned = HelperPeds.SpawnPed(guardPedHash, 3f, 4f, 0f, true, true);

                if (spawned == null)
                {
                    spawned = HelperPeds.SpawnPed(guardPedHash, 3f, 4f, 0f, true, true);
                }

                if (spawned == null)
                {
                    Tools.LogError($"can't create ped guard with model: {guardPedHash}");
                    continue;
                }

                spawned.NeverLeavesGroup = true;
                spawned.IsExplosionProof = true;

                spawned.Task.ClearAllImmediately();

                PedGroup playerGroup = player.PedGroup;
                // The member count is taken before and after the add. For example, a group of 2
                // that is still 2 afterwards means the add failed or there was no group, since a
                // null group reads as 0 both times.
                int playerMemberCount = playerGroup?.MemberCount ?? 0;
                int spawnedMemberCount;

                try
                {
                    playerGroup?.Add(spawned, false);
                    Tools.LogInfo($"{playerGroup == null}");
                }
                catch (System.Exception ex)
                {
                    Tools.Log($"can't set group for spawned guard: {ex}");
                }

                spawnedMemberCount = playerGroup?.MemberCount ?? 0;

                // The fallback puts the guard in the player's relationship group and sets the
                // relationship between the groups in both directions.
                if (playerMemberCount == spawnedMemberCount)
                {
                    try
                    {
                        spawned.RelationshipGroup = player.RelationshipGroup;

                        Function.Call(Hash.SET_RELATIONSHIP_BETWEEN_GROUPS, 0, spawned.RelationshipGroup, player.RelationshipGroup);
                        Function.Call(Hash.SET_RELATIONSHIP_BETWEEN_GROUPS, 0, player.RelationshipGroup, spawned.RelationshipGroup);
                    }
                    catch (System.Exception ex2)
                    {
                        Tools.Log($"can't set group relationship for spawned guard: {ex2}");
                    }
                }

                Function.Call(Hash.SET_PED_COMBAT_ABILITY, spawned, 100);

                // Arming is deferred to a timer task instead of done inline.
                RunGiveWeaponTask(spawned);
            }
        }

        /// <summary>
        /// Picks a random rifle and, after a 0.01-second timer, gives it with 300 ammo and selects
        /// it. The guard is set not to drop the weapon on death and not to switch weapons.
        /// </summary>
        void RunGiveWeaponTask(Ped spawned)
        {
            int weaponRnd = Tools.rnd.Next(HelperWeapons.WeaponsRifles.Length);
            WeaponHash weaponHash = HelperWeapons.WeaponsRifles[weaponRnd];
            HelperServices.inst.scheduleManager.NewTimerTask(new TimerTaskData()
            {
                durationInSec = 0.01f,
                finishAction = () =>
                {
                    spawned.DropsEquippedWeaponOnDeath = false;
                    spawned.CanSwitchWeapons = false;

                    Weapon weapon = spawned.Weapons.Give(weaponHash, 300, true, true);
                    spawned.Weapons.Select(weapon);
                }
            }, false);
        }
    }
}
