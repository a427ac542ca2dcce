/*
 * Carries the five string fields of one event. Only this assembly and its friend assemblies can
 * set them, while other code reads them through IEventsData. The parser stores decoded text here,
 * and the generator stores encoded text before serializing.
 */
using EventsIO.Interfaces;

// The Unity mods (assembly InteractiveMod) and brivavel's older folders (brivavel_legacy) build EventsData
// with an object initializer.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("InteractiveMod")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("brivavel_legacy")]

namespace EventsIO
{
    public class EventsData :IEventsData
    {
        public override string ToString()
        {
            // Null fields print as nothing, which leaves adjacent spaces in the output.
            return "EventsData: " + this.Username + " " + this.Cost + " " + this.EventID + " " + this.Lang + " " + this.ExtraInfo;
        }

        public string Username { get; internal set; }

        public string Cost { get; internal set; }


        public string EventID { get; internal set; }

        public string Lang { get; internal set; }

        public string ExtraInfo
        {
            get; internal set;
        }
    }

}
