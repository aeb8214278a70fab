/*
 * Saves multilingual text translations, optionally wrapped by service plugins declared on the
 * form's translate operation. It also works out which language package version applies to the
 * current user locale. Save builds plugin instances through CreateLangTextTransServicePlugIn and
 * skips plugin events entirely when none needs firing. Otherwise a before event can cancel the
 * save, and an after event sees the saved objects. GetMulLangVersion first tries a stored data
 * center version for some locales, then matches language packages from the composite package
 * tables against the installed package map.
 */
using System;
using System.Data;

using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts.Language;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Language;
using Kingdee.BOS.Core.Language.PlugIn;
using Kingdee.BOS.Core.Language.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.Operation;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using Kingdee.BOS;
using Kingdee.BOS.Orm;


namespace Kingdee.BOS.App.Core.Language
{
    public class LangTextTranslateService : ILangTextTranslateService
    {
        public IOperationResult Save(Context ctx, BusinessInfo info, DynamicObject[] dataObjects, OperateOption option = null)
        {
            // The result always wraps the incoming objects; the objects returned by the save are
            // only passed to the after event.
            var result = new OperationResult(dataObjects);
            //初始化动态插件代理
            var pluginProxy = new LangTextTransServiceProxy();
            //根据元数据中的插件执行
            var form = info.GetForm();
            //表单操作
            var formOperation = form.FormOperations.FirstOrDefault(w => (w.OperationId ==
                FormOperation.Operation_LangTextTranslate));
            if (formOperation != null)
            {
                //服务插件
                var parmeter = formOperation.Parmeter as LangTextTranslateParameter;
                if (parmeter != null && !parmeter.ServicePlugins.IsEmpty())
                {
                    foreach (var plug in parmeter.ServicePlugins)
                    {
                        if (plug.IsEnabled)
                        {
                            var instance = this.CreateLangTextTransServicePlugIn(plug, ctx, info, option);
                            // A null instance means creation failed, and that plugin is silently
                            // left out.
                            if (instance != null) pluginProxy.RegisterPlugIn(instance);
                        }
                    }
                }
            }

            var saveService = new SaveService();
            // With no active plugin, neither event fires and the standard save runs straight away.
            if (!pluginProxy.NeedFireAction)
            {
                //无处理插件，直接调用单据标准保存服务处理
                saveService.Save(ctx, dataObjects);
                return result;
            }

            //处理前事件
            var beginArgs = new BeforeTransEventArgs();
            beginArgs.DataObjects = dataObjects;
            pluginProxy.FireBeforeTrans(beginArgs);
            if (beginArgs.Cancel)
            {
                //取消
                var message = string.IsNullOrWhiteSpace(beginArgs.CancelMessage) ?
                    ResManager.LoadKDString("用户插件取消!", "002002030026615", SubSystemType.WEB) : beginArgs.CancelMessage;
                // The cancel error is keyed by the first object's Id, and no save happens. The
                // caller therefore gets a result with one Exception-level validation error instead
                // of a thrown exception.
                var id = dataObjects.First()["Id"].ToString();
                result.ValidationErrors.Add(new ValidationErrorInfo(
                    "Cancel", id, 0, 0, id, message, message, ErrorLevel.Exception));
            }
            else
            {
                //调用标准处理服务
                var validObjects = saveService.Save(ctx, dataObjects);
                //处理后事件
                var endArgs = new AfterTransEventArgs();
                endArgs.DataObjects = validObjects;
                pluginProxy.FireAfterTrans(endArgs);
            }
            return result;
        }

        public ILangTextTransServicePlugIn CreateLangTextTransServicePlugIn(PlugIn plugin, Context ctx, BusinessInfo info, OperateOption option)
        {
            try
            {
                // Any failure in the type lookup, in the cast to
                // AbstractLangTextTransServicePlugIn or in the SetContext call falls into the
                // catch and returns null.
                var pluginType = TypesContainer.GetOrRegister(plugin.ClassName);
                var plugInInstance = (AbstractLangTextTransServicePlugIn)System.Activator.CreateInstance(pluginType);
                // SetContext is non-public on the base class, so it is found by reflection and
                // given ctx, info and option in that order.
                var setContextMethod = typeof(AbstractLangTextTransServicePlugIn).GetMethod("SetContext",
                    BindingFlags.Instance | BindingFlags.NonPublic);
                if (setContextMethod != null)
                {
                    setContextMethod.Invoke(plugInInstance, new object[] { ctx, info, option });
                }
                return plugInInstance;
            }
            catch
            {
                return null;
            }
        }

        public string GetMulLangVersion(Context dbCtx, Context mcCtx, Dictionary<string, Version> installPkgs)
        {
            string versionName = "";
            int currentLangId = dbCtx.UserLocale.LCID;
            // This locale returns the empty string at once, without any query.
            if (currentLangId.Equals(2052))
            {
                //2052，不需要获取与数据中心版本相关的版本包
                return versionName;
            }
            else if (currentLangId == 1033 || currentLangId == 3076)
            {
                //繁体、英文获取最新的与数据中心版本相同的安装包
                var sbSql = new StringBuilder("SELECT T.FPKGID,TL.FDESCRIPTION FROM T_BOS_INSTALLEDPACKAGE T LEFT JOIN T_BOS_INSTALLEDPACKAGE_L TL ON TL.FPKGID = T.FPKGID ");
                sbSql.Append("AND TL.FLOCALEID=2052 where t.FPKGID=@FPKGID");
                // The package Id is the fixed prefix plus the locale number; for example, locale
                // 1033 looks up K3Cloud_DC_VERSION_1033 and returns its description if that is
                // non-empty. An empty or missing row falls through to the package matching below,
                // as do all other locales.
                SqlParam param = new SqlParam("@FPKGID", System.Data.DbType.AnsiString, "K3Cloud_DC_VERSION_" + currentLangId.ToString());
                using (var iReader = DBUtils.ExecuteReader(dbCtx, sbSql.ToString(), param))
                {
                    if (iReader != null && iReader.Read())
                    {
                        var value = DBReaderUtils.GetString(iReader, "FDESCRIPTION");
                        if (!string.IsNullOrEmpty(value))
                        {
                            return value;
                        }
                    }
                }
            }
            //1、与当前数据中心匹配的【实装安装包】匹配的语言包列表 
            var installedList = installPkgs.Select(item => new { item.Key, item.Value }).ToList();

            //1. 查询复合包中的语言包信息
            string fromClausePart = "From T_BOS_PACKAGE p inner join T_BOS_COMPOSITEPACKAGE cp on cp.FCPID = p.FPKGID and p.FPKGTYPE='2' and cp.FCPTYPE = 'LanguagePackage'";
            // The queries from here on use mcCtx, while the version lookup above used dbCtx.
            DynamicObjectCollection allowInstalledLPs = DBUtils.ExecuteDynamicObject(mcCtx, $"Select p.FPKGID {fromClausePart}");

            // 2. 最终能出的Payload里面的包
            IEnumerable<string> allowInstalledPkIds = allowInstalledLPs.Where(t => installPkgs.ContainsKey(t["FPKGID"].ToString()))
                .Select(item => item["FPKGID"].ToString());
            //2、支持的语言包列表，
            var pkgIds = installPkgs.IsEmpty() ? new List<string> { "0" } : allowInstalledPkIds.ToList();
            // Keeps the IN list from being empty when none of the allowed packages is installed,
            // so the SQL stays valid.
            if (pkgIds.Count == 0)
            {
                pkgIds.Add("");
            }
            var pkgParamNames = new List<string>();
            var pkgParams = new List<SqlParam>();
            // Creates one named parameter per package Id (@FPKGID0, @FPKGID1 and so on), and these
            // are joined into the IN clause.
            for (int index = 0; index < pkgIds.Count; index++)
            {
                string paramName = "@FPKGID" + index.ToString();
                pkgParamNames.Add(paramName);
                pkgParams.Add(new SqlParam(paramName, System.Data.DbType.AnsiString, pkgIds[index]));
            }
            string stringSql = string.Format("select cp.FLOCALEID,p.FPKGID,pl.FName,p.FVERSION,p.FDEPLOYTYPE {0} left join T_BOS_PACKAGE_L pl on p.FPKGID=pl.FPKGID and pl.FLOCALEID='{1}' where p.FPKGID in ({2})", fromClausePart, 2052, string.Join(",", pkgParamNames));
            var supportList = DBUtils.ExecuteDynamicObject(mcCtx, stringSql, null, null, CommandType.Text, pkgParams.ToArray());
            //3、1 和 2进行匹配获取最新版本
            versionName = supportList
                        .Join(installedList, (item) => item["FPKGID"].ToString(), (installed) => installed.Key, (item, installed) => new { item, installed })
                        .Where(a => currentLangId.ToString().Equals(a.item["FLOCALEID"].ToString()))
                        .Select(a => a.installed.Value.ToString())
                        .FirstOrDefault();
            return versionName;
        }
    }
}
