using ModHelper.Interfaces;

namespace ModHelperUnity.Interfaces
{
    // Interface for showing queued notify messages
    public interface IComponentNotify
    {
        /// <summary>
        /// Execute after instantiate and enable object
        /// <param name="durationSec">default value of duration</param>
        /// <param name="logger">ILogger interface implementation</param>
        /// </summary>
        void PostInit(float durationSec = 2f, ILogger logger = null);

        /// <summary>
        /// Add new notify message to the queue and after execute
        /// </summary>
        void AddNotifyToQueue(string msg);

        /// <summary>
        /// Add new notify message to the to queue with set duration time
        /// </summary>
        void AddNotifyToQueue(string msg, float durationSec);

        /// <summary>
        /// Clear messages queue
        /// </summary>
        void ClearNotifyQueue();
    }
}
