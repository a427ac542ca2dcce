/*
 * Describes one gift for the picker: display name and display cost as strings, a numeric Cost, an
 * Id and an image. IsSelected is the only writable member.
 */
using System.Windows.Media.Imaging;

namespace InteractiveGameClientWPF.Feature.Pages.Settings.TikTokTriggerPicker.Data
{
    public interface IGiftItem
    {
        string DisplayedName { get; }
        string DisplayedCost { get; }
        bool IsSelected { get; set; }
        BitmapImage Image { get; }

        string Id { get; }
        int Cost { get; }
    }
}
