/*
 * Holds four integer insets, one per side, and converts them to a Unity RectOffset.
 */
namespace plugin_command_manager.NotifyManager.Data
{
    public class Padding
    {
        public int left;
        public int right;
        public int top;
        public int bottom;

        /// <summary>
        /// Leaves every side at zero; TypedNotifyParameters fills it through an object initializer.
        /// </summary>
        public Padding()
        {
            
        }

        public Padding(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        public UnityEngine.RectOffset GetRect()
        {
            // RectOffset's constructor takes left, right, top, bottom in this same order.
            return new UnityEngine.RectOffset(left,right,top,bottom);
        }
        public override string ToString()
        {
            return string.Format("left: {0}, right: {1}, top: {2}, bottom: {3}",
                left, right, top, bottom);
        }
    }
}
