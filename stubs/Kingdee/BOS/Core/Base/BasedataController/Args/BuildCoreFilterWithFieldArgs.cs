// Stand-in for the platform's Kingdee.BOS.Core.Base.BasedataController.Args.BuildCoreFilterWithFieldArgs: asks a base data controller for the filter of records by one of their fields.
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Base.BasedataController.Args
{
    public class BuildCoreFilterWithFieldArgs
    {
        public BuildCoreFilterWithFieldArgs(IDynamicFormModel model, BaseDataField field, string fieldKey, string fieldValue, DynamicObject activeRow)
        {
            this.Model = model;
            this.Field = field;
            this.FieldKey = fieldKey;
            this.FieldValue = fieldValue;
            this.ActiveRow = activeRow;
        }

        public IDynamicFormModel Model { get; private set; }

        public BaseDataField Field { get; private set; }

        public string FieldKey { get; private set; }

        public string FieldValue { get; private set; }

        public DynamicObject ActiveRow { get; private set; }
    }
}
