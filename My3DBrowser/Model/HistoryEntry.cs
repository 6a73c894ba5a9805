/*
 * A visited-page record holding a title, a Uri and a visit time, plus display strings derived from
 * them for binding. Each DataMember setter fires PropertyChanged for itself and for the derived
 * property built from it: Name feeds SiteName, Target feeds SitePath and Date feeds SiteDate.
 * Create stamps the local time of the call and sets the Uri, leaving Name null until something
 * assigns it.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace My3DBrowser.Model
{
    [DataContract]
    public class HistoryEntry : INotifyPropertyChanged
    {
        private string _name;
        private Uri _target;
        private DateTime _date;

        public static HistoryEntry Create(Uri target)
        {
            var historyEntry = new HistoryEntry();
            historyEntry.Date = DateTime.Now;
            historyEntry.Target = target;
            return historyEntry;
        }

        [DataMember]
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                    OnPropertyChanged("SiteName");
                }
            }
        }

        [DataMember]
        public Uri Target
        {
            get
            {
                return _target;
            }
            set
            {
                if (_target != value)
                {
                    _target = value;
                    OnPropertyChanged("Target");
                    OnPropertyChanged("SitePath");
                }
            }
        }

        [DataMember]
        public DateTime Date
        {
            get
            {
                return _date;
            }

            set
            {
                if (_date != value)
                {
                    _date = value;
                    OnPropertyChanged("Date");
                    OnPropertyChanged("SiteDate");
                }
            }
        }

        public string SiteName
        {
            get
            {
                return Name;
            }
        }

        public string SitePath
        {
            get
            {
                return Target.Scheme + "://" + Target.DnsSafeHost + Target.AbsolutePath + Target.Query;
            }
        }

        public string SiteDate
        {
            get
            {
                // Time comes first, then date, both in the current culture's short formats.
                return Date.ToShortTimeString() + ", " + Date.ToShortDateString();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(String field)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(field));
        }
    }

    /// <summary>
    /// A subclass that adds no members; its constructor does nothing beyond the base.
    /// </summary>
    public class LoadedHistoryEntry : HistoryEntry
    {
        public LoadedHistoryEntry()
        {

        }
    }
}
