/*
 * Brings the warn-object registry (BAS_WarnObject) into line with object-type metadata. Start
 * loads the filtered object types and all existing warn objects in one pass. For each type it
 * either creates a missing warn object, or deletes and recreates one whose FModifyDate is older
 * than the type's T_META_OBJECTTYPE modify date. CreateWarnObjFromMeta builds the record only when
 * the type's metadata starts with a WarnForm that has a data source, first calling GetPluginIdStr
 * to save plug-in registrations and collect their ids. Every step uses the Context given to the
 * constructor, and any exception ends the whole run in Start's catch.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Core.DefaultValueService;
using Kingdee.BOS.App.Core.PlugInProxy;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;


namespace Kingdee.BOS.App.Core.Warn.Task
{
    public class WarnObjectSyncTask
    {
        public Context Context { get; set; }

        /// <summary>
        /// The Context set here is used for every metadata load, view load, save and SQL call in
        /// the class.
        /// </summary>
        public WarnObjectSyncTask(Context ctx)
        {
            Context = ctx;
        }

        public void Start(object[] args)
        {
            // Declared outside the try so the catch can log which object code was in progress; it
            // stays empty if loading fails before the loop starts.
            string warnObject=string.Empty;
            try
            {
                Logger.Info("BAS", "WarnObjectSyncTask同步监控对象服务启动.");
                OQLFilter filterObjTy = new OQLFilter();
                // Keeps object types of one model type whose FDevType is not 2 and whose subsystem
                // is not 'DEMO'; the model type id is filled in by string.Format on the next line.
                const string objTypeStrFilter = @"FModelTypeId={0} and FDevType<>2 and FSUBSYSID!='DEMO'";
                string objTypeFilter = string.Format(objTypeStrFilter, 1300) ;
                filterObjTy.Add(new OQLFilterHeadEntityItem()
                {
                    EntityKey = "FBillHead",
                    FilterString = objTypeFilter
                });
                DynamicObject[] dyObjs = ServiceFactory.GetViewService(Context).Load(Context, "BOS_ObjectType", null, filterObjTy);
                // An empty filter string loads every warn object at once, so the loop matches in
                // memory instead of querying once per type.
                OQLFilter filterWarnObj = new OQLFilter();
                filterWarnObj.Add(new OQLFilterHeadEntityItem()
                {
                    EntityKey = "FBillHead",
                    FilterString =string.Empty
                });
                DynamicObject[] warnObjs = ServiceFactory.GetViewService(Context).Load(Context, "BAS_WarnObject", null, filterWarnObj);
                // With no object types there is nothing to sync, and no database writes happen.
                if (dyObjs!=null && dyObjs.Length>0)
                {
                
                    foreach (DynamicObject objtype in dyObjs)
                    {
                        warnObject = ObjectUtils.GetString(objtype["Id"]);
                        // Matches the warn object's FNumber to the object type Id as exact,
                        // case-sensitive strings; when numbers repeat, the first match wins.
                        var warnobj= warnObjs.FirstOrDefault(x => ObjectUtils.GetString(x["FNumber"]) == warnObject);
                        if (warnobj == null)
                        {
                            // A type with no warn object yet is created at once and skips the date
                            // comparison.
                            CreateWarnObjFromMeta(warnObject, objtype);
                            continue;
                        }

                        // DateTime.Parse uses the current culture and throws on an empty or
                        // unparsable date, which ends the whole sync through the catch below.
                        DateTime warnmodifytime = DateTime.Parse(ObjectUtils.GetString(warnobj["FModifyDate"]));
                        string metaModifytimeSql = "SELECT FMODIFYDATE FROM T_META_OBJECTTYPE WHERE FID=@FID";
                        // Starts equal to the warn object's date, so if the metadata row is
                        // missing the comparison below is false and nothing is rebuilt.
                        var metamodifytime = warnmodifytime;
                        using (IDataReader reader = DBUtils.ExecuteReader(Context, metaModifytimeSql, new List<SqlParam>()
                        {
                            new SqlParam("@FID", KDDbType.String, warnObject)
                        }))
                        {
                            // If several rows come back, the last one read wins.
                            while (reader.Read())
                            {
                                metamodifytime = DateTime.Parse(DBReaderUtils.GetString(reader, "FMODIFYDATE"));
                            }
                        }
                        // Rebuilds only when the metadata is strictly newer; equal times leave the
                        // existing record untouched.
                        if (metamodifytime > warnmodifytime)
                        {
                            //修改时间比当前监控对象的修改时间更改，删除监控对象，再从元数据中创建一个监控对象
                            string escapedWarnObject = warnObject.Replace("'", "''");
                            List<String> sql = new List<string>();
                            // Localized child rows go first, picking their FIDs through the parent
                            // table while those parent rows still exist; plug-in rows are removed
                            // before the warn object rows.
                            sql.Add($@"DELETE FROM T_BAS_WARNOBJPLUGIN_L WHERE FID IN (SELECT FID FROM T_BAS_WARNOBJPLUGIN WHERE FWARNOBJECT='{escapedWarnObject}')");
                            sql.Add($@"DELETE FROM T_BAS_WARNOBJPLUGIN WHERE FWARNOBJECT='{escapedWarnObject}'");
                            sql.Add($@"DELETE FROM T_BAS_WARNOBJECT_L WHERE FID IN (SELECT FID FROM T_BAS_WARNOBJECT WHERE FNUMBER='{escapedWarnObject}')");
                            sql.Add($@"DELETE FROM T_BAS_WARNOBJECT WHERE FNUMBER='{escapedWarnObject}'");
                            // The deletes run as one batch before CreateWarnObjFromMeta, so the
                            // old rows, including plug-in rows keyed by FWARNOBJECT, are gone
                            // before new ones are saved.
                            DBUtils.ExecuteBatch(Context, sql, 50);
                            CreateWarnObjFromMeta(warnObject, objtype);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // One failure stops the remaining types; warnObject names the code that was being
                // processed.
                Logger.Error("BAS", $"同步监控对象失败:监控对象编码-{warnObject}", ex);
            }
        }

        /// <summary>
        /// Saves nothing unless the metadata's first element is a WarnForm with a data source;
        /// otherwise it saves the plug-in registrations first, then one warn-object record with
        /// audit fields filled in.
        /// </summary>
        private void CreateWarnObjFromMeta(string warnObject,DynamicObject metaObj)
        {
            FormMetadata meta = (FormMetadata)ServiceFactory.GetMetaDataService(Context).Load(Context, warnObject);
            // Only the first element is checked, so a WarnForm at any other position is ignored.
            if (meta.BusinessInfo != null && meta.BusinessInfo.Elements.Count > 0 && meta.BusinessInfo.Elements[0] is WarnForm)
            {
                WarnForm warnForm = (meta.BusinessInfo.Elements[0] as WarnForm);
                IMetaDataService metaDataSvc = ServiceHelper.GetService<IMetaDataService>();
                AbstractBusinessMetadata abmodel = metaDataSvc.Load(this.Context, "BAS_WarnObject");
                IDefaultValueCalculator calculator = new DefaultValueCalculator();
                ISaveService saveService = ServiceHelper.GetService<ISaveService>();
                if (string.IsNullOrWhiteSpace(warnForm.DataSourceId))
                {
                    Logger.Info("BAS", $"WarnObjectSyncTask同步监控对象-{warnObject}的数据源为空");
                    return;
                }
                // Plug-in rows are saved after the data source check, so an object that gets no
                // registry entry leaves no plug-in rows behind. Type codes: 0 app, 1 message, 2
                // solution-edit.
                string plugidStrApp = GetPluginIdStr(warnForm.WarnAppPlugins, warnObject, "0");
                string plugidStrMsg = GetPluginIdStr(warnForm.WarnMsgPlugins, warnObject, "1");
                string plugidStrControl = GetPluginIdStr(warnForm.WarnSolutionEditPlugins, warnObject, "2");  
                // The data source's own metadata supplies the model sub-type stored as
                // FModelTypeId.
                FormMetadata dataSourceMeta = (FormMetadata)ServiceFactory.GetMetaDataService(Context).Load(Context, warnForm.DataSourceId);
                using (DynamicFormModelProxy proxy = DynamicFormModelHelper.CreateModelProxy(Context, abmodel.BusinessInfo, calculator))
                {
                    // CreateNewData gives a fresh record with calculator defaults, which the
                    // SetValue calls below then overwrite.
                    proxy.CreateNewData();
                    proxy.SetValue("FNumber", warnForm.Id);
                    proxy.SetValue("FName", warnForm.Name);
                    proxy.SetValue("FDataSourceid", warnForm.DataSourceId);
                    proxy.SetValue("FSubSysid", warnForm.SubsysId);
                    proxy.SetValue("FModelTypeId", ObjectUtils.GetString(dataSourceMeta.ModelTypeSubId));
                    if (warnForm.ConditionForm != null) proxy.SetValue("FConditionForm", warnForm.ConditionForm);
                    // Dates are written as 'yyyy-MM-dd HH:mm:ss' strings from local time; Start
                    // later reads FModifyDate back with DateTime.Parse to compare it with the
                    // metadata date.
                    proxy.SetValue("FCreateDate",DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    proxy.SetValue("FModifyDate",DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    ConvertService convert = new ConvertService();
                    // Packages that IsKingdeeIsv accepts get a fixed supplier name and the
                    // system-preset flag; any other package takes the ISV name from the loaded
                    // metadata.
                    bool isKingdeeIsv= convert.IsKingdeeIsv(Context, ObjectUtils.GetString(metaObj["PackageId"]));
                    if (!isKingdeeIsv)
                    {
                        proxy.SetValue("FSupplierName", meta.ISV.Name);
                    }
                    else
                    {
                        proxy.SetValue("FSupplierName", "Kingdee");
                        proxy.SetValue("FIsSysPreset", true);
                    }
                    proxy.SetValue("FAppPluginid", plugidStrApp);
                    proxy.SetValue("FMsgPluginid", plugidStrMsg);
                    proxy.SetValue("FControlPluginid", plugidStrControl);
                    if(StringUtils.EqualsIgnoreCase(ObjectUtils.GetString(metaObj["DevType"]), "2"))
                    {
                        proxy.SetValue("FIsExpand",true);
                    }
                    // Creator, modifier and auditor are all the administrator, and status "C" is
                    // saved together with an audit date set here.
                    proxy.SetValue("FCreatorId", FormConst.AdministratorID);
                    proxy.SetValue("FModifierId", FormConst.AdministratorID);
                    proxy.SetValue("FAuditorID", FormConst.AdministratorID);
                    proxy.SetValue("FDocumentStatus","C");
                    proxy.SetValue("FAuditDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    var data = new DynamicObject[] { proxy.DataObject };
                    // Only the first validation error is logged; the save is not retried, and
                    // Start moves on to the next type.
                    IOperationResult opResult = saveService.Save(Context, abmodel.BusinessInfo, data);
                    if (opResult.ValidationErrors.Count > 0)
                    {
                        Logger.Info("BAS",$"同步监控对象校验失败:{opResult.ValidationErrors[0].Message}");
                    }
                }
            }
        }

        /// <summary>
        /// Saves one BAS_WarnObjRegPlugin record per plug-in, holding its order, enabled flag,
        /// owning object and type code, and returns the saved ids joined by commas (ids 101 and 102
        /// give "101,102"). A null or empty list returns an empty string without loading metadata.
        /// A plug-in whose save fails is left out of the result and not logged.
        /// </summary>
        public string GetPluginIdStr(List<PlugIn> pluginList,string warnObject,string type)
        {
            if (pluginList == null || pluginList.Count <= 0)
            {
                return string.Empty;
            }
            IMetaDataService metaDataSvc = ServiceHelper.GetService<IMetaDataService>();
            AbstractBusinessMetadata abmodel = metaDataSvc.Load(this.Context, "BAS_WarnObjRegPlugin");
            IDefaultValueCalculator calculator = new DefaultValueCalculator();
            ISaveService saveService = ServiceHelper.GetService<ISaveService>();
            IDBService dbSvc = ServiceHelper.GetService<IDBService>();
            var plugInList = pluginList;
            List<string> pluginIdList=new List<string>();
            string pluginIdStr = string.Empty;
            foreach (var plugin in plugInList)
            {
                // A new proxy per plug-in keeps each record separate; it is disposed after its own
                // save.
                using (DynamicFormModelProxy proxy = DynamicFormModelHelper.CreateModelProxy(Context, abmodel.BusinessInfo, calculator))
                {
                    proxy.CreateNewData();
                    proxy.SetValue("FPluginName", plugin.Id);
                    proxy.SetValue("FSeq", plugin.OrderId);
                    proxy.SetValue("FIsEnable", plugin.IsEnabled);
                    proxy.SetValue("FWarnObject", warnObject);
                    proxy.SetValue("FType", type);
                    var data = new DynamicObject[] { proxy.DataObject };
                    IOperationResult opResult = saveService.Save(Context, abmodel.BusinessInfo, data);
                    if (opResult.IsSuccess)
                    {
                        // Reads the generated Id of the single record just saved.
                        var MainID = ObjectUtils.GetString((opResult.SuccessDataEnity as List<DynamicObject>)[0]["Id"]);
                        pluginIdList.Add(MainID);
                    }
                }
            }
            pluginIdStr = string.Join(",", pluginIdList);
            return pluginIdStr;
        }

    }
}
