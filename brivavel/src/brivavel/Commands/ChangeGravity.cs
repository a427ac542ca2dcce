/*
 * Temporarily replaces only the vertical part of Unity's global Physics.gravity, keeping x and z.
 * It then schedules a timer under this command's Id whose finish action restores the captured
 * gravity and clears IsActive.
 */
using brivavel.Commands.Interfaces;
using ModHelper;
using UnityEngine;
using System.Collections.Generic;
using brivavel.Services;

namespace brivavel.Commands
{
    internal class ChangeGravity : IInternalStandaloneCommand
    {
        public string Id => "change_gravity";
        public bool IsValidCommandArgs(IEnumerable<string> args) => true;
        public bool IsActive { get; private set; } = false;

        private Vector3 originalGravity;
        private bool saved = false;

        public bool Execute(IEnumerable<string> args)
        {
            var reader = ArgsReaderFactory.NewReader(args);
            float durationTimeInSec = reader.ReadFloat(30f);
            float newGravityValue = reader.ReadFloat(-3f);

            // originalGravity is captured on the first run only, and saved is never cleared. Every
            // restore therefore returns to that first value, even when a call arrives while
            // gravity is already changed.
            if (!saved)
            {
                saved = true;
                originalGravity = Physics.gravity;
            }
            
            // Example: starting from (0, -9.81, 0), the default argument gives (0, -3, 0) for 30
            // seconds.
            Physics.gravity = new Vector3(originalGravity.x, newGravityValue, originalGravity.z);

            IsActive = true;
            ServiceProvider.inst.scheduleManager.AppendTimerTask(new TimerTaskData
            {
                id = Id,
                durationInSec = durationTimeInSec,
                finishAction = () =>
                { 
                    IsActive = false;
                    Physics.gravity = originalGravity;
                },
            }, true);
            return true;
        }
    }
}
