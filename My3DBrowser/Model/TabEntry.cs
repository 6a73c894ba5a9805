/*
 * A browser tab record with a string ID, a target address, a title and a per-tab list of earlier
 * history entries, all serialized as DataMembers. The Target, Name and TabBackHistory setters
 * raise PropertyChanged only when the value actually changes, while TabID's setter raises nothing.
 * Create sets the name, then the target, on a new instance that already has a fresh ID and an
 * empty back list.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Collections.Generic;

namespace My3DBrowser.Model
{
    [DataContract]
    public class TabEntry : INotifyPropertyChanged
    {
        /// <summary>
        /// Each instance built in code gets a new GUID string; deserialization does not run this
        /// initializer, so a loaded tab takes its ID from the stored data.
        /// </summary>
        private string _tabID = Guid.NewGuid().ToString();
        private string _target = "";
        private string _name = "";

        private List<HistoryEntry> _tabBackHistory = new List<HistoryEntry>();

        public static TabEntry Create(string target, string name)
        {
            TabEntry newTabEntry = new TabEntry();
            newTabEntry.Name = name;
            newTabEntry.Target = target;
            return newTabEntry;
        }

        [DataMember]
        public string TabID
        {
            get
            {
                return _tabID;
            }
            set
            {
                _tabID = value;
            }
        }

        [DataMember]
        public string Target
        {
            get
            {
                return _target;
            }
            set
            {
                if (value != _target)
                {
                    _target = value;
                    OnPropertyChanged("Target");
                }
            }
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
                if (value != _name)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        [DataMember]
        public List<HistoryEntry> TabBackHistory
        {
            get
            {
                // DataContractSerializer skips field initializers, so a tab loaded without this
                // member, or one assigned null, would hold no list; the getter creates one so it
                // never returns null.
                if (_tabBackHistory == null)
                {
                    _tabBackHistory = new List<HistoryEntry>();
                }

                return _tabBackHistory;
            }
            set
            {
                if (value != _tabBackHistory)
                {
                    _tabBackHistory = value;
                    OnPropertyChanged("TabBackHistory");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(String field)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(field));
        }
    }
}
