/*
 * Entity utilities: one picks a random array element, the other deletes an entity and logs any
 * failure instead of throwing.
 */
using System;
using GTA;
using GTA.Math;
using GTA.Native;

namespace InteractiveGTA5
{
    public static class HelperEntities
    {
        public static Entity GetRandomObj(Entity[] objects)
        {
            // Next(n) returns 0..n-1, so only an empty array, where Next(0) gives 0, yields null.
            var t = Tools.rnd.Next(objects.Length);
            return t < objects.Length ? objects[t] : null;
        }

        public static void SafeDelete(Entity entity)
        {
            var handle = 0;
            try
            {
                if (entity == null) return;
                handle = entity.Handle;
                entity.Delete();
            }
            catch (Exception e)
            {
                Tools.LogError($"ERROR removing {handle}: {e}");
            }
        }
    }
}
