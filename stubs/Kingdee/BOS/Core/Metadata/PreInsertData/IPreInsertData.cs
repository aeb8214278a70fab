// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.IPreInsertData: a record a form's metadata needs in the platform's tables.
namespace Kingdee.BOS.Core.Metadata.PreInsertData
{
    public interface IPreInsertData
    {
        string Id { get; set; }

        // When the record was gathered, as text.
        string CDT { get; set; }

        // The record as the XML of a pre-insert script.
        string SerializeToString();

        // The record as a data object of that type (its same-named simple properties).
        Orm.DataEntity.DynamicObject BuildDynamicObject(Orm.Metadata.DataEntity.DynamicObjectType dynamicObjectType);
    }
}
