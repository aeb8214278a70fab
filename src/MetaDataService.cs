/*
 * Loads, saves, deletes, versions and queries form metadata: object types, enums, menus,
 * conversion rules, change logs and comparisons between extensions and their base forms. Most
 * public methods build a new MetadataXmlReader, MetadataXmlWriter, DomainModelReader or
 * ConvertMetaDataService on the caller's Context and return its result, so the class keeps no
 * instance state between calls. Other methods query the metadata tables directly through DBUtils,
 * and two of them cache results through CacheUtil. Several write paths store a new form type
 * version taken from DateTime.Now.Ticks. The object type queries first load the BOS_ObjectType
 * form metadata and then read rows through it, and the change comparison methods diff elements and
 * appearances through MetaDataChangeAnalysis.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Transactions;
using System.Web;
using Kingdee.BOS.App.Core.Convertible;
using Kingdee.BOS.App.Core.Meta;
using Kingdee.BOS.App.Core.MetaChange;
using Kingdee.BOS.App.Core.MetadataProvider;
using Kingdee.BOS.App.Core.PlugInProxy;
using Kingdee.BOS.App.Core.PreInsertData;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.EnvironmentDetect;

using Kingdee.BOS.Cache;

using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;

using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.Const;
using Kingdee.BOS.Core.Designer;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;

using Kingdee.BOS.Core.Metadata.BarElement;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.ElementMetadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.PreInsertData;
using Kingdee.BOS.Core.Objects;
using Kingdee.BOS.Core.Objects.Metadata;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Log;
using Kingdee.BOS.MC.ServiceFacade.KDServiceClient;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Metadata.SystemElement;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// Has no fields besides the constant, so QueryObjectType and GetObjectTypeWithDataRule can
    /// create a fresh instance with new MetaDataService() and get the same behaviour as the calling
    /// one.
    /// </summary>
    public class MetaDataService : IMetaDataService
    {
        private const string TOPCLASS = "GetTopClasses";

        /// <summary>
        /// Reads the stored version string of a form through a reader built for this call on the
        /// given context.
        /// </summary>
        public string GetFormMetaDataVerion(Context ctx,string formID)
        {
            MetadataXmlReader mataReader = new MetadataXmlReader(ctx);
            return mataReader.GetFormMetaDataVerion(formID);

        }
        
        /// <summary>
        /// Asks the management center for a form's cached version. On the management site itself it
        /// returns an empty string without any remote call. Any exception from the proxy is logged
        /// and also becomes an empty string, so callers get the same value for a failed call as for
        /// a missing entry.
        /// </summary>
        public string GetFormTypeVersionFromMCAppCache(string areaCacheKey, string formId, int modelTypeId = 0)
        {
            try
            {
                if (KDConfiguration.Current.IsManagementSite)
                {
                    return string.Empty;
                }
                // A new proxy is built on each call and points at the management site URL from the
                // current configuration.
                ManagementCenterServiceProxy managementCenterServiceProxy = new ManagementCenterServiceProxy{HostURL = KDConfiguration.Current.ManagementSiteUrl};
                return managementCenterServiceProxy.GetFormTypeVersionFromMCAppCache(areaCacheKey, formId,modelTypeId);
            }
            catch (Exception exception)
            {
                Logger.Error("GetFormTypeVersionFromMCAppCache", "get meta version failed.", exception);
                return string.Empty;
            }
        }

        /// <summary>
        /// Pushes a version record to the management center cache. Returns true without a call on
        /// the management site and true after a successful push. Returns false only when the push
        /// throws; the exception is logged and not rethrown.
        /// </summary>
        public bool UpdateFormTypeVersion2MCAppCache(MetaVersionCacheParam param)
        {
            try
            {
                if (KDConfiguration.Current.IsManagementSite)
                {
                    return true;
                }
                ManagementCenterServiceProxy managementCenterServiceProxy = new ManagementCenterServiceProxy { HostURL = KDConfiguration.Current.ManagementSiteUrl };
                managementCenterServiceProxy.UpdateFormTypeVersion2MCAppCache(param);
                return true;
            }
            catch (Exception exception)
            {
                Logger.Error("UpdateFormTypeVersion2MCAppCache", "get meta version failed.", exception);
                return false;
            }
        }

        /// <summary>
        /// Goes through MetaVersionAsyncCache, while UpdateMainVersion and SaveMetaDataSeq write
        /// the version through FormDBUtils.
        /// </summary>
        public void UpdateFormTypeVersion(Context ctx, string formId, int modelTypeId, string version)
        {
            MetaVersionAsyncCache metaVersionAsyncCache = new MetaVersionAsyncCache();
            metaVersionAsyncCache.UpdateMetaVersion(ctx, formId, modelTypeId, version);
        }
        
        public string GetLayoutViewVison(Context ctx, string layoutViewID)
        {
            MetadataXmlReader mataReader = new MetadataXmlReader(ctx);
            return mataReader.GetLayoutViewVison(layoutViewID);

        }

        public bool IsExistLayoutView(Context ctx, string layoutViewID)
        {
            return FormDBUtils.IsExistLayoutView(ctx,layoutViewID);
        }

        public DomainModel GetDomainModel(Context ctx,int modelType)
        {

            DomainModelReader dmReader = new DomainModelReader(ctx);
            DomainModel dmRst = dmReader.GetDomainModel(modelType);

            return dmRst;
        }

        /// <summary>
        /// Passes a null ISV to the three-argument overload.
        /// </summary>
        public FormMetadata CreateFormTemplate(Context ctx, int modelTypeID)
        {
            return CreateFormTemplate(ctx, modelTypeID, null);
        }

        public FormMetadata CreateFormTemplate(Context ctx, int modelTypeID, ISV isv)
        {
            MetadataXmlReader mataReader = new MetadataXmlReader(ctx);
            return mataReader.CreateFormTemplate(modelTypeID, isv);
        }


        public List<DomainModel> GetDomainModelList(Context ctx)
        {
            DomainModelReader dmReader = new DomainModelReader(ctx);
            List<DomainModel> dmRst = dmReader.GetDomainModelList("");
            return dmRst;
        }

        public List<DomainModel> GetDomainModelList(Context ctx, List<int> modelIds)
        {
            DomainModelReader dmReader = new DomainModelReader(ctx);
            List<DomainModel> dmRst = dmReader.GetDomainModelList(modelIds);

            return dmRst;
        }


        /// <summary>
        /// The writer's Delete runs inside a Required transaction scope, so it joins a caller's
        /// ambient transaction when one exists. Complete is called only after Delete returns, so an
        /// exception skips it.
        /// </summary>
        public void Delete(Context ctx, string formID,ISV currentIsv)
        {
            using (var scope = new KDTransactionScope(TransactionScopeOption.Required))
            {
                MetadataXmlWriter mataWriter = new MetadataXmlWriter(ctx);
                mataWriter.Delete(formID,currentIsv);
                scope.Complete();
            }
        }

        public BarDataManager GetMenuTemplates(Context ctx, int elementTypeID)
        {
            MetadataXmlReader mataReader = new MetadataXmlReader(ctx);
            return mataReader.GetMenuTemplates(elementTypeID);
        }

        public List<DynamicObject> GetEnumObjectList(Context ctx)
        {
            MetadataXmlReader mataReader = new MetadataXmlReader(ctx);
            return mataReader.GetEnumObjectList();
        }

        public List<EnumObjectHIS> GetRecycleEnumObjectList(Context ctx)
        {
            MetadataXmlReader mataReader = new MetadataXmlReader(ctx);
            return mataReader.GetRecycleEnumObjectList();
        }

        public bool AddEnumObjectToRecycle(Context ctx, string enumTypeId)
        {
            MetadataXmlReader mataReader = new MetadataXmlReader(ctx);
            return mataReader.AddEnumObjectToRecycle(enumTypeId);
        }

        public bool RecoverEnumObject(Context ctx, string enumTypeId)
        {
            MetadataXmlReader mataReader = new MetadataXmlReader(ctx);
            return mataReader.RecoverEnumObject(enumTypeId);
        }

        /// <summary>
        /// Runs twelve pre-insert data generators over the same form metadata, each with 0 as its
        /// third argument. It returns their outputs keyed by the generator's class name. They run
        /// in the order shown, and an exception from any of them ends the method without returning
        /// a partial dictionary. The keys are distinct literals, so Dictionary.Add never meets a
        /// duplicate.
        /// </summary>
        public Dictionary<string,IEnumerable<IPreInsertData>> CheckMetaDataChanges(Context ctx, FormMetadata formMetadata)
        {
            Dictionary<string, IEnumerable<IPreInsertData>> resultList = new Dictionary<string, IEnumerable<IPreInsertData>>();

            var baseDataTypePIDService = new BaseDataTypePIDService();
            var baseDataTypePIDs = baseDataTypePIDService.Generate(ctx, formMetadata, 0);
            resultList.Add("BaseDataTypePIDService", baseDataTypePIDs);


            var billCodeRulePIDService = new BillCodeRulePIDService();
            var billCodeRulePIDs = billCodeRulePIDService.Generate(ctx, formMetadata, 0);
            resultList.Add("BillCodeRulePIDService", billCodeRulePIDs);

            var billMultiViewPIDService = new BillMultiViewPIDService();
            var billMultiViewPIDs = billMultiViewPIDService.Generate(ctx, formMetadata, 0);
            resultList.Add("BillMultiViewPIDService", billMultiViewPIDs);


             var enumTypePIDService = new EnumTypePIDService();
            // The cast binds this call at compile time to the Generate member visible on
            // AbstractInsertDataService, not to a member of that name that EnumTypePIDService
            // itself might declare.
            var enumTypePIDs = ((AbstractInsertDataService)enumTypePIDService).Generate(ctx, formMetadata, 0);
            resultList.Add("EnumTypePIDService", enumTypePIDs);

            var filterSchemePIDService = new FilterSchemePIDService();
            var filterSchemePIDs = filterSchemePIDService.Generate(ctx, formMetadata, 0);
            resultList.Add("FilterSchemePIDService", filterSchemePIDs);

            var lookUpObjectPIDService = new LookUpObjectPIDService();
            var lookUpObjectPIDs = lookUpObjectPIDService.Generate(ctx, formMetadata, 0);
            resultList.Add("LookUpObjectPIDService", lookUpObjectPIDs);

            var needTypeBillPIDService = new NeedTypeBillPIDService();
            var needTypeBillPIDs = needTypeBillPIDService.Generate(ctx, formMetadata, 0);
            resultList.Add("NeedTypeBillPIDService", needTypeBillPIDs);

            var networkCtrlPIDService = new NetworkCtrlPIDService();
            var networkCtrlPIDs = networkCtrlPIDService.Generate(ctx, formMetadata, 0);
            resultList.Add("NetworkCtrlPIDService", networkCtrlPIDs);


            var objectTypePermissionPIDService = new ObjectTypePermissionPIDService();
            var objectTypePermissionPIDs = objectTypePermissionPIDService.Generate(ctx, formMetadata, 0);
            resultList.Add("ObjectTypePermissionPIDService", objectTypePermissionPIDs);

            var objectTypeRefTablePIDService = new ObjectTypeRefTablePIDService();
            var objectTypeRefTablePIDs = objectTypeRefTablePIDService.Generate(ctx, formMetadata, 0);
            resultList.Add("ObjectTypeRefTablePIDService", objectTypeRefTablePIDs);

            var permissionObjectPIDService = new PermissionObjectPIDService();
            var permissionObjectPIDs = permissionObjectPIDService.Generate(ctx, formMetadata, 0);
            resultList.Add("PermissionObjectPIDService", permissionObjectPIDs);

            var syncPermissionItemService = new SyncPermissionItemService();
            var syncPermissionItemPIDs = syncPermissionItemService.Generate(ctx, formMetadata, 0);
            resultList.Add("SyncPermissionItemService", syncPermissionItemPIDs);
            return resultList;
        }
        /// <summary>
        /// 检查枚举值标识是否存在避免用户修改枚举后进行的操作失效
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="enumObj"></param>
        /// <returns></returns>
        public string CheckEnumObjectNameExists(Context ctx, DynamicObject enumObj)
        {
            // A null object, an object without a Name property, or a Name that is not a
            // LocaleValue all give an empty string, which is also the no-conflict result.
            if(null == enumObj)
                return "";
            if (!enumObj.Contains("Name"))
                return "";

            var name = enumObj["Name"] as LocaleValue;//多语言的枚举值标识
            if (name == null)
            {
                return "";
            }
            // Id is turned into text with ToString, so it must be non-null here or the call
            // throws.
            var id = enumObj["Id"].ToString();
            string sql;
            //遍历所有激活的语言
            foreach (var item in ctx.UseLanguages)
            {
                // Locales with no name in this object are skipped. For example, when two languages
                // are active and only one has a name, only one query runs.
                if (name[item.LocaleId].IsNullOrEmptyOrWhiteSpace())
                    continue;
                //只有用户取消全选多语言或者从无到有修改额时候才做判断，因为之前的数据如果存在重复说明数据本就可能存在值相等可以忽略
                sql = "SELECT FID,FNAME,FLOCALEID FROM T_META_FORMENUM_L WHERE FLOCALEID=@FLOCALEID AND FNAME=@FName AND FID<>@FID ";
                //编辑时自己与自己值相等过滤掉自己
                var sqlParams = new List<SqlParam>();
                sqlParams.Add(new SqlParam("@FLOCALEID", KDDbType.Int32, item.LocaleId));
                sqlParams.Add(new SqlParam("@FNAME", KDDbType.String, name[item.LocaleId]));
                sqlParams.Add(new SqlParam("@FID", KDDbType.String, id));
                // Only the existence of a row matters. The first match in any locale ends the
                // method with a message naming that locale and the clashing name, and later
                // locales are not checked.
                using (IDataReader dataReader = DBUtils.ExecuteReader(ctx, sql, sqlParams))
                {
                    if (dataReader.Read())
                    {
                        return string.Format("[{0}]环境下存在相同的名称[{1}]", item.LocaleName, name[item.LocaleId]);
                    }
                }
            }
            // An empty string means no other enum has the same name in any active locale that has
            // a name.
            return "";
        }
        public bool IsPresetEnumType(Context ctx, string enumTypeid)
        {
            string sqlStr = "SELECT FISSYSPRESET FROM T_META_FORMENUM WHERE FID = @fenumtypeid";
            SqlParam param = new SqlParam("@fenumtypeid", KDDbType.AnsiString, enumTypeid);
            // Only a scalar of exactly 1 counts as preset. -1 is the default value passed, so it
            // gives false, and so do 0 and any other number.
            return DBUtils.ExecuteScalar<int>(ctx, sqlStr, -1, param) == 1;
        }

        /// <summary>
        /// Hands the edit check for the given ISV to MetadataXmlWriter.
        /// </summary>
        public bool CanEdit(Context ctx, string id, ISV currentIsv)
        {
            MetadataXmlWriter mataWriter = new MetadataXmlWriter(ctx);
            return mataWriter.CanEdit(id, currentIsv);
        }

        public List<LookUpObject> GetLookupObjects(Context context, LookUpObjectFilter oFilter)
        {
            MetadataXmlReader mataReader = new MetadataXmlReader(context);
            return mataReader.GetLookupObjects(oFilter);
        }

        public void PublishFormMenu( Context ctx, List<MenuPublishInfo> publishFormList)
        {
            MetadataXmlWriter mataWriter = new MetadataXmlWriter(ctx);
            mataWriter.PublishFormMenu(publishFormList);
        }

        public void UnPublishFormMenu(Context ctx, List<MenuPublishInfo> unPublishFormList)
        {
            MetadataXmlWriter mataWriter = new MetadataXmlWriter(ctx);
            mataWriter.UnPublishFormMenu(unPublishFormList);
        }

        public List<MenuPublishInfo> GetMenuPublishList(Context ctx, string subFuncID)
        {
            MetadataXmlReader mataReader = new MetadataXmlReader(ctx);
            return mataReader.GetMenuPublishList(subFuncID);
        }

        public List<ConsoleDetailFunc> GetConsoleDetailFunc(Context ctx, string strSubFuncID)
        {
            MetadataXmlReader mataReader = new MetadataXmlReader(ctx);
            return mataReader.GetConsoleDetailFunc(strSubFuncID);
        }

        public bool GetFormPublishStatus(Context ctx, string formID)
        {
            MetadataXmlReader mataReader = new MetadataXmlReader(ctx);
            return mataReader.GetFormPublishStatus(formID);
        }

        public List<ConsoleSubFunc> GetSubFuncList(Context ctx)
        {
            MetadataXmlReader mataReader = new MetadataXmlReader(ctx);
            return mataReader.GetSubFuncList();
        }

        public bool IsExistSubClass(Context ctx, string id)
        {
            return FormDBUtils.IsExistSubClass(ctx, id);
        }

        public bool IsExistRef(Context ctx, string id)
        {
            return FormDBUtils.IsExistsMetaObjectRef(ctx, id);
        }

        /// <summary>
        /// Lists metadata objects that refer to the given id in the form name(id). For example, a
        /// row with name Sales and id SAL01 becomes "Sales(SAL01)".
        /// </summary>
        public List<string> GetRefMetaObject(Context ctx, string id)
        {
            List<string> refMetaObj = new List<string>();

            using (IDataReader reader = FormDBUtils.GetRefMetaObject(ctx, id))
            {
                while (reader.Read())
                {
                    // Each row carries a locale id, and only rows in the user's locale are kept,
                    // so an object with no name in that locale does not appear in the list.
                    if (ctx.UserLocale.LCID == reader.GetIntEx("FLocaleId"))
                    {
                        string objName = reader.GetString("fname");
                        string objId = reader.GetString("fid");
                        refMetaObj.Add(objName + "(" + objId + ")");
                    }
                }
            }
            return refMetaObj;
        }

        
        public DynamicObjectCollection ListBaseDataDelException(Context ctx, string formId)
        {
           return FormDBUtils.ListBaseDataDelException(ctx, formId);
        }



        public DynamicObjectCollection ListBaseDataReference(Context ctx, string formId)
        {
            return FormDBUtils.ListBaseDataReference(ctx, formId);
        }

        public bool IsExistMetaObjectType(Context ctx, string id)
        {
             return FormDBUtils.IsExistMetaObjectType(ctx, id);
        }
        public bool IsExistMetaObjectType(Context ctx, string id, int modelTypeId)
        {
            return FormDBUtils.IsExistMetaObjectType(ctx, id, modelTypeId);
        }


        public void UpdateBarItemTmplate(Context ctx, BarDataManager barDataManager, DomainModel domainModel, int elementTypeID)
        {
            MetadataXmlWriter mataWriter = new MetadataXmlWriter(ctx);
            mataWriter.UpdateBarItemTmplate(barDataManager, domainModel, elementTypeID);
        }

        /// <summary>
        /// Cleanup runs before the writer sees the metadata, so the trimmed form is what gets
        /// stored; non-form metadata skips it. Layout views go through SaveLayoutView and every
        /// other dev type goes through Save. SaveExtend then runs in both cases.
        /// </summary>
        public void Save(Context ctx, AbstractBusinessMetadata metadata)
        {
            var formMetadata = metadata as FormMetadata;
            if (formMetadata != null)
            {
                //SaveFormMetadata前先对元数据进行裁剪，去掉不需要的冗余数据
                formMetadata.Cleanup();
            }

            MetadataXmlWriter mataWriter = new MetadataXmlWriter(ctx);
            if (metadata.DevType == Enu_DevType.DEVTYPE_TMPLAYOUTVIEW)
            {
                mataWriter.SaveLayoutView(metadata);
            }
            else
            {
                mataWriter.Save(metadata);
            }

            mataWriter.SaveExtend(metadata);
        }

        /// <summary>
        /// Follows the same steps as the two-argument Save, but first initializes the writer with
        /// the option when one is given. A null option skips Initialize. The method is virtual, so
        /// a subclass may change this sequence.
        /// </summary>
        public virtual void Save(Context ctx, AbstractBusinessMetadata metadata, OperateOption option)
        {
            FormMetadata formMetadata = metadata as FormMetadata;
            if (formMetadata != null)
            {
                //SaveFormMetadata前先对元数据进行裁剪，去掉不需要的冗余数据
                formMetadata.Cleanup();
            }

            MetadataXmlWriter mataWriter = new MetadataXmlWriter(ctx);
            if (option != null)
            {
                mataWriter.Initialize(option);
            }
            if (metadata.DevType == Enu_DevType.DEVTYPE_TMPLAYOUTVIEW)
            {
                mataWriter.SaveLayoutView(metadata);
            }
            else
            {
                mataWriter.Save(metadata);
            }
            mataWriter.SaveExtend(metadata);
        }

        /// <summary>
        /// Cleans up form metadata the same way as Save and returns the writer's IDE result.
        /// SaveExtend is not called from here.
        /// </summary>
        public IDEOperateResult SaveForIDE(Context ctx, AbstractBusinessMetadata metadata)
        {
            var formMetadata = metadata as FormMetadata;
            if (formMetadata != null)
            {
                //SaveFormMetadata前先对元数据进行裁剪，去掉不需要的冗余数据
                formMetadata.Cleanup();
            }

            MetadataXmlWriter mataWriter = new MetadataXmlWriter(ctx);
          return mataWriter.SaveForIDE(metadata);
        }

        /// <summary>
        /// Unlike the option overload of Save, this calls Initialize even when option is null.
        /// </summary>
        public IDEOperateResult SaveForIDE(Context ctx, AbstractBusinessMetadata metadata, OperateOption option)
        {
            var formMetadata = metadata as FormMetadata;
            if (formMetadata != null)
            {
                //SaveFormMetadata前先对元数据进行裁剪，去掉不需要的冗余数据
                formMetadata.Cleanup();
            }

            MetadataXmlWriter mataWriter = new MetadataXmlWriter(ctx);
            mataWriter.Initialize(option);
            return mataWriter.SaveForIDE(metadata);
        }
        public string CopyAndSaveIntegratedBill(CreateIntegratedParam integrateParam)
        {
            // Builds an integrated bill from the parameter and returns the writer's string result.
            IntegratedBillWriter integrwriter = new IntegratedBillWriter(integrateParam);
            return integrwriter.CreateIntegratedBill();
        }

        /// <summary>
        /// Generates lookup pre-insert data for the form and writes back only the items that
        /// arrived without an id, giving each of them LookupclassID first. metadata must be a
        /// FormMetadata or the cast throws InvalidCastException. A null result from Generate writes
        /// nothing.
        /// </summary>
        public void SaveLookupclass(Context ctx, AbstractBusinessMetadata metadata,string LookupclassID)
        {
            #region 保存LookupClass
            LookUpObjectPIDService lookupObjectPIDService = new LookUpObjectPIDService();
            IEnumerable<IPreInsertData> lookupDPs = lookupObjectPIDService.Generate(ctx, (FormMetadata)metadata, 0);
            if (lookupDPs != null)
            {
                foreach (IPreInsertData item in lookupDPs)
                {
                    // Items that already carry an id are left alone. If several items lack one,
                    // they all get the same LookupclassID and each one is updated.
                    if ((item.Id == null) || (string.IsNullOrWhiteSpace(item.Id)))
                    {
                        item.Id = LookupclassID;
                        lookupObjectPIDService.ExecuteUpdate(ctx, item,false);
                    }
                }
            }
			#endregion
        }

        /// <summary>
        /// Upserts one sequence row per form id and then stamps the root form with a fresh version.
        /// For an entry ("F'1", 3), the statement inserts ('F''1', 3) when no row for that id
        /// exists and otherwise sets FSEQ to 3. The quote is doubled so the literal stays intact.
        /// </summary>
        public void SaveMetaDataSeq(Context ctx,Dictionary<string, int> formIdSeqDic, string rootFormId)
        {
            var sqls = formIdSeqDic.Select(item =>
                $@"IF NOT EXISTS (SELECT 1 FROM T_META_OBJECTTYPE_E WHERE FID = '{item.Key.Replace("'", "''")}') 
                  INSERT INTO T_META_OBJECTTYPE_E (FID,FSEQ) VALUES ('{item.Key.Replace("'", "''")}',{item.Value})
                ELSE UPDATE T_META_OBJECTTYPE_E SET FSEQ = {item.Value} WHERE FID = '{item.Key.Replace("'", "''")}';").ToList();
            // All statements go in a single batch whose size equals the statement count.
            DBUtils.ExecuteBatch(ctx, sqls, sqls.Count);

            // The version is DateTime.Now.Ticks, local time in 100-nanosecond units, so a later
            // save gets a larger value as long as the clock is not moved back.
            long ticks = DateTime.Now.Ticks;
            FormDBUtils.UpdateFormTypeVersion(rootFormId, ticks, ctx);
        }

        public void UpdateFormMetadataTable(Context ctx, FormMetadata metadata)
        {
            AlertTableUtil.UpdateFormMetadataTable(ctx, metadata);
        }

        /// <summary>
        /// Passes a null layout view id, so the reader's plain load is used.
        /// </summary>
        public AbstractBusinessMetadata Load(Context ctx, string id, bool bRuntime = true)
        {
            return Load(ctx, id, null, bRuntime);
        }

        /// <summary>
        /// A null, empty or whitespace layoutViewId uses the reader's two-argument Load; any other
        /// value loads that view. A failure is logged with the id, view id and runtime flag and
        /// then rethrown with throw;, which keeps the original stack trace.
        /// </summary>
        public AbstractBusinessMetadata Load(Context ctx, string id, string layoutViewId, bool bRuntime = true)
        {

            try
            {
                MetadataXmlReader mataReader = new MetadataXmlReader(ctx);
                if (string.IsNullOrWhiteSpace(layoutViewId))
                {
                    return mataReader.Load(id, bRuntime);
                }
                return mataReader.Load(id, layoutViewId, bRuntime);
            }
            catch (Exception ex)
            {
                Logger.Error("BOS", string.Format("Metadata Load Error:Id:{0};layoutViewId:{1};bRuntime:{2}", id,layoutViewId,bRuntime), ex);
                throw;
            }
        }

        /// <summary>
        /// Parses XML supplied by the caller for the given id through the reader. A failure is
        /// logged with the id and rethrown unchanged.
        /// </summary>
        public AbstractBusinessMetadata PreLoad(Context ctx, string id, string xml)
        {
            try
            {
                MetadataXmlReader mataReader = new MetadataXmlReader(ctx);
                return mataReader.PreLoad(id, xml);
            }
            catch (Exception ex)
            {
                Logger.Error("BOS", string.Format("IDE Edit XML Metadata PreLoad Error:Id:{0};", id), ex);
                throw;
            }
        }

        /// <summary>
        /// Merges the listed extension forms onto form id through a MetaDataLoadService created for
        /// this call with true as its third argument.
        /// </summary>
        public AbstractBusinessMetadata Merge(Context ctx, string id, string[] extendFormIds)
        {
            MetaDataLoadService mataService = new MetaDataLoadService(ctx, id, true);
            return mataService.Merge(extendFormIds);
        }
         

        /// <summary>
        /// The model type is passed by name so it reaches the reader's modeltypeId parameter while
        /// the other optional parameters keep their defaults.
        /// </summary>
        public AbstractBusinessMetadata LoadByModelTypeId(Context ctx, string id, int modelTypeId, bool bRuntime = true)
        {
            MetadataXmlReader mataReader = new MetadataXmlReader(ctx);
            return mataReader.Load(id, bRuntime,modeltypeId:modelTypeId);
        }

         /// <summary>
         /// Calls the reader's six-argument Load and forwards bLoadSubObject as the last argument.
         /// </summary>
         public AbstractBusinessMetadata LoadBaseObjectMetaData(Context ctx, string baseObjectId, bool bLoadSubObject = false)
         {

             MetadataXmlReader mataReader = new MetadataXmlReader(ctx);
             return mataReader.Load(baseObjectId, false, false, true, 0, bLoadSubObject);
         }

         public List<FormValidationType> GetFormValidationTypes(Context ctx)
         {
             DomainModelReader dmReader = new DomainModelReader(ctx);
             return dmReader.GetFormValidationTypes();
         }

     

	    /// <summary>
	    /// A new ConvertMetaDataService is built on the context for this call and for each of the
	    /// next two conversion queries.
	    /// </summary>
	    public string GetConvertFlowID(Context ctx, string sourceFormID, string targetFormID)
        {
            ConvertMetaDataService convertMetaDataService = new ConvertMetaDataService(ctx);
            return convertMetaDataService.GetConvertFlowID(sourceFormID, targetFormID);
        }

        public List<ConvertRuleElement> GetConvertRules(Context ctx, string sourceFormID, string targetFormID)
        {
            ConvertMetaDataService convertMetaDataService = new ConvertMetaDataService(ctx);
            return convertMetaDataService.GetConvertRules(sourceFormID, targetFormID);
        }

        public List<ConvertBillElement> GetConvertBills(Context ctx, FormOperationEnum op, string formID)
        {
            ConvertMetaDataService convertMetaDataService = new ConvertMetaDataService(ctx);
            // Passes false as the third argument to GetConvertBills on every call.
            return convertMetaDataService.GetConvertBills(op, formID, false);
        }


        public List<string> GetWebServerImageKeyList()
        {
            return DomainDBUtil.GetWebServerImageKeyList();
        }

        /// <summary>
        /// A form id served by a metadata provider is mapped through that provider, which is found
        /// by the key derived from the id. Any other id is returned unchanged.
        /// </summary>
        public string GetFilterSchemaObjectTypeId(Context ctx,string formId)
        {
            string reallyId = formId;

            if (MetadataProviderFactory.FromProvider(formId))
            {
                string metaProviderKey = MetadataProviderFactory.GetProviderKeyById(formId);
                reallyId = MetadataProviderFactory.Instance.GetProvider(metaProviderKey).GetFilterSchemaObjectTypeId(ctx, formId);
            }
            return reallyId;
        }

        
        /// <summary>
        /// Same provider check as GetFilterSchemaObjectTypeId, but asks the provider for the base
        /// form id.
        /// </summary>
        public string GetReallyFormId(Context ctx, string formId)
        {
            string reallyId = formId;

            if (MetadataProviderFactory.FromProvider(formId))
            {
                string metaProviderKey = MetadataProviderFactory.GetProviderKeyById(formId);
                reallyId = MetadataProviderFactory.Instance.GetProvider(metaProviderKey).GetBaseFormId(ctx, formId);
            }
            return reallyId;
        }

        /// <summary>
        /// Same provider check, asking the provider for the id used for logging.
        /// </summary>
        public string GetLogObjectTypeId(Context ctx, string formId)
        {
            string reallyId = formId;

            if (MetadataProviderFactory.FromProvider(formId))
            {
                string metaProviderKey = MetadataProviderFactory.GetProviderKeyById(formId);
                reallyId = MetadataProviderFactory.Instance.GetProvider(metaProviderKey).GetLogObjectTypeId(ctx, formId);
            }
            return reallyId;
        }
        /// <summary>
        /// Sets FVisible on every console detail row for the form, storing the enum as its integer
        /// value. Returns true when at least one row changed, so a form with no rows gives false.
        /// </summary>
        public bool SetPublishedDetailFuncVisible(Context ctx, string formID, Kingdee.BOS.Core.Enums.BOSEnums.Enum_ConsoleVisible visible)
        {
            string strSQL = @"
                    update  T_META_CONSOLEDETAIL set FVisible=@FVisible
                    Where FObjectID=@FObjectID
                    ";

            List<SqlParam> paramList = new List<SqlParam>();

            paramList.Add(new SqlParam("@FVisible", DbType.Int32, (int)visible));
            paramList.Add(new SqlParam("@FObjectID", DbType.AnsiString, formID));

            return DBUtils.Execute(ctx, strSQL, paramList) > 0;
        }

        /// <summary>
        /// Loads the runtime metadata first and passes it to the cache update. If Load fails, it
        /// logs and rethrows before the cache is touched.
        /// </summary>
        public void UpdateObjectTypeCache(Context ctx, string formId)
        {
            var metadata = Load(ctx, formId);
            FormDBUtils.UpdateObjectTypeCache(ctx, metadata);
        }

        public void UpdateAllObjectTypeCache(Context ctx)
        {
            FormDBUtils.UpdateAllObjectTypeCache(ctx);
        }

        /// <summary>
        /// Reads every object type with model type 100 or 400 into flat nodes, builds an
        /// ObjectTypeTree rooted at specificFormId and returns the tree's node ids. A null
        /// FBaseObjectID becomes an empty string, so every node has a non-null base id. The whole
        /// table is queried on each call.
        /// </summary>
        public List<string> GetExtendObjectTypeId(Context ctx, string specificFormId)
        {
            List<string> formIds = null;

            string sql = $"select FID,FBaseObjectID,fdevtype from {DbTableName.T_META_OBJECTTYPE} where FModelTypeId=100 or FModelTypeId=400";
            
               var metalist = DBUtils.ExecuteEnumerable(ctx, sql).Select(p => new MetaDataNode
                {
                    Id = DBReaderUtils.GetValue<string>(p, "FID"),
                    BaseObjectId = DBReaderUtils.GetValue<string>(p, "FBaseObjectID") == null ? "" : DBReaderUtils.GetValue<string>(p, "FBaseObjectID"),
                    DevType = DBReaderUtils.GetValue<int>(p, "fdevtype"),
                }).ToList();
                                        
                ObjectTypeTree objtree = new ObjectTypeTree(specificFormId, metalist, true);

                 formIds = objtree.GetNodeIds().ToList();
            
            return formIds;

        }

        
        public void ClearDomainModelCacheData(Context ctx)
        {
            DomainModelReader dmReader = new DomainModelReader(ctx);
            dmReader.ClearDomainModelCacheData();
        }

        /// <summary>
        /// Form info is cached per area, form id and locale. A form with no row is cached with an empty
        /// name, empty package id and model type 0, so later calls do not hit the database again.
        /// </summary>
        public FormInfo GetFormInfoByFormId(Context ctx, string formId)
        {
            string areaCacheKey = ctx.GetAreaCacheKey();
            string scopeKey = "MetaDataService";
            // The key joins the id, the user's LCID and a suffix. For example, form F1 under LCID
            // 1033 is cached as F1_1033_FormInfo, and each language keeps its own name.
            string formInfocachekey = formId + "_" + ctx.UserLocale.LCID + "_FormInfo";
            var cache = CacheUtil.GetCache(areaCacheKey, scopeKey, formInfocachekey);
            var objFormInfo = cache as FormInfo;
            if (objFormInfo != null)
            {
                return objFormInfo;
            }

            // The left join keeps the form row when no name exists in the user's locale, so the
            // package and model type are still read without a localized name.
            string sql = @"select t1.FPackageId,t1.FMODELTYPEID,t2.FName from t_meta_objecttype t1 
left join t_meta_objecttype_l t2 on t1.fid=t2.fid and t2.flocaleid=@flocaleid where t1.fid=@fid";
            var sqlParams = new List<SqlParam>();
            sqlParams.Add(new SqlParam("@flocaleid", KDDbType.Int32, ctx.UserLocale.LCID));
            sqlParams.Add(new SqlParam("@fid", KDDbType.AnsiString, formId));
            string feventrycode = null;
            string formName = string.Empty;
            int modelTypeId = 0;
            using (IDataReader dataReader = DBUtils.ExecuteReader(ctx, sql, sqlParams))
            {
                if (dataReader.Read())
                {
                    feventrycode = DBReaderUtils.GetValue<string>(dataReader, "FPackageId");
                    formName = DBReaderUtils.GetValue<string>(dataReader, "FName");
                    modelTypeId = DBReaderUtils.GetValue<int>(dataReader, "FMODELTYPEID");
                }
                dataReader.Close();
            }
            // A null package id is stored as an empty string. The name and model type keep what
            // the read produced, or their initial empty string and 0 when no row matched.
            objFormInfo = new FormInfo(formId, formName, feventrycode == null ? "" : feventrycode,modelTypeId);
            CacheUtil.SetCache(areaCacheKey, scopeKey, formInfocachekey,objFormInfo);

            return objFormInfo;
        }

        /// <summary>
        /// Deserializes XML onto baseMetadata with the binder that the plug-in proxy creates for
        /// the domain model of modelTypeID. The binder gets a culture created from an empty name,
        /// and a DomainModleDcxmlBinder is switched to runtime mode. The result is cast with as, so
        /// an object of another type comes back as null.
        /// </summary>
        public AbstractBusinessMetadata DeserializeFromString(Context ctx, int modelTypeID, string xml, AbstractBusinessMetadata baseMetadata)
        {
            DomainModelReader dmReader = new DomainModelReader(ctx);
            DomainModel fdomainModel = dmReader.GetDomainModel(modelTypeID);

            MetadtaServicePlugInProxy plugInProxy = new MetadtaServicePlugInProxy(ctx, fdomainModel);
            System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("");
            Kingdee.BOS.Serialization.DcxmlBinder binder = plugInProxy.CreateDcxmlBinder();
            binder.Culture = ci;
            if (binder is DomainModleDcxmlBinder)
                ((DomainModleDcxmlBinder)binder).IsRuntime = true;

            var serializer = new Kingdee.BOS.Serialization.DcxmlSerializer(binder);
            var result = serializer.DeserializeFromString(xml, baseMetadata);

            return result as AbstractBusinessMetadata;
        }

        /// <summary>
        /// Caches by database id, this object's full type name and a key built from the form id and
        /// control type; for example, form F1 with control type Lock gives
        /// FieldFuncControlInfosF1_Lock. Because the scope uses GetType(), a subclass instance
        /// caches under its own type name. An empty list is cached too, so a form with no rows is
        /// not queried again while the entry lives.
        /// </summary>
        public List<FieldFuncControlInfo> GetFieldFuncControlInfos(Context ctx, string formId, string controlType)
        {
            var cachekey = string.Format("FieldFuncControlInfos{0}_{1}", formId, controlType);
            var caches = CacheUtil.GetCache(ctx.DBId, this.GetType().FullName, cachekey) as List<FieldFuncControlInfo>;
            if (caches != null) return caches;
            caches = new List<FieldFuncControlInfo>();

            string sql = string.Format(@"SELECT FFORMID,FFIELDKEY,FCONTROLTYPE FROM {0} WHERE FFORMID=@FFORMID AND FCONTROLTYPE=@FCONTROLTYPE", DbTableName.T_META_FIELDFUNCTIONCONTROL);
            var sqlParams = new List<SqlParam>();
            sqlParams.Add(new SqlParam("@FFORMID", KDDbType.AnsiString, formId));
            sqlParams.Add(new SqlParam("@FCONTROLTYPE", KDDbType.AnsiString, controlType));
            using (IDataReader dataReader = DBUtils.ExecuteReader(ctx, sql, sqlParams))
            {
                while (dataReader.Read())
                {
                    FieldFuncControlInfo item = new FieldFuncControlInfo();
                    item.FormId = DBReaderUtils.GetValue<string>(dataReader, "FFORMID");
                    item.FieldKey = DBReaderUtils.GetValue<string>(dataReader, "FFIELDKEY");
                    item.ControlType = DBReaderUtils.GetValue<string>(dataReader, "FCONTROLTYPE");
                    caches.Add(item);
                }
                dataReader.Close();
            }
            CacheUtil.SetCache(ctx.DBId, this.GetType().FullName, cachekey, caches);
            return caches;
        }
        

        /// <summary>
        /// Before the SQL is built, each row whose filter field has a nonzero element type gets its
        /// compare type replaced by the metadata's compare type with the same id, matched without
        /// regard to case. If none matches, the field's default compare id is tried; if that fails
        /// too, the row's compare type becomes null. Rows without a field or with element type 0
        /// are left as they are, and filterObj is changed in place.
        /// </summary>
        public string BuildFilterSQL(Context ctx, FilterObject filterObj, DateTime? now,
            bool returnSQL, bool ignoreBlandValue)
        {
            foreach (var item in filterObj.FilterRows)
            {
                if (item != null && item.FilterField != null && item.FilterField.ElementTypeID != 0)
                {
                    item.CompareType =
                        filterObj.FilterMetaData.CompareTypes.FirstOrDefault(
                            v => v.Id.EqualsIgnoreCase(item.CompareType.Id));
                    if (item.CompareType == null)
                    {
                        item.CompareType =
                            filterObj.FilterMetaData.CompareTypes.FirstOrDefault(
                                v => v.Id.EqualsIgnoreCase(item.FilterField.DefaultCompareID));
                    }
                }
            }

            // now is passed to the builder as given, null included.
            FilterSqlBuilder builder = new FilterSqlBuilder(ctx, now);
            return builder.BuildFilterSQL(filterObj, returnSQL, ignoreBlandValue);
        }

        /// <summary>
        /// Runs the data-rule query with no data rule form ids.
        /// </summary>
        public DynamicObject[] GetObjectTypes(Context ctx, List<string> subsystemIDs, List<int> modelTypes, bool isTemplate)
        {
            return GetObjectTypeWithDataRule(ctx, subsystemIDs, modelTypes, isTemplate, null);
        }

        /// <summary>
        /// Reads the settings entries flagged 1 under one fixed settings id into a map from object
        /// type id to sequence. It then loads those object types through the view service and
        /// returns them ordered by that sequence. Returns null, not an empty array, when no entry
        /// is set.
        /// </summary>
        public DynamicObject[] GetTempInheritObjectTypes(Context ctx)
        {
            var idMap = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            string sql = "SELECT FKey, FSeq FROM T_BAS_MODELEXTSETTINGENTRY WHERE FID = '617a3610987e17' AND FValue = '1'";
            using (var reader = DBUtils.ExecuteReader(ctx, sql))
            {
                while (reader.Read())
                {
                    var key = ObjectUtils.GetString(reader["FKey"]);
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(key))
                    {
                        int tmp;
                        // An empty or unparsable FSeq leaves tmp at 0, because TryParse sets its
                        // out value on failure. A repeated key keeps the sequence from its last
                        // row.
                        int.TryParse(ObjectUtils.GetString(reader["FSeq"]), out tmp);
                        idMap[key] = tmp;
                    }
                }
            }
            if (idMap.Count <= 0)
            {
                return null;
            }

            // The object type metadata is loaded through the service locator here, not through
            // this instance.
            IMetaDataService metaService = ServiceHelper.GetService<IMetaDataService>();
            FormMetadata meta = (FormMetadata)metaService.Load(ctx, CoreBillEntityConst.BOS_ObjectType);
            QueryBuilderParemeter parem = new QueryBuilderParemeter();
            parem.FormId = CoreBillEntityConst.BOS_ObjectType;
            parem.BusinessInfo = meta.BusinessInfo;
            // The id list is bound as one text table parameter and joined as tp on FID, so only
            // object types in the map are read. The extra clause keeps only dev types 0 and 1.
            string joinSql = StringUtils.GetSqlWithCardinality(idMap.Count);
            parem.ExtJoinTables.Add(new ExtJoinTableDescription
            {
                TableName = joinSql,
                TableNameAs = "tp",
                FieldName = "FID",
                ScourceKey = "FID"
            });
            parem.SqlParams.Add(new SqlParam("@FID", KDDbType.udt_Text, idMap.Keys.ToArray()));
            parem.FilterClauseWihtKey = " (FDevType = 0 OR FDevType = 1) ";
            IViewService viewServ = ServiceHelper.GetService<IViewService>();
            var rst = viewServ.LoadFromCache(ctx, meta.BusinessInfo.GetDynamicObjectType(), parem);
            var objTypeToSeq = new Dictionary<DynamicObject, int>();
            foreach(var objType in rst)
            {
                string id = ObjectUtils.GetString(objType["Id"]);
                int seq;
                // An id missing from the map gets sequence 0 through TryGetValue's default.
                idMap.TryGetValue(id, out seq);
                objTypeToSeq[objType] = seq;
            }

            // OrderBy is stable, so object types with equal sequence keep the order the view
            // service returned. For A=2, B=1, C=2 loaded as A, B, C, the result is B, A, C.
            DynamicObject[] resultRst = objTypeToSeq.OrderBy(a => a.Value).Select(a => a.Key).ToArray();
            return resultRst;
        }

        /// <summary>
        /// Returns the upper-cased keys flagged 1 under another fixed settings id. The result is an
        /// empty set, never null, when none are set, and lookups in the set ignore case.
        /// </summary>
        public HashSet<string> GetDisableInheritObjectTypes(Context ctx)
        {
            var idList = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            string sql = "SELECT FKey, FSeq FROM T_BAS_MODELEXTSETTINGENTRY WHERE FID = '62bc0259d6cbee' AND FValue = '1'";
            using (var reader = DBUtils.ExecuteReader(ctx, sql))
            {
                while (reader.Read())
                {
                    var key = ObjectUtils.GetString(reader["FKey"]).ToUpperInvariant();
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(key))
                    {
                        idList.Add(key);
                    }
                }
            }
            return idList;
        }

        /// <summary>
        /// Works like GetDisableInheritObjectTypes but reads a different settings id.
        /// </summary>
        public HashSet<string> GetDisableExtendObjectTypes(Context ctx)
        {
            var idList = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            string sql = "SELECT FKey, FSeq FROM T_BAS_MODELEXTSETTINGENTRY WHERE FID = '62bc0270d6cbef' AND FValue = '1'";
            using (var reader = DBUtils.ExecuteReader(ctx, sql))
            {
                while (reader.Read())
                {
                    var key = ObjectUtils.GetString(reader["FKey"]).ToUpperInvariant();
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(key))
                    {
                        idList.Add(key);
                    }
                }
            }
            return idList;
        }

        /// <summary>
        /// Finds object types whose id or name contains queryVal, ignoring case by comparing
        /// upper-cased columns with the upper-cased input. Single quotes are doubled before the
        /// value goes into the LIKE pattern; for example, O'Neil becomes '%O''NEIL%'. All head
        /// entity fields of the object type form are loaded.
        /// </summary>
        public DynamicObject[] QueryObjectType(Context ctx, string queryVal)
        {
            string filter = string.Format(" UPPER(FID) LIKE '%{0}%' OR UPPER(FNAME) LIKE '%{0}%'", queryVal.ToUpperInvariant().Replace("'", "''"));

            var meta = (FormMetadata)new MetaDataService().Load(ctx, CoreBillEntityConst.BOS_ObjectType);
            var fieldkeys = string.Join(",", meta.BusinessInfo.GetEntity(0).Fields.Select(x => x.Key));
            List<SelectorItemInfo> fields = SelectorItemInfo.CreateItems(fieldkeys);
            var arr = new BusinessDataReader(ctx).Load(CoreBillEntityConst.BOS_ObjectType, fields, OQLFilter.CreateHeadEntityFilter(filter));
            // With parallel extension metadata enabled, sibling extensions get default sequence
            // numbers before the array is returned.
            if (KDConfiguration.Current.IsEnableParallelExtendMetaData)
            {
                SetNodesDefaultSeq(arr);
            }
            return arr;
        }

        /// <summary>
        /// Builds a filter from subsystem ids, model types and the template flag. The data rule
        /// repository then adds its own restrictions before all head fields of the matching object
        /// types are read. When both lists are null or empty, it returns an empty array without
        /// running a query.
        /// </summary>
        public DynamicObject[] GetObjectTypeWithDataRule(Context ctx, List<string> subsystemIDs, List<int> modelTypes, bool isTemplate, List<string> dataRuleFormIdList)
        {
            if (((subsystemIDs == null || subsystemIDs.Count == 0)))
            {
                if(modelTypes == null || modelTypes.Count == 0)
                    return new DynamicObject[0];
            }
            StringBuilder filterSb = new StringBuilder();
            // A subsystem list holding a single zero-length id adds no subsystem condition. With
            // such a list, no model types and isTemplate false, the first check passes but the
            // filter stays empty, so only data rules limit the rows.
            if (subsystemIDs != null && subsystemIDs.Count > 0 && !(subsystemIDs.Count == 1 && subsystemIDs[0].Length == 0)) 
                filterSb.AppendFormat(" FSubSystemId IN('{0}')", string.Join("','", subsystemIDs.Select(s => (s ?? string.Empty).Replace("'", "''"))));
            if (modelTypes != null && modelTypes.Count > 0)
            {
                if (filterSb.Length > 0)
                    filterSb.AppendLine(" AND ");
                // Model type ids are integers and are joined without quotes, for example 100,400.
                filterSb.AppendFormat(" FModelTypeId in({0})", string.Join(",", modelTypes));
            }

            if (isTemplate)
            {
                if (filterSb.Length > 0)
                    filterSb.AppendLine(" AND ");
                filterSb.AppendLine(" FIsTempalte =1 ");
            }

            var meta = (FormMetadata)new MetaDataService().Load(ctx, CoreBillEntityConst.BOS_ObjectType);
            var fieldkeys = meta.BusinessInfo.GetEntity(0).Fields.Select(x => x.Key).ToList();
            DynamicObjectType dynamicObjectType = meta.BusinessInfo.GetSubBusinessInfo(fieldkeys).GetDynamicObjectType();

            QueryBuilderParemeter queryParemeter = new QueryBuilderParemeter()
            {
                FormId = CoreBillEntityConst.BOS_ObjectType,
                FilterClauseWihtKey = filterSb.ToString(),
                BusinessInfo = meta.BusinessInfo
            };

            // The repository is disposed when the using block ends, after the rows have been read.
            using (ObjectTypeDataRuleRepository dataRuleRepository = new ObjectTypeDataRuleRepository(ctx))
            {
                dataRuleRepository.PrepareQueryBuilderByDataRule(queryParemeter, dataRuleFormIdList);
                var arr = new BusinessDataReader(ctx).Load(dynamicObjectType, queryParemeter, true);
                if (KDConfiguration.Current.IsEnableParallelExtendMetaData)
                {
                    SetNodesDefaultSeq(arr);
                }
                return arr;
            }
        }

        /// <summary>
        /// The SQL Server path uses a recursive CTE, and every other database type uses the CONNECT
        /// BY form. Both read only rows named in the user's locale. Each node keeps the id, name
        /// and base object id.
        /// </summary>
        public List<ObjectTypeNode> GetObjectTypeNodes(Context ctx, string formId)
        {
            string sql = string.Empty;
            if (ctx.DatabaseType == DatabaseType.MSSql)
            {
                sql = GetObjectTypeSqlServer(ctx, formId);
            }
            else
            {
                sql = GetObjectTypeSqlOracle(ctx, formId);
            }

            var metadata = new List<ObjectTypeNode>();
            using (var reader = DBUtils.ExecuteReader(ctx, sql))
            {
                while (reader.Read())
                {
                    var node = new ObjectTypeNode();
                    node.Id = DBReaderUtils.GetString(reader, "FID");
                    node.Name = DBReaderUtils.GetString(reader, "FNAME");
                    node.BaseObjectId = DBReaderUtils.GetString(reader, "FBASEOBJECTID");
                    metadata.Add(node);
                }
            }
            return metadata;
        }

        private string GetObjectTypeSqlServer(Context ctx, string formId)
        {
            // The anchor selects the form itself. The recursive member adds rows whose
            // FBASEOBJECTID is a row already found and whose FDEVTYPE is 2, so descent stops at
            // any child with another dev type. For A with child B and grandchild C, both of dev
            // type 2, the result holds A, B and C.
            string sql = string.Format(@"/*dialect*/                 
                WITH CTE AS
                 (SELECT T1.FID, T2.FNAME, T1.FDEVTYPE, T1.FBASEOBJECTID, T2.FLOCALEID
                    FROM T_META_OBJECTTYPE T1
                   INNER JOIN T_META_OBJECTTYPE_L T2
                      ON T1.FID = T2.FID
                     AND T2.FLOCALEID = {0}
                   WHERE T1.FID = '{1}'
                  UNION ALL
                  SELECT G.FID, T4.FNAME, G.FDEVTYPE, G.FBASEOBJECTID, T4.FLOCALEID
                    FROM CTE
                   INNER JOIN T_META_OBJECTTYPE AS G
                      ON CTE.FID = G.FBASEOBJECTID
                   INNER JOIN T_META_OBJECTTYPE_L T4
                      ON G.FID = T4.FID
                     AND T4.FLOCALEID = {0}  WHERE G.FDEVTYPE=2)
                SELECT FID, FNAME, FDEVTYPE, FBASEOBJECTID, FLOCALEID FROM CTE", ctx.UserLocale.LCID, (formId ?? string.Empty).Replace("'", "''"));
            return sql;
        }

        private string GetObjectTypeSqlOracle(Context ctx, string formId)
        {
            // The first branch walks down from the form with CONNECT BY and keeps rows other than
            // the form that have FDEVTYPE 2. The second branch adds the form's own row. The form
            // id is quote-doubled, and the LCID is formatted in as a number.
            string sql = string.Format(@"/*dialect*/
                SELECT T1.FID, FNAME, FDEVTYPE, FBASEOBJECTID, FLOCALEID
                  FROM T_META_OBJECTTYPE T1
                 INNER JOIN T_META_OBJECTTYPE_L T2
                    ON T1.FID = T2.FID
                 WHERE T1.FID <> '{0}'
                   AND FDEVTYPE = 2
                   AND T2.FLOCALEID = {1}
                 START WITH T1.FID = '{0}'
                        AND T2.FLOCALEID = {1}
                CONNECT BY PRIOR T1.FID = T1.FBASEOBJECTID
                       AND T2.FLOCALEID = {1}
                UNION ALL
                SELECT T1.FID, FNAME, FDEVTYPE, FBASEOBJECTID, FLOCALEID
                  FROM T_META_OBJECTTYPE T1
                 INNER JOIN T_META_OBJECTTYPE_L T2
                    ON T1.FID = T2.FID
                 WHERE T1.FID = '{0}'
                   AND T2.FLOCALEID ={1}", (formId ?? string.Empty).Replace("'", "''"), ctx.UserLocale.LCID);
            return sql;
        }

        /// <summary>
        /// Assigns default sequence numbers to extension nodes that share a base object. Does
        /// nothing when the array is null or empty, or when the first node's type has no Seq
        /// property; only that first node's type is checked. Nodes are grouped by a non-blank
        /// BaseObjectId_Id, and a group of one is left alone.
        /// </summary>
        private void SetNodesDefaultSeq(DynamicObject[] nodes)
        {
            if (nodes == null 
                || nodes.Length == 0
                || !nodes[0].DynamicObjectType.Properties.ContainsKey("Seq"))
            {
                return;
            }

            var groups = nodes.Where(node => node["BaseObjectId_Id"] != null
                && !string.IsNullOrWhiteSpace((node["BaseObjectId_Id"]).ToString())
                && Convert.ToInt32(node["DevType"]) == (int)DevType.DEVTYPE_EXTEND)
                .GroupBy(node => (node["BaseObjectId_Id"]).ToString())
                .ToDictionary(group => group.Key, group => group.ToList());

            foreach (var group in groups.Values)
            {
                if (group.Count <= 1)
                {
                    continue;
                }

                // When every node in a group has Seq 0, they are numbered 1, 2, 3 and so on in
                // array order.
                if (group.All(node => node["Seq"] != null && Convert.ToInt32(node["Seq"]) == 0))
                {
                    int maxSeq = 0;
                    foreach (var node in group)
                    {
                        node["Seq"] = ++maxSeq;
                    }
                    continue;
                }

                // Otherwise, nodes with a null or zero Seq get consecutive values counting up from
                // the smallest non-null Seq minus the group size minus 666, which places them
                // below the rest. For Seq values 0, 5 and 7, the minimum is 0 and the start is 0 -
                // 3 - 666 = -669. The zero node becomes -668, while 5 and 7 stay.
                int initMaxSeq = group.Where(node => node["Seq"] != null).Min(node => Convert.ToInt32(node["Seq"])) - group.Count - 666;
                foreach (var node in group)
                {
                    if (node["Seq"] == null || Convert.ToInt32(node["Seq"]) == 0)
                    {
                        node["Seq"] = ++initMaxSeq;
                    }
                }
            }
        }

        /// <summary>
        /// Hands the rename of the extension object type to the writer and returns its result.
        /// </summary>
        public bool UpdateObjectTypeExtName(Context ctx, string id) {
            MetadataXmlWriter mataWriter = new MetadataXmlWriter(ctx);
            return mataWriter.UpdateObjectTypeExtName(ctx, id);
        }

        /// <summary>
        /// Stamps the form with the current local time in ticks as its new version.
        /// </summary>
        public void UpdateMainVersion(Context ctx, string id)
        {
            FormDBUtils.UpdateFormTypeVersion(id, DateTime.Now.Ticks, ctx);
        }

        /// <summary>
        /// Returns the change log for an object, newest first. Under LCID 2052, rows come from the
        /// main log table with FID as PK and are filtered by objectType. Under any other LCID, they
        /// are joined to the localized rows for that LCID with FPKID as PK, and objectType is not
        /// used as a filter.
        /// </summary>
        public DynamicObjectCollection GetMetadataLog(Context ctx, string objectId, int objectType)
        {
            var sqlParams = new List<SqlParam>();
            string sql;
            if (ctx.UserLocale.LCID == 2052)
            {
                sql = @"
SELECT l.FID AS PK,u.FNAME,l.FCREATETIME,l.FEDITTYPE 
FROM T_BAS_METADATALOG l
LEFT JOIN T_SEC_USER u ON l.FUSERID=u.FUSERID 
WHERE l.FOBJECTID=@FOBJECTID AND l.FTYPE=@FTYPE ORDER BY l.FCREATETIME DESC";
                sqlParams.Add(new SqlParam("@FOBJECTID", KDDbType.AnsiString, objectId));
                sqlParams.Add(new SqlParam("@FTYPE", KDDbType.Int32, objectType));
            }
            else
            {
                sql = @"
SELECT ll.FPKID AS PK,u.FNAME,l.FCREATETIME,l.FEDITTYPE 
FROM T_BAS_METADATALOG l
INNER JOIN T_BAS_METADATALOG_L ll ON l.FID=ll.FID AND ll.FLOCALEID=@FLOCALEID
LEFT JOIN T_SEC_USER u ON l.FUSERID=u.FUSERID 
WHERE l.FOBJECTID=@FOBJECTID ORDER BY l.FCREATETIME DESC";
                sqlParams.Add(new SqlParam("@FLOCALEID", KDDbType.Int32, ctx.UserLocale.LCID));
                sqlParams.Add(new SqlParam("@FOBJECTID", KDDbType.AnsiString, objectId));
            }
            return DBUtils.ExecuteDynamicObject(ctx, sql, null, null, CommandType.Text, sqlParams.ToArray());
        }

        public string GetMetadataLogDetail(Context ctx, int pkId, int objectType)
        {
            // For object types 1 and 3 outside LCID 2052, the XML is stored per language, so the
            // PK is looked up in the localized table by FPKID. Other types outside LCID 2052 read
            // the main row whose localized FPKID is the PK, and LCID 2052 reads the main
            // table by FID. A pk from GetMetadataLog must therefore be used with the same
            // objectType and locale.
            string sql = (objectType == 1 || objectType == 3) && ctx.UserLocale.LCID != 2052 ?//表单元模型xml为多语言
                "SELECT FKERNELXMLLANG AS XML FROM T_BAS_METADATALOG_L WHERE FPKID=@PK" :
                ctx.UserLocale.LCID != 2052 ?
                "SELECT l.FKERNELXML AS XML FROM T_BAS_METADATALOG l INNER JOIN T_BAS_METADATALOG_L ll ON l.FID=ll.FID WHERE ll.FPKID=@PK" :
                "SELECT FKERNELXML AS XML FROM T_BAS_METADATALOG WHERE FID=@PK";

            // The key is bound as Int32 whichever table is read.
            var sqlParams = new List<SqlParam>() {new SqlParam("@PK", KDDbType.Int32, pkId)};

            var result = string.Empty;
            using (var reader = DBUtils.ExecuteReader(ctx, sql, sqlParams))
            {
                // Stays an empty string when no row matches.
                if (reader.Read())
                {
                    result = ObjectUtils.GetString(reader["XML"]);
                }
            }
            return result;
        }

        /// <summary>
        /// Follows base object links from formId up to the first object type whose dev type is not
        /// extension and returns its id. Returns empty when a row is missing, when an extension has
        /// no base id, when an extension points to itself, or when 50 steps pass. For C extending B
        /// extending A, the loop reads C, then B, then A, and returns A.
        /// </summary>
        internal string GetBaseObjectId(Context ctx, string formId)
        {
            int depth = 50;//限制一下循环次数，避免死循环
            string sql = "SELECT fdevtype,fbaseobjectid FROM t_meta_objecttype WHERE FID=@FID";
            for (int i = 0; i < depth; i++)
            {
                var baseid = string.Empty;
                using (var reader = DBUtils.ExecuteReader(ctx, sql, new SqlParam("@FID", KDDbType.AnsiString, formId)))
                {
                    if (reader.Read())
                    {
                        // The dev type is compared as text against the enum's integer value
                        // formatted as a string.
                        var devType = ObjectUtils.GetString(reader[0]);
                        if (devType != ((int)DevType.DEVTYPE_EXTEND).ToString())
                        {
                            return formId;
                        }

                        baseid = reader[1].ToString();
                        if (string.Compare(baseid, formId, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            return string.Empty;//扩展表单的baseid指向自身，异常情况
                        }
                        formId = baseid;
                    }
                }
                // baseid stays empty both when no row exists for the current id and when an
                // extension's base id is blank, and either case ends the walk with an empty
                // result.
                if (string.IsNullOrWhiteSpace(baseid))
                {
                    return string.Empty;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Uses the same transaction pattern as Delete: Complete is reached only if the writer
        /// returns normally.
        /// </summary>
        public void DeleteWarnObject(Context ctx,string formID,ISV currentIsv)
        {
            using (var scope = new KDTransactionScope(TransactionScopeOption.Required))
            {
                MetadataXmlWriter mataWriter = new MetadataXmlWriter(ctx);
                mataWriter.DeleteWarnObject(formID, currentIsv);
                scope.Complete();
            }
        }

        #region 元数据比较

        /// <summary>
        /// Compares one form with its base. Both are loaded as runtime metadata, the domain model
        /// for the form's model type is chosen, and a one-item list from GetChangeModel is
        /// returned. Returns null when either form does not load as FormMetadata, when the form has
        /// no base id, or when no domain model is found.
        /// </summary>
        private List<MetaChangeModel> GetMetaChangeListByBaseObject(Context ctx, string formId, MetaChangeParameter para)
        {
            var metaData = Load(ctx, formId, true) as FormMetadata;
            if (metaData == null)
            {
                return null;
            }

            var baseFormId = metaData.BaseObjectId;
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(baseFormId))
            {
                return null;
            }

            var baseMeta = Load(ctx, baseFormId, true) as FormMetadata;
            if (baseMeta == null)
            {
                return null;
            }
            var result = new List<MetaChangeModel>();

            var modelList = GetDomainModelList(ctx, new List<int>() { metaData.ModelTypeId });
            if (modelList == null || modelList.Count == 0)
            {
                return null;
            }

            var model = modelList[0];
            MetaChangeModel chgModel = GetChangeModel(metaData, baseMeta, model);

            result.Add(chgModel);

            return result;
        }
        
        /// <summary>
        /// When IsBaseObjectModel is set, the single-form comparison is used. Otherwise every dev
        /// type 2 child of the base object is compared with it, and the list is returned after
        /// conflict analysis. A blank BaseObjectId is set to formId on the caller's own parameter
        /// object.
        /// </summary>
        public List<MetaChangeModel> GetMetaChangeList(Context ctx, string formId, MetaChangeParameter para)
        {
            if (para.IsBaseObjectModel)
            {
                return GetMetaChangeListByBaseObject(ctx, formId, para);
            }
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(para.BaseObjectId))
            {
                para.BaseObjectId = formId;
            }

            var result = new List<MetaChangeModel>();

            var getIdSql = @"SELECT FID 
                            FROM t_meta_objecttype 
                            WHERE FBASEOBJECTID =@FBASEOBJECTID AND FDEVTYPE =2 ";

            var idList = new List<string>();
            using (var reader = DBUtils.ExecuteReader(ctx, getIdSql, new SqlParam("@FBASEOBJECTID", KDDbType.AnsiString, para.BaseObjectId)))
            {
                while (reader.Read())
                {
                    var id = DBReaderUtils.GetString(reader, "FID");
                    idList.Add(id);
                }
            }

            // Fewer than two children gives null, so a lone extension is never compared on this
            // path.
            if (idList.Count < 2)
            {
                return null;
            }

            // The base and each child are loaded with the runtime flag false. Children that do not
            // load as FormMetadata are left out of the comparison.
            var metaData = Load(ctx, para.BaseObjectId, false) as FormMetadata;
            if (metaData == null)
            {
                return null;
            }

            var modelList = GetDomainModelList(ctx, new List<int>() {metaData.ModelTypeId });
            if (modelList == null || modelList.Count == 0)
            {
                return null;
            }

            var model = modelList[0];
            foreach (var id in idList)
            {
                FormMetadata extend = Load(ctx, id, false) as FormMetadata;
                if (extend != null)
                {
                    var chgModel = GetModifyModel(extend, metaData, model);
                    result.Add(chgModel);
                }
            }
            // AnalysisConflictList receives the changes of every child at once, and its return
            // value replaces the list.
            MetaDataChangeAnalysis analysis = new MetaDataChangeAnalysis(model);
            result = analysis.AnalysisConflictList(result);
            return result;
        }

        /// <summary>
        /// 获取扩展对象的变更信息
        /// </summary>
        /// <param name="metaData">扩展对象</param>
        /// <param name="baseMeta">基础对象</param>
        /// <param name="model">模型</param>
        /// <returns>变更信息</returns>
        private MetaChangeModel GetModifyModel(FormMetadata metaData, FormMetadata baseMeta,
              DomainModel model)
        {
            var chgModel = new MetaChangeModel();
            chgModel.ChangeList = new List<ElementChangeModel>();
            MetaDataChangeAnalysis analysis = new MetaDataChangeAnalysis(model);

            // The element dictionary comes from the extension, and the base dictionary is built
            // against it; appearances are handled the same way. Element changes are appended
            // first, then appearance changes.
            var oriEleDic = analysis.GetMetaElements(metaData, true);
            var bseEleDic = analysis.GetBaseMetaElements(baseMeta, oriEleDic);
            var elementChanges = analysis.GetChangeList(oriEleDic, bseEleDic, model, true);
            chgModel.ChangeList.AddRange(elementChanges);

            var oriAprDic = analysis.GetAppearances(metaData, true);
            var bseAprDic = analysis.GetBaseAppearances(baseMeta, oriAprDic);
            var aprChanges = analysis.GetChangeList(oriAprDic, bseAprDic, model, true);
            chgModel.ChangeList.AddRange(aprChanges);

            chgModel.UniqueKey = metaData.Id;
            chgModel.MetaName = metaData.Name;
            return chgModel;
        }

        /// <summary>
        /// 获取扩展对象与基础对象的不同
        /// </summary>
        /// <param name="metaData"></param>
        /// <param name="baseMeta"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        private MetaChangeModel GetChangeModel(FormMetadata metaData, FormMetadata baseMeta,
            DomainModel model)
        {
            var chgModel = new MetaChangeModel();
            chgModel.ChangeList = new List<ElementChangeModel>();
            MetaDataChangeAnalysis analysis = new MetaDataChangeAnalysis(model);

            var oriEleDic = analysis.GetMetaElements(metaData, true);
            var bseEleDic = analysis.GetBaseMetaElements(baseMeta, oriEleDic);
            var elementChanges = analysis.GetChangeList(oriEleDic, bseEleDic, model, true);
            chgModel.ChangeList.AddRange(elementChanges);

            var oriAprDic = analysis.GetAppearances(metaData, true);
            var bseAprDic = analysis.GetBaseAppearances(baseMeta, oriAprDic);
            var aprChanges = analysis.GetChangeList(oriAprDic, bseAprDic, model, true);
            chgModel.ChangeList.AddRange(aprChanges);

            chgModel.UniqueKey = metaData.Id;
            chgModel.MetaName = metaData.Name;

            // Unlike GetModifyModel, this appends conflicts between extension and base elements
            // after the element and appearance changes.
            var conflictList = analysis.GetConflictChangeList(oriEleDic, bseEleDic, model);
            chgModel.ChangeList.AddRange(conflictList);

            return chgModel;
        }
        #endregion

        /// <summary>
        /// 根据枚举标识更新缓存Version，注意慎用，目前暂不考虑表单枚举字段查找，这样会更新所有缓存Version
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="enumTypeId">枚举字段标识</param>
        public void UpdateMetaCacheByEnumTypeId(Context ctx, string enumTypeId)
        {
            // A blank id updates nothing.
            if(ObjectUtils.IsNullOrEmptyOrWhiteSpace(enumTypeId))
                return;

            string sql = "";
            // The XML condition uses the SQL Server exist method, or EXISTSNODE on other
            // databases. Both look for any element under Elements whose EnumType equals the id.
            if (ctx.DatabaseType == DatabaseType.MSSql)
            {
                sql = @"/*dialect*/ 
                      SELECT FID,FINHERITPATH,FDEVTYPE FROM  T_META_OBJECTTYPE 
                        WHERE FMODELTYPEID IN(100,400) AND FKernelXML.exist('//Elements/*[EnumType=""{0}""]') = 1";
            }
            else
            {
                sql = @"/*dialect*/ 
                      SELECT FID,FINHERITPATH,FDEVTYPE FROM  T_META_OBJECTTYPE 
                        WHERE FMODELTYPEID IN(100,400) AND EXISTSNODE(FKernelXML,'//Elements/*[EnumType=""{0}""]') = 1";
            }
            // The id is quote-doubled before it is formatted into the query text.
            var list = DBUtils.ExecuteEnumerable(ctx, string.Format(sql, enumTypeId.Replace("'", "''")))
                .Select(p => new 
                    {
                        FID = DBReaderUtils.GetValue<string>(p, 0),
                        FINHERITPATH = DBReaderUtils.GetValue<string>(p, 1),
                        FDEVTYPE = DBReaderUtils.GetValue<int>(p, 2),
                    }).ToList();

            if (!list.Any())
                return;
            // Extension rows are stamped through the first id in their comma-separated
            // FINHERITPATH; for a path "A,B", form A is updated. An extension with a blank path
            // adds nothing. Other rows add their own FID, and the set removes repeats.
            int devTypeExtend = (int)DevType.DEVTYPE_EXTEND;
            var fids = new HashSet<string>();
            list.ForEach(data =>
                {
                    if (data.FDEVTYPE == devTypeExtend)
                    {
                        if (!data.FINHERITPATH.IsNullOrEmptyOrWhiteSpace())
                            fids.Add(data.FINHERITPATH.Split(new [] {","}, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault());
                    }
                    else
                    {
                        fids.Add(data.FID);
                    }
                });
            // One tick value is taken once and written to every collected form, so they all get
            // the same version.
            long ticks = DateTime.Now.Ticks;
            foreach (var fid in fids)
            {
                FormDBUtils.UpdateFormTypeVersion(fid, ticks, ctx);
            }
        }
    }
}
