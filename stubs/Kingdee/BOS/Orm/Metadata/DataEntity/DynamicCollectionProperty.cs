// Stand-in for the platform's Kingdee.BOS.Orm.Metadata.DataEntity.DynamicCollectionProperty: a DynamicProperty holding a collection of child objects.
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Orm.Metadata.DataEntity
{
    public class DynamicCollectionProperty : DynamicProperty, ICollectionProperty, IComplexProperty
    {
        public DynamicCollectionProperty(DynamicObjectType reflectedType, string name, int ordinal, DynamicObjectType itemType, object[] attributes)
            : base(reflectedType, name, ordinal, typeof(DynamicObjectCollection), false, attributes)
        {
            this.CollectionItemPropertyType = itemType;
        }

        public DynamicObjectType CollectionItemPropertyType { get; private set; }

        IDataEntityType ICollectionProperty.CollectionItemPropertyType
        {
            get { return this.CollectionItemPropertyType; }
        }

        // An entry is a complex property too (the code copies and walks them alike), its type that of its rows.
        IDataEntityType IComplexProperty.ComplexPropertyType
        {
            get { return this.CollectionItemPropertyType; }
        }

        internal override object CreateValue(DynamicObject owner)
        {
            // The reserved MultiLanguageText property holds the object's texts, one row a locale.
            return this.Name == "MultiLanguageText" ? new LocalDynamicObjectCollection(this.CollectionItemPropertyType, owner) : new DynamicObjectCollection(this.CollectionItemPropertyType, owner);
        }

        internal override object PrepareValue(DynamicObject owner, object value)
        {
            DynamicObjectCollection items = value as DynamicObjectCollection;
            if (items != null)
            {
                items.Parent = owner;
            }
            return value;
        }

        internal override DynamicProperty CopyTo(DynamicObjectType reflectedType, int ordinal)
        {
            return new DynamicCollectionProperty(reflectedType, this.Name, ordinal, this.CollectionItemPropertyType, this.Attributes);
        }
    }
}
