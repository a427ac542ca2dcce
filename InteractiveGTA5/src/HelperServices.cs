/*
 * Holds one shared set of helper objects that other code registers and then reads through the
 * static inst instance. Each Register method only assigns its field, so a field stays null until
 * it is registered, and a second call replaces the first.
 */
using GTA;
using GTA.Native;
using GTA.Math;
using System.Media;
using System.Windows.Forms;

namespace InteractiveGTA5
{
    class HelperServices
    {
        public EventEmitter eventEmitter;
        public ModHelper.CommandArgsReader commandArgsReader;
        public ModHelper.ScheduleManager scheduleManager;
        public HelperNotify helperNotify;

        /// <summary>
        /// The single shared instance, built by the static field initializer.
        /// </summary>
        public static readonly HelperServices inst = new HelperServices();

        public void RegisterEventEmitter(EventEmitter eventEmitter)
        {
            this.eventEmitter = eventEmitter;
        }

        public void RegisterCommandArgsReader(ModHelper.CommandArgsReader commandArgsReader)
        {
            this.commandArgsReader = commandArgsReader;
        }

        public void RegisterScheduleManager(ModHelper.ScheduleManager scheduleManager)
        {
            this.scheduleManager = scheduleManager;
        }

        public void RegisterHelperNotify(HelperNotify helperNotify)
        {
            this.helperNotify = helperNotify;
        }
    }
}
