// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.PlugIn.Args.WriteBackRowEventArgs: what the events about one written-back source row share.
using System;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.BusinessFlow.PlugIn.Args
{
    public abstract class WriteBackRowEventArgs : EventArgs
    {
        public BusinessInfo SourceBusinessInfo { get; set; }

        public Entity SourceEntity { get; set; }

        public DynamicObject SourceDataObject { get; set; }

        public DynamicObject SourceActiveRow { get; set; }

        public WriteBackRuleElement Rule { get; set; }

        public WRule<Id> WriteBackRuleRow { get; set; }

        public string OperationName { get; set; }
    }
}
