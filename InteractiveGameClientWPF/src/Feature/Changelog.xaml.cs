/*
 * Shows the changelog in its own window, with texts bound to a ChangelogVM that is set as the data
 * context before the XAML loads, and closes the window when the ExitChangeLog command fires.
 */
using InteractiveGameClientWPF.Command;
using InteractiveGameClientWPF.HelperUI;
using System.Windows;
using System.Windows.Input;

namespace InteractiveGameClientWPF.Feature
{
    /// <summary>
    /// Interaction logic for Changelog.xaml
    /// </summary>
    public partial class Changelog : Window
    {
        public Changelog() {

            DataContext = new ChangelogVM();
            InitializeComponent();

            InitSystemCommands();
        }
        /// <summary>
        /// The binding is added to this window's own CommandBindings, so ExitChangeLog closes only
        /// this window when the command is raised from inside it.
        /// </summary>
        private void InitSystemCommands() {

            HelperIO.HelperLog.LogConsole($"InitSystemCommands for changelog");
            var b = new CommandBinding(Command.SystemCommands.ExitChangeLog, (s, e) => Close());
            CommandBindings.Add(b);
        }

        public void SystemTitleMouseDown(object sender, MouseButtonEventArgs e) {
            HelperIO.HelperLog.LogConsole("SystemTitleMouseDown");
        }
    }
}
