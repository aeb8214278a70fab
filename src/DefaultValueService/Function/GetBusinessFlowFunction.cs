/*
 * Computes the default business flow id for the bill being edited. The form's bill type id is read
 * from the data object, and the id is then looked up in a one-pair cache kept in the
 * BillOpenParameter's custom parameters. On a miss, the flows are read with
 * BusinessFlowMetadataReader, the first one is taken, and the pair is written back to the cache.
 * Later evaluations with the same bill type therefore skip the metadata read.
 */
using System;
using System.Linq;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.DynamicForm.Expression;
using Kingdee.BOS.Core.DynamicForm.Function;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.App.Core.BusinessFlow;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.DefaultValueService.Function
{
    /// <summary>
    /// 获取业务流程函数
    /// </summary>
    public class GetBusinessFlowFunction : AbstractFunction
    {
        /// <summary>
        /// Custom-parameter keys for the cached pair; only one bill type and flow pair is held, and
        /// each put overwrites it.
        /// </summary>
        private string _cacheBillTypeIdKey = "CacheBillTypeId";
        private string _cacheDefaultFlowIdKey = "CacheDefaultFlowId";
        
        public override object Eval()
        {
            var ev = (ExpressionEvaluator)ParamValueProvider;
            Context ctx = ev.Model.Context;
            string defaultFlowId = string.Empty;
            DynamicObject dataObj = ev.Model.DataObject;
            BusinessInfo bi = ev.Model.BusinessInfo;
            string formId = bi.GetForm().Id;

            var billType = bi.GetFieldList().Find((Field p) =>
            {
                return p is BillTypeField;
            }) as BillTypeField;

            string billTypeId = string.Empty;
            bool isApplyType = false;

            // The bill type id is taken only when the data object actually has the field's id
            // property; isApplyType records that and is passed to the reader.
            if (billType != null && dataObj.DynamicObjectType.Properties.Contains(billType.RefIDDynamicProperty.Name))
            {
                // 业务单据上的单据类型，流程来自单据类型的设置(取单据类型上的值)
                billTypeId = billType.RefIDDynamicProperty.GetValue(dataObj) as string;
                isApplyType = true;
                
            }
            // This is null when the open parameter is not a BillOpenParameter, and then both cache
            // helpers do nothing.
            var openParam = ev.Model.OpenParameter as BillOpenParameter;

            // A cache hit returns the stored flow id even when it is empty; for example, a cached
            // "ABC" matches a current "abc".
            if (GetCacheDefaultFlowId(openParam, billTypeId, out defaultFlowId))
            {
                return defaultFlowId;
            }

            if (!string.IsNullOrWhiteSpace(defaultFlowId))
            {
                return defaultFlowId;
            }

            // 取流程
            var reader = new BusinessFlowMetadataReader(ctx);
            var businessFlowList = reader.GetBusinessFlow(formId, billTypeId, isApplyType);

            // 取第一个流程ID，
            if (businessFlowList.Count > 0)
            {
                // When several flows exist, the first one in the reader's list becomes the
                // default, and an empty list gives "".
                defaultFlowId = businessFlowList[0];
            }
            else
            {

                defaultFlowId = string.Empty;
            }

            // An empty result is cached too, so a bill type without flows is not re-read while the
            // same open parameter is in use.
            PutCacheDefaultFlowId(openParam, billTypeId, defaultFlowId);

            return defaultFlowId;
        }

        private void PutCacheDefaultFlowId(BillOpenParameter openParam, string billTypeId, string defaultFlowId)
        {
            if (openParam == null)
            {
                return;
            }

            openParam.SetCustomParameter(_cacheBillTypeIdKey, billTypeId);
            openParam.SetCustomParameter(_cacheDefaultFlowIdKey, defaultFlowId);
        }

        private bool GetCacheDefaultFlowId(BillOpenParameter openParam, string billTypeId, out string defaultFlowId)
        {
            defaultFlowId = string.Empty;
            if (openParam == null)
            {
                return false;
            }

            var billTypeIdObj = openParam.GetCustomParameter(_cacheBillTypeIdKey);
            // A hit requires a stored bill type id equal to the current one, ignoring case; when
            // no bill type field exists, both sides are "" and still match.
            if (billTypeIdObj != null && billTypeId.EqualsIgnoreCase(Convert.ToString(billTypeIdObj)))
            {
                var defalutFlowIdObj = openParam.GetCustomParameter(_cacheDefaultFlowIdKey);

                defaultFlowId = Convert.ToString(defalutFlowIdObj);
                return true;
            }

            return false;
        }
    }

}
