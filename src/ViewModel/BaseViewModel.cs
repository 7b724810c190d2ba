using System.ComponentModel;

namespace WooTalk.ViewModel
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged so that the XAML bindings follow the values.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
