// Stand-in for the platform's Kingdee.BOS.Contracts.ServiceFactory: resolves a contract to the class of
// Kingdee.BOS.App.Core that implements it, found by a scan of that assembly, else to the platform's own service here.
namespace Kingdee.BOS.Contracts
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using Kingdee.BOS.Contracts.Messages;
    using Kingdee.BOS.Contracts.YunzhijiaAccess;
    using Kingdee.BOS.MessageCenter.Contracts;

    public static class ServiceFactory
    {
        private static Dictionary<Type, Type> implementations;

        private static Type GetImplementation(Type contract)
        {
            if (implementations == null)
            {
                var map = new Dictionary<Type, Type>();
                AddImplementations(map, Assembly.Load("Kingdee.BOS.App.Core"));
                // The platform's own services, which no class of the library implements, come from this assembly.
                var platform = new Dictionary<Type, Type>();
                AddImplementations(platform, typeof(ServiceFactory).Assembly);
                foreach (var pair in platform.Where(p => !map.ContainsKey(p.Key)))
                {
                    map[pair.Key] = pair.Value;
                }
                implementations = map;
            }
            Type impl;
            if (!implementations.TryGetValue(contract, out impl))
            {
                throw new NotSupportedException("stand-in: no class of Kingdee.BOS.App.Core or of the platform implements " + contract.FullName);
            }
            return impl;
        }

        // A class named as the contract without its "I" wins over other implementations.
        private static void AddImplementations(Dictionary<Type, Type> map, Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }
            foreach (var t in types.Where(t => t.IsClass && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                .OrderBy(t => t.FullName, StringComparer.Ordinal))
            {
                foreach (var i in t.GetInterfaces())
                {
                    if (!map.ContainsKey(i) || i.Name == "I" + t.Name)
                    {
                        map[i] = t;
                    }
                }
            }
        }

        public static T GetService<T>(Context ctx)
        {
            return (T)Activator.CreateInstance(GetImplementation(typeof(T)));
        }

        public static void CloseService(object service)
        {
            var disposable = service as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }

        public static IBasePlatService GetBasePlatService(Context ctx)
        {
            return GetService<IBasePlatService>(ctx);
        }

        public static IBusinessDataService GetBusinessDataService(Context ctx)
        {
            return GetService<IBusinessDataService>(ctx);
        }

        public static IDBService GetDBService(Context ctx)
        {
            return GetService<IDBService>(ctx);
        }

        public static IDCNewService GetDCNewService(string dbId)
        {
            return GetService<IDCNewService>(null);
        }

        public static IDataCenterService GetDataCenterService(Context ctx)
        {
            return GetService<IDataCenterService>(ctx);
        }

        public static IDataCenterService GetDataCenterService(string dbId)
        {
            return GetService<IDataCenterService>(null);
        }

        public static IYZJUnifiedProcessService GetIYZJUnifiedProcessService(Context ctx)
        {
            return GetService<IYZJUnifiedProcessService>(ctx);
        }

        public static ILicenseService GetLicenseService(string dbId)
        {
            return GetService<ILicenseService>(null);
        }

        public static ILogService GetLogService(Context ctx)
        {
            return GetService<ILogService>(ctx);
        }

        public static IMessageSendService GetMessageSendService(Context ctx)
        {
            return GetService<IMessageSendService>(ctx);
        }

        public static IMetaDataService GetMetaDataService(Context ctx)
        {
            return GetService<IMetaDataService>(ctx);
        }

        public static IPasswordPolicyService GetPasswordPolicyService(Context ctx)
        {
            return GetService<IPasswordPolicyService>(ctx);
        }

        public static IPermissionInnerService GetPermissionInnerService(Context ctx)
        {
            return GetService<IPermissionInnerService>(ctx);
        }

        public static IPermissionService GetPermissionService(Context ctx)
        {
            return GetService<IPermissionService>(ctx);
        }

        public static IPrintService GetPrintService(Context ctx)
        {
            return GetService<IPrintService>(ctx);
        }

        public static IPublicAccountService GetPublicAccountService(Context ctx)
        {
            return GetService<IPublicAccountService>(ctx);
        }

        public static ISQLReportService GetSQLReportService(Context ctx)
        {
            return GetService<ISQLReportService>(ctx);
        }

        public static ISaveService GetSaveService(Context ctx)
        {
            return GetService<ISaveService>(ctx);
        }

        public static IScheduleBusinessService GetScheduleBusinessService(Context ctx)
        {
            return GetService<IScheduleBusinessService>(ctx);
        }

        public static ISetStatusService GetSetStatusService(Context ctx)
        {
            return GetService<ISetStatusService>(ctx);
        }

        public static ISubmitService GetSubmitService(Context ctx)
        {
            return GetService<ISubmitService>(ctx);
        }

        public static ISystemParameterService GetSystemParameterService(Context ctx)
        {
            return GetService<ISystemParameterService>(ctx);
        }

        public static ITimeService GetTimeService(Context ctx)
        {
            return GetService<ITimeService>(ctx);
        }

        public static IUserParameterService GetUserParameterService(Context ctx)
        {
            return GetService<IUserParameterService>(ctx);
        }

        public static IUserService GetUserService(Context ctx)
        {
            return GetService<IUserService>(ctx);
        }

        public static IUserXunTongService GetUserXunTongService(Context ctx)
        {
            return GetService<IUserXunTongService>(ctx);
        }

        public static IViewService GetViewService(Context ctx)
        {
            return GetService<IViewService>(ctx);
        }

        public static IXunTongService GetXunTongService(Context ctx)
        {
            return GetService<IXunTongService>(ctx);
        }

        public static IYunZhiJiaAccessService GetYunZhiJiaAccessService(Context ctx)
        {
            return GetService<IYunZhiJiaAccessService>(ctx);
        }

        public static IYunZhiJiaService GetYunZhiJiaService(Context ctx)
        {
            return GetService<IYunZhiJiaService>(ctx);
        }
    }
}
