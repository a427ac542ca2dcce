/*
 * Loads command data from a string or file and returns it by key.
 */
namespace ModHelper.Interfaces
{
	public interface ICommandManager
	{
		string GetCommandData(string eventKey, bool isLogError = false);

		string[] GetCommands();
		
		void InitFromString(string data);

		void InitFromFile(string path);
	}
}
