namespace InteractiveGameClientWPF.Feature
{
    /// <summary>
    /// Names of the platforms an event comes from (EventData.PlatformEmitter): TikTok and Twitch.
    /// </summary>
    public enum PlatformType
    {
        tt,
        tw
    }

    /// <summary>
    /// Names of event currencies (EventData.EventCurrency) the history checks by name.
    /// </summary>
    public enum Currency
    {
        channel_points
    }
}
