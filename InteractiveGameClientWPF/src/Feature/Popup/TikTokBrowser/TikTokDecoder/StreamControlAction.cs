/*
 * Internal enum with explicit values. Unknown is 0, so it is the default of any uninitialised
 * field of this type, and StreamEnded is 3.
 */
namespace InteractiveGameClientWPF.Feature.Popup.TikTokBrowser.TikTokDecoder
{
    #nullable enable
    internal enum StreamControlAction {
        Unknown = 0,
        StreamPaused = 1,
        StreamUnpaused = 2,

        StreamEnded = 3
    }
    #nullable disable
}
