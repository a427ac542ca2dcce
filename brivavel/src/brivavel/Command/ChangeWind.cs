/*
 * Console command change_wind that reads a speed and a three-part rotation from its arguments and
 * writes them into static fields on WindPatcher. It logs the values before and after the change.
 */
using brivavel.Helper;
using brivavel.Patch;
using ModHelper;
using ModHelper.Interfaces;
using System.Collections.Generic;
using UnityEngine;

namespace brivavel.Command
{
    class ChangeWind : IConsoleCommand
    {
        public string Id => "change_wind";

        public bool Execute(IEnumerable<string> args)
        {
            var argEnu = args?.GetEnumerator();
            var reader = CommandArgsReaderFactory.Reader;
            // Arguments are read in order: speed, then rotation x, y and z. The second value
            // passed to each ReadFloat call is its fallback: 10 for speed and 1 for each axis.
            float speed = reader.ReadFloat(argEnu, 10f);
            float rotationX = reader.ReadFloat(argEnu, 1f);
            float rotationY = reader.ReadFloat(argEnu, 1f);
            float rotationZ = reader.ReadFloat(argEnu, 1f);

            ChangeWindDirection(speed, new Vector3(rotationX, rotationY, rotationZ));
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        public void ChangeWindDirection(float speed, Vector3 rotation)
        {
            // The old values are logged before they are overwritten, so the earlier wind state
            // stays visible in the log. The rotation vector is stored exactly as given, with no
            // normalising.
            LoggerFactory.Logger.Log($"current wind direction {WindPatcher.RotationSpeed} {WindPatcher.WorldRotationTargetDir}");
            WindPatcher.RotationSpeed = speed;
            WindPatcher.WorldRotationTargetDir = rotation;
            LoggerFactory.Logger.Log($"new wind direction {speed} {rotation}");
        }
    }
}
