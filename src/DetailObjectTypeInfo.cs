namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 分摊明细对象类型基础名称
    /// </summary>
    public class DetailObjectTypeInfo
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        public DetailObjectTypeInfo(string id, string name)
        {
            // Both values are stored exactly as passed, with no null or empty check.
            this.ObjectTypeId = id;
            this.ObjectTypeName = name;
        }

        /// <summary>
        /// 单据类型内码
        /// </summary>
        public string ObjectTypeId { get; set; }

        /// <summary>
        /// 单据类型名称
        /// </summary>
        public string ObjectTypeName { get; set; }
    }

    /// <summary>
    /// 分摊明细对象类型基础名称
    /// </summary>
    public class DetailObjectTypeInfoMore
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="useOrgId"></param>
        public DetailObjectTypeInfoMore(string id, string name, string useOrgId)
        {
            // As in DetailObjectTypeInfo, plus the use organization, also stored without any
            // check.
            this.ObjectTypeId = id;
            this.ObjectTypeName = name;
            this.ObjectTypeUseOrgId = useOrgId;
        }

        /// <summary>
        /// 单据类型内码
        /// </summary>
        public string ObjectTypeId { get; set; }

        /// <summary>
        /// 单据类型名称
        /// </summary>
        public string ObjectTypeName { get; set; }

        /// <summary>
        /// 单据类型使用组织
        /// </summary>
        public string ObjectTypeUseOrgId { get; set; }
    }
}
