// Stand-in for the platform's Kingdee.BOS.BusinessEntity.MainConsole.H5ToDoListInfo: an entry of the mobile console's to-do list.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.MainConsole
{
    public class H5ToDoListInfo
    {
        public string ID { get; set; }

        public string CardType { get; set; }

        public string Parameters { get; set; }

        public int Seq { get; set; }

        public int UserId { get; set; }
    }
}
