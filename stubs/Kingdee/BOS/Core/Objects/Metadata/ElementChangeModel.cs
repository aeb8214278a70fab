// Stand-in for the platform's Kingdee.BOS.Core.Objects.Metadata.ElementChangeModel: one changed property of one metadata element, with its new and base values.
namespace Kingdee.BOS.Core.Objects.Metadata
{
    public class ElementChangeModel
    {
        public string Id { get; set; }

        public string ParentId { get; set; }

        public string Key { get; set; }

        public string ElementName { get; set; }

        public string Property { get; set; }

        public string PropertyName { get; set; }

        public ChangeType Type { get; set; }

        public OperationType OperateType { get; set; }

        public PropertyChangeType PropertyChangeType { get; set; }

        public string Value { get; set; }

        public string BaseValue { get; set; }

        // The values are XML texts.
        public bool IsXml { get; set; }

        // The element and property the change is on.
        public string GetProperyKey()
        {
            return string.Format("{0}.{1}", this.Id, this.Property);
        }
    }
}
