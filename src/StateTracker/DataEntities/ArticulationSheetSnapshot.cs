/*
 * A typed view over a DynamicObject of the shared ArticulationSheetSnapshot type, which holds two
 * string properties: FCId and FXmlBody.
 */
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using System.Data;

namespace Kingdee.BOS.App.Core.StateTracker.DataEntities
{
    public class ArticulationSheetSnapshot : DynamicObjectView
    {
        /// <summary>
        /// This is declared before the property fields because static initializers run in text
        /// order, and the two registrations below need this type to exist already.
        /// </summary>
        public static readonly DynamicObjectType ArticulationSheetSnapshotType = new DynamicObjectType("ArticulationSheetSnapshot");

        public static readonly DynamicProperty CIdProperty = ArticulationSheetSnapshotType.RegisterSimpleProperty("FCId", typeof(string), null, false, new SimplePropertyAttribute(true));

        public static readonly DynamicProperty XmlBodyProperty = ArticulationSheetSnapshotType.RegisterSimpleProperty("FXmlBody", typeof(string));

        public ArticulationSheetSnapshot(DynamicObject obj) : base(obj) { }

        public static implicit operator ArticulationSheetSnapshot(DynamicObject obj)
        {
            // A null object converts to a null view, not to a view wrapping nothing.
            if (obj == null) { return null; }
            return new ArticulationSheetSnapshot(obj);
        }
        public string CId
        {
            get { return (string)CIdProperty.GetValue(DataEntity); }
            set { CIdProperty.SetValue(DataEntity, value); }
        }
        public string XmlBody
        {
            get { return (string)XmlBodyProperty.GetValue(DataEntity); }
            set { XmlBodyProperty.SetValue(DataEntity, value); }
        }
    }
}
