/*
 * Static UI helpers: loading images with a fallback, conversions that return a default instead of
 * throwing, a file-picker dialog, brushes from hex strings, opening URLs through the shell,
 * clipboard copy, path-to-URI conversion, token cancellation and UTF-8 cleanup. Many helpers catch
 * exceptions, log them through HelperLog and return a fallback value: null, the given default, the
 * previous path or a marker string. GetFrameworkBuildVersion, ConvertDoubleSecToIntMs and
 * GetAbsoluteUriFromPath have no catch and let exceptions through.
 */
using HelperIO;
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Messaging;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace InteractiveGameClientWPF.HelperUI
{
  public static class Tools
  {
    public static string Error { get { return "null_err"; } }
    public static string UndefinedError { get { return "undefined"; } }

    public static BitmapImage ErrorIconImage { get; private set; }
    public static BitmapImage ErrorTitleImage { get; private set; }

    /// <summary>
    /// If a resource image can't be loaded, an empty BitmapImage is used instead, so the two
    /// properties are never null.
    /// </summary>
    static Tools()
    {
      ErrorIconImage = SafeLoadImage("pack://application:,,,/Resources/GamesImages/null_error_icon.png", UriKind.Absolute) ?? new BitmapImage();
      ErrorTitleImage = SafeLoadImage("pack://application:,,,/Resources/GamesImages/null_error_title.png", UriKind.Absolute) ?? new BitmapImage();
    }

    public static string GetFrameworkBuildVersion()
    {
      // Reads the .NET Framework 4 "Release" value from the 32-bit view of HKLM and returns
      // "empty" when the key or value is missing. Registry access errors are not caught.
      using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32).OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\")) {
        return key?.GetValue("Release")?.ToString() ?? "empty";
      }
    }

    /// <summary>
    /// Returns null, after logging, when the URI is invalid or the image can't be created, so
    /// callers need a fallback.
    /// </summary>
    public static BitmapImage SafeLoadImage(string path, UriKind kind)
    {
      try {
        return new BitmapImage(new Uri(path, kind)) { CreateOptions = BitmapCreateOptions.IgnoreColorProfile };
      }
      catch (Exception ex) {
        HelperLog.LogConsole($"BitmapImage load error {ex}");
        return null;
      }
    }

    /// <summary>
    /// Parsing uses the invariant culture, so "1.5" is 1.5 under any system culture. Null converts
    /// to 0 rather than to defaultValue.
    /// </summary>
    public static double SafeConvertToDouble(object val, double defaultValue = 0)
    {
      try { return Convert.ToDouble(val, CultureInfo.InvariantCulture); }
      catch { return defaultValue; }
    }

    public static float SafeConvertToFloat(object val, float defaultValue = 0)
    {
      try { return Convert.ToSingle(val, CultureInfo.InvariantCulture); }
      catch { return defaultValue; }
    }

    /// <summary>
    /// SafeConvertToInt(null, 5) returns 0, not 5, because Convert maps null to 0. A string such as
    /// "1.5" fails and yields the default, while the double 1.5 is rounded to 2.
    /// </summary>
    public static int SafeConvertToInt(object val, int defaultValue = 0)
    {
      try { return Convert.ToInt32(val, CultureInfo.InvariantCulture); }
      catch { return defaultValue; }
    }

    /// <summary>
    /// A bool or number converts (nonzero is true), as do "True"/"false" strings; a string such as
    /// "1" throws and yields the default.
    /// </summary>
    public static bool SafeConvertToBoolean(object val, bool defaultValue = false)
    {
      try { return Convert.ToBoolean(val, CultureInfo.InvariantCulture); }
      catch { return defaultValue; }
    }

    /// <summary>
    /// Returns the chosen file, or oldPath when the dialog is cancelled or throws.
    /// </summary>
    public static string SelectFilePathViaDialog(string defaultDirectory, string oldPath)
    {
      try {
        using (CommonOpenFileDialog dialog = new CommonOpenFileDialog {
          Title = Lang.Instance.DialogSelectFolder.Trans,
          IsFolderPicker = false,
          AddToMostRecentlyUsedList = false,
          AllowNonFileSystemItems = false,
          InitialDirectory = defaultDirectory,
          DefaultDirectory = defaultDirectory,
          EnsureFileExists = true,
          EnsurePathExists = true,
          EnsureReadOnly = false,
          EnsureValidNames = true,
          Multiselect = false,
          ShowPlacesList = true
        }) {
          if (dialog.ShowDialog() == CommonFileDialogResult.Ok) {
            return dialog.FileName;
          }
          return oldPath;
        }
      }
      catch (Exception ex) {
        HelperLog.LogWithConsole($"SelectFilePath error: {ex}");
        return oldPath;
      }
    }

    public static SolidColorBrush CreateBrush(string hexColor)
    {
      try {
        // "FF0000" becomes "#FF0000". An empty or null string throws inside the try and yields
        // null, as does any text that BrushConverter rejects.
        string hex = hexColor[0] == '#' ? hexColor : "#" + hexColor;
        return new BrushConverter().ConvertFrom(hex) as SolidColorBrush;
      }
      catch (Exception ex) {
        HelperLog.LogWithConsole($"CreateBrush error: {ex}");
        return null;
      }
    }

    public static bool SafeOpenUrl(string url, bool isCopyToClipboard)
    {
      if (url == null) {
        HelperLog.LogWithConsole($"SafeOpenUrl->Clipboard null URL error");
        return false;
      }

      HelperLog.LogConsole("url " + url);
      // The copy happens before the launch, so the clipboard holds the URL even if opening it
      // fails.
      if (isCopyToClipboard) {
        CopyToClipboard(url);
      }

      try {
        Process.Start(new ProcessStartInfo(url) { UseShellExecute = true, Verb = "open" });
        return true;
      }
      catch (Win32Exception) {
        HelperLog.LogWithConsole($"SafeOpenUrl win32ex workaround v3");
        return false;
      }
    }

    public static bool CopyToClipboard(string text)
    {
      try {
        Clipboard.SetDataObject(text);
        return true;
      }
      catch (Exception ex) {
        HelperLog.LogWithConsole($"CopyToClipboard->Clipboard error: {ex} for text {text}");
        return false;
      }
    }

    public static int ConvertDoubleSecToIntMs(double val)
    {
      // The cast truncates toward zero: 1.9999 s gives 1999 ms and -0.5 s gives -500 ms.
      return (int)(val * 1000.0);
    }

    public static Uri GetAbsoluteUriFromPath(string path, string innerFolder = null)
    {
      // A null or empty path gives null. When innerFolder is given, the path is resolved inside
      // that folder.
      if (string.IsNullOrEmpty(path)) {
        return null;
      }
      return new Uri(string.IsNullOrEmpty(innerFolder) ? HelperUpdater.GetAppPath(path) : HelperUpdater.GetAppPath(innerFolder, path), UriKind.Absolute);
    }

    public static void SafeCancelToken(this CancellationTokenSource tokenSource)
    {
      try {
        // A null source is ignored. Cancel runs registered callbacks synchronously, and their
        // exceptions arrive together as an AggregateException, each inner one logged.
        tokenSource?.Cancel();
      }
      catch (AggregateException aggrEx) {
        StringBuilder sb = new StringBuilder();
        foreach (Exception ex in aggrEx.InnerExceptions) {
          sb.AppendLine(ex.ToString());
        }
        HelperLog.LogWithConsole($"SafeCancelToken {sb}");
      }
      catch (Exception ex) {
        HelperLog.LogWithConsole($"SafeCancelToken {ex}");
      }
    }

    static readonly Encoding utf8Encoder = Encoding.GetEncoding("UTF-8",
                                 new EncoderReplacementFallback("_"),
                                 new DecoderReplacementFallback("_"));

    /// <summary>
    /// Encoding and decoding once replaces every sequence that can't be encoded, such as a lone
    /// surrogate, with "_". Null input throws inside the try and yields "encoding_error".
    /// </summary>
    public static string ConvertToValidUTF8(this string s)
    {
      try {
        byte[] fixedBytes = utf8Encoder.GetBytes(s);
        return utf8Encoder.GetString(fixedBytes);
      }
      catch (Exception ex) {
        HelperLog.LogWithConsole($"ConvertToValidUTF8 error: {ex}");
        return "encoding_error";
      }
    }
  }
}
