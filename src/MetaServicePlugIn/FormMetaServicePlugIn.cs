/*
 * Fills in a form's metadata after its XML is read: AfterRead runs a fixed sequence of steps over
 * the FormMetadata and its BusinessInfo. Most of the steps shown act only on runtime metadata and
 * skip the management site. Those steps keep per-database lookups in CacheUtil, filling them from
 * the database on a cache miss. ReloadPlugInDescription instead runs only on design-time metadata.
 * OnSerializing separately picks the DomainModelSub that matches the metadata's sub-model id.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS.App.Core.CvpManage;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Cvp.Mk;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ElementMetadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.ServicePlugIn;
using Kingdee.BOS.Core.Metadata.ServicePlugIn.Args;
using Kingdee.BOS.Log;
using Kingdee.BOS.Serialization;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.MetaServicePlugIn
{
    public partial class FormMetaServicePlugIn : AbstractMetadtaServicePlugIn
    {
        private const string SUBBUSINESSINFOCACHEKEY = "BdRef";

        /// <summary>
        /// Set in OnSerializing to the domain sub-model whose Id equals Metadata.ModelTypeSubId, or
        /// null when none matches.
        /// </summary>
        protected DomainModelSub DomainModelSub { get; private set; }

        string[] _CloudContactsBaseField = new string[0];

        /// <summary>
        /// Form element types SetDataMonitor handles; a form of any other type keeps its
        /// DataMonitorEnabled value untouched.
        /// </summary>
        private readonly List<int> AllowElementType = new List<int>() { 100, 400, 220 };

        private Dictionary<string, AbstractBusinessMetadata> _dctMetaDataCache;
        private Dictionary<string, List<string>> _dicNeedProperty;
        public FormMetaServicePlugIn(Context ctx, DomainModel domainModel)
            : base(ctx, domainModel)
        {
            // Both dictionaries are created per plug-in instance, so anything stored in them lasts
            // only as long as this instance.
            this._dctMetaDataCache = new Dictionary<string, AbstractBusinessMetadata>();
            this._dicNeedProperty = new Dictionary<string, List<string>>();
        }

        /// <summary>
        /// 创建完整多语言序列化绑定器
        /// </summary>
        /// <returns></returns>
        public override DcxmlBinder CreateFullLocaleValueDcxmlBinder()
        {
            return this.DomainModel.GetFullLocaleValueDcxmlBinder();
        }

        public override void OnSerializing(SerializingArgs e)
        {
            base.OnSerializing(e);
            if (base.Metadata != null)
            {
                // Runs after the base serializing logic; when Metadata is null the previously
                // chosen sub-model is kept.
                this.DomainModelSub = this.DomainModel.DomainModelSubs.Where(model => model.Id == this.Metadata.ModelTypeSubId).FirstOrDefault();
            }
        }

        /// <summary>
        /// 从业务编辑器元数据xml反序列化之后
        /// </summary>
        /// <param name="e"></param>
        public override void AfterRead(AfterReadArgs e)
        {
            // The cast throws if the metadata read is not a FormMetadata.
            FormMetadata formMetadata = (FormMetadata)base.Metadata;
            this.BindDataAfterReadXml(formMetadata, this.DomainModel);
            this.GetNeedPropertyForBaseField();

            this.CreateTVRelationFieldProperties(formMetadata);
            this.CreateFlexFieldRefProperties(formMetadata, formMetadata.BusinessInfo);

            this.SetBillNoMustInputPropertie(formMetadata.BusinessInfo);
            this.LoadNetworkCtrlObjects(formMetadata.BusinessInfo.GetForm());
            this.ColPagerhandle(formMetadata);
            //统一设置多级审核的字段
            this.CreateMultiApprovalEntity(formMetadata);

            this.AddVchFieldInfo(formMetadata);
            this.SetOrgFieldVisibleAndEnable(formMetadata);
            this.SetEncrypFieldKey(formMetadata);

            this.SetCvpFieldInfo(formMetadata);
            this.SetCvpMkInfo(formMetadata);

            this.SetDataMonitor(formMetadata);

            this.ReloadPlugInDescription(formMetadata);

            this.SetGroupFieldFullPath(formMetadata);
        }

        /// <summary>
        /// 设置数据监控
        /// </summary>
        /// <param name="formMetadata"></param>
        private void SetDataMonitor(FormMetadata formMetadata)
        {
            #region 检查元数据

            // Data monitoring is resolved only for runtime metadata outside the management site,
            // for allowed element types, and never for the BOS_ObjectType form.
            if (!formMetadata.RunTime)
            {
                return;
            }
            bool isManagementSite = KDConfiguration.Current.IsManagementSite;
            if (isManagementSite)
            {
                return;
            }
            var elementType = formMetadata.BusinessInfo.GetForm().ElementType;
            if (!AllowElementType.Contains(elementType))
            {
                return;
            }
            var formObj = formMetadata.BusinessInfo.GetForm();
            if (StringUtils.EqualsIgnoreCase(formObj.Id, "BOS_ObjectType"))
            {
                return;
            }
            #endregion

            // The cached object is itself keyed by DBId inside a DBId-scoped entry; a value of any
            // other type casts to null and is treated as a miss.
            ConcurrentDictionary<string, ConcurrentDictionary<string, bool>> cache = CacheUtil.GetCache(base.Context.DBId,
                  "APM_DATAMONITOR_REGION", "APM_DATAMONITOR_CACHE") as ConcurrentDictionary<string, ConcurrentDictionary<string, bool>>;
            if (cache != null && cache.ContainsKey(base.Context.DBId))
            {
                var info = cache[base.Context.DBId];
                // On a cache hit the flag is always overwritten: true only when the form id is
                // present with true, otherwise false.
                if (info != null && info.ContainsKey(formObj.Id) && info[formObj.Id])
                {
                    formObj.DataMonitorEnabled = true;
                }
                else
                {
                    formObj.DataMonitorEnabled = false;
                }
                return;
            }

            // On a miss the map is loaded from the database; any exception is swallowed, nothing
            // is cached, and the next call retries the query.
            try
            {
                ConcurrentDictionary<string, ConcurrentDictionary<string, bool>> dic =
                    new ConcurrentDictionary<string, ConcurrentDictionary<string, bool>>();
                // Uses the default comparer, so form ids match case-sensitively, unlike the
                // full-path cache below.
                dic[base.Context.DBId] = new ConcurrentDictionary<string, bool>();

                var sql = "SELECT FFORMID FROM T_APM_DATAMONITORMAP WHERE FENABLED='1'";
                using (IDataReader reader = DBUtils.ExecuteReader(base.Context, sql))
                {
                    while (reader.Read())
                    {
                        string str = DBReaderUtils.GetString(reader, "FFORMID");
                        // Each enabled form id maps to true; repeated ids just overwrite the same
                        // entry.
                        dic[base.Context.DBId][str] = true;
                    }
                }
                // On this load path the flag is only ever set to true, never false. Example: with
                // A and B enabled, form B gets true, form C keeps its old value now but gets false
                // on later cache hits.
                if (dic[base.Context.DBId].ContainsKey(formObj.Id) && dic[base.Context.DBId][formObj.Id])
                {
                    formObj.DataMonitorEnabled = true;
                }

                // Stored only after a complete read, so later forms on this database take the
                // cache-hit branch above.
                CacheUtil.SetCache(base.Context.DBId, "APM_DATAMONITOR_REGION", "APM_DATAMONITOR_CACHE", dic);
            }
            catch
            {
            }
        }

        private void SetGroupFieldFullPath(FormMetadata formMetadata)
        {
            #region 检查元数据

            if (!formMetadata.RunTime)
            {
                return;
            }
            bool isManagementSite = KDConfiguration.Current.IsManagementSite;
            if (isManagementSite)
            {
                return;
            }
            #endregion

            // Maps a group table name to its full-path separator, loaded once per database.
            ConcurrentDictionary<string, string> cache = CacheUtil.GetCache(base.Context.DBId,
             "BOS_FullPathCacheRegion", "BOS_FullPathCacheKey") as ConcurrentDictionary<string, string>;
            if (cache == null)
            {
                try
                {
                    // Case-insensitive so a field's TableName matches the stored name whatever its
                    // casing.
                    cache = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    var sql = "SELECT FTABLENAME,FSPLITCHAR FROM T_BAS_FULLPATHGROUPINFO WHERE FSTATUS>0 ";
                    using (IDataReader reader = DBUtils.ExecuteReader(base.Context, sql))
                    {
                        while (reader.Read())
                        {
                            string name = DBReaderUtils.GetString(reader, "FTABLENAME");
                            // A row counts only when both table name and separator are non-blank;
                            // a later row for the same table overwrites an earlier one.
                            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(name) && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(DBReaderUtils.GetString(reader, "FSPLITCHAR")))
                            {
                                cache[name] = DBReaderUtils.GetString(reader, "FSPLITCHAR");
                            }
                        }
                    }
                    // If the query throws, the catch leaves cache as the partly filled local
                    // dictionary, which is still applied below but not stored.
                    CacheUtil.SetCache(base.Context.DBId, "BOS_FullPathCacheRegion", "BOS_FullPathCacheKey", cache);
                }
                catch
                {

                }
            }
            if (cache != null)
            {
                // Only group fields that name a table can be matched.
                var allFields = formMetadata.BusinessInfo.GetFieldList().OfType<GroupField>().Where(f => !ObjectUtils.IsNullOrEmptyOrWhiteSpace(f.TableName)).ToList();
                foreach (var field in allFields)
                {
                    // Fields whose table is not listed keep their existing full-path settings.
                    if (cache.ContainsKey(field.TableName))
                    {
                        field.FullPathEnable = true;
                        field.FullPathNameSplit = cache[field.TableName];
                    }
                }
            }
        }

        private void ReloadPlugInDescription(FormMetadata formMetadata)
        {
            // Unlike the other steps, descriptions are reloaded only for design-time metadata.
            if (formMetadata.RunTime)
            {
                return;
            }
            var form = formMetadata.BusinessInfo.GetForm();
            if (form.FormPlugins != null)
            {
                // Each non-null plug-in collection on the form is passed to the two-argument
                // overload.
                ReloadPlugInDescription(this.Context, form.FormPlugins);
            }
            if (form.ListPlugins != null)
            {
                ReloadPlugInDescription(this.Context, form.ListPlugins);
            }
            if (form.WebFormBuilderPlugins != null)
            {
                ReloadPlugInDescription(this.Context, form.WebFormBuilderPlugins);
            }
            if (form.MetadataCheckPlugIns != null)
            {
                ReloadPlugInDescription(this.Context, form.MetadataCheckPlugIns);
            }
            if (form.DataRuleServicePlugins != null)
            {
                ReloadPlugInDescription(this.Context, form.DataRuleServicePlugins);
            }
            // FormOperations is iterated without a null check; each operation's service plug-ins
            // are reloaded in turn.
            foreach (var operation in form.FormOperations)
            {
                if (operation.ServicePlugins != null)
                {
                    ReloadPlugInDescription(this.Context, operation.ServicePlugins);
                }
            }
            // Report forms carry one more plug-in collection.
            if (form is SysReportForm)
            {
                var sysReport = form as SysReportForm;
                if (sysReport.SysReportServicePlugins != null)
                {
                    ReloadPlugInDescription(this.Context, sysReport.SysReportServicePlugins);
                }
            }
        }

        private void SetEncrypFieldKey(FormMetadata formMetadata)
        {
            if (!formMetadata.RunTime)
            {
                return;
            }
            // Only fields of the two database-encrypted types whose encryption type is 1 receive a
            // key.
            var encryptFields = formMetadata.BusinessInfo.GetFieldList().Where(f => f.GetFieldEncryptionType() == 1 &&
                (f is AmountDBEncryptField || f is TextDBEncryptField)).ToList();
            if (encryptFields.Count == 0)
            {
                // Returning here avoids fetching a key when no field needs one.
                return;
            }
            EncryptionKeyService encryptService = new EncryptionKeyService();
            // One key is fetched and the same value is assigned to every matching field.
            string encryptKey = encryptService.GetEncryptFieldSecretKeyFromCache(base.Context, true);
            foreach (var item in encryptFields)
            {
                item.SecretKey = encryptKey;
            }
        }
        private void SetCvpMkInfo(FormMetadata formMetadata)
        {
            // Masking schemes apply only when the configuration switch is on and the metadata is
            // for runtime.
            if (!KDConfiguration.Current.IsEnableCvpMk)
            {
                return;
            }
            if (!formMetadata.RunTime)
            {
                return;
            }
            CvpMkService mkService = new CvpMkService();
            // Memoises schemes per entity id for this call, so each entity's schemes are fetched
            // once even when many fields share it.
            var entityDict = new ConcurrentDictionary<string, List<CvpMkSchemeInfo>>();
            try
            {
                var fieldList = formMetadata.BusinessInfo.GetFieldList();
                foreach (var field in fieldList)
                {
                    // By default a field is matched against this form's schemes using its own key.
                    var entitytId = formMetadata.BusinessInfo.GetForm().Id;
                    var fieldKey = field.Key;
                    // A base property field is instead matched against the referenced base data
                    // form using its source display field name; it is skipped when its control
                    // field is not a BaseDataField with a lookup object.
                    if (field is BasePropertyField)
                    {
                        var fieldphy = field as BasePropertyField;
                        var controlField= fieldphy.ControlField;
                        var baseDataField = controlField as BaseDataField;
                        if (baseDataField== null || baseDataField.LookUpObject == null)
                        {
                            continue;
                        }
                        entitytId = baseDataField.LookUpObject.FormId;
                        fieldKey = fieldphy.SrcDisplayFieldName;
                    }
                    if (!entityDict.TryGetValue(entitytId, out List<CvpMkSchemeInfo> fieldMkList))
                    {
                        fieldMkList = mkService.GetMkScheme(base.Context, entitytId);
                        entityDict[entitytId] = fieldMkList;
                    }
                    if (fieldMkList.IsEmpty() == false)
                    {
                        // The first scheme whose FieldKey equals the field key, ignoring case, is
                        // used.
                        var mk = fieldMkList.FirstOrDefault(i => i.FieldKey.EqualsIgnoreCase(fieldKey));
                        if (mk != null)
                        {
                            // The five masking flags are copied into a new scheme object on the
                            // field; fields without a match keep their current scheme.
                            field.CvpMkScheme = new CvpMkSchemeMeta()
                            {
                                MkExport = mk.MkExport,
                                MkForm = mk.MkForm,
                                MkPrint = mk.MkPrint,
                                MkType = mk.MkType,
                                MkWebAPI = mk.MkWebAPI
                            };
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // An exception stops the loop, so fields handled before it keep their new schemes
                // and the remaining fields are left unchanged.
                Logger.Error("BOS", "SetCvpMkInfo设置异常", ex);
                //ignore
            }
        }
    }
}
