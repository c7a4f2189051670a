/*
 * Holds the visibility of a dialog frame's tips check box and minimize button; each setter stores
 * the value and raises a change notification for bindings.
 */
using System.Windows;

namespace TransferUI.ViewModel
{
    /// <summary>
    /// the viewmodel for the dialog frame.
    /// </summary>
    public class DialogFrameViewModel : ViewModelBase
    {
        /// <summary>
        /// Has no initializer, so the tips check box starts Visible, the enum's zero value.
        /// </summary>
        private Visibility _showTipsCheckBox;

        /// <summary>
        /// The minimize button starts hidden and appears only once a caller sets this property.
        /// </summary>
        private Visibility _minimizedVisibility = Visibility.Hidden;

        /// <summary>
        /// construction
        /// </summary>
        public DialogFrameViewModel()
        {
        }

        /// <summary>
        /// Gets or sets the visibility of the minimize button.
        /// </summary>
        public Visibility MinimizedVisibility
        {
            get { return this._minimizedVisibility; }
            set
            {
                this._minimizedVisibility = value;
                OnPropertyChanged("MinimizedVisibility");
            }
        }

        /// <summary>
        /// Gets or sets the visibility of the tips check box.
        /// </summary>
        public Visibility ShowTipsCheckBox
        {
            get { return this._showTipsCheckBox; }
            set
            {
                this._showTipsCheckBox = value;
                OnPropertyChanged("ShowTipsCheckBox");
            }
        }
    }
}
