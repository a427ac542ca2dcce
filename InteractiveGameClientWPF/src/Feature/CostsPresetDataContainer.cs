/*
 * A named cost preset; sharing ICostsPresetItem with the separator lets both fill one list.
 */
namespace InteractiveGameClientWPF.Feature
{
    public class CostsPresetDataContainer : ICostsPresetItem
    {
        public string Text { get; set; } = "test preset name";
        
        public string ID { get; set; } = "test preset id";
        
        public bool isOperation = false;
    }
}
