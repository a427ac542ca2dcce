using System;

namespace MacrosUtility.GlobalHook
{
    /// <summary>
    /// Native layout of the low-level keyboard hook data, read with Marshal.PtrToStructure.
    /// </summary>
    public struct KBDLLHOOKSTRUCT
    {
        public uint vkCode;
        public uint scanCode;
        public KBDLLHOOKSTRUCTFlags flags;
        public uint time;
        public UIntPtr dwExtraInfo;

        public readonly bool IsInjected => (flags & KBDLLHOOKSTRUCTFlags.LLKHF_INJECTED) != 0;
    }
}
