/*
 * Sends load and save requests for deploy metadata to an implementation chosen by model type.
 * Write-back rules go to DeployWriteBackRuleMetaImplement and convert rules to
 * DeployConvertRuleMetaImplement. A new implementation is created for every call, so no state
 * carries over between calls. Any other model type raises NotImplementedException.
 */
#pragma warning disable 1591
using System;
using Kingdee.BOS.App.Core.Meta;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Deploy;

namespace Kingdee.BOS.App.Core.Deploy
{
	/// <summary>
	/// 部署和加载业务对象元数据服务
	/// </summary>
	public class DeployMetaService : IDeployMetaService
	{
		/// <summary>
		/// 加载指定ID的元数据
		/// </summary>
		/// <param name="ctx">会话信息</param>
		/// <param name="modelTypeId">单据ID</param>
		/// <param name="formId">表单ID</param>
		/// <returns></returns>
		public AbstractDeployMetaInfo Load(Context ctx, int modelTypeId, string formId)
		{
			DeployMetaImplement implement = CreateDeployMetaService(modelTypeId);
			return implement.Load(ctx, formId);
		}

		/// <summary>
		/// 保存业务对象
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="deployMetaInfo"></param>
		public void Save(Context ctx, AbstractDeployMetaInfo deployMetaInfo)
		{
			// The implementation is chosen from the info's own ModelTypeId, so that value must
			// match the info's concrete type.
			DeployMetaImplement implement = CreateDeployMetaService(deployMetaInfo.ModelTypeId);
            implement.Save(ctx, deployMetaInfo);
		}

		private static DeployMetaImplement CreateDeployMetaService(int modelTypeId)
		{
            if (modelTypeId == (int)Enu_ModelType.WriteBack_model)
            {
                return new DeployWriteBackRuleMetaImplement();
            }
            if (modelTypeId == (int)Enu_ModelType.Convertrule_model)
            {
                return new DeployConvertRuleMetaImplement();
            }
            throw new NotImplementedException();
		}

        
	}
}
