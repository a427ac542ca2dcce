/*
 * Random helpers for placing points and objects. Circle points are drawn in the XY plane, spawn
 * and forward-facing points in the XZ plane, and a raycast variant snaps the height to colliders.
 * Out-of-range radius and distance arguments are replaced with defaults or swapped rather than
 * rejected.
 */
using UnityEngine;

namespace ModHelperUnity
{
    public class MathUtility
    {
        #region utility methods
        
        public static bool RandomBool()
        {
            // Random.value lies in [0, 1], so this is true only for values strictly above 0.5.
            return Random.value > 0.5f;
        }

        public static int GetRandomSign()
        {
            // Maps false to +1 and true to −1.
            return RandomBool() == false ? 1 : -1;
        }

        // random point on a circle of the given radius (XY plane)
        public static Vector3 GetRandomPointOnCircle(float radius = 1.0f)
        {
            // The Vector2 result converts to a Vector3 with z = 0.
            return Random.insideUnitCircle.normalized * radius;
        }

        // angles in deg, default to the target direction in the XZ plane
        public static Vector3 GetRandomPointOnCircleInForward(Vector3 forward, float radiusMin, float radiusMax, float minAngleInDeg = -90.0f, float maxAngleInDeg = 90.0f)
        {
            // flat forward to XZ plane
            Vector3 flatForward = forward;
            flatForward.y = 0.0f;
            flatForward = flatForward.normalized;

            // Swapping lets callers pass the angle bounds in either order.
            if(minAngleInDeg > maxAngleInDeg)
            {
                float tempAngle = minAngleInDeg;
                minAngleInDeg = maxAngleInDeg;
                maxAngleInDeg = tempAngle;
            }
            
            float angleInDeg = Random.Range(minAngleInDeg, maxAngleInDeg);

            // A negative radiusMin becomes 0 but a negative radiusMax becomes 1, and the swap
            // below then orders them: (3, −2) gives max 1, then min 1 and max 3.
            if(radiusMin < 0.0f)
            {
                radiusMin = 0.0f;
            }
            
            if(radiusMax < 0.0f)
            {
                radiusMax = 1.0f;
            }

            if(radiusMin > radiusMax)
            {
                float temp = radiusMin;
                radiusMin = radiusMax;
                radiusMax = temp;
            }

            float radius = Random.Range(radiusMin, radiusMax);

            Vector3 result = new Vector3();
            
            float angle = Mathf.Deg2Rad * angleInDeg; // deg to rad
            // Atan2(z, x) is the heading of flatForward from +X toward +Z, and the random offset
            // is added to it. Forward (0, 0, 1) gives 90°, so offset 0 puts the point at (0, 0,
            // radius) and +90° at (−radius, 0, 0). A vertical forward flattens to zero, and
            // Atan2(0, 0) = 0 makes +X the heading.
            float angleNormal = Mathf.Atan2(flatForward.z, flatForward.x);
            angle += angleNormal;
            result.x = radius * Mathf.Cos(angle);
            result.z = radius * Mathf.Sin(angle);

            // The point is an offset around the origin with y = 0; add it to a position to place
            // it in the world.
            return result;
        }
        
        public static Vector3 FindRandomSpawnPointNearPosition(Vector3 pos, float minDistance, float maxDistance)
        {
            if(maxDistance < 0.0f)
            {
                maxDistance = 10.0f;
            }
            // A negative maxDistance becomes 10, and a negative minDistance or one above
            // maxDistance becomes 0.
            if(minDistance < 0.0f || minDistance > maxDistance)
            {
                minDistance = 0.0f;
            }

            float spawnAngle = Random.Range(-Mathf.PI, Mathf.PI);
            float spawnRadius = Random.Range(minDistance, maxDistance);

            // in XZ plane

            Vector3 spawnPos;
            // X and Z are floored to whole units: pos.x 3.7 with an offset of −0.2 gives 3.5 and
            // then 3. The y of pos is kept.
            spawnPos.x = Mathf.Floor(pos.x + spawnRadius * Mathf.Cos(spawnAngle));
            spawnPos.z = Mathf.Floor(pos.z + spawnRadius * Mathf.Sin(spawnAngle));
            spawnPos.y = pos.y;
            
            return spawnPos;
        }

        // alert: use cpu power (if mask is too large slows down a lot)
        public static Vector3 FindRandomSpawnPointNearPositionFixY(Vector3 pos, float minDistance, float maxDistance, float yFixOffset, LayerMask mask)
        {
            Vector3 spawnPos = FindRandomSpawnPointNearPosition(pos, minDistance, maxDistance);

            RaycastHit hit;
            // The ray starts 10 units above the point and is 10 units long, so it finds surfaces
            // in mask only between the original height and 10 units above it. Without a hit, the
            // point is returned unchanged and yFixOffset is not applied.
            bool isFixedHeight = Physics.Raycast(spawnPos + Vector3.up * 10.0f, Vector3.down, out hit, 10.0f, mask);
            if(isFixedHeight)
            {
                spawnPos = hit.point;
                spawnPos.y += yFixOffset;
            }

            return spawnPos;
        }

        // generate random vector in range
        public static Vector3 GetRandomVector(Vector3 randomRangeMin, Vector3 randomRangeMax)
        {
            // Each axis is drawn independently within its own bounds.
            float width = Random.Range(randomRangeMin.x, randomRangeMax.x);
            float height = Random.Range(randomRangeMin.y, randomRangeMax.y);
            float depth = Random.Range(randomRangeMin.z, randomRangeMax.z);
            return new Vector3(width, height, depth);
        }

        public static void LookAt(Transform obj, Transform target)
        {
            Vector3 dirToTarget = target.position - obj.position;
            // LookRotation uses world up, so the object's forward axis points at the target.
            obj.rotation = Quaternion.LookRotation(dirToTarget);
        }

        #endregion
    }
}
