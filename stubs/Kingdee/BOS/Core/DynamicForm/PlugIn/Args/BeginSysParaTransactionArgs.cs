// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.PlugIn.Args.BeginSysParaTransactionArgs: the transaction event of a system parameter save, with the parameter's keys.
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.DynamicForm.PlugIn.Args
{
    public class BeginSysParaTransactionArgs : BeginOperationTransactionArgs
    {
        public BeginSysParaTransactionArgs(DynamicObject[] dataEntitys, string parameterObjId, long orgId, long acctBookId, long acctpolicyId)
            : base(dataEntitys)
        {
            this.ParameterObjId = parameterObjId;
            this.OrgId = orgId;
            this.AcctBookId = acctBookId;
            this.AcctpolicyID = acctpolicyId;
        }

        public string ParameterObjId { get; private set; }

        public long OrgId { get; private set; }

        public long AcctBookId { get; private set; }

        public long AcctpolicyID { get; private set; }
    }
}
