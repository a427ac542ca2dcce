/*
 * Lets a popup window close through a routed command, running an optional callback first.
 */
using System;
using System.Windows;
using System.Windows.Input;

using HelperIO;

namespace InteractiveGameClientWPF.Feature
{
    public class PopupHelper
    {
        /// <summary>
        /// Initialize system close (x) command
        /// </summary>
        /// <param name="window">popup window</param>
        /// <param name="command">executed command</param>
        /// <param name="workOnClose">callback for close complete</param>
        public static void InitSystemCloseCommand(Window window, RoutedCommand command, Action workOnClose = null)
        {
            // A null window or command only logs a warning, and no binding is added.
            if (window == null || command == null)
            {
                HelperLog.LogWithConsole("warning: PopupHelper->InitSystemCloseCommand window/cmd null");
                return;
            }
            HelperLog.LogConsole("PopupHelper->InitSystemCloseCommand");
            var commandBinding = new CommandBinding(command, delegate (object s, ExecutedRoutedEventArgs e)
            {
                // Callback failures are logged and swallowed so the window still closes.
                try
                {
                    workOnClose?.Invoke();
                }
                catch (Exception ex)
                {
                    HelperLog.LogWithConsole($@"error: PopupHelper->InitSystemCloseCommand->workOnClose {ex}");
                }
                window.Close();
            });
            // Each call adds another binding to the window.
            window.CommandBindings.Add(commandBinding);
        }
    }
}
