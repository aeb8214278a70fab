/*
 * Finishes a draw. It raises the after-convert plug-in event over the target packages and the
 * policy configuration. From the set the event returns, it takes the packages stored under the
 * target's first entity key, the same key CreateDrawTargetAction uses for the header. The data
 * entity of the first such package is output, or null when there is none.
 */
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Const;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System.Linq;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS;
using Kingdee.BOS.Core;
using Kingdee.BOS.App.Core.Query;
using Kingdee.BOS.Contracts;

namespace Kingdee.BOS.App.Core.Convertible.DefaultPolicyDraw
{
    /// <summary>
    /// 获取生成结果
    /// </summary>
    public sealed class GetDrawResultAction : ConvertLogicalUnit<DefaultConvertPolicyElement>
    {
        [InputProperty]
        public Context Context { get; set; }

        [InputProperty]
        public ExtendedDataEntitySet TargetExtendedDataEntities { get; set; }

        [InputProperty]
        public BusinessInfo SourceBusinessInfo { get; set; }

        [InputProperty]
        public BusinessInfo TargetBusinessInfo { get; set; }

        [InputProperty]
        public ConvertPlugInProxy EventProxy { get; set; }

        [OutputProperty]
        public object DrawResult { get; set; }

        /// <summary>
        /// 转换规则序号，用于调试目的
        /// </summary>
        [InputProperty]
        public int ExecSort { get; set; }
        public override void Do()
        {
            AfterConvertEventArgs _AfterConvertEventArgs = new AfterConvertEventArgs(Context, SourceBusinessInfo, TargetBusinessInfo, TargetExtendedDataEntities, Configuration);
            EventProxy.FireAfterConvert(_AfterConvertEventArgs);
            // The set held by the event args is used, so a plug-in may replace the whole package
            // set.
            ExtendedDataEntitySet _TargetExtendedDataEntities = _AfterConvertEventArgs.Result;

            // This is the key under which the header package built from TargetData was stored.
            var _Results = _TargetExtendedDataEntities.FindByEntityKey(TargetBusinessInfo.GetEntity(0).Key);
            // All header packages are unwrapped to their data entities, but only the first is
            // output; CreateDrawTargetAction adds at most one, so any others come from plug-ins.
            object[] _ResultArr = new object[_Results.Length];

            for (int i = 0; i < _ResultArr.Length; i++)
            {
                _ResultArr[i] = _Results[i].DataEntity;
            }

            // FirstOrDefault yields null when no header package exists, for example when the
            // grouped data was empty and a plug-in added none.
            DrawResult = _ResultArr.FirstOrDefault();
        }
    }
}
