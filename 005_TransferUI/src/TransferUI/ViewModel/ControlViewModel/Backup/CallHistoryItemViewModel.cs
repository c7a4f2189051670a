using System;
using CalrivioPodLib.Parsers.Information.Model;
using TransferUI.Utilities;

namespace TransferUI.ViewModel.ControlViewModel.Backup
{
    /// <summary>
    /// 备份中的一条通话记录
    /// </summary>
    public class CallHistoryItemViewModel : ListItemViewModelBase
    {
        private string _name = "";
        private string _number = "";
        private string _state = "";
        private DateTime _callTime;
        private string _duration = "";

        public CallHistoryItemViewModel(CallHistory call, string name)
        {
            if (call != null)
            {
                this.Number = call.Number;
                this.Name = string.IsNullOrEmpty(name) ? call.Number : name;
                this.CallTime = call.CallTime;
                this.Duration = TimeSpan.FromSeconds(call.Duration).ToString();
                if (call.IsOutgoing)
                {
                    this.State = LanguageResManager.GetResourceValue("CallHistory_Outgoing");
                }
                else if (call.IsAnswered)
                {
                    this.State = LanguageResManager.GetResourceValue("CallHistory_Incoming");
                }
                else
                {
                    this.State = LanguageResManager.GetResourceValue("CallHistory_Missed");
                }
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public string Number
        {
            get { return _number; }
            set
            {
                _number = value;
                OnPropertyChanged("Number");
            }
        }

        /// <summary>
        /// 呼出、呼入或未接
        /// </summary>
        public string State
        {
            get { return _state; }
            set
            {
                _state = value;
                OnPropertyChanged("State");
            }
        }

        public DateTime CallTime
        {
            get { return _callTime; }
            set
            {
                _callTime = value;
                OnPropertyChanged("CallTime");
                OnPropertyChanged("CallTimeString");
            }
        }

        public string CallTimeString
        {
            get { return _callTime.ToString("yyyy-MM-dd HH:mm:ss"); }
        }

        /// <summary>
        /// 通话时长 (hh:mm:ss)
        /// </summary>
        public string Duration
        {
            get { return _duration; }
            set
            {
                _duration = value;
                OnPropertyChanged("Duration");
            }
        }
    }
}
