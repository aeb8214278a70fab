/*
 * Runs one target calculation for a TargetSchedule and reports it in a TargetParseRunResult.
 * ParseExecute starts timing and acts only when the calculation method is PlugIn. In that case it
 * creates the calculation plug-in, fires it through a proxy with the target information and
 * context, and saves the returned values. Any other method leaves the result unsuccessful with no
 * message. Exceptions are logged with the target id and turned into a failure message, and timing
 * stops in every case. ExecuteType must be set before ParseExecute because it is copied into the
 * result.
 */
using Kingdee.BOS.Resource;
using System;
using System.Collections.Generic;
using Kingdee.BOS.Log;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.App.Core.Warn;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Target;
using Kingdee.BOS.Core.Target.PlugIn;
using Kingdee.BOS.Core.Target.PlugIn.Args;
using Kingdee.BOS.Core.Target.Enums;
using Kingdee.BOS.BusinessEntity.Target;
using Kingdee.BOS.Core.SqlBuilder;

namespace Kingdee.BOS.App.Core.Target.Parser
{
    public class TargetParser
    {
        public TargetEnums.ExecuteType ExecuteType { get; set; }

        public Context Context { get; private set; }

        public TargetParser(Context ctx)
        {
            this.Context = ctx;
        }

        public void SetWarnExecuteType(TargetEnums.ExecuteType executeType)
        {
            ExecuteType = executeType;
        }

        public TargetParseRunResult ParseExecute(TargetSchedule targetSchedule)
        {
            TargetParseRunResult targetParseRunResult = new TargetParseRunResult();
            targetParseRunResult.TimeSpan = new TargetParseTimeSpan();
            // Starts as false so that only a completed PlugInCalculate marks success.
            targetParseRunResult.IsSuccessful = false;
            targetParseRunResult.ExecuteType = ExecuteType;
            targetParseRunResult.TimeSpan.Start();
            try
            {
                var calMethor = targetSchedule.CalMethor;
                if (calMethor == TargetEnums.TargetCalMethor.PlugIn)
                {
                    this.PlugInCalculate(targetParseRunResult, targetSchedule);
                }
            }
            catch (Exception ex)
            {
                // This catch covers plug-in creation, firing and saving, and the result keeps
                // IsSuccessful false.
                Logger.Error("BAS", string.Format("指标执行计算异常，指标ID： '{0}'.", targetSchedule.TargetId), ex);
                targetParseRunResult.Message = ResManager.LoadKDString("指标执行计算失败！", "00215132030036148", SubSystemType.BASE, new object[0]);
            }
            finally
            {
                // Stopped in finally so EndTime and LastTimeSpan are set even when the calculation
                // fails.
                targetParseRunResult.TimeSpan.Stop();
            }
            return targetParseRunResult;
        }

        private void PlugInCalculate(TargetParseRunResult runResult, TargetSchedule targetSchedule)
        {
            // The plug-in is created, wrapped in a proxy and fired, then its values are saved.
            // Success is set only after Save returns, so an exception while saving leaves the
            // result marked failed.
            AbstractTargetCalculatePlugIn targetCalculatePlugIn = CreateTargetCalculatePlugIn(targetSchedule.TargetCalPlugInModel);
            TargetInformation targetMetaData = new TargetInformation(targetSchedule);
            ExcuteTargetCalEventArgs e = new ExcuteTargetCalEventArgs(targetMetaData, Context);
            TargetCalculatePlugInProxy targetCalculatePlugInProxy = new TargetCalculatePlugInProxy(targetCalculatePlugIn);
            List<TargetValue> executeTargetResults = targetCalculatePlugInProxy.FireExcuteTargetCalculate(e);
            TargetValueSaveService targetValueSaveService = new TargetValueSaveService(this.Context);
            targetValueSaveService.Save(executeTargetResults);
            runResult.IsSuccessful = true;
            runResult.Message = ResManager.LoadKDString("指标执行计算成功！", "00215132030036149", SubSystemType.BASE, new object[0]);
        }

        /// <summary>
        /// Maps the model to a plug-in descriptor, using PluginName as both Id and ClassName. It is
        /// enabled only when IsEnable is "1". A null model passes an empty descriptor to the
        /// helper.
        /// </summary>
        private AbstractTargetCalculatePlugIn CreateTargetCalculatePlugIn(TargetCalPlugInModel targetCalPlugInModel)
        {
            Kingdee.BOS.Core.Metadata.FormElement.PlugIn plugIn = new Kingdee.BOS.Core.Metadata.FormElement.PlugIn();
            if (targetCalPlugInModel != null)
            {
                plugIn.Id = targetCalPlugInModel.PluginName;
                plugIn.ClassName = targetCalPlugInModel.PluginName;
                plugIn.PlugInType = 0;
                plugIn.OrderId = targetCalPlugInModel.Seq;
                plugIn.IsEnabled = (targetCalPlugInModel.IsEnable == "1");
            }
            AbstractTargetCalculatePlugIn abstractTargetCalculatePlugIn = TargetPlugInHelper.CreateWarnPlugIns<AbstractTargetCalculatePlugIn>(plugIn);
            // If the helper returns null, SetContext is skipped and null goes on to the proxy.
            if (abstractTargetCalculatePlugIn != null)
            {
                abstractTargetCalculatePlugIn.SetContext(this.Context);
            }
            return abstractTargetCalculatePlugIn;
        }
    }
}
