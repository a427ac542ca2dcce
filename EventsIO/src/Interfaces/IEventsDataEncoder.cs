/*
 * Encode and Decode are paired escapes for field text, and the params interface exposes the pair
 * and key-value delimiters they protect.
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
        string ClientAppSep { get;}
        char ClientAppSepChar { get; }
        string ClientAppEqual { get;}
        char ClientAppEqualChar { get;  }
    }
}
