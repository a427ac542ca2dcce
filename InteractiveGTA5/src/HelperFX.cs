/*
 * Particle-effect helpers that make sure a named effect asset is loaded before starting one-shot
 * effects at a point or on an entity, or looped effects attached to an entity. Each starter calls
 * RequestAssetFX, and if loading fails it logs and returns. Otherwise it selects the asset with
 * USE_PARTICLE_FX_ASSET immediately before the start call.
 */
using System;
using GTA;
using GTA.Math;
using GTA.Native;

namespace InteractiveGTA5
{
    public static class HelperFX
    {
        public static bool RequestAssetFX(string name)
        {
            if (Function.Call<bool>(Hash.HAS_NAMED_PTFX_ASSET_LOADED, name))
                return true;
            // Polls for about one second at most. Because this is a do-while loop, at least one
            // request is made even if the deadline has already passed.
            var now = DateTime.UtcNow + TimeSpan.FromSeconds(1);
            do
            {
                Function.Call(Hash.REQUEST_NAMED_PTFX_ASSET, name);
                // Yielding lets the game run a frame so the asset can load between checks.
                Script.Yield();
                if (Function.Call<bool>(Hash.HAS_NAMED_PTFX_ASSET_LOADED, name))
                    return true;
            } while (now > DateTime.UtcNow);

            return false;
        }

        public static void CreatePTFXAtPoint(string asset, string name, Vector3 pos, Vector3 rot, float scale)
        {
            if (!RequestAssetFX(asset))
            {
                Tools.LogError("error, can't load fx");
                return;
            }

            Function.Call(Hash.USE_PARTICLE_FX_ASSET, asset);
            Function.Call(Hash.START_PARTICLE_FX_NON_LOOPED_AT_COORD, name, pos.X, pos.Y, pos.Z, rot.X, rot.Y, rot.Z, scale, 0, 0, 0);
        }

        public static int CreateLoopedFX(string asset, string name, Entity entity, Vector3 offset, Vector3 rot, float scale, float flow = 1f, float damage = 1f)
        {
            if (!RequestAssetFX(asset))
            {
                Tools.LogError("error, can't load fx");
                return -1;
            }

            Function.Call(Hash.USE_PARTICLE_FX_ASSET, asset);

            // Returns the native's looped-effect handle, or -1 if the asset did not load. The flow
            // and damage evolution values are set on that handle right after the effect starts.
            var fxHandle = Function.Call<int>(Hash.START_PARTICLE_FX_LOOPED_ON_ENTITY, name, entity.Handle, offset.X, offset.Y, offset.Z, rot.X, rot.Y, rot.Z, scale, 0, 0, 0);
            Function.Call(Hash.SET_PARTICLE_FX_LOOPED_EVOLUTION, fxHandle, "flow", flow, 0);
            Function.Call(Hash.SET_PARTICLE_FX_LOOPED_EVOLUTION, fxHandle, "damage", damage, 0);

            return fxHandle;
        }

        public static void RemoveLoopedFX(Entity entity)
        {
            Function.Call(Hash.REMOVE_PARTICLE_FX_FROM_ENTITY, entity.Handle);
        }

        public static void CreatePTFX(string asset, string name, Entity entity, Vector3 pos, Vector3 rot, float scale, int pedBone = -1)
        {
            if (!RequestAssetFX(asset))
            {
                Tools.LogError("error, can't load fx");
                return;
            }

            Function.Call(Hash.USE_PARTICLE_FX_ASSET, asset);

            // Each call tints the next non-looped effect with a random colour, with each channel
            // in 0..1.
            Function.Call(Hash
                .SET_PARTICLE_FX_NON_LOOPED_COLOUR, (float)Tools.rnd.NextDouble(), (float)Tools.rnd.NextDouble(), (float)Tools.rnd.NextDouble());

            // A handle of 0 means no game entity, so pos and rot are used in world space.
            // Otherwise they are relative to the entity, and nothing is spawned if the entity no
            // longer exists.
            if (entity.Handle == 0)
            {
                Function.Call(Hash.START_PARTICLE_FX_NON_LOOPED_AT_COORD, name, pos.X, pos.Y, pos.Z, rot.X, rot.Y, rot.Z, scale, 0, 0, 0);
            }
            else if (entity.Exists())
            {
                // -1 means no ped bone; any other value attaches the effect to that bone of the
                // ped.
                if (pedBone != -1)
                    Function.Call(Hash.START_PARTICLE_FX_NON_LOOPED_ON_PED_BONE, name, entity.Handle, pos.X, pos.Y,
                        pos.Z, rot.X, rot.Y, rot.Z, pedBone, scale, 0, 0, 0);
                else
                    Function.Call(Hash.START_PARTICLE_FX_NON_LOOPED_ON_ENTITY, name, entity.Handle, pos.X, pos.Y, pos.Z, rot.X, rot.Y, rot.Z, scale, 0, 0, 0);
            }
        }
    }
}
