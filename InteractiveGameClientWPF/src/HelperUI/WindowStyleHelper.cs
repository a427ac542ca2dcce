/*
 * Turns off the rounded corners that DWM draws for a WPF window by setting the corner-preference
 * attribute through dwmapi. EnsureHandle creates the native window handle if the window doesn't
 * have one yet, so the call can run before Show. With PreserveSig=false, a failing HRESULT becomes
 * an exception: an ArgumentException, for example from an E_INVALIDARG result, is ignored
 * silently, while any other exception is logged.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using HelperIO;

namespace InteractiveGameClientWPF.HelperUI
{
  internal static class WindowStyleHelper
  {
    [DllImport("dwmapi.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
    internal static extern void DwmSetWindowAttribute(IntPtr hwnd, DWMWINDOWATTRIBUTE attribute, ref DWM_WINDOW_CORNER_PREFERENCE pvAttribute, uint cbAttribute);

    /// <summary>
    /// Определяет константы для всех значений, используемых в вызове DwmSetWindowAttribute
    /// </summary>
    internal enum DWMWINDOWATTRIBUTE
    {
      DWMWA_WINDOW_CORNER_PREFERENCE = 33
    }

    /// <summary>
    /// Определяет константы для всех значений DWM_WINDOW_CORNER_PREFERENCE
    /// </summary>
    internal enum DWM_WINDOW_CORNER_PREFERENCE
    {
      DWMWCP_DEFAULT = 0,
      DWMWCP_DONOTROUND = 1,
      DWMWCP_ROUND = 2,
      DWMWCP_ROUNDSMALL = 3
    }

    /// <summary>
    /// Disables rounded window corners.
    /// </summary>
    internal static void SetWindowNotRound(Window window)
    {
      try {
        // If GetWindow returns null, WindowInteropHelper throws ArgumentNullException, which the
        // ArgumentException catch swallows.
        IntPtr hWnd = new WindowInteropHelper(Window.GetWindow(window)).EnsureHandle();
        DWMWINDOWATTRIBUTE attribute = DWMWINDOWATTRIBUTE.DWMWA_WINDOW_CORNER_PREFERENCE;
        DWM_WINDOW_CORNER_PREFERENCE cornerPreference = DWM_WINDOW_CORNER_PREFERENCE.DWMWCP_DONOTROUND;
        // The size passed is 4 bytes, matching the int-sized enum passed by reference.
        DwmSetWindowAttribute(hWnd, attribute, ref cornerPreference, sizeof(uint));
      }
      catch (ArgumentException) {
      }
      catch (Exception ex) {
        HelperLog.Log($"SetWindowNotRound error: {ex}");
      }
    }
  }
}
