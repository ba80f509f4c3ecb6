using System.ComponentModel;

namespace WpfVisualLib
{
    /// <summary>
    /// Base of the library's view models: tells bound views that a named property changed.
    /// </summary>
    public abstract class WpfVisualLibViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
