using UnityEngine;

namespace plugin_command_manager.Data
{
    /*
     * Base command params
     * 
     * "id":"move",
     * "args":[
     *  "duration_ms":"7000",
     *  "x":"0",
     *  "y":"0",
     *  "rnd_min_x":"10",           [optional parameter, default value is 0], min postion radix X randomized
     *  "rnd_max_x":"90",           [optional parameter, default value is 0], max postion radix X randomized
     *  "rnd_min_y":"10",           [optional parameter, default value is 0], min postion radix Y randomized
     *  "rnd_max_y":"90",           [optional parameter, default value is 0], max postion radix Y randomized
     *  "vx":"0",
     *  "vy":"0",
     *  "rnd_min_vx": 0,            [optional parameter, default value is 0], min speed by X randomized
     *  "rnd_max_vx": 5             [optional parameter, default value is 0], max speed by X randomized
     *  "rnd_min_vy": 0            [optional parameter, default value is 0], min speed by Y randomized
     *  "rnd_max_vy": 5             [optional parameter, default value is 0], max speed by Y randomized
     *  "rot_vx":"0",
     *  "rot_vy":"0",
     *  "rot_vz":"0"
     * ]
     */
    public class MovePoint
    {
        public const int BASE_SCREEN_WIDTH = 1920; 
        public const int BASE_SCREEN_HEIGHT = 1080;

        public float durationInSec;
        private readonly float x;
        private readonly float y;
        private float randomizedOffsetX;
        private float randomizedOffsetY;
        private readonly float speedX; // it should be positive always
        private readonly float speedY; // it should be positive always
        private readonly float rndMinX;
        private readonly float rndMaxX;
        private readonly float rndMinY;
        private readonly float rndMaxY;
        private readonly float rndMinSpeedX;
        private readonly float rndMaxSpeedX;
        private readonly float rndMinSpeedY;
        private readonly float rndMaxSpeedY;
        private float randomizedSpeedOffsetX;
        private float randomizedSpeedOffsetY;

        public float rotSpeedXDegree;
        public float rotSpeedYDegree;
        public float rotSpeedZDegree;

        public float scaleX;
        public float scaleY;
        
        /// <summary>
        /// Unknown or missing names fall back to their defaults. Scale is in percent, so 100 means
        /// unchanged size.
        /// </summary>
        public MovePoint(CommandArgsConverter converter, string strToParse, System.Action<string> log = null)
        {
            var namedParameters = new NamedParameters(converter, strToParse, log);

            var durationMs = namedParameters.GetInt("duration_ms", 0);
            // Example: duration_ms 7000 gives 7 seconds.
            durationInSec = durationMs / 1000.0f;
            
            x = namedParameters.GetFloat("x", 0);
            y = namedParameters.GetFloat("y", 0);
            rndMinX = namedParameters.GetFloat("rnd_min_x", 0);
            rndMaxX = namedParameters.GetFloat("rnd_max_x", 0);
            rndMinY = namedParameters.GetFloat("rnd_min_y", 0);
            rndMaxY = namedParameters.GetFloat("rnd_max_y", 0);
            // Only the magnitude of the speed is kept, so direction must come from elsewhere; a
            // negative input behaves like a positive one.
            speedX = Mathf.Abs(namedParameters.GetFloat("vx", 0));
            speedY = Mathf.Abs(namedParameters.GetFloat("vy", 0));
            rndMinSpeedX = namedParameters.GetFloat("rnd_min_vx", 0);
            rndMaxSpeedX = namedParameters.GetFloat("rnd_max_vx", 0);
            rndMinSpeedY = namedParameters.GetFloat("rnd_min_vy", 0);
            rndMaxSpeedY = namedParameters.GetFloat("rnd_max_vy", 0);

            rotSpeedXDegree = namedParameters.GetFloat("rot_vx", 0);
            rotSpeedYDegree = namedParameters.GetFloat("rot_vy", 0);
            rotSpeedZDegree = namedParameters.GetFloat("rot_vz", 0);

            // scale_x and scale_y are read even though the usage comment above does not list them.
            scaleX = namedParameters.GetFloat("scale_x", 100);
            scaleY = namedParameters.GetFloat("scale_y", 100);
        }

        public float NormalizedScaleX => scaleX / 100.0f;

        public float NormalizedScaleY => scaleY / 100.0f;
        
        /// <summary>
        /// A random range applies when either bound is nonzero; if both bounds are 0, the
        /// offset is 0. Example: min 10, max 90 gives a value in [10, 90).
        /// </summary>
        private static float GetRandomizeOffset(float min, float max)
        {
            if (Utils.IsNotZeroFloat(min) || Utils.IsNotZeroFloat(max))
            {
                return (float)(min + Utils.random.NextDouble() * (max - min));
            }
            
            return 0;
        }

        /// <summary>
        /// This must be called before the GetScaled methods to take effect; until then, the offsets
        /// are 0.
        /// </summary>
        public void RandomizeCoordinateOffsets()
        {
            randomizedOffsetX = GetRandomizeOffset(rndMinX, rndMaxX);
            randomizedOffsetY = GetRandomizeOffset(rndMinY, rndMaxY);
            randomizedSpeedOffsetX = GetRandomizeOffset(rndMinSpeedX, rndMaxSpeedX);
            randomizedSpeedOffsetY = GetRandomizeOffset(rndMinSpeedY, rndMaxSpeedY);
        }
        
        /// <summary>
        /// x is a percentage of the width. Example: x 0 with offset 50 on a 1280 width gives 640.
        /// </summary>
        public float GetScaledX(float width)
        {
            return width * (x + randomizedOffsetX) / 100;
        }
        
        public float GetScaledY(float height)
        {
            return height * (y + randomizedOffsetY) / 100;
        }

        /// <summary>
        /// Speeds are in 1920x1080 pixels and scale with screen size. Example: speed 5 on a 3840
        /// width gives 10.
        /// </summary>
        public float GetScaledSpeedX(float width)
        {
            return width / BASE_SCREEN_WIDTH * (speedX + randomizedSpeedOffsetX);
        }

        public float GetScaledSpeedY(float height)
        {
            return height / BASE_SCREEN_HEIGHT * (speedY + randomizedSpeedOffsetY);
        }
    }
}
