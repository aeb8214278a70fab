// Stand-in for the platform's Kingdee.BOS.Core.Metadata.StatusElement.StatusItem: a status a status field can take (value, name, and the fields an operation into it stamps).
namespace Kingdee.BOS.Core.Metadata.StatusElement
{
    public class StatusItem
    {
        public string StatusValue { get; set; }

        public LocaleValue StatusName { get; set; } = new LocaleValue();

        public string OperationerKey { get; set; }

        public string OperationDateKey { get; set; }

        public bool IsClearOperationKey { get; set; }

        // The menus and fields the status locks or hides.
        public System.Collections.Generic.List<MenuControlItem> MenuControlItems { get; set; } = new System.Collections.Generic.List<MenuControlItem>();

        public System.Collections.Generic.List<FieldControlItem> FieldControlItems { get; set; } = new System.Collections.Generic.List<FieldControlItem>();
    }
}
