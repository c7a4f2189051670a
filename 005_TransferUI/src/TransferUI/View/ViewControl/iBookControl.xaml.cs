/*
 * Drives a book library view: collections sit in a side list, and the chosen collection's books
 * show in a grid or a tile layout. Picking a collection makes the view model reload its books. A
 * header checkbox sets IsSelected on every book while _isAllChecked keeps the grid's selection
 * handler out of the way; otherwise that handler copies list selection into the items and updates
 * the header checkbox. On load, when InstalledBook is false, the add button is disabled and a tips
 * border is animated into place. Dropped .epub and .pdf files are imported, and Delete and OemPlus
 * map to the delete and add commands. The tile border and header checkbox are only known after
 * their Loaded handlers run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using TransferUI.ViewModel.ControlViewModel;
using System.Windows.Media.Animation;
using System.Threading;
using TransferUI.Utilities;

namespace TransferUI.View.ViewControl
{
    /// <summary>
    /// Interaction logic for iBookControl.xaml
    /// </summary>
    public partial class iBookControl : UserControl
    {
        /// <summary>
        /// Select-all checkbox from CheckBox_Loaded; while null, bookGridView_SelectionChanged
        /// leaves it alone.
        /// </summary>
        private CheckBox _baseCheck;
        /// <summary>
        /// Set in Border_Loaded; tileView_Click and gridView_Click toggle its visibility.
        /// </summary>
        private Border tileBorder;
        private Storyboard _storyboard;
        /// <summary>
        /// Target margin for the tips animation, applied directly once the storyboard completes.
        /// </summary>
        private Thickness _toThickness = new Thickness(0);
        /// <summary>
        /// True only while CheckBox_Click loops over the books, making
        /// bookGridView_SelectionChanged return early.
        /// </summary>
        private bool _isAllChecked = false;

        /// <summary>
        /// Last checked state seen for leafRadioBtn, used so a second click can uncheck it.
        /// </summary>
        private bool _isMenuArrowChecked = false;
        public iBookControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Only the first added collection is used; leafRadioBtn is handed to the view model before
        /// the books are reloaded.
        /// </summary>
        private void IBookCollectionListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            IBookViewModel vModel = this.DataContext as IBookViewModel;
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                vModel.switchButton = this.leafRadioBtn;
                BookTypeViewModel collection = e.AddedItems[0] as BookTypeViewModel;
                vModel.RefreshCollectionBooks(collection);
            }
        }

        /// <summary>
        /// Clicking the grid closes the leaf menu and resets the tracked state, so the next click
        /// on leafRadioBtn checks it again.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            IBookViewModel vModel = this.DataContext as IBookViewModel;
            if (vModel != null)
            {
                vModel.LeafContentMenuItemSwitchMethod("false");
                leafRadioBtn.IsChecked = false; 
                _isMenuArrowChecked = false;
            }
        }

        /// <summary>
        /// Example: a new size of 800x600, a 40-high header and a 200-wide collection list give
        /// book views 560 high and 600 wide, and the collection list 560 high.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {

            double hight = e.NewSize.Height;
            double width = e.NewSize.Width;
            this.bookTitleView.Height = hight - HeadBorder.ActualHeight;
            this.IBookCollectionListView.Height = this.bookTitleView.Height;
            this.bookTitleView.Width = width - this.IBookCollectionListView.Width;
            this.bookGridView.Width = this.bookTitleView.Width;
            this.bookGridView.Height = this.bookTitleView.Height;
        }

        /// <summary>
        /// Tile layout: shows tileBorder and the title view and hides the grid; gridView_Click does
        /// the reverse.
        /// </summary>
        private void tileView_Click(object sender, RoutedEventArgs e)
        {
            tileBorder.Visibility = Visibility.Visible;
            listBorder.Visibility = Visibility.Hidden;
            bookGridView.Visibility = Visibility.Hidden;
            bookTitleView.Visibility = Visibility.Visible;
        }

        private void gridView_Click(object sender, RoutedEventArgs e)
        {
            tileBorder.Visibility = Visibility.Hidden;
            listBorder.Visibility = Visibility.Visible;
            bookGridView.Visibility = Visibility.Visible;
            bookTitleView.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Pushes the header checkbox state into every book; the flag stops the grid's selection
        /// handler from reacting while the loop runs.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            _isAllChecked = true;
            CheckBox checkbox = sender as CheckBox;
            IBookViewModel vModel = this.DataContext as IBookViewModel;
            foreach (IBookItemViewModel item in vModel.BookDetailList)
            {
                item.IsSelected = checkbox.IsChecked.Value;
            }

            _isAllChecked = false;
        }

        #region Load
        private void CheckBox_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            _baseCheck = sender as CheckBox;
        }

        private void Border_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            tileBorder = sender as Border;
        }

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            IBookViewModel vModel = this.DataContext as IBookViewModel;
            if (vModel != null)
            {
                bool installiBooks = vModel.InstalledBook;
                // When InstalledBook is false, adding is disabled and the tips border is animated
                // from its current margin to zero.
                if (!installiBooks)
                {
                    this.addBtn.IsEnabled = false;
                    tipsBorder.Visibility = Visibility.Visible;
                    _toThickness = new Thickness(0);

                    StartAnimation();
                }
                else
                {
                    tipsBorder.Visibility = Visibility.Hidden;
                }

            }
            // The view always starts in grid layout, whatever the install state.
            bookGridView.Visibility = Visibility.Visible;
            bookTitleView.Visibility = Visibility.Hidden;
        }

        #endregion

        #region Animation

        /// <summary>
        /// Animates tipsBorder's Margin from its current value to _toThickness over 0.2 seconds;
        /// storyboard_Completed finishes the job.
        /// </summary>
        private void StartAnimation()
        {
            _storyboard = new Storyboard();
            ThicknessAnimation animation = new ThicknessAnimation();
            animation.From = tipsBorder.Margin;
            animation.To = _toThickness;
            animation.Duration = TimeSpan.FromSeconds(0.2);
            Storyboard.SetTarget(animation, tipsBorder);
            Storyboard.SetTargetProperty(animation, new PropertyPath(Border.MarginProperty));
            _storyboard.Children.Add(animation);
            _storyboard.Completed += new EventHandler(storyboard_Completed);
            tipsBorder.BeginStoryboard(_storyboard);
        }

        void storyboard_Completed(Object sender, EventArgs e)
        {
            // Removing the storyboard drops its animated value, so once the clock has stopped the
            // margin is set to the target directly to hold the final position.
            _storyboard.Remove(tipsBorder);
            _storyboard = new Storyboard();
            ClockGroup clock = sender as ClockGroup;

            if (clock.CurrentState == ClockState.Stopped)
            {
                tipsBorder.Margin = _toThickness;
                System.GC.Collect();
            }
        }

        #endregion

        #region triple-State Button
        /// <summary>
        /// A radio button stays checked when clicked again, so this toggles by hand. First click:
        /// IsChecked true, tracked false, so they differ and tracked becomes true. Second click:
        /// both are true, so IsChecked and tracked are set to false.
        /// </summary>
        private void leafRadioBtn_Click(object sender, RoutedEventArgs e)
        {
            bool isCurrentChecked = leafRadioBtn.IsChecked.Value;
            if (_isMenuArrowChecked == isCurrentChecked)
            {
                leafRadioBtn.IsChecked = !isCurrentChecked;
                _isMenuArrowChecked = false;
                return;
            }

            _isMenuArrowChecked = isCurrentChecked;
        }

        #endregion

        private void iBookView_fileDroped(object sender, DragEventArgs e)
        {
            IBookViewModel ibookVM = this.DataContext as IBookViewModel;
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] droppedFilePaths = e.Data.GetData(DataFormats.FileDrop) as string[];
                if (ibookVM != null && droppedFilePaths != null)
                {
                    // A single dropped file that lies in the temp folder and whose name starts
                    // with the prefix is ignored. GetDirectoryName on the temp path, which ends
                    // with a separator, yields the temp folder itself for the comparison.
                    if (droppedFilePaths.Length == 1)
                    {
                        string tempFolder = System.IO.Path.GetTempPath();
                        if (System.IO.Path.GetDirectoryName(droppedFilePaths[0]) == System.IO.Path.GetDirectoryName(tempFolder))
                        {
                            string filename = System.IO.Path.GetFileName(droppedFilePaths[0]);
                            if (filename.StartsWith("__DragNDrop__Temp__"))
                                return;
                        }
                    }
                    // The drop is flagged, and only paths that match the epub/pdf rule are kept
                    // for the import.
                    ibookVM.IsDropImport = true;
                    string rule = "*.epub|*.pdf";
                    ibookVM.DropFilePathes = ToolsHelperView.FilterLegalImportFiles(droppedFilePaths, rule);
                    if (ibookVM != null)
                    {
                        // The thread only calls Dispatcher.Invoke, so ImportiBooksCommand runs on
                        // the UI thread once it is free, after this drop handler has returned.
                        Thread th = new Thread(delegate ()
                        {
                            Application.Current.Dispatcher.Invoke(
                                new Action(() =>
                                {
                                    ibookVM.ImportiBooksCommand();
                                }));
                        });
                        th.Start();
                    }
                }
            }
        }
        #region Key Event

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            IBookViewModel viewModel = this.DataContext as IBookViewModel;
            if (viewModel != null)
            {
                if (e.Key == Key.Delete)
                {
                    // Delete runs only when CanExecuteCommand(null) allows it; OemPlus runs
                    // AddCommand without a check.
                    if (viewModel.CanExecuteCommand(null))
                        viewModel.DeleteCommand.Execute(null);
                }
                else if (e.Key == Key.OemPlus)
                    viewModel.AddCommand.Execute(null);
            }
        }

        #endregion

        /// <summary>
        /// Copies added and removed items into IsSelected, then syncs the header checkbox.
        /// </summary>
        private void bookGridView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_isAllChecked)
                return;
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                foreach (object item in e.AddedItems)
                {
                    IBookItemViewModel bookDetailVM = item as IBookItemViewModel;
                    bookDetailVM.IsSelected = true;
                }
            }
            if (e.RemovedItems != null && e.RemovedItems.Count > 0)
            {
                foreach (object item in e.RemovedItems)
                {
                    IBookItemViewModel bookDetailVM = item as IBookItemViewModel;
                    bookDetailVM.IsSelected = false;
                }
            }
            IBookViewModel bookVModel = this.DataContext as IBookViewModel;
            if (bookVModel != null && _baseCheck != null)
            {
                if (bookVModel.BookDetailList.Count > 0)
                {
                    // Checked only when no book is unselected, e.g. 4 of 4 selected gives checked
                    // and 3 of 4 gives unchecked; an empty list unchecks it.
                    IBookItemViewModel bookItem = bookVModel.BookDetailList.ToList().Find(p => !p.IsSelected);
                    if (bookItem == null)
                        _baseCheck.IsChecked = true;
                    else
                        _baseCheck.IsChecked = false;
                }
                else
                    _baseCheck.IsChecked = false;
            }
        }
    }
}
