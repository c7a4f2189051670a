/*
 * One node of the main window's tree: a library root, a device, a category or a folder. KeyName
 * holds the category key (or "DeviceName" for a device root), DeviceIndentify the device the node
 * belongs to, Path the folder it stands for, Depth its level (0 for a device root) and playitem the
 * library playlist of a library node. The properties the tree binds to raise PropertyChanged, so a
 * node changed after it is shown updates its row.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace SymeVex.TreeModel
{
    public class PropertyNodeItem : INotifyPropertyChanged
    {
        private string _displayName;
        private string _icon;
        private string _connTypeIcon;
        private string _editIcon;
        private bool _isExpanded;
        private bool _isSelected;
        private bool _isEnabled = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public PropertyNodeItem()
        {
            Children = new List<PropertyNodeItem>();
        }

        public string Name { get; set; }

        public string KeyName { get; set; }

        public string DeviceIndentify { get; set; }

        public string Path { get; set; }

        public int Depth { get; set; }

        public bool IsFolder { get; set; }

        public bool IsJailbroken { get; set; }

        public iTunesAnalyze.Entity.Playlist playitem { get; set; }

        public List<PropertyNodeItem> Children { get; set; }

        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; OnPropertyChanged("DisplayName"); }
        }

        public string Icon
        {
            get { return _icon; }
            set { _icon = value; OnPropertyChanged("Icon"); }
        }

        public string ConnTypeIcon
        {
            get { return _connTypeIcon; }
            set { _connTypeIcon = value; OnPropertyChanged("ConnTypeIcon"); }
        }

        public string EditIcon
        {
            get { return _editIcon; }
            set { _editIcon = value; OnPropertyChanged("EditIcon"); }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { _isExpanded = value; OnPropertyChanged("IsExpanded"); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; OnPropertyChanged("IsSelected"); }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; OnPropertyChanged("IsEnabled"); }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
