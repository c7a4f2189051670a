/*
 * Code-behind for a device management panel. It opens and closes a folder item list under the
 * clicked folder button, rebalances menu items between two rows as the width changes, and passes
 * commands (switch view, refresh, rename, clone, merge, settings) to the DeviceManageViewModel
 * found in DataContext. Folder state lives in three fields: the current folder item, whether the
 * list is open, and whether an expand or collapse animation is still running. Each folder click or
 * empty-space press reads and updates these fields together. The animations are built once in the
 * constructor and reused, and a collapse toggles the current item's indicator only when the
 * panel's collapse clock completes. A refresh first fades the device info area, and the view model
 * refresh is started from that fade's completion handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using IPhoneConnector;
using TransferUI.Controls;
using TransferUI.Model;
using TransferUI.Utilities;
using TransferUI.View.Dialog;
using TransferUI.View.Windows;
using TransferUI.ViewModel;
using TransferUI.ViewModel.ControlViewModel;

namespace TransferUI.View.ViewControl
{
    /// <summary>
    /// DeviceManage.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceManageView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Last folder item that was clicked. It stays null until the first folder click, and
        /// clicking a non-folder item never replaces it.
        /// </summary>
        private MenuItemModel _currentItemModel;
        /// <summary>
        /// Reused for both the folder list height and the triangle's Canvas.Top, moving from 0 to
        /// 116 over 0.2 s.
        /// </summary>
        private DoubleAnimation _expandMenuItemFolderAnimation;
        private DoubleAnimation _collapseMenuItemFolderAnimation;
        /// <summary>
        /// Moves the triangle back from 116 to 0 during a collapse, alongside the panel's collapse
        /// timeline.
        /// </summary>
        private DoubleAnimation _TriangleSlideUpAnimation;
        private DoubleAnimation _triangleFadeOutAnimation;
        private DoubleAnimation _triangleFadeInAnimation;
        /// <summary>
        /// True while the folder list is open. DeviceCommand_Click sets it true only after a folder
        /// item has become current, so whenever it is true _currentItemModel holds a folder item.
        /// </summary>
        private bool _IsItemFolderExpanded;
        /// <summary>
        /// Triangle Path inside the most recently clicked folder button. It is reassigned on every
        /// folder click before any animation starts.
        /// </summary>
        private System.Windows.Shapes.Path _trianglePath;
        /// <summary>
        /// Starts true, is cleared when an expand or collapse begins, and is set again by the
        /// Completed handlers. While it is false, clicks start no new animation, although a folder
        /// switch still loads its list.
        /// </summary>
        private bool _IsAnimationFinished = true;
        //动画
        private Storyboard _animationSboard = null;
        /// <summary>
        /// Target opacity (0 or 1) of the latest fade of deviceInfoArea. It is applied again as a
        /// local value when the fade completes.
        /// </summary>
        private int _optionVal;
        /// <summary>
        /// Set by the refresh button and cleared once the fade completes and the view model refresh
        /// has been started. While it is false, a completed fade only settles the opacity.
        /// </summary>
        public bool _isRefresh = false;
        public delegate void SwitchCommandHandler(MenuItemModel menuItemModel);

        /// <summary>
        /// device manageview constructor
        /// </summary>
        public DeviceManageView()
        {
            InitializeComponent();
            // The animations are created once here and reused by every click, so each Completed
            // handler is attached exactly once.
            CreateAnimation();
        }

        /// <summary>
        /// Expand and collapse share the 116 distance and the 0.2 s duration, so the list height
        /// and the triangle position move in step. The triangle fades use FillBehavior.Stop, so
        /// when they end the path's opacity falls back to its non-animated value instead of holding
        /// 0 or 1.
        /// </summary>
        private void CreateAnimation()
        {
            _expandMenuItemFolderAnimation = new DoubleAnimation();
            _expandMenuItemFolderAnimation.From = 0;
            _expandMenuItemFolderAnimation.To = 116;
            _expandMenuItemFolderAnimation.Duration = TimeSpan.FromSeconds(0.2);
            // A Timeline raises Completed for each clock created from it. This one drives two
            // elements, so the handler can run twice per expand, which only sets the flag again.
            _expandMenuItemFolderAnimation.Completed +=new EventHandler(_expandMenuItemFolderAnimation_Completed);

            _collapseMenuItemFolderAnimation = new DoubleAnimation();
            _collapseMenuItemFolderAnimation.From = 116;
            _collapseMenuItemFolderAnimation.To = 0;
            _collapseMenuItemFolderAnimation.Duration = TimeSpan.FromSeconds(0.2);
            // Only FolderItemListPanel is animated with this timeline, so its toggling Completed
            // handler runs once per collapse.
            _collapseMenuItemFolderAnimation.Completed += new EventHandler(_collapseMenuItemFolderAnimation_Completed);

            // This is a separate timeline with no Completed handler, so sliding the triangle up
            // does not raise a second indicator toggle.
            _TriangleSlideUpAnimation = new DoubleAnimation();
            _TriangleSlideUpAnimation.From = 116;
            _TriangleSlideUpAnimation.To = 0;
            _TriangleSlideUpAnimation.Duration = TimeSpan.FromSeconds(0.2);

            _triangleFadeOutAnimation = new DoubleAnimation();
            _triangleFadeOutAnimation.From = 1;
            _triangleFadeOutAnimation.To = 0;
            _triangleFadeOutAnimation.Duration = TimeSpan.FromSeconds(0.2);
            _triangleFadeOutAnimation.FillBehavior = FillBehavior.Stop;

            _triangleFadeInAnimation = new DoubleAnimation();
            _triangleFadeInAnimation.From = 0;
            _triangleFadeInAnimation.To = 1;
            _triangleFadeInAnimation.FillBehavior = FillBehavior.Stop;
            _triangleFadeInAnimation.Duration = TimeSpan.FromSeconds(0.2);
            _triangleFadeOutAnimation.FillBehavior = FillBehavior.Stop;
        }

        void _expandMenuItemFolderAnimation_Completed(object sender, EventArgs e)
        {
            // An expand changes no indicator here, because DeviceCommand_Click sets the triangle
            // visibility before it starts the expand.
            _IsAnimationFinished = true;
        }

        void _collapseMenuItemFolderAnimation_Completed(object sender, EventArgs e)
        {
            if(_currentItemModel!=null)
            {
                // The indicator is toggled rather than assigned. The clicked item's triangle is
                // Visible while the list is open, so a completed collapse makes it Collapsed, and
                // re-expanding the same item toggles it back. Example: click folder A (Visible),
                // click A again (the collapse completes, Collapsed), click A again (Visible).
                _currentItemModel.IndicatorTriangleVisibility = (_currentItemModel.IndicatorTriangleVisibility == Visibility.Collapsed) ? Visibility.Visible : Visibility.Collapsed;
                // Collapses start only when _currentItemModel is set, so this branch is where the
                // gate is reopened after a collapse.
                _IsAnimationFinished = true;
            }
        }

        /// <summary>
        /// State machine for menu clicks. A non-folder item goes to SwitchViewControl. A folder
        /// item loads its list through GetFolderItemsList, then expands, collapses or only swaps
        /// the list, depending on whether it is the current item and whether the list is open.
        /// </summary>
        void DeviceCommand_Click(object sender, RoutedEventArgs e)
        {
            // The handler expects sender to be a Button whose DataContext is a MenuItemModel, and
            // the view's DataContext to be a DeviceManageViewModel; neither cast is checked.
            Button btn = sender as Button;
            MenuItemModel menuItemModel = btn.DataContext as MenuItemModel;
            DeviceManageViewModel vm = this.DataContext as DeviceManageViewModel;
            // Every menu click first hides the content menu. The current sub-view is also cleared
            // unless the clicked item's IcloudVisibiliy is Visible.
            if (vm.ContentMenuItemsVisiable == Visibility.Visible)
            {
                vm.ContentMenuItemsVisiable = Visibility.Collapsed;
                if (vm.CurrentVM != null && menuItemModel.IcloudVisibiliy != Visibility.Visible)
                {
                    vm.CurrentVM = null;
                }
            }
            // The triangle is found by position. The button's parent StackPanel has a StackPanel
            // as its last child, whose first child is a Canvas, and the Canvas's second child is
            // the Path. Reordering these elements in XAML changes what this code reaches.
            StackPanel stackPanel = LogicalTreeHelper.GetParent(btn) as StackPanel;
            if (menuItemModel.ItemType == MenuItemType.folder)
            {
                StackPanel BtnSP = stackPanel.Children[stackPanel.Children.Count-1]as StackPanel;
                Canvas cv = BtnSP.Children[0] as Canvas;
                System.Windows.Shapes.Path tgPath = cv.Children[1] as System.Windows.Shapes.Path;
                _trianglePath = tgPath;
            }
            if (_currentItemModel == null)
            {
                if (menuItemModel.ItemType == MenuItemType.folder)
                {
                    _currentItemModel = menuItemModel;
                    // The folder's items are loaded into the view model even when the expand below
                    // is skipped because an animation is running.
                    vm.GetFolderItemsList(menuItemModel.ItemCategory);
                    menuItemModel.IndicatorTriangleVisibility = Visibility.Visible;

                    if (!_IsItemFolderExpanded)
                    {
                        if (_IsAnimationFinished)
                        {
                            _IsAnimationFinished = false;

                            // The triangle fades out and slides down from 0 to 116 together with
                            // the panel height. Because the fade uses FillBehavior.Stop, its
                            // opacity reverts after 0.2 s while the Canvas.Top value holds at 116.
                            _trianglePath.BeginAnimation(UIElement.OpacityProperty, _triangleFadeOutAnimation);

                            _trianglePath.BeginAnimation(Canvas.TopProperty, _expandMenuItemFolderAnimation);
                            FolderItemListPanel.BeginAnimation(FrameworkElement.HeightProperty, _expandMenuItemFolderAnimation);

                            _IsItemFolderExpanded = true;
                        }
                    }
                }
                else
                {
                    vm.SwitchViewControl(menuItemModel);
                }
            }
            else
            {
                // This is reference equality, so only the same MenuItemModel instance counts as
                // the same item.
                if (menuItemModel == _currentItemModel)// the same item
                {
                    if (menuItemModel.ItemType == MenuItemType.folder)
                    {
                        // The list is open, so it collapses: the triangle fades in and slides back
                        // to 0 while the panel shrinks. The collapse Completed handler then
                        // toggles the indicator and reopens the gate.
                        if (_IsItemFolderExpanded)
                        {
                            if (_IsAnimationFinished)
                            {
                                _IsAnimationFinished = false;

                                _trianglePath.BeginAnimation(UIElement.OpacityProperty, _triangleFadeInAnimation);

                                _trianglePath.BeginAnimation(Canvas.TopProperty, _TriangleSlideUpAnimation);
                                FolderItemListPanel.BeginAnimation(FrameworkElement.HeightProperty, _collapseMenuItemFolderAnimation);

                                _IsItemFolderExpanded = false;
                            }
                        }
                        else
                        {
                            if (_IsAnimationFinished)
                            {
                                // Undoes the Collapsed state left by the previous collapse's
                                // toggle before expanding again.
                                menuItemModel.IndicatorTriangleVisibility = (menuItemModel.IndicatorTriangleVisibility == Visibility.Collapsed) ? Visibility.Visible : Visibility.Collapsed;
                                
                                _IsAnimationFinished = false;

                                _trianglePath.BeginAnimation(UIElement.OpacityProperty, _triangleFadeOutAnimation);
                                _trianglePath.BeginAnimation(Canvas.TopProperty, _expandMenuItemFolderAnimation);
                                FolderItemListPanel.BeginAnimation(FrameworkElement.HeightProperty, _expandMenuItemFolderAnimation);

                                _IsItemFolderExpanded = true;
                            }
                        }
                    }
                    else
                    {
                        vm.SwitchViewControl(menuItemModel);
                    }
                }
                else 
                {
                    if (menuItemModel != _currentItemModel)
                    {
                        if (menuItemModel.ItemType == MenuItemType.folder)
                        {
                            // Switching folders loads the new list and swaps the indicators even
                            // when the panel is already open. In that case no animation runs and
                            // only the contents change.
                            vm.GetFolderItemsList(menuItemModel.ItemCategory);
                            menuItemModel.IndicatorTriangleVisibility = Visibility.Visible;
                            _currentItemModel.IndicatorTriangleVisibility = Visibility.Collapsed;

                            if (!_IsItemFolderExpanded)
                            {
                                if (_IsAnimationFinished)
                                {
                                    _IsAnimationFinished = false;
                                    _trianglePath.BeginAnimation(UIElement.OpacityProperty, _triangleFadeOutAnimation);
                                    _trianglePath.BeginAnimation(Canvas.TopProperty, _expandMenuItemFolderAnimation);
                                    FolderItemListPanel.BeginAnimation(FrameworkElement.HeightProperty, _expandMenuItemFolderAnimation);

                                    _IsItemFolderExpanded = true;
                                }
                            }
                            // The new folder becomes current whether or not an expand ran.
                            _currentItemModel = menuItemModel;
                        }
                        else
                        {
                            // A non-folder item clicked while a folder is current switches the
                            // view, but leaves _currentItemModel and the open list unchanged.
                            vm.SwitchViewControl(menuItemModel);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A press on empty space collapses an open folder list with the same animations as
        /// clicking the current folder again. It does nothing when the list is closed or an
        /// animation is still running.
        /// </summary>
        void EmptySpace_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_IsItemFolderExpanded)
            {
                DeviceManageViewModel vm = this.DataContext as DeviceManageViewModel;
                // _IsItemFolderExpanded becomes true only after a folder item is made current, so
                // _currentItemModel is set at this point.
                if (_currentItemModel.ItemType == MenuItemType.folder)
                {
                    if (_IsAnimationFinished)
                    {
                        _IsAnimationFinished = false;
                        _trianglePath.BeginAnimation(UIElement.OpacityProperty, _triangleFadeInAnimation);

                        _trianglePath.BeginAnimation(Canvas.TopProperty, _TriangleSlideUpAnimation);
                        FolderItemListPanel.BeginAnimation(FrameworkElement.HeightProperty, _collapseMenuItemFolderAnimation);

                        _IsItemFolderExpanded = false;
                    }
                }
            }
        }

        //子界面大小改变
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The outer panels take the control's new size first, then the menu items are
            // redistributed for the new width.
            double newWidth = e.NewSize.Width;
            double newHeight = e.NewSize.Height;
            ManageStackPanel.Height = newHeight;
            ManageStackPanel.Width = newWidth;
            FolderItemListPanel.Width = newWidth;
            DeviceDataCategoryItemContent.Height = newHeight;
            DeviceDataCategoryItemContent.Width = newWidth;

            //begin Ajust Menu item that displayed in the right part of this DeviceCategory UI 

            ComputerChildElement(newWidth);

            //end Ajust Menu item that displayed in the right part of this DeviceCategory UI 
        }

        private void SettingWindow_click(object sender,RoutedEventArgs e)
        {
            // Opens the settings dialog modally, centred on the main window, with the view model's
            // SettingViewModel. The device serial number is passed in Tag only when a current
            // device with an iPod object exists; otherwise Tag stays unset.
            DeviceManageViewModel vm = this.DataContext as DeviceManageViewModel;
            SettingWindow win = new SettingWindow();

            MainWindowViewModel mainWindowVM = MainViewManager.getInstence().MainWindowVM;
            if (mainWindowVM != null && mainWindowVM.CurrDeviceVM != null&&mainWindowVM.CurrDeviceVM.iPod!=null)
            {
                win.Tag = mainWindowVM.CurrDeviceVM.iPod.DeviceInfo.SerialNumber;
            }
            TransferUI.ViewModel.WindowViewModel.SettingViewModel settingVM = vm.GetSettingViewModel();
            win.DataContext = settingVM;
            win.Owner = (Window)(MainViewManager.getInstence().MainWindowObject);
            win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        
            win.ShowDialog();
            
        }

        /// <summary>
        /// computer the location of each child element in panel
        /// </summary>
        /// <param name="panelWidth"></param>
        private void ComputerChildElement(double panelWidth)
        {
            // Before layout the panel's ActualWidth is 0, so nothing moves until a real width
            // exists.
            if (FolderItemPanel.ActualWidth == 0)
            {
                return;
            }
            DeviceManageViewModel vm = this.DataContext as DeviceManageViewModel;
            // The cast applies to panelWidth, so the width is truncated and then integer-divided,
            // with 100 px per slot. For example, 650.7 becomes 650 / 100 = 6 first-row slots.
            int columnOfFirstLine = (int)panelWidth / 100;
            // This holds the first row's current item count.
            int lastLine = vm.DeviceMenuItemsFirstLineList.Count;
            // Too many items: the overflow moves from the end of the first row to the front of the
            // second, keeping its order. Example: 8 items and 6 slots give oversize 2. Index 7 is
            // inserted at 0, then index 6 at 0, so the second row starts 6, 7, and the second loop
            // removes the last two items from the first row.
            if (lastLine > columnOfFirstLine)//the normal item count of first panel is beyond than the max item count of that panel
            {
                int oversize = lastLine - columnOfFirstLine;
                for (int i = 0; i < oversize; i++) //Adjust the eleemnts count of rsec line
                {
                    int lastFirstLineIndex = lastLine - 1 - i;
                    // Indices 0–3 never leave the first row. With 3 slots and 8 items, oversize is
                    // 5, but only indices 7, 6, 5 and 4 move before the loop stops, so the first
                    // row keeps 4 items.
                    if (lastFirstLineIndex <= 3)//Back up must be 4 item,so we don't move item from DeviceMenuItemsFirstLineList
                    {
                        break;
                    }
                    MenuItemModel lastFirstLineItem = vm.DeviceMenuItemsFirstLineList[lastFirstLineIndex];
                    // Null entries are not copied to the second row.
                    if (lastFirstLineItem != null)
                    {
                        vm.DeviceMenuItemsSecondLineList.Insert(0, lastFirstLineItem);
                    }
                }
                for (int i = 0; i < oversize; i++)//Adjust the eleemnts count of the fisrt line
                {
                    // This always removes the current last item, so the first row shrinks from the
                    // end in step with the copies made above.
                    int lastFirstLineIndex = vm.DeviceMenuItemsFirstLineList.Count - 1;
                    if (lastFirstLineIndex <= 3)//Back up must be 4 item,so we don't remove item from DeviceMenuItemsFirstLineList
                    {
                        // return ends the whole method at the same four-item floor used by the
                        // break above.
                        return;
                    }
                    vm.DeviceMenuItemsFirstLineList.RemoveAt(lastFirstLineIndex);
                }
            }
            else
            {
                // Spare slots: up to surplus items move from the front of the second row to the
                // end of the first. Example: 9 slots, 6 items and a second row of 2 give
                // removeParam2ItemCount = min(3, 2) = 2, so both move and the second row empties.
                int surplus = columnOfFirstLine - lastLine;
                int secondLine = vm.DeviceMenuItemsSecondLineList.Count;
                int removeParam2ItemCount = 0;
                if (surplus > secondLine)
                {
                    removeParam2ItemCount = secondLine;
                }
                else
                {
                    removeParam2ItemCount = surplus;
                }
                for (int i = 0; i < removeParam2ItemCount; i++)
                {
                    MenuItemModel secondLineItem = vm.DeviceMenuItemsSecondLineList[i];
                    if (secondLineItem != null)
                    {
                        vm.DeviceMenuItemsFirstLineList.Add(secondLineItem);
                    }
                }

                // Removing index 0 repeatedly drops exactly the items copied above, because each
                // removal shifts the rest forward.
                for (int i = 0; i < removeParam2ItemCount; i++)
                {
                    vm.DeviceMenuItemsSecondLineList.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Hidden MenuContainer click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HiddenMenuContainer_click(object sender, MouseButtonEventArgs e)
        {
            // Marking the mouse-down as handled stops it bubbling further. Ancestor handlers for
            // this routed event then do not run unless they were registered for handled events.
            e.Handled = true;
        }

        private void DockPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }
        #region

        /// <summary>
        /// device info refresh button click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RefreshBtn_Click(object sender, RoutedEventArgs e)
        {
            // The flag tells the fade's completion handler to start the view model refresh.
            _isRefresh = true;
            LoadAreaAnimation();
        }
        //loaddata area 动画
        public void LoadAreaAnimation()
        {
            // An opacity of 1 fades to 0, and any other opacity, including a partial one, fades to
            // 1.
            _optionVal = (deviceInfoArea.Opacity == 1) ? 0 : 1;
            // The fade starts from the current opacity, so a fade begun mid-way continues from
            // where it is.
            DoubleAnimation animation = new DoubleAnimation(deviceInfoArea.Opacity, _optionVal,
                new Duration(TimeSpan.FromSeconds(0.5)));
            // The name is registered only around Begin and is unregistered immediately afterwards.
            this.deviceInfoArea.RegisterName("progressAnimation", this.deviceInfoArea);
            Storyboard.SetTargetProperty(animation, new PropertyPath(DockPanel.OpacityProperty));
            _animationSboard = new Storyboard();
            this._animationSboard.Children.Add(animation);
            // Each call creates a new Storyboard, so the handler is attached once per storyboard.
            this._animationSboard.Completed += new EventHandler(animation_Completed);
            // Begun on this element with SnapshotAndReplace and isControllable set to true. Being
            // controllable is what lets the completion handler call Remove on the same element.
            _animationSboard.Begin(this.deviceInfoArea, HandoffBehavior.SnapshotAndReplace, true);
            this.deviceInfoArea.UnregisterName("progressAnimation");
        }

        /// <summary>
        /// Runs when the fade completes. Remove detaches the animation from deviceInfoArea, which
        /// returns Opacity to its non-animated value. The stopped-state branch then assigns
        /// _optionVal directly so the faded value stays. If a refresh was requested, the capacity
        /// image is shown, RefreshCommandMethod runs, and the flag is cleared.
        /// </summary>
        private void animation_Completed(object sender, EventArgs e)
        {
            if (_animationSboard != null)
            {
                _animationSboard.Remove(this.deviceInfoArea);
                _animationSboard = new Storyboard();
                // sender is the storyboard's root clock, which is a ClockGroup.
                ClockGroup myClockGroup = sender as ClockGroup;
                if (myClockGroup.CurrentState == ClockState.Stopped)
                {
                    // Writing the end value as a local value keeps the result after the animation
                    // has been removed.
                    this.deviceInfoArea.Opacity = this._optionVal;
                    _animationSboard = null;
                    if (_isRefresh)
                    {
                        DeviceManageViewModel vm = this.DataContext as DeviceManageViewModel;
                        if (vm != null)
                        {
                            vm.CapacityImage = Visibility.Visible;
                            vm.RefreshCommandMethod();
                        }
                        _isRefresh = false;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// When the View Is Loaded, DeviceView object will be store in DeviceVM
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The view is handed to the view model on every Loaded event, so a reloaded view
            // replaces the stored reference.
            DeviceManageViewModel vm = this.DataContext as DeviceManageViewModel;
            if (vm != null)
            {
                vm.deviceView = this;
            }
            // The free program variant gives the device data area a bottom margin of 50 instead of
            // 34.
            if(ToolsHelper.RegisterInfo.SoftwareInfo.IsFreeProgram())
            {deviceData.Margin = new Thickness(0, 30, 0, 50); }
            else
            {deviceData.Margin = new Thickness(0, 30, 0, 34); }
        }

        /// <summary>
        /// Renames the device. Only iOS devices respond: a dialog prefilled with the current name
        /// is shown, and a new, non-empty, different name is sent to the device. The name text and
        /// the checked tab's title change only when SetDeviceNameMethod reports success.
        /// </summary>
        private void txtName_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DeviceManageViewModel vm = this.DataContext as DeviceManageViewModel;
            if (vm != null)
            {
                if (vm.iPod != null)
                {
                    // Non-iOS devices ignore the click without showing any message.
                    if (!vm.iPod.DeviceInfo.IsIosDevice)
                    {
                        return;
                    }
                    AddTextWindow win = new AddTextWindow(txtName.Text, MenuItemCategory.System);
                    win.Owner = (Window)(MainViewManager.getInstence().MainWindowObject);
                    win.WindowStartupLocation = WindowStartupLocation.CenterOwner; // 父窗口.
                    win.ShowDialog(); // 打开窗口.
                    if (!win.IsCancel)
                    {
                        // Empty input or an unchanged name skips the device call.
                        if (!string.IsNullOrEmpty(win.InputValue) && win.InputValue != txtName.Text)
                        {
                            IPhone iPhone = vm.iPod.iPhoneObject;
                            if (iPhone.SetDeviceNameMethod(win.InputValue))
                            {
                                txtName.Text = win.InputValue;
                                MainViewManager manager = MainViewManager.getInstence();
                                MainWindowViewModel mainVM = manager.MainWindowVM;
                                if (mainVM != null)
                                {
                                    // The tab with IsChecked true is treated as this device's tab;
                                    // if several are checked, only the first is renamed.
                                    IEnumerable<TabRadioBtnViewModel> query = from t in mainVM.TabItemList
                                        where t.IsChecked
                                        select t;
                                    if (query != null && query.Count() > 0)
                                    {
                                        query.First().TabName = win.InputValue;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        #region 动画
        //MainMenu动画
        //设置主界面Grid最小宽度
        private void menuPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // Sets the menu WrapPanel's width range by program variant: 510–550 for the free
            // variant and 600–820 otherwise. This range limits how many buttons fit on one row
            // before wrapping.
            WrapPanel wrap = sender as WrapPanel;
            if(ToolsHelper.RegisterInfo.SoftwareInfo.IsFreeProgram())
            {
                wrap.MinWidth = 510;
                wrap.MaxWidth = 550;
            }
            else 
                {
                    wrap.MinWidth = 600;
                    wrap.MaxWidth = 820;
                }
        }
        //主界面按钮事件监听

        

        private void toiTunes_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hover pattern shared by the action buttons: the hovered button grows to 200, and the
            // others shrink to 92 with a smaller left padding, over 0.1 s. Here all five other
            // buttons shrink, so 200 + 5 × 92 = 660, which equals the 6 × 110 row width before the
            // hover.
            DoubleAnimation ddAnimation = new DoubleAnimation(200, TimeSpan.FromSeconds(0.1));
            // A To-only animation starts from the current animated width, so moving quickly
            // between buttons continues from wherever the previous animation stopped.
            toiTunes.BeginAnimation(Button.WidthProperty, ddAnimation);

            DoubleAnimation narrowAnimation = new DoubleAnimation(92, TimeSpan.FromSeconds(0.1));
            toPC.BeginAnimation(Button.WidthProperty, narrowAnimation);
            // Padding changes immediately and is not animated.
            toPC.Padding = new Thickness(20, 0, 0, 0);

            toDevice.BeginAnimation(Button.WidthProperty, narrowAnimation);
            toDevice.Padding = new Thickness(20, 0, 0, 0);

            toImport.BeginAnimation(Button.WidthProperty, narrowAnimation);
            toImport.Padding = new Thickness(20, 0, 0, 0);

            toClone.BeginAnimation(Button.WidthProperty, narrowAnimation);
            toClone.Padding = new Thickness(20, 0, 0, 0);

            toMerge.BeginAnimation(Button.WidthProperty, narrowAnimation);
            toMerge.Padding = new Thickness(20, 0, 0, 0);
        }

        private void toiTunes_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving restores the buttons to 110 with a left padding of 30. toiTunes's own
            // padding is not set here.
            DoubleAnimation restoreAnimation = new DoubleAnimation(110, TimeSpan.FromSeconds(0.1));
            toiTunes.BeginAnimation(Button.WidthProperty, restoreAnimation);

            toPC.BeginAnimation(Button.WidthProperty, restoreAnimation);
            toPC.Padding = new Thickness(30, 0, 0, 0);

            toDevice.BeginAnimation(Button.WidthProperty, restoreAnimation);
            toDevice.Padding = new Thickness(30, 0, 0, 0);

            toImport.BeginAnimation(Button.WidthProperty, restoreAnimation);
            toImport.Padding = new Thickness(30, 0, 0, 0);

            toClone.BeginAnimation(Button.WidthProperty, restoreAnimation);
            toClone.Padding = new Thickness(30, 0, 0, 0);

            toMerge.BeginAnimation(Button.WidthProperty, restoreAnimation);
            toMerge.Padding = new Thickness(30, 0, 0, 0);
        }

        private void toPC_MouseEnter(object sender, MouseEventArgs e)
        {
            // Only four other buttons shrink, and toMerge keeps its current width, so the five
            // animated buttons total 200 + 4 × 92 = 568.
            DoubleAnimation ddAnimation = new DoubleAnimation(200, TimeSpan.FromSeconds(0.1));
            toPC.BeginAnimation(Button.WidthProperty, ddAnimation);

            DoubleAnimation narrowAnimation = new DoubleAnimation(92, TimeSpan.FromSeconds(0.1));
            toiTunes.BeginAnimation(Button.WidthProperty, narrowAnimation);
            toiTunes.Padding = new Thickness(20, 0, 0, 0);

            toDevice.BeginAnimation(Button.WidthProperty, narrowAnimation);
            toDevice.Padding = new Thickness(20, 0, 0, 0);

            toImport.BeginAnimation(Button.WidthProperty, narrowAnimation);
            toImport.Padding = new Thickness(20, 0, 0, 0);

            toClone.BeginAnimation(Button.WidthProperty, narrowAnimation);
            toClone.Padding = new Thickness(20, 0, 0, 0);
        }

        private void toPC_MouseLeave(object sender, MouseEventArgs e)
        {
            // This restore leaves toMerge's width untouched, matching the enter handler above.
            DoubleAnimation restoreAnimation = new DoubleAnimation(110, TimeSpan.FromSeconds(0.1));
            toiTunes.BeginAnimation(Button.WidthProperty, restoreAnimation);

            toPC.BeginAnimation(Button.WidthProperty, restoreAnimation);
            toPC.Padding = new Thickness(30, 0, 0, 0);

            toDevice.BeginAnimation(Button.WidthProperty, restoreAnimation);
            toDevice.Padding = new Thickness(30, 0, 0, 0);

            toImport.BeginAnimation(Button.WidthProperty, restoreAnimation);
            toImport.Padding = new Thickness(30, 0, 0, 0);

            toClone.BeginAnimation(Button.WidthProperty, restoreAnimation);
            toClone.Padding = new Thickness(30, 0, 0, 0);
        }

        private void toDevice_MouseEnter(object sender, MouseEventArgs e)
        {
            // Same pattern as toPC: four buttons shrink and toMerge is not animated.
            DoubleAnimation ddAnimation = new DoubleAnimation(200, TimeSpan.FromSeconds(0.1));
            toDevice.BeginAnimation(Button.WidthProperty, ddAnimation);

            DoubleAnimation narrowAnimation = new DoubleAnimation(92, TimeSpan.FromSeconds(0.1));
            toPC.BeginAnimation(Button.WidthProperty, narrowAnimation);
            toPC.Padding = new Thickness(20, 0, 0, 0);

            toiTunes.BeginAnimation(Button.WidthProperty, narrowAnimation);
            toiTunes.Padding = new Thickness(20, 0, 0, 0);

            toImport.BeginAnimation(Button.WidthProperty, narrowAnimation);
            toImport.Padding = new Thickness(20, 0, 0, 0);

            toClone.BeginAnimation(Button.WidthProperty, narrowAnimation);
            toClone.Padding = new Thickness(20, 0, 0, 0);
        }

        private void toDevice_MouseLeave(object sender, MouseEventArgs e)
        {
            DoubleAnimation restoreAnimation = new DoubleAnimation(110, TimeSpan.FromSeconds(0.1));
            toiTunes.BeginAnimation(Button.WidthProperty, restoreAnimation);

            toPC.BeginAnimation(Button.WidthProperty, restoreAnimation);
            toPC.Padding = new Thickness(30, 0, 0, 0);

            toDevice.BeginAnimation(Button.WidthProperty, restoreAnimation);
            toDevice.Padding = new Thickness(30, 0, 0, 0);

            toImport.BeginAnimation(Button.WidthProperty, restoreAnimation);
            toImport.Padding = new Thickness(30, 0, 0, 0);

            toClone.BeginAnimation(Button.WidthProperty, restoreAnimation);
            toClone.Padding = new Thickness(30, 0, 0, 0);
        }

        private void toImport_MouseEnter(object sender, MouseEventArgs e)
        {
            // Same pattern again, with toImport growing and toMerge left out.
            DoubleAnimation ddAnimation = new DoubleAnimation(200, TimeSpan.FromSeconds(0.1));
            toImport.BeginAnimation(Button.WidthProperty, ddAnimation);

            DoubleAnimation narrowAnimation = new DoubleAnimation(92, TimeSpan.FromSeconds(0.1));
            toPC.BeginAnimation(Button.WidthProperty, narrowAnimation);
            toPC.Padding = new Thickness(20, 0, 0, 0);

            toDevice.BeginAnimation(Button.WidthProperty, narrowAnimation);
            toDevice.Padding = new Thickness(20, 0, 0, 0);

            toiTunes.BeginAnimation(Button.WidthProperty, narrowAnimation);
            toiTunes.Padding = new Thickness(20, 0, 0, 0);

            toClone.BeginAnimation(Button.WidthProperty, narrowAnimation);
            toClone.Padding = new Thickness(20, 0, 0, 0);
        }

        private void toImport_MouseLeave(object sender, MouseEventArgs e)
        {
            DoubleAnimation restoreAnimation = new DoubleAnimation(110, TimeSpan.FromSeconds(0.1));
            toiTunes.BeginAnimation(Button.WidthProperty, restoreAnimation);

            toPC.BeginAnimation(Button.WidthProperty, restoreAnimation);
            toPC.Padding = new Thickness(30, 0, 0, 0);

            toDevice.BeginAnimation(Button.WidthProperty, restoreAnimation);
            toDevice.Padding = new Thickness(30, 0, 0, 0);

            toImport.BeginAnimation(Button.WidthProperty, restoreAnimation);
            toImport.Padding = new Thickness(30, 0, 0, 0);

            toClone.BeginAnimation(Button.WidthProperty, restoreAnimation);
            toClone.Padding = new Thickness(30, 0, 0, 0);
        }

        private void toClone_MouseEnter(object sender, MouseEventArgs e)
        {
            // Under toClone hover, the shrunk buttons get a left padding of 15 instead of 20.
            DoubleAnimation ddAnimation = new DoubleAnimation(200, TimeSpan.FromSeconds(0.1));
            toClone.BeginAnimation(Button.WidthProperty, ddAnimation);

            DoubleAnimation narrowAnimation = new DoubleAnimation(92, TimeSpan.FromSeconds(0.1));
            toPC.BeginAnimation(Button.WidthProperty, narrowAnimation);
            toPC.Padding = new Thickness(15, 0, 0, 0);

            toDevice.BeginAnimation(Button.WidthProperty, narrowAnimation);
            toDevice.Padding = new Thickness(15, 0, 0, 0);

            toImport.BeginAnimation(Button.WidthProperty, narrowAnimation);
            toImport.Padding = new Thickness(15, 0, 0, 0);

            toiTunes.BeginAnimation(Button.WidthProperty, narrowAnimation);
            toiTunes.Padding = new Thickness(15, 0, 0, 0);
        }

        private void toClone_MouseLeave(object sender, MouseEventArgs e)
        {
            DoubleAnimation restoreAnimation = new DoubleAnimation(110, TimeSpan.FromSeconds(0.1));
            toiTunes.BeginAnimation(Button.WidthProperty, restoreAnimation);

            toPC.BeginAnimation(Button.WidthProperty, restoreAnimation);
            toPC.Padding = new Thickness(30, 0, 0, 0);

            toDevice.BeginAnimation(Button.WidthProperty, restoreAnimation);
            toDevice.Padding = new Thickness(30, 0, 0, 0);

            toImport.BeginAnimation(Button.WidthProperty, restoreAnimation);
            toImport.Padding = new Thickness(30, 0, 0, 0);

            toClone.BeginAnimation(Button.WidthProperty, restoreAnimation);
            toClone.Padding = new Thickness(30, 0, 0, 0);
        }

        private void toMerge_MouseEnter(object sender, MouseEventArgs e)
        {
            // toMerge hover shrinks toClone's width but leaves toClone's padding as it is.
            DoubleAnimation ddAnimation = new DoubleAnimation(200, TimeSpan.FromSeconds(0.1));
            toMerge.BeginAnimation(Button.WidthProperty, ddAnimation);

            DoubleAnimation narrowAnimation = new DoubleAnimation(92, TimeSpan.FromSeconds(0.1));
            toPC.BeginAnimation(Button.WidthProperty, narrowAnimation);
            toPC.Padding = new Thickness(20, 0, 0, 0);

            toDevice.BeginAnimation(Button.WidthProperty, narrowAnimation);
            toDevice.Padding = new Thickness(20, 0, 0, 0);

            toImport.BeginAnimation(Button.WidthProperty, narrowAnimation);
            toImport.Padding = new Thickness(20, 0, 0, 0);

            toiTunes.BeginAnimation(Button.WidthProperty, narrowAnimation);
            toiTunes.Padding = new Thickness(20, 0, 0, 0);

            toClone.BeginAnimation(Button.WidthProperty, narrowAnimation);
        }

        private void toMerge_MouseLeave(object sender, MouseEventArgs e)
        {
            DoubleAnimation restoreAnimation = new DoubleAnimation(110, TimeSpan.FromSeconds(0.1));
            toiTunes.BeginAnimation(Button.WidthProperty, restoreAnimation);

            toPC.BeginAnimation(Button.WidthProperty, restoreAnimation);
            toPC.Padding = new Thickness(30, 0, 0, 0);

            toDevice.BeginAnimation(Button.WidthProperty, restoreAnimation);
            toDevice.Padding = new Thickness(30, 0, 0, 0);

            toImport.BeginAnimation(Button.WidthProperty, restoreAnimation);
            toImport.Padding = new Thickness(30, 0, 0, 0);

            toClone.BeginAnimation(Button.WidthProperty, restoreAnimation);
            toClone.Padding = new Thickness(30, 0, 0, 0);

            // toMerge's width is restored here, but its padding is not reassigned.
            toMerge.BeginAnimation(Button.WidthProperty, restoreAnimation);
        }

        #endregion

        #region Clone

        /// <summary>
        /// Clone needs at least two connected devices, and both the current device and the other
        /// device must pass their clone checks. Each failed check shows a message and returns
        /// before CloneDeviceToAnother is called.
        /// </summary>
        private void CloneButton_Clicked(object sender, RoutedEventArgs e)
        {
            DeviceManageViewModel vm = this.DataContext as DeviceManageViewModel;
            if (vm != null)
            {
                int count = vm.ConnectedDeviceCount();
                if (count < 2)
                {
                    ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("Message_nothave_toDevices"));
                    return;
                }
                else
                {
                    #region 当前设备不支持备份、源设备不支持备份
                    if (!vm.CanCurrentDeviceClone())
                    {
                        // Both capability failures show the same Clone_id_13 text, so the user is
                        // not told which device failed.
                        ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Clone_id_13"),ButtonType.Ok);
                        return;
                    }
                    if (!vm.CanOtherDeviceClone())
                    {
                        ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Clone_id_13"),ButtonType.Ok);
                        return;
                    }
                    #endregion
                    vm.CloneDeviceToAnother();
                }
            }
        }

        #endregion
        #region Merge
        /// <summary>
        /// Merge runs the same checks as clone, including CanCurrentDeviceClone and
        /// CanOtherDeviceClone. It reports failures with Merge_id_16 and ends in MergeToAnother.
        /// </summary>
        private void toMerge_Click(object sender, RoutedEventArgs e)
        {
            DeviceManageViewModel vm = this.DataContext as DeviceManageViewModel;
            if (vm != null)
            {
                int count = vm.ConnectedDeviceCount();
                if (count < 2)
                {
                    ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("Message_nothave_toDevices"));
                    return;
                }
                else
                {
                    #region 当前设备不支持备份或者源设备不支持备份
                    if (!vm.CanCurrentDeviceClone())
                    {
                        ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Merge_id_16"),ButtonType.Ok);
                        return;
                    }

                    if (!vm.CanOtherDeviceClone())
                    {
                        ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Merge_id_16"),ButtonType.Ok);
                        return;
                    }
                    #endregion
                    vm.MergeToAnother();
                }
            }
        }
        #endregion
    }
}
