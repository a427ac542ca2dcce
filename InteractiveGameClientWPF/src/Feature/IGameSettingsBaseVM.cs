using System.Windows;
using System.Windows.Media.Imaging;

namespace InteractiveGameClientWPF.Feature
{
    /// <summary>
    /// View-model contract for a game's settings entry: a display name, selected and unselected
    /// icons, a title image and a user-settings flag, all exposed as getters only.
    /// </summary>
    public interface IGameSettingsBaseVM
    {
        string DisplayedName { get; }

        BitmapImage IconImageSelected { get; }
        BitmapImage IconImageUnselected { get; }

        BitmapImage TitleImage { get; }

        bool IsUserSettingsOption { get; }
    }
}
