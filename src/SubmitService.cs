/*
 * Runs a submit operation on a batch of bills. It checks that the form has a header table, settles
 * which operation code to use, and confirms that the operation defines a status conversion with an
 * existing status field. The work is then passed to a Submit executor, which is initialized before
 * it is run.
 */
using System;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.StatusElement;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core
{
	/// <summary>
	/// 提交服务
	/// </summary>
	public class SubmitService : OperationService, ISubmitService
	{
		#region 接口的实现区域
		/// <summary>
		/// 业务提交接口
		/// </summary>
		/// <param name="ctx">Kingdee.BOS上下文</param>
		/// <param name="businessInfo">业务数据  元数据信息</param>
		/// <param name="Ids">单据内码</param>
		/// <param name="operationNumber">操作代码</param>
		/// <param name="option">操作选项</param>
		/// <returns></returns>
		public virtual IOperationResult Submit(Context ctx, BusinessInfo businessInfo, object[] Ids, string operationNumber, OperateOption option)
		{
			if (businessInfo == null)
			{
				throw new Kingdee.BOS.KDException("Submit", ResManager.LoadKDString("未定义业务元数据，不能进行提交。", "002002030002179", SubSystemType.BOS, new object[0]));
			}
			if (String.IsNullOrEmpty(businessInfo.GetEntity(0).TableName))
			{
				throw new Kingdee.BOS.KDException("Submit", string.Format(ResManager.LoadKDString("表单{0}未定义单据头对应的表，不能状态转换。请尝试在BOS设计器中定义表名称。", "002002030008077", SubSystemType.BOS, new object[0]), businessInfo.GetForm().Name));
			}
			// An empty code with an option present is taken from the option's workflow submit
			// setting, which can itself come back empty.
			if (option != null && ObjectUtils.IsNullOrEmptyOrWhiteSpace(operationNumber))
			{
				operationNumber = OperateOptionUtils.GetWorkflowSubmitOperation(option);
			}
			// Final fallback to the enum name; with no option and an empty code the operation
			// becomes "Submit".
			if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(operationNumber))
			{
				operationNumber = FormOperationEnum.Submit.ToString();
			}
			StatusConvertItem statusConverter = businessInfo.GetForm().GetOperation(operationNumber).Parmeter as StatusConvertItem;
			if (statusConverter == null)
			{
				throw new Kingdee.BOS.KDException("Submit", string.Format(ResManager.LoadKDString("表单{0}操作未定义状态转换项，不能进行状态转换。", "002002030002161", SubSystemType.BOS, new object[0]), businessInfo.GetForm().Name));
			}
			// The status field is looked up only to validate the metadata; the executor is not
			// given it.
			BillStatusField fieldBillStatus = (BillStatusField)businessInfo.GetField(statusConverter.ConvertStatusKey);
			if (fieldBillStatus == null)
			{
				throw new Kingdee.BOS.KDException("Submit", string.Format(ResManager.LoadKDString("表单{0}不存状态字段，不能进行状态转换。", "002002030002164", SubSystemType.BOS, new object[0]), businessInfo.GetForm().Name));
			}


			Submit submit = new Submit(ctx);
			// Initialize must run before Excute, because the executor needs the metadata,
			// operation and option in place when the ids arrive.
			submit.Initialize(businessInfo, operationNumber, option);
			return submit.Excute(Ids);
		}

		#endregion
	}
}
