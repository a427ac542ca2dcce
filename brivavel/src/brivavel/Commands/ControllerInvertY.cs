/*
 * Connects MouseInvertBase's get and set hooks to the controller invertY flag in GameSettings,
 * under the Id controller_invert_y.
 */
using brivavel.Commands.Base;

namespace brivavel.Commands
{
    internal class ControllerInvertY : MouseInvertBase
    {
        public override string Id => "controller_invert_y";

        protected override void SetInverted(bool invert)
        {
            GameSettings.All.Controls.Controller.invertY = invert;
        }

        protected override bool GetInvertSetting()
        {
            return GameSettings.All.Controls.Controller.invertY;
        }
    }
}
