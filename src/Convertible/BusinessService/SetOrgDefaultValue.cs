/*
 * Push-conversion business service that reads its first parameter, splits it into ';'-separated
 * groups and splits each group on commas. It returns at once when there are no parameters.
 */
using System;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.Expression;
using Kingdee.BOS.Core.Metadata.Expression.FuncDefine;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Msg;

using Kingdee.BOS.Core.BusinessFlow.DataEntity;
using Kingdee.BOS.Core.Interaction;
using Kingdee.BOS.App.Data;


namespace Kingdee.BOS.App.Core.Convertible.BusinessService
{
    /// <summary>
    /// Only DoAction is overridden, so choosing the loop entity is left to PushFormBusinessService.
    /// </summary>
    public class SetOrgDefaultValue : PushFormBusinessService
    {
        /// <summary>
        /// 对参数配置中的字段集合进行处理
        /// </summary>
        public override void DoAction(PushBusinessServiceArgs e)
        {
            string[] paras = e.FormBusinessService.GetParameters();
            if (paras.Length <= 0)
            {
                return;
            }
            string[] mulitFormulas = paras[0].Split(';');
            foreach (string formula in mulitFormulas)
            {
                formula.Split(',');
            }
            
        }
        
    }
}
