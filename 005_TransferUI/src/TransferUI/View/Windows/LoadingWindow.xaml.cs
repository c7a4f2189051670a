using System;
using System.Windows;
using TransferUI.Utilities;

namespace TransferUI.View.Windows
{
    /// <summary>
    /// The modal "please wait" window of the pages. Once it is on screen it raises LoadDataEvent
    /// (or LoadDataWithParamEvent with ParamaterObj); the handler does the work, mostly on a worker
    /// thread, and closes the window when it is done.
    /// </summary>
    public partial class LoadingWindow : Window
    {
        public delegate void LoadDataHandler();
        public delegate void LoadDataWithParameterHandler(object parameter);

        public event LoadDataHandler LoadDataEvent;
        public event LoadDataWithParameterHandler LoadDataWithParamEvent;

        private bool _isLoadStarted = false;

        /// <summary>
        /// What LoadDataWithParamEvent hands to its handler.
        /// </summary>
        public object ParamaterObj { get; set; }

        public LoadingWindow(TipsType tipsType)
        {
            InitializeComponent();
            SetLoadingTips(GetTips(tipsType));
        }

        /// <summary>
        /// A window that says the data is loading (true) or shows no text (false).
        /// </summary>
        public LoadingWindow(bool isLoading)
            : this(isLoading ? TipsType.Loading : TipsType.None)
        {
        }

        public LoadingWindow(string message)
        {
            InitializeComponent();
            SetLoadingTips(message);
        }

        public void SetLoadingTips(string tips)
        {
            this.txtTips.Text = tips;
        }

        private static string GetTips(TipsType tipsType)
        {
            switch (tipsType)
            {
                case TipsType.Loading:
                    return LanguageResManager.GetResourceValue("MSG_Loading");
                case TipsType.Delete:
                    return LanguageResManager.GetResourceValue("LoadingWindow_Delete");
                case TipsType.Modify:
                    return LanguageResManager.GetResourceValue("LoadingWindow_Modify");
                case TipsType.Refresh:
                    return LanguageResManager.GetResourceValue("LoadingWindow_Refresh");
                case TipsType.Insert:
                    return LanguageResManager.GetResourceValue("LoadingWindow_Insert");
                default:
                    return "";
            }
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            if (_isLoadStarted)
            {
                return;
            }
            _isLoadStarted = true;
            if (LoadDataEvent != null)
            {
                LoadDataEvent();
            }
            if (LoadDataWithParamEvent != null)
            {
                LoadDataWithParamEvent(ParamaterObj);
            }
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            this.mainBorder.Effect = ToolsHelperView.CreateDropShadowEffect(true);
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            this.mainBorder.Effect = ToolsHelperView.CreateDropShadowEffect(false);
        }
    }
}
