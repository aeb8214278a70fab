namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 插入前需要的参数
    /// </summary>
    public class BeforeSaveObject
    {
        /// <summary>
        /// pkvalue的值
        /// </summary>
        public string PKValue { get; set; }

        /// <summary>
        /// 创建组织
        /// </summary>
        public long CreateOrgId { get; set; }

        /// <summary>
        /// 分摊组织
        /// </summary>
        public long AllocatOrgId { get; set; }

        /// <summary>
        /// 单据类型内码
        /// </summary>
        public string ObjectTypeId { get; set; }

        /// <summary>
        /// 单据类型名称
        /// </summary>
        public string ObjectTypeName { get; set; }
    }
}
