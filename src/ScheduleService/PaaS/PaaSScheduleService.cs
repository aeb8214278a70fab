/*
 * Discovers and runs scheduled jobs for the platform. Provider classes named by type-name strings
 * are created by reflection to list or initialize their schedules. RunSchedule starts a background
 * task that restores the caller's HTTP context, APM config and culture, then hands the schedule to
 * a ScheduleService or WarnScheduleService chosen by the schedule's runtime type. Warning
 * schedules run only on demo products or when the BWFeatureRule feature check passes.
 */
using Kingdee.BOS.Core;
using Kingdee.BOS.Log;
using Kingdee.BOS.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using System.Web;
using Kingdee.BOS.ProductModel;
using Kingdee.BOS.VerificationHelper.Verifiers;
using Kingdee.BOS.Util;
using Kingdee.BOS.App.Core.Warn;
using Kingdee.BOS.Apm;

namespace Kingdee.BOS.App.Core.ScheduleService.PaaS
{
    public class PaaSScheduleService : IPaaSScheduleService
    {
        public IList<Schedule> GetAllScheduleList(Context ctx, List<string> lstProvider)
        {
            List<Schedule> lstSchedules = new List<Schedule>();
            foreach (string serviceClass in lstProvider)
            {
                // Each entry must be a type name that Type.GetType can resolve and that implements
                // IScheduleBusinessService; an unresolved name gives null, and the creation then
                // throws, ending the loop.
                IScheduleBusinessService service = (IScheduleBusinessService)Activator.CreateInstance(Type.GetType(serviceClass));
                lstSchedules.AddRange(service.GetAllScheduleList(ctx));
            }
            return lstSchedules;
        }

        public void RunSchedule(Context ctx, Schedule schedule)
        {
            // HttpContext.Current and ApmConfig are read here on the calling thread because the
            // task body runs on another thread, where it restores both.
            HttpContext curHttpContext = HttpContext.Current;
            ApmConfig apmConfig = ApmConfig.Config;
            Task task = new Task(() =>
            {
                // 保证子线程中可以取到ApmConfig访问
                ApmConfig.Config = apmConfig;
                this.RunScheduleInBack(ctx, schedule, curHttpContext);
            });
            // The method returns as soon as the task starts; failures never reach the caller and
            // are only logged by the continuation.
            task.Start();
            // Only runs when the task faults; each aggregated exception's inner exception is
            // logged, or the exception itself when it has no inner exception.
            task.ContinueWith(task1 =>
            {
                if (task1.Exception == null || task1.Exception.InnerExceptions == null)
                {
                    return;
                }
                foreach (Exception innerException in task1.Exception.InnerExceptions)
                {
                    Logger.Error("K3CloudJob", "RunScheduleContinueWith", innerException.InnerException ?? innerException);
                }
            }, TaskContinuationOptions.OnlyOnFaulted);
        }
        /// <summary>
        /// 运层计划任务
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="schedule"></param>
        private void RunScheduleInBack(Context ctx, Schedule schedule, HttpContext curHttpContext)
        {
            HttpContext.Current = curHttpContext;

            this.SetThreadCultureInfo(ctx);

            ScheduleService planService = null;
            // Dispatch uses the schedule's runtime type name, upper-cased, so only that exact
            // warn-schedule type gets the warning service and any other type falls to the default.
            switch (schedule.GetType().FullName.ToUpperInvariant())
            {
                case "KINGDEE.BOS.CORE.WARN.WARNSCHEDULE":
                    planService = new WarnScheduleService();
                    // A warning schedule that fails the product and feature check returns before
                    // RunSchedule, so it does nothing at all.
                    if (!this.IsRunWarnSchedule(ctx))
                        return;
                    break;
                default:
                    planService = new ScheduleService();
                    break;
            }
            planService.RunSchedule(ctx, schedule);
        }

        public void InitSchedule(Context ctx, List<string> serviceClasses)
        {
            foreach (string serviceClass in serviceClasses)
            {
                // Same reflection rule as GetAllScheduleList, except that each provider is asked
                // to initialize instead of listing schedules.
                IScheduleBusinessService service = (IScheduleBusinessService)Activator.CreateInstance(Type.GetType(serviceClass));
                service.Initialize(ctx);
            }
        }

        public void UpdateAutoRecoverSchedules(Context ctx)
        {
            ScheduleService scheduleService = new ScheduleService();
            scheduleService.UpdateAutoRecoverSchedules(ctx);
        }

        private void SetThreadCultureInfo(Context ctx)
        {
            // Culture comes from the user's locale; without one, the first system language is
            // used, and with no system languages it stays 2052.
            int lcid = 2052;
            if (ctx.UserLocale == null)
            {
                if (ctx.SysLanguageIds != null && ctx.SysLanguageIds.Count > 0)
                {
                    lcid = ctx.SysLanguageIds.First<int>();
                }
            }
            else
            {
                lcid = ctx.UserLocale.LCID;
            }
            Thread.CurrentThread.CurrentCulture = CultureInfoUtils.GetCulture(lcid);
        }

        private bool IsRunWarnSchedule(Context ctx)
        {
            bool flag = true;
            IDataCenterService service = ServiceHelper.GetService<IDataCenterService>();
            KDProduct productModel = service.GetProductModel(ctx);
            // Demo versions skip the feature check and always run warning schedules.
            if (!productModel.BOS.IsDemoVersion)
            {
                List<string> bLLFeatureIds = new List<string> { "BWFeatureRule" };
                Dictionary<string, bool> features = FeatureVerifier.CheckFeatures(ctx, bLLFeatureIds);
                bool featureValid = false;
                // An empty result leaves featureValid false, so the warning schedule is skipped,
                // as it is when the feature check returns false.
                if (features.Count > 0)
                    featureValid = features["BWFeatureRule"];
                
                if (!featureValid)
                {
                    flag = false;
                }
            }
            return flag;
        }
    }
}
