/*
 * Carries the summary numbers for one transfer result to the paid-user template. ResultViewModel
 * fills TransferedCount and TransferSkipedCount from the shared result data and sets SkipsCommand
 * to open the skipped-items list. The count setters raise change notifications, but SkipsCommand
 * does not, so the command is assigned before the object is added to ResultCollection.
 */
using System.Windows.Input;

namespace TransferUI.ViewModel.WindowViewModel
{
    public class ResultDetailViewModel : ViewModelBase
    {
        private int _transferedCount;
        private int _transferFailedCount;
        private int _transferSkipedCount;
        private ICommand _skipsCommand;

        public int TransferedCount
        {
            get { return _transferedCount; }
            set
            {
                _transferedCount = value;
                this.OnPropertyChanged("TransferedCount");
            }
        }

        public int TransferFailedCount
        {
            get { return _transferFailedCount; }
            set
            {
                _transferFailedCount = value;
                this.OnPropertyChanged("TransferFailedCount");
            }
        }

        public int TransferSkipedCount
        {
            get { return _transferSkipedCount; }
            set
            {
                _transferSkipedCount = value;
                this.OnPropertyChanged("TransferSkipedCount");
            }
        }

        /// <summary>
        /// The setter raises no PropertyChanged, so a command replaced after binding is not picked
        /// up by the view.
        /// </summary>
        public ICommand SkipsCommand
        {
            get { return _skipsCommand; }
            set { _skipsCommand = value; }
        }
    }
}
