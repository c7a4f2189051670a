/*
 * At startup the app takes its program name from the app domain name, fixes the UI language to
 * en-US, and checks for another running copy. If one exists, it shows a message and then kills its
 * own process. Otherwise it opens the splash window. On exit it kills its own process by id.
 */
using System;
using System.Threading;
using System.Windows;
using ralviTo.Classes.CommonHelper;
using System.Globalization;
using ToolsHelper.RegisterInfo;
using ralviTo.Classes;
using System.Collections.Generic;
using System.Diagnostics;
using ralviTo.Classes.ResManager;
using ralviTo.Classes.ValueHelper;
using System.Windows.Threading;
using ralviTo.Controls.LoadForm;

namespace ralviTo
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        private int SecondCount { get; set; }
        DispatcherTimer tm = new DispatcherTimer();
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            //软件AppName
            SoftwareInfo.ProgramAppName = AppDomain.CurrentDomain.FriendlyName.Split('.')[0];
            // The editions whose name ends in Pro are the Pro builds, which need registering;
            // InitSoftwareFunc reads this on the first getInstence.
            SoftwareInfo.IsProProduct = SoftwareInfo.ProgramAppName.Trim().EndsWith("Pro", StringComparison.OrdinalIgnoreCase);
            //语言
            object culture = new CultureInfo("en-US");
            // The culture is stored under "Lang" for later lookup and also set as this thread's UI
            // culture, which .NET resource lookup uses by default.
            AppDomain.CurrentDomain.SetData("Lang", culture);
            Thread.CurrentThread.CurrentUICulture = (CultureInfo)culture;

            SoftwareInfo softInstance = SoftwareInfo.getInstence();
            List<string> processNames = new List<string>();
            // The current process matches its own name, so the list always holds at least one
            // entry; two running copies give a count of 2.
            foreach (Process p in Process.GetProcesses())
            {
                if (p.ProcessName == Process.GetCurrentProcess().ProcessName)
                    processNames.Add(p.ProcessName);
            }
            if (processNames.Count > 1)
            {
                string strMg = string.Format(ResourceHelper.getInstence().GetMessage("ESYS004"), softInstance.ProductName);
                ralviTo.Dialog.ConfirmFrm _cFrom = new ralviTo.Dialog.ConfirmFrm(strMg, ResourceHelper.getInstence().GetMessage("ITIP004"), ConfirmButton.OKCancel, ConfirmIcon.Information);
                _cFrom.ShowDialog();
                // The dialog's result is ignored, so this copy always ends. The return keeps the
                // splash window from opening if the kill has not yet taken effect.
                ToolsHelper.Tool.WinProcessHelper.KillProc(Process.GetCurrentProcess().Id);
                return;
            }


            SplashWindow swin = new SplashWindow();
            swin.Show();

        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            ToolsHelper.Tool.WinProcessHelper.KillProc(Process.GetCurrentProcess().Id);
        }

       
    }
}
