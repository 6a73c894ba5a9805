/*
 * Maps a saved favorite link to the "Favorites" table through LINQ to SQL attributes. Every setter
 * stores its value through the base PropertySetter. SiteName and SitePath are read-only mirrors of
 * Name and Target, and get their change notifications from those setters.
 */
using System;
using System.Data.Linq.Mapping;


namespace SuperBrowser.Data.Entities
{
    /// <summary>
    /// Represents an entry to the hyperlink that is saved as favorite
    /// </summary>
    [Table(Name = "Favorites")]
    public class FavoritesEntry : EntityBase
    {
        /// <summary>
        /// A new Guid per instance gives each entry a key before it is ever inserted; rows read
        /// from the database assign their stored key through PkID.
        /// </summary>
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

        /// <summary>
        /// LINQ to SQL fills this version column itself and compares it on update to detect rows
        /// changed since they were read.
        /// </summary>
        [Column(IsVersion = true)]
        public System.Data.Linq.Binary Version
        {
            get { return _version; }
            set
            {
                PropertySetter(ref _version, "Version", value);
            }
        }

        private string _name;
        [Column(CanBeNull = false)]
        public string Name
        {
            get { return _name; }
            set
            {
                if (PropertySetter(ref _name, "Name", value))
                {
                    // SiteName has no setter of its own, so its change is announced here whenever
                    // PropertySetter reports true for Name, keeping bindings on SiteName current.
                    RaisePropertyChanged("SiteName");
                }
            }
        }

        private string _target;
        [Column(CanBeNull = false)]
        public string Target
        {
            get { return _target; }
            set
            {
                if (PropertySetter(ref _target, "Target", value))
                {
                    // Same pattern for SitePath, which only reads Target.
                    RaisePropertyChanged("SitePath");
                }
            }
        }

        public string SiteName
        {
            get { return Name; }
        }

        public string SitePath
        {
            get{return Target;}
        }

        /// <summary>
        /// Note the argument order, target before name, which is the reverse of the property order.
        /// </summary>
        public static FavoritesEntry Create(string target, string name)
        {
            return new FavoritesEntry { Name = name, Target = target };
        }
    }
}
