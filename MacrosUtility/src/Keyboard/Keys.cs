namespace MacrosUtility.Keyboard;

/// <summary>
/// Virtual-key codes of the keys the client binds.
/// </summary>
public enum Keys : uint
{
    Escape = 0x1B,
    Delete = 0x2E,
    F10 = 0x79,
    F11 = 0x7A,
    F12 = 0x7B
}
