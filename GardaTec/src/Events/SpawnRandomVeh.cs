/*
 * Queues random vehicle spawns described by command arguments. Execute stores sixteen positional
 * arguments in fields, then calls Spawn as many times as the settings give for the named entity
 * kind. Each Spawn picks a height, an offset and one vehicle hash from the selected list, and adds
 * a SpawnInfo to the entity service queue named by queueType. The list comes from one of five
 * preset groups, from a text file of hashes cached in vehList, or from hash ids written inline.
 */
using GardaTec.Services;
using GardaTec.Tools;
using GTA;
using ModHelper.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GardaTec.Events
{
    class SpawnRandomVeh : IConsoleCommand
    {
        /// <summary>
        /// Maps a list name to its hashes: the five preset groups plus every file loaded so far,
        /// keyed by file name.
        /// </summary>
        readonly Dictionary<string, VehicleHash[]> vehList;

        string randomListName;
        int minHeight;
        int maxHeight;
        int minOffset;
        int maxOffset;
        float maxAngle;
        string queueType;
        float forwardForceOnCollide;
        float forwardForceEveryFrame;
        float forwardForceSpeedThreshold;
        float forwardForceEveryFrameBySpeed;
        float downForceAtSpawn;
        float downForceEveryFrame;
        float customHeightOffset;
        int delayAfterSpawnInMs;

        public virtual string Id => "spawn_random_veh";

        public SpawnRandomVeh()
        {
            try
            {
                vehList = new Dictionary<string, VehicleHash[]>
                {
                    { "all_airs", HelperVehicles.Airs.ToArray()       },
                    { "all_bikes", HelperVehicles.Bikes.ToArray()     },
                    { "all_boats", HelperVehicles.Boats.ToArray()     },
                    { "all_cars", HelperVehicles.Cars.ToArray()       },
                    { "all_industrial", HelperVehicles.Industrial.ToArray()   }
                };
            }
            catch (Exception e)
            {
                // The error is logged and vehList is left null.
                ServiceProvider.inst.logger.LogError($"SpawnRandomVeh->ctor: {e}");
            }
        }

        public virtual bool Execute(IEnumerable<string> args)
        {
            var reader = args?.GetEnumerator();
            var argsReader = ServiceProvider.inst.commandArgsReader;
            // Arguments are positional and read in this order from one enumerator, each taking its
            // default when absent.
            randomListName              = argsReader.ReadString(reader, "");
            minHeight                      = argsReader.ReadInt(reader, 15);
            maxHeight                      = argsReader.ReadInt(reader, 25);
            minOffset                      = argsReader.ReadInt(reader, 35);
            maxOffset                      = argsReader.ReadInt(reader, 55);
            maxAngle                    = argsReader.ReadFloat(reader, 0f);
            // entityKind is used only below, to look up how many vehicles to spawn, with 1 as the
            // fallback count.
            string entityKind              = argsReader.ReadString(reader, "");
            queueType                  = argsReader.ReadString(reader, "common_random");
            forwardForceOnCollide           = argsReader.ReadFloat(reader, 20f);
            forwardForceEveryFrame          = argsReader.ReadFloat(reader, 0.3f);
            forwardForceSpeedThreshold      = argsReader.ReadFloat(reader, 12f);
            forwardForceEveryFrameBySpeed   = argsReader.ReadFloat(reader, 1f);
            downForceAtSpawn                = argsReader.ReadFloat(reader, 5f);
            downForceEveryFrame             = argsReader.ReadFloat(reader, 0f);
            customHeightOffset              = argsReader.ReadFloat(reader, 10f);
            delayAfterSpawnInMs             = argsReader.ReadInt(reader, 30);

            int vehCount = ServiceProvider.inst.settingsService.Settings.GetSpawnCount(entityKind, 1);
            for (var i = 0; i < vehCount; ++i)
            {
                Spawn();
            }
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        void Spawn()
        {
            // Height and offset are drawn anew for each vehicle, so one Execute with a count of 3
            // gives three independent positions.
            float height = MathHelper.RandomRange(minHeight, maxHeight);
            float offset = MathHelper.RandomRange(minOffset, maxOffset);
            if (string.IsNullOrEmpty(randomListName))
            {
                ServiceProvider.inst.logger.LogError($"SpawnRandomVeh->Spawn: list {randomListName} is empty");
                return;
            }
            // A preset key or any name containing ".txt" is treated as a file or preset name;
            // anything else is parsed as hash ids split by '|'.
            VehicleHash[] vehListByName = randomListName.Contains(".txt") || vehList?.ContainsKey(randomListName) == true ? GetVehiclesFromFiles() : GetVehiclesFromPipe();
            if (vehListByName == null || vehListByName.Length == 0)
            {
                ServiceProvider.inst.logger.LogError($"SpawnRandomVeh->Spawn: list {randomListName} is not found or empty");
                return;
            }
            // The hash is picked uniformly, so a list that repeats a hash makes that vehicle more
            // likely.
            int index = MathHelper.rnd.Next(vehListByName.Length);
            ServiceProvider.inst.entityService.AddSpawnToQueue(queueType, new EntityService.SpawnInfo
            {
                hash = vehListByName[index],
                offset = offset,
                offsetZ = height,
                maxAngle = maxAngle,
                delayAfterSpawnInSec = delayAfterSpawnInMs / 1000f,
                forwardForceOnCollide = forwardForceOnCollide,
                forwardForceEveryFrame = forwardForceEveryFrame,
                forwardForceSpeedThreshold = forwardForceSpeedThreshold,
                forwardForceEveryFrameBySpeed = forwardForceEveryFrameBySpeed,
                downForceAtSpawn = downForceAtSpawn,
                downForceEveryFrame = downForceEveryFrame,
                customHeightOffset = customHeightOffset
            });
        }

        VehicleHash[] GetVehiclesFromFiles()
        {
            // Presets and files already loaded come from vehList; any other name is loaded from
            // disk and its result is stored under that name.
            if (!vehList.TryGetValue(randomListName, out VehicleHash[] vehListByName))
            {
                vehListByName = LoadHashes(randomListName);
                vehList[randomListName] = vehListByName;
            }
            return vehListByName;
        }

        VehicleHash[] GetVehiclesFromPipe()
        {
            // Empty pieces are dropped and each id is trimmed, so "123| 456|" yields two hashes.
            return randomListName.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Select((id) =>
            {
                return SafeParseHash(id.Trim());
            }).ToArray();
        }

        VehicleHash SafeParseHash(string id)
        {
            // Ids must parse as a signed 32-bit decimal number. Anything else is logged and
            // replaced by a fixed fallback hash, so one bad id does not empty the list.
            if (int.TryParse(id, out int value))
            {
                return (VehicleHash)value;
            }
            ServiceProvider.inst.logger.LogError($"SafeParseHash: id {id} is invalid");
            return (VehicleHash)3087536137u;
        }

        VehicleHash[] LoadHashes(string fname)
        {
            try
            {
                using (StreamReader streamReader = new StreamReader(MainMod.inst.GetRelativeFilePath(fname)))
                {
                    // The file holds one hash per line, and blank lines are dropped. A line that
                    // does not parse as an int becomes 0, and each value is cast through uint to
                    // the enum.
                    VehicleHash[] array = streamReader.ReadToEnd()
                        .Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select((s) =>
                        {
                            int.TryParse(s, out int value);
                            return value;
                        })
                        .Select((n) => (VehicleHash)(uint)n)
                        .ToArray();
                    vehList[fname] = array;
                    return array;
                }
            }
            catch (Exception e)
            {
                // Any read error is logged and null is returned, which Spawn reports as a list not
                // found or empty.
                ServiceProvider.inst.logger.LogError($"SpawnRandomVeh->LoadHashes: {e}");
                return null;
            }
        }
    }
}
