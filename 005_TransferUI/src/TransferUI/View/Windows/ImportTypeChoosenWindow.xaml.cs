/*
 * Modal choice dialog for importing either a whole folder or single files. Each import button sets
 * DialogResult to true and records the choice in IsImportFolder, while the close button sets
 * false. Callers show it with ShowDialog and read IsImportFolder only after a true result.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using ToolsHelper;

namespace TransferUI.View.Windows
{
    /// <summary>
    /// ImportTypeChoosenWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ImportTypeChoosenWindow : Window
    {
        /// <summary>
        /// Starts false, so it reads as the file choice unless the folder button was pressed.
        /// </summary>
        private bool _isImportFolder = false;
        public bool IsImportFolder
        {
            get
            {
                return _isImportFolder;
            }
            set
            {
                _isImportFolder = value;
            }
        }

        public ImportTypeChoosenWindow()
        {
            InitializeComponent();
        }
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog ends the dialog and becomes
            // ShowDialog's return value; IsImportFolder is left untouched.
            this.DialogResult = false;
            this.Close();
        }
        
        private void ImportFolder_click(object sender, RoutedEventArgs e)
        {
            // Code after this line still runs, so IsImportFolder is set before ShowDialog returns
            // to the caller.
            this.DialogResult = true;
            this.IsImportFolder = true;
            this.Close();
        }

        private void ImportFile_click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.IsImportFolder = false;
            this.Close();
        }
    }
}
