namespace TransferUI.ViewModel.ControlViewModel
{
    /// <summary>
    /// One visited page of the browser history list.
    /// </summary>
    public class SafariHistoryItemViewModel : ListItemViewModelBase
    {
        private string _name;
        private string _url;

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public string Url
        {
            get { return _url; }
            set
            {
                _url = value;
                OnPropertyChanged("Url");
            }
        }
    }
}
