/*
 * Static helpers built on UnityEngine.Random for random signs, vectors and spawn points around a
 * position, plus one that turns a transform toward another.
 */
using UnityEngine;

namespace ModHelperUnity
{
    public class UtilityMath
    {
        public static int GetSign()
        {
            // The integer Range excludes its upper bound, so it returns 0 or 1 with equal chance,
            // giving -1 or 1.
            if (Random.Range(0, 2) == 0)
            {
                return -1;
            }
            return 1;
        }

        public static Vector3 FindRandomSpawnPointNearPosition(Vector3 pos, float minDistance, float maxDistance)
        {
            // Bad bounds are replaced rather than rejected: a negative maximum becomes 10, and a
            // minimum that is negative or above the maximum becomes 0.
            if (maxDistance < 0)
            {
                maxDistance = 10f;
            }
            if (minDistance < 0 || minDistance > maxDistance)
            {
                minDistance = 0f;
            }

            var newPosition = default(Vector3);
            float randomAngle = UnityEngine.Random.Range(-Mathf.PI, Mathf.PI);
            float randomDistance = Random.Range(minDistance, maxDistance);

            // X and z are floored to whole units, so the result can sit up to one unit off the
            // chosen distance; for pos.x 0.5, distance 3 and angle 0, x is 3.
            newPosition.x = Mathf.Floor(pos.x + randomDistance * Mathf.Cos(randomAngle));
            newPosition.z = Mathf.Floor(pos.z + randomDistance * Mathf.Sin(randomAngle));
            newPosition.y = pos.y;
            return newPosition;
        }

        public static Vector3 FindRandomSpawnPointNearPositionFixY(Vector3 pos, float minDistance, float maxDistance, float yFixOffset, LayerMask mask)
        {
            var newPosition = FindRandomSpawnPointNearPosition(pos, minDistance, maxDistance);
            RaycastHit hit;
            // The ray starts 10 units above the point and is 10 units long, so it only finds
            // ground between that height and the point itself; otherwise the unadjusted point is
            // returned.
            if (Physics.Raycast(newPosition + Vector3.up * 10f, Vector3.down, out hit, 10f, mask))
            {
                newPosition = hit.point;
                newPosition.y += yFixOffset;
            }
            return newPosition;
        }

        public static Vector3 GetRandomVector(Vector3 randomRangeMin, Vector3 randomRangeMax)
        {
            float randomX = Random.Range(randomRangeMin.x, randomRangeMax.x);
            float randomY = Random.Range(randomRangeMin.y, randomRangeMax.y);
            float randomZ = Random.Range(randomRangeMin.z, randomRangeMax.z);

            return new Vector3(randomX, randomY, randomZ);
        }

        public static void LookAt(Transform obj, Transform target)
        {
            Vector3 direction = target.position - obj.position;
            obj.rotation = Quaternion.LookRotation(direction);
        }
    }
}
