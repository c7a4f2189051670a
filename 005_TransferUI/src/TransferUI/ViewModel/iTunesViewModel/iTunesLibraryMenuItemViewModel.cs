/*
 * Holds the icon, name and item count of one library menu entry as bindable properties. The
 * constructor loads the icon from a relative URI into a BitmapImage and copies the name and count.
 * Each setter stores the new value and then passes its property's name to OnPropertyChanged, so
 * that string must match the property name exactly.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TransferUI.ViewModel.iTunesViewModel
{
    public class iTunesLibraryMenuItemViewModel : ViewModelBase
    {
        private ImageSource _itunesMenuItemIcon;
        private string _itunesMenuName;
        private int _contentItemsCount;

        public iTunesLibraryMenuItemViewModel(string imageUri, string menuName, int menuContentCount)
        {
            // The URI is built as relative, so an absolute or malformed imageUri makes the Uri
            // constructor throw before any field is set.
            _itunesMenuItemIcon = new BitmapImage(new Uri(imageUri, UriKind.Relative));
            _itunesMenuName = menuName;
            _contentItemsCount = menuContentCount;
        }
        public ImageSource ItunesMenuItemIcon
        {
            get { return _itunesMenuItemIcon; }
            set
            {
                _itunesMenuItemIcon = value;
                OnPropertyChanged("ItunesMenuItemIcon");
            }
        }
        public string ItunesMenuName
        {
            get { return _itunesMenuName; }
            set
            {
                _itunesMenuName = value;
                OnPropertyChanged("ItunesMenuName");
            }
        }
        public int ContentItemsCount
        {
            get { return _contentItemsCount; }
            set
            {
                _contentItemsCount = value;
                OnPropertyChanged("ContentItemsCount");
            }
        }
    }
}
