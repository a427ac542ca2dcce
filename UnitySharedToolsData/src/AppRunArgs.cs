/*
 * Constant key strings for run arguments; this class only declares them.
 */
namespace UnitySharedTools.Data
{
  public class AppRunArgs
  {
    public const string APP_VERSION_KEY = "chaos_tricks_app";


    public const string SHOW_IN_TASKBAR_KEY = "show_taskbar_icon";
    public const string SHOW_WELCOME_UI = "show_welcome_ui";
  }
}
