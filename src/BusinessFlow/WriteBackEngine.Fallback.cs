namespace Kingdee.BOS.App.Core.BusinessFlow
{
    partial class WriteBackEngine
    {
        /// <summary>
        /// 标记来源为退回时的目标单据已退回的预警数值标识。
        /// The rows, rules and engine context of this library carry no returned-bill warning value,
        /// so there is nothing to mark.
        /// </summary>
        private void EavlWriteBackFallbackValue()
        {
        }
    }
}
