/*
 * Starts a drag from a ListView and shows a small floating badge that follows the cursor and
 * displays how many rows are selected. StartDrag creates a uniquely named placeholder file in the
 * temp folder and offers only that path to the drop target as a file drop. It then attaches the
 * source-side drag handlers, builds and shows the badge window, and runs the drag. When the drag
 * ends, it closes the window, detaches the handlers and deletes the placeholder. The badge window
 * and its stored size are shared by the create, move and destroy steps, so they have to run in
 * that order.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using TransferUI.ViewModel;

namespace TransferUI.Utilities.DragManager
{
    /// <summary>
    /// Drag data of datagrid.
    /// </summary>
    public class DragDatas
    {
        /// <summary>
        /// The datagrid need be drag.
        /// </summary>
        private ListView _listview;

        /// <summary>
        /// The temp windows.
        /// </summary>
        private Window _dragdropWindow;

        /// <summary>
        /// The drag temp window height.
        /// </summary>
        private double _dragWinHeigth;

        /// <summary>
        /// The drag temp window witdh.
        /// </summary>
        private double _dragWinWidth;

        /// <summary>
        /// Drag datagrid item instance.
        /// </summary>
        private static DragDatas _dragDatas;

        /// <summary>
        /// Drag item temp file path.
        /// </summary>
        private string _dragItemTempFileName = string.Empty;

        /// <summary>
        /// Initializes a new instance of the DragdropHandler class with the give DataGrid.
        /// </summary>
        /// <param name="sender">The DataGrid sender</param>
        private DragDatas(object sender)
        {
            // The cast yields null when sender is not a ListView; StartDrag then skips the drag,
            // but it still creates and deletes the placeholder file.
            this._listview = sender as ListView;
        }

        /// <summary>
        /// Gets the singleton instance of the DragdropHandler class.
        /// </summary>
        /// <returns>DragdropHandle object.</returns>
        public static DragDatas GetInstance(object sender)
        {
            if (_dragDatas != null)
            {
                return _dragDatas;
            }

            return new DragDatas(sender);
        }

        /// <summary>
        /// Start drag.
        /// </summary>
        public void StartDrag()
        {
            // Create drag item temp file.
            /*
             *  Note: When drag item from drag source window to drop target window, the drop event in drop target windnow can't get the drag item data, 
             *  so we should use temp file to store the drag item data, and when mouse drop, get the temp file path from event args(fileArg), then add this temp file 
             *  to the underlying collection of model, later use item's data to transfer from iOS device to PC.
             */
            string tempPath = Path.GetTempPath();
            // A Guid without hyphens is 32 hex characters, so each drag gets a fresh name that
            // cannot collide with a leftover placeholder.
            string name = Guid.NewGuid().ToString().Replace("-", "");
            string tempFileName = string.Format("{0}{1}.tmp", "__DragNDrop__Temp__", name);
            // The result is the temp folder joined with "__DragNDrop__Temp__", then the 32 hex
            // characters, then ".tmp".
            _dragItemTempFileName = Path.Combine(tempPath, tempFileName);
            ToolsHelperView.CreateDragItemTempFile(_dragItemTempFileName);

            // Drag data.
            string[] fileNames = new string[] { _dragItemTempFileName }; // Only add this temp file name.
            // The data always holds this one path however many rows are selected; the selection
            // count reaches the user only through the badge text.
            DataObject fileData = new DataObject(DataFormats.FileDrop, fileNames);

            if (this._listview != null)
            {
                // Add drag event handlers.
                QueryContinueDragEventHandler queryContinueHandler = new QueryContinueDragEventHandler(DragSource_QueryContinueDrag);
                // DragDrop.DoDragDrop blocks until the user drops or cancels, so everything after
                // it runs only once the drag is over. The handlers are added for each drag and
                // removed afterwards so that repeated drags never stack duplicate handlers.
                this._listview.QueryContinueDrag += queryContinueHandler;
                GiveFeedbackEventHandler giveFeedbackHandler = new GiveFeedbackEventHandler(DragSource_GiveFeedback);
                this._listview.GiveFeedback += giveFeedbackHandler;

                // Create drag temp window.
                CreateDragDropWindow(this._listview);

                // Show drag temp window.
                this._dragdropWindow.Show();

                // Do drag.
                DragDrop.DoDragDrop(this._listview, fileData, DragDropEffects.Move);

                // After drag, destroy drag temp window.
                this.DestroyDragDropWindow();

                // Remove event handlers.
                this._listview.GiveFeedback -= giveFeedbackHandler;
                this._listview.QueryContinueDrag -= queryContinueHandler;
            }

            // Clear data.
            this.ClearDragData();
        }

        /// <summary>
        /// Handler for drag source's QueryContinueDrag event.
        /// </summary>
        /// <param name="sender">The drag source.</param>
        /// <param name="e">The event arguments.</param>
        private void DragSource_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // This event is raised repeatedly while the drag runs, so it serves as the tick that
            // keeps the badge on the cursor; e.Action is left unchanged, so the default continue,
            // drop and cancel rules still apply.
            this.UpdateWindowLocation();
        }

        /// <summary>
        /// Handler for drag source's GiveFeedback event.
        /// </summary>
        /// <param name="sender">The drag source.</param>
        /// <param name="e">The event arguments.</param>
        private void DragSource_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            Mouse.SetCursor(Cursors.Arrow);
            // With default cursors turned off and the event marked handled, the arrow set above
            // stays in place for the whole drag instead of the system drag cursors.
            e.UseDefaultCursors = false;
            e.Handled = true;
        }

        /// <summary>
        /// Update drag temp window location.
        /// </summary>
        private void UpdateWindowLocation()
        {
            if (this._dragdropWindow != null)
            {
                Win32.POINT p;
                // If the cursor position cannot be read, the badge stays where it was on the
                // previous update.
                if (!Win32.GetCursorPos(out p))
                {
                    return;
                }

                // This centres the badge on the cursor: with the 56 by 56 size, a cursor at (500,
                // 300) puts the window at Left 472, Top 272.
                Point pos = new Point(p.X, p.Y);
                PresentationSource source = PresentationSource.FromVisual(this._listview);
                if (source != null && source.CompositionTarget != null)
                {
                    pos = source.CompositionTarget.TransformFromDevice.Transform(pos);
                }

                this._dragdropWindow.Left = pos.X - this._dragWinWidth / 2;
                this._dragdropWindow.Top = pos.Y - this._dragWinHeigth / 2;
            }
        }

        /// <summary>
        /// Create drag temp windows.
        /// </summary>
        /// <param name="dragElement"></param>
        private void CreateDragDropWindow(ListView dragElement)
        {
            this._dragdropWindow = new Window();
            this._dragdropWindow.WindowStyle = WindowStyle.None;
            this._dragdropWindow.Opacity = 0.8;
            this._dragdropWindow.AllowsTransparency = true;
            this._dragdropWindow.AllowDrop = false;
            this._dragdropWindow.Background = null;
            this._dragdropWindow.IsHitTestVisible = false;
            this._dragdropWindow.SizeToContent = SizeToContent.WidthAndHeight;
            this._dragdropWindow.Topmost = true;
            this._dragdropWindow.ShowInTaskbar = false;
            // The window handle exists only from SourceInitialized onward, so the extended styles
            // can only be changed here. The layered and transparent styles let mouse input pass
            // through the badge, so the window under the cursor gets the drop rather than the
            // badge sitting on top of it.
            this._dragdropWindow.SourceInitialized += delegate
            {
                PresentationSource windowSource = PresentationSource.FromVisual(this._dragdropWindow);
                IntPtr handle = (windowSource as System.Windows.Interop.HwndSource).Handle;

                int exstyle = Win32.GetWindowLong(handle, Win32.GWL_EXSTYLE);
                Win32.SetWindowLong(handle, Win32.GWL_EXSTYLE, exstyle | Win32.WS_EX_LAYERED | Win32.WS_EX_TRANSPARENT);
            };

            double borderWidth = 16;
            double minWidth = 24;
            double maxWidth = 40;
            int textFontSize = 10;
            double drogWidth = 36;
            double dragHeight = 48;
            // Both sides come out at 56: the width is 36 + 20 and the height is 48 + 16 / 2.
            double mainWidth = drogWidth + 20;
            double mainHeight = dragHeight + borderWidth / 2;

            // Main border.
            Border mainBorder = new Border();
            mainBorder.Width = mainWidth;
            mainBorder.Height = mainHeight;
            mainBorder.ClipToBounds = true;

            // Main grid.
            Grid mainGrid = new Grid();
            mainGrid.Height = mainHeight;
            mainGrid.Width = mainWidth;

            // Drag border.
            Border dragBorder = new Border();

            ImageBrush dragBrush = new ImageBrush();
            dragBrush.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/Image/Common/drag.png"));
            dragBorder.Background = dragBrush;
            // The 36-wide icon is centred in the 56-wide grid, which leaves 10 on each side. Being
            // 48 tall and aligned to the bottom, it leaves an 8-high strip at the top.
            dragBorder.Width = drogWidth;
            dragBorder.Height = dragHeight;
            dragBorder.VerticalAlignment = VerticalAlignment.Bottom;
            dragBorder.HorizontalAlignment = HorizontalAlignment.Center;
            mainGrid.Children.Add(dragBorder);

            // Count border.
            Border countBorder = new Border();
            countBorder.BorderThickness = new Thickness(2);
            countBorder.BorderBrush = new SolidColorBrush(Colors.White);
            countBorder.MinWidth = minWidth;
            countBorder.MaxWidth = maxWidth;
            // The count badge is 16 high and sits at the top-left, so it covers the icon's top 8
            // units. Its width stays between 24 and 40, and any text wider than that is clipped.
            countBorder.Height = borderWidth;
            countBorder.ClipToBounds = true;
            countBorder.CornerRadius = new CornerRadius(9);
            countBorder.Background = new SolidColorBrush(Color.FromArgb(255, 252, 79, 16));
            countBorder.VerticalAlignment = VerticalAlignment.Top;
            countBorder.HorizontalAlignment = HorizontalAlignment.Left;

            // Count textblock.
            TextBlock textBlock = new TextBlock();
            textBlock.Margin = new Thickness(4, 0, 4, 0);
            textBlock.HorizontalAlignment = HorizontalAlignment.Center;
            textBlock.VerticalAlignment = VerticalAlignment.Center;

            // A null SelectedItems collection shows a count of 0.
            int selectCount = dragElement.SelectedItems != null ? dragElement.SelectedItems.Count : 0;
            textBlock.Text = selectCount.ToString();
            textBlock.Foreground = new SolidColorBrush(Colors.White);
            textBlock.FontSize = textFontSize;
            countBorder.Child = textBlock;

            mainGrid.Children.Add(countBorder);
            mainBorder.Child = mainGrid;
            // These stored sizes are what UpdateWindowLocation uses to centre the window.
            this._dragWinWidth = mainWidth;
            this._dragWinHeigth = mainHeight;

            this._dragdropWindow.Content = mainBorder;
            // The window is placed at the cursor before Show, so it never appears first at the
            // default position.
            this.UpdateWindowLocation();
        }

        /// <summary>
        /// Destroy window when drag finish.
        /// </summary>
        private void DestroyDragDropWindow()
        {
            if (this._dragdropWindow != null)
            {
                this._dragdropWindow.Close();
                // With the field cleared, any later call to UpdateWindowLocation does nothing.
                this._dragdropWindow = null;
            }
        }

        /// <summary>
        /// Clear drag data.
        /// </summary>
        public void ClearDragData()
        {
            // Every exception is caught and ignored. If File.Delete throws, the field keeps the
            // path and ClearFileWatchers is not called.
            try
            {
                // No matter he drag operation is succeed or failed, we should delete the temp file we created.
                if (File.Exists(this._dragItemTempFileName))
                {
                    File.Delete(this._dragItemTempFileName);
                }

                this._dragItemTempFileName = string.Empty;

                MainWindowViewModel.ClearFileWatchers();
            }
            catch (Exception)
            {
            }
        }
    }
}
