/*
 * Keeps a static reference to the main window so code can look up its "settingsContainerScroll"
 * ScrollViewer; GetMainScroll throws if SetWindow hasn't run.
 */
using System.Windows.Controls;

namespace InteractiveGameClientWPF.HelperUI
{
  public static class HookHotReload
  {
    static readonly object locker = new object();

    public static MainWindow window;
    public static void SetWindow(MainWindow wnd) {
      lock (locker) {
        window = wnd;
      }
    }

    public static ScrollViewer GetMainScroll() { return window.FindName("settingsContainerScroll") as ScrollViewer; }
  }
}
