/*
 * Registers global keyboard hotkeys through a KeyBlockManager low-level hook. Each hotkey becomes
 * one or more BlockKey entries, keyed by an id built from the direction and the key name. Each
 * entry's predicate checks the key, runs the callback, and returns whether the key event should be
 * blocked. RemoveHotkey unblocks by the same ids, and StopHooks stops the whole hook only after
 * AddHotkey has run.
 */
using HelperIO;
using MacrosUtility;
using System;
using static MacrosUtility.GlobalHook.KeyboardHook;
using static MacrosUtility.GlobalHook.Win32;
using MacrosUtility.Keyboard;

namespace InteractiveGameClientWPF.Service
{
    public class GlobalHotkeys : IGlobalHotkeys
    {
        /// <summary>
        /// Lazy, so the hook manager is built on first use.
        /// </summary>
        protected Lazy<KeyBlockManager> keyBlockManager = new Lazy<KeyBlockManager>(() => new KeyBlockManager(HelperLog.LogConsole, true, false));
        protected Lazy<KeyTaskManager> keyManager = new Lazy<KeyTaskManager>();
        /// <summary>
        /// Set by AddHotkey and cleared by StopHooks; RemoveHotkey leaves it unchanged.
        /// </summary>
        protected bool isKeyAdded = false;

        /// <summary>
        /// Example: Keys.F5 gives "app_global_key_down_F5". System key-down entries use the same id
        /// as normal key-down entries.
        /// </summary>
        protected virtual string EventOnKeyDownID(string key)
        {
            return "app_global_key_down_" + key;
        }
        protected virtual string EventOnKeyUpID(string key)
        {
            return "app_global_key_up_" + key;
        }
        protected virtual string EventOnKeyDownID(Keys key)
        {
            return EventOnKeyDownID(key.ToString());
        }
        protected virtual string EventOnKeyUpID(Keys key)
        {
            return EventOnKeyUpID(key.ToString());
        }

        /// <summary>
        /// The return value is the predicate result that decides blocking. With isIgnoreInjected
        /// set, an injected event skips the callback and returns false, so it passes through
        /// unblocked. In every other case the callback runs and isBlock is returned.
        /// </summary>
        protected virtual bool ExecOnEventAction(Action cb, bool isInjected, bool isBlock, bool isIgnoreInjected)
        {
            if (isIgnoreInjected)
            {
                if (isInjected)
                {
                    return false;
                }
                else
                {
                    cb?.Invoke();
                    return isBlock;
                }
            }

            cb?.Invoke();
            return isBlock;
        }

        public virtual void StopHooks()
        {
            if (isKeyAdded)
            {
                keyBlockManager.Value.StopHooks();
                isKeyAdded = false;
            }
        }

        public virtual void AddHotkey(Keys key, Action onDown, Action onUp = null, bool isBlock = true, bool isIgnoreInjected = true, bool isBlockSystem = false)
        {
            isKeyAdded = true;
            var isCorrectKey = KeyBlockManager.GenerateBlockPredicate(key);
            // The && short-circuits, so the callback runs only for events whose key matches.
            keyBlockManager.Value.BlockKey(KeyboardHookMessages.WM_KEYDOWN, EventOnKeyDownID(key),
                (keyHook => isCorrectKey(keyHook) &&
                            ExecOnEventAction(onDown, keyHook.IsInjected, isBlock, isIgnoreInjected))
            );

            // A key-up entry is registered only when a handler for it is given.
            if (onUp != null)
            {
                keyBlockManager.Value.BlockKey(KeyboardHookMessages.WM_KEYUP, EventOnKeyUpID(key),
                    (keyHook => isCorrectKey(keyHook) &&
                                ExecOnEventAction(onUp, keyHook.IsInjected, isBlock, isIgnoreInjected))
                );
            }

            // System keyboard
            //
            if (isBlockSystem)
            {
                // WM_SYSKEYDOWN/UP are the Win32 messages sent for keys pressed with Alt and for
                // F10. Without these entries such presses would not reach the handlers.
                keyBlockManager.Value.BlockKey(KeyboardHookMessages.WM_SYSKEYDOWN, EventOnKeyDownID(key),
                    (keyHook => isCorrectKey(keyHook) &&
                                ExecOnEventAction(onDown, keyHook.IsInjected, isBlock, isIgnoreInjected))
                );

                if (onUp != null)
                {
                    keyBlockManager.Value.BlockKey(KeyboardHookMessages.WM_SYSKEYUP, EventOnKeyUpID(key),
                        (keyHook => isCorrectKey(keyHook) &&
                                    ExecOnEventAction(onUp, keyHook.IsInjected, isBlock, isIgnoreInjected))
                   );
                }
            }
        }

        /// <summary>
        /// Unblocks by the down and up ids, whether or not an up handler was registered.
        /// </summary>
        public virtual void RemoveHotkey(Keys key)
        {
            KeyBlockManager ctrl = keyBlockManager.Value;
            ctrl.UnblockKey(EventOnKeyDownID(key));
            ctrl.UnblockKey(EventOnKeyUpID(key));
        }
    }
}
