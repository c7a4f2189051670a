/*
 * Hands the program from the splash window to the main window: the main window becomes the
 * application's main window and is shown, then the splash closes, so the program never runs
 * without an open window.
 */
using System.Windows;

namespace ralviTo.Classes.CommonHelper
{
    public static class WindowHelper
    {
        public static MainWindow OpenMainWindow(Window splash)
        {
            MainWindow main = new MainWindow();
            Application.Current.MainWindow = main;
            main.Show();
            splash.Close();
            return main;
        }
    }
}
