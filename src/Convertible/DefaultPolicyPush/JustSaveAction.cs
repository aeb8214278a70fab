/*
 * Saves the converted result objects straight away when the operate option sets JustSave to true;
 * otherwise it does nothing. Result is passed on unchanged in either case.
 */
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.App.Core.Convertible.DefaultPolicyPush
{
    public sealed class JustSaveAction : ConvertLogicalUnit<DefaultConvertPolicyElement>
    {
        [InputProperty]
        public OperateOption Option { get; set; }
        /// <summary>
        /// 转换上下文
        /// </summary>
        [InputProperty]
        public Context Context { get; set; }
        /// <summary>
        /// 验证权限
        /// </summary>
        [InputProperty]
        public bool ValidatedPermission { get; set; }

        /// <summary>
        /// 数据集
        /// </summary>
        [InputProperty]
        [OutputProperty]
        public IEnumerable<object> Result { get; set; }

        /// <summary>
        /// 执行协议单元
        /// </summary>
        public override void Do()
        {
            // The variable defaults to false, so saving happens only when a caller sets it.
            if (Option.GetVariableValue<bool>("JustSave", false))
            {
                //数据保存逻辑
                BusinessDataService saveService = new BusinessDataService();
                // Result is turned into a DynamicObject array and saved with the convert context
                // through BusinessDataService.
                saveService.Save(Context, DataManagerUtils.ToArray<DynamicObject>(Result), null);
            }
        }
    }
}
