/*
 * Minimal persistence contract: parameterless Save and Load that return nothing.
 */
namespace InteractiveGameClientWPF.Feature
{
	public interface ISettings
    {
        void Save();
        void Load();
    }
}
