/*
 * Gives the player character a random weapon from weaponList with its ammo count. It remembers the
 * chosen name so PostProcessText can insert the translated weapon label into message text. When
 * HelperPeds.PedIsAnimal reports the character as an animal, the weapon goes to
 * Animal.InstanceHook for storage instead, if that hook exists. A weapon that fails the validity
 * check is logged and the command returns false.
 */
using ModHelper;
using System;
using System.Collections.Generic;

namespace InteractiveGTA5.Events
{
    public class GiveWeapon : IStoryModeConsoleCommand, IPostProcessText
    {
        /// <summary>
        /// Name key of the latest pick, read by PostProcessText. It is set before the validity
        /// check, so a rejected pick still decides the next text.
        /// </summary>
        private string lastUsedWeaponType = "";
        public string Id => "give_weapon";

        /// <summary>
        /// Each entry pairs a key into HelperWeapons.Weapons with the ammo to give. Melee weapons
        /// get 0 and all others get 3000.
        /// </summary>
        private readonly ValueTuple<string, int>[] weaponList = new ValueTuple<string, int>[] {
            //type 1
            ("knuckleduster" , 0) ,
            ("switchblade" , 0) ,
            ("knife" , 0) ,
            ("hammer" , 0) ,
            ("bat" , 0) ,
            ("golfclub" , 0) ,
            ("crowbar" , 0) ,
            ("machete" , 0) ,
            ("battleaxe" , 0) ,
            ("wrench" , 0) ,
            //type 2
            ("pistol" , 3000) ,
            ("pistolmk2" , 3000) ,
            ("combatpistol" , 3000) ,
            ("pistol50" , 3000) ,
            ("snspistol" , 3000) ,
            ("heavypistol" , 3000) ,
            ("vintagepistol" , 3000) ,
            ("marksmanpistol" , 3000) ,
            ("revolver" , 3000) ,
            ("appistol" , 3000) ,
            ("stungun" , 3000) ,
            ("flaregun" , 3000) ,
            ("microsmg" , 3000) ,
            ("machinepistol" , 3000) ,
            ("smg" , 3000) ,
            ("smgmk2" , 3000) ,
            ("assaultsmg" , 3000) ,
            ("combatpdw" , 3000) ,
            ("mg" , 3000) ,
            ("combatmg" , 3000) ,
            ("combatmgmk2" , 3000) ,
            ("gusenberg" , 3000) ,
            ("minismg" , 3000) ,
            ("assaultrifle" , 3000) ,
            ("assaultriflemk2" , 3000) ,
            ("carbinerifle" , 3000) ,
            ("carbineriflemk2" , 3000) ,
            ("advancedrifle" , 3000) ,
            ("specialcarbine" , 3000) ,
            ("bullpuprifle" , 3000) ,
            ("compactrifle" , 3000) ,
            ("sniperrifle" , 3000) ,
            ("heavysniper" , 3000) ,
            ("heavysnipermk2" , 3000) ,
            ("marksmanrifle" , 3000) ,
            ("marksmanriflemk2" , 3000) ,
            ("pumpshotgun" , 3000) ,
            ("sawnoffshotgun" , 3000) ,
            ("bullpupshotgun" , 3000) ,
            ("assaultshotgun" , 3000) ,
            ("musket" , 3000) ,
            ("heavyshotgun" , 3000) ,
            ("doublebarrelshotgun" , 3000) ,
            ("grenadelauncher" , 3000) ,
            ("rpg" , 3000) ,
            ("minigun" , 3000) ,
            ("firework" , 3000) ,
            ("railgun" , 3000) ,
            ("hominglauncher" , 3000) ,
            ("grenade" , 3000) ,
            ("stickybomb" , 3000) ,
            ("molotov" , 3000)
        };

        public bool Execute(IEnumerable<string> args)
        {
            // Uniform pick over all entries, so the share of melee weapons equals their share of
            // the list.
            var tuple = weaponList[Tools.rnd.Next(weaponList.Length)];
            Tools.Log($"weapon: {tuple}");

            var ped = GTA.Game.Player.Character;
            var weaponType = tuple.Item1;
            var weapon = HelperWeapons.Weapons[weaponType];
            lastUsedWeaponType = weaponType;
            if (!ped.Weapons.IsWeaponValid(weapon))
            {
                Tools.Log($"invalid weapon {weaponType}={weapon}");
                return false;
            }

            // An animal character gets no weapon directly. AddExtraWeaponToStore is skipped when
            // InstanceHook is null.
            if (HelperPeds.PedIsAnimal(ped))
            {
                Tools.Log("Ped is not human. Better don't use weapon. Will give it to main character.");
                Animal.InstanceHook?.AddExtraWeaponToStore(weapon, tuple.Item2);
            }
            else
            {
                HelperPeds.GiveWeaponToPed(ped, weapon, tuple.Item2);
            }

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        /// <summary>
        /// Replaces every %type% in text with the translation for "mod_weapon_type_" plus the last
        /// picked name. For example, "rpg" looks up "mod_weapon_type_rpg" in the given language.
        /// </summary>
        public string PostProcessText(string text, string lang)
        {
            // %type% - weapon type hash 
            var translationKey = $"mod_weapon_type_{lastUsedWeaponType}";
            var typeValue = HelperServices.inst.helperNotify.translation.GetTrans(translationKey, lang);
            return text.Replace("%type%", typeValue);
        }
    }
}
