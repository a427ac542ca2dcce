/*
 * Static helpers shared by the mod. They cover a buffered file logger behind every Log call, a
 * parser built on it, and reflection that turns on the game's cheats flag. Others find the elite
 * tier that holds an elite index, load string lists from JSON data files, and dump catalog
 * contents to the log. The logger reads UtilitySettings.BaseFolder when Tools is first accessed,
 * because the static constructor reads Logger. InteractiveMod.Awake sets that folder just before
 * its first log call.
 */
using ModHelper;
using ModHelper.Interfaces;
using RoR2;
using RoR2.Console;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace ror2_interactive_mod
{
    public static class Tools
    {
        /// <summary>
        /// The folder is read when Value is first used, which happens in the static constructor.
        /// </summary>
        private static readonly Lazy<IDebugLogger> instance = new Lazy<IDebugLogger>(() => new BufferedLogger(UtilitySettings.BaseFolder, "interactive_mod_log.txt", true, 50));

        static Tools() {
            ParseManager = new HelperParse(Logger);
        }
        public static IDebugLogger Logger => instance.Value;
        public static IParseManager ParseManager { get; }

        public static void Log(string text)
        {
            Logger.Log(text);
        }

        //cheats

        public static bool EnableCheats()
        {
            try
            {
                // Returns at once when cheats are already on.
                if (CheatsConVar.instance.boolValue)
                {
                    return true;
                }

                Log("try to enable cheats");

                var ourType = CheatsConVar.instance.GetType();
                if (ourType == null) { Log("can't get type"); return false; }

                // Writes the private backing field directly and then also goes through
                // SetString("1"). The returned value reports whether the flag now reads true.
                var field = ourType.GetField("_boolValue", BindingFlags.NonPublic | BindingFlags.Instance);
                if (field == null) { Log("can't get field1"); return false; }
                field.SetValue(CheatsConVar.instance, true);

                CheatsConVar.instance.SetString("1");
                return CheatsConVar.instance.boolValue;
            }
            catch (Exception ex)
            {
                Log(string.Format("cheats enable error: {0}", ex));
            }
            return false;
        }

        //elites

        public static CombatDirector.EliteTierDef GetTierDef(EliteIndex index)
        {
            try
            {   
                //tier
                object val = typeof(CombatDirector).GetField("eliteTiers").GetValue(null);
                var array = (CombatDirector.EliteTierDef[])val;
                if (array == null)
                {
                    Log("GetTierDef error: can't get tiers");
                    return null;
                }

                // Rejects None or anything below it, and any index at or past the end of
                // EliteCatalog.eliteList.
                if (index <= EliteIndex.None || (int)index >= EliteCatalog.eliteList.Count)
                {
                    Log("GetTierDef error: index out");
                    return null;
                }

                int num = 0;
                // Scans every tier. The break leaves only the inner loop, so the last tier listing
                // the index wins. If no tier lists it, num stays 0 and the first tier is returned.
                for (int i = 0; i < array.Length; i++)
                {
                    for (int j = 0; j < array[i].eliteTypes.Length; j++)
                    {
                        if (array[i].eliteTypes[j].eliteIndex == index)
                        {
                            num = i;
                            break;
                        }
                    }
                }
                return array[num];
            }
            catch(Exception ex)
            {
                Log(string.Format("GetTierDef error: {0}", ex));
            }
            return null;
        }

        public static List<string> GetItemsFromFileByListName(string listName, bool isCreateFileIfNotExist = true)
        {
            string fullName = null;
            try
            {
                //disable debug
                fullName = Path.Combine(UtilitySettings.BaseFolder, listName + ".data");
                var json = new HelperJson(Logger, false);

                List<string> list = json.FromFile<List<string>>(fullName);
                // An empty or null JSON result becomes an empty list, so callers never receive
                // null.
                if (list == null)
                {
                    list = new List<string>();
                }

                Log(string.Format("Items from file: found {0} {1}", listName, list.Count));
                foreach(var val in list)
                {
                    Log("found value: " + val);
                }
                return list;
            }
            catch(FileNotFoundException)
            {
                // A missing file is created empty so it can be filled in later; the method then
                // returns an empty list.
                if(isCreateFileIfNotExist)
                {
                    try
                    {
                        File.Create(fullName).Dispose();
                    }
                    catch(Exception ex)
                    {
                        Log(string.Format("Items from file: create file error {0}", ex));
                    }
                }
            }
            catch(Exception ex)
            {
                Log(string.Format("Items from file: load error {0}", ex));
            }
            return new List<string>();
        }

        private static string GetTabs(string text, int stringMaxLength)
        {
            // Pads so the next column lines up. Example: text "12" with a maximum of 3 gives 3-2+4
            // = 5 spaces.
            return new string(' ', stringMaxLength - text.Length + 4);
        }

        //debug tool

        public static void DebugPrintPrefabs()
        {
            // Builds one text block with items, equipment, masters, AI masters and body models,
            // then logs it as a single entry.
            var res = new StringBuilder();
            res.AppendLine("Items:");
            foreach (var key in ItemCatalog.allItems)
            {
                var element = ItemCatalog.GetItemDef(key);
                string gameName = Language.currentLanguage.GetLocalizedStringByToken(element.nameToken); 
                var index = GetTabs(key.ToString(), 3);
                var name = GetTabs(element.name, 25);
                res.AppendLine(string.Format("Item: index {0}{1}prefabName {2}{3}gameName {4}", 
                    key, index, element.name, name, gameName));
            }

            res.AppendLine("\n---------------\nEquipments:");
            foreach (var key in EquipmentCatalog.allEquipment)
            {
                var element = EquipmentCatalog.GetEquipmentDef(key);
                string gameName = Language.currentLanguage.GetLocalizedStringByToken(element.nameToken);
                var index = GetTabs(key.ToString(), 3);
                var name = GetTabs(element.name, 20);
                res.AppendLine(string.Format("Equipment: index {0}{1}prefabName {2}{3}name {4}", 
                    key, index, element.name, name, gameName));
            }

            res.AppendLine("\n---------------\nMasters:");
            foreach (var element in MasterCatalog.allMasters)
            {
                var bodyName = GetTabs(element.bodyPrefab.name, 22);
                res.AppendLine($"nMasters: bodyName {element.bodyPrefab.name}{bodyName}prefabName {element.name}");
            }

            res.AppendLine("\n---------------\nMasters AI:");
            foreach (var element in MasterCatalog.allAiMasters)
            {
                var bodyName = GetTabs(element.bodyPrefab.name, 22);
                res.AppendLine($"Masters AI: index {element.bodyPrefab.name}{bodyName}prefabName {element.name}");
            }

            res.AppendLine("\n---------------\nBody models:");
            foreach (var key in BodyCatalog.allBodyPrefabBodyBodyComponents)
            {
                // Runs the prefab's own name back through GetBodyName's matching rule for the last
                // column.
                string gameName = HelperUnit.GetBodyName(key.name);
                var index = GetTabs(key.bodyIndex.ToString(), 3);
                var name = GetTabs(key.name, 28);
                res.AppendLine(string.Format("Equipment: index {0}{1}prefabName {2}{3}{4}",
                    key.bodyIndex, index, key.name, name, gameName));
            }

            Log(res.ToString());
        }
    }
}
