/*
 * Lists the photos of one connected device and sends their count and total size to other parts of
 * the window. PhotosViewModel reads photos through PhotoManage and wraps each PhotoInfo in a
 * PhotosDetailViewModel. It then updates the left menu count and, when asked, the main window's
 * total text. Changes to PhotoCollection go through the application dispatcher, so a load can run
 * on the UI thread from the constructor or on a worker thread from a refresh.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using ImobiePodLib;
using ImobiePodLib.CPod;
using ImobiePodLib.DCIMPhoto;
using ImobiePodLib.Transfer.MediaTrans;
using TransferUI.Model.Entity.MediaTrans;
using TransferUI.Utilities;
using TransferUI.View;
using TransferUI.View.Dialog;

namespace TransferUI.ViewModel
{
    /// <summary>
    /// 照片类别
    /// </summary>
    public class PhotosViewModel : ViewModelBase
    {
        /// <summary>
        /// Device looked up by key; it stays null when the key is empty, and then every detail
        /// model's PhotoLastEditTime returns null.
        /// </summary>
        private IPod _ipod;
        private string _identitfy = "";
        /// <summary>
        /// When true, each load also rewrites the main window's total text.
        /// </summary>
        private bool _isTotalCollection = false;
        private ObservableCollection<PhotosDetailViewModel> _photoCollection;
        public ObservableCollection<PhotosDetailViewModel> PhotoCollection
        {
            get { return _photoCollection; }
            set
            {
                _photoCollection = value;
                OnPropertyChanged("PhotoCollection");
            }
        }

        /// <summary>
        /// With an empty key nothing loads and PhotoCollection stays null, which TotalCollection
        /// and ClearSelectItems both check for; otherwise the first load runs on the constructing
        /// thread.
        /// </summary>
        public PhotosViewModel(string identitfy, bool isTotalCollection)
        {
            _identitfy = identitfy;
            _isTotalCollection = isTotalCollection;
            if (!string.IsNullOrEmpty(_identitfy))
            {
                _ipod = CIPodManager.getInstence().GetCIPodByKey(_identitfy);
                LoadPhotos();
            }
        }

        /// <summary>
        ///刷新页面
        /// </summary>
        public void ReLoadPhoto()
        {
            //加载显示"正在加载"遮罩框
            string msg = LanguageResManager.GetResourceValue("MSG_Loading");
            // ShowDialog blocks this call until the dialog closes; the refresh handler below
            // closes it through the model's MessageViewObject after reloading.
            MessageView MessageViewObj = new MessageView(true);
            //拿到window
            MessageViewObj.Owner = MainViewManager.getInstence().MainWindowObject;
            //保存遮罩框
            MessageViewModel msgModel = new MessageViewModel(msg);
            msgModel.IsRefreshDate = true;
            // The reload itself runs in messageviewmodel_RefreshEvent, not in this method.
            msgModel.RefreshEvent += new MessageViewModel.RefreshEventHandler(messageviewmodel_RefreshEvent);
            MessageViewObj.DataContext = msgModel;
            MessageViewObj.ShowDialog();
        }

        private void messageviewmodel_RefreshEvent(object sender)
        {
            // The reload runs on a worker thread so the dialog stays responsive, and the extra
            // second keeps the loading mask visible even when a load is quick; the close goes
            // through the dispatcher because the window belongs to the UI thread.
            Thread d = new Thread(() =>
            {
                LoadPhotos();
                Thread.Sleep(1000);
                // The handler relies on sender being the MessageViewModel that holds the dialog
                // window.
                MessageViewModel msgModel = sender as MessageViewModel;
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    //进度条窗体关闭
                    msgModel.MessageViewObject.Close();
                }));
            });
            d.Start();
        }

        /// <summary>
        /// 更新左边菜单界面数据
        /// </summary>
        private void UpdateLeftMenuViewModel()
        {
            //更新文件总数
            var devicevm = DeviceViewModel.getInstence();
            if (null != devicevm)
            {
                // Only the menu tree for this device key is touched; if the key has no entry,
                // nothing changes.
                if (devicevm.DictionaryLeftMenu.ContainsKey(_identitfy))
                {
                    var treenodecollections = devicevm.DictionaryLeftMenu[_identitfy];
                    var treenodecollectionphoto = treenodecollections.Where(m => m.MenuResKey == LeftTreeNodesEnum.Category_Photos);
                    if (null != treenodecollectionphoto)
                    {
                        var treenodecollection = treenodecollectionphoto.First();
                        // With zero photos the count badge is hidden instead of showing 0.
                        if (PhotoCollection.Count() == 0)
                        {
                            treenodecollection.VisibilityContentCount = Visibility.Hidden;
                            return;
                        }

                        int count = PhotoCollection.Count();
                        treenodecollection.ContentCount = PhotoCollection.Count().ToString();
                        treenodecollection.VisibilityContentCount = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// 加载照片
        /// </summary>
        private void LoadPhotos()
        {
            // The first load creates the collection on the current thread; later loads clear it on
            // the UI thread because the view is bound to it.
            if (PhotoCollection == null)
            {
                PhotoCollection = new ObservableCollection<PhotosDetailViewModel>();
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new Action(() => { PhotoCollection.Clear(); }));
            }
            PhotoManage newPhotoManage = new PhotoManage(_identitfy);
            // ReadPhoto runs on the calling thread, which is why a refresh calls this method from
            // a worker.
            newPhotoManage.ReadPhoto();
            List<PhotoInfo> PhotoList = newPhotoManage.PhotoList;
            // Wrapping, totals and the menu update all run in one dispatcher call, so the counts
            // are computed from the complete list.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                foreach (PhotoInfo entity in PhotoList)
                {
                    PhotosDetailViewModel detailModel = new PhotosDetailViewModel(entity, _ipod);
                    PhotoCollection.Add(detailModel);
                }
                if (_isTotalCollection)
                {
                    TotalCollection();
                }
                UpdateLeftMenuViewModel();
            }));
        }

        /// <summary>
        /// 汇总照片
        /// </summary>
        public void TotalCollection()
        {
            MainWindow window = MainViewManager.getInstence().MainWindowObject;
            if (null != window && PhotoCollection != null)
            {
                var mainWindowModel = window.DataContext as MainWindowViewModel;
                if (null != mainWindowModel)
                {
                    var c = PhotoCollection.Count();
                    if (c != 0)
                    {
                        long totalSize = PhotoCollection.Sum(t => t.PhotoSize);
                        StringBuilder totalStr = new StringBuilder();
                        // Only counts above one take the plural resource; for example, 3 photos
                        // give "3 " plus the iTunesLibrary_MSG_Items text and ", ", then a space
                        // and the formatted size, so two spaces come before the size.
                        if (c > 1)
                        {
                            var item = LanguageResManager.GetResourceValue("iTunesLibrary_MSG_Items");
                            totalStr.Append(c + " " + item + ", ");
                        }
                        else if (c == 1)
                        {
                            var item = LanguageResManager.GetResourceValue("iTunesLibrary_MSG_Item");
                            totalStr.Append(c + " " + item + ", ");
                        }
                        var temsize = " " + CommonTool.GetFileSizeString(totalSize, 2, true);
                        totalStr.Append(temsize);
                        mainWindowModel.TotalTextInfo = totalStr.ToString();
                    }
                    else
                    {
                        // An empty list resets the totals through TotalMediaInfo with zeros
                        // instead of writing text.
                        mainWindowModel.TotalMediaInfo(0, 0, 0);
                    }
                }
            }
        }

        /// <summary>
        /// 清除已选状态。
        /// </summary>
        public void ClearSelectItems()
        {
            if (this.PhotoCollection != null)
            {
                // Deselecting does not add or remove items, so setting IsSelected while iterating
                // the filtered query leaves the collection unchanged.
                var photosModels = this.PhotoCollection.Where(p => p.IsSelected == true);
                if (photosModels != null && photosModels.Count() > 0)
                {
                    foreach (var itemModel in photosModels)
                    {
                        itemModel.IsSelected = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Every setter writes through to the wrapped PhotoInfo and raises the change for the bound
    /// view.
    /// </summary>
    public class PhotosDetailViewModel : ListItemViewModelBase
    {
        public PhotoInfo _photoInfo;

        private IPod _ipod;

        public PhotosDetailViewModel(PhotoInfo photoInfo, IPod iPod)
        {
            _ipod = iPod;
            _photoInfo = photoInfo;
        }

        public string PhotoName
        {
            get
            {
                return this._photoInfo.PhotoName;
            }
            set
            {
                this._photoInfo.PhotoName = value;
                base.OnPropertyChanged("PhotoName");
            }
        }


        public long PhotoSize
        {
            get { return _photoInfo.PhotoSize; }
            set
            {
                _photoInfo.PhotoSize = value;
                OnPropertyChanged("PhotoSize");
            }
        }

        public long PhotoUpdateTime
        {
            get { return _photoInfo.PhotoUpdateTime; }
            set
            {
                _photoInfo.PhotoUpdateTime = value;
                OnPropertyChanged("PhotoUpdateTime");
            }
        }

        public string PhotoType
        {
            get { return _photoInfo.PhotoType; }
            set
            {
                _photoInfo.PhotoType = value;
                OnPropertyChanged("PhotoType");
            }
        }

        public string PhotoLastEditTime
        {
            get
            {
                if (null != _ipod)
                {
                    string temptime = PhotoUpdateTime.ToString();
                    // Keeps only the first ten digits of the stored time, so 1400000000123 becomes
                    // 1400000000, then converts it using the device's offset from UTC.
                    temptime = temptime.Length > 10 ? temptime.Substring(0, 10) : temptime;
                    DateTime time = ImobiePodLib.Parsers.Helpers.GetDateTimeFromTimeStamp1970(long.Parse(temptime), (long)_ipod.DeviceInfo.TimeZoneOffsetFromUTC);
                    return time.ToString("yyyy-MM-dd HH:mm:ss");
                }
                return null;
            }
        }
    }
}
