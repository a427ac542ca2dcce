/*
 * Maps a message string to a processed result string.
 */
namespace ModHelper.Interfaces
{
	public interface ICommandNotify
	{
		string ProcessMsg(string msg);
	}
}
