/*
 * Defines the plain result record a picker returns, holding id, type and count, and a bindable
 * list item for a trigger shown with an image. The item raises PropertyChanged for its count and
 * its edit mode, so a bound view refreshes when either one changes. Edit mode can be switched on
 * only for items marked editable. ConvertToResult copies the type and the current count into a new
 * record and leaves the id unset.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;

namespace InteractiveGameClientWPF.Feature.Popup.ShowItemsPicker.Data
{
    /// <summary>
    /// These are plain fields with no defaults: id and type start null and count starts at 0 until
    /// a converter fills them.
    /// </summary>
    public class SelectedTriggerResult
    {
        public string id;
        public string type;
        public int count;
    }

    public class TikTokTriggerWithImage : INotifyPropertyChanged, IItemWithImage<SelectedTriggerResult>
    {
        private readonly string triggerType;
        private readonly string triggerName;
        private readonly BitmapImage triggerImage;

        private bool enableEditMode = false;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void RaiseNotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Count is an auto-property that raises no notification, so code that changes it must call
        /// this method afterwards. DisplayedName is notified as well because its text includes the
        /// count.
        /// </summary>
        public void RaiseCountChangedNotify()
        {
            this.RaiseNotifyPropertyChanged("Count");
            this.RaiseNotifyPropertyChanged("DisplayedName");
        }

        public int Count { get; set; } = 1;

        public TikTokTriggerWithImage(string triggerType, string triggerName, BitmapImage triggerImage)
        {
            this.triggerType = triggerType;
            this.triggerName = triggerName;
            this.triggerImage = triggerImage;
        }

        public string DisplayedName
        {
            get
            {
                if (IsEditable == false)
                {
                    return triggerName;
                }
                // For example, Count 25 and the name "gift" give "25 gift", while an item that is
                // not editable shows only "gift".
                return $"{Count} {triggerName}";
            }
        }

        public string DisplayedInfo => "";
        public bool HasDisplayedInfo => false;

        public BitmapImage Image
        {
            get
            {
                return triggerImage;
            }
        }
        public bool IsEditable { get; set; }

        public bool EnableEditMode {
            get
            {
                return enableEditMode;
            }
            set
            {
                // On an item that is not editable, the setter is ignored without any error, so
                // EnableEditMode stays false on such items.
                if(IsEditable == false)
                {
                    return;
                }
                // The notification fires only on a real change, so setting the same value again
                // does not refresh the view.
                if (enableEditMode != value)
                {
                    enableEditMode = value;
                    this.RaiseNotifyPropertyChanged("EnableEditMode");
                }
            }
        }

        public SelectedTriggerResult ConvertToResult()
        {
            // The id is not set here, so it stays null in the result record for triggers.
            return new SelectedTriggerResult()
            {
                type = triggerType,
                count = Count
            };
        }

        public override string ToString()
        {
            return "name=" + triggerName + ", type=" + triggerType;
        }
    }

}
