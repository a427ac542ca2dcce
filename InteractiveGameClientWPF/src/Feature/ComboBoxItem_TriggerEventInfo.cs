/*
 * A combo box entry that offers one trigger event for selection. It carries the event and category
 * IDs as a TriggerEventData and exposes the event ID as its string value. It tells bound views
 * when its selected state changes.
 */
using InteractiveGameClientWPF.Command;
using InteractiveGameClientWPF.HelperUI;
using System.ComponentModel;

namespace InteractiveGameClientWPF.Feature
{
    public class ComboBoxItem_TriggerEventInfo : IComboBoxItem, IComboBoxItem_StringValue, INotifyPropertyChanged
    {
        public TriggerEventData Value { get; set; }
        public string StringValue => Value.EventID;
        public string DisplayedName { get; set; }
        public string Description => "test description";

        bool isSelected;
        public bool IsSelected 
        {
            get => isSelected;
            set
            {
                // The event is raised only on a real change, so setting the same value twice sends
                // no notification.
                if (isSelected != value)
                {
                    isSelected = value;
                    RaiseNotifyPropertyChanged();
                }
            }
        }
        public bool IsSeparator => false;

        public RelayCommand CmdSelectComboBoxEventItem { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void RaiseNotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>
        /// The initial selection is written to the backing field, so building an item raises no
        /// PropertyChanged.
        /// </summary>
        public ComboBoxItem_TriggerEventInfo(string eventId, string categoryId, string name, bool isSelected) 
        {
            Value = new TriggerEventData
            {
                EventID = eventId,
                CategoryID = categoryId
            };
            DisplayedName = name;
            this.isSelected = isSelected;
        }
    }
}
