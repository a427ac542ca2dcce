/*
 * A trigger option for the picker list, holding a fixed type, name and image given at
 * construction, plus an IsSelected flag that raises change notification.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;

namespace InteractiveGameClientWPF.Feature.Pages.Settings.TikTokTriggerPicker.Data
{
    public class TikTokTriggerWithImage : INotifyPropertyChanged, ITrigger
    {
        /// <summary>
        /// The three fields are readonly, so only IsSelected can change after construction.
        /// </summary>
        private readonly string triggerType;
        private readonly string triggerName;
        private readonly BitmapImage triggerImage;
        private bool isSelected;

        public event PropertyChangedEventHandler? PropertyChanged;

        protected void RaiseNotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public TikTokTriggerWithImage(string triggerType, string triggerName, BitmapImage triggerImage)
        {
            this.triggerType = triggerType;
            this.triggerName = triggerName;
            this.triggerImage = triggerImage;
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                // Notifies only when the value actually changes.
                if (isSelected != value)
                {
                    isSelected = value;
                    RaiseNotifyPropertyChanged();
                }
            }
        }

        public string DisplayedName => triggerName;

        public string Type => triggerType;

        public BitmapImage Image => triggerImage;

        public override string ToString()
        {
            // A trigger named Follow of type social gives "name=Follow, type=social".
            return $"name={triggerName}, type={triggerType}";
        }
    }
}
