/*
 * Queues text notifications and shows them one at a time in the centre of the screen through
 * MessageHud, waiting baseDelay seconds after each one. InteractiveMod.ProcessCommands fills the
 * shared static instance, and InteractiveMod.Update advances it every frame.
 */
using ModHelper.Interfaces;
using System.Collections.Generic;
using UnityEngine;

namespace valheim_mod
{
    public class NotifyController
    {
        public void AddNotifyToQueue(string msg)
        {
            this.notifies.Enqueue(msg);
        }

        public void ClearQueue()
        {
            this.notifies.Clear();
        }

        public void Update()
        {
            if (this.delay > 0)
            {
                this.delay -= Time.deltaTime;
                return;
            }

            // While MessageHud is missing, messages stay queued. Example: three queued messages
            // appear about two seconds apart once the HUD exists.
            if (this.notifies.Count <= 0 || MessageHud.instance == null)
            {
                return;
            }

            var message = this.notifies.Dequeue();

            LoggerFactory.Logger.Log("Show notify " + message);

            MessageHud.instance.MessageAll(MessageHud.MessageType.Center, message);

            this.delay = this.baseDelay;
        }

        private Queue<string> notifies = new Queue<string>();
        private float delay;
        private int baseDelay = 2;

        public static NotifyController instance = new NotifyController();
    }
}
