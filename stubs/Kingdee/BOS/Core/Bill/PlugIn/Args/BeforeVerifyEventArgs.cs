// Stand-in for the platform's Kingdee.BOS.Core.Bill.PlugIn.Args.BeforeVerifyEventArgs: the bills about to be checked; a plug-in may stop the check.
using System.ComponentModel;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Bill.PlugIn.Args
{
    public class BeforeVerifyEventArgs : CancelEventArgs
    {
        public BeforeVerifyEventArgs(DynamicObject[] dataEntities, ValidateContext validateContext)
        {
            this.DataEntities = dataEntities;
            this.ValidateContext = validateContext;
        }

        public DynamicObject[] DataEntities { get; private set; }

        public ValidateContext ValidateContext { get; private set; }
    }
}
