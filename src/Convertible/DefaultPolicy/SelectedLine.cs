namespace Kingdee.BOS.App.Core.Convertible.DefaultPolicy
{
    /// <summary>
    /// 选中的流程路线
    /// </summary>
    internal class SelectedLine
    {
        /// <summary>
        /// 流程图ID
        /// </summary>
        public string FlowId { get; set; }

        /// <summary>
        /// 路线ID
        /// </summary>
        public int LineId { get; set; }
    }
}
