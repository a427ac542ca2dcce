/*
 * Builds lookup tables for weapons and fires shots from the player's point of view. Init fills a
 * lowercase-name-to-hash map from two enums and a damage/ammo table, and it must run before
 * MakeShoot, which reads WeaponInfo and would fail on the null property otherwise. MakeShoot takes
 * the player's current weapon, builds a 500-unit line along the gameplay camera direction,
 * optionally spends one round, and fires a bullet with the table's damage. ShootBullet wraps the
 * native single-bullet call with explicit source, target, owner and speed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace InteractiveGTA5
{
    public static class HelperWeapons
    {
        /// <summary>
        /// Keys are lowercase enum names; the dictionary uses the default case-sensitive comparer,
        /// so callers must look names up in lowercase.
        /// </summary>
        public static Dictionary<string, GTA.WeaponHash> Weapons { get; } = new Dictionary<string, GTA.WeaponHash>();
        public static Dictionary<GTA.WeaponHash, (int damage, int ammo)> WeaponInfo { get; set; }

        public static void Init()
        {
            foreach (var weaponEnum in Enum.GetValues(typeof(GTA.WeaponHash)).Cast<GTA.WeaponHash>())
            {
                var name = weaponEnum.ToString().ToLowerInvariant();
                // Skipping names already present keeps the first entry seen: GTA.WeaponHash names
                // win over same-named FixedWeaponHash names, and calling Init twice does not throw
                // here.
                if (!Weapons.ContainsKey(name))
                {
                    Weapons.Add(name, weaponEnum);
                }
            }

            // Each FixedWeaponHash value is converted by its numeric value into a GTA.WeaponHash,
            // so names absent from the library enum still map to a usable hash.
            foreach (var weaponEnum in Enum.GetValues(typeof(HashExtention.FixedWeaponHash)).Cast<HashExtention.FixedWeaponHash>())
            {
                var name = weaponEnum.ToString().ToLowerInvariant();
                if (!Weapons.ContainsKey(name))
                {
                    Weapons.Add(name, (GTA.WeaponHash)weaponEnum);
                }
            }

            // Rebuilt on every Init call. damage is the bullet damage used by MakeShoot; ammo is
            // not read anywhere in this file. Weapons missing here fall back to (30, 40) in
            // MakeShoot.
            WeaponInfo = new Dictionary<GTA.WeaponHash, (int damage, int ammo)>
            {
                [GTA.WeaponHash.Pistol] = (damage: 26, ammo: 40),
                [GTA.WeaponHash.PistolMk2] = (damage: 38, ammo: 40),
                [GTA.WeaponHash.CombatPistol] = (damage: 27, ammo: 40),
                [GTA.WeaponHash.Pistol50] = (damage: 51, ammo: 40),
                [GTA.WeaponHash.SNSPistol] = (damage: 30, ammo: 40),
                [GTA.WeaponHash.HeavyPistol] = (damage: 40, ammo: 40),
                [GTA.WeaponHash.VintagePistol] = (damage: 35, ammo: 40),
                [GTA.WeaponHash.MarksmanPistol] = (damage: 80, ammo: 15),
                [GTA.WeaponHash.Revolver] = (damage: 70, ammo: 65),
                [GTA.WeaponHash.APPistol] = (damage: 26, ammo: 80),
                [GTA.WeaponHash.StunGun] = (damage: 1, ammo: 10),
                [GTA.WeaponHash.FlareGun] = (damage: 20, ammo: 10),
                [GTA.WeaponHash.MicroSMG] = (damage: 21, ammo: 60),
                [GTA.WeaponHash.MachinePistol] = (damage: 28, ammo: 70),
                [GTA.WeaponHash.SMG] = (damage: 22, ammo: 55),
                [GTA.WeaponHash.SMGMk2] = (damage: 22, ammo: 55),
                [GTA.WeaponHash.AssaultSMG] = (damage: 23, ammo: 55),
                [GTA.WeaponHash.CombatPDW] = (damage: 25, ammo: 50),
                [GTA.WeaponHash.MG] = (damage: 50, ammo: 60),
                [GTA.WeaponHash.CombatMG] = (damage: 55, ammo: 65),
                [GTA.WeaponHash.CombatMGMk2] = (damage: 57, ammo: 65),
                [GTA.WeaponHash.Gusenberg] = (damage: 34, ammo: 65),
                [GTA.WeaponHash.MiniSMG] = (damage: 22, ammo: 84),
                [GTA.WeaponHash.AssaultRifle] = (damage: 30, ammo: 60),
                [GTA.WeaponHash.AssaultrifleMk2] = (damage: 33, ammo: 60),
                [GTA.WeaponHash.CarbineRifle] = (damage: 32, ammo: 65),
                [GTA.WeaponHash.CarbineRifleMk2] = (damage: 36, ammo: 65),
                [GTA.WeaponHash.AdvancedRifle] = (damage: 34, ammo: 70),
                [GTA.WeaponHash.SpecialCarbine] = (damage: 34, ammo: 65),
                [GTA.WeaponHash.BullpupRifle] = (damage: 32, ammo: 70),
                [GTA.WeaponHash.CompactRifle] = (damage: 36, ammo: 60),
                [GTA.WeaponHash.SniperRifle] = (damage: 96, ammo: 25),
                [GTA.WeaponHash.HeavySniper] = (damage: 98, ammo: 20),
                [GTA.WeaponHash.HeavySniperMk2] = (damage: 98, ammo: 20),
                [GTA.WeaponHash.MarksmanRifle] = (damage: 70, ammo: 40),
                [GTA.WeaponHash.MarksmanRifleMk2] = (damage: 70, ammo: 40),
                [GTA.WeaponHash.PumpShotgun] = (damage: 67, ammo: 20),
                [GTA.WeaponHash.SawnOffShotgun] = (damage: 96, ammo: 20),
                [GTA.WeaponHash.BullpupShotgun] = (damage: 67, ammo: 20),
                [GTA.WeaponHash.AssaultShotgun] = (damage: 77, ammo: 50),
                [GTA.WeaponHash.Musket] = (damage: 97, ammo: 10),
                [GTA.WeaponHash.HeavyShotgun] = (damage: 85, ammo: 45),
                [GTA.WeaponHash.DoubleBarrelShotgun] = (damage: 98, ammo: 25),
                [GTA.WeaponHash.GrenadeLauncher] = (damage: 95, ammo: 20),
                [GTA.WeaponHash.RPG] = (damage: 100, ammo: 10),
                [GTA.WeaponHash.Minigun] = (damage: 30, ammo: 100),
                [GTA.WeaponHash.Firework] = (damage: 45, ammo: 5),
                [GTA.WeaponHash.Railgun] = (damage: 90, ammo: 25),
                [GTA.WeaponHash.HomingLauncher] = (damage: 95, ammo: 5),
                [GTA.WeaponHash.Grenade] = (damage: 95, ammo: 20),
                [GTA.WeaponHash.StickyBomb] = (damage: 95, ammo: 10),
                [GTA.WeaponHash.Molotov] = (damage: 50, ammo: 20),
            };
        }

        /// <summary>
        /// A fixed group of rifle hashes. BullpupRifleMk2 appears here but has no WeaponInfo entry,
        /// so a shot from it would use the fallback damage of 30.
        /// </summary>
        public static GTA.WeaponHash[] WeaponsRifles = new GTA.WeaponHash[]
        {
            GTA.WeaponHash.AdvancedRifle,
            GTA.WeaponHash.AssaultRifle,
            GTA.WeaponHash.AssaultrifleMk2,
            GTA.WeaponHash.BullpupRifle,
            GTA.WeaponHash.BullpupRifleMk2,
            GTA.WeaponHash.CarbineRifle,
            GTA.WeaponHash.CarbineRifleMk2,
            GTA.WeaponHash.CompactRifle,
            GTA.WeaponHash.MarksmanRifle,
            GTA.WeaponHash.MarksmanRifleMk2
        };

        /// <summary>
        /// speed -1 lets the game use the projectile's own speed. A null owner is sent as handle 0.
        /// HasToContinueOnFire is always passed as true.
        /// </summary>
        public static void ShootBullet(GTA.Math.Vector3 sourcePosition, GTA.Math.Vector3 targetPosition, GTA.Ped owner, GTA.WeaponAsset weaponAsset, int damage, float speed = -1, bool isAudible = true, bool isInvisible = false)
        {
            GTA.Native.Function.Call(
                GTA.Native.Hash.SHOOT_SINGLE_BULLET_BETWEEN_COORDS,
                sourcePosition.X,
                sourcePosition.Y,
                sourcePosition.Z,
                targetPosition.X,
                targetPosition.Y,
                targetPosition.Z,
                damage, //DamageValue
                true,   //HasToContinueOnFire
                weaponAsset.Hash,
                owner == null ? 0 : owner.Handle,
                isAudible,
                isInvisible,
                speed//Speed: -1.0 to default to weapon ammo obj speed
                );
        }

        public static void MakeShoot(bool isIgnoreAmmo)
        {
            var player = GTA.Game.Player.Character;
            var myWeapon = player.Weapons.Current;
            // Returns without firing when the player holds no current weapon.
            if (myWeapon == null)
            {
                return;
            }

            // The start point p comes from HelperCoords.GetCoordsFromCam with the camera-to-player
            // distance. The end point q lies 500 units further along the normalized camera
            // direction; for a camera facing straight along +X, q = p + (500, 0, 0).
            var camDist = GTA.GameplayCamera.Position.DistanceTo(player.Position);
            var p = HelperCoords.GetCoordsFromCam(camDist);
            var q = p + GTA.GameplayCamera.Direction.Normalized * 500f;
            var hash = myWeapon.Hash;
            var weaponAsset = new GTA.WeaponAsset(hash);

            // Unlisted weapons get damage 30 and ammo 40.
            if (!WeaponInfo.TryGetValue(hash, out var info))
            {
                info = (damage: 30, ammo: 40);
            }

            // The clip is emptied first, then the reserve. For example, AmmoInClip 3 becomes 2.
            // AmmoInClip 0 with Ammo 12 leaves Ammo at 11 and still fires. If both are 0, the
            // method returns without shooting. isIgnoreAmmo true skips all of this.
            if (!isIgnoreAmmo)
            {
                var hasAmmo = false;
                var ammoCounter = myWeapon.AmmoInClip;
                if (ammoCounter > 0)
                {
                    hasAmmo = true;
                    myWeapon.AmmoInClip = ammoCounter - 1;
                }
                else
                {
                    ammoCounter = myWeapon.Ammo;
                    if (ammoCounter > 0)
                    {
                        hasAmmo = true;
                        myWeapon.Ammo = ammoCounter - 1;
                    }
                }

                if (!hasAmmo)
                {
                    return;
                }
            }

            // Fires through GTA.World.ShootBullet rather than the native wrapper above, using the
            // table damage and the player as owner.
            GTA.World.ShootBullet(p, q, player, weaponAsset, info.damage);
        }
    }
}
