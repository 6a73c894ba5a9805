/*
 * Serializable wrapper around the bookmark list; the constructor's empty list applies only to
 * instances built in code, not deserialized ones.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace My3DBrowser.Model
{
    [DataContract]
    public class FavoritesListStateObject
    {
        public FavoritesListStateObject()
        {
            Entries = new List<FavoritesEntry>();
        }

        [DataMember]
        public List<FavoritesEntry> Entries
        {
            get;
            set;
        }
    }
}
