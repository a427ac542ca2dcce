/*
 * Deserialization target for a page of events together with a cursor string.
 */
namespace HelperIO
{
    public class GetEventsAnswer
    {
        public string Cursor { get; set; }
        public EventNetData[] Events { get; set; }
    }
}
