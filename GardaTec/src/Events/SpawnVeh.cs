/*
 * Console command that queues vehicle spawns from positional arguments. Execute reads sixteen
 * values in a fixed order, storing most of them in fields: the vehicle hash, height and offset
 * ranges, maximum angle, a settings key, a queue name, force tuning, a height offset and a delay.
 * It then calls Spawn as many times as the settings give for that key. Each Spawn picks a random
 * height and offset within the stored ranges and hands a SpawnInfo to the entity service's queue
 * named by queueType.
 */
using System.Collections.Generic;
using GardaTec.Services;
using GardaTec.Tools;
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;
using WebSocketSharp;
using ModHelper;
using EventsIO;

namespace GardaTec.Events
{
    internal class SpawnVeh : ModHelper.Interfaces.IConsoleCommand
    {
        public string Id => "spawn_veh";

        /// <summary>
        /// These fields are written by Execute and read by Spawn, so they hold the values from the
        /// most recent call.
        /// </summary>
        private int hash;
        private int minHeight;
        private int maxHeight;
        private int minOffset;
        private int maxOffset;
        private float maxAngle;

        private string queueType;
        private float forwardForceOnCollide;
        private float forwardForceEveryFrame;
        private float forwardForceSpeedThreshold;
        private float forwardForceEveryFrameBySpeed;
        private float downForceAtSpawn;
        private float downForceEveryFrame;
        private float customHeightOffset;
        
        private int delayAfterSpawnInMs;


        public bool Execute(IEnumerable<string> args)
        {
            var commandArgsReader = ServiceProvider.inst.commandArgsReader;
            var argsEnumerator = args?.GetEnumerator();
            
            // Each read consumes the next item from the one shared enumerator, so positions are
            // fixed: first the hash, then minimum height, and so on. The second parameter of each
            // read is the default passed to the reader.
            hash = commandArgsReader.ReadInt(argsEnumerator, 15);
            minHeight = commandArgsReader.ReadInt(argsEnumerator, 15);
            maxHeight = commandArgsReader.ReadInt(argsEnumerator, 25);
            minOffset = commandArgsReader.ReadInt(argsEnumerator, 35);
            maxOffset = commandArgsReader.ReadInt(argsEnumerator, 55);
            maxAngle = commandArgsReader.ReadFloat(argsEnumerator, 0f);
            
            // The default empty key makes GetSpawnCount return 1. Any count it finds is clamped to
            // at least 1, so the loop below spawns at least once.
            var settingsKey = commandArgsReader.ReadString(argsEnumerator, "");
            var spawnCount = ServiceProvider.inst.settingsService.Settings.GetSpawnCount(settingsKey);

            queueType = commandArgsReader.ReadString(argsEnumerator, "common");

            forwardForceOnCollide = commandArgsReader.ReadFloat(argsEnumerator, 20f);
            forwardForceEveryFrame = commandArgsReader.ReadFloat(argsEnumerator, 0.3f);
            forwardForceSpeedThreshold = commandArgsReader.ReadFloat(argsEnumerator, 12f);
            forwardForceEveryFrameBySpeed = commandArgsReader.ReadFloat(argsEnumerator, 1f);
            downForceAtSpawn = commandArgsReader.ReadFloat(argsEnumerator, 5f);
            downForceEveryFrame = commandArgsReader.ReadFloat(argsEnumerator, 0f);
            customHeightOffset = commandArgsReader.ReadFloat(argsEnumerator, 10f);

            // The delay is read in milliseconds and turned into seconds in Spawn; the default 30
            // ms becomes 0.03 s.
            delayAfterSpawnInMs = commandArgsReader.ReadInt(argsEnumerator, 30);

            for (var i = 0; i < spawnCount; i++)
            {
                Spawn();
            }

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        private void Spawn()
        {       
            // Height and offset are drawn fresh on every Spawn call, so several spawns from one
            // command can differ. With the defaults they fall between 15 and 25, and between 35
            // and 55.
            var offsetZ = MathHelper.RandomRange(minHeight, maxHeight);
            var offset = MathHelper.RandomRange(minOffset, maxOffset);

            var spawnInfo = new EntityService.SpawnInfo()
            {
                hash = (VehicleHash)hash,
                offset = offset,
                offsetZ = offsetZ,
                maxAngle = maxAngle, 
                delayAfterSpawnInSec = delayAfterSpawnInMs / 1000f,
                forwardForceOnCollide = forwardForceOnCollide,
                forwardForceEveryFrame = forwardForceEveryFrame,
                forwardForceSpeedThreshold = forwardForceSpeedThreshold,
                forwardForceEveryFrameBySpeed = forwardForceEveryFrameBySpeed,
                downForceAtSpawn = downForceAtSpawn,
                downForceEveryFrame = downForceEveryFrame,
                customHeightOffset = customHeightOffset
            };

            // The queue name comes from the argument read after the settings key, defaulting to
            // "common".
            ServiceProvider.inst.entityService.AddSpawnToQueue(queueType, spawnInfo);
        }
    }
}
