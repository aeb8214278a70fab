// Stand-in for the platform's Kingdee.BOS.Core.NotePrint.NotePagePersistentInfo: the pages of a print task kept for later (sequence and page data), and where they are kept.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.NotePrint
{
    public class NotePagePersistentInfo
    {
        public NotePagePersistentInfo(string taskId, PagePersistentType persistentType)
        {
            this.TaskId = taskId;
            this.PersistentType = persistentType;
        }

        public string TaskId { get; set; }

        public PagePersistentType PersistentType { get; set; }

        // One page a tuple: its sequence number and its data.
        public List<Tuple<int, string>> PrintData { get; set; } = new List<Tuple<int, string>>();
    }
}
