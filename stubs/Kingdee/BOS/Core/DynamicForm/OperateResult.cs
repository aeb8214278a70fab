// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.OperateResult: the outcome of an operation for one bill.
namespace Kingdee.BOS.Core.DynamicForm
{
    public class OperateResult
    {
        public OperateResult()
        {
        }

        // The outcome for that bill, keyed by its primary key.
        public OperateResult(Kingdee.BOS.Orm.DataEntity.DynamicObject dataEntity)
        {
            this.PKValue = dataEntity == null ? null : dataEntity.GetPrimaryKeyValue();
        }

        public object PKValue { get; set; }

        public string Number { get; set; }

        public string Name { get; set; }

        public bool SuccessStatus { get; set; }

        public string Message { get; set; }

        public string ExtraMessage { get; set; }

        public MessageType MessageType { get; set; }

        public int DataEntityIndex { get; set; }

        public int RowIndex { get; set; }

        public bool HadWriteLog { get; set; }
    }
}
