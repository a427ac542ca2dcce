/*
 * Connects MouseInvertBase's get and set hooks to the controller invertX flag in GameSettings,
 * under the Id controller_invert_x.
 */
using brivavel.Commands.Base;

namespace brivavel.Commands
{
    internal class ControllerInvertX : MouseInvertBase
    {
        public override string Id => "controller_invert_x";

        protected override void SetInverted(bool invert)
        {
            GameSettings.All.Controls.Controller.invertX = invert;
        }

        protected override bool GetInvertSetting()
        {
            return GameSettings.All.Controls.Controller.invertX;
        }
    }
}
