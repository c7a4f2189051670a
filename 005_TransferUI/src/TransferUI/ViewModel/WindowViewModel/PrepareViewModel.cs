/*
 * A view model with a single bindable name. Its setter raises PropertyChanged so a bound view
 * refreshes, and the constructor only runs the base constructor.
 */
using System.Windows;

namespace TransferUI.ViewModel.WindowViewModel
{
    public class PrepareViewModel : ViewModelBase
    {

        private string _prepareName = "";
        public string PrepareName
        {
            set { _prepareName = value; OnPropertyChanged("PrepareName");  }
            get { return _prepareName; }
        }

        #region Construction
        public PrepareViewModel()
            : base()
	    {

        }

        #endregion

    }
}
