/*
 * Extension methods that wrap GTA native calls for attaching an entity to another entity's bone,
 * finding a vehicle bone's world position and switching weapon components on or off. GetBoneCoord
 * first resolves the bone name to an index through GetBoneIndex, then asks for that bone's world
 * position. The weapon helpers pass the weapon and component hashes as unsigned values to natives
 * keyed on the owning ped.
 */
using System;

namespace InteractiveGTA5
{
    public static class GTA5LibExtention
    {
        public static void AttachTo(this GTA.Entity entity, GTA.Entity boneOwner, int boneIndex)
        {
            // Both vectors stay at zero, so the entity is attached exactly at the bone with no
            // positional or rotational offset.
            GTA.Math.Vector3 targetRot = new GTA.Math.Vector3();
            GTA.Math.Vector3 targetPosition = new GTA.Math.Vector3();
            
            GTA.Native.Function.Call( GTA.Native.Hash.ATTACH_ENTITY_TO_ENTITY, entity, boneOwner, boneIndex,
                targetPosition.X, targetPosition.Y, targetPosition.Z,
                targetRot.X, targetRot.Y, targetRot.Z,
                false, false, false, false, 2, true
             );
        }
        private static int GetBoneIndex(GTA.Vehicle veh, string boneName)
        {
            return GTA.Native.Function.Call<int>(GTA.Native.Hash.GET_ENTITY_BONE_INDEX_BY_NAME, veh, boneName);
        }
        public static GTA.Math.Vector3 GetBoneCoord(this GTA.Vehicle veh, string boneName)
        {
            return GTA.Native.Function.Call<GTA.Math.Vector3>(GTA.Native.Hash.GET_WORLD_POSITION_OF_ENTITY_BONE, veh, GetBoneIndex(veh, boneName));
        }
        /// <summary>
        /// The component is added to or removed from the owner ped's weapon of this hash, not from
        /// the Weapon object itself.
        /// </summary>
        public static void SetComponent(this GTA.Weapon weapon, GTA.Ped owner, GTA.WeaponComponent component, bool on)
        {
            if (on)
                GTA.Native.Function.Call(GTA.Native.Hash.GIVE_WEAPON_COMPONENT_TO_PED, owner, (uint)weapon.Hash, (uint)component.ComponentHash);
            else
                GTA.Native.Function.Call(GTA.Native.Hash.REMOVE_WEAPON_COMPONENT_FROM_PED, owner, (uint)weapon.Hash, (uint)component.ComponentHash);
        }
        public static bool IsComponentActive(this GTA.Weapon weapon, GTA.Ped owner, GTA.WeaponComponent component)
        {
            return GTA.Native.Function.Call<bool>(GTA.Native.Hash.HAS_PED_GOT_WEAPON_COMPONENT, owner, (uint)weapon.Hash, (uint)component.ComponentHash);
        }
    }
}
