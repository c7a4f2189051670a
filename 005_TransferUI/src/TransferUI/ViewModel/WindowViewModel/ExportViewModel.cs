/*
 * Backs the export progress window. The constructor resets the progress fields, shows the copy
 * panel, starts the animation and timer, then subscribes to events of the SingleTransfer
 * singleton. The handlers turn counts, fractions and messages into bound properties, mostly
 * through Application.Current.Dispatcher, and append each step or progress message to RepareDatas.
 * On completion the bar is filled, the taskbar progress cleared, the timer and animation stopped
 * and every handler unsubscribed.
 */
using System;
using System.Windows;
using TransferUI.Utilities;
using System.Collections.ObjectModel;
using TransferUI.Model;
using TransferUI.View.Windows;
using TransferUI.Transfer;
using System.Windows.Threading;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Shell;


namespace TransferUI.ViewModel.WindowViewModel
{
    public class ExportViewModel : TransferViewModel
    {
        /// <summary>
        /// Message log shown in the window, holding one PrepareViewModel per step or progress
        /// message.
        /// </summary>
        private ObservableCollection<PrepareViewModel> _repareDatas = new ObservableCollection<PrepareViewModel>();
        public ObservableCollection<PrepareViewModel> RepareDatas
        {
            get 
            { 
                return _repareDatas; 
            }
            set
            {
                _repareDatas = value;
                OnPropertyChanged("RepareDatas");
            }
        }

        public ExportViewModel(OperatingType transferType)
            : base(transferType)
        {
            InitTransferWinodow();
            Init();
            RegisterEvent();
        }

        private void Init()
        {
            TotalCount = 0;
            CurrCount = 0;
            ProgressValue = 0;
            ProgressValText = "0%";
            ProgressText = LanguageResManager.GetResourceValue("Common_id_5");
            ProgressTime = "00:00";
            ProgressItem = LanguageResManager.GetResourceValue("Common_id_5");//"准备中..."
            SetExportPanel();
            StartTransferAnimation(0);
            StartTransferTimer();
        }

        private void SetExportPanel()
        {
            ParsePanelVisible = Visibility.Collapsed;
            CopyPanelVisible = Visibility.Visible;
            ProgressVisible = Visibility.Visible;
            MsgVisible = Visibility.Collapsed;
            SwitchButton = Visibility.Visible;
        }

        private void RegisterEvent()
        {
            SingleTransfer.GetInstance().PrepareDataCompltedEvent += new SingleTransfer.PrepareDataCompltedHandler(ExportViewModel_PrepareDataCompltedEvent);
            SingleTransfer.GetInstance().CurrentStateEvent += new SingleTransfer.CurrentStateHandler(ExportViewModel_CurrentStateEvnet);
            SingleTransfer.GetInstance().progressMessageEvnet += new SingleTransfer.progressMessageHandler(ExportViewModel_progressMessageEvnet);
            SingleTransfer.GetInstance().TransferredOneItemEvent += new SingleTransfer.TransferredOneItemHandler(ExportViewModel_TransferredOneItem);
            SingleTransfer.GetInstance().ProgressValueEvent += new SingleTransfer.ProgressValueHandler(ExportViewModel_ProgressValueEvent);
            SingleTransfer.GetInstance().ProgressCompleteEvent += new SingleTransfer.ProgressCompleteHandler(ExportViewModel_ProgressCompleteEvent);
            SingleTransfer.GetInstance().StepMessageEvent += new SingleTransfer.StepMessageHandler(ExportViewModel_StepMessageEvent);
        }

        /// <summary>
        /// Removes the same seven handlers RegisterEvent adds. It is called at completion, so the
        /// singleton no longer updates this view model.
        /// </summary>
        private void CancelEvent()
        {
            SingleTransfer.GetInstance().PrepareDataCompltedEvent -= ExportViewModel_PrepareDataCompltedEvent;
            SingleTransfer.GetInstance().progressMessageEvnet -= ExportViewModel_progressMessageEvnet;
            SingleTransfer.GetInstance().CurrentStateEvent -= ExportViewModel_CurrentStateEvnet;
            SingleTransfer.GetInstance().ProgressValueEvent -= ExportViewModel_ProgressValueEvent;
            SingleTransfer.GetInstance().TransferredOneItemEvent -= ExportViewModel_TransferredOneItem;
            SingleTransfer.GetInstance().ProgressCompleteEvent -= ExportViewModel_ProgressCompleteEvent;
            SingleTransfer.GetInstance().StepMessageEvent -= ExportViewModel_StepMessageEvent;
        }

        private void ExportViewModel_StepMessageEvent(string stepMessage)
        {
            AddMessageToListView(stepMessage);
        }

        /// <summary>
        /// Sets the total and resets the counter text; 12 items gives "0/12".
        /// </summary>
        void ExportViewModel_PrepareDataCompltedEvent(int totalcount)
        {
            TotalCount = totalcount;
            ProgressText = 0 + "/" + TotalCount;
            ProgressValText = "0%";
        }

        #region 传送进度的处理
        /// <summary>
        /// A progress message both replaces the current-item line and is appended to the log.
        /// </summary>
        void ExportViewModel_progressMessageEvnet(string message)
        {
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                this.ProgressItem = message;
                AddMessageToListView(message);
            }));
        }

        void ExportViewModel_CurrentStateEvnet(string message, MenuItemCategory type)
        {
            this.MessageTitle = message;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.TransferTemplete.SetAnimationImage(type);
            }));
        }

        void ExportViewModel_TransferredOneItem(int currentcount)
        {
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                CurrCount = currentcount;
                ProgressText = CurrCount + "/" + TotalCount;
            }));
        }

        /// <summary>
        /// value is a completion fraction, capped at 1 and scaled to the bar width. With
        /// ProgramWidth 400 and value 0.25, the bar gets 100 units, the text "25%" and the taskbar
        /// 25. The percent label appears once the width passes 20. A width not above the current
        /// ProgressValue is ignored, so the bar never moves back.
        /// </summary>
        void ExportViewModel_ProgressValueEvent(double value)
        {
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                if (value > 1)
                {
                    value = 1;
                }

                double tempValue = value * ProgramWidth;

                if (tempValue > 20)
                {
                    this.PercentVisible = Visibility.Visible;
                }
                if (tempValue > ProgressValue)
                {
                    ProgressValue = ProgramWidth * value;
                    // The cast truncates, so 0.999 shows "99%" until completion sets "100%".
                    ProgressValText = (int)(value * 100) + "%";
                    ProgressAnimation();

                    ProgressMiniValue = value * MiniProgressWidth / 100;
                    SetMainWindowTaskBar(value * 100);
                }
            }));
        }

        private void ExportViewModel_ProgressCompleteEvent()
        {
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                TransComplete = true;
                ProgressValText = "100%";
                ProgressValue = ProgramWidth;
                ProgressText = TotalCount + "/" + TotalCount;
                ProgressAnimation();

                ProgressMiniValue = MiniProgressWidth / 100;
            }));
            // Runs after the final values are posted, so the filled bar shows for 800 ms on the
            // calling thread. Only then are the taskbar state cleared and the timer, animation and
            // subscriptions torn down.
            Thread.Sleep(800);
            SetMainWindowTaskBarState(TaskbarItemProgressState.None);
            CloseTimer();
            CloseTransferAnimation(0);
            CancelEvent();
        }

        /// <summary>
        /// Adding goes through the dispatcher so the bound collection changes on the UI thread.
        /// When already on that thread, as from the progress message handler, Invoke runs the
        /// action at once.
        /// </summary>
        private void AddMessageToListView(string message)
        {
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                PrepareViewModel preViewModel = new PrepareViewModel();
                preViewModel.PrepareName = message;
                RepareDatas.Add(preViewModel);
            }));
        }

        #endregion "传送进度的处理"

        public override void StartProgress()//开始传送按钮
        {
        }

        /// <summary>
        /// Only asks the singleton to break the transfer. The handlers stay subscribed until a
        /// ProgressCompleteEvent arrives.
        /// </summary>
        public override void StopProgress()
        {
            SingleTransfer.GetInstance().BreakTransfer();
        }
    }
}
