/*
 * A bookmark record holding a target string and a display name, serialized by
 * DataContractSerializer through its two DataMember properties. Each setter raises PropertyChanged
 * for the property it changes and also for the read-only Site properties that mirror it, so a
 * bound view refreshes every name that depends on the new value. Create is a shortcut that sets
 * the name first, then the target.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace My3DBrowser.Model
{
    [DataContract]
    public class FavoritesEntry : INotifyPropertyChanged
    {
        private string _target;
        private string _name;

        public static FavoritesEntry Create(string target, string name)
        {
            FavoritesEntry entry = new FavoritesEntry();
            entry.Name = name;
            entry.Target = target;

            return entry;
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
                // Assigning an equal string raises nothing, so setting the same value again
                // triggers no binding updates.
                if (value != _target)
                {
                    _target = value;
                    OnPropertyChanged("Target");
                    OnPropertyChanged("SiteUrl");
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
                    OnPropertyChanged("SiteName");
                    // SitePath mirrors Name rather than Target, which is why it is raised here.
                    OnPropertyChanged("SitePath");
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
                return Name;
            }
        }

        public string SiteUrl
        {
            get
            {
                return Target;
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
