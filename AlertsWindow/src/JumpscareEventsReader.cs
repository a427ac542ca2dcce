/*
 * Reads settings for a websocket event source, handing the parser, loggers and timing values to
 * the base class and passing null as its first argument. ParseSettings turns JSON into
 * AlertAppSettings and falls back to default settings on failure, so callers never receive null.
 */
using System;
using EventsIO.Interfaces;
using Newtonsoft.Json;
using WebSocketIO;

public class JumpscareEventsReader : WebSocketEventsReader<AlertAppSettings>
{
    public JumpscareEventsReader(IEventsDataParser parser,
            System.Action<string> log = null,
            System.Action<string> logErr = null,
            float checkPeriod = 2,
            float delay = 1,
            float initDelay = 0.5f) : base(null, parser, log, logErr, checkPeriod, delay, initDelay)
    {

    }

    public override AlertAppSettings ParseSettings(string data)
    {
        try
        {
            var parsedData = JsonConvert.DeserializeObject<AlertAppSettings>(data);
            log?.Invoke("settings parsing completed");
            // Deserializing the JSON literal null yields null, which is replaced here by defaults.
            return parsedData ?? new AlertAppSettings();
        }
        catch (Exception e)
        {
            log?.Invoke($"error: {e}.\nCan't parse settings. Using standard.");
            return new AlertAppSettings();
        }
    }
}
