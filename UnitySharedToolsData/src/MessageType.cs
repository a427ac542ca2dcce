/*
 * Constant strings labelling message kinds: alert commands, alert data and plugin commands.
 */
namespace UnitySharedTools.Data
{
  public static class MessageType
  {
    public const string ALERT_COMMAND = "alert_command";

    public const string ALERT_DATA = "alert_data";

    public const string PLUGIN_COMMAND = "plugin_manager_command";
  }
}
