/*
 * Keeps system parameters as serialized XML rows in T_BAS_SysParameter, keyed by parameter form
 * id, organisation, account book and accounting policy, with organisation 0 and book 0 acting as
 * the shared default row. Runtime reads go through the cache region
 * "Para_Cache_SystemParameterRegion", where an "_EMPTY" marker key records rows known to be
 * missing. A cache miss deserializes the XML against the form's metadata and reloads its base data
 * references. Saves run through SysParaSave. A successful save at organisation 0 then copies the
 * fields listed in T_BAS_SYSPARAMDCCTRL into every organisation-specific row of that form. Bill
 * global parameters use the same cache-and-marker scheme in their own region, and the rest of the
 * file handles copying parameters between organisations, organisation lists by user type, and flex
 * dimension display settings.
 */
namespace Kingdee.BOS.App.Core
{
    #region using

    
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using System;
    using System.Data;
    using System.Globalization;

    using Kingdee.BOS.Contracts;
    using Kingdee.BOS.App.Core.PlugInProxy;
    using Kingdee.BOS.App.Core.Utils;
    using Kingdee.BOS.App.Data;
    using Kingdee.BOS.Cache;
    using Kingdee.BOS.Core;
    using Kingdee.BOS.Core.DynamicForm;
    using Kingdee.BOS.Core.Metadata;
    using Kingdee.BOS.Core.Metadata.FieldElement;
    using Kingdee.BOS.Core.Metadata.FormElement;
    using Kingdee.BOS.Core.Permission;
    using Kingdee.BOS.Orm;
    using Kingdee.BOS.Orm.DataEntity;
    using Kingdee.BOS.Serialization;
    using Kingdee.BOS.Core.Metadata.SystemElement;
    using Kingdee.BOS.BusinessEntity.BillGlobalParam;
    using Kingdee.BOS.BusinessEntity.UserManager;
    using Kingdee.BOS.Util;
    using Organization = Kingdee.BOS.BusinessEntity.Organizations.Organization;
    using Enu_FlexDimFormatType = Kingdee.BOS.Core.Enums.BOSEnums.Enu_FlexDimFormatType;
    #endregion using

    /// <summary>
    /// Declares no fields of its own apart from the EMPTY constant, so the static GetParamterValue
    /// can build a throwaway instance for each call.
    /// </summary>
    public class SystemParameterService : OperationService, ISystemParameterService
    {
        /// <summary>
        /// Stored as the value under a key plus "_EMPTY" to mean "looked up, nothing found", so
        /// later runtime reads return at once without a query; ClearCacheOfBillGlobalParameter
        /// removes both the value key and this marker key.
        /// </summary>
        private const string EMPTY = "EMPTY";

        // A parameter of no organisation and no account book (as Load(ctx, 0, 0, id) reads it).
        public virtual IOperationResult Save(Context ctx, BusinessInfo info, DynamicObject obj)
        {
            // Uses organisation 0 and book 0 with warnings not ignored, so a successful save here
            // always reaches SynFieldValue.
            return this.Save(ctx, info, obj, 0, 0, false);
        }

        public virtual IOperationResult Save(Context ctx, 
            BusinessInfo info,
            DynamicObject obj, long orgId, long acctBookId, bool ignoreWarning, long acctpolicyId = 0, string operationNumber = "")			
        {
            string parameterObjId = info.GetForm().Id;

            // Looks for the form's Save operation; when the form defines none, one is built and
            // added to the form's operation list so SysParaSave can be initialized with an
            // operation name.
            FormOperation fo = info.GetForm().FormOperations.Where(p => p.OperationId == FormOperation.Operation_Save).FirstOrDefault();
            if (fo == null)
            {
                fo = new FormOperation()
                {
                    Operation = "Save",
                    OperationId = FormOperation.Operation_Save
                };
                // The added operation stays on the metadata object returned by info.GetForm(), so
                // later saves through the same BusinessInfo find it on the lookup above.
                info.GetForm().FormOperations.Add(fo);
            }

            // The save operation executes on an array, so the single parameter object is wrapped.
            var objects = new DynamicObject[] { obj };
            OperateOption operateOption = OperateOption.Create();
            // SetIgnoreWarning runs whatever ignoreWarning the caller passed, so warnings
            // from the save apply only when it is false.
            operateOption.SetIgnoreWarning(ignoreWarning);

            // The four key parts are set on SysParaSave after Initialize and before Excute;
            // together they pick the T_BAS_SysParameter row the save writes.
            AbstractSave save = new SysParaSave(ctx);
            save.Initialize(info, fo.Operation, operateOption);
            (save as SysParaSave).ParameterObjId = parameterObjId;
            (save as SysParaSave).OrgId = orgId;
            (save as SysParaSave).AcctBookId = acctBookId;
            (save as SysParaSave).AcctpolicyID = acctpolicyId;
            // The result is returned unchanged; the field push below runs only after it reports
            // success.
            IOperationResult result = save.Excute(objects);


            // Only a successful save at organisation 0 pushes the controlled fields down; saves for a
            // specific organisation never trigger the push.
            if (orgId == 0 && result.IsSuccess)
            {
                SynFieldValue(ctx, info, obj, parameterObjId);
            }
            return result;
        }

        

        /// <summary>
        /// Pushes centrally controlled fields from the organisation-0 object into each
        /// organisation's own row. Example: control keys A and B, rows for org 100 book 0 and org
        /// 200 book 5; each row is read from the database, gets A and B from obj, and is saved with
        /// warnings ignored. Those saves have a non-zero orgId, so they do not push again.
        /// </summary>
        private void SynFieldValue(Context ctx, BusinessInfo info, DynamicObject obj, string parameterObjId)
        {
            List<string> fieldKeys = new List<string>();

            // T_BAS_SYSPARAMDCCTRL lists the field keys of this form that organisation 0 controls;
            // with no keys nothing is pushed.
            string sql = "SELECT FFIELDKEY FROM T_BAS_SYSPARAMDCCTRL WHERE FFORMID = @FFORMID";
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, new SqlParam("@FFORMID", DbType.String, parameterObjId)))
            {
                while (reader.Read())
                {
                    fieldKeys.Add(DBReaderUtils.GetString(reader, "FFIELDKEY"));
                }
                reader.Close();
            }

            if (ListUtils.IsEmpty(fieldKeys))
            {
                return;
            }

            // FORGID <> 0 leaves out the default row itself, so only organisation-specific rows
            // receive the values.
            sql = string.Format("SELECT FORGID,FACCTBOOKID,FACCTPOLICYID FROM {0} WHERE FORGID <> 0 AND FPARAMETEROBJID=@FPARAMETEROBJID", "T_BAS_SysParameter");
            List<SqlParam> pars = new List<SqlParam>();
            pars.Add(new SqlParam("@FPARAMETEROBJID", DbType.String, parameterObjId));
            DynamicObjectCollection dbParams = DBUtils.ExecuteDynamicObject(ctx, sql, null, null, CommandType.Text, pars.ToArray());
            foreach (DynamicObject paramStorage in dbParams)
            {
                long orgId = Convert.ToInt32(paramStorage["FORGID"]);
                long acctBookId = Convert.ToInt32(paramStorage["FACCTBOOKID"]);
                long acctpolicyID = Convert.ToInt32(paramStorage["FACCTPOLICYID"]);

                // bIsRunTime is false, so the row comes straight from the database and the cache
                // is neither read nor written here.
                DynamicObject dataObj = this.Load(ctx, orgId, acctBookId, parameterObjId, acctpolicyID, false);
                foreach (string fieldKey in fieldKeys)
                {
                    // Keys that no longer match a field on the form give null and are skipped.
                    Field field = info.GetField(fieldKey);
                    if (field != null)
                    {
                        dataObj[field.PropertyName] = obj[field.PropertyName];
                    }
                }
                // Saved under the row's own organisation, book and policy, with warnings ignored
                // so the push does not stop on warnings.
                Save(ctx, info, dataObj, orgId, acctBookId, true, acctpolicyID, "");
            }
        }
	
        /// <summary>
        /// Copies every parameter row of sourceOrgId, limited to form ids found in
        /// T_META_OBJECTTYPE, to each target organisation under the same account book and policy.
        /// Example: source 100 with three rows and targets [100, 200, 300] gives six saves, because
        /// 100 is skipped. A target of 0 would save into the default row and, on success, trigger
        /// the field push.
        /// </summary>
        public virtual void CopyTo(Context ctx, long sourceOrgId, List<long> targetOrgIds)
        {
            //获取需要复制的源
            string sql = string.Format("SELECT FORGID, FParameters, FACCTBOOKID, FPARAMETEROBJID, FACCTPOLICYID FROM {0} WHERE FPARAMETEROBJID in (select FID from {1} ) AND FORGID = @FORGID", 
                "T_BAS_SysParameter", "T_META_OBJECTTYPE");
            List<SqlParam> pars = new List<SqlParam>();
            pars.Add(new SqlParam("@FORGID", KDDbType.Int64, sourceOrgId));
            var se = ServiceHelper.GetService<ISystemParameterService>();
            DynamicObjectCollection srcParams = DBUtils.ExecuteDynamicObject(ctx, sql, null, null, CommandType.Text, pars.ToArray());
            foreach (DynamicObject srcParam in srcParams)
            {
                long orgId = Convert.ToInt64(srcParam["FORGID"]);
                long acctBookId = Convert.ToInt64(srcParam["FACCTBOOKID"]);
                long acctpolicyID = Convert.ToInt64(srcParam["FACCTPOLICYID"]);
                string parameterObjId = srcParam["FPARAMETEROBJID"] as string;
                string parameterXml = srcParam["FPARAMETERS"] as string;
                foreach (var orgId2 in targetOrgIds)
                {
                    //跳过组织自己
                    if (orgId != orgId2)
                    {
                        // Metadata and deserialization happen inside the target loop, so each
                        // target gets its own freshly built object rather than one shared across
                        // saves.
                        BusinessInfo formInfo = OrmUtil.GetBusinessInfo(ctx, parameterObjId);
                        DynamicObject dataObj = OrmUtil.DeserializeFromString(formInfo, parameterXml);
                        //重新初始化表单参数
                        DynamicFormModelProxy proxy = Kingdee.BOS.App.Core.PlugInProxy.DynamicFormModelHelper.CreateModelProxy(ctx, formInfo, null); //不需要初始化默认值
                        try
                        {
                            proxy.BeginIniti();
                            proxy.CreateNewData(dataObj);
                            proxy.EndIniti(); //触发填充默认值
                        }
                        finally
                        {
                            if (proxy != null)
                            {
                                proxy.Dispose();
                            }
                        }
                        //保存
                        var service = ServiceHelper.GetService<ISystemParameterService>();
                        // Saved through the service registered for ISystemParameterService rather
                        // than through this instance, with warnings ignored.
                        service.Save(ctx, formInfo, dataObj, orgId2, acctBookId, true, acctpolicyID, "");
                    }
                }
            }
        }

        #region 参数保存读取
        /// <summary>
        /// 反序列化
        /// </summary>
        /// <param name="info"></param>
        /// <param name="xml"></param>
        /// <returns></returns>
        private DynamicObject DeserializeFromString(BusinessInfo info, string xml)
        {
            // The binder uses the invariant culture, so numbers and dates in the stored XML parse
            // the same way whatever the thread culture; the culture is set after the serializer is
            // built and before DeserializeFromString runs.
            DcxmlBinder binder = new DynamicObjectDcxmlBinder(info);
            DcxmlSerializer serializer = new DcxmlSerializer(binder);
            serializer.ColloctionIgnorePKValue = true;
            binder.Culture = CultureInfo.InvariantCulture;

            DynamicObject ue = (DynamicObject)serializer.DeserializeFromString(xml, null);
            return ue;
        }

        /// <summary>
        /// Falls back from the requested row to the default row. Example: org 100, book 5 missing →
        /// reads org 0, book 0, policy 0 → if that is missing too, creates the default row with
        /// form defaults and reads again. The fallback ignores acctBookId and acctpolicyID. When
        /// orgId is 0 and the row is missing, the result is null and nothing is created.
        /// </summary>
        public DynamicObject Load(Context ctx, long orgId, long acctBookId, string parameterObjId, long acctpolicyID = 0, bool bIsRunTime = true)
        {
            DynamicObject dataObj = GetParamter(ctx, orgId, acctBookId, parameterObjId, acctpolicyID, bIsRunTime);
            if (dataObj == null)
            {
                if (orgId != 0)
                {
                    dataObj = GetParamter(ctx, 0L, 0L, parameterObjId, 0L, bIsRunTime);
                    if (dataObj == null)
                    {
                        bool success = CreateNewSystemParameter(ctx, parameterObjId);
                        if (success)
                        {
                            dataObj = GetParamter(ctx, 0L, 0L, parameterObjId, 0L, bIsRunTime);
                        }
                    }
                }
            }
            return dataObj;
        }

        /// <summary>
        /// 加载参数对象,不走内存缓存,使用前请确认使用规范
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="orgId"></param>
        /// <param name="acctBookId"></param>
        /// <param name="parameterObjId"></param>
        /// <param name="acctpolicyID"></param>
        /// <returns></returns>
        internal DynamicObject LoadWithNoCache(Context ctx, long orgId, long acctBookId, string parameterObjId, long acctpolicyID = 0)
        {
            // Reads only the exact row and gives null when it is absent. Unlike Load, it has no
            // fallback to organisation 0, does no default creation and writes no cache marker.
            string xml = GetParamterXML(ctx, orgId, acctBookId, parameterObjId, acctpolicyID);
            if (string.IsNullOrEmpty(xml))
            {
                return null;
            }
            BusinessInfo formInfo = GetParameterObjBusinessInfo(ctx, parameterObjId);
            DynamicObject targetObj = this.DeserializeFromString(formInfo, xml);
            // Any failure while refreshing base data is swallowed, so the caller still gets the
            // object with the base data values as stored in the XML.
            try
            {
                ReloadBaseFieldData(ctx, formInfo, targetObj);
            }
            catch
            {
                //不处理
            }
            return targetObj;
        }
        /// <summary>
        /// 读取参数对象
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="orgId"></param>
        /// <param name="acctBookId"></param>
        /// <param name="parameterObjId"></param>
        /// <returns></returns>
        private DynamicObject GetParamter(Context ctx, long orgId, long acctBookId, string parameterObjId, long acctpolicyID = 0L, bool bIsRunTime = true)
        {
            //获取缓存中的
            DynamicObject targetObj = null;

            //获取缓存键
            string cacheKey = SysParaSave.GetParameterCacheKey(parameterObjId, orgId, acctBookId, acctpolicyID);

            //获取Cache对象
            IKCacheManager c = KCacheManagerFactory.Instance.GetCacheManager("Para_Cache_SystemParameterRegion", ctx.GetDBCacheKey());
            // With bIsRunTime false, the cache is neither read nor written, and every call goes to
            // the database.
            if (bIsRunTime)
            {
                // A cached object is returned directly; the XML is not read again.
                targetObj = c.Get(cacheKey) as DynamicObject;
                if (targetObj == null)
                {
                    //判断是不是空的
                    object EMPTY_obj = c.Get(cacheKey + "_" + EMPTY);
                    // A marker left by an earlier miss makes this call return null without
                    // querying.
                    if (EMPTY_obj != null && EMPTY_obj.ToString() == EMPTY)
                    {
                        return null;
                    }
                }
            }

            if (targetObj == null)
            {
                //获取参数XML
                string xml = GetParamterXML(ctx, orgId, acctBookId, parameterObjId, acctpolicyID);
                // A missing row or empty XML records the marker only for runtime reads, then
                // returns null.
                if (string.IsNullOrEmpty(xml))
                {
                    if (bIsRunTime)
                    {
                        c.Put(cacheKey + "_" + EMPTY, EMPTY);
                    }
                    return null;
                }

                //获取元数据
                BusinessInfo formInfo = GetParameterObjBusinessInfo(ctx, parameterObjId);

                // The object is built against the parameter form's current metadata.
                targetObj = this.DeserializeFromString(formInfo, xml);

                try
                {
                    // Refresh failures are ignored so a broken base data reference does not stop
                    // the parameter from loading.
                    ReloadBaseFieldData(ctx, formInfo, targetObj);
                }
                catch
                {
                    //不处理
                }

                //放入缓存
                if (bIsRunTime)
                {
                    // Only objects read at runtime are stored under the cache key.
                    c.Put(cacheKey, targetObj);
                }
            }
            return targetObj;
        }

        /// <summary>
        /// 重新赋值内存中文本属性的字段
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="info"></param>
        /// <param name="dataObj"></param>
        private void ReloadBaseFieldData(Context ctx, BusinessInfo info, DynamicObject dataObj)
        {
            // Replaces each stored base data object with a fresh load by its Id, so text
            // properties reflect the current base data rather than the values frozen in the XML.
            // Null metadata or a null object leaves nothing to do.
            if (info == null || dataObj == null)
            {
                return;
            }
            // The exact type comparison leaves out field classes derived from BaseDataField.
            var basefields = info.GetFieldList().Where(f => f.GetType() == typeof(BaseDataField)).ToList();
            if (basefields.Count == 0)
            {
                return;
            }
            var service = new ViewService();
            foreach (var f in basefields)
            {
                var basefield = f as BaseDataField;
                if (basefield != null && basefield.LookUpObject != null && !basefield.LookUpObject.FormId.IsNullOrEmptyOrWhiteSpace())
                {
                    // Skips fields on the form whose property is not in the deserialized object's
                    // type.
                    if (!dataObj.DynamicObjectType.Properties.Contains(basefield.PropertyName))
                    {
                        continue;
                    }
                    var basedataObj = dataObj[basefield.PropertyName] as DynamicObject;
                    if (basedataObj != null)
                    {
                        var id = basedataObj["Id"].ToString();
                        // Reloads by the stored Id using the stored object's own type; the
                        // property is replaced only when exactly one object comes back, otherwise
                        // the stored value stays.
                        var loadObjs = service.Load(ctx, new object[] { id }, basedataObj.DynamicObjectType);
                        if (loadObjs.Length == 1)
                        {
                            dataObj[basefield.PropertyName] = loadObjs[0];
                        }
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Reads one parameter value per organisation with accounting policy 0. A duplicated org id
        /// writes the same key twice, so the dictionary holds one entry for it.
        /// </summary>
        public Dictionary<long, Object> GetParamter(Context ctx, List<long> orgIds, long acctBookId, string parameterObjId, string parameterName)
        {
            Dictionary<long, Object> valuesByOrg = new Dictionary<long, Object>();
            foreach (long orgId in orgIds)
            {
                valuesByOrg[orgId] = GetParamter(ctx, orgId, acctBookId, parameterObjId, parameterName);
            }
            return valuesByOrg;
        }


        /// <summary>
        /// Goes through Load, including its organisation-0 fallback and default creation. An empty
        /// parameterName returns the whole object, a name the object's type lacks returns null, and
        /// a null object is returned as null whatever the name.
        /// </summary>
        public object GetParamter(Context ctx, long orgId, long acctBookId, string parameterObjId, string parameterName, long acctpolicyID = 0)
        {
            DynamicObject objDv = this.Load(ctx, orgId, acctBookId, parameterObjId, acctpolicyID);

            if (!string.IsNullOrEmpty(parameterName) && objDv != null)
            {
                if (!objDv.DynamicObjectType.Properties.ContainsKey(parameterName))
                {
                    return null;
                }

                return objDv[parameterName];
            }

            return objDv;
        }

        /// <summary>
        ///   再获取系统参数的时候现判断当前参数是否存在数据库中, 若不存在就返回配置文件中指定属性的值(需要注意参数键itemKey的唯一性)
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="orgId"></param>
        /// <param name="acctBookId"></param>
        /// <param name="parameterObjId"></param>
        /// <param name="paramNameConfigKeyMapList">参数key和配置文件中指定属性的键</param>
        /// <returns></returns>
        public Dictionary<string, object> GetParamterWithConfig(Context ctx, long orgId, long acctBookId, string parameterObjId, Dictionary<string, string> paramNameConfigKeyMapList, long acctpolicyID = 0)
        {
            // Example: map {"A": "cfgA"}. If the row's XML text contains "<A>", the value comes
            // from the loaded parameter; otherwise it is KDConfiguration.GetValue("cfgA").
            var resultList = new Dictionary<string, object>();
            // The existence check uses the same acctpolicyID as the value read below, so the two
            // look at the same row.
            var existParams = IsParamterXMLExist(ctx, orgId, acctBookId, parameterObjId, paramNameConfigKeyMapList.Keys.ToList(), acctpolicyID);
            // Keys come from the map's keys, so each name appears once in the result.
            foreach (var item in existParams)
            {
                if (item.Value)
                {
                    resultList.Add(item.Key, GetParamter(ctx, orgId, acctBookId, parameterObjId, item.Key, acctpolicyID));
                }
                else
                {
                    resultList.Add(item.Key, KDConfiguration.GetValue(paramNameConfigKeyMapList[item.Key]));
                }
            }
            return resultList;
        }

        /// <summary>
        /// Loads the form metadata for the parameter id and takes its BusinessInfo; the result is
        /// cast to FormMetadata.
        /// </summary>
        private BusinessInfo GetParameterObjBusinessInfo(Context ctx, string parameterObjId)
        {
            //获取元数据
            var _metaDataService = new MetaDataService();
            //加载业务对象
            BusinessInfo formInfo = ((FormMetadata)_metaDataService.Load(ctx, parameterObjId, true)).BusinessInfo;
            return formInfo;
        }


        /// <summary>
        /// Matches all four key columns exactly and takes FParameters from the first row read; with
        /// no row, the starting empty string is what goes on.
        /// </summary>
        private string GetParamterXML(Context ctx, long orgId, long acctBookId, string parameterObjId, long acctpolicyID)
        {
            string xml = string.Empty;
            IDataReader reader = null;
            string sql =
                string.Format(
                    @"SELECT * FROM {0} 
WHERE FParameterObjId = @FParameterObjId AND FOrgId = @FOrgId AND FAcctBookId = @FAcctBookId AND FACCTPOLICYID = @FACCTPOLICYID",
                    "T_BAS_SysParameter");

            List<SqlParam> pars = new List<SqlParam>();
            pars.Add(new SqlParam("@FParameterObjId", KDDbType.String, parameterObjId));
            pars.Add(new SqlParam("@FOrgId", KDDbType.Int64, orgId));
            pars.Add(new SqlParam("@FAcctBookId", KDDbType.Int64, acctBookId));
            pars.Add(new SqlParam("@FACCTPOLICYID", KDDbType.Int64, acctpolicyID));

            using (reader = DBUtils.ExecuteReader(ctx, sql, pars))
            {
                if (reader.Read())
                {
                    //是否存在组织X会计体系的参数
                    xml = DBReaderUtils.GetString(reader, "FParameters");

                }
                reader.Close();
            }
            // On databases other than Oracle and EAS, the text passes through
            // StringUtils.FixedOrcalXMLString before it is returned.
            if (ctx.DatabaseType != DatabaseType.Oracle && ctx.DatabaseType != DatabaseType.EAS)
            {
                xml = StringUtils.FixedOrcalXMLString(xml);
            }
            return xml;
        }

        private string TryGetParamterXML(Context ctx, long orgId, long acctBookId, string parameterObjId, long acctpolicyID)
        {

            // Reads the exact row first.
            string xml = GetParamterXML(ctx, orgId, acctBookId, parameterObjId, acctpolicyID);

            // For a non-zero organisation with no XML, CreateNewSystemParameter runs before the
            // organisation-0 row is read, without first checking whether that row already exists.
            if (string.IsNullOrEmpty(xml) && orgId != 0)
            {
                CreateNewSystemParameter(ctx, parameterObjId);
                xml = GetParamterXML(ctx, 0L, 0L, parameterObjId, 0L);
            }
            return xml;
        }

        /// <summary>
        /// 判断参数是否已存在
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="orgId"></param>
        /// <param name="acctBookId"></param>
        /// <param name="parameterObjId"></param>
        /// <returns></returns>
        public bool IsParamterXMLExist(Context ctx, long orgId, long acctBookId, string parameterObjId, long acctpolicyID)
        {
            // Counts matching rows for the exact four-part key. Any count of one or more gives
            // true, and none gives false.
            IDataReader reader = null;
            string sql = string.Format(@"SELECT count(1) as ParaCount FROM {0} WHERE FParameterObjId = @FParameterObjId AND FOrgId = @FOrgId AND FAcctBookId = @FAcctBookId AND FACCTPOLICYID = @FACCTPOLICYID", "T_BAS_SysParameter");
            List<SqlParam> pars = new List<SqlParam>();
            pars.Add(new SqlParam("@FParameterObjId", KDDbType.String, parameterObjId));
            pars.Add(new SqlParam("@FOrgId", KDDbType.Int64, orgId));
            pars.Add(new SqlParam("@FAcctBookId", KDDbType.Int64, acctBookId));
            pars.Add(new SqlParam("@FACCTPOLICYID", KDDbType.Int64, acctpolicyID));

            int paraCount = 0;
            using (reader = DBUtils.ExecuteReader(ctx, sql, pars))
            {
                if (reader.Read())
                {
                    paraCount = DBReaderUtils.GetInt(reader, "ParaCount");
                    if (paraCount > 0)
                    {
                        // Returning inside the using block still disposes the reader.
                        return true;
                    }

                }
                reader.Close();
            }

            return false;
        }

        /// <summary>
        ///   是否已经设置系统参数(系统参数不包含再系统加载时被加载的自定义参数)
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="orgId"></param>
        /// <param name="acctBookId"></param>
        /// <param name="parameterObjId"></param>
        /// <param name="parameterNameList"></param>
        /// <returns>true：已设置，false：未设置</returns>
        private Dictionary<string, bool> IsParamterXMLExist(Context ctx, long orgId, long acctBookId, string parameterObjId, List<string> parameterNameList, long acctpolicyID)
        {
            // Decides presence by plain text search for "<name>" in the row's XML, falling back to
            // the organisation-0 row like Load. Example: names ["A", "B"] and XML "<A>1</A>" give
            // {A: true, B: false}. An element written with attributes or self-closed does not
            // contain "<A>" and counts as absent.
            string xml = GetParamterXML(ctx, orgId, acctBookId, parameterObjId, acctpolicyID);

            if (string.IsNullOrEmpty(xml))
            {
                if (orgId != 0)
                {
                    xml = GetParamterXML(ctx, 0L, 0L, parameterObjId, 0L);
                }
            }
            return parameterNameList.ToDictionary(parameterName => parameterName, parameterName => xml.Contains("<" + parameterName + ">"));
        }

        /// <summary>
        /// 创建新的系统参数
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="parameterObjId"></param>
        /// <returns></returns>
        private bool CreateNewSystemParameter(Context ctx, string parameterObjId)
        {
            // The default row is always created at organisation 0 and book 0, so a successful
            // creation also runs the field push to existing organisation rows.
            return CreateNewSystemParameter(ctx, parameterObjId, 0, 0);
        }

        /// <summary>
        /// Builds a new data object with form defaults and saves it as a parameter row, with
        /// warnings ignored.
        /// </summary>
        private bool CreateNewSystemParameter(Context ctx, string parameterObjId, long orgId, long accBookId)
        {
            //获取业务对象
            BusinessInfo info = GetParameterObjBusinessInfo(ctx, parameterObjId);

            //必须手动指定默认值计算器,否则平台设计器中无法配置默认值
            Type type = TypesContainer.GetOrRegister("Kingdee.BOS.Business.DynamicForm.DefaultValue.DefaultValueCalculator,Kingdee.BOS.Business.DynamicForm");

            // The calculator type is resolved by its assembly-qualified name and passed to the
            // proxy; the using block disposes the proxy after the save.
            using (DynamicFormModelProxy proxy = Kingdee.BOS.App.Core.PlugInProxy.DynamicFormModelHelper.CreateModelProxy(ctx, info, (IDefaultValueCalculator)Activator.CreateInstance(type)))
            {
                // EndIniti after CreateNewData fills default values before the object is saved.
                proxy.BeginIniti();
                proxy.CreateNewData();
                proxy.EndIniti(); //触发填充默认值

                // Only the success flag is returned; any messages in the save result are dropped.
                return this.Save(ctx, info, proxy.DataObject, orgId, accBookId, true).IsSuccess;
            }
        }
        #endregion

        #region 获取组织
        /// <summary>
        /// 获取指定FormId过滤后的组织
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="strOrgFilter">启用&未禁用的组织过滤条件</param>
        /// <returns></returns>
        public List<Organization> GetAllowUseOrgList(Context ctx, string formid, bool IsAcctBook,string strOrgFilter=null)
        {
            // Builds the organisation filter, then picks the lookup by the user's first user type.
            // Super admins get every organisation that matches the filter, normal users get the
            // organisations they have permission for on formid, and sub-admins get their
            // administered organisations. A sub-admin whose second type is NormalUser also gets
            // the permission organisations. Any other first type returns an empty list.
            string orgFilter = "";
            if (IsAcctBook)
            {
                // Restricts the list to accounting organisations when IsAcctBook is true;
                // otherwise the filter starts empty.
                orgFilter += " FISACCOUNTORG = '1' ";
            }
            if (!StringUtils.IsEmpty(strOrgFilter))
            {
                // A caller filter is combined with the accounting-organisation condition through
                // JoinFilterString.
                orgFilter = StringUtils.JoinFilterString(orgFilter, strOrgFilter);
            }
            IPermissionService _permService = ServiceHelper.GetService<IPermissionService>();
            List<UserType> usertypes = _permService.AbtainUserType(ctx);
            var orgs = new List<Organization>();
            // 一个用户有多种权限 一般取第一种
            switch (usertypes[0])
            {
                case UserType.SuperAdminUser:
                    {
                        orgs = GetOrganizations(ctx, orgFilter);
                        break;
                    }
                case UserType.NormalUser:
                    {
                        //普通用户，只有20067_任务反馈_参与人拥有基础资料权限过滤功能,前端界面需要取当前用户下所有可以使用的组织，不做权限过滤
                        orgs = GetNormalUserOrganizations(ctx, formid, orgFilter);
                        break;
                    }
                case UserType.AdminUser:
                    {
                        orgs = GetSubAdminUserOrganizations(ctx, formid, orgFilter);
                        if (usertypes.Count > 1)
                        {
                            if (usertypes[1] == UserType.NormalUser)//子管理员 并且 人员权限, 将人员权限中管理的组织合并到一起
                            {
                                // Merges by organisation Id, so an organisation found in both
                                // lists appears once.
                                var userOrgs = GetNormalUserOrganizations(ctx, formid, orgFilter);
                                foreach (var org in userOrgs)
                                {
                                    var orlist = orgs.Where(p => p.Id == org.Id);
                                    if (ListUtils.IsEmpty(orlist))
                                    {
                                        orgs.Add(org);
                                    }
                                }
                            }
                        }
                        break;
                    }
            }
            return orgs;
        }

        /// <summary>
        /// 获取子管理员
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="formid"></param>
        /// <returns></returns>
        private List<Organization> GetSubAdminUserOrganizations(Context ctx, string formid, string orgFilter)
        {
            // Administered organisation ids become "t0.forgid in(1,2)" for example; with none,
            // "1=0" matches no row.
            string rightfilter = string.Empty;
            var orgs = new List<Organization>();
            //子管理员. 管理的组织
            IPermissionService _permService = ServiceHelper.GetService<IPermissionService>();
            List<Kingdee.BOS.Core.Permission.Organization> userOrgs = _permService.GetUserAdminOrg(ctx);//子管理员绑定的组织
            //取权限
            rightfilter = ListUtils.IsEmpty(userOrgs) ? "1=0" : string.Format("t0.forgid in({0})", string.Join(",", userOrgs.Select(p => p.Id)));

            rightfilter = StringUtils.JoinFilterString(rightfilter, orgFilter);

            orgs = GetOrganizations(ctx, rightfilter);

            return orgs;
        }


        /// <summary>
        /// 只有20067_任务反馈_参与人拥有基础资料权限过滤功能,前端需要取当前用户下所有可以使用的组织，不做权限过滤
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="formid"></param>
        /// <returns></returns>
        private List<Organization> GetNormalUserOrganizations(Context ctx, string formid, string orgFilter)
        {
            // Organisation ids come from the permission service for the business object formid;
            // with none, "1=0" matches no row.
            string rightfilter = string.Empty;
            var orgs = new List<Organization>();
            BusinessObject bo = new BusinessObject { Id = formid };//根据业务对象找到权限
            IPermissionService _permService = ServiceHelper.GetService<IPermissionService>();
            //取权限
            List<Int64> partionOrgIds = _permService.GetPermissionOrg(ctx, bo, "6e44119a58cb4a8e86f6c385e14a17ad");//对于普通用户，没有任何权限
            rightfilter = ListUtils.IsEmpty(partionOrgIds) ? "1=0" : string.Format("t0.forgid in({0})", string.Join(",", partionOrgIds));

            // Joins the base filter with the permission condition, so both must hold.
            rightfilter = StringUtils.JoinFilterString(orgFilter, rightfilter);

            orgs = GetOrganizations(ctx, rightfilter);
            return orgs;
        }

        private List<Organization> GetOrganizations(Context ctx, string filter)
        {
            // Applies the filter to the head entity of ORG_Organizations through the view service
            // and casts each result to Organization.
            OQLFilter selectfilter = OQLFilter.CreateHeadEntityFilter(filter);
            IViewService _viewService = ServiceHelper.GetService<IViewService>();
            var orgList = _viewService.Load(ctx, "ORG_Organizations", null, selectfilter);
            var orgs = Array.ConvertAll(orgList, v => (Organization)v);
            // Gives an empty list when the conversion yields null.
            if (orgs != null)
            {
                return orgs.ToList();
            }
            return new List<Organization>();
        }
        #endregion

        #region 读取邮箱企业参数表

        /// <summary>
        /// 读取企业邮箱参数
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <returns></returns>
        public EnterpriseMB GetEnterpriseMBPara(Context ctx)
        {
            // A null context returns an empty EnterpriseMB. Otherwise the values come from the
            // default (org 0, book 0) row of BOS_EnterpriseEmail, and any field not set stays at
            // its default when that row is absent.
            EnterpriseMB enterEmail = new EnterpriseMB();
            if (ctx == null)
            {
                return enterEmail;
            }
            DynamicObject objDv = this.Load(ctx, 0, 0, "BOS_EnterpriseEmail");
            if (objDv != null)
            {
                // Keeps only the part after the first '@'; a blank email or one without '@' has no
                // such part and gives an empty string.
                string[] emailParts = Convert.ToString(objDv["Email"]).Split('@');
                enterEmail.Email = emailParts.Length > 1 ? emailParts[1] : string.Empty;
                // The token fields are cast straight to string, so a stored value of another type
                // throws here.
                enterEmail.TokenKey = (string)objDv["Otoken"];
                enterEmail.TokenSecret = (string)objDv["Osecret"];
                enterEmail.MicroBlogUrl = (string)objDv["MicroBlogUrl"];
                enterEmail.CompanyNetworkID = (string)objDv["CompanyNetworkID"];
            }
            return enterEmail;
        }
        #endregion

        #region 缓存控制
        /// <summary>
        /// 清除和组织相关的参数
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="orgId"></param>
        public bool DeleteParametersByOrg(Context ctx, Int64 orgId)
        {
            // Deletes every parameter row for the organisation, across all forms, books and
            // policies; this method does not touch the parameter cache. It returns true whenever
            // Execute returns.
            string sql = string.Format("DELETE FROM {0} WHERE FOrgId={1}", "T_BAS_SysParameter", orgId);
            DBUtils.Execute(ctx, sql);
            return true;
        }

        /// <summary>
        /// 清除和账簿相关的参数
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="acctBookId"></param>
        /// <returns></returns>
        public bool DeleteParametersByAcctBook(Context ctx, Int64 acctBookId)
        {
            // Deletes every parameter row for the account book, across all organisations and
            // forms; the cache is not touched here and the result is always true.
            string sql = string.Format("DELETE FROM {0} WHERE FAcctBookId={1}", "T_BAS_SysParameter", acctBookId);
            DBUtils.Execute(ctx, sql);
            return true;
        }

        /// <summary>
        /// 初始化账簿参数
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="orgId"></param>
        /// <param name="acctBookId"></param>
        /// <returns></returns>
        public bool InitParametersByAcctBook(Context ctx, Int64 orgId, Int64 acctBookId)
        {

            // For each released parameter flagged as an account book parameter, reads the template
            // row at the data center organisation and preset book with no cache and saves it under
            // the given organisation and book with warnings ignored. Load's organisation-0
            // fallback applies when the template row is missing and that organisation id is
            // non-zero.
            OQLFilter oqlfilter = OQLFilter.CreateHeadEntityFilter(" FIsAcctBook = '1'");
            ViewService _viewService = new ViewService();
            MetaDataService _metaDataService = new MetaDataService();
            var objs = _viewService.Load(ctx, "BOS_ReleaseParameter", null, oqlfilter);
            var list_releaseParameter = Array.ConvertAll(objs, v => (ReleaseParameter)v);
            DynamicObject dv_ReleaseParameter = null;
            BusinessInfo fi_Model = null;
            foreach (var rp in list_releaseParameter)
            {
                // bIsRunTime is false, so the template is read from the database rather than taken
                // from the cache.
                dv_ReleaseParameter = this.Load(ctx, Convert.ToInt64(Kingdee.BOS.Core.FormConst.DataCenterOrgID), Convert.ToInt64(FormConst.PreAcctBookID), rp.ObjectTypeId_Id, 0, false);
                fi_Model = ((FormMetadata)_metaDataService.Load(ctx, rp.ObjectTypeId_Id, true)).BusinessInfo;
                if (dv_ReleaseParameter != null)
                {
                    // For parameters of the GL class, the profit account settings are cleared
                    // before saving. Both the object properties and their _Id companions are
                    // reset, so the new book starts without them.
                    if (StringUtils.EqualsIgnoreCase(rp.PubClassId, "GL"))
                    {
                        //删除科目类型设置
                        dv_ReleaseParameter["AcctProfitAssign"] = null;
                        dv_ReleaseParameter["AcctProfit"] = null;
                        dv_ReleaseParameter["AcctProfitAssign_Id"] = 0;
                        dv_ReleaseParameter["AcctProfit_Id"] = 0;
                    }
                    // Rows whose template could not be loaded are skipped, and the method still
                    // returns true.
                    this.Save(ctx, fi_Model, dv_ReleaseParameter, orgId, acctBookId, true);
                }
            }
            return true;
        }
        #endregion

        #region 单据表头参数
        /// <summary>
        /// 读取单据参数，带缓存
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="formIds">读取的单据编码</param>
        /// <returns></returns>
        public DynamicObject[] LoadBillGlobalParameterWithCache(Context ctx, string[] formIds)
        {
            // Serves bill global parameters from the cache and queries only the ids that are
            // neither cached nor marked empty. Example: ["A", "B", "C"], with A cached and B
            // marked empty, queries C only, and marks C empty if no row comes back. Cached objects
            // come first in the result, then loaded ones, so the order need not follow formIds.
            List<DynamicObject> lstDyList = new List<DynamicObject>();//需要返回的缓存的所有列表
            // The using block disposes the cache manager once the lookups and writes are done.
            using (IKCacheManager cache = KCacheManagerFactory.Instance.GetCacheManager("BOS_BillGlobalParameter", ctx.GetDBCacheKey()))
            {
                List<string> lstFormids = new List<string>(); //缓存里没有的单据集合

                DynamicObject dyFormObj;
                foreach (var fId in formIds)
                {
                    dyFormObj = cache.Get(fId) as DynamicObject;
                    if (dyFormObj != null)
                    {
                        lstDyList.Add(dyFormObj);
                        continue;
                    }
                    object emptyObj = cache.Get(fId + "_" + EMPTY);
                    // Ids with an empty marker are left out of the query and of the result.
                    if (emptyObj == null || emptyObj.ToString() != EMPTY)
                    {
                        lstFormids.Add(fId);//防止缓存穿透，在数据库里没有的，将不再访问数据库（查询数据库消耗的时间也远大于内存取数）
                    }
                }

                if (lstFormids.Count > 0)
                {
                    OQLFilter oqlfilter = new OQLFilter()
                    {
                        new OQLFilterHeadEntityItem()
                        {
                            // Single quotes inside ids are doubled so each id stays a single
                            // literal in the IN list.
                            FilterString = string.Format("FFORMID IN('{0}')", string.Join("','", lstFormids.Select(id => id == null ? id : id.Replace("'", "''"))))
                        }
                    };
                    var orgList = ServiceHelper.GetService<IViewService>().Load(ctx, "BOS_BillGlobalParameter", null, oqlfilter);
                    foreach (var formObj in orgList)
                    {
                        lstDyList.Add(formObj);
                        // Loaded objects are cached under the FORMID value of the row itself.
                        cache.Put(((DynamicObject)formObj)["FORMID"].ToString(), formObj);
                    }
                    // When the row count matches the requested count, every id is taken as found
                    // and no markers are written.
                    if (orgList.Length < lstFormids.Count)
                    {
                        DynamicObject emptyParamObj;
                        foreach (var emptyParamId in lstFormids)
                        {
                            // Ids are matched case-insensitively against everything gathered so
                            // far; only ids with no match get an empty marker.
                            emptyParamObj = lstDyList.FirstOrDefault(f => StringUtils.EqualsIgnoreCase(f["FORMID"].ToString(), emptyParamId));
                            if (emptyParamObj == null)
                            {
                                cache.Put(emptyParamId + "_" + EMPTY, EMPTY);
                            }
                        }
                    }
                }
            }
            return lstDyList.ToArray();
        }

        /// <summary>
        /// 清理单据参数缓存
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="formIds"></param>
        public void ClearCacheOfBillGlobalParameter(Context ctx, string[] formIds)
        {
            // Removes both the object key and the empty marker key for each non-blank id. Blank
            // ids are skipped, and a list with only blank ids still calls ClearCache with an empty
            // key list.
            var service = new BusinessDataService();
            List<string> keys = new List<string>();
            foreach (var formId in formIds)
            {
                if (!string.IsNullOrWhiteSpace(formId))
                {
                    if (StringUtils.EqualsIgnoreCase(formId, "BOS_PlatformConfig"))
                    {
                        // Clearing BOS_PlatformConfig also clears the "LimitPolicy" cache for the
                        // database.
                        CacheUtil.ClearCache(ctx.DBId, "LimitPolicy");
                    }
                    keys.Add(formId);
                    keys.Add(formId + "_" + EMPTY);
                }
            }
            service.ClearCache("BOS_BillGlobalParameter", ctx.GetDBCacheKey(), keys);
        }

        /// <summary>
        /// 获取平台设置配置的指定字段用于生成云之家通讯录备用选项
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="MetaDataId">单据编码</param>
        /// <returns></returns>
        public string[] GetCloudContactsBaseField(Context ctx, string MetaDataId)
        {
            // Returns null when the context has no light app or its openid is blank.
            if (ctx.LightApp == null || string.IsNullOrWhiteSpace(ctx.LightApp.openid))
            {
                return null;
            }

            List<string> fields = new List<string>();
            // Requests for either of the two configuration forms read below return null.
            if (MetaDataId == "BOS_XunTongContactsConfig" ||
                MetaDataId == "BOS_XunTongConfig")
            {
                return null;
            }
            var objDv = this.Load(ctx, 0, 0, "BOS_XunTongConfig");
            // The contacts configuration is read only when the main configuration has a non-blank
            // FEID.
            if (objDv != null
                && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(objDv["FEID"])
                )
            {

                var objConfig = this.Load(ctx, 0, 0, "BOS_XunTongContactsConfig");
                if (objConfig != null && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(objConfig["ContactsEntity"]))
                {
                    // Each entry whose type has FBaseObject_Id contributes
                    // "baseObjectId,phoneField", for example "101,FMobile".
                    var dycObj = objConfig["ContactsEntity"] as DynamicObjectCollection;
                    if (dycObj.Count > 0)
                        foreach (var dyObj in dycObj)
                        {
                            // Entries whose type lacks FBaseObject_Id are skipped.
                            if(dyObj.DynamicObjectType.Properties.Contains("FBaseObject_Id"))
                                fields.Add(dyObj["FBaseObject_Id"].ToString() + "," + dyObj["FPhoneField"].ToString());
                        }

                }
            }
            // No collected entries gives null rather than an empty array.
            if (fields.Count > 0)
                return fields.ToArray();
            else
                return null;
        }

        /// <summary>
        /// 获取单据编码对应的单据参数
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="formId"></param>
        /// <returns></returns>
        public BillGlobalParameter GetBillParameter(Context ctx, string formId)
        {
            //将单据参数放入缓存
            var dyObj = LoadBillGlobalParameterWithCache(ctx, new string[] { formId });
            // Goes through the cached loader, so an id already marked empty returns null without a
            // query; only the first returned object is wrapped.
            if (dyObj.Length > 0)
            {
                return new BillGlobalParameter(dyObj[0]);
            }
            return null;
        }
        #endregion

        #region 核算项目显示方式设置
        /// <summary>
        /// 获取核算项目显示方式
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public Dictionary<string,Enu_FlexDimFormatType> GetFlexDimFormatType(Context ctx)
        {
            // Maps three platform configuration settings to flex detail form ids with their
            // display format, caching the dictionary. Any exception is swallowed and resultDict is
            // returned as far as it was filled; when the failure comes before the cache write,
            // nothing is cached.
            Dictionary<string, Enu_FlexDimFormatType> resultDict = new Dictionary<string, Enu_FlexDimFormatType>();
            try
            {
                // The cache key comes from this composite id rather than the plain form id that
                // GetParamter would use, so the dictionary is kept apart from the cached form
                // object.
                string paraId = "FlexDimFormatType$BOS_PlatformConfig";
                //获取缓存键
                string cacheKey = SysParaSave.GetParameterCacheKey(paraId, 0, 0, 0);

                //获取Cache对象
                IKCacheManager c = KCacheManagerFactory.Instance.GetCacheManager("Para_Cache_SystemParameterRegion", ctx.GetDBCacheKey());

                //看看是否有缓存
                Dictionary<string, Enu_FlexDimFormatType> paramterCache = c.Get(cacheKey) as Dictionary<string, Enu_FlexDimFormatType>;
                if (paramterCache == null)
                {
                    //判断是不是空的
                    object EMPTY_obj = c.Get(cacheKey + "_" + EMPTY);
                    // A marker from an earlier empty read returns an empty dictionary without
                    // querying.
                    if (EMPTY_obj != null && EMPTY_obj.ToString() == EMPTY)
                    {
                        return resultDict;
                    }
                }

                if (paramterCache == null)
                {
                    //获取参数XML
                    string xml = GetParamterXML(ctx, 0, 0, "BOS_PlatformConfig", 0L);
                    if (string.IsNullOrEmpty(xml))
                    {
                        c.Put(cacheKey + "_" + EMPTY, EMPTY);
                        return resultDict;
                    }

                    //定义配置
                    Dictionary<string, string> param_formType = new Dictionary<string, string>();
                    // Each setting name maps to the flex detail form id used as the result key.
                    param_formType["FComboAuxDimFormat"] = "BD_FLEXSITEMDETAILV";
                    param_formType["FComboStockDimFormat"] = "BD_FLEXVALUESDETAIL";
                    param_formType["FComboCheckDimFormat"] = "BD_FLEXITEMDETAILV";
                    var paramNames = param_formType.Keys.ToList();
                    //获取单据设置参数
                    Dictionary<string, string> param_value =new Dictionary<string, string> ();
                    XmlDocument document = new XmlDocument();
                    document.LoadXml(xml);
                    foreach (var pName in paramNames)
                    {
                        // "//name" finds the element at any depth, and only its first match is
                        // used; a name with no element is left out of the result.
                        XmlNodeList nodeList = document.SelectNodes(string.Format("//{0}", pName));
                        if (nodeList.Count > 0)
                        {
                            param_value[pName] = nodeList[0].InnerText;
                        }
                    }

                    //解析参数
                    foreach (var item in param_value)
                    {
                        if (param_formType.ContainsKey(item.Key))
                        {
                            // Enum.Parse accepts a member name or a numeric string. Text that is
                            // neither throws, which drops into the catch and leaves the dictionary
                            // uncached.
                            var formatType = (Enu_FlexDimFormatType)Enum.Parse(typeof(Enu_FlexDimFormatType), item.Value);
                            resultDict[param_formType[item.Key]] = formatType;
                        }
                    }
                    //放入缓存
                    c.Put(cacheKey, resultDict);
                }
                else
                {
                    resultDict = paramterCache;
                }
            }
            catch
            {
                //不处理
            }
            return resultDict;
        }
        #endregion

        #region 静态方法
        public static object GetParamterValue(Context ctx, long orgId, long acctBookId, string parameterObjId,
                                            string parameterName, long acctpolicyID = 0L)
        {
            // A new instance per call gives the same result as the instance GetParamter, including
            // the organisation-0 fallback and default creation.
            var systemParameterService = new SystemParameterService();

            return systemParameterService.GetParamter(ctx, orgId, acctBookId, parameterObjId, parameterName, acctpolicyID);
        }
        /// <summary>
        /// 获取在当前组织中设置了参数的组织列表
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <returns></returns>
        public List<string> GetExistOrgIds(Context ctx, string parameterObjId)
        {
            // Returns the distinct non-zero organisation ids that have at least one parameter row,
            // read as strings. A null or empty parameterObjId searches all forms; otherwise only
            // rows of that form count.
            List<string> result = new List<string>();

            List<SqlParam> pars = new List<SqlParam>();
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT DISTINCT FOrgId FROM T_BAS_SysParameter WHERE FOrgId !=0");
            if (!string.IsNullOrEmpty(parameterObjId))
            {
                 sb.AppendLine(" AND FParameterObjId = @FParameterObjId");
                 pars.Add(new SqlParam("@FParameterObjId", KDDbType.String, parameterObjId));
            }
            string sql = sb.ToString();
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, pars))
            {
                while (reader.Read())
                {
                    string orgId = DBReaderUtils.GetString(reader, "FOrgId");
                    result.Add(orgId);
                }
                reader.Close();
            }
            return result;
        }

        public virtual IOperationResult Save(
            Context ctx,
            string parameterObjId,
            DynamicObject obj,
            long orgId, long acctBookId, long acctpolicyId = 0)
        {
            // Resolves the metadata from the id through OrmUtil. The id passed in, not
            // info.GetForm().Id, becomes the row key and the push's form id.
            BusinessInfo info = OrmUtil.GetBusinessInfo(ctx, parameterObjId);
            FormOperation fo = info.GetForm().FormOperations.Where(p => p.OperationId == FormOperation.Operation_Save).FirstOrDefault();
            // As in the other Save overload, a missing Save operation is built and added to the
            // form's list.
            if (fo == null)
            {
                fo = new FormOperation()
                {
                    Operation = "Save",
                    OperationId = FormOperation.Operation_Save
                };
                info.GetForm().FormOperations.Add(fo);
            }

            var objects = new DynamicObject[] { obj };
            OperateOption operateOption = OperateOption.Create();
            // This overload never ignores warnings, so any warning from the save applies.
            operateOption.SetIgnoreWarning(false);

            AbstractSave save = new SysParaSave(ctx);
            save.Initialize(info, fo.Operation, operateOption);
            (save as SysParaSave).ParameterObjId = parameterObjId;
            (save as SysParaSave).OrgId = orgId;
            (save as SysParaSave).AcctBookId = acctBookId;
            (save as SysParaSave).AcctpolicyID = acctpolicyId;
            // Key parts go on SysParaSave after Initialize and before Excute, exactly as in the
            // other overload.
            IOperationResult result = save.Excute(objects);

            if (orgId == 0 && result.IsSuccess)
            {
                // As in the other overload, only a successful save at organisation 0 pushes the
                // controlled fields down.
                SynFieldValue(ctx, info, obj, parameterObjId);
            }
            return result;
        }

        #endregion
    }
}
