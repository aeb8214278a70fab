/*
 * Loads business data objects by primary key through the ORM data manager, optionally followed by
 * a reference-data pass that fills in the basic-data objects the records point to. Filtered and
 * query-driven loads work in two steps: first a SQL query collects primary keys, then the records
 * are read by key, either straight from the database or through the entity cache in LoadWithCache.
 * Bill-type parameter objects are rebuilt from the XML stored in T_BAS_BILLTYPE, or from form
 * defaults when no XML is stored, and at runtime they are kept in a per-database cache. Several
 * loaders clear the dirty state that the reference-data pass leaves behind, so freshly read
 * records do not look edited.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Kingdee.BOS.App.Core.PlugInProxy;
using Kingdee.BOS.App.Core.Query;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity.BillType;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.QueryElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.Cvp;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Drivers;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Serialization;
using Kingdee.BOS.Util;
using Kingdee.BOS.AppServer;
using System.Linq;
using Kingdee.BOS.Log;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 业务数据读取器类
    /// 提供单据、视图、报表取数通用方法
    /// </summary>
    /// <example>
    /// <code>
    ///  BusinessDataReader dataReader = new BusinessDataReader(this.Context);
    ///     using (new SessionScope())
    ///     {
    ///         DynamicObject obj = dataReader.LoadSingle(100047, BusinessInfoService.GetBusinessInfo(this.Context, this.ViewId).GetDynamicObjectType()); 
    ///     }
    /// </code>
    /// </example>
    public class BusinessDataReader : AppServerObject
    {

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="ctx">上下文信息</param>
        public BusinessDataReader(Context ctx) : base(ctx)
        {
        }

        /// <summary>
        /// 根据类型加载指定对象
        /// </summary>
        /// <param name="type">类型</param>
        /// <param name="pk">主键值</param>
        /// <param name="loadReferenceData">是否同时加载子资料(因为子资料带类型)</param>
        /// <param name="option">操作选项</param>
        /// <returns>指定对象，不存在则返回null</returns>
        public DynamicObject LoadSingle(object pk, DynamicObjectType type, bool loadReferenceData = false, OperateOption option = null)
        {
            // The data manager read and the reference-data pass both run inside this
            // ReadOnlyDBScope, which is disposed on return.
            using (new ReadOnlyDBScope(-1))
            {


                IDbDriver dbDriver = new OLEDbDriver(Context);
                IDataManager dataManager = DataManagerUtils.GetDataManager(type, dbDriver);

                // The reference pass below only runs on a found record, so a missing key returns
                // null without further work.
                DynamicObject result = (DynamicObject)dataManager.Read(pk, option);
                if (loadReferenceData && result != null)
                {
                    //带子资料
                    LoadReferenceObjectManager refObjManager = new CachedLoadReferenceObjectManager(Context, type, dbDriver, false);
                    // Only the root object's state is reset afterwards; the BusinessInfo overload
                    // instead walks child collections through SetDataEntityDirty.
                    refObjManager.Load(result);
                    // 排除loadReferenceData导致dataObject被设置为脏数据
                    result.DataEntityState.SetDirty(false);
                }

                return result;
            }


        }
        /// <summary>
        /// （该方法用于前台脱离后台业务）
        /// 根据类型加载指定对象
        /// </summary>
        /// <param name="type">类型</param>
        /// <param name="pk">主键值</param>
        /// <param name="option">操作选项</param>
        /// <returns>指定对象，不存在则返回null</returns>
        public DynamicObject LoadSingleNoDirty(object pk, DynamicObjectType type, OperateOption option)
        {
            using (new ReadOnlyDBScope(-1))
            {
                IDbDriver dbDriver = new OLEDbDriver(Context);
                IDataManager dataManager = DataManagerUtils.GetDataManager(type, dbDriver);

                DynamicObject result = (DynamicObject)dataManager.Read(pk, option);
                if (result != null)
                {
                    //带子资料
                    CachedLoadReferenceObjectManager refObjManager = new CachedLoadReferenceObjectManager(Context, type, dbDriver, false);
                    // ClearDirty is set before Load so the manager clears the state itself;
                    // reference data is always loaded here, and no separate SetDirty call follows.
                    refObjManager.ClearDirty = true;
                    refObjManager.Load(result);
                }

                return result;
            }
        }
        
        /// <summary>
        /// 根据类型加载指定对象
        /// </summary>
        /// <param name="type">类型</param>
        /// <param name="pk">主键值</param>
        /// <param name="loadReferenceData">是否同时加载子资料(因为子资料带类型)</param>
        public object LoadSingle(object pk, IDataEntityType type, bool loadReferenceData = false, OperateOption option = null)
        {
            using (new ReadOnlyDBScope(-1))
            {
                IDbDriver dbDriver = new OLEDbDriver(Context);
                IDataManager dataManager = DataManagerUtils.GetDataManager(type, dbDriver);

                // The result is typed object because an IDataEntityType need not describe a
                // DynamicObject, so the dirty reset below goes through the type rather than the
                // object.
                object result = dataManager.Read(pk, option);
                if (loadReferenceData && result != null)
                {
                    //带子资料
                    LoadReferenceObjectManager refObjManager = new CachedLoadReferenceObjectManager(Context, type, dbDriver);
                    // Load marks the object dirty, which the following SetDirty call through the
                    // type undoes.
                    refObjManager.Load(result);
                    // 排除loadReferenceData导致dataObject被设置为脏数据
                    type.SetDirty(result, false);
                }

                return result;
            }
        }

        /// <summary>
        /// 根据类型加载指定对象
        /// </summary>
        /// <param name="type">类型</param>
        /// <param name="pk">主键值</param>
        /// <param name="loadReferenceData">是否同时加载子资料(因为子资料带类型)</param>
        public DynamicObject LoadSingle(object pk, BusinessInfo businessInfo, OQLFilter oFilter, bool loadReferenceData = false)
        {
            // Works in two steps: a filter query decides whether the key passes the filter, then
            // the full record is read by key with the data manager.
            string pkName = businessInfo.GetForm().PkFieldName;
            List<SelectorItemInfo> selector = new List<SelectorItemInfo>();
            selector.Add(new SelectorItemInfo(pkName));
            string tableName = string.Empty;
            string where = string.Empty;
            #region 过滤
            if (oFilter != null)
            {
                // Only the first head-entity filter item is used here, whereas TakeFilterString
                // joins all of them.
                var filter = oFilter.FirstOrDefault(o => o is OQLFilterHeadEntityItem) as OQLFilterHeadEntityItem;
                if (filter != null)
                {
                    where = filter.FilterString;
                }

            }
            #endregion
            IDataRecord[] reader = null;
            // With no head-entity filter the existence check is skipped and the record is read
            // directly.
            if (where.Length > 0)
            {
                // Example: numeric key 1001 with filter "A=1" gives " PK=1001  AND (A=1) "; a
                // string key O'B is quoted with its apostrophe doubled, giving PK='O''B'.
                if (businessInfo.GetForm().PkFieldType == EnumPkFieldType.String)
                {
                    where = string.Format(" {1}='{2}' AND ({0}) ", where, pkName, pk.ToString().Replace("'", "''"));
                }
                else
                {
                    where = string.Format(" {1}={2}  AND ({0}) ", where, pkName, pk.ToString());
                }

                var builder = new DynamicSqlBuilder(Context, new QueryInfo(businessInfo), where, tableName, selector);

                var sql = builder.BuildSqlForQuery();

                // Rows are only counted; no rows means the key fails the filter, so null is
                // returned before any record is read.
                reader = DBUtils.ExecuteEnumerable(Context, sql).Select(p => p).ToArray();
                if (reader == null || reader.Length == 0)
                {
                    return null;
                }
            }
            IDbDriver dbDriver = new OLEDbDriver(Context);
            DynamicObjectType dt = businessInfo.GetDynamicObjectType();
            IDataManager dataManager = DataManagerUtils.GetDataManager(dt, dbDriver);
            // The record comes from the data manager, not from the filter query, so it holds every
            // property of the form's type.
            DynamicObject result = (DynamicObject)dataManager.Read(pk, null);
            if (loadReferenceData && result != null)
            {

                // Per-entry filters for ItemClassField values are handed to the reference loader
                // so each entry's basic data is looked up under the right form id.
                Dictionary<string, string> extraFilterWhereList = GetItemClassFieldWhere(businessInfo, result);//自定义类别基础资料 过滤代码
                //带子资料
                CachedLoadReferenceObjectManager refObjManager = new CachedLoadReferenceObjectManager(Context, dt, dbDriver);

                refObjManager.Load(new object[] { result }, extraFilterWhereList);
                // 排除loadReferenceData导致dataObject被设置为脏数据
                SetDataEntityDirty(result);
            }
            return result;

        }

        /// <summary>
        /// Clears the dirty flag on the object, then recurses into every item of every collection
        /// property, so whole entry trees become clean.
        /// </summary>
        private void SetDataEntityDirty(DynamicObject obj)
        {
            obj.DataEntityState.SetDirty(false);
            //设置子实体脏
            foreach (IDataEntityProperty p in obj.GetDataEntityType().Properties)
            {
                if (p is ICollectionProperty)
                {
                    var value = p.GetValueFast(obj);
                    SetDirtyCollectionProperty((IList)value, p);
                }
            }
        }

        /// <summary>
        /// Applies SetDataEntityDirty to each list element in turn; the property argument is passed
        /// along but not read here.
        /// </summary>
        private void SetDirtyCollectionProperty(IList list, IDataEntityProperty p)
        {
            for (int i = 0; i < list.Count; i++)
            {
                SetDataEntityDirty(list[i] as DynamicObject);
            }
        }

        /// <summary>
        /// 自定义类别过滤代码
        /// </summary>
        /// <param name="businessInfo"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        private static Dictionary<string, string> GetItemClassFieldWhere(BusinessInfo businessInfo, DynamicObject obj)
        {
            // The dictionary key is the ItemClassField's PropertyName and the value is a SQL
            // condition; fields whose control field sits on the same entity get no entry.
            Dictionary<string, string> extraFilterWhereList = new Dictionary<string, string>();

            foreach (var field in businessInfo.GetFieldList())
            {
                // Only ItemClassField fields placed on entry entities are considered; such fields
                // on the header are skipped.
                if (field is ItemClassField && field.Entity is EntryEntity)
                {
                    string name = ((ItemClassField)field).ControlFieldKey;
                    // ControlFieldKey names the companion ItemClassTypeField that stores the form
                    // id chosen for the basic data.
                    ItemClassTypeField f = (ItemClassTypeField)businessInfo.GetField(name);
                    if (f == null)
                    {
                        // A missing control field is a configuration error, reported with the form
                        // name, field name and the unresolved key.
                        throw new KDException(string.Empty,
                            string.Format(ResManager.LoadKDString("业务对象[{0}]上的字段[{1}]上设置的标识为[{2}]的多类别基础资料列表不存在！", "00215132030033695", SubSystemType.BOS),
                            businessInfo.GetForm().Name,
                            field.Name,
                            name));
                    }
                    if (!field.Entity.Key.Equals(f.Entity.Key))
                    {
                        // The condition reads the control field's value from the passed object,
                        // e.g. value XYZ gives " <ViewName>.FFORMID = 'XYZ' ", with apostrophes
                        // doubled.
                        var where = string.Format(" {0}.FFORMID = '{1}' ", f.ViewName, obj[f.DynamicProperty.Name].ToString().Replace("'", "''"));
                        extraFilterWhereList.Add(field.PropertyName, where);
                    }
                }
            }

            return extraFilterWhereList;

        }



        /// <summary>
        /// 类型加载单据类型参数
        /// </summary>
        /// <param name="businessInfo">表单元数据信息</param>
        /// <param name="billTypeId">单据类型ID</param>
        /// <param name="bRunTime">是否运行期</param>
        /// <returns>单据类型参数对象</returns>
        public DynamicObject LoadBillTypePara(BusinessInfo businessInfo, string billTypeId, bool bRunTime)
        {
            // 获取业务对象的参数对象缓存,缓存使用FormId，防止多个单据使用一个单据类型ID时缓存混淆
            string cacheKey = string.Format("{0}_{1}_BOS_BILLTYPEPARACache", billTypeId, businessInfo.GetForm().Id);

            // Only runtime calls read or write the cache; design-time calls always rebuild from
            // the database. Example key for billTypeId B1 on form F1:
            // "B1_F1_BOS_BILLTYPEPARACache".
            if (bRunTime)
            {
                DynamicObject retObj = CacheUtil.GetCache(Context.DBId, GetType().Namespace, cacheKey) as DynamicObject;
                if (retObj != null)
                {
                    return retObj;
                }
            }
            string paraXmlString = string.Empty;
            // The bill type id is passed as a parameter; only the parameter XML column is read.
            string sql = string.Format("SELECT FParaSettingXML FROM {0} WHERE FBILLTYPEID = @FBILLTYPEID ", "T_BAS_BILLTYPE");

            List<SqlParam> paramList = new List<SqlParam>();
            paramList.Add(
                new SqlParam("@FBILLTYPEID", System.Data.DbType.AnsiString, billTypeId));
            DynamicObjectCollection list = DBUtils.ExecuteDynamicObject(Context, sql,commandParameters: paramList.ToArray());

            // No row or a NULL XML column both fall back to a freshly created object filled with
            // the form's default values.
            if (list.Count == 0 || list[0]["FParaSettingXML"] == null)
            {
                //如果找不到单据类型参数信息,取参数类的默认值

                using (DynamicFormModelProxy proxy = DynamicFormModelHelper.CreateModelProxy(Context, businessInfo,
                    new Kingdee.BOS.App.Core.DefaultValueService.DefaultValueCalculator()))
                {
                    // BeginIniti, CreateNewData and EndIniti are called in this order so the
                    // default value calculator fills the new data object.
                    proxy.BeginIniti();
                    proxy.CreateNewData();
                    proxy.EndIniti();

                    if (bRunTime)
                    {
                        // The default object is cached too, so later runtime calls return it
                        // without querying again.
                        CacheUtil.SetCache(Context.DBId, GetType().Namespace, cacheKey, proxy.DataObject);
                    }

                    return proxy.DataObject;
                }
            }
            else
            {
                paraXmlString = list[0]["FParaSettingXML"].ToString();
            }

            // For databases other than SQL Server and PostgreSQL the stored XML passes through
            // FixedOrcalXMLString before it is deserialized.
            if (Context.DatabaseType != DatabaseType.MS_SQL_Server && Context.DatabaseType != DatabaseType.PostgreSQL)
            {
                paraXmlString = StringUtils.FixedOrcalXMLString(paraXmlString);
            }

            // The binder maps the XML onto the form's dynamic object type, and its culture is set
            // before deserialization runs.
            DcxmlBinder binder = new DynamicObjectDcxmlBinder(businessInfo);
            DcxmlSerializer serialization = new DcxmlSerializer(binder);
            System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo(2052); // 简体中文
            //获得编码的字符串
            binder.Culture = culture;
            DynamicObject obj = null;

            try
            {
                obj = (DynamicObject)serialization.DeserializeFromString(paraXmlString);
                IDbDriver driver = new OLEDbDriver(Context);
                DynamicObjectType type = obj.DynamicObjectType;

                CachedLoadReferenceObjectManager refObjManager = new CachedLoadReferenceObjectManager(Context, type,
                    driver);
                // References are loaded before caching, so cached parameter objects already carry
                // their basic data.
                refObjManager.Load(obj);
                if (bRunTime)
                {
                    CacheUtil.SetCache(Context.DBId, GetType().Namespace, cacheKey, obj);
                }
            }
            catch (Exception)
            {
            }

            return obj;

        }

        /// <summary>
        /// 根据传入条件加载单据类型
        /// </summary>
        /// <param name="formId">表单ID</param>
        /// <param name="fieldName">单据类型字段标识名</param>
        /// <param name="fieldvalue">单据类型上字段值</param>
        /// <param name="businessInfo">业务对象上下文</param>
        /// <returns>单据类型集合</returns>
        public List<SimpleBillType> GetBillTypeInfos(string formId, string fieldName, string fieldvalue, BusinessInfo businessInfo)
        {
            // Returns the bill types of formId whose parameter object has fieldName equal to
            // fieldvalue, or every bill type when fieldvalue is blank.
            List<SimpleBillType> infoList = new List<SimpleBillType>();
            string sql =
                string.Format("SELECT FNUMBER, FBILLTYPEID, FISDEFAULT, FPARASETTINGXML FROM {0} WHERE FBILLFORMID = @FBILLFORMID ", "T_BAS_BILLTYPE");
            List<SqlParam> paramList = new List<SqlParam>();
            paramList.Add(
                new SqlParam("@FBILLFORMID", KDDbType.AnsiString, formId));

            List<Tuple<string, string, string, bool>> resultSet = new List<Tuple<string, string, string, bool>>();
            // All rows are copied into tuples first, so the reader is closed before model proxies
            // and reference loading reach the database again.
            using (IDataReader csr = DBUtils.ExecuteReader(Context, sql, paramList))
            {
                while (csr.Read())
                {
                    string formXml = csr["FParaSettingXML"] as string;
                    // FISDEFAULT is read as a number and converted, so 1 becomes true and 0
                    // becomes false.
                    resultSet.Add(new Tuple<string, string, string, bool>(formXml, csr["FBILLTYPEID"].ToString(), csr["FNUMBER"].ToString(), Convert.ToBoolean(Convert.ToInt16(csr["FISDEFAULT"]))));
                }
            }

            List<DynamicObject> objs = new List<DynamicObject>();
            foreach (var item in resultSet)
            {
                #region 反序列化成对象
                string formXml = item.Item1;
                DynamicObject obj;
                // Blank XML gets a default object built through the same three-step proxy
                // initialisation used in LoadBillTypePara.
                if (string.IsNullOrWhiteSpace(formXml))
                {
                    //如果找不到单据类型参数信息,取参数类的默认值               
                    using (DynamicFormModelProxy proxy = DynamicFormModelHelper.CreateModelProxy(Context, businessInfo,
                            new Kingdee.BOS.App.Core.DefaultValueService.DefaultValueCalculator()))
                    {
                        proxy.BeginIniti();
                        proxy.CreateNewData();
                        proxy.EndIniti();
                        obj = proxy.DataObject;
                    }
                }
                else
                {
                    if (Context.DatabaseType != DatabaseType.MS_SQL_Server && Context.DatabaseType != DatabaseType.PostgreSQL)
                    {
                        formXml = StringUtils.FixedOrcalXMLString(formXml);
                    }
                    DcxmlBinder binder = new DynamicObjectDcxmlBinder(businessInfo);
                    DcxmlSerializer serialization = new DcxmlSerializer(binder);
                    System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo(2052); // 简体中文
                    //获得编码的字符串
                    binder.Culture = culture;
                    obj = (DynamicObject)serialization.DeserializeFromString(formXml);
                }
                #endregion

                // The comparison ignores case; a null field value matches only when fieldvalue is
                // blank.
                if ((obj[fieldName] != null && StringUtils.EqualsIgnoreCase(obj[fieldName].ToString(), fieldvalue))
                    || string.IsNullOrWhiteSpace(fieldvalue))
                {
                    //组装CM传回前台的单据类型信息 
                    SimpleBillType billType = SimpleBillType.Create();
                    billType.Id = item.Item2;
                    billType.Number = item.Item3;
                    billType.IsDefault = item.Item4;
                    billType.BillTypePara = obj;
                    infoList.Add(billType);
                }
                // Every parameter object is collected, matching or not, so one batch reference
                // load covers them all; matching entries share these instances and so see the
                // loaded references.
                objs.Add(obj);
            }


            //加载类型参数的基础资料
            IDbDriver driver = new OLEDbDriver(Context);
            DynamicObjectType type = businessInfo.GetDynamicObjectType();

            CachedLoadReferenceObjectManager refObjManager = new CachedLoadReferenceObjectManager(Context, type,
                driver);
            // The local cache is turned off for this batch so the basic data is loaded without it.
            refObjManager.IsUseLocalCache = false;
            refObjManager.Load(objs.ToArray());

            return infoList;
        }


        /// <summary>
        /// 根据Id列表批量读取单据
        /// </summary>
        /// <param name="pkArray">Id列表</param>
        /// <param name="dt">单据类型</param>
        /// <param name="loadReferenceData">是否加载引用数据</param>
        /// <returns></returns>
        public DynamicObject[] LoadWithCache(object[] pkArray, DynamicObjectType dt, bool loadReferenceData = false, OperateOption option = null)
        {
            // Keys are stored as key.ToString(), so 5 and "5" share one slot; a null placeholder
            // marks each key that must still come from the database.
            Dictionary<object, DynamicObject> ret = new Dictionary<object, DynamicObject>();
            List<object> pks = new List<object>();
            using (DataEntityCacheManager CacheManager = new DataEntityCacheManager(Context, dt))
            {
                foreach (object key in pkArray)
                {
                    object obj;

                    // A cache hit whose property count differs from the requested type is treated
                    // as a miss, and its cache entry is removed so it is read again.
                    if (CacheManager.TryGetFromCache(key, out obj))
                    {
                        //etFromCache时,同一个类型在不同的类型缓存实体，cachedType可能类型不一致
                        // 当字段和表关系不对应，缓存中也会出现属性个数和类型个数不一样的情况;主要自定义重建表之后，缓存的类型没有更新
                        if (dt.Properties.Count != ((DynamicObject)obj).DynamicObjectType.Properties.Count)
                        {
                            pks.Add(key);
                            ret[key.ToString()] = null;
                            CacheManager.RemoveCacheByPrimaryKey(key); // 去掉缓存
                            continue;
                        }

                        // Local cache entries are returned as the cached instance itself; for
                        // other cache types a copy is returned so callers cannot change the cached
                        // object.
                        bool blnAtomicEnabled = dt.CacheType == DataEntityCacheType.Local;

                        // 如果缓存是在Local中,直接返回缓存对象
                        if (blnAtomicEnabled)
                        {
                            ret[key.ToString()] = (DynamicObject)obj;
                        }
                        else
                        {
                            //缓存类型不是Local时要clone,以免在多线程环境下引起问题
                            //2013/11/19增加该机制,解决界面在缓存机制下出现取消单据时影响到业务层的问题
                            DynamicObject objClone = new DynamicObject(dt);
                            //逐个属性复制：简单属性直接赋值，复杂属性深拷贝
                            foreach (DynamicProperty dp in dt.Properties)
                            {
                                // Simple property values are assigned directly, while complex
                                // properties are deep-cloned with OrmUtils.Clone to separate
                                // entries and references from the cached object.
                                object objVal = dp.GetValue((DynamicObject)obj);
                                if (dp is ISimpleProperty)
                                {
                                    dp.SetValue(objClone, objVal);
                                }
                                else
                                {
                                    dp.SetValue(objClone, OrmUtils.Clone(objVal, ((IComplexProperty)dp).ComplexPropertyType, false, false));
                                }
                            }
                            ret[key.ToString()] = objClone;
                        }
                    }
                    else
                    {
                        // Cache misses are collected so the database is read once for all of them.
                        pks.Add(key);
                        ret[key.ToString()] = null;
                    }
                }
                List<DynamicObject> listTemp = new List<DynamicObject>();
                IDbDriver dbDriver = new OLEDbDriver(Context);
                if (pks.Count > 0)
                {
                    IDataManager manager = DataManagerUtils.GetDataManager(dt, dbDriver);
                    // Local-type records go straight into the cache; other records are first
                    // collected so their copies can be cached after reference loading.
                    foreach (object obj in manager.Read(pks.ToArray(), option))
                    {
                        if (dt.CacheType == DataEntityCacheType.Local)
                        {
                            CacheManager.PutCache(obj);
                        }
                        else
                        {
                            listTemp.Add((DynamicObject)obj);
                        }

                        DynamicObject d;
                        // The record's Id fills the placeholder for its key; an existing non-null
                        // entry is left unchanged.
                        ret.TryGetValue((((DynamicObject)obj)["Id"]).ToString(), out d);
                        if (d == null)
                        {
                            ret[(((DynamicObject)obj)["Id"]).ToString()] = (DynamicObject)obj;
                        }
                    }
                }

                // Keys that the database did not return keep a null placeholder and are dropped
                // here, so the result can be shorter than pkArray.
                DynamicObject[] dos = ret.Values.Where(o => o != null).ToArray();
                // The reference load covers cached copies and fresh reads alike, because all of
                // them are in dos.
                if (loadReferenceData && (ret.Count > 0))
                {
                    LoadReferenceObjectManager refObjManager =
                        new CachedLoadReferenceObjectManager(Context, dt, dbDriver);
                    refObjManager.Load(dos);
                }

                // These copies are made after reference loading, so non-Local cache entries
                // include reference data, and the instances returned to the caller are not the
                // cached ones.
                foreach (DynamicObject d in listTemp)
                {
                    DynamicObject objClone = new DynamicObject(dt);
                    //逐个属性复制：简单属性直接赋值，复杂属性深拷贝
                    foreach (DynamicProperty dp in dt.Properties)
                    {
                        object objVal = dp.GetValue(d);
                        if (dp is ISimpleProperty)
                        {
                            dp.SetValue(objClone, objVal);
                        }
                        else
                        {
                            dp.SetValue(objClone, OrmUtils.Clone(objVal, ((IComplexProperty)dp).ComplexPropertyType, false, false));
                        }
                    }
                    CacheManager.PutCache(objClone);
                }

                return dos;
            }
        }

        /// <summary>
        /// 根据Id列表批量读取单据
        /// </summary>
        /// <param name="pkArray">Id列表</param>
        /// <param name="type">单据类型</param>
        /// <param name="loadReferenceData">是否加载引用数据</param>
        /// <returns></returns>
        public DynamicObject[] Load(object[] pkArray, DynamicObjectType type, bool loadReferenceData = false)
        {
            var dbDriver = new OLEDbDriver(Context);
            var dataManager = DataManagerUtils.GetDataManager(type, dbDriver);
            // Duplicate keys are removed before reading, e.g. {5,5,7} reads keys 5 and 7 once
            // each.
            object[] pks = pkArray.Distinct().ToArray();
            DynamicObject[] objs = DataManagerUtils.ToArray<DynamicObject>(dataManager.Read(pks));

            if (loadReferenceData)
            {
                LoadReferenceObjectManager mgr = new CachedLoadReferenceObjectManager(Context, type, dbDriver);

                mgr.Load(objs);
            }

            return objs;
        }

        // 4private方法主要给专业对象框架使用；此版本不支持返回数据的Dirty
        public DynamicObject[] Load4Private(object[] pkArray, DynamicObjectType type, bool loadReferenceData = false)
        {
            var dbDriver = new OLEDbDriver(Context);
            var dataManager = DataManagerUtils.GetDataManager(type, dbDriver);
            object[] pks = pkArray.Distinct().ToArray();
            DynamicObject[] objs = DataManagerUtils.ToArray<DynamicObject>(dataManager.Read(pks));

            if (loadReferenceData)
            {
                CachedLoadReferenceObjectManager mgr = new CachedLoadReferenceObjectManager(Context, type, dbDriver);
                // Same as Load except the reference pass skips the local cache; the dirty state
                // after reference loading is not reset.
                mgr.IsUseLocalCache = false;
                mgr.Load(objs);
            }

            return objs;
        }

        /// <summary>
        /// Joins the filter strings of every head-entity filter item; a null filter or no such
        /// items gives an empty string.
        /// </summary>
        private string TakeFilterString(OQLFilter oFilter)
        {
            string where = "";
            if (oFilter == null) return where;
            foreach (var filter in oFilter.Where(o => o is OQLFilterHeadEntityItem))
            {
                where = StringUtils.JoinFilterString(where, filter.FilterString);
            }
            return where;
        }

        /// <summary>
        /// Runs a query that selects only the primary key column under the head-entity filter and
        /// returns the first column of each row.
        /// </summary>
        private object[] LoadPkValues(BusinessInfo businessInfo, OQLFilter oFilter)
        {
            string pkName = businessInfo.GetForm().PkFieldName;
            List<SelectorItemInfo> selector = new List<SelectorItemInfo>();
            selector.Add(new SelectorItemInfo(pkName));
            string where = TakeFilterString(oFilter);
            string tableName = string.Empty;
            // When the bill number field is bound to a column, its key is passed to the SQL
            // builder as the table name.
            var field = businessInfo.GetBillNoField();
            if (field != null && !ObjectUtils.IsNullOrEmpty(field.FieldName))
            {
                tableName = field.Key;
            }

            // With StopUseCvp set, the query info is cleared before the builder gets it and again
            // afterwards, so a fresh one is built each time and none stays on the BusinessInfo.
            if (Kingdee.BOS.Orm.Cvp.CvpUtils.StopUseCvp)
            {
                businessInfo.ClearQueryInfo();
            }
            var builder = new DynamicSqlBuilder(Context, businessInfo.GetQueryInfo(), where, tableName, selector);
            if (Kingdee.BOS.Orm.Cvp.CvpUtils.StopUseCvp)
            {
                businessInfo.ClearQueryInfo();
            }

            var sql = builder.BuildSqlForQuery();
            List<object> pkValues = new List<object>();
            using (var csr = DBUtils.ExecuteReader(Context, sql))
            {

                while (csr.Read())
                {
                    pkValues.Add(csr.GetValue(0));
                }
                csr.Close();
            }

            return pkValues.ToArray();
        }

        /// <summary>
        /// A non-null selector narrows the type to a sub business info built from the selector
        /// keys; a null selector gives the form's full type.
        /// </summary>
        private DynamicObjectType GetDynamicObjectTypeUseSelector(BusinessInfo businessInfo, List<SelectorItemInfo> selector)
        {
            List<string> keys = new List<string>();
            DynamicObjectType type;
            if (selector != null)
            {
                foreach (SelectorItemInfo s in selector)
                {
                    keys.Add(s.Key);
                }
                type = businessInfo.GetSubBusinessInfo(keys).GetDynamicObjectType();
            }
            else
            {
                type = businessInfo.GetDynamicObjectType();
            }
            return type;
        }
        /// <summary>
        /// Two-step load: keys from the filtered query, then records read by key with references
        /// always loaded; no matching keys returns an empty array, not null.
        /// </summary>
        internal DynamicObject[] Load(BusinessInfo businessInfo, List<SelectorItemInfo> selector, OQLFilter oFilter)
        {
            var pks = LoadPkValues(businessInfo, oFilter);
            if (pks != null && pks.Length > 0)
            {
                DynamicObjectType type = GetDynamicObjectTypeUseSelector(businessInfo, selector);
                return Load(pks, type, true);
            }
            return new DynamicObject[0];
        }

        /// <summary>
        /// SelectItems is cleared before the key query, so LoadPkValues inserts its primary key
        /// selector and the query returns keys only; queryParemeter keeps that selector afterwards.
        /// </summary>
        internal DynamicObject[] LoadForCvp(BusinessInfo businessInfo, QueryBuilderParemeter queryParemeter)
        {
            var selectors = queryParemeter.SelectItems;
            queryParemeter.SelectItems = null;
            var pks = LoadPkValues(businessInfo.GetDynamicObjectType(), queryParemeter);
            if (pks != null && pks.Length > 0)
            {
                DynamicObjectType type = GetDynamicObjectTypeUseSelector(businessInfo, selectors);
                return Load(pks, type, true);
            }
            return new DynamicObject[0];
        }


        /// <summary>
        /// Forms whose ElementType is 100 are read directly from the database; other forms go
        /// through the entity cache.
        /// </summary>
        internal DynamicObject[] LoadWithCache(BusinessInfo businessInfo, List<SelectorItemInfo> selector, OQLFilter oFilter)
        {
            var pks = LoadPkValues(businessInfo, oFilter);
            if (pks != null && pks.Length > 0)
            {
                DynamicObjectType type = GetDynamicObjectTypeUseSelector(businessInfo, selector);
                if (businessInfo.GetForm().ElementType == 100)
                {
                    return Load(pks, type, true);
                }
                else
                {
                    return LoadWithCache(pks, type, true);
                }
            }
            return new DynamicObject[0];
        }

        /// <summary>
        /// Loads the form metadata for formId and returns its BusinessInfo; the loaded metadata is
        /// cast to FormMetadata.
        /// </summary>
        private BusinessInfo GetBusinessInfo(string formId)
        {
            MetadataXmlReader reader = new MetadataXmlReader(this.Context);
            FormMetadata meta = (FormMetadata)reader.Load(formId);
            return meta.BusinessInfo;
        }

        internal DynamicObject[] Load(string formId, List<SelectorItemInfo> selector, OQLFilter ofilter)
        {
            var bobj = GetBusinessInfo(formId);
            return Load(bobj, selector, ofilter);
        }
        /// <summary>
        /// The ElementType 100 check happens here and again in the BusinessInfo overload, so the
        /// choice of path is the same either way.
        /// </summary>
        internal DynamicObject[] LoadWithCache(string formId, List<SelectorItemInfo> selector, OQLFilter ofilter)
        {
            var bobj = GetBusinessInfo(formId);
            if (bobj.GetForm().ElementType == 100)
            {
                return Load(bobj, selector, ofilter);
            }
            else
            {
                return LoadWithCache(bobj, selector, ofilter);
            }

        }

        /// <summary>
        /// Keys come from the query service; records are then read fresh from the database without
        /// the entity cache.
        /// </summary>
        internal DynamicObject[] Load(DynamicObjectType type, QueryBuilderParemeter queryParemeter, bool loadReferenceData = false)
        {
            var pks = LoadPkValues(type, queryParemeter);
            if (pks != null && pks.Length > 0)
            {
                /* 
                 * 此loadReferenceData是指是否带出type附属的基础资料;影响的只是DynamicObject的DataEntity
                 * 这个方法与LoadFormCache的区别在于，这个不取ModelCache的缓存来加载DynamicObject
                 * ModelCache中加载的DynamicObject可能部分属性是没有从数据库加载的*/

                return Load(pks, type, loadReferenceData);
            }
            return new DynamicObject[0];
        }
        /// <summary>
        /// 从Model缓存中取得数据 
        /// </summary>
        internal DynamicObject[] LoadFromCache(DynamicObjectType type, QueryBuilderParemeter queryParemeter, bool loadReferenceData = false)
        {
            var pks = LoadPkValues(type, queryParemeter);
            if (pks != null && pks.Length > 0)
            {
                // A missing BusinessInfo on the query parameter sends the load through the entity
                // cache.
                if (queryParemeter.BusinessInfo != null && queryParemeter.BusinessInfo.GetForm().ElementType == 100)
                {
                    /* 
                     * 此loadReferenceData是指是否带出type附属的基础资料;影响的只是DynamicObject的DataEntity
                     * 这个方法与LoadFormCache的区别在于，这个不取ModelCache的缓存来加载DynamicObject
                     * ModelCache中加载的DynamicObject可能部分属性是没有从数据库加载的*/
                    return Load(pks, type, loadReferenceData);
                }
                else
                {
                    /* 
                     * 此loadReferenceData是指是否带出type附属的基础资料;影响的只是DynamicObject的DataEntity
                     * 有取ModelCache的缓存来加载DynamicObject，Model内存中拿出来的DynamicObject一定是完整的
                     * */

                    return LoadWithCache(pks, type, loadReferenceData);
                }
            }
            return new DynamicObject[0];
        }

        /// <summary>
        /// Runs the query through QueryService and returns the first column of each row as the key
        /// list.
        /// </summary>
        private object[] LoadPkValues(DynamicObjectType type, QueryBuilderParemeter queryParemeter)
        {
            QueryService qs = new QueryService();
            #region 带入字段
            // With no select items, a single selector for the primary key column is added under
            // property name Id; the caller's parameter object is changed in place.
            if (queryParemeter.SelectItems == null || queryParemeter.SelectItems.Count == 0)
            {
                queryParemeter.SelectItems = new List<SelectorItemInfo>();
                queryParemeter.SelectItems.Add(new SelectorItemInfo(LocaleHelper.GetColumnName(type.PrimaryKey)) { PropertyName = "Id" });
            }
            #endregion
            var dc = qs.GetDynamicObjectCollection(Context, queryParemeter);
            // Only column 0 is taken, so when select items are supplied the first one has to yield
            // the primary key.
            var pks = (from p in dc select p[0]).ToArray();
            return pks;
        }
    }
}
