/*
 * Starts a sender, with forceRestart requesting a restart, and stops it.
 */
namespace InteractiveGameClientWPF.Feature
{
    public interface ISenderStarter
    {
        void StartSender(bool forceRestart);
        void StopSender();
    }
}
