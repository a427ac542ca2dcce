/*
 * Random-number and geometry helpers, plus spawn-point logic for a road laid out by a
 * ContainerSpawner. Init must store that spawner before IsOnRoad, GetXPos or PointOnRoad run,
 * since they read its start, finish and road limits. PointOnRoad picks a point ahead of the ped
 * along roadWay, raised by the spawn height. Near and past the finish, it sets the distance itself
 * and takes the X column from roadLimits via GetXPos.
 */
using GardaTec.Services;
using GTA;
using GTA.Math;
using System;
using System.Linq;

namespace GardaTec.Tools
{
    class MathHelper
    {
        /// <summary>
        /// The seed is the millisecond part of the clock, so only 1000 seeds are possible.
        /// </summary>
        public static Random rnd = new Random(DateTime.Now.Millisecond);
        private static ContainerSpawner containerSpawner;

        public static void Init(ContainerSpawner containerSpawner)
        {
            MathHelper.containerSpawner = containerSpawner;
        }

        public static bool RandomBool()
        {
            return rnd.NextDouble() < 0.5;
        }

        public static float RandomRange(float from, float to)
        {
            // Uniform in [from, to): RandomRange(15, 25) gives values from 15 up to just under 25.
            return from + (float) ((to - from)*rnd.NextDouble());
        }

        public static float ScaleCoeffFPS
        {
            get
            {
                // At 30 fps this is 2, which scales per-frame amounts to a 60 fps baseline.
                return 60f/Game.FPS;
            }
        }

        public static Vector3 PointOnCircle(Vector3 myPos, float radius, float angle)
        {
            // The angle is in degrees and the circle lies in the XY plane: radius 10 at 90 degrees
            // gives (X, Y + 10, Z).
            double num = angle * Math.PI / 180.0;
            Vector3 result;
            result.X = (float)(radius * Math.Cos(num) + myPos.X);
            result.Y = (float)(radius * Math.Sin(num) + myPos.Y);
            result.Z = myPos.Z;
            return result;
        }

        public static bool IsOnRoad()
        {
            Vector3 position = Game.Player.Character.Position;
            int width = ServiceProvider.inst.settingsService.Settings.RoadWidth;
            // offset for sidewalk
            float left = containerSpawner.StartPosition.X - containerSpawner.GetHalfWidthContainer()*2;
            float right = containerSpawner.StartPosition.X + containerSpawner.GetHalfWidthContainer() * width * 2;
            // The band starts one container width left of the start and ends RoadWidth container
            // widths to its right. With a half-width of 2 and RoadWidth 5, X must lie strictly
            // between start - 4 and start + 20.
            return position.X > left && position.X < right;
        }

        private static float GetXPos(Vector3 pedPos, float vehPosY, float finishLine)
        {
            float x = pedPos.X;

            if (!IsOnRoad())
            {
                x = pedPos.X;
            }
            else if (vehPosY >= containerSpawner.finishStartPosition.Y && vehPosY < finishLine)
            {
                // Takes the first roadLimits entry whose key is at or beyond vehPosY and picks X
                // uniformly between its two values; if no key qualifies, X stays the ped's.
                foreach (var pair in containerSpawner.roadLimits)
                {
                    if (vehPosY > pair.Key)
                    {
                        continue;
                    }

                    float k = pair.Value[1] - pair.Value[0];
                    x = (float)(rnd.NextDouble() * k + pair.Value[0]);
                    break;
                }
            }
            else if (vehPosY >= finishLine)
            {
                var lastValue = containerSpawner.roadLimits.Values.Last();
                float k = lastValue[1] - lastValue[0];
                x = (float)(rnd.NextDouble() * k + lastValue[0]);
            }
            else
            {
                // Before the finish zone, X is uniform across the road width plus one container,
                // starting one container left of the start.
                float k = (float)(rnd.NextDouble() * (containerSpawner.roadWidth + containerSpawner.GetContainerWidth()));
                x = containerSpawner.StartPosition.X - containerSpawner.GetContainerWidth() + k;
            }

            return x;
        }

        public static Vector3 PointOnRoad(Vector3 pedPos, Vector3 roadWay, float offset, float spawnHeight)
        {
            float customHeight = ServiceProvider.inst.settingsService.Settings.SpawnHeight;
            float spawnHeightInUse = customHeight != 0 ? customHeight : spawnHeight;
            float finishLine = containerSpawner.finishPosition.Y + 3;
            // Within 80 units before the finish start, or past it, the spawn distance is worked
            // out again so the point lands in the finish zone.
            if (pedPos.Y >= containerSpawner.finishStartPosition.Y - 80)
            {
                float yPos = pedPos.Y;
                if (pedPos.Y < containerSpawner.finishStartPosition.Y)
                {
                    // Example: ped Y 100, finish start 150 and finish Y 200 give a finishLine of
                    // 203 and a target Y between 150 and 203. A target of 160 sets offset to 60,
                    // which lands at Y 160 when roadWay is the unit Y axis.
                    float k = finishLine - containerSpawner.finishStartPosition.Y;
                    yPos = (float)(rnd.NextDouble() * k + containerSpawner.finishStartPosition.Y);
                    offset = yPos - pedPos.Y;
                }
                else
                {
                    // Past the finish start, the target lies between the first key beyond the ped
                    // and finishLine; if no key qualifies, offset keeps its given value.
                    foreach (var pair in containerSpawner.roadLimits)
                    {
                        if (pedPos.Y >= pair.Key)
                        {
                            continue;
                        }

                        float k = finishLine - pair.Key;
                        yPos = (float)(rnd.NextDouble() * k + pair.Key);
                        offset = yPos - pedPos.Y;
                        break;
                    }
                }

                var xPos = GetXPos(pedPos, yPos, finishLine);
                return new Vector3(xPos, pedPos.Y, pedPos.Z + spawnHeightInUse) + roadWay * offset;
            }
            
            float x;
            if (!IsOnRoad())
            {
                x = pedPos.X;
            }
            else
            {
                float k = (float)(rnd.NextDouble() * (containerSpawner.roadWidth + containerSpawner.GetContainerWidth()));
                x = containerSpawner.StartPosition.X - containerSpawner.GetContainerWidth() + k;
            }
            
            return new Vector3(x, pedPos.Y, pedPos.Z + spawnHeightInUse) + roadWay * offset;
        }
    }
}
