/*
 * Supplies the invert-Y off/on setting to MouseInvertBase, which carries the command's behaviour;
 * the setting is looked up on every access.
 */
using peak_standalone.Commands.Base;
using Zorro.Core;
using Zorro.Settings;

namespace peak_standalone.Commands
{
    internal class MouseInvertY : MouseInvertBase
    {
        public override string Id => "mouse_invert_y"; 

        protected override OffOnSetting SettingObject
        {
            get
            {
                return GameHandler.Instance.SettingsHandler.GetSetting<InvertYSetting>();
            }
        }
    }
}
