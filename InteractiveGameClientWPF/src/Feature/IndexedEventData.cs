/*
 * Pairs an EventData with an integer index using plain settable properties.
 */
namespace InteractiveGameClientWPF.Feature
{
    using HelperIO;
    public class IndexedEventData
    {
        public EventData EventData { get; set; }
        public int Index { get; set; }
    }
}
