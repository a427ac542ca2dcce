/*
 * Registers hotkeys by Keys value with a down action. onUp, isBlock, isIgnoreInjected and
 * isBlockSystem default to null, false, true and false. A key can be removed, and all hooks
 * stopped.
 */
using MacrosUtility.Keyboard;
using System;

namespace InteractiveGameClientWPF.Service
{
    public interface IGlobalHotkeys
    {
        void AddHotkey(Keys key, Action onDown, Action onUp = null, bool isBlock = false, bool isIgnoreInjected = true, bool isBlockSystem = false);
        void RemoveHotkey(Keys key);
        void StopHooks();
    }
}
