/*
 * Narrows the source-row query so that only bill types the mapping policy allows for the target
 * bill type can be converted. Do takes the first bill-type field of the source business object. It
 * asks GetCanPushSrcBillTypeIds for the allowed types, the explicitly excluded types and two
 * flags. It then builds either an impossible condition, an exclusion (<> or NOT IN) or a
 * restriction (= or IN) on that field. A non-empty clause is ANDed onto
 * QueryBuilderParemeter.FilterClauseWihtKey and recorded in FilterDescList with a localized
 * message explaining rejected rows.
 */
using Kingdee.BOS.Collections.Generic;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.App.Core.Convertible.DefaultPolicyDraw
{
    /// <summary>
    /// 单据类型映射：传入过滤条件
    /// </summary>
    internal sealed class FilterByBillTypeAction : ConvertLogicalUnit<BillTypeMapPolicyElement>
    {
        #region 属性

        [InputProperty]
        public Context Context { get; set; }

        /// <summary>
        /// 源单业务对象
        /// </summary>
        [InputProperty]
        public BusinessInfo SourceBusinessInfo { get; set; }

        /// <summary>
        /// 目标单业务对象
        /// </summary>
        [InputProperty]
        public BusinessInfo TargetBusinessInfo { get; set; }

        /// <summary>
        /// 目标单据类型标识
        /// </summary>
        [InputProperty]
        public string TargetBillTypeId { get; set; }

        /// <summary>
        /// 单据类型映射事件代理
        /// </summary>
        [InputProperty]
        public ConvertPlugInProxy EventProxy { get; set; }

        /// <summary>
        /// 过滤条件
        /// </summary>
        [InputProperty]
        [OutputProperty]
        public QueryBuilderParemeter QueryBuilderParemeter { get; set; }
        /// <summary>
        /// 过滤器描述
        /// </summary>
        [OutputProperty]
        [InputProperty]
        public List<FilterDescription> FilterDescList { get; set; }
        #endregion

        #region Do

        /// <summary>
        /// 增加过滤条件
        /// </summary>
        public override void Do()
        {
            string filterClauseWithKey = string.Empty;
            // Stays empty on the paths that produce no clause, and then no FilterDescription is
            // created.
            string errMsg = string.Empty;
            string srcTypeIds = "";//方便批量比较
            string srcTypeNames = "";
            // 根据策略配置获取所有允许下推的单据类型
            
            Field field = SourceBusinessInfo.GetFieldList().FirstOrDefault(item => item is BillTypeField);
            // field is null when the source has no bill-type field; every branch that reads
            // field.Key is then unreachable, because both returned lists are empty.
            BillTypeField billTypeField = field as BillTypeField;
            bool allBillTypeCanBeSelected = false;
            bool cannotSelectOne = false;
            List<DynamicObject> showSrcBillTypeIdsExceptCannotSelected = new List<DynamicObject>();
            List<DynamicObject> canDrawSrcBillTypeIds = GetCanPushSrcBillTypeIds(billTypeField, out allBillTypeCanBeSelected,
                out cannotSelectOne, out showSrcBillTypeIdsExceptCannotSelected);
            // Checked before the other flag: the constant false condition 1 = 0 matches no rows,
            // so every source row is rejected with the message below.
            if (cannotSelectOne)
            {
                //添加过滤条件
                filterClauseWithKey = " 1 = 0 ";
                errMsg = ResManager.LoadKDString("所选目标单据类型，不允许由本源单下推", "002002030024377", SubSystemType.BOS);
            }
            else if (allBillTypeCanBeSelected)
            {
                //不设置源单类型过滤条件
                if (showSrcBillTypeIdsExceptCannotSelected.Count == 0)
                {
                    // Every type is allowed and none is excluded, so the query is not narrowed.
                    filterClauseWithKey = string.Empty;//不需要过滤
                }
                else if (showSrcBillTypeIdsExceptCannotSelected.Count == 1)
                {
                    // Single quotes in the id are doubled to keep the SQL literal intact, e.g. id
                    // ab'c becomes '<ab''c>' written as 'ab''c'.
                    filterClauseWithKey = string.Format(" {0}  <> '{1}' ", field.Key, GetBillTypeId(showSrcBillTypeIdsExceptCannotSelected[0]).Replace("'", "''"));
                    errMsg = string.Format(ResManager.LoadKDString("源单单据类型{0},不允许下推到目标单", "002002030025398", SubSystemType.BOS), GetBillTypeName(showSrcBillTypeIdsExceptCannotSelected[0]));
                }
                else
                {
                    // The ids come back joined by ',' and already escaped, so wrapping them in ('
                    // and ') quotes each one, e.g. A and B give NOT IN ('A','B').
                    BuildIdAndNames(showSrcBillTypeIdsExceptCannotSelected, out srcTypeIds, out srcTypeNames);
                    filterClauseWithKey = string.Format(" {0} NOT IN ('{1}') ", field.Key, srcTypeIds);
                    errMsg = string.Format(ResManager.LoadKDString("源单单据类型{0},不允许下推到目标单", "002002030025398", SubSystemType.BOS), srcTypeNames);
                }



            }
            else
            {
                // In this branch the list holds the allowed types; an empty list leaves the query
                // unfiltered rather than blocking all rows.
                if (canDrawSrcBillTypeIds.Count == 0)
                {
                    // 可支持过滤的类型为0,不做动作
                    filterClauseWithKey = string.Empty;
                }
                else if (canDrawSrcBillTypeIds.Count == 1)
                {
                    // 可支持过滤的类型为1,直接EQ此类型值
                    filterClauseWithKey = string.Format(" {0}  = '{1}' ", field.Key, GetBillTypeId(canDrawSrcBillTypeIds[0]).Replace("'", "''"));
                    errMsg = string.Format(ResManager.LoadKDString("源单单据类型，必须是{0}", "002002030025399", SubSystemType.BOS), GetBillTypeName(canDrawSrcBillTypeIds[0]));
                }
                else
                {
                    // 可支持类型大于1时，进行IN查询,组装id、name的拼接字符串
                    BuildIdAndNames(canDrawSrcBillTypeIds, out srcTypeIds, out srcTypeNames);
                    filterClauseWithKey = string.Format(" {0} IN ('{1}') ", field.Key, srcTypeIds);
                    errMsg = string.Format(ResManager.LoadKDString("源单单据类型，必须是{0}", "002002030025399", SubSystemType.BOS), srcTypeNames);
                }
            }
            // Returning here skips both the merge and the description, so the existing filter and
            // FilterDescList stay as they were.
            if (string.IsNullOrWhiteSpace(filterClauseWithKey))
            {
                return;
            }
            // 将过滤条件与传入的filter进行合并
            if (string.IsNullOrWhiteSpace(QueryBuilderParemeter.FilterClauseWihtKey))
            {
                QueryBuilderParemeter.FilterClauseWihtKey = filterClauseWithKey;
            }
            else
            {
                // An existing clause is kept and the new one is appended, e.g. "A = 1" becomes "A
                // = 1 and  BT IN ('x','y') ".
                QueryBuilderParemeter.FilterClauseWihtKey += " and " + filterClauseWithKey;
            }
            string description = ResManager.LoadKDString("受限于单据类型映射策略", "002002030024380", SubSystemType.BOS);
            // The description records the exact clause and its error message; FilterDescList must
            // already be non-null.
            FilterDescription fd = new FilterDescription(description, filterClauseWithKey, errMsg, FilterModel.GetFilterRecords);
            FilterDescList.Add(fd);

        }


        #endregion

        #region Method

        /// <summary>
        /// 根据映射信息获取能插入数据的字段主键
        /// </summary>
        private List<DynamicObject> GetCanPushSrcBillTypeIds(BillTypeField srcBillTypeField, out bool canDrawAll, out bool cannotDrawAnyOne,out List<DynamicObject> cannotSelectedSourceTypes)
        {
            // GetCanDrawBillTypeMap fills both flags, the mappings usable for the target type, and
            // srcTypeIds, the source ids that must be refused. Each non-null source bill type is
            // handled in order: ids in srcTypeIds go to the excluded list. When all types can be
            // drawn, nothing is added to the returned list. Otherwise a type is allowed if a
            // usable mapping names it exactly, or if no mapping at all names it, is blank or is
            // (All). A type matched only that way is dropped.
            List<DynamicObject> supportedBillTypes = new List<DynamicObject>();
            canDrawAll = false;
            cannotDrawAnyOne = false;
            cannotSelectedSourceTypes = new List<DynamicObject>();
            List<string> srcTypeIds = new List<string>();
            List<BillTypeMapElement> billTypeMaps = Configuration.GetCanDrawBillTypeMap(
                TargetBillTypeId, ref canDrawAll, ref cannotDrawAnyOne, ref srcTypeIds);
            // The caller relies on the flag alone here, so both lists are returned empty without
            // scanning the source types.
            if (cannotDrawAnyOne)
            {
                return supportedBillTypes;
            }
            if (null == srcBillTypeField)
            {
                return supportedBillTypes;
            }
            List<string> billTypeMapSrcBillTypeIds = billTypeMaps.Select(p => p.SourceBillTypeId).ToList();

            foreach (DynamicObject srcBillType in srcBillTypeField.BillTypeInfo)
            {
                if (srcBillType == null)
                {
                    continue;
                }
                string srcBillTypeId = GetBillTypeId(srcBillType);
                if (srcTypeIds.Contains(srcBillTypeId) ) {
                    cannotSelectedSourceTypes.Add(srcBillType);
                    continue;
                }
                if (canDrawAll)
                {
                    continue;
                }
                //最精确的可选
                if (billTypeMapSrcBillTypeIds.Contains(srcBillTypeId))
                {
                    supportedBillTypes.Add(srcBillType);
                    continue;
                }
                // 模糊搜索
                var billTypeMap = Configuration.BillTypeMaps.FirstOrDefault(
                    map => map.SourceBillTypeId.IsNullOrEmptyOrWhiteSpace()
                        || map.SourceBillTypeId.EqualsIgnoreCase("(All)")
                        || map.SourceBillTypeId.EqualsIgnoreCase(srcBillTypeId));
                // 没有匹配的映射时，视为可选
                if (null == billTypeMap)
                {
                    supportedBillTypes.Add(srcBillType);
                    continue;
                }
            }
            return supportedBillTypes;
        }

        private string GetBillTypeId(DynamicObject billTypeInfo)
        {
            // Convert.ToString turns a missing (null) Id into an empty string rather than
            // throwing.
            string fBillTypeId = Convert.ToString(billTypeInfo["Id"]);
            return fBillTypeId;
        }

        private string GetBillTypeName(DynamicObject billTypeInfo)
        {
            // Returns an empty name when the bill type has no Name property or its value is not a
            // LocaleValue, so messages may list blanks.
            if (!billTypeInfo.DynamicObjectType.Properties.ContainsKey("Name"))
            {
                return "";
            }
            LocaleValue localeValue = billTypeInfo["Name"] as LocaleValue;
            if (null == localeValue)
            {
                return "";
            }
            return localeValue.ToString();
        }

        private void BuildIdAndNames(List<DynamicObject> billTypeInfos, out string ids, out string names)
        {
            ids = "";
            names = "";
            if (billTypeInfos.Count == 0)
            {
                return;
            }
            List<string> idStrs = new List<string>();
            List<string> nameStrs = new List<string>();
            foreach (DynamicObject item in billTypeInfos)
            {
                // Ids are escaped for SQL as they are collected, while names are left as they are
                // because they only go into the message text.
                idStrs.Add(GetBillTypeId(item).Replace("'", "''"));
                nameStrs.Add(GetBillTypeName(item));
            }

            // Joining with ',' means the caller supplies only the outer quotes, e.g. [A, B] gives
            // A','B, while names join with a plain comma.
            ids = string.Join("','", idStrs);
            names = string.Join(",", nameStrs);
        }
        #endregion
    }
}
