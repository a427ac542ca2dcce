/*
 * Shared static setup: the mod folder path, a buffered logger writing latest_log.txt into that
 * folder, and a JSON reader. GetRelativeModFilePath joins a file name onto the folder, and the
 * config file loaders use it.
 */
using System.IO;
using ModHelper;
using ModHelper.Interfaces;
using ModHelper.Loggers;
using UnityEngine;

namespace peak_standalone;

public static class Utils
{
    public static readonly string modFolder = ModLoader.Preloader.GetAssemblyModFolderFullPath();

    public static readonly BufferedFileLogger logger = new(modFolder, "latest_log.txt", 50);

    public static readonly IJsonReader jsonReader = new JsonReader();

    public static string GetRelativeModFilePath(string fname)
    {
        return Path.Combine(modFolder, fname);
    }
}
