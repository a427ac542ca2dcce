/*
 * WPF separator that carries a text label so it can sit among preset items.
 */
using System.Windows.Controls;

namespace InteractiveGameClientWPF.Feature
{
  public class EventPresetSeparator : Separator, IEventPresetItem
  {
    public string Text { get; set; }

    public EventPresetSeparator(string separatorText)
    {
      Text = separatorText;
    }
  }
}
