/*
 * Replaces the game view for a set time with a camera looking almost straight down on the player.
 * ActivateViewFromTopTimer creates the camera, registers OnUpdate as a per-frame handler and
 * schedules a timer task. OnUpdate keeps the camera rendering and following the player at
 * relativePos, raising it while the player sprints or drives fast. When the timer ends, isActive
 * is cleared and the camera is dropped, either at once or later by OnUpdate.
 */
using GardaTec.Services;
using GTA;
using GTA.Math;
using ModHelper;
using ModHelper.Interfaces;
using System;
using System.Collections.Generic;

namespace GardaTec.Events
{
    class ViewFromTop : IConsoleCommand
    {
        readonly ServiceProvider serviceProvider = ServiceProvider.inst;

        bool isActive = false;
        Camera topCam;
        /// <summary>
        /// Offset of the camera from the player. Its Z moves in 0.14 steps, between about maxZ and
        /// maxZ plus 3 on foot or plus 5 in a vehicle.
        /// </summary>
        Vector3 relativePos;
        float maxZ;

        public virtual string Id => "view_from_top";

        [Obsolete]
        public virtual bool Execute(IEnumerable<string> args)
        {
            var reader = args?.GetEnumerator();
            var argsReader = serviceProvider.commandArgsReader;
            int timer = argsReader.ReadInt(reader, 30);
            // The second argument is the resting camera height above the player, 30 by default.
            maxZ = argsReader.ReadFloat(reader, 30f);

            if (!isActive)
            {
                isActive = true;
            }
            ActivateViewFromTopTimer(timer);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        void DestroyCamera(Camera camera)
        {
            if (camera != null && camera.Exists())
            {
                camera.IsActive = false;
                camera.Delete();
            }
        }

        [Obsolete]
        void OnUpdate(object sender, float dt)
        {
            Camera currentRenderCam = World.RenderingCamera;
            if (!isActive)
            {
                // After the timer has ended, a top camera that is still rendering is reset here,
                // which covers the case where the finish action left it.
                if (currentRenderCam.Handle == topCam?.Handle)
                {
                    serviceProvider.logger.LogInfo($"fix cam");
                    World.RenderingCamera = null;
                    DestroyCamera(topCam);
                    topCam = null;
                }
                return;
            }
            if (!Game.IsCutsceneActive)
            {
                // Outside cutscenes, the top camera is put back on each frame if another camera
                // has taken over.
                if (currentRenderCam.Handle != topCam.Handle)
                {
                    World.RenderingCamera = topCam;
                }
            }
            // Holding aim hands rendering back to the gameplay camera; outside cutscenes, the next
            // update without aim assigns the top camera again.
            if (Game.IsControlPressed(GTA.Control.Aim))
            {
                World.RenderingCamera = null;
                return;
            }
            if (topCam != null && topCam.Exists() && topCam.IsActive)
            {
                var player = Game.Player.Character;
                Vector3 playerPos;
                if (!player.IsInVehicle())
                {
                    if (player.IsSprinting)
                    {
                        // With maxZ 30, sprinting adds 0.14 per update while Z is below 33, so 22
                        // updates lift it to 33.08; stopping the sprint lowers it the same way,
                        // back to about 30.
                        if (relativePos.Z < maxZ + 3.0f)
                        {
                            relativePos.Z += 0.14f;
                        }
                    }
                    else
                    {
                        if (relativePos.Z > maxZ)
                        {
                            relativePos.Z -= 0.14f;
                        }
                    }
                    playerPos = player.Position;
                }
                else
                {
                    Vehicle playerVeh = player.CurrentVehicle;
                    if (playerVeh != null)
                    {
                        // Speed is in m/s and 3.6 converts it to km/h; above 30 km/h the camera
                        // climbs up to maxZ plus 5.
                        if ((playerVeh.Speed * 3.6f) > 30f)
                        {
                            if (relativePos.Z < maxZ + 5.0f)
                            {
                                relativePos.Z += 0.14f;
                            }
                        }
                        else
                        {
                            if (relativePos.Z > maxZ)
                            {
                                relativePos.Z -= 0.14f;
                            }
                        }
                    }
                    playerPos = playerVeh.Position;
                }
                var pos = playerPos + relativePos;
                topCam.Position = pos;
            }
        }
        [Obsolete]
        public void ActivateViewFromTopTimer(int timer)
        {
            if (!Game.IsCutsceneActive)
            {
                var cam = World.RenderingCamera;
                DestroyCamera(cam);
                serviceProvider.logger.LogInfo("destroy old cam");
            }
            relativePos = new Vector3(0f, -0.5f, maxZ);
            var pos = Game.Player.Character.Position;
            // A pitch of -89.5 points the camera nearly straight down, and the -0.5 Y offset sets
            // it slightly back along world Y.
            var rotation = new Vector3(-89.5f, 0, 0);
            topCam = World.CreateCamera(pos + relativePos, rotation, 45.0f);

            serviceProvider.eventEmitter.ReplaceOrAddOnUpdateHandler("view_from_top", OnUpdate);

            var data = new TimerTaskData
            {
                id = Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    isActive = false;
                    // The camera is destroyed here only if it is the one rendering; otherwise
                    // OnUpdate resets it when it finds it rendering with isActive cleared.
                    if (topCam != null && World.RenderingCamera.Handle == topCam.Handle)
                    {
                        serviceProvider.logger.LogInfo($"reset cam");
                        World.RenderingCamera = null;
                        DestroyCamera(topCam);
                        topCam = null;
                    }
                    serviceProvider.logger.LogInfo($"View from top ends");
                }
            };
            serviceProvider.scheduleManager.AppendTimerTask(data);
        }
    }
}
