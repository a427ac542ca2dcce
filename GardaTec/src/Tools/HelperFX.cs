/*
 * Wraps native particle-effect calls, plus a few helpers for subtitles and for debug drawing.
 * RequestAssetFX loads a named effect asset, yielding script frames for about one second at most.
 * The CreatePTFX methods call it first, then select the asset and start a one-shot effect at a
 * point, on an entity or on a ped bone.
 */
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;
using System.Drawing;

namespace GardaTec.Tools
{
    internal static class HelperFX
    {
        public static bool RequestAssetFX(string name)
        {
            if (Function.Call<bool>(Hash.HAS_NAMED_PTFX_ASSET_LOADED, name))
            {
                return true;
            }

            // The deadline is one second of wall time; Script.Yield lets the game run a frame
            // between checks, so waiting does not freeze it.
            System.DateTime time = System.DateTime.UtcNow + System.TimeSpan.FromSeconds(1);
            do
            {
                Function.Call(Hash.REQUEST_NAMED_PTFX_ASSET, name);
                Script.Yield();
                if (Function.Call<bool>(Hash.HAS_NAMED_PTFX_ASSET_LOADED, name))
                {
                    return true;
                }
            } while (time > System.DateTime.UtcNow);
            
            // False means the asset did not load in time, and callers log it and skip the effect.
            return false;
        }

        public static void CreatePTFXAtPoint(string asset, string name, Vector3 pos, Vector3 rot, float scale)
        {
            if (!RequestAssetFX(asset))
            {
                GardaTec.ServiceProvider.inst.logger.LogError("error, can't load fx");
                return;
            }

            // The asset is selected right before the start call, which plays the named effect from
            // that asset.
            Function.Call(Hash.USE_PARTICLE_FX_ASSET, asset);
            Function.Call(Hash.START_PARTICLE_FX_NON_LOOPED_AT_COORD, name, pos.X, pos.Y, pos.Z, rot.X, rot.Y, rot.Z, scale, 0, 0, 0);
        }

        public static void CreatePTFX(string asset, string name, GTA.Entity entity, Vector3 pos, Vector3 rot, float scale, int pedBone = -1)
        {
            if (!RequestAssetFX(asset))
            {
                GardaTec.ServiceProvider.inst.logger.LogError("CreatePTFX: can't load fx " + name);
                return;
            }

            Function.Call(Hash.USE_PARTICLE_FX_ASSET, asset);
            // Each call tints the next effect with random red, green and blue values from 0 to 1.
            Function.Call(Hash.SET_PARTICLE_FX_NON_LOOPED_COLOUR, (float)MathHelper.rnd.NextDouble(), (float)MathHelper.rnd.NextDouble(), (float)MathHelper.rnd.NextDouble());

            // The entity must not be null, since Handle is read first. A handle of 0 plays the
            // effect at pos in world coordinates, while a live entity takes pos and rot as offsets
            // from itself.
            if (entity.Handle == 0)
            {
                Function.Call(Hash.START_PARTICLE_FX_NON_LOOPED_AT_COORD, name, pos.X, pos.Y, pos.Z, rot.X, rot.Y, rot.Z, scale, 0, 0, 0);
                return;
            }

            if (!entity.Exists())
            {
                return;
            }

            // A value of -1 attaches the effect to the entity itself; any other value names a ped
            // bone.
            if (pedBone != -1)
            {
                Function.Call(Hash.START_PARTICLE_FX_NON_LOOPED_ON_PED_BONE, name, entity.Handle, pos.X, pos.Y, pos.Z, rot.X, rot.Y, rot.Z, pedBone, scale, 0, 0, 0);
            }
            else
            {
                Function.Call(Hash.START_PARTICLE_FX_NON_LOOPED_ON_ENTITY, name, entity.Handle, pos.X, pos.Y, pos.Z, rot.X, rot.Y, rot.Z, scale, 0, 0, 0);
            }
        }

        public static void ShowSubs(object obj, int durationInMs = 1000)
        {
            Screen.ShowSubtitle(obj.ToString(), durationInMs);
        }

        public static void ShowSubs(string s, int durationInMs = 1000)
        {
            Screen.ShowSubtitle(s, durationInMs);
        }

        public static void DrawSpawnFX(GTA.Entity entity)
        {
            HelperFX.CreatePTFX("scr_rcbarry1", "scr_alien_disintegrate", entity, GTA.Math.Vector3.Zero, GTA.Math.Vector3.Zero, 1, -1);
        }

        public static void DrawLine_ByVector(Vector3 start, Vector3 way, float lenght)
        {
            DrawLine_ByVector(start, way, lenght, Color.Red);
        }

        public static void DrawLine_ByVector(Vector3 start, Vector3 way, float lenght, Color color)
        {
            // way is normalised, so only lenght sets the length: way (3,4,0) with lenght 10 ends
            // the line at start + (6,8,0).
            World.DrawLine(start, start + way.Normalized * lenght, color);
        }
        
        public static void DrawLineBetween(Vector3 start, Vector3 end)
        {
            World.DrawLine(start, end, Color.Red);
        }

        public static void DrawText(string caption)
        {
            TextElement te = new TextElement(caption, new PointF(1180, 50), 0.9f, Color.WhiteSmoke, GTA.UI.Font.HouseScript, GTA.UI.Alignment.Right, true, true);
            // Drawn for one frame at a fixed spot, aligned right; it must be called every frame to
            // stay visible.
            te.ScaledDraw();
        }
    }
}
