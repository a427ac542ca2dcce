/*
 * Payload for language-change events, holding the previous and new language keys.
 */
namespace InteractiveGameClientWPF.Service.EventEmitter.EventData
{
    public class LangChangedData
    {
        public string oldLangKey;
        public string newLangKey;
    }
}
