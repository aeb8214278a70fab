// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.WriteBackRuleElement: a write-back rule: which source field a target bill's amounts write to, under what condition and limits.
using System.Collections.Generic;
using Kingdee.BOS.Core.BusinessFlow.DistributeLogic;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Scripting;

namespace Kingdee.BOS.Core.BusinessFlow
{
    public class WriteBackRuleElement : Element
    {
        public string SourceFormId { get; set; }

        public string TargetFormId { get; set; }

        public string SourceTableName { get; set; }

        public string SourceCommitFieldKey { get; set; }

        public string TargetControlFieldKey { get; set; }

        public string OperationNumber { get; set; }

        public string RuleGroup { get; set; }

        public string Formula { get; set; }

        public string Condition { get; set; }

        public string ExcessCheckFormula { get; set; }

        public string ExcessSelectFormula { get; set; }

        public string MaxDistributeFormula { get; set; }

        public string CloseCheckFormula { get; set; }

        public string ExcessCheckMessage { get; set; }

        public string EntityCloseFieldKey { get; set; }

        public string EntityCloseFieldSuccesStatus { get; set; }

        public string EntityCloseFieldFailStatus { get; set; }

        public string BillCloseFieldKey { get; set; }

        public string BillCloseFieldSuccesStatus { get; set; }

        public string BillCloseFieldFailStatus { get; set; }

        public string ForbidStatus { get; set; }

        public string SysStatus { get; set; }

        public bool IsNormal { get; set; }

        public bool IsCommitToHeadEntity { get; set; }

        public bool UseLinkEntity { get; set; }

        public bool IsCancelPrecision { get; set; }

        public bool AutoFitAllFlows { get; set; }

        public bool AutoFitFreeFlow { get; set; }

        public WriteBackType WriteBackType { get; set; }

        public ExcessCheckType ExcessCheckType { get; set; }

        public ExcessCheckType ExcessSelectTrue { get; set; }

        public ExcessCheckType ExcessSelectFalse { get; set; }

        public BillClosePolicy BillClosePolicy { get; set; }

        public DistributeType DistributeType { get; set; }

        public WBNetWorkCtrlType WBNetWorkCtrlType { get; set; }

        // The formulas parsed (set by the write-back from the texts above).
        public BOSExpression Expression { get; set; }

        public BOSExpression ConditionExpression { get; set; }

        public BOSExpression ExcessCheckExpression { get; set; }

        public BOSExpression ExcessSelectExpression { get; set; }

        public BOSExpression MaxDistributeExpression { get; set; }

        public BOSExpression CloseCheckExpression { get; set; }

        public string[] FormulaKeys { get; set; }

        public List<string> FormulaFieldKeys { get; set; }

        public List<string> ConditionFieldKeys { get; set; }
    }
}
