using System.Windows;

namespace TransferUI.ViewModel.ControlViewModel.Backup
{
    /// <summary>
    /// 备份页右侧各内容页（备份列表、功能列表、各类数据、文件浏览）的基类。
    /// </summary>
    public abstract class BackupViewModelBase : ViewModelBase
    {
        private Visibility _isHasData = Visibility.Collapsed;
        private bool _isICloudView;
        private bool _isDragExport;
        private string _dragExportPath = string.Empty;

        /// <summary>
        /// 没有数据时显示提示
        /// </summary>
        public Visibility IsHasData
        {
            get { return _isHasData; }
            set
            {
                _isHasData = value;
                OnPropertyChanged("IsHasData");
            }
        }

        /// <summary>
        /// 是否显示的是icloud备份
        /// </summary>
        public bool IsICloudView
        {
            get { return _isICloudView; }
            set { _isICloudView = value; }
        }

        public bool IsDragExport
        {
            get { return _isDragExport; }
            set { _isDragExport = value; }
        }

        public string DragExportPath
        {
            get { return _dragExportPath; }
            set { _dragExportPath = value; }
        }

        /// <summary>
        /// 加载所选节点的数据
        /// </summary>
        public abstract void LoadData(TreeViewItemModel model, bool refresh);

        public virtual void Refresh()
        {
        }

        public virtual void Export()
        {
        }

        public virtual void ClearData()
        {
        }

        public virtual void SearchData(string searchString)
        {
        }

        public virtual bool HasSelectedItems(object para)
        {
            return false;
        }
    }
}
