/*
 * Runs a timed meteor shower around the player. Execute reads a duration, hooks OnUpdate under the
 * command Id and schedules a timer task whose finishAction turns IsActive off and calls Clear.
 * While active, OnUpdate ticks four PeriodicAction entries: one draws fire trails and three spawn
 * meteors at different distances. Each meteor is an invisible ped with a boulder prop attached.
 * MeteorLogic, run every frame, explodes and deletes a pair once the ped nears the ground. The
 * three lists are shared between spawning, MeteorLogic and Clear.
 */
namespace InteractiveGTA5.Events
{
    using GTA;
    using GTA.Math;
    using GTA.Native;

    using ModHelper;
    using ModHelper.Interfaces;

    using System;
    using System.Collections.Generic;

    public class MeteorsFX : IStoryModeConsoleCommand, IConsoleCommand, IForceEnd, IDuration
    {
        public string Id { get { return "meteors_fx"; } }
        /// <summary>
        /// Gates spawning in OnUpdate, and decides whether Execute wipes leftovers before starting.
        /// </summary>
        public bool IsActive { get; private set; }

        public MeteorsFX()
        {
            // Each entry pairs a seconds value with an action, and OnUpdate feeds every frame's dt
            // to all of them: trails at 0.08, wide spawns at 0.7, closer ones at 3 and 10.
            periodic = new List<PeriodicAction>
            {
                new PeriodicAction(0.08f, PeriodicTrailDrawFX),
                new PeriodicAction(0.7f, SpawnMeteorStandard),
                new PeriodicAction(3f, SpawnMeteorClose),
                new PeriodicAction(10f, SpawnMeteorVeryClose),
            };
        }

        /// <summary>
        /// Every spawned ped stays here until Clear, even after MeteorLogic has deleted it, so
        /// Clear checks Exists before deleting.
        /// </summary>
        private readonly List<Ped> meteors = new List<Ped>();
        /// <summary>
        /// Ped and boulder pairs still falling; MeteorLogic removes a pair once it explodes or
        /// either entity is gone.
        /// </summary>
        private readonly List<(Ped, Prop)> meteorsNeedExplode = new List<(Ped, Prop)>();
        private readonly List<Prop> boulders = new List<Prop>();
        private readonly List<PeriodicAction> periodic;
        private readonly List<(Vector3, Vector3)> debugPath = new List<(Vector3, Vector3)>();

        private const bool isCustomDebugOn = false;

        public bool Execute(IEnumerable<string> args)
        {
            // A null args gives a null enumerator, and ReadFloat then falls back to 120 seconds.
            var argsEnumer = args?.GetEnumerator();
            float timer = HelperServices.inst.commandArgsReader.ReadFloat(argsEnumer, 120f);

            // A repeated Execute while already active skips Clear, so meteors already in flight
            // keep falling and only another timer task is appended.
            if(!IsActive)
            {
                Clear();
                IsActive = true;
            }

            ActivateMeteorsFXTimer(timer);

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        private void ActivateMeteorsFXTimer(float timer)
        {
            // Keyed by Id, so repeated Execute calls swap in the same handler instead of stacking
            // several.
            HelperServices.inst.eventEmitter.ReplaceOrAddOnUpdateHandler(Id, OnUpdate);

            HelperServices.inst.scheduleManager.AppendTimerTask(new TimerTaskData
            {
                id = this.Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    // Once the timer ends, OnUpdate stops spawning but stays hooked; after Clear
                    // its lists are empty, so MeteorLogic has nothing left to do.
                    IsActive = false;
                    Clear();
                    Tools.Log("meteors_fx ends");
                },

            }, false);
        }

        private void SpawnMeteor(float min, float max, int powerSide, int powerDown)
        {
            const float startHeightMin = 120f;
            const float startHeightMax = 180f;
            // Uniform in [120, 180); for example, NextDouble 0.5 gives 150.
            float startHeight = startHeightMin + (startHeightMax - startHeightMin) * (float)Tools.rnd.NextDouble();

            var player = Game.Player.Character;
            var spawnCenter = player.Position;
            if(Tools.rnd.NextDouble() < 0.85)
            {
                // With 85% probability the centre leads the player by 1.55 to 6.05 seconds of
                // current velocity, so at 20 units/s and a factor of 1.55 it lands 31 units ahead.
                spawnCenter += player.Velocity * (1.55f + 4.5f * (float)Tools.rnd.NextDouble());
            }

            
            Ped meteor = HelperPeds.SpawnPedAroundPos((PedHash)1777626099u, spawnCenter, min, max, startHeight, true, true);
            
            if(meteor == null)
            {
                Tools.Log("error, can't spawn meteor");
                return;
            }

            meteor.Rotation = new Vector3(180f, 180f, Tools.rnd.Next(360));
            meteor.DropsEquippedWeaponOnDeath = false;
            meteor.Money = 0;
            meteors.Add(meteor);
            // The ped only carries the physics; the attached boulder and its effects are what is
            // seen.
            meteor.Opacity = 0;

            var boulder = World.CreateProp("prop_test_boulder_02", meteor.Position, true, false);
            // On a failed spawn, ten props are force-removed to free room before one retry.
            if(!Tools.IsValidSpawnedEntity(boulder))
            {
                Tools.ForceRemovePropByCount(10);
                boulder = World.CreateProp("prop_test_boulder_02", meteor.Position, true, false);
            }
            // Without a boulder the ped is not paired, so it never explodes and stays until Clear
            // removes it.
            if(boulder != null)
            {
                
                Tools.AddPropToLongDespawnTrackList(boulder);
                boulders.Add(boulder);
                meteorsNeedExplode.Add((meteor, boulder));
                boulder.AttachTo(meteor, 65068);
            }

            // Sideways components fall in [-powerSide, powerSide) and the downward one in
            // (-2·powerDown, -powerDown]. Standard gives z from -59 to -30; powerSide 0 gives
            // Next(0, 0) = 0, a straight drop.
            meteor.ApplyForce(new Vector3(Tools.rnd.Next(-powerSide, powerSide), Tools.rnd.Next(-powerSide, powerSide), -powerDown - Tools.rnd.Next(powerDown)),
                Vector3.Zero, ForceType.MaxForceRot);

            SpamEffect(boulder, "scr_agencyheistb", "scr_agency3b_heli_exp_trail");
        }

        private void SpawnMeteorStandard() => SpawnMeteor(10f, 40f, 200, 30);
        private void SpawnMeteorClose() => SpawnMeteor(10f, 20f, 20, 20);
        private void SpawnMeteorVeryClose() => SpawnMeteor(2f, 6f, 0, 20);

        private void SpamEffect(Prop boulder, string asset, string name, int c=5)
        {
            for(int i = 0; i < c; i++)
            {
                HelperFX.CreatePTFX(asset, name, boulder, Vector3.Zero, Vector3.Zero, 1f, -1);
            }
        }

        private void MeteorLogic()
        {
            // Iterates backwards so RemoveAt(i) does not shift entries that have not been visited
            // yet.
            for(int i=meteorsNeedExplode.Count - 1; i>=0; i--)
            {
                var data = meteorsNeedExplode[i];

                bool meteorExists = data.Item1.Exists();
                bool boulderExists = data.Item2.Exists();

                // If either half is gone, the surviving half is deleted so no orphan is left
                // behind.
                if (!meteorExists || !boulderExists)
                {
                    if (meteorExists)
                    {
                        data.Item1.Delete();
                    }
                    if (boulderExists)
                    {
                        data.Item2.Delete();
                    }

                    meteorsNeedExplode.RemoveAt(i);
                    continue;
                }

                if (CheckExplode(data.Item1))
                {
                    // The boulder is detached and stopped before deletion so it does not go on
                    // moving as a loose prop.
                    data.Item2.Detach();
                    data.Item2.Velocity = Vector3.Zero;
                    data.Item2.Delete();
                    data.Item1.Delete();

                    meteorsNeedExplode.RemoveAt(i);
                }
            }
        }

        private bool CheckExplode(Ped meteor)
        {
            bool checkIncomeProj = meteor.Velocity.Length() < 0f && meteor.HeightAboveGround < 10f;
            // Triggers once the ped is less than 1.4 units above the ground.
            if (meteor.HeightAboveGround < 1.4f || checkIncomeProj)
            {
                HelperFX.CreatePTFXAtPoint("scr_exile1", "scr_ex1_cargo_engine_burst", meteor.Position, new Vector3(90f, -90f, 0f), 1f);
                // Radius 3.5 with 0.05 camera shake; the explosion is audible and visible.
                World.AddExplosion(meteor.Position, ExplosionType.Boat, 3.5f, 0.05f, null, true, false);

                meteor.Velocity = Vector3.Zero;
                return true;
            }

            return false;
        }

        private void PeriodicTrailDrawFX()
        {
            foreach(var data in meteorsNeedExplode)
            {
                // A trail effect is attached to every falling boulder, rotated by its normalized
                // velocity times 360 at scale 3.
                HelperFX.CreatePTFX("core", "sp_fire_trail_plane", data.Item2, 
                    Vector3.Zero, data.Item2.Velocity.Normalized * 360f, 3f, -1);
            }
        }



        private void OnUpdate(object sender, float dt)
        {
            // Runs before the IsActive check, so meteors in flight keep resolving even while
            // spawning is off.
            MeteorLogic();

            if(!IsActive)
            {
                return;
            }

            foreach (var item in periodic)
            {
                // Each action is wrapped on its own, so one throwing spawner does not stop the
                // others; errors go through the rate-limited logger.
                try
                {
                    item.OnTick(dt);
                }
                catch (Exception e)
                {
                    Tools.LimitedOnUpdateLogError(Id + " OnUpdate error " + e.Message + ", trace: " + e.StackTrace);
                }
            }
        }

        public void Clear()
        {
            foreach (var ped in meteors)
            {
                if(ped.Exists())
                {
                    ped.Delete();
                }
            }
            foreach (var prop in boulders)
            {
                if(prop.Exists())
                {
                    prop.Delete();
                }
            }
            // Lists are emptied after deletion, so the pairs in meteorsNeedExplode need no
            // separate pass.
            meteors.Clear();
            boulders.Clear();
            meteorsNeedExplode.Clear();
        }

        /// <summary>
        /// Read from the schedule manager's task under Id rather than stored here.
        /// </summary>
        public float DurationInSec { get => HelperServices.inst.scheduleManager.GetTimerTaskDurationInSec(Id); }

        public void ForceEnd()
        {
            // Finishing the Id task is what runs the finishAction cleanup defined in
            // ActivateMeteorsFXTimer.
            HelperServices.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
        }
    }
}
