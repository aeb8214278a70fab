/*
 * Validates deletion of base data records that act as flex items. It groups the entities being
 * deleted by use organization and asks FlexDeleteCheckService, once per group, whether the records
 * appear in vouchers, balances or amortization data. Every failed result becomes a fatal
 * validation error on the matching entity. Validation ends early when the form has no flex setting
 * or no use-organization field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core
{
    /// 核算项目同步删除校验
    [HotUpdate]
    public class FlexDeleteValidator : AbstractValidator
    {
        /// 校验数据(必须重写)
        public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            //表头数据为空，不执行校验
            if (dataEntities == null || dataEntities.Length < 1)
            {
                return;
            }
            var form = validateContext.BusinessInfo.GetForm();
            //实例化辅助资料校验服务 
            FlexDeleteCheckService service = new FlexDeleteCheckService(ctx, form.Id);
            // Without a flex setting for this form, nothing can reference these records.
            if (service.AllocateFlexInfo == null)
            {
                return;
            }

            Dictionary<long, List<long>> dicUse = new Dictionary<long, List<long>>();//key为使用组织，value为辅助资料
            List<long> lstMasterId;
            
            var strUseOrgId = form.UseOrgFieldKey;
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(strUseOrgId))
            {
                return;
            }
            // The field's property name plus "_Id" names the property holding the organization's
            // ID value.
            strUseOrgId = validateContext.BusinessInfo.GetField(strUseOrgId).PropertyName + "_Id";
            foreach (ExtendedDataEntity dataEntity in dataEntities)
            {
                // Entities lacking either the organization or "msterID" property are left out of
                // the check.
                if (DynamicObjectUtils.Contains(dataEntity.DataEntity, strUseOrgId) && DynamicObjectUtils.Contains(dataEntity.DataEntity, "msterID"))
                {
                    var lUseOrgId = Convert.ToInt64(dataEntity.DataEntity[strUseOrgId]);
                    // Example: entities (org 1, master 10), (org 1, master 11) and (org 2, master
                    // 10) give {1: [10, 11], 2: [10]}, so the service runs twice.
                    if (!dicUse.TryGetValue(lUseOrgId, out lstMasterId))
                    {
                        lstMasterId = new List<long>();
                    }
                    lstMasterId.Add(Convert.ToInt64(dataEntity.DataEntity["msterID"]));
                    dicUse[lUseOrgId] = lstMasterId;
                }
            }
            foreach (var item in dicUse)
            {
                //执行各单据检查是否基础资料作为核算项目被引用
                OperateResultCollection orc = service.CheckIsBaseDataUsedByFlex(item.Key, item.Value);
                foreach (OperateResult operateResult in orc)
                {
                    SetErrorInfo(dataEntities, validateContext, operateResult,strUseOrgId);
                }
            }
        }

        /// 设置错误信息
        /// <param name="dataEntities">数据实体</param>
        /// <param name="validateContext">单据校验上下文</param>
        /// <param name="or">删除检查结果</param>
        private void SetErrorInfo(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, OperateResult or, string strUseOrgId)
        {
            // The tuple is set by FlexDeleteCheckService as (master ID, organization ID).
            var tplPKValue = or.PKValue as Tuple<long, long>;
            var lMasterId = tplPKValue.Item1;
            var lUseOrgId = tplPKValue.Item2;
            // The error goes to the first entity with that master ID and organization.
            var dataEntity = dataEntities.First(dataEntity => Convert.ToInt64(dataEntity.DataEntity["msterID"]) == lMasterId && Convert.ToInt64(dataEntity.DataEntity[strUseOrgId]) == lUseOrgId);
            var strPkName = validateContext.BusinessInfo.GetForm().PkFieldName;
            // The entity's first property value is used as both the ID text and the number text of
            // the error.
            ValidationErrorInfo info = new
                        ValidationErrorInfo(
                        strPkName, 
                        dataEntity.DataEntity[0].ToString(), 
                        dataEntity.DataEntityIndex, 
                        dataEntity.DataEntityIndex, 
                        dataEntity.DataEntity[0].ToString(), 
                        or.Message, "", 
                        ErrorLevel.FatalError);
            validateContext.AddError(dataEntity.DataEntity, info);
        }
    }
}
