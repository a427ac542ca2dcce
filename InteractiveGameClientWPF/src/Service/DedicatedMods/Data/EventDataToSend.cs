/*
 * Builds an event payload: ModEventData's fields are fed into an EventsGenerator, and the
 * generated string is stored as eventData alongside the game, platform and currency values passed
 * to the outer constructor.
 */
using EventsIO;
using InteractiveGameClientWPF.Utility;

namespace InteractiveGameClientWPF.Service.DedicatedMods.Data
{
    public class EventDataToSend
    {
        public string gameId;
        public string eventData;
        public string platformId;
        public string currency;

        public EventDataToSend(
            EventDataToSend.ModEventData data,
            string gameId,
            string platformId,
            string currency)
        {
            this.gameId = gameId;
            this.platformId = platformId;
            this.currency = currency;
            // The string is generated here, once, so later changes to data do not change
            // eventData.
            eventData = data.ToString();
        }

        public class ModEventData
        {
            public string eventId;
            public string username;
            public string cost;
            public string lang;
            public string extraInfo;

            public override string ToString()
            {
                var event_generator = new EventsGenerator();
                event_generator.SetEventID(eventId);
                // Only the username passes through StringValidator.ValidateUsernameOnlyEnglish
                // before reaching the generator; the other fields go in unchanged.
                event_generator.SetUsername(StringValidator.ValidateUsernameOnlyEnglish(username));
                event_generator.SetCost(cost);
                event_generator.SetLang(lang);
                event_generator.SetExtraInfo(extraInfo);

                return event_generator.Generate();
            }
        }
    }
}
