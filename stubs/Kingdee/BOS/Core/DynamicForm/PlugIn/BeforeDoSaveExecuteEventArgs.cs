// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.PlugIn.BeforeDoSaveExecuteEventArgs: raised before a save gives its bills keys.
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.DynamicForm.PlugIn
{
    public class BeforeDoSaveExecuteEventArgs : DataEntitysEventArgs
    {
        public BeforeDoSaveExecuteEventArgs(DynamicObject[] dataEntitys)
            : base(dataEntitys)
        {
        }
    }
}
