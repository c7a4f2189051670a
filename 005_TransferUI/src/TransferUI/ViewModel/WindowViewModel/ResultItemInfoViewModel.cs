/*
 * Holds one row of the skipped-items list: ItemName is the result message and Status the localized
 * reason, each setter notifying bindings.
 */
namespace TransferUI.ViewModel.WindowViewModel
{
    public class ResultItemInfoViewModel:ViewModelBase
    {
        private string _itemName;
        private string _status;

        public string ItemName
        {
            get { return _itemName; }
            set
            {
                _itemName = value;
                this.OnPropertyChanged("ItemName");
            }
        }

        public string Status
        {
            get { return _status; }
            set
            {
                _status = value;
                this.OnPropertyChanged("Status");
            }
        }
    }
}
