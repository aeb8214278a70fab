// Stand-in for the platform's Kingdee.BOS.Core.Base.BasedataController.Args.BuildCoreFilterWithNumberArgs: asks a base data controller for the filter of records by their number.
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Base.BasedataController.Args
{
    public class BuildCoreFilterWithNumberArgs
    {
        public BuildCoreFilterWithNumberArgs(IDynamicFormModel model, BaseDataField field, string number, DynamicObject activeRow)
        {
            this.Model = model;
            this.Field = field;
            this.Number = number;
            this.ActiveRow = activeRow;
        }

        public IDynamicFormModel Model { get; private set; }

        public BaseDataField Field { get; private set; }

        public string Number { get; private set; }

        public DynamicObject ActiveRow { get; private set; }
    }
}
