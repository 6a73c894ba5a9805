/*
 * Maps a browsing history row to the History table, with a Guid key, a name, a URL string and a
 * date. It also holds an unmapped Uri, a scroll position and display strings derived from these.
 * Url and Target mirror each other, and setting either updates the other and announces SitePath.
 * Create builds an entry for an address, stamped with the current time.
 */
using System;
using System.Data.Linq.Mapping;

namespace SuperBrowser.Data.Entities
{
    [Table(Name = "History")]
    public class HistoryEntry : EntityBase
    {
        /// <summary>
        /// A fresh key is assigned on construction, so a new row needs no explicit key.
        /// </summary>
        private Guid _pkID = Guid.NewGuid();
        [Column(IsPrimaryKey = true)]
        public Guid PkID
        {
            get { return _pkID; }
            set { PropertySetter(ref _pkID, "PkID", value); }
        }
                   
        private String _name;
        [Column(CanBeNull = false)]
        public String Name
        {
            get { return _name; }
            set 
            {
                if (PropertySetter(ref _name, "Name", value))
                {
                    RaisePropertyChanged("SiteName");
                }
            
            }
        }

        private String _url;
        [Column(CanBeNull = false)]
        public String Url
        {
            get { return _url; }
            set
            {
                if (PropertySetter(ref _url, "Url", value))
                {
                    // The Uri constructor throws for text that is not an absolute URI, and by then
                    // _url already holds the new string.
                    _target = new Uri(_url);
                    RaisePropertyChanged("SitePath");
                    RaisePropertyChanged("Target");
                }
            }
        }

        private DateTime _date;
        [Column(CanBeNull = false)]
        public DateTime Date
        {
            get { return _date; }
            set
            {
                if (PropertySetter(ref _date, "Date", value))
                {
                    RaisePropertyChanged("SiteDate");
                }
            }
        }


        private Uri _target;
        public Uri Target
        {
            get { return _target; }
            set { if (PropertySetter(ref _target, "Target", value))
            {
                // The Url setter parses this text into a new Uri in _target and raises Target and
                // SitePath again.
                Url = _target.ToString();
                RaisePropertyChanged("SitePath");
            } }
        }
       
        public string SiteName
        {
            get { return Name; }
        }

        public string SitePath
        {
            get { return Target.Scheme + "://" + Target.Authority + Target.AbsolutePath + Target.Query; }
        }

        public string SiteDate
        {
            // Time comes first, then date, each in the current culture's short format.
            get { return Date.ToShortTimeString()+", "+Date.ToShortDateString(); }
        }

        private double _scrollPosition;
        public double ScrollPosition
        {
            get { return _scrollPosition; }
            set { PropertySetter(ref _scrollPosition, "ScrollPosition", value); }
        }

        public static HistoryEntry Create(Uri target)
        {
            // Assigning Target also fills Url through its setter.
            return new HistoryEntry() { Date = DateTime.Now, Target = target };
        }
    }
    
}
