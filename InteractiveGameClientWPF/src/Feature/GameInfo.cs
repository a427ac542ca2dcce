/*
 * Static holder for one string constant; since it is const, its value is compiled into every
 * assembly that references it.
 */
namespace InteractiveGameClientWPF.Feature
{
	public static class GameInfo
	{
		public const string COMMAND_UPDATE_PARAMETERS_KEY = "command_update_parameters";
	}
}
