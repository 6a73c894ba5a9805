/*
 * Serializable wrapper for the history list; its constructor's empty list is set only for
 * instances created in code, not for deserialized ones.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace My3DBrowser.Model
{
    [DataContract]
    public class HistoryListStateObject
    {
        public HistoryListStateObject()
        {
            Entries = new List<HistoryEntry>();
        }

        [DataMember]
        public List<HistoryEntry> Entries
        {
            get;
            set;
        }
    }
}
