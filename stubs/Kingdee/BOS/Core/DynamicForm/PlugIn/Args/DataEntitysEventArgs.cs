// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.PlugIn.Args.DataEntitysEventArgs: the base of the operation events that carry the bills being worked on.
using System;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.DynamicForm.PlugIn.Args
{
    public abstract class DataEntitysEventArgs : EventArgs
    {
        protected DataEntitysEventArgs(DynamicObject[] dataEntitys)
        {
            this.DataEntitys = dataEntitys;
        }

        public DynamicObject[] DataEntitys { get; set; }
    }
}
