/*
 * Installs a global low-level Windows mouse hook and swallows mouse messages that match registered
 * block rules. Rules are kept per message type in a dictionary that is guarded by one lock: Block
 * adds or replaces them by id, and Unblock or UnblockAll remove them. StartHook installs
 * HookCallback. For each message, ProcessMouseEvent looks up the rules for its wParam and reports
 * true when a rule has no predicate or its predicate accepts the decoded MSLLHOOKSTRUCT. The
 * callback then returns 1 so the message goes no further. While paused, every message is passed
 * on, and StopHook or Dispose removes the hook.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

using static MacrosUtility.GlobalHook.Win32;

namespace MacrosUtility.GlobalHook
{
    public class MouseHook : IDisposable
    {
        /// <summary>
        /// Receives the decoded hook data for one message; returning true blocks that message.
        /// </summary>
        public delegate bool BlockMousePredicate(MSLLHOOKSTRUCT mouseHook);

        /// <summary>
        /// Handle from SetWindowsHookEx; while it is zero, HookCallback does no rule checks and
        /// only forwards the message.
        /// </summary>
        private IntPtr hookID = IntPtr.Zero;
        /// <summary>
        /// Holds the delegate handed to native code so the garbage collector cannot collect it
        /// while the hook is installed.
        /// </summary>
        private LowLevelProc mouseHookGCRootedDelegate;

        /// <summary>
        /// Guards storedMouseEvents and the started check in StartHook, and is also taken inside
        /// the hook callback.
        /// </summary>
        private readonly object locker = new object();
        private readonly Action<string> log;

        /// <summary>
        /// One block rule: the message type it covers, an id used to replace or remove it, and an
        /// optional predicate; a null predicate blocks every message of that type.
        /// </summary>
        internal class MouseEvent
        {
            public BlockMousePredicate predicate;
            public MouseHookMessages flags;
            public string id;
        }
        /// <summary>
        /// Set by the first LimitedLog call and never reset, so only one error is ever logged per
        /// instance.
        /// </summary>
        private bool skipVerbLog = false;

        /// <summary>
        /// Keyed by the same message value the hook receives as wParam; lists can stay in the
        /// dictionary empty after Unblock.
        /// </summary>
        private Dictionary<MouseHookMessages, List<MouseEvent>> storedMouseEvents;
        private bool isHookStarted = false;
        private bool isPaused = false;

        private void Log(string msg)
        {
            log?.Invoke($"MouseHook {msg}");
        }
        /// <summary>
        /// The hook callback runs on every mouse message, so a repeating error would otherwise
        /// flood the log.
        /// </summary>
        private void LimitedLog(string msg)
        {
            if (skipVerbLog)
                return;
            skipVerbLog = true;
            Log(msg);
        }

        public MouseHook(Action<string> log)
        {
            this.log = log;
            storedMouseEvents = new Dictionary<MouseHookMessages, List<MouseEvent>>();
        }


        public void PauseMessageProcessing()
        {
            isPaused = true;
        }
        public void ResumeMessageProcessing()
        {
            isPaused = false;
        }

        /// <summary>
        /// Ids are compared only within the same flags key. Calling Block(f, "a") twice leaves one
        /// rule in its original position, but with overrideIfExists false it leaves two rules with
        /// id "a".
        /// </summary>
        public void Block(MouseHookMessages flags, string id, BlockMousePredicate needBlock = null, bool overrideIfExists = true)
        {
            MouseEvent mouseEvent = new MouseEvent()
            {
                flags = flags,
                id = id,
                predicate = needBlock
            };
            lock (locker)
            {
                if (storedMouseEvents.TryGetValue(flags, out List<MouseEvent> curEvents))
                {
                    if (overrideIfExists)
                    {
                        MouseEvent exitsingEvent = curEvents.FirstOrDefault(checkEvent => checkEvent.id == id);
                        if (exitsingEvent == null)
                        {
                            curEvents.Add(mouseEvent);
                        }
                        else
                        {
                            curEvents[curEvents.IndexOf(exitsingEvent)] = mouseEvent;
                        }
                    }
                    else
                    {
                        curEvents.Add(mouseEvent);
                    }
                }
                else
                {
                    // First rule for this message type, so the list starts with capacity 1.
                    storedMouseEvents[flags] = new List<MouseEvent>(1) { mouseEvent };
                }
            }
        }

        public void Unblock(string id)
        {
            // Removes rules with this id under every message type.
            Unblock(keyId => keyId == id);
        }

        /// <summary>
        /// A null predicate removes nothing.
        /// </summary>
        public void Unblock(Func<string, bool> predicate)
        {
            lock (locker)
            {
                foreach (var keyValueEvents in storedMouseEvents)
                {
                    List<int> idxToRemove = new List<int>();
                    List<MouseEvent> events = keyValueEvents.Value;
                    for (int i = 0; i < events.Count; i++)
                    {
                        if (predicate != null && predicate(events[i].id))
                        {
                            idxToRemove.Add(i);
                        }
                    }
                    // Removes from the highest index down so the earlier indices stay valid; for
                    // matches at 1 and 3, index 3 goes first.
                    for (int i = idxToRemove.Count - 1; i >= 0; i--)
                    {
                        events.RemoveAt(idxToRemove[i]);
                    }
                }
            }
        }

        public void UnblockAll()
        {
            lock (locker)
            {
                storedMouseEvents = new Dictionary<MouseHookMessages, List<MouseEvent>>();
            }
        }

        public void StartHook()
        {
            lock (locker)
            {
                // Only the first caller continues; setting the flag under the lock stops
                // concurrent calls from installing two hooks.
                if (isHookStarted)
                    return;
                isHookStarted = true;
            }
            try
            {
                mouseHookGCRootedDelegate = HookCallback;
                using (Process curProcess = Process.GetCurrentProcess())
                using (ProcessModule curModule = curProcess.MainModule)
                {
                    // Thread id 0 makes the hook global rather than tied to one thread, and the
                    // module handle comes from this process's main module.
                    IntPtr moduleHandle = GetModuleHandle(curModule.ModuleName);
                    hookID = SetWindowsHookEx(WH_MOUSE_LL, mouseHookGCRootedDelegate, moduleHandle, 0);
                }
                Log("Hook stated");
            }
            catch (Exception ex)
            {
                Log($"StartHook unexpected error: {ex}");
            }
        }

        public void StopHook()
        {
            if (!isHookStarted)
            {
                return;
            }
            try
            {
                UnhookWindowsHookEx(hookID);
                hookID = IntPtr.Zero;
                Log("Hook stopped");
            }
            catch (Exception ex)
            {
                Log($"StopHook unexpected error: {ex}");
            }
            // The flag is cleared even when unhooking threw.
            isHookStarted = false;
        }

        private IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
        {
            // A negative nCode must be forwarded untouched. While paused, after StopHook, or
            // before StartHook assigns hookID, every message is forwarded.
            if (hookID != IntPtr.Zero && nCode >= 0 && !isPaused)
            {
                try
                {
                    // A nonzero return stops the message from reaching later hooks and the target
                    // window, which blocks the input.
                    if (ProcessMouseEvent(wParam, lParam))
                        return new IntPtr(1);
                }
                catch (Exception ex)
                {
                    // On error the message is forwarded rather than blocked.
                    LimitedLog($"HookCallback unexpected error: {ex}");
                }
            }

            return CallNextHookEx(hookID, nCode, wParam, lParam);
        }

        private bool ProcessMouseEvent(IntPtr wParam, IntPtr lParam)
        {
            if (lParam == IntPtr.Zero)
                return false;

            lock (locker)
            {
                // wParam carries the mouse message identifier, which is cast to the enum to find
                // the rules for it.
                if (!storedMouseEvents.TryGetValue((MouseHookMessages)(uint)wParam, out List<MouseEvent> events))
                    return false;

                if (events == null || events.Count == 0)
                    return false;

                // The structure is only read when rules exist, and predicates run while the lock
                // is held.
                MSLLHOOKSTRUCT mouseHook = Marshal.PtrToStructure<MSLLHOOKSTRUCT>(lParam);
                for (int i = 0; i < events.Count; i++)
                {
                    if (events[i].predicate == null || events[i].predicate(mouseHook))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool disposed = false;

        /// <summary>
        /// A second call returns early; both the Dispose and finalizer paths unhook through
        /// StopHook.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            StopHook();

            disposed = true;
        }

        ~MouseHook()
        {
            Dispose(false);
        }
    }
}
