/*
 * Holds process-wide helpers: a debug flag read once, a two-step move of the main window to
 * another display, plugin assembly loading, and Windows calls that turn the player window into a
 * transparent, click-through, always-on-top overlay. ChangeDisplay starts an asynchronous window
 * move and stores the callback. CheckScreenChangedOnCompleted must then be polled until that move
 * finishes, at which point it switches to full-screen window mode and runs the callback.
 */
using ModHelper;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Threading;
using jalterix;
using System.Reflection;

public static class Utility
{
    public static bool isDebug;
    public static bool isDisplayChanging = false;

    private static AsyncOperation changeScreenOperation = null;
    private static Action changeScreenOnCompleted = null;
    private static DisplayInfo currentDisplayInfo;

    static Utility()
    {
        // True when a file named .debug exists in the current working directory at the first use
        // of this class.
        isDebug = File.Exists(".debug");
    }

    /// <summary>
    /// An out-of-range index falls back to 0: with two displays, index 5 or -1 both move the window
    /// to the first display. The index is saved to player prefs before the move starts.
    /// </summary>
    public static void ChangeDisplay(int index, Action onComplete)
    {
        try
        {
            if (index >= Display.displays.Length || index < 0)
            {
                index = 0;
            }

            changeScreenOnCompleted = onComplete;
            isDisplayChanging = true;

            PlayerPrefs.SetInt("UnitySelectMonitor", index);

            var currentLayout = new List<DisplayInfo>();
            Screen.GetDisplayLayout(currentLayout);

            Debug.Log($"ChangeDisplay->MoveMainWindowTo for index {index}");

            currentDisplayInfo = currentLayout[index];
            changeScreenOperation = Screen.MoveMainWindowTo(ref currentDisplayInfo, Vector2Int.zero);
        }
        catch (Exception e)
        {
            Debug.LogError($"ChangeDisplay to index {index}, error: {e}");
        }
    }

    /// <summary>
    /// Poll this, for example once per frame. It does nothing until a ChangeDisplay move has
    /// completed, and it then clears isDisplayChanging so the callback runs only once.
    /// </summary>
    public static void CheckScreenChangedOnCompleted()
    {
        if (!isDisplayChanging || changeScreenOperation == null || !changeScreenOperation.isDone)
        {
            return;
        }

        try
        {
            Debug.Log("CheckScreenChangedOnCompleted triggered");
            isDisplayChanging = false;

            int width = Screen.currentResolution.width;
            int height = Screen.currentResolution.height;

            Screen.SetResolution(width, height, FullScreenMode.FullScreenWindow);
            Debug.Log($"screen params: w, h: {width} {height}");
            changeScreenOnCompleted?.Invoke();
            Debug.Log($"CheckScreenChangedOnCompleted has finished");
        }
        catch (Exception e)
        {
            Debug.LogError($"CheckScreenChangedOnCompleted error: {e}");
        }
    }   

    /// <summary>
    /// Throws on a null or empty path or a missing file, and load or instantiation errors propagate
    /// because nothing here catches them. Returns one new instance of each concrete class that
    /// implements IBasePlugin; Activator.CreateInstance needs a public parameterless constructor to
    /// build it.
    /// </summary>
    public static List<IBasePlugin> LoadAssembly(string path, CancellationToken token)
    {
        if (String.IsNullOrEmpty(path))
            throw new ArgumentNullException("LoadAssembly invalid path (null or empty)");

        if (!File.Exists(path))
            throw new FileNotFoundException("LoadAssembly can't find " + path);

        Debug.Log("[LOADING] LoadAssembly try to load assembly");

        var assembly = Assembly.UnsafeLoadFrom(path);
        Debug.Log("[LOADING] LoadAssembly " + assembly.GetName().Name + " is loaded from " + path);

        List<IBasePlugin> plugins = new List<IBasePlugin>();

        if (isDebug)
            Debug.Log("[LOADING] LoadAssembly check types");

        foreach (var type in assembly.GetTypes())
        {
            var interfaceType = typeof(IBasePlugin);

            // Excludes the interface itself, abstract classes, and non-class types such as structs
            // or other interfaces.
            bool isPlugin = type != interfaceType && type.IsClass && !type.IsAbstract && interfaceType.IsAssignableFrom(type);

            if (isDebug)
                Debug.Log($"[LOADING] {type.Namespace} {type.Name} {isPlugin}");

            if (isPlugin)
            {
                Debug.Log($"[LOADING] {type.Namespace} {type.Name} {isPlugin}");
                var plugin = Activator.CreateInstance(type) as IBasePlugin;

                if (plugin != null)
                {
                    plugins.Add(plugin);

                    var configurableDirPath = plugin as IConfigurableDirPath;
                    if (configurableDirPath != null)
                    {
                        // Plugins that take a directory get the absolute folder of the loaded
                        // file; for example, plugins/a/x.dll gives the full path of plugins/a.
                        var pluginBaseDir = Path.GetDirectoryName(path);
                        configurableDirPath.SetPluginBaseDirectory(Path.GetFullPath(pluginBaseDir));
                    }
                }
                else
                {
                    Debug.LogWarning("[LOADING] LoadAssembly assembly type is not plugin " + type.Name + " from " + type.Namespace);
                }
            }

        }

        return plugins;
    }

    /// <summary>
    /// Does nothing in the editor. Otherwise it keeps the player running while unfocused and then
    /// restyles each window owned by the current thread.
    /// </summary>
    public static void SetTopmost()
    {
        try
        {
            if (Application.isEditor)
            {
                return;
            }

            Application.runInBackground = true;

            var windowHandle = WinAPI.GetCurrentThreadId();
            if (windowHandle > 0)
            {
                // Cleared first so that windows from an earlier call do not linger.
                // EnumThreadWindows then walks this thread's windows through WinAPI.EnumCallback.
                WinAPI.FoundWindows.Clear();
                WinAPI.EnumThreadWindows(windowHandle, WinAPI.EnumCallback, IntPtr.Zero);

                foreach (var foundedWindowHandle in WinAPI.FoundWindows)
                {
                    Debug.Log($"Found window: {foundedWindowHandle}");

                    WinAPI.Margin m = new WinAPI.Margin();
                    // The final negative margin extends the DWM frame over the whole client area,
                    // which lets transparent pixels show what lies behind the window; m2, a
                    // 1-pixel margin, is applied first.
                    m.left = -1;

                    WinAPI.Margin m2 = new WinAPI.Margin();
                    m2.left = 1;
                    m2.bottom = 1;
                    m2.right = 1;
                    m2.top = 1;
                    try
                    {
                        WinAPI.SetWindowText(foundedWindowHandle, "Chaos Tricks Alerts Window | Add This to OBS as a Game Capture");
                        WinAPI.DwmExtendFrameIntoClientArea(foundedWindowHandle, ref m2);

                        WinAPI.SetWindowLongPtr(foundedWindowHandle, WinAPI.GWL_EXSTYLE, (int)WinAPI.WindowStylesEx.WS_EX_LAYERED);

                        WinAPI.DwmExtendFrameIntoClientArea(foundedWindowHandle, ref m);

                        // On a layered window, WS_EX_TRANSPARENT lets mouse input pass through to
                        // windows beneath, and WS_EX_TOPMOST keeps the window above non-topmost
                        // ones. When the taskbar icon is off, WS_EX_NOACTIVATE also keeps clicks
                        // from activating the window.
                        int extendedStyle = (int)(WinAPI.WindowStylesEx.WS_EX_LAYERED | WinAPI.WindowStylesEx.WS_EX_TRANSPARENT | WinAPI.WindowStylesEx.WS_EX_TOPMOST);

                        if (!Init.showTaskBarIcon)
                        {
                            extendedStyle = extendedStyle | (int)WinAPI.WindowStylesEx.WS_EX_NOACTIVATE;
                        }

                        WinAPI.SetWindowLongPtr(foundedWindowHandle, WinAPI.GWL_EXSTYLE, extendedStyle);

                        int w = Screen.width; //Get Screen width!
                        int h = Screen.height; //Get Screen height!

                        Debug.Log($"screen size {w} {h}");

                        // SWP_NOMOVE keeps the current position while the window is sized to the
                        // player's screen. An alpha of 255 applies no extra fading to the whole
                        // window.
                        WinAPI.SetWindowPos(foundedWindowHandle, WinAPI.HWND_TOPMOST, 0, 0, w, h, WinAPI.SWP_NOMOVE);
                        WinAPI.SetLayeredWindowAttributes(foundedWindowHandle, 0, 255, WinAPI.LWA_ALPHA);
                        WinAPI.UpdateWindow(foundedWindowHandle);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError($"Can't change window transparent: {ex}");
                    }
                }
            }
            else
            {
                Debug.LogError("Can't get thread id");
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"SetTopmost, WinAPI unexpected error: {e}");
        }
    }

    /// <summary>
    /// Returns early when there is no foreground window or when it is one of the windows SetTopmost
    /// found, so SetTopmost has to fill FoundWindows first. Otherwise the foreground window is made
    /// topmost and then at once non-topmost again, which leaves it without the topmost flag.
    /// </summary>
    public static void FastUpdateTopmost()
    {
        try
        {
            IntPtr foregroundWindowHandle = WinAPI.GetForegroundWindow();

            if (foregroundWindowHandle == IntPtr.Zero || WinAPI.FoundWindows.Contains(foregroundWindowHandle))
            {
                return;
            }

            WinAPI.SetWindowPos(foregroundWindowHandle, WinAPI.HWND_TOPMOST, 0, 0, 0, 0, WinAPI.TOPMOST_FLAGS);
            WinAPI.SetWindowPos(foregroundWindowHandle, WinAPI.HWND_NOTOPMOST, 0, 0, 0, 0, WinAPI.TOPMOST_FLAGS);
        }
        catch (Exception e)
        {
            Debug.LogError($"FastUpdateTopmost, WinAPI unexpected error: {e}");
        }
    }
}
