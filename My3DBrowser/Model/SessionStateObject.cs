/*
 * Serializable snapshot of a session: the open tabs and the active one. LastActiveTab is a
 * separate reference, not checked to be in LastOpenTabs.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace My3DBrowser.Model
{
    [DataContract]
    public class SessionStateObject
    {
        public SessionStateObject()
        {
            LastOpenTabs = new List<TabEntry>();
        }

        [DataMember]
        public List<TabEntry> LastOpenTabs
        {
            get;
            set;
        }

        [DataMember]
        public TabEntry LastActiveTab
        {
            get;
            set;
        }
    }
}
