
/*
 * Plain data item for a preset list, with a category, display text, ID and an operation flag.
 */
namespace InteractiveGameClientWPF.Feature
{
  public class EventPresetDataContainer : IEventPresetItem
  {
    public string CategoryID { get; set; }
    public string Text { get; set; } = "test event preset name";
    public string ID { get; set; } = "test event preset id";

    public bool isOperation = false;

    public EventPresetDataContainer()
    {

    }
  }
}
