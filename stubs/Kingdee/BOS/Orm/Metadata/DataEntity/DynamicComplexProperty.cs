// Stand-in for the platform's Kingdee.BOS.Orm.Metadata.DataEntity.DynamicComplexProperty: a DynamicProperty holding one object of another type.
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Orm.Metadata.DataEntity
{
    public class DynamicComplexProperty : DynamicProperty, IComplexProperty
    {
        public DynamicComplexProperty(DynamicObjectType reflectedType, string name, int ordinal, DynamicObjectType complexType, bool isReadonly, object[] attributes)
            : base(reflectedType, name, ordinal, typeof(DynamicObject), isReadonly, attributes)
        {
            this.ComplexPropertyType = complexType;
        }

        public DynamicObjectType ComplexPropertyType { get; private set; }

        IDataEntityType IComplexProperty.ComplexPropertyType
        {
            get { return this.ComplexPropertyType; }
        }

        internal override object CreateValue(DynamicObject owner)
        {
            // A value of a primitive type is part of its owner, there from the start.
            if (this.ComplexPropertyType != null && this.ComplexPropertyType.Flag == DataEntityTypeFlag.Primitive)
            {
                return this.ComplexPropertyType.CreateInstance();
            }
            return null;
        }

        internal override DynamicProperty CopyTo(DynamicObjectType reflectedType, int ordinal)
        {
            return new DynamicComplexProperty(reflectedType, this.Name, ordinal, this.ComplexPropertyType, this.IsReadOnly, this.Attributes);
        }
    }
}
