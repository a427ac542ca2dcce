/*
 * Base for view models that tell WPF bindings about changes; subclasses pass the property's name
 * to RaiseNotifyPropertyChanged.
 */
using System.ComponentModel;

namespace InteractiveGameClientWPF.Feature
{
    public class BaseNotifyVM : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        
        protected void RaiseNotifyPropertyChanged(string propertyname)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyname));
        }
    }
}
