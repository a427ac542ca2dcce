/*
 * A WPF separator that can sit among cost preset items.
 */
using System.Windows.Controls;

namespace InteractiveGameClientWPF.Feature
{
    public class CostsPresetSeparator : Separator, ICostsPresetItem
    {
    }
}
