/*
 * Grants timed god mode to the local player, with a floating shield effect and constant healing,
 * or broadcasts the duration in a ZPackage through the bft_GodMod routed RPC in all-players mode.
 * CreateGodModTimer switches god mode on and spawns the shield through CreateNewGodShieldTask when
 * none is scheduled. It then schedules jobs on GameProxy.ScheduleManager: a zero-period task that
 * keeps the shield at the player, a half-second heal task, and a timer whose finish action undoes
 * everything. effectBody is the state these jobs share, and DeleteTransformBody is the only place
 * that clears it.
 */
using ModHelper;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace valheim_mod.Commands
{
    public class GodMod : ModHelper.Interfaces.IConsoleCommand
    {
        private const string constID = "god_mod";
        private Transform effectBody = null;
        public static GodMod sharedInstance;

        public string Id
        {
            get
            {
                return GodMod.constID;
            }
        }

        public GodMod()
        {
            GodMod.sharedInstance = this;
        }

        public bool Execute(IEnumerable<string> args)
        {
            IEnumerator<string> enumerator = args?.GetEnumerator();
            // The argument is a duration in milliseconds. It defaults to 10000 (10 seconds) and is
            // validated to the range 0 to 500000.
            int @int = CommandsArgsReader.ReadInt(enumerator, 10000);
            if (!InteractiveMod.Settings.isAllPlayers)
            {
                CreateGodModTimer(@int);
            }
            else
            {
                ZPackage z = new ZPackage();
                // A receiver must read one int from this package to get the same millisecond
                // duration.
                z.Write(@int);
                ZRoutedRpc.instance.InvokeRoutedRPC(0L, "bft_GodMod", new object[]
                {
                    z
                });
            }
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return CommandsValidator.IsValidInt(args?.GetEnumerator(), 0, 500000, false);
        }

        public static void SetGodMod(Player player, bool isGod)
        {
            try
            {
                if (player == null)
                {
                    LoggerFactory.Logger.Log("TurnOnGodMod error: null player");
                }
                else
                {
                    player.SetGodMode(isGod);
                }
            }
            catch (Exception ex)
            {
                LoggerFactory.Logger.Log(string.Format("TurnOnGodMod error: {0}", ex));
            }
        }

        private void DeleteTransformBody()
        {
            // The field is cleared even when no ZNetScene exists to destroy the object, so later
            // calls never touch a stale reference.
            if (this.effectBody != null)
            {
                if (ZNetScene.instance != null)
                {
                    ZNetScene.instance.Destroy(this.effectBody.gameObject);
                }
                this.effectBody = null;
            }
        }

        private void CreateNewGodShieldTask(GameObject prefabFx)
        {
            // Removing any earlier shield first keeps at most one effect tied to effectBody.
            this.DeleteTransformBody();
            // The follow delegate captures this offset, so the shield stays 0.85 units above the
            // player's position for as long as the task runs.
            Vector3 offset = Vector3.up * 0.85f;
            GameObject gameObject = CustomSpawner.SpawnSingleObject(prefabFx, GameProxy.CurrentPlayer.transform.position + offset);
            if (gameObject == null)
            {
                LoggerFactory.Logger.Log("Missing fx gameobject vfx_GoblinShield");
                return;
            }
            this.effectBody = gameObject.GetComponent<Transform>();
            if (this.effectBody == null)
            {
                LoggerFactory.Logger.Log("Missing fx object body vfx_GoblinShield");
                if (ZNetScene.instance != null)
                {
                    ZNetScene.instance.Destroy(gameObject);
                }
                return;
            }
            PeriodicTaskData ptd = new PeriodicTaskData
            {
                id = "god_mod",
                periodInSec = 0f,
                periodicAction = delegate ()
                {
                    // The task has a period of 0 seconds; this null check makes it do nothing once
                    // DeleteTransformBody has cleared the shield.
                    if (this.effectBody != null)
                    {
                        this.effectBody.position = GameProxy.CurrentPlayer.transform.position + offset;
                    }
                }
            };
            GameProxy.ScheduleManager.NewPeriodicTask(ptd, false);
        }

        public void CreateGodModTimer(int timer)
        {
            // The player is captured here, so the heal and finish delegates act on this player
            // even if CurrentPlayer changes later.
            Player player = GameProxy.CurrentPlayer;
            GodMod.SetGodMod(player, true);
            GameObject prefab = ZNetScene.instance.GetPrefab("vfx_GoblinShield");
            if (prefab == null)
            {
                LoggerFactory.Logger.Log("Missing fx object vfx_GoblinShield");
            }
            else
            {
                // The shield is spawned only when the schedule manager reports no task with id
                // god_mod, so a repeat call while one runs keeps the existing shield.
                if (!GameProxy.ScheduleManager.IsTaskExists("god_mod"))
                {
                    this.CreateNewGodShieldTask(prefab);
                }
            }
            // The duration converts milliseconds to seconds, so 10000 becomes 10f. When it ends,
            // god mode is turned off, both periodic tasks (shield follow and heal) are removed,
            // and the shield is destroyed.
            TimerTaskData ttd = new TimerTaskData
            {
                id = "god_mod",
                durationInSec = timer / 1000f,
                finishAction = delegate ()
                {
                    GodMod.SetGodMod(player, false);
                    GameProxy.ScheduleManager.RemovePeriodicTask("god_mod");
                    GameProxy.ScheduleManager.RemovePeriodicTask("god_mod_hp");
                    this.DeleteTransformBody();
                }
            };
            GameProxy.ScheduleManager.AppendTimerTask(ttd, false);
            // Heals the player to full maximum health every 0.5 seconds until the timer's finish
            // action removes god_mod_hp.
            PeriodicTaskData ptd = new PeriodicTaskData
            {
                id = "god_mod_hp",
                periodInSec = 0.5f,
                periodicAction = delegate ()
                {
                    player.Heal((float)player.GetMaxHealth(), true);
                }
            };
            GameProxy.ScheduleManager.NewPeriodicTask(ptd, false);
        }
    }
}
