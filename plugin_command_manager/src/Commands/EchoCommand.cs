/*
 * Instant test command that writes its text to the Unity console, prefixed with the current UTC
 * time.
 */
using System;
using UnityEngine;

namespace plugin_command_manager.Commands
{
    public class EchoCommand : IInstantCommand
    {
        public const string COMMAND_ID = "echo";
        public string Id { get; protected set; } = COMMAND_ID;
        public bool IsCompleted { get; protected set; }

        private readonly string text;

        /// <summary>
        /// Hours, minutes, seconds and six fractional digits, for example 14:03:07.123456.
        /// </summary>
        private string CurrentTime => DateTime.UtcNow.ToString("HH:mm:ss.ffffff");

        public EchoCommand(string text)
        {
            this.text = text;
        }

        public string Text => text;

        public void Execute()
        {
            // Logged after completion is set, so the command is done even if logging fails.
            IsCompleted = true; // no need to wait for this command
            Debug.Log(CurrentTime + " [TEST] echo command: " + text);
        }
    }
}
