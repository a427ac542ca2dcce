/*
 * Plain data holder that pairs a notice message with its display duration.
 */
using GTA;
using GTA.UI;

namespace InteractiveGTA5
{
    public class HelperNoticeInfo
    {
        public string message;
        public float duration;
    }
}
