/*
 * Runs a timed meteor shower around the player. Each meteor is an invisible ped spawned high above
 * a point near or ahead of the player, with a boulder prop attached and a downward force applied.
 * Four periodic tasks spawn meteors at three distances and redraw fire trails. MeteorLogic, a
 * per-frame handler, watches the tracked ped and boulder pairs and explodes them near the ground.
 * The timer task stops only the periodic tasks, so meteors already falling are still handled
 * afterwards.
 */
using GardaTec.Services;
using GardaTec.Tools;
using GTA;
using GTA.Math;
using GTA.Native;
using ModHelper;
using ModHelper.Interfaces;
using System.Collections.Generic;

namespace GardaTec.Events
{
    class Meteors : IConsoleCommand
    {
        readonly ServiceProvider serviceProvider = ServiceProvider.inst;

        const float minDistance = 10;
        const float maxDistance = 40;

        readonly List<Ped> meteors = new List<Ped>();
        /// <summary>
        /// Pairs still in flight. An entry is removed when either entity is gone or the pair has
        /// exploded, while the meteors and boulders lists keep their entries until Clear.
        /// </summary>
        readonly List<(Ped meteor, Prop stone)> meteorsNeedExplode = new List<(Ped, Prop)>();
        readonly List<Prop> boulders = new List<Prop>();
        bool isActive = false;
        public virtual string Id => "meteors";

        public bool Execute(IEnumerable<string> args)
        {
            var reader = args?.GetEnumerator();
            // Duration in seconds from the first argument, 30 when absent.
            var timer = serviceProvider.commandArgsReader.ReadInt(reader, 30);

            if (!isActive)
            {
                // Clear runs only while isActive is false; otherwise existing meteors are kept and
                // StartMeteorsRain is called again.
                Clear();
                isActive = true;
            }
            StartMeteorsRain(timer);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        void SpawnMeteor(float min, float max, int powerSide, int powerDown)
        {
            // Height is drawn from 120 to 180 m. In 85% of spawns the centre is moved along the
            // player's velocity by 1.55 to 6.05 seconds of travel; at 20 m/s that puts it 31 to
            // 121 m ahead.
            var tempHeight = 120f + (float)(MathHelper.rnd.NextDouble() * 60d);
            var player = Game.Player.Character;
            var pos = player.Position;
            if (MathHelper.rnd.NextDouble() < 0.85)
            {
                pos += player.Velocity * (1.55f + 4.5f * (float)MathHelper.rnd.NextDouble());
            }

            // The ped is only the moving body the boulder rides on: it is made invisible below,
            // and its money and weapon drops are turned off.
            var meteor = HelperEntities.SpawnPedAroundPos(PedHash.ChiCold01GMM, pos, min, max, tempHeight);
            if (meteor == null)
            {
                serviceProvider.logger.LogError($"error, can't spawn meteor");
                return;
            }
            meteor.Rotation = new Vector3(180f, 180f, MathHelper.rnd.Next(360));
            meteor.DropsEquippedWeaponOnDeath = false;
            meteor.Money = 0;
            meteors.Add(meteor);
            meteor.Opacity = 0;

            var boulder = World.CreateProp("prop_test_boulder_02", meteor.Position, true, false);
            // If the prop was not created, ten props are removed through HelperEntities and
            // creation is tried once more. A boulder that is still null is not tracked or
            // attached.
            if (!HelperEntities.IsValidSpawnedEntity(boulder))
            {
                HelperEntities.ForceRemovePropByCount(10);
                boulder = World.CreateProp("prop_test_boulder_02", meteor.Position, true, false);
            }
            if (boulder != null)
            {
                HelperEntities.AddPropToLongDespawnTrackList(boulder);
                boulders.Add(boulder);
                meteorsNeedExplode.Add((meteor: meteor, stone: boulder));
                boulder.AttachTo(meteor);
            }
            // Sideways components fall in [-powerSide, powerSide - 1] and the vertical one in
            // [-2*powerDown + 1, -powerDown]. The standard preset gives x and y in [-200, 199] and
            // z in [-59, -30].
            meteor.ApplyForce(new Vector3(MathHelper.rnd.Next(-powerSide, powerSide),
                                          MathHelper.rnd.Next(-powerSide, powerSide),
                                          -powerDown - MathHelper.rnd.Next(powerDown)));
            SpamEffect(boulder, "scr_agencyheistb", "scr_agency3b_heli_exp_trail");
        }

        /// <summary>
        /// Standard meteors spawn 10 to 40 m out with strong sideways force, close ones 10 to 20 m
        /// out with little, and very close ones 2 to 6 m out falling straight down.
        /// </summary>
        void SpawnMeteorStandard()
        {
            SpawnMeteor(Meteors.minDistance, Meteors.maxDistance, 200, 30);
        }

        void SpawnMeteorClose()
        {
            SpawnMeteor(Meteors.minDistance, Meteors.minDistance + 10f, 20, 20);
        }

        void SpawnMeteorVeryClose()
        {
            SpawnMeteor(2f, 6f, 0, 20);
        }

        void SpamEffect(Prop boulder, string asset, string name, int c = 5)
        {
            for (int i = 0; i < c; ++i)
            {
                HelperFX.CreatePTFX(asset, name, boulder, Vector3.Zero, Vector3.Zero, 1f, -1);
            }
        }

        void MeteorLogic(object sender, float dt)
        {
            if (!isActive)
            {
                return;
            }
            // Walks the list backwards so that RemoveAt does not shift entries not yet visited.
            for (var i = meteorsNeedExplode.Count - 1; i >= 0; --i)
            {
                (Ped meteor, Prop stone) el = meteorsNeedExplode[i];
                bool isValidMeteor = el.meteor.Exists();
                bool isValidStone = el.stone.Exists();
                // If either entity no longer exists, the other one is deleted too and the pair is
                // dropped.
                if (!isValidMeteor || !isValidStone)
                {
                    if (isValidMeteor)
                    {
                        el.meteor.Delete();
                    }
                    if (isValidStone)
                    {
                        el.stone.Delete();
                    }
                    meteorsNeedExplode.RemoveAt(i);
                    continue;
                }

                // When CheckExplode returns true it has already played the effect and the
                // explosion; both entities are then deleted.
                if (CheckExplode(el.meteor))
                {
                    el.stone.Detach();
                    el.stone.Velocity = Vector3.Zero;
                    el.stone.Delete();
                    el.meteor.Delete();

                    meteorsNeedExplode.RemoveAt(i);
                }
            }
        }

        bool CheckExplode(Ped meteor)
        {
            bool hardCondition = meteor.Velocity.Length() < 0f && meteor.HeightAboveGround < 10f;
            // Fires once the ped is less than 1.4 m above ground, adding a burst effect and a
            // small explosion at its position.
            if (meteor.HeightAboveGround < 1.4f || hardCondition)
            {
                HelperFX.CreatePTFXAtPoint("scr_exile1", "scr_ex1_cargo_engine_burst", meteor.Position, new Vector3(90f, -90f, 0f), 1f);
                World.AddExplosion(meteor.Position, ExplosionType.Boat, 3.5f, 0.05f);
                meteor.Velocity = Vector3.Zero;
                return true;
            }
            return false;
        }

        void PeriodicTrailDrawFX()
        {
            foreach ((Ped meteor, Prop stone) el in meteorsNeedExplode)
            {
                // The trail's rotation is the stone's velocity direction scaled by 360, and its
                // scale is 3.
                HelperFX.CreatePTFX(
                                      "core",
                                      "sp_fire_trail_plane",
                                      el.stone,
                                       Vector3.Zero,
                                       el.stone.Velocity.Normalized * 360f,
                                       3f,
                                       -1);
            }
        }

        void MakeMeteorsSpawn()
        {
            // Task ids are Id plus a suffix, so the finish action can stop each task by name. At
            // these periods a 30 second rain spawns about 42 standard, 10 close and 3 very close
            // meteors.
            serviceProvider.scheduleManager.NewPeriodicTask(new PeriodicTaskData
            {
                id = Id + "_DrawFX",
                periodInSec = 0.08f,
                periodicAction = () =>
                {
                    PeriodicTrailDrawFX();
                }
            });
            serviceProvider.scheduleManager.NewPeriodicTask(new PeriodicTaskData
            {
                id = Id + "_Standard",
                periodInSec = 0.7f,
                periodicAction = () =>
                {
                    SpawnMeteorStandard();
                }
            });
            serviceProvider.scheduleManager.NewPeriodicTask(new PeriodicTaskData
            {
                id = Id + "_Close",
                periodInSec = 3f,
                periodicAction = () =>
                {
                    SpawnMeteorClose();
                }
            });
            serviceProvider.scheduleManager.NewPeriodicTask(new PeriodicTaskData
            {
                id = Id + "_VeryClose",
                periodInSec = 10f,
                periodicAction = () =>
                {
                    SpawnMeteorVeryClose();
                }
            });
        }

        public void StartMeteorsRain(int timer)
        {
            serviceProvider.logger.LogInfo($"Start rain for {timer}");
            MakeMeteorsSpawn();
            serviceProvider.eventEmitter.ReplaceOrAddOnUpdateHandler("meteor_logic", MeteorLogic);
            var data = new TimerTaskData
            {
                id = Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    serviceProvider.scheduleManager.FinishImmediatlyPeriodicTask(Id + "_DrawFX");
                    serviceProvider.scheduleManager.FinishImmediatlyPeriodicTask(Id + "_Standard");
                    serviceProvider.scheduleManager.FinishImmediatlyPeriodicTask(Id + "_Close");
                    serviceProvider.scheduleManager.FinishImmediatlyPeriodicTask(Id + "_VeryClose");
                    serviceProvider.logger.LogInfo("Meteor rain is finished");
                }
            };
            serviceProvider.scheduleManager.AppendTimerTask(data);
        }

        public void Clear()
        {
            // Exploded entities are already deleted, so each entity is checked with Exists first.
            foreach (Ped p in meteors)
            {
                if (p.Exists())
                {
                    p.Delete();
                }
            }
            foreach (Prop b in boulders)
            {
                if (b.Exists())
                {
                    b.Delete();
                }
            }
            meteors.Clear();
            boulders.Clear();
            meteorsNeedExplode.Clear();
        }
    }
}
