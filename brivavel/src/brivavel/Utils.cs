using ModHelper;
using ModLoader;
using System.IO;

namespace brivavel {
  public static class Utils {
    /// <summary>
    /// Resolved once when the class is first used; all mod files live here.
    /// </summary>
    public static readonly string modFolder = Preloader.GetAssemblyModFolderFullPath();
    public static readonly BufferedLogger logger = new BufferedLogger(modFolder, "latest_log.txt");
    public static string GetRelativeModFilePath(string fname) => Path.Combine(modFolder, fname);
  }
}

// Named in the commands' usings; what they take from it (GetRandomItemFromList) is ModHelper's own.
namespace ModHelper.Utilities { }
