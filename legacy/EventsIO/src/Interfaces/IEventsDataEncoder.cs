/*
 * Escaping contract plus the delimiters it protects, shared so the generator and parser agree on
 * line format.
 */
namespace EventsIO.Interfaces
{
    public interface IEventsDataEncoder
    {
        string Encode(string s);
        string Decode(string s);
    }

    public interface IEventsDataEncoderParams
    {
        string ClientAppSep { get; }
        char ClientAppSepChar { get; }

        string ClientAppEqual { get; }
        char ClientAppEqualChar { get; }
    }
}
