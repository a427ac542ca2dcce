/*
 * Entry point that runs the patcher. Main clears its log, records the folder this assembly was
 * loaded from and registers ModAssemblyResolve. It then calls Patcher.ExecutePatch, which reads
 * that folder back to find ModHelperUnity.dll.
 */
using System;
using System.IO;
using System.Reflection;
using ModHelper.Interfaces;

namespace ModHelperUnity
{
    public class Preloader
    {
        private static readonly ILogger logger = new ModHelper.HelperLog(ModHelper.UtilitySettings.BaseFolder, "preloader_log.txt");

        private static string baseFolderFullPath;

        public static string GetAssemblyModFolderFullPath()
        {
            return baseFolderFullPath;
        }

        public static void Main()
        {
            logger.LogClear();
            logger.LogInfo("Preloader main");
            baseFolderFullPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            AppDomain.CurrentDomain.AssemblyResolve += ModAssemblyResolve;

            Patcher patcher = new Patcher();
            patcher.ExecutePatch();
        }

        static Assembly ModAssemblyResolve(object sender, ResolveEventArgs args)
        {
            try
            {
                AssemblyName name = new AssemblyName(args.Name);
                // An unresolved name such as ModHelper maps to <folder>/ModHelper.dll. If that
                // file is missing or anything throws, returning null lets the normal resolution
                // failure continue.
                string targetPath = Path.Combine(GetAssemblyModFolderFullPath(), name.Name + ".dll");

                logger.LogInfo(targetPath);

                if(File.Exists(targetPath))
                {
                    return Assembly.LoadFrom(targetPath);
                }
            }
            catch(Exception e)
            {
                logger.LogError($"error: {e}");
            }
            
            return null;
        }
    }
}
