/*
 * Geometry helpers that convert between angles, directions, headings and positions around the
 * world and the camera. ScreenToWorld derives camera right and up axes by calling
 * RotationToDirection on rotations offset by 10 degrees, projects reference points with
 * World3DToScreen2dRel, and scales those axes by the ratio of the requested screen offset to the
 * measured one. DirectionFromScreenCentre uses it at screen offset (0,0). Camera rotations are in
 * degrees, while RotateBy and GetHeadingFromCoords work in radians.
 */
using System;
using GTA;
using GTA.Math;
using GTA.Native;
using Vector3 = GTA.Math.Vector3;

namespace InteractiveGTA5
{
    public static class HelperCoords
    {
        /// <summary>
        /// angle is in degrees, counted from the +X axis, and Z is kept. Example: radius 2, angle
        /// 90 gives (X, Y+2, Z), up to float rounding.
        /// </summary>
        public static Vector3 PointOnCircle(Vector3 myPos, float radius, float angle)
        {
            var rad = angle * Math.PI / 180;
            var pos = new Vector3
            {
                X = (float) (radius * Math.Cos(rad) + myPos.X),
                Y = (float) (radius * Math.Sin(rad) + myPos.Y),
                Z = myPos.Z
            };

            return pos;
        }
                
        public static Vector3 DirectionFromScreenCentre()
        {
            var camRot = World.RenderingCamera.Position;
            return (ScreenToWorld(0, 0) - camRot).Normalized;
        }
        
        public static Vector3 RotationToDirection(Vector3 rotation)
        {
            // 0.017453292 is pi/180, which converts degrees to radians.
            var z = rotation.Z * 0.017453292f; // r.z
            var x = rotation.X * 0.017453292f; // r.x
            // Heading Z sets the horizontal direction and pitch X tilts it; the horizontal part is
            // scaled by |cos(pitch)| so the result has unit length. Example: rotation (0,0,0)
            // gives (0,1,0), facing +Y.
            var absorb = (float) Math.Abs(Math.Cos(x));
            return new Vector3((float) (-Math.Sin(z) * absorb), (float) (Math.Cos(z) * absorb), (float) Math.Sin(x));
        }

        /// <summary>
        /// Returns radians, not degrees: atan2 of the Y difference over the X difference, measured
        /// from +X. The locals deltaX and deltaY hold the Y and X differences. Example: a target
        /// one unit along +Y gives pi/2.
        /// </summary>
        public static float GetHeadingFromCoords(Vector3 source, Vector3 target)
        {
            var deltaX = target.Y - source.Y;
            var deltaY = target.X - source.X;
            var headingRad = Math.Atan2(deltaX, deltaY);
            return (float) headingRad;
        }
        /// <summary>
        /// angle is in radians; the point turns counter-clockwise about the Z axis in the XY plane,
        /// and Z is left unchanged.
        /// </summary>
        public static Vector3 RotateBy(Vector3 point, float angle)
        {
            var cos = Math.Cos(angle);
            var sin = Math.Sin(angle);

            return new Vector3( (float)(point.X * cos - point.Y*sin), (float) (point.X * sin + point.Y * cos), point.Z);
        }
        public static Vector3 DirectionToRotation(Vector3 direction, float y = 0.0f)
        {
            // Normalize the vector
            direction.Normalize();

            // Calculate the rotation
            const double radiansToDegrees = 180 / Math.PI;
            // Pitch is the elevation above the horizontal plane. The heading uses atan2(-X, Y),
            // which inverts RotationToDirection's convention, so (0,1,0) maps to rotation (0, y,
            // 0).
            var pitch = (float) (Math.Atan2(direction.Z, Math.Sqrt(direction.X * direction.X + direction.Y * direction.Y)) * radiansToDegrees);
            var rotZ = (float) (Math.Atan2(-direction.X, direction.Y) * radiansToDegrees);

            // Angle in degrees
            return new Vector3(pitch, y, rotZ);
        }
        /// <param name="pos">world position</param>
        /// <param name="x">0 &lt; x &lt; 1.0f</param>
        /// <param name="y">0 &lt; y &lt; 1.0f</param>
        public static bool World3DToScreen2dRel(Vector3 pos, ref float x, ref float y)
        {
            OutputArgument xOut = new OutputArgument();
            OutputArgument yOut = new OutputArgument();

            // When the native reports that the point projects onto the screen, x and y receive its
            // normalised screen coordinates and true is returned.
            bool returnValue = Function.Call<bool>(Hash.GET_SCREEN_COORD_FROM_WORLD_COORD, pos.X, pos.Y, pos.Z, xOut, yOut);

            if (returnValue)
            {
                x = xOut.GetResult<float>();
                y = yOut.GetResult<float>();

                return true;
            }

            // When projection fails, the caller's incoming x and y are remapped from the 0..1
            // range to -1..1 and false is returned. ScreenToWorld ignores these values on failure.
            x = (x - 0.5f) * 2;
            y = (y - 0.5f) * 2;

            return false;
        }
        public static Vector3 GetCoordsFromCam(float distance)
        {
            var rot = GameplayCamera.Rotation;
            rot *= 0.017453292f;
            var pos = GameplayCamera.Position;
            // rot.Y is reused to hold the horizontal length, distance times cos(pitch). The
            // heading is negated to match RotationToDirection's -sin/cos convention. Example:
            // pitch 0, heading 0 and distance 10 give a point 10 units along +Y from the camera.
            rot.Y = distance * (float) Math.Cos(rot.X);
            pos.X += rot.Y * (float) Math.Sin(-rot.Z); //x
            pos.Y += rot.Y * (float) Math.Cos(-rot.Z); //y
            pos.Z += distance * (float) Math.Sin(rot.X);
            return pos;
        }
        
        public static Vector3 ScreenToWorld(float x, float y)
        {
            var cam = World.RenderingCamera;
            var camRot = cam.Rotation;
            var camPos = cam.Position;
            const float scale = 0f;
            const float depth = 0f;
            var camDirection = RotationToDirection(camRot);
            var rotUp = camRot + new Vector3(10, 0, 0);
            var rotDown = camRot + new Vector3(-10, 0, 0);
            var rotLeft = camRot + new Vector3(0, 0, -10);
            var rotRight = camRot + new Vector3(0, 0, 10);
            // The difference between directions 10 degrees to either side approximates the
            // camera's right axis; the up axis is formed the same way from the pitch offsets.
            var camRight = RotationToDirection(rotRight) - RotationToDirection(rotLeft);
            var camUp = RotationToDirection(rotUp);
            camUp -= RotationToDirection(rotDown);
            // Camera roll (rotation Y) turns both axes so they follow a tilted camera.
            var rollRad = -(float) (camRot.Y * Math.PI / 180.0);
            var camRightRoll = (camRight * (float) Math.Cos(rollRad)) - (camUp * (float) Math.Sin(rollRad));
            var camUpRoll = (camRight * (float) Math.Sin(rollRad)) + (camUp * (float) Math.Cos(rollRad));
            var point3DZero = camPos + camDirection * 10.0f;
            var point2DZeroX = scale;
            var point2DZeroY = depth;
            // This projects a point one right-plus-up step from the point 10 units ahead, to
            // measure how far those axes move on screen. If either projection fails, the point
            // straight ahead is returned.
            if (!World3DToScreen2dRel(point3DZero + camRightRoll + camUpRoll, ref point2DZeroX, ref point2DZeroY))
            {
                return camPos + (camDirection * 10);
            }

            var point3D = camPos + (camDirection * 10.0f);
            var point2DX = 0f;
            var point2DY = 0f;
            if (!World3DToScreen2dRel(point3D, ref point2DX, ref point2DY))
            {
                return camPos + (camDirection * 10);
            }

            // A near-zero screen difference would make the scale division blow up, so the
            // straight-ahead point is returned instead.
            if (Math.Abs(point2DX - point2DZeroX) < 0.001f || Math.Abs(point2DY - point2DZeroY) < 0.001f)
            {
                return camPos + (camDirection * 10);
            }

            // Example: if the offset point lands 0.2 horizontally from the centre point and x is
            // 0.1, scaleX is 0.5, which moves half a right-axis step.
            var scaleX = x / (point2DZeroX - point2DX);
            var scaleY = y / (point2DZeroY - point2DY);
            var point3DConverted = camPos + (camDirection * 10.0f) + (camRightRoll * scaleX) + (camUpRoll * scaleY);
            return point3DConverted;
        }
    }
}
