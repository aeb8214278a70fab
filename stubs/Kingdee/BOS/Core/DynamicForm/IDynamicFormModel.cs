// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.IDynamicFormModel: the data model of an open form (its bill and field values).
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.DynamicForm
{
    public interface IDynamicFormModel
    {
        Context Context { get; }

        BusinessInfo BusinessInfo { get; }

        BusinessInfo BillBusinessInfo { get; }

        DynamicObject DataObject { get; set; }

        BillOpenParameter OpenParameter { get; set; }

        void CreateNewData();

        object GetValue(string key);

        object GetValue(string key, int row);

        object GetValue(Field field);

        void SetValue(string key, object value, int row);

        DynamicObjectCollection GetEntityDataObject(Entity entity);

        DynamicObject GetEntityDataObject(Entity entity, int row);

        int GetRowIndex(Entity entity, DynamicObject row);

        int GetEntryRowCount(string entityKey);
    }
}
