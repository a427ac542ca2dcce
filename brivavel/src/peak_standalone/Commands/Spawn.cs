/*
 * Console commands that spawn hazards near the local character and change that character through
 * afflictions, status values, physics impulses, input-triggered damage and timed periodic effects.
 * Spawns go through PhotonNetwork.Instantiate at a random point between a minimum and maximum
 * range from the character. The timed commands share a pattern: set IsActive, register a timer
 * under Id whose finish action clears IsActive and removes the periodic task registered under Id +
 * "_period", then register that periodic task. ForceEnd asks the schedule manager to finish the
 * timer at once. The Scoutmaster spawn uses its own timer id, Id + "_Scoutmaster".
 */
using ModHelper.Interfaces;
using ModHelperUnity.Utilities;
using Peak.Afflictions;
using peak_standalone.Commands.Base;
using peak_standalone.Commands.Interfaces;
using peak_standalone.Services;
using Photon.Pun;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace peak_standalone.Commands
{
    class SpawnEnemy : SyncLocalCommand, IInternalStandaloneCommand, IConsoleCommand, IForceEnd
    {
        public string Id => "spawn_enemy";

        /// <summary>
        /// True from the moment a Scoutmaster is spawned until its timer's finish action runs; the
        /// other spawn types never change it.
        /// </summary>
        public bool IsActive { get; private set; } = false;

        public bool Execute(IEnumerable<string> args)
        {
            // Arguments are positional: name, min range (0), max range (10), duration (30), count
            // (3). For "Tumbleweed 5 15 0 4" a duration has to be supplied before the count can be
            // reached, and it is then ignored; Bees reads duration and count but uses neither.
            var reader = ArgsReaderFactory.NewReader(args);
            var objName = reader.ReadString("");
            var minRange = reader.ReadFloat(0f);
            var maxRange = reader.ReadFloat(10f);
            var durationInSec = reader.ReadFloat(30f);
            var count = reader.ReadInt(3);

            switch(objName)
            {
                case "Tornado":
                    SpawnTornado(minRange, maxRange, durationInSec);
                    return true;
                case "Tumbleweed":
                    SpawnTumbleweed(minRange, maxRange, count);
                    return true;
                case "Bees":
                    SpawnBees(minRange, maxRange);
                    return true;
                case "Eruption":
                    SpawnEruption(minRange, maxRange, durationInSec);
                    return true;
                case "Scoutmaster":
                    SpawnScoutmaster(minRange, maxRange, durationInSec);
                    return true;
                // Any other name, the empty default included, is handed straight to
                // PhotonNetwork.Instantiate as a prefab name; the method still returns true.
                default:
                    SpawnDefaultEnemy(objName, minRange, maxRange);
                    Utils.logger.LogInfo("default enemy id: " + objName);
                    return true;
            }
        }

        /// <summary>
        /// This ends the Scoutmaster timer, which is registered as Id + "_Scoutmaster".
        /// </summary>
        public void ForceEnd()
        {
            ServiceProvider.inst.scheduleManager.FinishImmediatlyTimerTask(Id + "_Scoutmaster");
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            throw new NotImplementedException();
        }


        private void SpawnTornado(float minRange, float maxRange, float durationInSec)
        {
            var spawnPos = UnityMathUtils.FindRandomSpawnPointNearPosition(Character.localCharacter.Center, minRange, maxRange);
            var tornado = PhotonNetwork.Instantiate("Tornado", spawnPos, Quaternion.identity)
                .GetComponent<Tornado>();
            // Targeting the torso transform rather than the character root points the tornado at
            // the ragdoll's body part.
            tornado.target = Character.localCharacter.refs.ragdoll.partDict[BodypartType.Torso].transform;
            // Setting min and max to the same value fixes the tornado's lifetime at exactly the
            // requested duration.
            tornado.tornadoLifetimeMin = durationInSec;
            tornado.tornadoLifetimeMax = durationInSec;
        }

        private void SpawnTumbleweed(float minRange, float maxRange, int count)
        {
            var centerPos = Character.localCharacter.Center;
            // A count of 0 or less spawns nothing; each tumbleweed gets its own random point.
            for (int i = 0; i < count; i++)
            {
                // The angle range -180 to 180 covers the whole circle; the point is raised 3 units
                // on y and then added to centerPos when instantiating.
                var spawnPos = UnityMathUtils.GetRandomPointOnCircleInForward(centerPos, minRange, maxRange, -180f, 180f);
                spawnPos.y += 3f;

                PhotonNetwork.Instantiate("Tumbleweed", centerPos + spawnPos, Quaternion.identity);
            }
        }

        private void SpawnBees(float minRange, float maxRange)
        {
            var spawnPos = UnityMathUtils.FindRandomSpawnPointNearPosition(Character.localCharacter.Center, minRange, maxRange);
            var bees = PhotonNetwork.Instantiate("BeeSwarm", spawnPos, Quaternion.identity).GetComponent<BeeSwarm>();
            // AllBuffered keeps the angry call in Photon's buffer, so clients that join later also
            // receive it, not only those present now.
            bees.photonView.RPC("SetBeesAngryRPC", RpcTarget.AllBuffered, true);
        }

        private void SpawnEruption(float minRange, float maxRange, float durationInSec)
        {
            var spawnPos = UnityMathUtils.FindRandomSpawnPointNearPosition(Character.localCharacter.transform.position, minRange, maxRange);
            var eruptor = GameObject.FindAnyObjectByType<EruptionSpawner>();
            if(eruptor == null)
            {
                Utils.logger.LogWarn(Id + " can't find eruption spawner");
                return;
            }
        }

        private void SpawnScoutmaster(float minRange, float maxRange, float durationInSec)
        {
            var spawnPos = UnityMathUtils.FindRandomSpawnPointNearPosition(Character.localCharacter.Center, minRange, maxRange);
            // The spawned object is captured by the timer's finish action below, which destroys it
            // when the duration runs out.
            var obj = PhotonNetwork.Instantiate("Character_Scoutmaster", spawnPos, Quaternion.identity);
            var scoutmaster = obj.GetComponent<Scoutmaster>();
            scoutmaster.currentTarget = Character.localCharacter;

            // Set before the timer is registered so that IsActive already reads true while the
            // timer runs.
            IsActive = true;

            ServiceProvider.inst.scheduleManager.AppendTimerTask(new ModHelper.TimerTaskData
            {
                id = Id + "_Scoutmaster",
                durationInSec = durationInSec,
                finishAction = () =>
                {
                    IsActive = false;
                    // PhotonNetwork.Destroy removes the networked Scoutmaster for every client,
                    // not just this one.
                    PhotonNetwork.Destroy(obj);
                },
            }, true);
        }


        private void SpawnDefaultEnemy(string type, float minRange, float maxRange)
        {
            var spawnPos = UnityMathUtils.FindRandomSpawnPointNearPosition(Character.localCharacter.Center, minRange, maxRange);
            PhotonNetwork.Instantiate(type, spawnPos, Quaternion.identity);
        }
    }

    class SkeletonPlayer : SyncLocalCommand, IInternalStandaloneCommand, IConsoleCommand
    {
        public string Id => "become_skeleton";

        public bool Execute(IEnumerable<string> args)
        {
            var ch = Character.localCharacter;
            ch.data.SetSkeleton(true);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            throw new NotImplementedException();
        }
    }

    class ApplyMushroomEffect : SyncLocalCommand, IInternalStandaloneCommand, IConsoleCommand
    {
        public string Id => "apply_mushroom_effect";

        public bool Execute(IEnumerable<string> args)
        {
            // Reads an effect id and a duration (default 0); minor_heal and explode ignore the
            // duration, and an unknown id is the only path that returns false.
            var reader = ArgsReaderFactory.NewReader(args);
            var effectId = reader.ReadString("");
            var durationInSec = reader.ReadFloat(0);

            switch (effectId)
            {
                case "infinite_stamina":
                    InfiniteStamina(durationInSec);
                    break;
                case "super_speed":
                    SuperSpeed(durationInSec);
                    break;
                case "low_gravity":
                    LowGravity(durationInSec);
                    break;
                case "invincibility":
                    Invincibility(durationInSec);
                    break;
                case "minor_heal":
                    MinorHeal();
                    break;
                case "explode":
                    Explode();
                    break;
                case "blind":
                    Blind(durationInSec);
                    break;
                case "numb":
                    Numb(durationInSec);
                    break;
                default:
                    Utils.logger.LogError("unknown mushroom effect id: " + effectId);
                    return false;
            }
            return true;
        }
        private void InfiniteStamina(float durationInSec)
        {
            var affliction = new Affliction_InfiniteStamina(durationInSec);
            Character.localCharacter.refs.afflictions.AddAffliction(affliction);
        }

        private void SuperSpeed(float durationInSec)
        {
            // Fills in the affliction's fields directly; totalTime carries the requested duration.
            var affliction = new Affliction_FasterBoi
            {
                moveSpeedMod = 0.5f,
                climbSpeedMod = 1.5f,
                climbDelay = 1f,
                totalTime = durationInSec
            };
            
            Character.localCharacter.refs.afflictions.AddAffliction(affliction);
        }

        private void LowGravity(float durationInSec)
        {
            var affliction = new Affliction_LowGravity(3, durationInSec);
            Character.localCharacter.refs.afflictions.AddAffliction(affliction);
        }

        private void Invincibility(float durationInSec)
        {
            var affliction = new Affliction_Invincibility
            {
                totalTime = durationInSec
            };
            Character.localCharacter.refs.afflictions.AddAffliction(affliction);
        }

        private void MinorHeal()
        {
            var ch = Character.localCharacter;
            // Lowers hunger, injury and poison by 0.15 each, then clears poison afflictions so
            // ongoing poison effects do not raise the value again.
            ch.refs.afflictions.AdjustStatus(CharacterAfflictions.STATUSTYPE.Hunger, -0.15f);
            ch.refs.afflictions.AdjustStatus(CharacterAfflictions.STATUSTYPE.Injury, -0.15f);
            ch.refs.afflictions.AdjustStatus(CharacterAfflictions.STATUSTYPE.Poison, -0.15f);
            ch.refs.afflictions.ClearPoisonAfflictions();
        }

        private void Explode()
        {
            var pos = Character.localCharacter.Center;
            // global:: picks the top-level GameUtils type, which is a different type from the
            // GameUtils resolved unqualified a few lines below.
            var gameUtils = global::GameUtils.instance;
            // The networked spawn goes to other clients only, while this client spawns the
            // _NoKnockback variant locally by calling the RPC method directly; the local player
            // therefore sees the effect without its knockback.
            gameUtils.SpawnResourceAtPositionNetworked("VFX_SporeExploExploEdibleSpawn", pos, RpcTarget.Others);
            gameUtils.RPC_SpawnResourceAtPosition("VFX_SporeExploExploEdibleSpawn_NoKnockback", pos);

            var body = GameUtils.GetCharacterBodypart(BodypartType.Hip).Rig;
            // The upward push of 100 on the hip rigidbody comes from this call, not from the
            // visual effect.
            Character.localCharacter.AddForceToBodyPart(body, Vector3.zero, Vector3.up * 100f);
        }

        private void Blind(float durationInSec)
        {
            var affliction = new Affliction_Blind
            {
                totalTime = durationInSec,
            };
            Character.localCharacter.refs.afflictions.AddAffliction(affliction);
        }

        private void Numb(float durationInSec)
        {
            var affliction = new Affliction_Numb
            {
                totalTime = durationInSec,
            };
            Character.localCharacter.refs.afflictions.AddAffliction(affliction);
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            throw new NotImplementedException();
        }
    }

    class CustomRevive : SyncLocalCommand, IInternalStandaloneCommand, IConsoleCommand
    {
        public string Id => "revive_player";

        public bool Execute(IEnumerable<string> args)
        {
            var ch = Character.localCharacter;
            var isDead = ch.data.dead;

            // A player who is passed out but not dead only needs their statuses cleared, so no
            // revive RPC is sent in this case.
            if(ch.data.fullyPassedOut && !isDead)
            {
                ch.refs.afflictions.ClearAllStatus();
                return true;
            }
            if(isDead)
            {
                var reviveSpot = ch.Ghost;
                // Revives 5 units above the centre of the ghost's m_target when a ghost exists,
                // otherwise at the head position.
                var reviveSpotPos = reviveSpot != null ? reviveSpot.m_target.Center + Vector3.up * 5f : ch.Head;
                // RpcTarget.All runs the revive on every client so all of them see the character
                // come back.
                ch.photonView.RPC("RPCA_ReviveAtPosition", RpcTarget.All, reviveSpotPos, true, -1);
                return true;
            }

            // Still returns true, so a live player just gets a warning and not a failure.
            Utils.logger.LogWarn("player is alive, skip revive");
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            throw new NotImplementedException();
        }
    }

    class AddStamina : SyncLocalCommand, IInternalStandaloneCommand, IConsoleCommand
    {
        public string Id => "add_stamina";

        public bool Execute(IEnumerable<string> args)
        {
            // The amount is read with no default and passed unchanged to AddStamina.
            var amount = ArgsReaderFactory.NewReader(args).ReadFloat();
            Character.localCharacter.AddStamina(amount);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            throw new NotImplementedException();
        }
    }

    class DamageOnMouseClick : SyncLocalCommand, IInternalStandaloneCommand, IConsoleCommand, IForceEnd
    {
        public string Id => "damage_on_mouse_click";

        public bool IsActive { get; private set; } = false;

        private string PeriodicId => Id + "_period";

        public bool Execute(IEnumerable<string> args)
        {
            var reader = ArgsReaderFactory.NewReader(args);
            // Arguments are duration then damage per press, both read with no default.
            var durationInSec = reader.ReadFloat();
            var damage = reader.ReadFloat();

            IsActive = true;
            // The timer is registered first; its finish action clears IsActive and removes the
            // periodic task, which ends the effect.
            ServiceProvider.inst.scheduleManager.AppendTimerTask(new ModHelper.TimerTaskData
            {
                id = Id,
                durationInSec = durationInSec,
                finishAction = () =>
                {
                    IsActive = false;
                    ServiceProvider.inst.scheduleManager.RemovePeriodicTask(PeriodicId);
                    Utils.logger.LogInfo(Id + " ends");
                },
            });

            ServiceProvider.inst.scheduleManager.NewPeriodicTask(new ModHelper.PeriodicTaskData
            {
                id = PeriodicId,
                periodInSec = 0f,
                periodicAction = () =>
                {
                    // Guards against a run of the periodic task after IsActive has been cleared
                    // but before the task is removed.
                    if (!IsActive)
                    {
                        return;
                    }

                    var ch = Character.localCharacter;
                    // Either mouse button counts; each detected press adds the given damage to the
                    // Injury status once.
                    if (ch.input.usePrimaryWasPressed || ch.input.useSecondaryWasPressed)
                    {
                        ch.refs.afflictions.AddStatus(CharacterAfflictions.STATUSTYPE.Injury, damage);
                    }
                },
            });
            return true;
        }

        public void ForceEnd()
        {
            // Finishes the timer under Id; its finish action is what clears IsActive and the
            // periodic task under PeriodicId.
            ServiceProvider.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            throw new NotImplementedException();
        }
    }

    class DamageOnJump : SyncLocalCommand, IInternalStandaloneCommand, IConsoleCommand, IForceEnd
    {
        public string Id => "damage_on_jump";

        public bool IsActive { get; private set; } = false;

        private string PeriodicId => Id + "_period";

        public bool Execute(IEnumerable<string> args)
        {
            var reader = ArgsReaderFactory.NewReader(args);
            var durationInSec = reader.ReadFloat();
            var damage = reader.ReadFloat();

            IsActive = true;

            ServiceProvider.inst.scheduleManager.AppendTimerTask(new ModHelper.TimerTaskData
            {
                id = Id,
                durationInSec = durationInSec,
                finishAction = () =>
                {
                    IsActive = false;
                    ServiceProvider.inst.scheduleManager.RemovePeriodicTask(PeriodicId);
                    Utils.logger.LogInfo(Id + " ends");
                }
            });
            // Same pattern as the mouse-click command, but a jump press triggers the damage.
            ServiceProvider.inst.scheduleManager.NewPeriodicTask(new ModHelper.PeriodicTaskData
            {
                id = PeriodicId,
                periodInSec = 0f,
                periodicAction = () =>
                {
                    if (!IsActive)
                    {
                        return;
                    }

                    var ch = Character.localCharacter;
                    // Each detected jump press adds the given damage as Injury.
                    if(ch.input.jumpWasPressed)
                    {
                        ch.refs.afflictions.AddStatus(CharacterAfflictions.STATUSTYPE.Injury, damage);
                    }
                }
            });
            return true;
        }

        public void ForceEnd()
        {
            ServiceProvider.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            throw new NotImplementedException();
        }
    }

    class SlipperyPlayer : SyncLocalCommand, IInternalStandaloneCommand, IConsoleCommand
    {
        public string Id => "slippery_player";

        public bool Execute(IEnumerable<string> args)
        {
            var ch = Character.localCharacter;

            var pd = ch.refs.ragdoll.partDict;
            var upperArmRight = pd[BodypartType.Arm_R].Rig;
            var upperArmLeft = pd[BodypartType.Arm_L].Rig;
            var hip = pd[BodypartType.Hip].Rig;
            var head = pd[BodypartType.Head].Rig;

            // The character is made to fall first, and the impulses below then act on a body
            // already in its fall state.
            ch.RPCA_Fall(2f);
            // Arms are flung forward and upward with 200 along the flat look direction plus up,
            // the hip is thrown up with 1500, and the head is pushed back with 300 against the
            // look direction.
            var forceToHandUpwards = (ch.data.lookDirection_Flat + Vector3.up) * 200f;
            upperArmRight.AddForce(forceToHandUpwards, ForceMode.Impulse);
            upperArmLeft.AddForce(forceToHandUpwards, ForceMode.Impulse);
            hip.AddForce(Vector3.up * 1500f, ForceMode.Impulse);
            head.AddForce(ch.data.lookDirection_Flat * -300f, ForceMode.Impulse);

            var pos = ch.Center;
            PlaySound(pos);

            return true;
        }

        private void PlaySound(in Vector3 pos)
        {
            // Reuses the slip sounds of the first SlipperyJellyfish in the scene; with no
            // jellyfish, or no sound array on it, the fall happens silently.
            var jelly = GameObject.FindFirstObjectByType<SlipperyJellyfish>();
            if(jelly == null || jelly.slipSFX == null)
            {
                return;
            }

            for(int i=0; i<jelly.slipSFX.Length; i++)
            {
                jelly.slipSFX[i].Play(pos);
            }
        }
        
        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            throw new NotImplementedException();
        }
    }

    class LockCamera : SyncLocalCommand, IInternalStandaloneCommand, IConsoleCommand, IForceEnd
    {
        public string Id => "lock_camera";

        public bool IsActive { get; private set; } = false;

        private string PeriodicId => Id + "_period";

        public bool Execute(IEnumerable<string> args)
        {
            // Duration defaults to 0 when no argument is given.
            var durationInSec = ArgsReaderFactory.NewReader(args).ReadFloat(0);

            IsActive = true;

            ServiceProvider.inst.scheduleManager.AppendTimerTask(new ModHelper.TimerTaskData
            {
                id = Id,
                durationInSec = durationInSec,
                finishAction = () =>
                {
                    IsActive = false;
                    // Resets the flag on finish, because the periodic task below keeps setting it
                    // to true while the effect runs.
                    Character.localCharacter.data.usingBackpackWheel = false;
                    ServiceProvider.inst.scheduleManager.RemovePeriodicTask(PeriodicId);
                    Utils.logger.LogInfo(Id + " ends");
                }
            });
            ServiceProvider.inst.scheduleManager.NewPeriodicTask(new ModHelper.PeriodicTaskData
            {
                id = PeriodicId,
                periodInSec = 0.005f,
                periodicAction = () =>
                {
                    if (!IsActive)
                    {
                        return;
                    }

                    Character.localCharacter.data.usingBackpackWheel = true;
                }
            });
            return true;
        }

        public void ForceEnd()
        {
            ServiceProvider.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            throw new NotImplementedException();
        }
    }

    class RandomizeOutfitPeriodically : SyncLocalCommand, IInternalStandaloneCommand, IConsoleCommand, IForceEnd
    {
        public string Id => "randomize_outfit_periodically";

        public bool IsActive { get; private set; } = false;

        private string PeriodicId => Id + "_period";

        public bool Execute(IEnumerable<string> args)
        {
            var reader = ArgsReaderFactory.NewReader(args);
            // Arguments are total duration then the change interval, which becomes the periodic
            // task's period.
            var durationInSec = reader.ReadFloat();
            var changeDurationInSec = reader.ReadFloat();

            IsActive = true;
            ServiceProvider.inst.scheduleManager.AppendTimerTask(new ModHelper.TimerTaskData
            {
                id = Id,
                durationInSec = durationInSec,
                finishAction = () =>
                {
                    IsActive = false;
                    ServiceProvider.inst.scheduleManager.RemovePeriodicTask(PeriodicId);
                    Utils.logger.LogInfo(Id + " ends");
                }
            });

            ServiceProvider.inst.scheduleManager.NewPeriodicTask(new ModHelper.PeriodicTaskData
            {
                id = PeriodicId,
                periodInSec = changeDurationInSec,
                periodicAction = () =>
                {
                    // This action does not check IsActive; it stops only when the timer's finish
                    // action removes the periodic task.
                    var customization = Character.localCharacter.refs.customization;
                    customization.SetRandomEyes();
                    customization.SetRandomMouth();
                    customization.SetRandomAccessory();
                    customization.SetRandomOutfit();
                    customization.SetRandomHat();
                },
            });
            return true;
        }

        public void ForceEnd()
        {
            ServiceProvider.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            throw new NotImplementedException();
        }
    }

    class RandomizeColorPeriodically : SyncLocalCommand, IInternalStandaloneCommand, IConsoleCommand, IForceEnd
    {
        public string Id => "randomize_color_periodically";

        public bool IsActive { get; private set; } = false;

        private string PeriodicId => Id + "_period";

        public bool Execute(IEnumerable<string> args)
        {
            var reader = ArgsReaderFactory.NewReader(args);
            var durationInSec = reader.ReadFloat();
            var changeDurationInSec = reader.ReadFloat();

            IsActive = true;
            // Same timer-plus-periodic pattern as the outfit command, where the second argument
            // sets how often a new random skin color is applied.
            ServiceProvider.inst.scheduleManager.AppendTimerTask(new ModHelper.TimerTaskData
            {
                id = Id,
                durationInSec = durationInSec,
                finishAction = () =>
                {
                    IsActive = false;
                    ServiceProvider.inst.scheduleManager.RemovePeriodicTask(PeriodicId);
                    Utils.logger.LogInfo(Id + " ends");
                }
            });

            ServiceProvider.inst.scheduleManager.NewPeriodicTask(new ModHelper.PeriodicTaskData
            {
                id = PeriodicId,
                periodInSec = changeDurationInSec,
                periodicAction = () =>
                {
                    // Like the outfit command, this action does not check IsActive and runs until
                    // the periodic task is removed.
                    Character.localCharacter.refs.customization.SetRandomSkinColor();
                }
            });
            return true;
        }

        public void ForceEnd()
        {
            ServiceProvider.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            throw new NotImplementedException();
        }
    }
}
