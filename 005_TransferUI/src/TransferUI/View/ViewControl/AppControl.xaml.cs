/*
 * Code-behind for the application list view, passing user actions to the ApplicationViewModel
 * found in DataContext and doing nothing when that is absent. On load it starts a background
 * thread that loads app details. Dropped files are filtered and then installed through the UI
 * dispatcher from a separate thread. Row selection, each item's IsSelected and the header check
 * box are kept in step. The isAllChecked flag makes the selection handler ignore changes while
 * select-all runs. Opening an app's document browser is refused with a message on devices at
 * version 8.3 or later, and is skipped entirely for the free program.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using TransferUI.ViewModel;
using TransferUI.ViewModel.ControlViewModel;
using TransferUI.Controls;
using TransferUI.Utilities;
using System.Threading;
using System.IO;
using TransferUI.View.Windows;
using System.Windows.Threading;

namespace TransferUI.View.ViewControl
{
    /// <summary>
    /// AppControl.xaml 的交互逻辑
    /// </summary>
    public partial class AppControl : UserControl
    {
        /// <summary>
        /// The header select-all check box, captured when it loads so selection changes can update
        /// its state.
        /// </summary>
        private CheckBox _baseCheckBox;
        /// <summary>
        /// True only while SelectAll_Checked loops over the items, so AppListView_SelectionChanged
        /// skips its work during that loop.
        /// </summary>
        bool isAllChecked = false;
        private readonly string productName = ToolsHelperView.GetProductName();

        /// <summary>
        /// Records whether the leaf menu button was checked after the last click, so a second click
        /// can uncheck it.
        /// </summary>
        bool _isMenuArrowChecked = false;

        public AppControl()
        {
            InitializeComponent();
        }

        private void AppListView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double newH = e.NewSize.Height;

            // Gives the list all the new height except the header, e.g. a 500 high control with a
            // 40 high header gives a 460 high list.
            AppListView.Height = newH - this.HeadBorder.ActualHeight;
            AppListView.Width = e.NewSize.Width;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // In the free program the browse column is hidden by setting its width to 0, and the
            // name column is widened to 300.
            if (ToolsHelper.RegisterInfo.SoftwareInfo.IsFreeProgram())
            {
                NameColumn.Width = 300;
                Browse.Width = 0;
            }

            ApplicationViewModel applicationvm = this.DataContext as ApplicationViewModel;

            if (applicationvm != null)
            {
                // Hands the menu button to the view model so it can control the menu state.
                applicationvm.switchButton = this.leafRadioBtn;
                
                // App details are loaded on a separate named thread so that loading the control
                // does not block the UI thread.
                ThreadStart ths = delegate()
                {
                    applicationvm.LoadAppDetailData();
                    
                };

                Thread LoadAppDetailedDataThread = new Thread(ths);
                LoadAppDetailedDataThread.Name = "LoadAppDetailed";

                LoadAppDetailedDataThread.Start();
            }            
        }

        private void SelectAll_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox selectedCheckBox = sender as CheckBox;
            ApplicationViewModel appVM = this.DataContext as ApplicationViewModel;

            if (appVM != null)
            {
                isAllChecked = true;
                for (int i = 0; i < appVM.ApplicationCollection.Count; i++)
                {
                    // Copies the header box's current checked value to every item, so the same
                    // handler can both select and clear all items.
                    appVM.ApplicationCollection[i].IsSelected = selectedCheckBox.IsChecked.Value;
                }
                isAllChecked = false;
            }
        }

        private void BrowseAppDocument_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            ApplicationItemViewModel appItemVM = btn.DataContext as ApplicationItemViewModel;

            ApplicationViewModel appVM = this.DataContext as ApplicationViewModel;
            if (appVM != null)
            {
                // Versions are compared numerically; "8.2" passes and opens the browser, while
                // "8.3" or "9.0" only shows the message window.
                Version systemVersion = new Version(appVM._ipod.DeviceInfo.Version);
                Version iOS_83 = new Version("8.3");
                // productName fills the placeholder in the localized message.
                string text = string.Format(LanguageResManager.GetResourceValue("application_id_7"), productName);
                if (systemVersion >= iOS_83)
                {
                    ToolsHelperView.OpenConfirmWindow(text, ButtonType.Ok);
                    return;
                }
                if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsFreeProgram())
                {
                    OpenAppDocument(appItemVM);
                }
            }
        }

        private void OpenAppDocument(ApplicationItemViewModel appItemVM)
        {
            ApplicationViewModel appVM = this.DataContext as ApplicationViewModel;
            if (appItemVM != null && appVM != null)
            {
                Dispatcher dis = Application.Current.Dispatcher;

                                // Builds and shows the browser window on the application
                                // dispatcher, because windows must be created on the UI thread.
                                Action thread = delegate()
                                {
                                    AppDocBrowseWindow appDocWin = new AppDocBrowseWindow();
                                    appDocWin.DataContext = appVM.CreateAppDocBrowseViewModel(appItemVM);
                                    MainWindow mainWin = MainViewManager.getInstence().MainWindowObject as MainWindow;
                                    if (!object.Equals(mainWin, null))
                                    {
                                        appDocWin.Owner = mainWin;
                                    }

                                    #region 技术手段 标识窗口所属iPod

                                    MainWindowViewModel mainWinVM = MainViewManager.getInstence().MainWindowVM;

                                    if (!object.Equals(mainWinVM, null)
                                        && !object.Equals(mainWinVM.CurrDeviceVM, null)
                                        && !object.Equals(mainWinVM.CurrDeviceVM.iPod, null))
                                    {
                                        // Tags the window with the current device's serial number
                                        // so it can be linked to that device.
                                        appDocWin.Tag = mainWinVM.CurrDeviceVM.iPod.DeviceInfo.SerialNumber;
                                    }
                                    #endregion
                                    appDocWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                                    // The flag is set before ShowDialog, which blocks until the
                                    // window closes, so Invoke does not return until then.
                                    DeviceManageViewModel.IsAppDocBrowserOpened = true;
                                    appDocWin.ShowDialog();
                                };
                                dis.Invoke(thread);
            }
        }

        private void MainPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ApplicationViewModel app = this.DataContext as ApplicationViewModel;
            if (app != null)
            {
                // Clicking the panel closes the leaf menu and resets the button and its tracked
                // state together.
                app.LeafContentMenuItemSwitchMethod("false");
                this.leafRadioBtn.IsChecked = false;
                _isMenuArrowChecked = false;
            }
        }

        private void leafRadioBtn_Click(object sender, RoutedEventArgs e)
        {
            bool isChecked = leafRadioBtn.IsChecked.Value;
            // Clicking an already checked radio button leaves it checked, so an unchanged value
            // means a second click. First click: IsChecked true and flag false, so the flag
            // becomes true. Second click: both are true, so the button is unchecked and the flag
            // is cleared.
            if (isChecked == _isMenuArrowChecked)
            {
                leafRadioBtn.IsChecked = !isChecked;
                _isMenuArrowChecked = false;
                return;
            }

            _isMenuArrowChecked = isChecked;
        }

        private void AppView_DropFile(object sender, DragEventArgs e)
        {
            ApplicationViewModel appVM = this.DataContext as ApplicationViewModel;

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);

                if (appVM != null && files != null)
                {
                    // A single file dropped from the temp directory whose name has the given
                    // prefix is ignored. GetDirectoryName is applied to the temp path too, because
                    // GetTempPath ends in a separator.
                    if (1 == files.Length)
                    {
                        string tempDir = System.IO.Path.GetTempPath();
                        if (System.IO.Path.GetDirectoryName(files[0]) == System.IO.Path.GetDirectoryName(tempDir))
                        {
                            string temp = System.IO.Path.GetFileName(files[0]);
                            if (temp.StartsWith("__DragNDrop__Temp__"))
                            {
                                return;
                            }
                        }
                    }

                    appVM.IsDropImport = true;

                    string filter = appVM.GetAppFilter();
                    
                    // Only files that pass the view model's app filter are kept as the paths to
                    // install.
                    appVM.DropFilePathes = ToolsHelperView.FilterLegalImportFiles(files, filter);

                    if (appVM.DropFilePathes != null)
                    {
                        // The worker thread only marshals InstallApplication back onto the UI
                        // thread, so the drop handler returns without waiting for the install.
                        ThreadStart ts = delegate()
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() => 
                            {
                                appVM.InstallApplication();
                            }));                            
                        };

                        Thread getFileInfosThread = new Thread(ts);

                        getFileInfosThread.Start();
                    }
                }
            }
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            ApplicationViewModel appVM = this.DataContext as ApplicationViewModel;

            if (e.Key == Key.Delete)
            {
                // Delete runs the delete command only when at least one app is selected.
                if (appVM != null && appVM.HasSelectedItem())
                {
                    appVM.DeleteAppCommand.Execute(null);
                }                
            }
            else if (e.Key == Key.OemPlus)
            {
                if (appVM != null)
                {
                    appVM.InstallAppCommand.Execute(null);
                }                
            }
        }

        private void AllSelectCheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            _baseCheckBox = sender as CheckBox;
            // Selects the first row when the header box loads, unless it is already selected.
            if (this.AppListView.SelectedIndex != 0)
                this.AppListView.SelectedIndex = 0;
        }

        private void AppListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips mirroring while select-all is setting IsSelected on every item.
            if (isAllChecked)
            {
                return;
            }

            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                // Mirrors list selection into each item's IsSelected, with added items set and
                // removed items cleared.
                foreach (var item in e.AddedItems)
                {
                    var app = item as ApplicationItemViewModel;
                    app.IsSelected = true;
                }
            }

            if (e.RemovedItems != null && e.RemovedItems.Count > 0)
            {
                foreach (var item in e.RemovedItems)
                {
                    var app = item as ApplicationItemViewModel;
                    app.IsSelected = false;
                }
            }

            ApplicationViewModel appVM = this.DataContext as ApplicationViewModel;
            if (appVM != null && _baseCheckBox != null)
            {
                // The header box is checked only if the list is not empty and has no unselected
                // item. Three apps all selected gives true; if one is unselected, or the list is
                // empty, it gives false.
                if (appVM.ApplicationCollection.Count > 0)
                {
                    Predicate<ApplicationItemViewModel> isUnselected = delegate(ApplicationItemViewModel p)
                    {
                        return !p.IsSelected;
                    };

                    var findItem = appVM.ApplicationCollection.ToList().Find(isUnselected);
                    if (findItem == null)
                    {
                        this._baseCheckBox.IsChecked = true;
                    }
                    else
                    {
                        this._baseCheckBox.IsChecked = false;
                    }
                }
                else
                {
                    this._baseCheckBox.IsChecked = false;
                }
            }
        }

        private void InnerBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a double-click opens the document browser, and never in the free program.
            if(e.ClickCount == 2 && !ToolsHelper.RegisterInfo.SoftwareInfo.IsFreeProgram())
            {
                Border NameBorder = sender as Border;
                ApplicationItemViewModel appItemVM = NameBorder.DataContext as ApplicationItemViewModel;

                ApplicationViewModel appVM = this.DataContext as ApplicationViewModel;
                // Uses the same version 8.3 cut-off as the browse button, and shows the same
                // message before returning.
                if (appVM != null && new Version(appVM._ipod.DeviceInfo.Version) >= new Version("8.3"))
                {
                    ToolsHelperView.OpenConfirmWindow(string.Format(LanguageResManager.GetResourceValue("application_id_7"), productName), ButtonType.Ok);
                    return;
                }

                OpenAppDocument(appItemVM);
            }
        }
    }
}
