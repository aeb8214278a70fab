/*
 * Builds localized import error messages. Each template is loaded once through ResManager with its
 * default Chinese text, a resource key and the WEB subsystem. Each public method fills its
 * template with string.Format, passing its arguments to the placeholders in parameter order.
 */
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.App.Core.InputOutput
{
    public static class MessageFormat
    {
        // 在实体{0}中，序号为{1}的数据，在实体{2}中，找不到序号为{3}的父级数据！
        private readonly static string NoFindParentIndex = ResManager.LoadKDString("在实体{0}中，序号为{1}的数据，在实体{2}中，找不到序号为{3}的父级数据！", "002002030007927", SubSystemType.WEB);
        /// <summary>
        /// tableName fills {0}, index {1}, parentEntityName {2} and parentSerialNum {3}. For
        /// example, ("Entry", 5, "Header", "2") reports row 5 of Entry, whose parent row 2 cannot
        /// be found in Header.
        /// </summary>
        public static string NoFindParentIndexMsg(string tableName,object index,string parentEntityName,string parentSerialNum)
        {
            return string.Format(NoFindParentIndex, tableName, index, parentEntityName, parentSerialNum);
        }
        
        // 实体{0}中，序号为{1}的基础资料{2}，根据编码找不到相匹配的数据
        private readonly static string NoFindMathTable = ResManager.LoadKDString("实体{0}中，序号为{1}的基础资料{2}，根据编码找不到相匹配的数据", "002002030007894", SubSystemType.WEB);
        /// <summary>
        /// Takes three arguments, so the placeholders are entity, row index and field name; the
        /// unmatched value itself is not shown.
        /// </summary>
        public static string NoFindMathTableMsg(string tableName, object index, string fieldName)
        {
            return string.Format(NoFindMathTable, tableName, index, fieldName);
        }

        // 实体{0}中，序号为{1}的的基础资料{2}，找不到与编码为{3}相匹配的数据，请确认该基础资料是否存在，或者是否已分配到该组织！
        private readonly static string NoFindMathIdAndNum = ResManager.LoadKDString("实体{0}中，序号为{1}的的基础资料{2}，找不到与编码为{3}相匹配的数据，请确认该基础资料是否存在，或者是否已分配到该组织！", "002002030007897", SubSystemType.WEB);
        /// <summary>
        /// The fourth argument is the unmatched code value, and the text asks the user to check
        /// that the base data exists or is assigned to the organization.
        /// </summary>
        public static string NoFindMathIdAndNumMsg(string tableName, object index, string fieldName, string value)
        {
            return string.Format(NoFindMathIdAndNum, tableName, index, fieldName, value);
        }

        // 实体{0}中，序号为{1}的单据类型{2}，找不到与编码为{3}相匹配的数据
        private readonly static string NoFindBillTypeData = ResManager.LoadKDString("实体{0}中，序号为{1}的单据类型{2}，找不到与编码为{3}相匹配的数据", "002002030007900", SubSystemType.WEB);
        /// <summary>
        /// Uses the same argument order as the base data variant, but the wording is for a bill
        /// type field.
        /// </summary>
        public static string NoFindBillTypeDataMsg(string tableName, object index, string fieldName, string value)
        {
            return string.Format(NoFindBillTypeData, tableName, index, fieldName, value);
        }

        // 实体{0}，序号为{1}的纬度关联字段{2}，在其纬度值组合信息中找不到匹配的数据
        private readonly static string NoFindMathFlexData = ResManager.LoadKDString("实体{0}，序号为{1}的纬度关联字段{2}，在其纬度值组合信息中找不到匹配的数据", "002002030007903", SubSystemType.WEB);
        /// <summary>
        /// Reports a flex field with no matching dimension value combination; only the entity, row
        /// and field are shown.
        /// </summary>
        public static string NoFindMathFlexDataMsg(string tableName, object index, string fieldName)
        {
            return string.Format(NoFindMathFlexData, tableName, index, fieldName);
        }

        // 实体{0}，序号为{1}的字段{2}，值{3}格式不对，请输入正确格式的数据！
        private readonly static string InvalidInputs = ResManager.LoadKDString("实体{0}，序号为{1}的字段{2}，值{3}格式不对，请输入正确格式的数据！", "002002030007906", SubSystemType.WEB);
        /// <summary>
        /// value is the raw text that failed format checking, shown in {3}.
        /// </summary>
        public static string InvalidInputsMsg(string tableName, object index, string fieldName, string value)
        {
            return string.Format(InvalidInputs, tableName, index, fieldName, value);
        }

        // 引入模板中缺少主业务组织{0}的列！
        private readonly static string NoFindMainOrgColumn = ResManager.LoadKDString("引入模板中缺少主业务组织{0}的列！", "002002030007909", SubSystemType.WEB);
        /// <summary>
        /// Unlike the other methods, this one is passed only the missing main organization column
        /// name, because the fault lies in the template rather than in a row.
        /// </summary>
        public static string NoFindMainOrgColumnMsg(string colName)
        {
            return string.Format(NoFindMainOrgColumn, colName);
        }

        // 在实体{0}，序号为{1}的主业务组织{2}字段，找不到与编码{3}相匹配的数据
        private readonly static string NoFindMathMainOrgData = ResManager.LoadKDString("在实体{0}，序号为{1}的主业务组织{2}字段，找不到与编码{3}相匹配的数据", "002002030007912", SubSystemType.WEB);
        /// <summary>
        /// value is the organization code that could not be matched.
        /// </summary>
        public static string NoFindMathMainOrgDataMsg(string tableName, object index, string fieldName, string value)
        {
            return string.Format(NoFindMathMainOrgData,tableName, index, fieldName, value);
        }

        // 实体{0}中，序号为{1}的基础资料{2}，没有指定对应的编码属性
        private readonly static string NoNumberProperty = ResManager.LoadKDString("实体{0}中，序号为{1}的基础资料{2}，没有指定对应的编码属性", "002002030007915", SubSystemType.WEB);
        /// <summary>
        /// Used when a base data field has no number property to match codes against.
        /// </summary>
        public static string NoNumberPropertyMsg(string tableName, object index, string fieldName)
        {
            return string.Format(NoNumberProperty, tableName, index, fieldName);
        }

        // 实体{0}中，序号为{1}的多类别基础资料字段{2}，找不到多类别基础资料对应的控制字段信息。
        private readonly static string NoControlField = ResManager.LoadKDString("实体{0}中，序号为{1}的多类别基础资料字段{2}，找不到多类别基础资料对应的控制字段信息。", "002002030007918", SubSystemType.WEB);
        /// <summary>
        /// Used for a multi-type base data field whose controlling type field cannot be found.
        /// </summary>
        public static string NoControlFieldMsg(string tableName, object index, string fieldName)
        {
            return string.Format(NoControlField, tableName, index, fieldName);
        }

        // 实体{0}中，序号为{1}的主业务组织没有该单据的创建权限！
        private readonly static string NoDefineRight = ResManager.LoadKDString("实体{0}中，序号为{1}的主业务组织没有该单据的创建权限！", "002002030007921", SubSystemType.WEB);
        /// <summary>
        /// Takes no field name; the text reports that the row's main organization has no create
        /// permission for the bill.
        /// </summary>
        public static string NoDefineRightMsg(string tableName, object index)
        {
            return string.Format(NoDefineRight, tableName, index);
        }

        // 实体{0}中，序号为{1}的基础资料类别字段{2}的值是非法的！
        private readonly static string illegalType = ResManager.LoadKDString("实体{0}中，序号为{1}的基础资料类别字段{2}的值是非法的！", "002002030007924", SubSystemType.WEB);
        /// <summary>
        /// Reports an invalid value in a base data type field; the value itself is not included.
        /// </summary>
        public static string illegalTypeMsg(string tableName, object index, string fieldName)
        {
            return string.Format(illegalType, tableName, index,fieldName);
        }
    }
}
