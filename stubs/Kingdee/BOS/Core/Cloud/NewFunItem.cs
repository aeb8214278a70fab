// Stand-in for the platform's Kingdee.BOS.Core.Cloud.NewFunItem: a new-function notice shown on the main console.
using System;

namespace Kingdee.BOS.Core.Cloud
{
    public class NewFunItem
    {
        public string Title { get; set; }

        public DateTime Date { get; set; }

        public string Description { get; set; }

        public string FuntionId { get; set; }

        public string FuntionType { get; set; }
    }
}
