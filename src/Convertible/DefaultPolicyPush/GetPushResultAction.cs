/*
 * Produces the final push result. It fires the AfterConvert plug-in event with the target entity
 * set and the policy configuration, then returns the data entity of each head-level wrapper in the
 * set the event leaves. The order of the results follows the order those head wrappers have in
 * that set.
 */
using Kingdee.BOS;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args;
using Kingdee.BOS.Orm.DataEntity;
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.Convertible.DefaultPolicyPush
{
    /// <summary>
	/// 获取最终转换结果
	/// </summary>
	public sealed class GetPushResultAction : ConvertLogicalUnit<DefaultConvertPolicyElement>
    {
        /// <summary>
        /// 转换的上下文
        /// </summary>
        [InputProperty]
        public Kingdee.BOS.Context Context
        {
            get;
            set;
        }

        /// <summary>
        /// 来源业务定义
        /// </summary>
        [InputProperty]
        public BusinessInfo SourceBusinessInfo
        {
            get;
            set;
        }

        /// <summary>
        /// 目标数据扩展组
        /// </summary>
        [InputProperty]
        public ExtendedDataEntitySet TargetExtendedDataEntities
        {
            get;
            set;
        }

        /// <summary>
        /// 目标业务定义
        /// </summary>
        [InputProperty]
        public BusinessInfo TargetBusinessInfo
        {
            get;
            set;
        }

        /// <summary>
        /// 转换结果
        /// </summary>
        [OutputProperty]
        public IEnumerable<Object> PushResult
        {
            get;
            set;
        }
        
        /// <summary>
        /// 转换事件代理
        /// </summary>
        [InputProperty]
        public ConvertPlugInProxy EventProxy { get; set; }

        /// <summary>
        /// 执行顺序
        /// </summary>
        [InputProperty]
        public int ExecSort { get; set; }

        /// <summary>
        /// 引用获取最终结果
        /// </summary>
        public override void Do()
        {
            // The args carry source and target business info, the target set and the convert
            // policy configuration for plug-ins to use.
            AfterConvertEventArgs args = new AfterConvertEventArgs(this.Context, this.SourceBusinessInfo, this.TargetBusinessInfo, this.TargetExtendedDataEntities, base.Configuration);
            this.EventProxy.FireAfterConvert(args);
            // Heads are read from args.Result, so a set changed or replaced by a plug-in decides
            // the outcome. Entity 0 is the head key under which CreateTargetAction registered the
            // bills.
            ExtendedDataEntity[] headEntities = args.Result.FindByEntityKey(this.TargetBusinessInfo.GetEntity(0).Key);
            // There is one result per head wrapper; with no heads the result is an empty array,
            // not null.
            object[] pushResult = new object[headEntities.Length];
            for (int i = 0; i < pushResult.Length; i++)
            {
                pushResult[i] = headEntities[i].DataEntity;
            }
            this.PushResult = pushResult;
        }
    }
}
