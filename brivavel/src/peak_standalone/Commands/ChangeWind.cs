/*
 * Starts or stops wind in the first WindChillZone found in the scene by calling its
 * RPCA_ToggleWind method through Harmony's Traverse, with a random direction and strength 1. The
 * first argument chooses "start" or "stop"; any other value, including none, logs a warning and
 * starts the wind. Every path returns true, including the one where no zone is found.
 */
using System.Collections.Generic;
using peak_standalone.Commands.Base;
using peak_standalone.Commands.Interfaces;
using peak_standalone.Services;
using UnityEngine;
using ModHelper;
using ModHelperUnity.Utilities;
using HarmonyLib;

namespace peak_standalone.Commands
{
    internal class ChangeWind : IInternalStandaloneCommand
    {
        public string Id => "change_wind";
        public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();

        public bool Execute(IEnumerable<string> args)
        {
            var reader = ArgsReaderFactory.NewReader(args);
            var statusText = reader.ReadString("");
            switch (statusText)
            {
                case "start":
                    SetWindStatus(true);
                    return true;
                case "stop":
                    SetWindStatus(false);
                    return true;
                default:
                    Utils.logger.LogWarn("undefined wind status. Will use 'start'.");
                    SetWindStatus(true);
                    return true;
            }
        }

        private void SetWindStatus(bool enable)
        {
            var manager = Object.FindFirstObjectByType<WindChillZone>();
            // With no zone in the scene, the method only logs and returns, and Execute still
            // reports true.
            if (manager == null)
            {
                Utils.logger.LogWarn("Can't find wind manager");
                return;
            }

            var managerTraverser = Traverse.Create(manager);
            var direction = GetRandomDirection();
            var strength = 1;
            managerTraverser.Method("RPCA_ToggleWind", new object[] { enable, direction, strength }).GetValue();
        }

        /// <summary>
        /// Blends a random sideways axis toward forward. For example, sign 1 and zT 0.25 lerp from
        /// (-1,0,0) toward (0,0,1) to give (-0.75,0,0.25), which normalizes to about
        /// (-0.95,0,0.32).
        /// </summary>
        private Vector3 GetRandomDirection()
        {
            int sideSign = UnityMathUtils.GetRandomSign();

            float zT = Random.Range(0.25f, 0.5f);

            return Vector3.Lerp(Vector3.left * sideSign, Vector3.forward, zT).normalized;
        }
    }
}
