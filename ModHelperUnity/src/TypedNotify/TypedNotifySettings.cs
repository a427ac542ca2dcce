/*
 * Holds the deserialized notify config: one global disable switch and the per-type parameter
 * array. The array defaults to empty rather than null.
 */
using System;
using ModHelperUnity.Data;

namespace ModHelperUnity.TypedNotify
{
    /// <summary>
    /// Settings for notify config
    /// </summary>
    public class TypedNotifySettings
    {
        public bool isDisableNotify = false;
        public TypedNotifyParameters[] notifyParameters = new TypedNotifyParameters[0];

        /// <summary>
        /// Puts each entry after its own "notifyParameters:" line, joined with newlines; a null
        /// array gives a fixed note instead.
        /// </summary>
        public override string ToString()
        {
            if (notifyParameters == null)
            {
                return $"{nameof(TypedNotifySettings)}: not found notifyParameters";
            }
            string result = $"isDisableNotify={isDisableNotify}";
            foreach (var notifyParam in notifyParameters)
            {
                result = string.Join(Environment.NewLine, result, "notifyParameters:", notifyParam);
            }
            return result;
        }
    }
}
