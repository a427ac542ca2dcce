/*
 * Unity component that passes each frame's Time.deltaTime to an assigned CommandManager and does
 * nothing until one is set.
 */
using System;
using UnityEngine;

namespace plugin_command_manager
{
    public class CommandManagerScript : MonoBehaviour
    {
        /// <summary>
        /// Error budget: each exception from OnUpdate is logged and costs one unit, and once it
        /// reaches zero further exceptions are swallowed without logging.
        /// </summary>
        private int logLimit = 50;

        public CommandManager commandManager;

        //Update is called once per frame
        protected void Update()
        {
            if (commandManager == null)
            {
                return;
            }

            try
            {
                commandManager?.OnUpdate(Time.deltaTime);
            }
            catch (Exception e)
            {
                if (logLimit > 0)
                {
                    --logLimit;
                    commandManager.logger.LogError($"{(e)}");
                }
            }
        }
    }
}
