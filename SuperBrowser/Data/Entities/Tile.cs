/*
 * Maps a tile row to the Tiles table with a generated Guid key, a row version, a group identifier
 * and a URL. Each setter raises change notices through the base class.
 */
using System;
using System.Data.Linq.Mapping;

namespace SuperBrowser.Data.Entities
{
    [Table(Name = "Tiles")]
    public class Tile : EntityBase
    {
        private Guid _pkID = Guid.NewGuid();
        [Column(IsPrimaryKey = true)]
        public Guid PkID
        {
            get { return _pkID; }
            set { PropertySetter(ref _pkID, "PkID", value); }
        }
            
        private System.Data.Linq.Binary _version;
        /// <summary>
        /// Marked as the LINQ to SQL version column, which the data context uses to detect
        /// conflicting updates to the row.
        /// </summary>
        [Column(IsVersion=true)]
        public System.Data.Linq.Binary Version
        {
            get { return _version; }
            set { PropertySetter(ref _version, "Version", value); }
        }

        private String _groupID;  
        [Column(CanBeNull = false)]
        public String GroupID
        {
            get { return _groupID; }
            set { PropertySetter(ref _groupID, "GroupID", value); }
        }

        private String _url;
        [Column(CanBeNull = false)]
        public String URL
        {
            get { return _url; }
            set { PropertySetter(ref _url, "URL", value); }
        }
    }
}
