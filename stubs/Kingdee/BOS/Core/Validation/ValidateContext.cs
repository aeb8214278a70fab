// Stand-in for the platform's Kingdee.BOS.Core.Validation.ValidateContext: one validation run: its settings and the errors the validators report.
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.Expression.FuncDefine;
using Kingdee.BOS.Orm;

namespace Kingdee.BOS.Core.Validation
{
    public class ValidateContext
    {
        // Each error with the data entity (row, bill or rows) it was reported on.
        private readonly List<KeyValuePair<object, ValidationErrorInfo>> _errors = new List<KeyValuePair<object, ValidationErrorInfo>>();

        public ValidateContext(Enum_TimingPoint timingPoint, BusinessInfo businessInfo, FunctionManage functionLib, string operationNumber, bool ignoreWarning)
        {
            this.TimingPoint = timingPoint;
            this.BusinessInfo = businessInfo;
            this.FunctionLib = functionLib;
            this.OperationNumber = operationNumber;
            this.IgnoreWarning = ignoreWarning;
            this.BatchRequest = new BatchRequest();
        }

        public Enum_TimingPoint TimingPoint { get; private set; }

        public BusinessInfo BusinessInfo { get; private set; }

        public FunctionManage FunctionLib { get; private set; }

        public string OperationNumber { get; private set; }

        public bool IgnoreWarning { get; set; }

        public OperateOption Option { get; set; }

        public BatchRequest BatchRequest { get; private set; }

        public void AddError(object dataEntity, ValidationErrorInfo error)
        {
            this._errors.Add(new KeyValuePair<object, ValidationErrorInfo>(dataEntity, error));
        }

        // Drops the errors reported on that data entity for that field, row and error id.
        public void RemoveError(object dataEntity, string displayToFieldKey, int rowIndex, string id)
        {
            this._errors.RemoveAll(e => Equals(e.Key, dataEntity)
                && e.Value.DisplayToFieldKey == displayToFieldKey
                && e.Value.RowIndex == rowIndex
                && e.Value.Id == id);
        }

        public List<ValidationErrorInfo> Error()
        {
            return this._errors.Select(e => e.Value).ToList();
        }

        // Warnings do not count when they are ignored.
        public bool HaveError()
        {
            return this._errors.Any(e => !(this.IgnoreWarning && e.Value.Level == ErrorLevel.Warning));
        }

        public bool ExceedErrorCount(object dataEntity, int maxCount)
        {
            return this._errors.Count(e => Equals(e.Key, dataEntity)) >= maxCount;
        }

        // Asks the caller to confirm what the validators raised for confirmation; they raise nothing of the kind, so there is nothing to ask.
        public void Demand()
        {
        }
    }
}
