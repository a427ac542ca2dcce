/*
 * Replaces the gameplay camera with a top-down camera that follows the player for a duration and
 * height read from the arguments. Activation removes the current rendering camera, creates topCam
 * above the player and schedules a timer whose finishAction tears it down; the update handler,
 * registered under Id, keeps topCam rendering, yields to the normal camera while aiming, and
 * raises or lowers the camera with the player's speed. topCam, relativePos and maxZ are shared
 * between these steps and set again on each Execute.
 */
using EventsIO.Interfaces;
using GTA.Math;
using ModHelper.Interfaces;
using System.Collections.Generic;

namespace InteractiveGTA5.Events
{
    public class ViewFromTop : IStoryModeConsoleCommand, IForceEnd, IDuration
    {
        public string Id => "view_from_top";
        public bool IsActive { get; private set; } = false;

        private GTA.Camera topCam;
        private Vector3 relativePos;
        private float maxZ;

        public bool Execute(IEnumerable<string> args)
        {
            var argEnumerator = args?.GetEnumerator();
            var argsReader = HelperServices.inst.commandArgsReader;
            // Argument order matters: the first value is the duration, 90 seconds by default, and
            // the second the base height maxZ, 60 by default.
            var timer = argsReader.ReadFloat(argEnumerator, 90f);
            maxZ = argsReader.ReadFloat(argEnumerator, 60f);

            IsActive = true;
            ActivateViewFromTopTimer(timer);

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args) => true;

        private void ActivateViewFromTopTimer(float timer)
        {
            HelperServices.inst.eventEmitter.ReplaceOrAddOnUpdateHandler(Id, OnUpdate);

            // During a cutscene the rendering camera is left alone.
            if (!GTA.Game.IsCutsceneActive)
            {
                var oldCam = GTA.World.RenderingCamera;
                DestroyCamera(oldCam);
                Tools.Log("destroy old cam");
            }

            // Offsets are in world axes: maxZ straight up and half a unit toward negative Y; pitch
            // -89.5 points the camera almost straight down, with a 45 degree field of view.
            relativePos = new Vector3(0f, -0.5f, maxZ);
            var worldPos = GTA.Game.Player.Character.Position;
            var worldRot = new Vector3(-89.5f, 0f, 0f);
            topCam = GTA.World.CreateCamera(worldPos + relativePos, worldRot, 45f);

            var timerTask = new ModHelper.TimerTaskData
            {
                id = Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    IsActive = false;

                    // The camera is released here only if it is the one rendering; otherwise the
                    // inactive branch of OnUpdate releases it if it later becomes the rendering
                    // camera.
                    if (topCam != null && GTA.World.RenderingCamera.Handle == topCam.Handle)
                    {
                        Tools.Log("reset cam");
                        GTA.World.RenderingCamera = null;
                        DestroyCamera(topCam);
                        topCam = null;
                    }
                    Tools.Log($"{Id} ends");
                }
            };
            HelperServices.inst.scheduleManager.AppendTimerTask(timerTask, false);
        }

        private void OnUpdate(object sender, float dt)
        {
            var cam = GTA.World.RenderingCamera;

            if (!IsActive)
            {
                // Catches topCam still rendering after the event ended and hands rendering back to
                // the game camera.
                if (cam.Handle == topCam?.Handle)
                {
                    Tools.Log("fix cam");
                    GTA.World.RenderingCamera = null;
                    DestroyCamera(topCam);
                    topCam = null;
                }
                return;
            }

            // Taken back every frame, so anything that switches cameras during the event is
            // overridden on the next update.
            if (!GTA.Game.IsCutsceneActive && cam.Handle != topCam.Handle)
                GTA.World.RenderingCamera = topCam;

            // Aiming hands back the gameplay camera for this frame only; the check above switches
            // back to topCam once aim is released.
            if (GTA.Game.IsControlPressed(GTA.Control.Aim))
            {
                GTA.World.RenderingCamera = null;
                return;
            }

            if (topCam != null && topCam.Exists() && topCam.IsActive)
            {
                var player = GTA.Game.Player.Character;
                Vector3 worldPos;

                if (!player.IsInVehicle())
                {
                    // On foot, sprinting lifts the camera by 0.14 per frame up to about maxZ + 3
                    // and it sinks back toward maxZ otherwise; the test runs before the step, so
                    // the height can pass the limit by up to one step. At 60 frames per second
                    // that is 8.4 units per second.
                    if (player.IsSprinting)
                    {
                        if (relativePos.Z < maxZ + 3f)
                            relativePos.Z += 0.14f;
                    }
                    else
                    {
                        if (relativePos.Z > maxZ)
                            relativePos.Z -= 0.14f;
                    }

                    worldPos = player.Position;
                }
                else
                {
                    var veh = player.CurrentVehicle;
                    if (veh != null)
                    {
                        // Speed is in metres per second; times 3.6 gives km/h, so above 30 km/h,
                        // about 8.3 m/s, the limit rises to maxZ + 5.
                        if (veh.Speed * 3.6f > 30f)
                        {
                            if (relativePos.Z < maxZ + 5f)
                                relativePos.Z += 0.14f;
                        }
                        else
                        {
                            if (relativePos.Z > maxZ)
                                relativePos.Z -= 0.14f;
                        }
                    }
                    worldPos = veh.Position;
                }

                // Only position follows the player; the rotation set at creation stays fixed.
                topCam.Position = worldPos + relativePos;
            }
        }

        private void DestroyCamera(GTA.Camera camera)
        {
            // Deactivated before deletion; null or already removed cameras are skipped.
            if (camera != null && camera.Exists())
            {
                camera.IsActive = false;
                camera.Delete();
            }
        }

        public float DurationInSec => HelperServices.inst.scheduleManager.GetTimerTaskDurationInSec(Id);

        public void ForceEnd()
        {
            HelperServices.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
        }
    }
}
