/*
 * Stores links that need their own tab handling in the "SpecialSites" table, keeping the raw Url
 * and Option as columns. Target and TabManagementOption are unmapped typed views of those columns,
 * and each pair of setters writes the other's backing field so both stay in sync. The file also
 * holds plain tab-state types: a tab list with an active tab, joystick display values, a single
 * tab with its back history, and the enum that Option encodes.
 */
using System;
using System.Data.Linq.Mapping;

namespace SuperBrowser.Data.Entities
{
    /// <summary>
    /// List of Hyperlinks, which have to be handled diferently than other links
    /// </summary>
    [Table(Name = "SpecialSites")]
    public class SpecialSiteEntry : EntityBase
    {
        private Guid _pkID = Guid.NewGuid();

        /// <summary>
        /// Gets or sets the unique ID.
        /// </summary>
        /// <value>The unique ID.</value>
        [Column(IsPrimaryKey = true)]
        public Guid PkID
        {
            get { return _pkID; }
            set
            {
                PropertySetter(ref _pkID, "PkID", value);
            }
        }

        private System.Data.Linq.Binary _version;

        [Column(IsVersion = true)]
        public System.Data.Linq.Binary Version
        {
            get { return _version; }
            set
            {
                PropertySetter(ref _version, "Version", value);
            }
        }

        private string _url;
        [Column(CanBeNull = false)]
        public string Url
        {
            get { return _url; }
            set
            {
                if (PropertySetter(ref _url, "Url", value))
                {
                    // The backing field is written directly rather than through Target, which
                    // stops the two setters from calling each other. new Uri throws for a relative
                    // or malformed string.
                    _target = new Uri(_url);
                    RaisePropertyChanged("SitePath");
                    RaisePropertyChanged("Target");
                }
            }
        }

        private Uri _target;
        public Uri Target
        {
            get { return _target; }
            set
            {
                if(PropertySetter(ref _target, "Target", value))
                {
                    // This round-trips through Url, which parses the string again and replaces
                    // _target with that parsed Uri.
                    Url = _target.ToString();
                }
            }
        }

        private int _option;
        [Column(CanBeNull = false)]
        public int Option
        {
            get { return _option; }
            set
            {
                if (PropertySetter(ref _option, "Option", value))
                {
                    // Casting an int to the enum accepts any number, so 2 gives
                    // AlwaysOpenInNewTab, and 7 is kept even though no member has that value.
                    _tabManagementOption = (TabManagementOptions)value;
                    RaisePropertyChanged("TabManagementOption");
                }
            }
        }

        private TabManagementOptions _tabManagementOption;
        public TabManagementOptions TabManagementOption
        {
            get { return _tabManagementOption; }
            set
            {
                if (PropertySetter(ref _tabManagementOption, "TabManagementOption", value))
                {
                    // For example, AlwaysOpenInBackgroundTab is stored as 3.
                    _option = (int) value;
                    RaisePropertyChanged("Option");
                }
            }
        }

        public static SpecialSiteEntry Create(Uri target, TabManagementOptions option)
        {
            // Setting Target fills Url through its setter. For Default, Option already holds 0, so
            // both views agree even when no change is reported.
            return new SpecialSiteEntry { Target = target, TabManagementOption = option };
        }
    }

    /// <summary>
    /// Each instance starts with a fresh StateID and an empty tab list. ActiveTab stays null until
    /// it is assigned.
    /// </summary>
    public class ApplicationTabStateObject
    {
        public ApplicationTabStateObject()
        {
            StateID = Guid.NewGuid();
            Tabs = new System.Collections.Generic.List<TabEntry>();
        }

        public Guid StateID { get; set; }

        public System.Collections.Generic.List<TabEntry> Tabs { get; set; }

        public TabEntry ActiveTab { get; set; }
    }

    public class JoystickSettings : EntityBase
    {
        /// <summary>
        /// Scale and opacity start at 1 and the position starts at the origin. These are
        /// auto-properties, so assigning them calls no PropertySetter.
        /// </summary>
        public JoystickSettings()
        {
            JoystickScale = 1;
            JoystickOpacity = 1;
            JoystickPositionX = 0;
            JoystickPositionY = 0;
        }

        public double JoystickPositionX { get; set; }

        public double JoystickPositionY { get; set; }

        public double JoystickScale { get; set; }

        public double JoystickOpacity { get; set; }
    }

    public class TabEntry : EntityBase
    {
        public static TabEntry Create(string target, string name)
        {
            return new TabEntry { Name = name, Target = target };
        }

        /// <summary>
        /// The tab ID is a Guid stored as a string, so each new tab gets a distinct ID.
        /// </summary>
        private string _tabID = Guid.NewGuid().ToString();

        /// <summary>
        /// Gets or sets the unique ID.
        /// </summary>
        /// <value>The unique ID.</value>
        public string TabID
        {
            get { return _tabID; }

            set
            {
                PropertySetter(ref _tabID, "TabID", value);
            }
        }

        /// <summary>
        /// Target and Name start as empty strings rather than null.
        /// </summary>
        private string _target = "";
        public string Target
        {
            get
            {
                return _target;
            }
            set
            {
                PropertySetter(ref _target, "Target", value);
            }
        }

        private string _name = "";
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                PropertySetter(ref _name, "Name", value);
            }
        }


        private System.Collections.Generic.List<HistoryEntry> _tabBackHistory = new System.Collections.Generic.List<HistoryEntry>();
        public System.Collections.Generic.List<HistoryEntry> TabBackHistory
        {
            get
            {
                // A null list, for instance one assigned through the setter, is replaced with an
                // empty one here, so this getter never returns null.
                if (_tabBackHistory == null)
                {
                    _tabBackHistory = new System.Collections.Generic.List<HistoryEntry>();
                }
                return _tabBackHistory;
            }
            set
            {
                PropertySetter(ref _tabBackHistory, "TabBackHistory", value);
            }
        }
    }

    public enum TabManagementOptions
    {
        /// <summary>
        /// Order matters: Option stores each member's position, with Default as 0.
        /// </summary>
        Default ,
        AlwaysOpenInCurrentTab ,
        AlwaysOpenInNewTab ,
        AlwaysOpenInBackgroundTab
    }
}
