/*
 * Connects MouseInvertBase's get and set hooks to the mouse invertX flag in GameSettings,
 * registered as mouse_invert_x.
 */
using brivavel.Commands.Base;

namespace brivavel.Commands
{
    internal class MouseInvertX : MouseInvertBase
    {
        public override string Id => "mouse_invert_x";

        protected override void SetInverted(bool invert)
        {
            GameSettings.All.Controls.Mouse.invertX = invert;
        }

        protected override bool GetInvertSetting()
        {
            return GameSettings.All.Controls.Mouse.invertX;
        }
    }
}
