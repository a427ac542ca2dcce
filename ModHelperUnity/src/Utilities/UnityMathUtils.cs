using UnityEngine;

namespace ModHelperUnity.Utilities
{
    public class UnityMathUtils
    {
        /// <summary>
        /// Random.value lies in [0, 1], so 0.5 itself gives false.
        /// </summary>
        public static bool GetRandomBool()
            => Random.value > 0.5f;

        public static int GetRandomSign()
            => GetRandomBool() ? -1 : 1;

        /// <summary>
        /// The Vector2 becomes a Vector3 with z = 0, so the point lies in the XY plane. If
        /// insideUnitCircle returns exactly zero, normalized stays zero and the result is the
        /// origin.
        /// </summary>
        public static Vector3 GetRandomPointOnCircle(float radius = 1)
            => (Random.insideUnitCircle.normalized * radius);

        /// <summary>
        /// Returns an offset in the XZ plane with y = 0, relative to the origin; the caller adds
        /// the position. The angle range is measured from forward.
        /// </summary>
        public static Vector3 GetRandomPointOnCircleInForward(Vector3 forward, float radiusMin, float radiusMax, float minAngleInDeg = -90, float maxAngleInDeg = 90)
        {
            Vector3 direction = forward;
            // Y is dropped so a tilted forward still gives a ground direction. A vertical forward
            // normalizes to zero, Atan2(0, 0) is 0, and angles are then measured from +X.
            direction.y = 0;
            direction = direction.normalized;

            if (minAngleInDeg > maxAngleInDeg)
            {
                float temp = minAngleInDeg;
                minAngleInDeg = maxAngleInDeg;
                maxAngleInDeg = temp;
            }
            float rotateAngleInDeg = Random.Range(minAngleInDeg, maxAngleInDeg);

            const float fMinRadiusValue = 0;
            const float fMaxRadiusValue = 1;
            // A negative radiusMin becomes 0 and a negative radiusMax becomes 1, then the two are
            // swapped if still reversed.
            if (radiusMin < 0)
                radiusMin = fMinRadiusValue;
            if (radiusMax < 0)
                radiusMax = fMaxRadiusValue;
            if (radiusMin > radiusMax)
            {
                float temp = radiusMin;
                radiusMin = radiusMax;
                radiusMax = temp;
            }
            float rand = Random.Range(radiusMin, radiusMax);

            Vector3 point = default(Vector3);

            // While Angle in deg convert to rad
            // Because unity using radians
            float numberInRadians = Mathf.Deg2Rad * rotateAngleInDeg;

            // numberRad atan2 by look direction
            float atan2 = Mathf.Atan2(direction.z, direction.x);
            // Atan2(z, x) is forward's angle from +X. Example: forward (0,0,1) gives π/2, so an
            // offset of 0 puts the point at (0, 0, rand), straight ahead. The default ±90° keeps
            // points in the front half-circle.
            numberInRadians += atan2;

            point.x = rand * Mathf.Cos(numberInRadians);
            point.z = rand * Mathf.Sin(numberInRadians);

            return point;
        }

        /// <summary>
        /// Find point in circle with setup min/max distance (around position)
        /// </summary>
        /// <param name="pos">Position for search area</param>
        /// <param name="minDistance">Min distance (if not setup department use 0)</param>
        /// <param name="maxDistance">Max distance (if not setup department use 10)</param>
        public static Vector3 FindRandomSpawnPointNearPosition(Vector3 pos, float minDistance, float maxDistance)
        {
            // A negative max becomes 10. A min that is negative or above max becomes 0.
            if (maxDistance < 0)
                maxDistance = 10.0f;
            if (minDistance < 0 || minDistance > maxDistance)
                minDistance = 0.0f;

            Vector3 movePos = default(Vector3);

            float rndAngle = Random.Range(-Mathf.PI, Mathf.PI);
            float rndRadius = Random.Range(minDistance, maxDistance);
            // Floor snaps X and Z to whole units toward negative infinity, so the point can be up
            // to one unit off the exact radius.
            movePos.x = Mathf.Floor(pos.x + rndRadius * Mathf.Cos(rndAngle));
            movePos.z = Mathf.Floor(pos.z + rndRadius * Mathf.Sin(rndAngle));
            movePos.y = pos.y;

            return movePos;
        }

        /// <summary>
        /// Find point in circle with setup min/max distance (around position)
        /// Override result position by cast Y position if found
        /// </summary>
        /// <param name="pos">Position for search area</param>
        /// <param name="minDistance">Min distance (if not setup department use 0)</param>
        /// <param name="maxDistance">Max distance (if not setup department use 10)</param>
        /// <param name="yFixOffset">Offset for cast final Y position from ground</param>
        /// <param name="mask">Mask for collisions with raycast</param>
        public static Vector3 FindRandomSpawnPointNearPositionFixY(Vector3 pos, float minDistance, float maxDistance, float yFixOffset, LayerMask mask)
        {
            var movePos = FindRandomSpawnPointNearPosition(pos, minDistance, maxDistance);

            // Check grounded
            // Setup vertical pos from 10 meters for finding grounded point
            if (Physics.Raycast(movePos + Vector3.up * 10, Vector3.down, out var hitGround, 10, mask))
            {
                movePos = hitGround.point;
                movePos.y += yFixOffset;
            }

            return movePos;
        }

        public static Vector3 GetRandomVector(Vector3 randomRangeMin, Vector3 randomRangeMax)
        {
            float x = Random.Range(randomRangeMin.x, randomRangeMax.x);
            float y = Random.Range(randomRangeMin.y, randomRangeMax.y);
            float z = Random.Range(randomRangeMin.z, randomRangeMax.z);

            return new Vector3(x, y, z);
        }

        public static void LookAt(Transform obj, Transform target)
        {
            Vector3 direction = target.position - obj.position;
            obj.rotation = Quaternion.LookRotation(direction);
        }
    }
}
