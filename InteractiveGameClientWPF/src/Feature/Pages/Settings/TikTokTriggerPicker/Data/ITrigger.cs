/*
 * Describes one trigger for the picker by its Type string, display name and image, with IsSelected
 * as the only settable property.
 */
using System.Windows.Media.Imaging;

namespace InteractiveGameClientWPF.Feature.Pages.Settings.TikTokTriggerPicker.Data
{
    public interface ITrigger
    {
        string Type { get; }
        string DisplayedName { get; }
        bool IsSelected { get; set; }
        BitmapImage Image { get; }
    }
}
