/*
 * Starts the WPF application: it sets up logging, finds the running program's name, merges that
 * program's resource dictionaries, sets static SoftwareInfo flags from resource values, picks a UI
 * culture, logs version details and shows a splash window as a modal dialog. OnStartup drives the
 * whole sequence in order. The resource dictionaries are merged before any flag or version value
 * is read, and the culture is applied just before the single-instance check. If no program name is
 * found, or another process with the same name is already running, the application shuts down and
 * no window is shown. The dispatcher handler swallows only InvalidOperationException.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Diagnostics;
using ToolsHelper.RegisterInfo;
using ToolsHelper.SysLog;

using TransferUI.Utilities;
using TransferUI.Properties;
using TransferUI.View;
using TransferUI.View.Windows;

namespace TransferUI
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Marks an exception as handled only when it is an InvalidOperationException or a type
        /// derived from it, because `is` also matches subclasses. The dispatcher then keeps
        /// running; any other exception stays unhandled and follows WPF's default behaviour of
        /// ending the process.
        /// </summary>
        void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            if (e.Exception is System.InvalidOperationException)
            {
                e.Handled = true;
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {            
            // Logging is set up first so every later step, including the early shutdown paths, can
            // write to the log.
            LogMessager.Init();

            // Starting culture. It stays as is only when the branches below do not replace it.
            string langCulture = "en-US";
            string productName = ToolsHelperView.GetRunProgramName();
            // Without a program name no resource set can be chosen, so startup logs, shuts down
            // and returns before any window is created.
            if (string.IsNullOrEmpty(productName))
            {
                LogMessager.WriteInfo("Program");
                Shutdown();
                return;
            }

            // Must run before the GetResourceValue lookups below, which come after it in this
            // method.
            DynamicLoadProgramResource(productName);

            LogMessager.WriteInfo("On Startup calriVio Transfer Program.");

            string isAffiliate = LanguageResManager.GetResourceValue("IsAffiliate");
            // Exact, case-sensitive match: "True" does not count as an affiliate build, unlike the
            // ToLower comparison used for IsCustomVersion.
            if (isAffiliate == "true")
            {
                if (langCulture != "ja-JP")
                {
                    langCulture = "ja-JP";
                }
                
                SoftwareInfo.ProgramAppName = "AnyTrans-jp";
            }
            else
            {
                string isCustomVersion = LanguageResManager.GetResourceValue("IsCustomVersion");
                // Case-insensitive check, so "True" and "TRUE" also set the custom flag.
                if (isCustomVersion.ToLower() == "true")
                {
                    SoftwareInfo.isCustomVersion = true;
                }

                SoftwareInfo.ProgramAppName = productName;
            }

            // Custom builds and normal builds both read the saved Culture setting. When it is
            // empty, or reading and trimming it throws (for example, on a null setting), they fall
            // back to de-DE or en-US respectively. The else-if excludes affiliate builds, so when
            // the custom flag is off they keep ja-JP.
            if (SoftwareInfo.isCustomVersion)
            {
                try
                {
                    langCulture = Settings.Default.Culture.Trim();

                    if (string.IsNullOrEmpty(langCulture))
                    {
                        langCulture = "de-DE";
                    }
                }
                catch
                {
                    langCulture = "de-DE";
                }
            }
            else if (isAffiliate != "true")
            {
                try
                {
                    langCulture = Settings.Default.Culture.Trim();

                    if (string.IsNullOrEmpty(langCulture))
                    {
                        langCulture = "en-US";
                    }
                }
                catch
                {
                    langCulture = "en-US";
                }
            }
            LogMessager.WriteInfo(string.Format("---------------------On Startup {0}.exe x64 Program---------------------", SoftwareInfo.ProgramAppName));

            string productVersion = LanguageResManager.GetResourceValue("Product_Version");
            string productReleaseDate = LanguageResManager.GetResourceValue("Product_ReleaseDate");
            LogMessager.WriteInfo("Product Version:" + productVersion + " Release Date:" + productReleaseDate);

            // Reports the bitness of the operating system, not of this process.
            int sysVersion = Environment.Is64BitOperatingSystem ? 64 : 32;

            LogMessager.WriteInfo("System Version:" + sysVersion);

            string isProProduct = LanguageResManager.GetResourceValue("IsProProduct");
            // An empty or missing flag counts as a pro product. Convert.ToBoolean accepts "true"
            // or "false" in any letter case and throws FormatException for other text, which is
            // not caught here.
            if (!string.IsNullOrEmpty(isProProduct))
            {
                SoftwareInfo.IsProProduct = System.Convert.ToBoolean(isProProduct);
            }
            else
            {
                SoftwareInfo.IsProProduct = true;
            }

            SplashWindow win = new SplashWindow();

            LanguageResManager.SetCurrCulture(langCulture);

            // Single-instance gate: a second copy shuts down without showing anything.
            if (!ProcessHasBeenlaunched())
            {
                base.OnStartup(e);
                // After startup the application exits when its main window closes.
                this.ShutdownMode = ShutdownMode.OnMainWindowClose;
                win.Topmost = true;

                // ShowDialog blocks OnStartup until the splash window closes.
                win.ShowDialog();
            }
            else
            {
                Shutdown();
            }
        }

        /// <summary>
        /// Turns the product name into one pair of image-URI and config dictionaries. Lower-casing
        /// and removing spaces first means "AnyTrans-Chip Version" becomes "anytrans-chipversion"
        /// and selects the first branch. For a name that matches no branch, both URIs stay null.
        /// </summary>
        void DynamicLoadProgramResource(string productName)
        {
            Uri source = null;
            Uri configSource = null;
            Uri deviceSource = new Uri("/Resources/Device/DeviceViewTemplates.xaml", UriKind.Relative);
            productName = productName.ToLower().Replace(" ", "");
            if (productName == "anytrans" ||
                productName == "anytrans-chipversion")
            {
                source = new Uri("/Resources/UriSource/AnytransImageUri.xaml", UriKind.Relative);
                configSource = new Uri("/Resources/Config/AnytranConfig.xaml", UriKind.Relative);
            }
            else if (productName == "podtranspro")
            {
                source = new Uri("/Resources/UriSource/PodtransProImageUri.xaml", UriKind.Relative);
                configSource = new Uri("/Resources/Config/PodTransProConfig.xaml", UriKind.Relative);
            }
            else if (productName == "podtrans")
            {
                source = new Uri("/Resources/UriSource/PodtransImageUri.xaml", UriKind.Relative);
                configSource = new Uri("/Resources/Config/PodTransConfig.xaml", UriKind.Relative);
            }
            else if (productName == "phonetranspro")
            {
                source = new Uri("/Resources/UriSource/PhonetransProImageUri.xaml", UriKind.Relative);
                configSource = new Uri("/Resources/Config/PhoneTransProConfig.xaml", UriKind.Relative);
            }
            else if (productName == "phonetrans")
            {
                source = new Uri("/Resources/UriSource/PhonetransImageUri.xaml", UriKind.Relative);
                configSource = new Uri("/Resources/Config/PhoneTransConfig.xaml", UriKind.Relative);
            }

            if (Application.Current != null)
            {
                ResourceDictionary rd = new ResourceDictionary();
                rd.Source = source;

                // The dictionaries are merged in the order image URIs, config, then device
                // templates. When a key appears in more than one, WPF uses the dictionary merged
                // later.
                Application.Current.Resources.MergedDictionaries.Add(rd);

                ResourceDictionary config = new ResourceDictionary();
                config.Source = configSource;

                Application.Current.Resources.MergedDictionaries.Add(config);

                if (deviceSource != null)
                {
                    ResourceDictionary device = new ResourceDictionary();
                    device.Source = deviceSource;

                    Application.Current.Resources.MergedDictionaries.Add(device);
                }
            }
        }


        /// <summary>
        /// Checks whether another instance is already running
        /// returns true if it is (or the check fails)
        /// </summary>
        /// <returns></returns>
        bool ProcessHasBeenlaunched()
        {
            Process[] pProcessList;

            try
            {
                pProcessList = Process.GetProcesses();

                string AppProcessName = Process.GetCurrentProcess().ProcessName;

                // Matches by process name only, so the current process always matches itself. A
                // count above one means another process with the same executable name exists,
                // whether or not it is another copy of this program.
                var pRunning = from p in pProcessList
                               where p.ProcessName == AppProcessName
                               select p;

                if (pRunning != null && pRunning.Count() > 1)
                {
                    LogMessager.WriteInfo("After ProcessHasBeenlaunched, retrun true");
                    return true;
                }

                return false;
            }
            catch (System.Exception error)
            {
                LogMessager.WriteInfo(string.Format("ProcessHasBeenlaunched Exception: {0}", error.Message));
                // An error while listing processes is treated as "already running", so OnStartup
                // shuts down.
                return true;
            }
        }
    }
}
