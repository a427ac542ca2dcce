/*
 * Patches a Unity game's engine assembly on disk so the mod starts with the game. ExecutePatch
 * treats each file in the working directory as a possible game executable and looks for its
 * <name>_Data/Managed folder holding UnityEngine.CoreModule.dll or UnityEngine.dll. It calls
 * PatchUnityEngine for the core module first, then for the legacy DLL if that returned false.
 * PatchUnityEngine skips assemblies that already reference the mod; otherwise it backs the file up
 * and has InjectAssembly add a static constructor to Application that calls Loader.Init from
 * ModHelperUnity.dll. It then writes the result over the original, and the mod folder comes from
 * Preloader, so Preloader.Main must have set it first.
 */
using ModHelper.Interfaces;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Mono.Cecil;

namespace ModHelperUnity
{
    public class Patcher
    {
        private readonly string nameModDll     = "ModHelperUnity.dll";
        private readonly string nameMod        = "ModHelperUnity";
        private readonly ILogger logger        = new ModHelper.HelperLog(ModHelper.UtilitySettings.BaseFolder, "patcher_log.txt");

        public void ExecutePatch()
        {
            try
            {
                logger.LogClear();
                logger.LogInfo($"Patcher v{Assembly.GetExecutingAssembly().GetName().Version}");

                bool foundGame = false;
                // Every file is tested, so files sharing a base name map to the same Managed
                // folder; once one attempt has patched it, IsNeedPatching makes the rest skip
                // writing.
                foreach (string file in Directory.GetFiles(Directory.GetCurrentDirectory()))
                {
                    string fileNameWithoutExt   = Path.GetFileNameWithoutExtension(file);
                    // Game.exe in the working directory gives <dir>/Game_Data/Managed.
                    string managedDir           = Path.Combine(Environment.CurrentDirectory, fileNameWithoutExt + "_Data");
                    managedDir                  = Path.Combine(managedDir, "Managed");

                    string targetDllName        = "UnityEngine.CoreModule.dll";
                    string targetDllNameLegacy  = "UnityEngine.dll";

                    string unityCoreOutput      = Path.GetFullPath(Path.Combine(managedDir, targetDllName));
                    string unityDefaultOutput   = Path.GetFullPath(Path.Combine(managedDir, targetDllNameLegacy));

                    // A folder qualifies if either engine DLL exists, yet the core module is tried
                    // first. When it is missing, File.ReadAllBytes throws, and PatchUnityEngine
                    // logs that and returns false, so the legacy name is tried next.
                    if (Directory.Exists(managedDir) && (File.Exists(unityDefaultOutput) || File.Exists(unityCoreOutput)))
                    {
                        foundGame = true;
                        logger.LogInfo("found game " + fileNameWithoutExt);
                        logger.LogInfo("target managed " + managedDir);
                        
                        logger.LogInfo("try to patching " + targetDllName);
                        if (!PatchUnityEngine(managedDir, unityCoreOutput, targetDllName))
                        {
                            logger.LogInfo("try to patching " + targetDllNameLegacy);
                            if (!PatchUnityEngine(managedDir, unityDefaultOutput, targetDllNameLegacy))
                            {
                                logger.LogWarning("patching failed");
                            }
                        }
                    }
                }

                if (!foundGame)
                {
                    logger.LogError("didn't find any games to patch");
                }
            }
            catch (Exception ex)
            {
                logger.LogError($"Patcher unexpected error: {ex}");
            }
        }

        private bool PatchUnityEngine(string managedDir, string unityOutputDll, string targetDllName)
        {
            try
            {
                // The backup sits next to the target, such as UnityEngine.CoreModule.dll.bak.
                string unityBackup = Path.GetFullPath(Path.Combine(managedDir, targetDllName + ".bak"));

                // Reading from an in-memory copy leaves the file free, so Write can later replace
                // it at the same path.
                using (var inputStream = new MemoryStream(File.ReadAllBytes(unityOutputDll)))
                {
                    using (AssemblyDefinition unityEngine = AssemblyDefinition.ReadAssembly(inputStream))
                    {
                        if(unityEngine == null)
                        {
                            logger.LogInfo($"{unityOutputDll} not found");
                            return false;
                        }

                        // An already patched assembly skips this block and still reaches the
                        // success return, so the legacy fallback is not tried for it.
                        if(IsNeedPatching(unityEngine))
                        {
                            // GetAssemblyModFolderFullPath returns null until Preloader.Main runs;
                            // Path.Combine then throws, and the catch returns false.
                            using (AssemblyDefinition modDll = AssemblyDefinition.ReadAssembly(Path.Combine(Preloader.GetAssemblyModFolderFullPath(), nameModDll)))
                            {
                                if(modDll == null)
                                {
                                    return false;
                                }

                                logger.LogInfo("found mod dll: " + modDll.FullName);

                                logger.LogInfo("try to backup into " + unityBackup);
                                // Overwriting is allowed, and this point is reached only for an
                                // assembly without the mod reference, so the backup holds that
                                // unpatched file.
                                File.Copy(unityOutputDll, unityBackup, true);

                                InjectAssembly(unityEngine, modDll);

                                // Write runs inside both using blocks, while the engine and mod
                                // assembly definitions are still open.
                                unityEngine.Write(unityOutputDll);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                logger.LogError($"Patcher: {exception}");
                return false;
            }
            logger.LogInfo("Patching successful finished");
            return true;
        }

        private void InjectAssembly(AssemblyDefinition unity, AssemblyDefinition injected)
        {
            logger.LogInfo("InjectAssembly started");
            // find Loader.Init in injected mod
            MethodDefinition cctor = injected.MainModule.Types.First(x => x.Name == "Loader").Methods.First(x => x.Name == "Init");
            // and import for unity
            MethodReference methodToInject = unity.MainModule.ImportReference(cctor);

            // find application class in unity
            logger.LogInfo("try to find Application in unity");
            // Like the Loader and Init lookups above, First throws when nothing named Application
            // exists, and PatchUnityEngine's catch turns that into false.
            TypeDefinition applicationClass             = unity.MainModule.Types.First(x => x.Name == "Application");
            // create cctor for application
            TypeReference tVoid                         = unity.MainModule.ImportReference(typeof(void));
            MethodDefinition definition                 = new MethodDefinition(".cctor", Mono.Cecil.MethodAttributes.Private | Mono.Cecil.MethodAttributes.SpecialName | Mono.Cecil.MethodAttributes.Static | Mono.Cecil.MethodAttributes.HideBySig | Mono.Cecil.MethodAttributes.RTSpecialName, tVoid);
            // cctor body: call Loader.Init, then return
            Mono.Cecil.Cil.ILProcessor iLProcessor      = definition.Body.GetILProcessor();
            // The call targets the reference imported above. Importing it adds the mod assembly to
            // the engine module's references, which is the mark IsNeedPatching looks for.
            iLProcessor.Append(iLProcessor.Create(Mono.Cecil.Cil.OpCodes.Call, methodToInject));
            iLProcessor.Append(iLProcessor.Create(Mono.Cecil.Cil.OpCodes.Ret));
            // A static constructor runs once, when the runtime first initializes Application, so
            // that is when Loader.Init runs in the game.
            applicationClass.Methods.Add(definition);
            logger.LogInfo("injecting assembly finished");
        }

        private bool IsNeedPatching(AssemblyDefinition unity)
        {
            // Contains is a substring test, so any referenced assembly whose name includes
            // ModHelperUnity counts as patched.
            if (unity.MainModule.AssemblyReferences.Any(x => x.Name.Contains(nameMod)))
            {
                logger.LogInfo("this assembly has already been patched");
                return false;
            }
            return true;
        }
    }
}
