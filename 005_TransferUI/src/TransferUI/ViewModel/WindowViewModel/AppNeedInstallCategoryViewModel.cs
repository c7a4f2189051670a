using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using TransferUI.ViewModel.ControlViewModel;

namespace TransferUI.ViewModel.WindowViewModel
{
    /// <summary>
    /// description: AppNeedInstallCategory.xaml 中的DataContext, 列出目标设备上未安装的应用
    /// </summary>
    public class AppNeedInstallCategoryViewModel : ViewModelBase
    {
        private ObservableCollection<ApplicationItemViewModel> _apps = new ObservableCollection<ApplicationItemViewModel>();
        private string _title = "";
        private Visibility _okVisual = Visibility.Visible;
        private Visibility _continueVisual = Visibility.Collapsed;
        private Visibility _cancelVisual = Visibility.Collapsed;

        public AppNeedInstallCategoryViewModel(List<ApplicationItemViewModel> apps)
        {
            if (apps != null)
            {
                foreach (ApplicationItemViewModel app in apps)
                {
                    _apps.Add(app);
                }
            }
        }

        /// <summary>
        /// 目标设备上未安装的应用
        /// </summary>
        public ObservableCollection<ApplicationItemViewModel> Apps
        {
            get { return _apps; }
        }

        /// <summary>
        /// 提示信息
        /// </summary>
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        public Visibility OkVisual
        {
            get { return _okVisual; }
            set
            {
                _okVisual = value;
                OnPropertyChanged("OkVisual");
            }
        }

        public Visibility ContinueVisual
        {
            get { return _continueVisual; }
            set
            {
                _continueVisual = value;
                OnPropertyChanged("ContinueVisual");
            }
        }

        public Visibility CancelVisual
        {
            get { return _cancelVisual; }
            set
            {
                _cancelVisual = value;
                OnPropertyChanged("CancelVisual");
            }
        }
    }
}
