/*
 * Spawns peds at random spots around a point and keeps four oldest-first lists of spawned peds and
 * props, which can be trimmed when the world nears its ped limit. SpawnPedAroundPos checks
 * capacity and trims the ped lists if needed, then places and creates the ped, retrying once after
 * a smaller trim. It then records the ped in the short or long list and plays a spawn effect.
 * Trimming goes through InnerForceRemove and SafeRemoveLimitFromStart, which delete entities from
 * the front of each list, so the earliest added go first.
 */
using System;
using GardaTec.Services;
using GTA;
using GTA.Math;
using GTA.Native;
using System.Collections.Generic;

namespace GardaTec.Tools
{
    internal static class HelperEntities
    {
        public enum PedComponents
        {
            Face = 0,           // Мордашка.
            Head = 1,           // Объекты головы.
            Hair = 2,           // Волосы.
            Torso = 3,          // Элементы торса (рубашки, куртки).
            Legs = 4,           // Штаны.
            Hands = 5,          // Перчатки и пальцы без перчаток.
            Shoes = 6,          // Ботинки.
            Special1 = 7,       // Наручные часы и зеркала.
            Special2 = 8,       // Аксессуары в виде галстуков.
            Special3 = 9,       // Значки, бэйджи.
            Textures = 10,      // Текстуры для коллекционных автомобилей.
            Torso2 = 11,        // Доп. Компонент для торса под номером 2.
        }

        private const int ENTITY_WORLD_SAFE_LIMIT_OFFSET = 20;

        /*
         * Everytime when game is spawning ped - we need to check - are we near
         * world ped limit and do some cleaning before spawning.
         * 
         * Zero cleanup spawn - buggy situation, gta v spawn props freezing.
         */
        public static bool IsCanSpawnPed()
        {
            // Keeps a margin of 20 below capacity; with a capacity of 256, spawning is allowed up
            // to 236 peds.
            return World.PedCount <= (World.PedCapacity - ENTITY_WORLD_SAFE_LIMIT_OFFSET);
        }

        public static bool IsValidSpawnedEntity(GTA.Entity entity)
        {
            // A handle of 0 means the game created no entity.
            return entity != null && entity.Handle != 0;
        }

        private static void SafeDelete(Entity entity)
        {
            // The handle is read before deletion so the log can still name it; it stays 0 if
            // reading it threw.
            int handle = 0;
            try
            {
                if (entity == null)
                {
                    return;
                }

                handle = entity.Handle;
                entity.Delete();
            }
            catch (Exception e)
            {
                ServiceProvider.inst.logger.LogError($"ERROR removing {handle}: {e}");
            }
        }

        public static void SafeRemoveLimitFromStart(List<Entity> items, int max, bool isIgnorePlayerOwn = false)
        {
            if (max < 0)
            {
                max = 0;
            }

            // The list is cut down to max entries: with 30 items and max 10, the first 20 are
            // deleted.
            int countToRemove = items.Count - max;
            if (countToRemove <= 0)
            {
                return;
            }

            ServiceProvider.inst.logger.LogInfo($"to remove {countToRemove} from {items.Count}");

            try
            {
                // The player's current and last vehicles are looked up only when skipping them is
                // requested; both callers in this class pass false.
                var ownVehicle = isIgnorePlayerOwn ? Game.Player.Character.CurrentVehicle : null;
                var lastVehicle = isIgnorePlayerOwn ? Game.Player.Character.LastVehicle : null;

                int currentIndex = 0;
                var length = items.Count;
                // i counts passes and currentIndex counts skipped entries, so i - currentIndex is
                // the number deleted. Example: [own car, B, C, D] with max 1 skips the own car,
                // deletes B, C and D, and stops after three deletions, leaving only the own car.
                for (int i = 0; i - currentIndex < countToRemove && currentIndex < length; i++)
                {
                    Entity entity = items[currentIndex];
                    if (isIgnorePlayerOwn)
                    {
                        if (entity == ownVehicle || entity == lastVehicle)
                        {
                            currentIndex++;
                            continue;
                        }
                    }

                    ServiceProvider.inst.logger.LogInfo($"  {entity.Handle}");
                    SafeDelete(entity);
                    // Removing at currentIndex shifts the next entry into the same slot, so the
                    // index moves on only when an entry is skipped.
                    items.RemoveAt(currentIndex);
                }
            }
            catch (Exception e)
            {
                ServiceProvider.inst.logger.LogError($"ERROR SafeRemoveLimitFromStart: {e}");
            }
        }

        /// <summary>
        /// Turns a removal count into a size to keep: removing 20 from a list of 30 keeps 10, and
        /// removing 20 from a list of 15 keeps none.
        /// </summary>
        private static int GetLimitForList(int countToRemove, int listSize)
        {
            if (listSize > countToRemove)
            {
                return listSize - countToRemove;
            }

            return 0;
        }

        private static void InnerForceRemove(List<Entity> nearRangeTargets, List<Entity> longRangeTargets, int countToRemove, bool isIgnorePlayerOwn)
        {
            // The same count is taken from each list separately, so up to twice countToRemove
            // entities can be deleted.
            SafeRemoveLimitFromStart(nearRangeTargets, GetLimitForList(countToRemove, nearRangeTargets.Count), isIgnorePlayerOwn);
            SafeRemoveLimitFromStart(longRangeTargets, GetLimitForList(countToRemove, longRangeTargets.Count), isIgnorePlayerOwn);
        }

        public static void ForceRemovePropByCount(int n)
        {
            Tools.HelperEntities.InnerForceRemove(isNeedMarkRemoveProp, isNeedMarkRemoveLongProp, n, false);
        }

        public static void ForceRemovePedsByCount(int n)
        {
            Tools.HelperEntities.InnerForceRemove(isNeedMarkRemovePed, isNeedMarkRemoveLongPed, n, false);
        }
        
        private static readonly List<Entity> isNeedMarkRemoveProp = new List<Entity>(30);
        private static readonly List<Entity> isNeedMarkRemoveLongProp = new List<Entity>(30);

        public static void AddPropToLongDespawnTrackList(Prop prop)
        {
            isNeedMarkRemoveLongProp.Add(prop);
        }

        private static readonly List<Entity> isNeedMarkRemovePed = new List<Entity>(30);
        private static readonly List<Entity> isNeedMarkRemoveLongPed = new List<Entity>(30);

        public static void AddPedToDespawnTrackList(Ped ped)
        {
            isNeedMarkRemovePed.Add(ped);
        }

        public static void AddPedToLongDespawnTrackList(Ped ped)
        {
            isNeedMarkRemoveLongPed.Add(ped);
        }

        public static Ped SpawnPedAroundPos(PedHash hash, Vector3 basePos, float minRadius, float maxRadius, float offsetZ = 0f, bool isNeedMark = true, bool isLongRemove = false)
        {
            var model = new Model(hash);
            // Waits up to 2000 ms for the model to load; without it, nothing is created.
            if (!model.Request(2000))
            {
                ServiceProvider.inst.logger.LogError("SpawnPedAroundPos: error, can't load model");
                return null;
            }

            if (!IsCanSpawnPed())
            {
                // Near the limit, up to 20 entries are deleted from each tracked ped list.
                ForceRemovePedsByCount(ENTITY_WORLD_SAFE_LIMIT_OFFSET);
            }

            double angle = 360 * MathHelper.rnd.NextDouble();
            // The angle is in degrees, as PointOnCircle expects, and the distance is uniform
            // between minRadius and maxRadius.
            double radius = minRadius + (maxRadius - minRadius) * MathHelper.rnd.NextDouble();
            Vector3 pos = Tools.MathHelper.PointOnCircle(basePos, (float)radius, (float)angle);
            Vector3 startPos = World.GetNextPositionOnSidewalk(pos);
            // The sidewalk point is used if it lies within 1 unit of the chosen point. Otherwise a
            // street point within 1 unit is used, and if neither is close, the raw point stays.
            if (startPos.DistanceTo(pos) > 1f)
            {
                startPos = World.GetNextPositionOnStreet(pos);
                if (startPos.DistanceTo(pos) < 1f)
                {
                    pos = startPos;
                }
            }
            else
            {
                pos = startPos;
            }

            var npc = World.CreatePed(model, pos + new Vector3(0, 0, offsetZ));
            if (!IsValidSpawnedEntity(npc))
            {
                // One retry, after deleting up to 10 entries from each tracked ped list.
                ForceRemovePedsByCount(10);
                npc = World.CreatePed(model, pos + new Vector3(0, 0, offsetZ));
            }

            // A retry that still returns null or a handle of 0 is treated as a failed spawn.
            if (!IsValidSpawnedEntity(npc))
            {
                ServiceProvider.inst.logger.LogError("SpawnPedAroundPos: error, can't spawn ped");
                return null;
            }

            if (isNeedMark)
            {
                if (isLongRemove)
                {
                    AddPedToLongDespawnTrackList(npc);
                }
                else
                {
                    AddPedToDespawnTrackList(npc);
                }
            }

            HelperFX.CreatePTFX("scr_rcbarry1", "scr_alien_disintegrate", npc, GTA.Math.Vector3.Zero, GTA.Math.Vector3.Zero, 1, -1);
            model.MarkAsNoLongerNeeded();
            return npc;
        }

        public static GTA.Ped PlayerChar
        {
            get
            {
                return GTA.Game.Player.Character;
            }
        }
    }
}
