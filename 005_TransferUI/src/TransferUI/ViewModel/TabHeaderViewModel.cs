namespace TransferUI.ViewModel
{
    /// <summary>
    /// One tab of the main window's tab strip: the device it stands for and whether it is selected.
    /// </summary>
    public class TabHeaderViewModel : ViewModelBase
    {
        private string _deviceIdentity = "";
        private bool _isSelectTab;

        /// <summary>
        /// Key of the device the tab shows (its serial number).
        /// </summary>
        public string DeviceIdentity
        {
            get { return _deviceIdentity; }
            set
            {
                _deviceIdentity = value;
                OnPropertyChanged("DeviceIdentity");
            }
        }

        public bool IsSelectTab
        {
            get { return _isSelectTab; }
            set
            {
                _isSelectTab = value;
                OnPropertyChanged("IsSelectTab");
            }
        }
    }
}
