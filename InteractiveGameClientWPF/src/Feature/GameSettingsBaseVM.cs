using System.Windows.Media.Imaging;
using System.Windows;
using HelperIO;
using InteractiveGameClientWPF.Service;

namespace InteractiveGameClientWPF.Feature
{
    /// <summary>
    /// Base view model of a settings page entry
    /// </summary>
    public class GameSettingsBaseVM : DependencyObject, IGameSettingsBaseVM
    {
        /// <summary>
        /// Icon image for colum button with game-settings selected
        /// </summary>
        public BitmapImage IconImageSelected { get; protected set; }

        /// <summary>
        /// Icon image for colum button with game-settings unselected
        /// </summary>
        public BitmapImage IconImageUnselected { get; protected set; }
        
        /// <summary>
        /// Displayed name
        /// </summary>
        public virtual string DisplayedName { get; } = "default";
        
        /// <summary>
        /// Image for top game title image on settings page. Can be null.
        /// </summary>
        public virtual BitmapImage TitleImage { get; protected set; }
        
        /// <summary>
        /// Property mean this is settings page about user: user profile etc.
        /// </summary>
        public bool IsUserSettingsOption { get; protected set; }
    }
}
