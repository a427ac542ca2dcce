/*
 * Queues game console commands and runs at most one per Update. It writes the command into the
 * game console's input field, triggers submission through GameProxy and then clears the field.
 * InteractiveMod.Update ticks the static instance every frame, and ReinitMod replaces it.
 */
using ModHelper;
using ModHelper.Interfaces;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace valheim_mod
{
    public class StandardConsoleManager
    {
        public void AddCommandToQueue(string command)
        {
            this.commands.Enqueue(command);
        }

        public void InstantlyRunCommand(string command)
        {
            try
            {
                LoggerFactory.Logger.Log($"prepare chat");

                Console.instance.m_input.text = command;

                LoggerFactory.Logger.Log($"trigger standard command {command}");
                GameProxy.TriggerConsoleInputText();

                Console.instance.m_input.text = string.Empty;
            }
            catch (Exception ex)
            {
                LoggerFactory.Logger.Log($"InstantlyRunCommand error: {ex}");
            }
        }

        public void Update()
        {
            try
            {
                if (this.commands.Count <= 0)
                {
                    return;
                }

                // A missing console or input field leaves the command queued for a later frame,
                // and only the first 10 such waits are logged.
                if (Console.instance == null || Console.instance.m_input == null)
                {
                    if (logChatLimit > 0)
                    {
                        logChatLimit--;
                        LoggerFactory.Logger.LogWarning($"InstantlyRunCommand->Update error: ci or cim null ({Console.instance == null})");
                    }

                    return;
                }

                // The command is dequeued only after the console check, so it is not lost while
                // waiting. An exception inside InstantlyRunCommand is logged, and that command is
                // not retried.
                InstantlyRunCommand(this.commands.Dequeue());
            }
            catch (Exception ex)
            {
                LoggerFactory.Logger.Log($"StandardConsoleManager error: {ex}");
            }
        }

        private Queue<string> commands = new Queue<string>();
        private int logChatLimit = 10;

        public static StandardConsoleManager instance = new StandardConsoleManager();
    }
}
