/*
 * Supplies the invert-X off/on setting to MouseInvertBase, which carries the command's behaviour;
 * the setting is looked up on every access.
 */
using Zorro.Core;
using Zorro.Settings;
using peak_standalone.Commands.Base;

namespace peak_standalone.Commands
{
    internal class MouseInvertX : MouseInvertBase
    {
        public override string Id => "mouse_invert_x";

        protected override OffOnSetting SettingObject
        {
            get
            {
                return GameHandler.Instance.SettingsHandler.GetSetting<InvertXSetting>();
            }
        }
    }
}
