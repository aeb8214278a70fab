/*
 * Keeps one cached function library per database and uses it to work out which fields a formula
 * expression refers to. GetFunctionLib passes through LoadFromIISCache to LoadFromCache.
 * LoadFromCache reads the library from a cache manager keyed by this class's full name and the
 * context's database id. When the entry is missing or cannot be read, it builds a fresh
 * FunctionManage from formula definition data and stores it. GetReferenceFields parses the
 * expression's variables and skips those already in the caller's list. Each remaining variable
 * either adds the fields a matching function reports or is added itself.
 */
using System;
using System.Linq;
using Kingdee.BOS.Cache;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.Expression.FuncDefine;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core
{
    public class FunctionService : IFunctionService
    {
        /// <summary>
        /// Key under which the library is stored inside the per-database cache manager.
        /// </summary>
        private readonly String cachKey = "FunctionLib";
        public FunctionManage GetFunctionLib(Context ctx)
        {
            FunctionManage functionLib = null;
            // 带IIS缓存
            functionLib = LoadFromIISCache(cachKey, ctx);
            return functionLib;
        }

        /// <summary>
        /// Adds to fieldKeys in place. A null list is replaced by a new one, and an empty or
        /// whitespace expression leaves the list unchanged.
        /// </summary>
        public void GetReferenceFields(Context ctx, BusinessInfo businessInfo, string express, ref List<string> fieldKeys)
        {
            if (fieldKeys == null)
            {
                fieldKeys = new List<string>();
            }
            if (!string.IsNullOrWhiteSpace(express))
            {
                string[] vars = CalcExprParser.GetExprVariables(express);

                // Upper-cased snapshot taken once, so the case-insensitive filter below compares
                // only against keys present before this call.
                List<string> fieldList = fieldKeys.Select(p => p.ToUpperInvariant()).ToList();
                string[] arry = vars.Where(p => !fieldList.Contains(p.ToUpperInvariant())).ToArray();
                if (arry != null && arry.Count() > 0)
                {
                    List<string> paras = null;
                    foreach (string fieldName in arry)
                    {
                        // Each variable is looked up as a function named with a BOS_ prefix, for
                        // example variable F1 becomes BOS_F1.
                        var name = String.Format("BOS_{0}", fieldName);
                        var functionBase = GetFunctionLib(ctx);
                        // paras is passed by ref and reused across iterations. Its items are added
                        // only when the lookup succeeds.
                        var refField = functionBase.TryGetFuncPreparePropertys(name, ref paras, new FuncParameter() { businessInfo=businessInfo});
                        if (refField == true)
                        {
                            if (paras != null)
                            {
                                foreach (var item in paras)
                                {
                                    // The Contains check uses the raw item, case-sensitively,
                                    // while the value added is the result of
                                    // StringUtils.GetString(item, 1, ".").
                                    if (!fieldKeys.Contains(item))
                                    {
                                        fieldKeys.Add(StringUtils.GetString(item, 1, "."));
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A variable that does not resolve to a function is treated as a field
                            // and converted the same way.
                            fieldKeys.Add(StringUtils.GetString(fieldName, 1, "."));
                        }
                    }
                }
            }
        }


        private FunctionManage LoadFromCache(String id, Context ctx)
        {
            FunctionManage fucManage = null;
            // Without a context there is no database id to key the cache, so null is returned and
            // nothing is built.
            if (ctx == null)
                return fucManage;
            IKCacheManager cacheobj = null;

            // The cache manager is scoped by this type's full name and the database id, so each
            // database holds its own library.
            cacheobj = KCacheManagerFactory.Instance.GetCacheManager(this.GetType().FullName, ctx.DBId);

            if (cacheobj != null)
            {
                try
                {
                    // A failed read is treated the same as a cache miss.
                    fucManage = cacheobj.Get<FunctionManage>(id);
                }
                catch
                {
                    // 此处报错一般是由于公式定义类型加载出现问题，清除掉错误的类型
                    // 公式定义类型如果有错误，重新加载会导致程序报错
                    // 所以此处报错情况不处理了，按正常情况继续载入就行
                    // 如果有公式类型定义出错可以通过重新减记类库或者修复重新编译解决
                    // 问题发生起因是因为动态布局为了向前兼容，取消了动态布局程序集
                    // 导致公式类型中动态布局程序集丢失加载会报错
                    fucManage = null;
                }
            }

            // A miss or failed read rebuilds the library. It is stored only when a cache manager
            // was obtained, so it is rebuilt on every call otherwise.
            if (fucManage == null)
            {
                fucManage = CreatNewFunctionManage(ctx);

                if (cacheobj != null)
                {
                    cacheobj.Set<FunctionManage>(id, fucManage);
                }
                return fucManage;
            }
            else
                return fucManage;
        }

        /// <summary>
        /// Loads the formula definitions matched by the filter and passes the ELEMENTTYPEID object
        /// of each row to FunctionManage.
        /// </summary>
        private FunctionManage CreatNewFunctionManage(Context ctx)
        {
            IViewService viewService = ServiceHelper.GetService<IViewService>();
            List<SelectorItemInfo> formulaFunctionSelector = new List<SelectorItemInfo>();
            formulaFunctionSelector.Add(new SelectorItemInfo("FELEMENTTYPEID"));
            OQLFilter filter = new OQLFilter();
            OQLFilterHeadEntityItem filterItemFormulaFunction = new OQLFilterHeadEntityItem();
            filterItemFormulaFunction.EntityKey = "BD_FormulaDefintion";
            // 公式分组中名称为“函数库”的分组 固化为：FID=1200 
            filterItemFormulaFunction.FilterString = "FID= 1200 and FELEMENTGROUPID= 24 ";
            // 这是为了移除掉部分函数无法解析的问题
            filter.Add(filterItemFormulaFunction);
            // Only FELEMENTTYPEID is selected. Each loaded row is projected to its ELEMENTTYPEID
            // DynamicObject, and a null is kept when the value is not a DynamicObject.
            DynamicObject[] elements = viewService.Load(ctx, "BD_FormulaDefinition", formulaFunctionSelector, filter).Select(p => p["ELEMENTTYPEID"] as DynamicObject).ToArray();
            return new FunctionManage(elements);
        }

        /// <summary>
        /// 从缓存加载函数库
        /// </summary>
        private FunctionManage LoadFromIISCache(String id, Context ctx)
        {
            // Delegates directly; the id is the cache key.
            return LoadFromCache(id, ctx);
        }

    }
}
