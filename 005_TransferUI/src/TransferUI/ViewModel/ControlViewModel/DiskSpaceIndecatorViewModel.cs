/*
 * Holds the data for one category segment of a disk-space indicator: its name, width, colour, item
 * count, physical size and visibility. Every property setter except ResourceName's raises
 * OnPropertyChanged with its own name so bound views update.
 */
using System.Windows;

namespace TransferUI.ViewModel.ControlViewModel
{
    public class DiskSpaceIndecatorViewModel : ViewModelBase
    {
        /// <summary>
        /// The parameterless constructor leaves UsageCategoryName and IndecatorColor null and the
        /// width at zero.
        /// </summary>
        public DiskSpaceIndecatorViewModel() { }

        /// <summary>
        /// Fills the fields directly, so no change notifications are raised; the int width is
        /// widened to the double IndecatorWidth.
        /// </summary>
        public DiskSpaceIndecatorViewModel(string categoryName, int width, string indecatorColor)
        {
            _usageCategoryName = categoryName;
            _indecatorWidth = width;
            _indecatorColor = indecatorColor;
        }

        private string _verifyName = "";
        public string VerifyName
        {
            get { return _verifyName; }
            set
            {
                _verifyName = value;
                OnPropertyChanged("VerifyName");
            }
        }

        private int _itemCount;
        public int ItemCount
        {
            get { return _itemCount; }
            set
            {
                _itemCount = value;
                OnPropertyChanged("ItemCount");
            }
        }

        /// <summary>
        /// A long, one of the three types that CapacityConvert and SizeConvert format.
        /// </summary>
        private long _physicalSize;
        public long PhysicalSize
        {
            get { return _physicalSize; }
            set
            {
                _physicalSize = value;
                OnPropertyChanged("PhysicalSize");
            }
        }

        /// <summary>
        /// Left unset, this is Visibility.Visible, the enum's zero value.
        /// </summary>
        private Visibility _rectVisible;
        public Visibility RectVisible
        {
            get { return _rectVisible; }
            set
            {
                _rectVisible = value;
                OnPropertyChanged("RectVisible");
            }
        }

        private string _usageCategoryName;
        public string UsageCategoryName
        {
            get { return _usageCategoryName; }
            set
            {
                _usageCategoryName = value;
                OnPropertyChanged("UsageCategoryName");
            }
        }

        /// <summary>
        /// No notification is raised here, so a binding will not see a change made after it first
        /// reads the value.
        /// </summary>
        private string _resourceName = "";
        public string ResourceName
        {
            get { return _resourceName; }
            set { _resourceName = value; }
        }

        private double _indecatorWidth;
        public double IndecatorWidth
        {
            get { return _indecatorWidth; }
            set
            {
                _indecatorWidth = value;
                OnPropertyChanged("IndecatorWidth");
            }
        }

        private string _indecatorColor;
        public string IndecatorColor
        {
            get { return _indecatorColor; }
            set
            {
                _indecatorColor = value;
                OnPropertyChanged("IndecatorColor");
            }
        }
    }
}
