namespace TransferUI.ViewModel
{
    /// <summary>
    /// Base of the view models of one row in a list: the selection the list binds to.
    /// </summary>
    public abstract class ListItemViewModelBase : ViewModelBase
    {
        private bool _isSelected;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
    }
}
