/*
 * Takes a parameter payload as one string and returns nothing to the caller.
 */
namespace InteractiveGameClientWPF.Feature
{
	public interface IParametersSender
	{
		void SendParameters(string data);
	}
}
