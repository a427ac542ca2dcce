using System;
using MacrosUtility.GlobalHook;
using MacrosUtility.Keyboard;

using static MacrosUtility.GlobalHook.KeyboardHook;

namespace MacrosUtility
{
    /// <summary>
    /// Owns one keyboard hook and the key rules registered on it by id.
    /// </summary>
    public class KeyBlockManager
    {
        private readonly KeyboardHook keyboardHook;
        private readonly Action<string> log;
        private readonly bool startHookOnBlock;
        private readonly bool logEachRule;

        public KeyBlockManager(Action<string> log, bool startHookOnBlock, bool logEachRule)
        {
            this.log = log;
            this.startHookOnBlock = startHookOnBlock;
            this.logEachRule = logEachRule;
            keyboardHook = new KeyboardHook(log);
        }

        public static Func<KBDLLHOOKSTRUCT, bool> GenerateBlockPredicate(Keys key)
        {
            return keyHook => keyHook.vkCode == (uint)key;
        }

        public void BlockKey(KeyboardHookMessages message, string id, Func<KBDLLHOOKSTRUCT, bool> needBlock)
        {
            keyboardHook.Block(message, id, needBlock);
            if (logEachRule)
                log?.Invoke($"KeyBlockManager block {message} {id}");
            if (startHookOnBlock)
                keyboardHook.StartHook();
        }

        public void UnblockKey(string id)
        {
            keyboardHook.Unblock(id);
            if (logEachRule)
                log?.Invoke($"KeyBlockManager unblock {id}");
        }

        public void StopHooks()
        {
            keyboardHook.StopHook();
        }
    }
}
