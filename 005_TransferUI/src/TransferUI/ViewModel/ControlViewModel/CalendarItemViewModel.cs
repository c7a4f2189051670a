/*
 * Presents one calendar event for data binding: the constructor copies the event's text fields,
 * start and end times, all-day flag and up to two alarm descriptions into properties. Each setter
 * stores its value and then calls OnPropertyChanged with its property's name, so a notification
 * goes out on every assignment, including those made during construction.
 */
using System;
using CalrivioPodLib.Parsers.Information.Model;

namespace TransferUI.ViewModel.ControlViewModel
{
    public class CalendarItemViewModel : ListItemViewModelBase
    {
        private String _key;
        private String _summary;
        private String _description;
        private String _location;
        private String _recordEntityName;
        private String _url;
        private Boolean _isAllday;
        private DateTime _startTime;
        private DateTime _endTime;
        private String _alarm1;
        private String _alarm2;

        /// <summary>
        /// A null event leaves every property at its default, meaning null strings, false and
        /// DateTime.MinValue, just as the parameterless constructor does; a non-null event must
        /// have a non-null Alarms collection.
        /// </summary>
        public CalendarItemViewModel(CalendarEvent calendarEvent)
        {
            if (calendarEvent != null)
            {
                this.Key = calendarEvent.Key;
                this.Summary = calendarEvent.Summary;
                this.Description = calendarEvent.Description;
                this.Location = calendarEvent.Location;
                this.RecordEntityName = calendarEvent.RecordEntityName;
                this.Url = calendarEvent.Url;

                this.StartTime = calendarEvent.TimeStarted;
                this.EndTime = calendarEvent.TimeEnded;
                this.IsAllday = calendarEvent.AllDay;

                // Only the first two alarms are kept: with three alarms the third is dropped, and
                // with one alarm Alarm2 stays null.
                if (calendarEvent.Alarms.Count > 0)
                {
                    this.Alarm1 = calendarEvent.Alarms[0].Description;
                }

                if (calendarEvent.Alarms.Count > 1)
                {
                    this.Alarm2 = calendarEvent.Alarms[1].Description;
                }
            }
        }

        /// <summary>
        /// Leaves all properties at their defaults without any change notification; values can be
        /// filled in later through the setters.
        /// </summary>
        public CalendarItemViewModel()
        {

        }

        public String Key
        {
            get { return this._key; }
            set 
            {
                // The setter does not compare with the old value, so assigning the same value
                // still notifies, and because each setter passes its name as a literal, renaming a
                // property means updating that string too.
                this._key = value;
                OnPropertyChanged("Key");
            }
        }

        public String Summary
        {
            get { return this._summary; }
            set
            {
                this._summary = value;
                OnPropertyChanged("Summary");
            }
        }

        public String Description
        {
            get { return this._description; }
            set
            {
                this._description = value;
                OnPropertyChanged("Description");
            }
        }

        public String Location
        {
            get { return this._location; }
            set
            {
                this._location = value;
                OnPropertyChanged("Location");
            }
        }

        public String RecordEntityName
        {
            get { return this._recordEntityName; }
            set
            {
                this._recordEntityName = value;
                OnPropertyChanged("RecordEntityName");
            }
        }

        public String Url
        {
            get { return this._url; }
            set
            {
                this._url = value;
                OnPropertyChanged("Url");
            }
        }

        public Boolean IsAllday
        {
            get { return this._isAllday; }
            set
            {
                this._isAllday = value;
                OnPropertyChanged("IsAllday");
            }
        }

        public DateTime StartTime
        {
            get { return this._startTime; }
            set
            {
                this._startTime = value;
                OnPropertyChanged("StartTime");
            }
        }

        public DateTime EndTime
        {
            get { return this._endTime; }
            set
            {
                this._endTime = value;
                OnPropertyChanged("EndTime");
            }
        }

        public String Alarm1
        {
            get { return this._alarm1; }
            set
            {
                this._alarm1 = value;
                OnPropertyChanged("Alarm1");
            }
        }

        public String Alarm2
        {
            get { return this._alarm2; }
            set
            {
                this._alarm2 = value;
                OnPropertyChanged("Alarm2");
            }
        }
    }
}
