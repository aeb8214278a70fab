// Stand-in for the platform's Kingdee.BOS.BusinessEntity.MainConsole.Html5CardInfo: a card of the user's mobile (HTML5) console layout.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.MainConsole
{
    public class Html5CardInfo
    {
        public int UserId { get; set; }

        public string Cardtype { get; set; }

        public string StrParameter { get; set; }

        public string SchemaId { get; set; }

        public int Carid { get; set; }

        public string CardName { get; set; }

        public string Groupid { get; set; }

        public string GroupName { get; set; }

        public string GroupFormId { get; set; }

        public string LayoutNo { get; set; }

        public string LayoutType { get; set; }
    }
}
