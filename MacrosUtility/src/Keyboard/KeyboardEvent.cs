/*
 * The two key transitions a keyboard event can report: release and press.
 */
namespace MacrosUtility.Keyboard;

public enum KeyboardEvent
{
    KeyUp,
    KeyDown
}
