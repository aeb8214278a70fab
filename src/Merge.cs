/*
 * Merges documents through the shared DisaMergeService flow, using the merge conversion rules and,
 * before the save transaction, removing the source documents that were merged.
 * BeforeExecuteOperatinTransaction takes the DeleteData option, narrows it with
 * GetValidateDeleteDatas to the sources of the headers being saved, then un-audits and deletes
 * them.
 */
using Kingdee.BOS.App.Core.BusinessFlow;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 合单服务
    /// </summary>
    [HotUpdate]
    public class Merge : DisaMergeService
    {
        public Merge(Context ctx) : base(ctx)
        {
        }

		protected override List<FormBusinessService> GetFormBusinessServiceByDisaField(DisassemblyQtyField DisassemblyField)
        {
            return DisassemblyField.MergeConvertRulesActions;
        }

		/// <summary>
		/// 保存前处理。用于反审核并删除合单源单
		/// </summary>
		protected override void BeforeExecuteOperatinTransaction(DynamicObject[] objs)
        {
            if (objs == null || objs.Length == 0)
            {
                return;
            }
            BusinessDataWriter dataWriter = new BusinessDataWriter(this.Context);
            var tracker = new BusinessFlowTrackerService();
            //保存时传过来的合单源单单据数组
            List<DynamicObject> childDataEntitys = null;
            // Without a DeleteData option nothing is removed; with it, an empty filtered list also
            // returns early.
            if (Option.TryGetVariableValue<List<DynamicObject>>("DeleteData", out childDataEntitys))
            {
                childDataEntitys = GetValidateDeleteDatas(objs, childDataEntitys); //需要删除的合单源单单据
                if (childDataEntitys.Count == 0)
                {
                    return;
                }
                // Un-audit runs before delete on the same list, and only then are the records
                // removed by id through BusinessDataWriter.
                tracker.UnAudit(this.Context, childDataEntitys.ToArray(), this.BusinessInfo, this.Option);
                tracker.Delete(this.Context, childDataEntitys.ToArray(), this.BusinessInfo, this.Option);
                //删除单据数据
                string[] delIds = childDataEntitys.Select(p => p["Id"].ToString()).ToArray();
				dataWriter.Delete(delIds, this.BusinessInfo.GetDynamicObjectType());
            }

        }
		/// <summary>
		/// 过滤需要删除的合单源单单据：仅保留当前合单下游单据所对应的源单。
		/// </summary>
		/// <param name="headObjs">合单下游单据</param>
		/// <param name="childDataEntitys">合单源单</param>
		/// <returns></returns>
		private List<DynamicObject> GetValidateDeleteDatas(DynamicObject[] headObjs, List<DynamicObject> childDataEntitys)
        {
            Dictionary<DynamicObject, List<DynamicObject>> dctSrcNewMap;
            // Keeps SrcNewMap entries whose key Id is among the saved headers, then keeps each
            // source whose Id matches, ignoring case, any child in those entries. For example,
            // headers {A}, map {A:[s1,s2], B:[s3]} and DeleteData [s1,s3] give [s1]. Without the
            // map the list is returned unchanged.
            if (this.Option.TryGetVariableValue<Dictionary<DynamicObject, List<DynamicObject>>>("SrcNewMap", out dctSrcNewMap))//仅合单会传这个参数值
            {
                string[] headIds = headObjs.Select(p => p["Id"].ToString()).ToArray();
                dctSrcNewMap = dctSrcNewMap.Where(p => headIds.Contains(p.Key["Id"].ToString())).ToDictionary(a => a.Key, b => b.Value);
                return childDataEntitys.Where(item => dctSrcNewMap.Any(sn => sn.Value.Any(child => StringUtils.EqualsIgnoreCase(child["Id"].ToString(), item["Id"].ToString())))).ToList();
            }
            return childDataEntitys;
        }
    }
}
