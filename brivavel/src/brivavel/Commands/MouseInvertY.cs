/*
 * Connects MouseInvertBase's get and set hooks to the mouse invertY flag in GameSettings,
 * registered as mouse_invert_y.
 */
using brivavel.Commands.Base;

namespace brivavel.Commands
{
    internal class MouseInvertY : MouseInvertBase
    {
        public override string Id => "mouse_invert_y";

        protected override void SetInverted(bool invert)
        {
            GameSettings.All.Controls.Mouse.invertY = invert;
        }

        protected override bool GetInvertSetting()
        {
            return GameSettings.All.Controls.Mouse.invertY;
        }
    }
}
