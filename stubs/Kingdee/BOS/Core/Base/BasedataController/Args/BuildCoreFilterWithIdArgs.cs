// Stand-in for the platform's Kingdee.BOS.Core.Base.BasedataController.Args.BuildCoreFilterWithIdArgs: asks a base data controller for the filter of one record by its key.
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Base.BasedataController.Args
{
    public class BuildCoreFilterWithIdArgs
    {
        public BuildCoreFilterWithIdArgs(IDynamicFormModel model, BaseDataField field, object pkValue, DynamicObject activeRow)
        {
            this.Model = model;
            this.Field = field;
            this.PkValue = pkValue;
            this.ActiveRow = activeRow;
        }

        public IDynamicFormModel Model { get; private set; }

        public BaseDataField Field { get; private set; }

        public object PkValue { get; private set; }

        public DynamicObject ActiveRow { get; private set; }
    }
}
