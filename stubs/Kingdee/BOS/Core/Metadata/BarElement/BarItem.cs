// Stand-in for the platform's Kingdee.BOS.Core.Metadata.BarElement.BarItem: an item of a menu or tool bar, with the actions its click runs.
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata.FormElement;

namespace Kingdee.BOS.Core.Metadata.BarElement
{
    public class BarItem : Element
    {
        public BarItem()
        {
        }

        public BarItem(string key)
        {
            this.Key = key;
            this.Id = key;
        }

        public LocaleValue Caption { get; set; } = new LocaleValue();

        public long OperationId { get; set; }

        public LocaleValue Description { get; set; } = new LocaleValue();

        public bool IsShowTitle { get; set; }

        public int Seq { get; set; }

        // Where the item shows (flags), and more flags as text, as on control appearances.
        public int Visible { get; set; } = -1;

        public string VisibleExt { get; set; }

        public List<FormBusinessService> ClickActions { get; set; } = new List<FormBusinessService>();
    }
}
