/*
 * Managed layouts of Windows hook structures and flag constants; MouseHook reads MSLLHOOKSTRUCT
 * from the hook's lParam with Marshal.PtrToStructure.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace MacrosUtility.GlobalHook;

public class MSLLHOOKSTRUCTFlags
{
    public const int LLMHF_INJECTED = 1;
    public const int LLMHF_LOWER_IL_INJECTED = 2;
}

public struct MSLLHOOKSTRUCT
{
    public Point pt;
    public int mouseData;   // be careful, this must be int, not uint (negative value - WHEEL_DELTA, which defined as 120)
    public int flags;
    public int time;
    public UIntPtr dwExtraInfo;

   
    /// <summary>
    /// True when the injected bit, value 1, is set in flags.
    /// </summary>
    public readonly bool IsInjected => (flags & MSLLHOOKSTRUCTFlags.LLMHF_INJECTED) != 0;
    /// <summary>
    /// The arithmetic shift on int keeps the sign of the wheel delta: mouseData 0xFF880000 yields
    /// -120.
    /// </summary>
    public readonly int HighOrderWord => mouseData >> 16;
}

[Flags]
[SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Windows names")]
public enum KBDLLHOOKSTRUCTFlags : uint
{
    LLKHF_EXTENDED = 0x01,
    LLKHF_INJECTED = 0x10,
    LLKHF_ALTDOWN = 0x20,
    LLKHF_UP = 0x80,
}

public struct MOUSEHOOKSTRUCT
{
    public Point pt;
    public IntPtr hwnd;
    public uint wHitTestCode;
    public IntPtr dwExtraInfo;
}

public struct MouseHookStructEx
{
    public MOUSEHOOKSTRUCT mouseHookStruct;
    public int MouseData;
}

/// <summary>
/// X then Y, matching the Windows POINT layout.
/// </summary>
public struct Point
{
    public int X;
    public int Y;
}
