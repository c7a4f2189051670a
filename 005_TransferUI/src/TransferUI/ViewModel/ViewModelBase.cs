using System.ComponentModel;
using System.Windows;

namespace TransferUI.ViewModel
{
    /// <summary>
    /// Base of every view model: raises PropertyChanged for the bindings.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        private Visibility _isSearchVisiable = Visibility.Visible;

        protected ViewModelBase()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Whether the main window shows its search box while this page is shown.
        /// </summary>
        public Visibility IsSearchVisiable
        {
            get { return _isSearchVisiable; }
            set
            {
                _isSearchVisiable = value;
                OnPropertyChanged("IsSearchVisiable");
            }
        }

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
