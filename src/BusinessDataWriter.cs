/*
 * Writes business data and keeps the derived group-level tables for tree-shaped basic-data groups.
 * Each save path gets an ORM data manager for the entities' type and saves through it. It then
 * drops cached entities by primary key and refreshes the permission service's data-rule cache,
 * keyed by the type's upper-cased alias or name. Group deletion first checks for child groups and
 * for detail rows that reference a group, sends only the ids that pass to the delete service, and
 * merges its results into one result per key. The level tables turn each group's path into
 * FGROUP1..FGROUPn columns plus sort keys; CreateCustomTable builds them and they are filled by
 * dialect SQL scripts or in memory followed by bulk copy.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;

using Kingdee.BOS;
using Kingdee.BOS.App;
using Kingdee.BOS.AppServer;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Serialization;
using Kingdee.BOS.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm;
using KD = Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.Drivers;
using Kingdee.BOS.App.Data;

using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.Permission;

using Kingdee.BOS.Log;

#endregion Using Directives

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 业务数据的更新操作器
    /// </summary>
    public class BusinessDataWriter : AppServerObject
    {
        /// <summary>
        /// Only passes the context to the base class; every query and service call below runs
        /// against this.Context.
        /// </summary>
        public BusinessDataWriter(Context ctx)
            : base(ctx)
        {
        }

        /// <summary>
        /// Must be set before SaveBillTypePara, DeleteFormGroup or DeleteFormGroupRecursive. They
        /// read its form for the serializer binder, the cache key or the group lookup, and they use
        /// it without a null check.
        /// </summary>
        public BusinessInfo businessinfo { get; set; }

        /// <summary>
        /// 保存动态对象集合(增/改)，非批量
        /// </summary>
        /// <param name="dataEntities">动态业务对象</param>
        /// <param name="tran">OrmTrasaction对象</param>
        public DynamicObject[] Save(DynamicObject[] dataEntities, IOrmTransaction tran, OperateOption option)
        {
            // All entities are saved through the data manager of the first element's type, so the
            // array must hold a single type. Null throws, and an empty array comes back unchanged
            // with no database or cache work.
            if (dataEntities == null)
            {
                throw new ArgumentNullException("dataEntities");
            }
            else if (dataEntities.Length == 0)
            {
                return dataEntities;
            }

            DynamicObjectType dt = dataEntities[0].DynamicObjectType;
            IDbDriver driver = new OLEDbDriver(Context);

            // 保存业务数据
            IDataManager dm = KD.DataManagerUtils.GetDataManager(dt, driver, option);
            // The given transaction, which may be null, is passed straight through. The cache
            // clearing below runs as soon as this call returns, before any commit that the caller
            // makes later.
            dm.Save(dataEntities, tran);

            // 清除缓存 除非明确指出不需要
            if (option == null || OperateOptionUtils.GetClearCacheFlag(option))
            {
                // Clearing also runs when no option is given, so a caller has to pass an option
                // with the flag turned off to skip it. Only entities that ClearCacheByPrimaryKey
                // accepts lose their cached copy.
                ClearCacheByPrimaryKey(dt, dataEntities);
            }
            //刷新缓存中的数据权限，审批流
            ClearBaseDataRuleCache(dt);

            return dataEntities;
        }

        /// <summary>
        /// 保存动态对象集合(增/改)，非批量
        /// </summary>
        /// <param name="dataEntities">动态业务对象</param>
        /// <param name="tran">OrmTrasaction对象</param>
        public DynamicObject[] SaveBill(DynamicObject[] dataEntities, IOrmTransaction tran, OperateOption option)
        {
            // Same flow as Save with a transaction, except that cached entities are never dropped
            // by primary key here, whatever the option says. Only the data-rule cache is
            // refreshed.
            if (dataEntities == null)
            {
                throw new ArgumentNullException("dataEntities");
            }
            else if (dataEntities.Length == 0)
            {
                return dataEntities;
            }

            DynamicObjectType dt = dataEntities[0].DynamicObjectType;
            IDbDriver driver = new OLEDbDriver(Context);

            // 保存业务数据
            IDataManager dm = KD.DataManagerUtils.GetDataManager(dt, driver, option);
            dm.Save(dataEntities, tran);

            //刷新缓存中的数据权限，审批流
            ClearBaseDataRuleCache(dt);
            return dataEntities;
        }
        #region Save

        /// <summary>
        /// 保存业务数据，非批量。根据传入的业务数据，来判别是插入还是更新
        /// 如果不传入OrmTransaction可以让框架自动控制事务
        /// </summary>
        /// <param name="dataEntities">动态业务对象</param>
        /// <param name="option">操作选项参数</param>
        /// <returns>返回插入或更新成功的动态业务对象</returns>
        public DynamicObject[] Save(DynamicObject[] dataEntities, OperateOption option = null)
        {
            // Passes a null transaction. Because option defaults to null, a call made without an
            // option always clears the primary-key cache.
            DynamicObject[] result = Save(dataEntities, null, option);

            return result;
        }

        /// <summary>
        /// 保存业务对象
        /// </summary>
        /// <param name="businessinfo"></param>
        /// <param name="dataEntities"></param>
        /// <param name="option"></param>
        /// <returns></returns>
        public DynamicObject[] Save(BusinessInfo businessinfo, DynamicObject[] dataEntities, OperateOption option)
        {
            // Forms whose element type is 400 go to Save, which also clears the primary-key cache.
            // Every other form type goes to SaveBill, which does not. Neither path passes a
            // transaction. The businessinfo parameter hides the property of the same name inside
            // this method.
            if (businessinfo.GetForm().ElementType == 400)
            {
                return this.Save(dataEntities, option);
            }
            else
            {
                return this.SaveBill(dataEntities, null, option);
            }
        }

        /// <summary>
        /// 保存动态业务对象，非批量。根据传入键值对的数据类型和值来判别是插入还是更新
        /// </summary>
        /// <param name="type">数据类型</param>
        /// <param name="dataEntities">包含要保存的值的键值对键集合,注意对象必须是动态对象</param>
        /// <param name="option">操作选项参数</param>
        /// <returns>返回插入或更新成功的动态业务对象</returns>
        public object[] Save(IDataEntityType type, object[] dataEntities, OperateOption option = null)
        {
            // Unlike the DynamicObject overloads, the data manager comes from the given type
            // rather than from the first element, and no entity is dropped from the primary-key
            // cache. Null throws, and an empty array comes back unchanged.
            if (dataEntities == null)
            {
                throw new ArgumentNullException("dataEntities");
            }
            else if (dataEntities.Length == 0)
            {
                return dataEntities;
            }

            IDbDriver driver = new OLEDbDriver(Context);

            // 保存业务数据
            IDataManager dm = KD.DataManagerUtils.GetDataManager(type, driver, option);
            dm.Save(dataEntities, null);

            //刷新缓存中的数据权限，审批流
            ClearBaseDataRuleCache(type);

            return dataEntities;
        }
        #endregion

        /// <summary>
        /// 更新单据类型参数
        /// </summary>
        /// <param name="billTypeId"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public bool SaveBillTypePara(string billTypeId, DynamicObject obj)
        {
            // Only FPARASETTINGXML of the matching T_BAS_BILLTYPE row is replaced. The table name
            // is a constant, and the XML and the bill type id are bound as parameters.
            string sqlBuilder = string.Format("UPDATE {0} SET FPARASETTINGXML = @FparaSettingXML WHERE FBILLTYPEID = @FBILLTYPEID ", "T_BAS_BILLTYPE");
            List<SqlParam> parameter = new List<SqlParam>();

            // The binder is built from the businessinfo property, which must already describe the
            // type of obj for the serializer to map its fields.
            DcxmlBinder serialization = new DynamicObjectDcxmlBinder(businessinfo);
            DcxmlSerializer dhelper = new DcxmlSerializer(serialization);

            // A fixed culture is set on the binder, so the serialized text does not depend on the
            // current user's culture.
            System.Globalization.CultureInfo cultureInfo = new System.Globalization.CultureInfo(2052);
            serialization.Culture = cultureInfo;
            string dataObjString = dhelper.SerializeToString(obj);

            parameter.Add(new SqlParam("@FparaSettingXML", KDDbType.Xml, dataObjString));
            parameter.Add(new SqlParam("@FBILLTYPEID", KDDbType.String, billTypeId));

            // When no row matches billTypeId, the method returns false and the parameter cache is
            // left as it is.
            int updatedRows = DBUtils.Execute(this.Context, sqlBuilder, parameter);
            if (updatedRows == 0)
            {
                return false;
            }
            //清除单据参数缓存
            string cachekey = string.Format("{0}_{1}_BOS_BILLTYPEPARACache", billTypeId, businessinfo.GetForm().Id);
            CacheUtil.ClearCache(this.Context.DBId, this.GetType().Namespace, cachekey);

            return true;
        }

        #region 公共私有方法
        /// <summary>
        /// 清理节点主键的缓存,只清除当前库
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="oids"></param>
        public void ClearCache(DynamicObjectType dt, IEnumerable<object> oids)
        {
            // Each id is turned into its string form. Null or empty ids are skipped, and the cache
            // manager is not asked to remove anything when no key remains. The manager is disposed
            // at the end of the using block.
            using (DataEntityCacheManager dataEntityCacheManager = new DataEntityCacheManager(this.Context, dt))
            {
                List<string> keys = new List<string>();

                foreach (object val in oids)
                {
                    if (!ObjectUtils.IsNullOrEmpty(val))
                    {
                        keys.Add(val.ToString());
                    }
                }

                if (keys.Count > 0)
                {
                    dataEntityCacheManager.RemoveCacheByPrimaryKeys(keys);
                }
            }
        }

        /// <summary>
        /// 清理节点主键的缓存,只清除当前库
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="dataEntities"></param>
        private void ClearCacheByPrimaryKey(DynamicObjectType dt, DynamicObject[] dataEntities)
        {
            // Only entities whose DataEntityState reports FromDatabase give a key, read through
            // the type's primary key property. Entities without that flag, or with an empty key,
            // are skipped.
            using (DataEntityCacheManager dataEntityCacheManager = new DataEntityCacheManager(this.Context, dt))
            {
                List<string> keys = new List<string>();

                foreach (var item in dataEntities)
                {
                    if (item.DataEntityState.FromDatabase)
                    {
                        var key = dt.PrimaryKey.GetValue(item);
                        if (!ObjectUtils.IsNullOrEmpty(key))
                        {
                            keys.Add(key.ToString());
                        }
                    }
                }

                if (keys.Count > 0)
                {
                    dataEntityCacheManager.RemoveCacheByPrimaryKeys(keys);
                }
            }
        }
        #endregion

        #region 删除
        /// <summary>
        /// 删除对象
        /// </summary>
        /// <param name="objID">指定类型的主键</param>
        /// <param name="dynamicObjectType">数据类型</param>
        public void Delete(object[] objID, DynamicObjectType dynamicObjectType)
        {
            // Deletes by key with no explicit transaction, then drops cached entries for the same
            // keys and refreshes the data-rule cache. The keys go to ClearCache as given, so null
            // entries are ignored there.
            IDbDriver driver = new OLEDbDriver(Context);
            IDataManager dm = KD.DataManagerUtils.GetDataManager(dynamicObjectType, driver);
            dm.Delete(objID, null);
            ClearCache(dynamicObjectType, objID);
            //刷新缓存中的数据权限，审批流
            ClearBaseDataRuleCache(dynamicObjectType);
        }
        #endregion
        #region 删除分组

        /// <summary>
        /// 删除通用基础资料分组节点
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="objID"></param>
        public OperateResultCollection DeleteFormGroup(string groupId, object[] objID)
        {
            // Returns one result per input id in input order, or a single failed result when the
            // group dimension is unknown. Every id starts as successful; the child-group check and
            // the reference check can mark it failed. Only ids that are still successful go to the
            // delete service, whose outcome is merged back by key.
            OperateResultCollection operateResult = new OperateResultCollection();
            StringBuilder strSql = new StringBuilder();
            // The group dimension is looked up by groupId on the form of this.businessinfo.
            FormGroup formGroup = this.businessinfo.GetForm().GetFormGroup(groupId);
            if (formGroup == null)
            {
                // One result stands for the whole request, under a localized all-items name, and
                // nothing is queried or deleted.
                operateResult.Add(new OperateResult());
                operateResult[0].Name = ResManager.LoadKDString("全部", "002002030001732", SubSystemType.BOS);
                operateResult[0].SuccessStatus = false;
                operateResult[0].Message = ResManager.LoadKDString("分组纬度不存在，无法进行删除操作", "002002030001735", SubSystemType.BOS);
                return operateResult;
            }
            // Results are added in input order, so index j matches objID[j]. Later steps find them
            // again by primary key value.
            for (int j = 0; j < objID.Length; j++)
            {
                operateResult.Add(new OperateResult());
                operateResult[j].PKValue = objID[j];
                operateResult[j].SuccessStatus = true;
                operateResult[j].Message = string.Empty;
            }
            //获取基础资料分组表名
            string groupTableName = formGroup.GroupTableName;
            // The lookup object's key type, read from this field, decides whether ids below are
            // bound as strings or as integers.
            BaseDataField groupField = formGroup.GroupField as BaseDataField;
            //是否字符类型(strsp)
            bool isChar = false;
            //非批量删除
            bool isNoBachDel = false;
            List<SqlParam> paramList = new List<SqlParam>();

            //如果组织ID只有一个，表示非批量删除
            if (objID.Count() == 1)
            {
                isNoBachDel = true;
            }
            //判断是否字符类型
            if (groupField.LookUpObject.PkFieldType == EnumPkFieldType.String)
            {
                isChar = true;
            }
            //树形分组表
            if (formGroup.GroupField is GroupField)
            {
                strSql.AppendLine("SELECT a.FParentID, b.FName, d.FName as FParentName ");
                strSql.AppendLine(string.Format("FROM {0} a ", groupTableName));
                if (!isNoBachDel)
                {
                    strSql.AppendLine(string.Format("join {0} sp on a.FParentID = sp.FID ", StringUtils.GetSqlWithCardinality(objID.Count(), "@FID", isChar ? 2 : 1, true)));
                    paramList.Add(new SqlParam("@FID", isChar ? KDDbType.udt_varchartable : KDDbType.udt_inttable, objID));
                }
                strSql.AppendLine(string.Format("left join {0}_L b on (a.FID = b.FID AND b.FLocaleID = @FLOCALEID) ", groupTableName));
                strSql.AppendLine(string.Format("left join {0}_L d on (a.FParentID = d.FID AND d.FLocaleID = @FLOCALEID) ", groupTableName));
                paramList.Add(new SqlParam("@FLOCALEID", KDDbType.Int32, this.Context.UserLocale.LCID));
                if (isNoBachDel)
                {
                    strSql.AppendLine("where a.FParentID = @FPARENTID ");
                    paramList.Add(new SqlParam("@FPARENTID", isChar ? KDDbType.String : KDDbType.Int32, objID[0]));
                }
                //查询下级是否存在分组-不允许删除
                List<Tuple<object, string, string>> groupNameList = new List<Tuple<object, string, string>>();
                using (IDataReader row = DBUtils.ExecuteReader(this.Context, strSql.ToString(), paramList))
                {
                    while (row.Read())
                    {
                        groupNameList.Add(new Tuple<object, string, string>(row.GetValue<object>(0), row.GetValue<string>(1, Convert.ToString), row.GetValue<string>(2)));
                    }
                };
                // Each child found marks its parent's result as failed and names the child in the
                // message. When a parent has several children, the message from the last row read
                // is the one kept.
                foreach (var list in groupNameList)
                {
                    string strInfo = string.Format(ResManager.LoadKDString("该分组具有子分组【{0}】，不允许删除！", "002002030007609", SubSystemType.BOS), list.Item2);
                    OperateResult result = operateResult.GetResultByPKValue(list.Item1);
                    result.Name = list.Item3;
                    result.SuccessStatus = false;
                    result.Message = strInfo;
                }
            }
            //基础资料分组字段表
            if (groupField != null)
            {
                string lookUpTableName = groupField.Entity.TableName;

                if (!string.IsNullOrEmpty(lookUpTableName))
                {
                    // The parameters and SQL of the child-group query are discarded, so this query
                    // starts empty.
                    paramList.Clear();
                    strSql.Clear();
                    //查询引用的基础资料被正常数据引用
                    if (groupField.LookUpObject.NameFieldIsLocale == 1)
                    {
                        strSql.AppendLine(string.Format("SELECT a.{0}, c.{1}, count(*) as FCount ", groupField.FieldName, groupField.LookUpObject.NameFieldName));
                        strSql.AppendLine(string.Format("FROM {0} a ", lookUpTableName));
                        if (!isNoBachDel)
                        {
                            strSql.AppendLine(string.Format("join {0} sp on a.{1} = sp.FID ", StringUtils.GetSqlWithCardinality(objID.Count(), "@FID", isChar ? 2 : 1, true), groupField.FieldName));
                            paramList.Add(new SqlParam("@FID", isChar ? KDDbType.udt_varchartable : KDDbType.udt_inttable, objID));
                        }
                        // For a single id, the join is narrowed with a.{field} = @IDEXT instead of
                        // using the table-valued join. @IDEXT is bound once, after both branches.
                        strSql.AppendLine(string.Format("JOIN {0} b on a.{1} = b.{2} {3} ", new object[] {
                            groupTableName,groupField.FieldName,groupField.LookUpObject.PkFieldName,
                            isNoBachDel?string.Format("AND a.{0} = @IDEXT",groupField.FieldName):"" }));
                        strSql.AppendLine(string.Format("LEFT JOIN {0}_L c on (b.{1} = c.{1} AND c.FLocaleID = @FLOCALEID) ", groupTableName, groupField.LookUpObject.PkFieldName));
                        strSql.AppendLine(string.Format("GROUP BY a.{0},c.{1}", groupField.FieldName, groupField.LookUpObject.NameFieldName));
                        paramList.Add(new SqlParam("@FLOCALEID", KDDbType.Int32, this.Context.UserLocale.LCID));
                    }
                    else
                    {
                        strSql.AppendLine(string.Format("SELECT a.{0}, b.{1}, count(*) as FCount ", groupField.FieldName, groupField.LookUpObject.NameFieldName));
                        strSql.AppendLine(string.Format("FROM {0} a ", lookUpTableName));
                        if (!isNoBachDel)
                        {
                            strSql.AppendLine(string.Format("join {0} sp on a.{1} = sp.FID ", StringUtils.GetSqlWithCardinality(objID.Count(), "@FID", isChar ? 2 : 1, true), groupField.FieldName));
                            paramList.Add(new SqlParam("@FID", isChar ? KDDbType.udt_varchartable : KDDbType.udt_inttable, objID));
                        }
                        strSql.AppendLine(string.Format("JOIN {0} b on a.{1} = b.{2} {3} ", new object[] {
                            groupTableName,groupField.FieldName,groupField.LookUpObject.PkFieldName,
                            isNoBachDel?string.Format("AND a.{0} = @IDEXT",groupField.FieldName):"" }));
                        strSql.AppendLine(string.Format("GROUP BY a.{0},b.{1}", groupField.FieldName, groupField.LookUpObject.NameFieldName));
                    }
                    if (isNoBachDel)
                    {
                        paramList.Add(new SqlParam("@IDEXT", isChar ? KDDbType.String : KDDbType.Int32, objID[0]));
                    }

                    List<Tuple<object, string, int>> countList = new List<Tuple<object, string, int>>();
                    using (IDataReader row = DBUtils.ExecuteReader(this.Context, strSql.ToString(), paramList))
                    {
                        while (row.Read())
                        {
                            countList.Add(new Tuple<object, string, int>(row.GetValue<object>(0), row.GetValue<string>(1, Convert.ToString), row.GetValue<int>(2, Convert.ToInt32)));
                        }
                    };
                    // A failure found here overwrites any message that the child-group check set
                    // for the same id, because both update the same result object.
                    foreach (var list in countList)
                    {
                        string strInfo = string.Format(ResManager.LoadKDString("【{0}】下已有{1}条明细数据，不允许删除。", "002002030007612", SubSystemType.BOS), list.Item2, list.Item3);
                        OperateResult result = operateResult.GetResultByPKValue(list.Item1);
                        result.Name = list.Item2;
                        result.SuccessStatus = false;
                        result.Message = strInfo;
                    }
                }
            }
            //整理可以删除的资料
            ArrayList groupIdList = new ArrayList();
            //获取下级分组有错误的数据
            foreach (OperateResult item in operateResult)
            {
                if (item.SuccessStatus)
                {
                    //添加到删除ID集合
                    groupIdList.Add(item.PKValue);
                }
            }
            //删除主表资料
            MetadataXmlReader metaReader = new MetadataXmlReader(this.Context);
            // The metadata of the lookup object's form is loaded and cloned. The first entity of
            // the clone is pointed at the group table, so these changes stay on the copy, and the
            // form id is copied from the loaded metadata.
            FormMetadata formMeta = metaReader.Load(((BaseDataField)formGroup.GroupField).LookUpObject.FormId, true, true, false, 0, false) as FormMetadata;
            BusinessInfo businesinfo = formMeta.BusinessInfo.Clone() as BusinessInfo;
            businesinfo.GetForm().Id = formMeta.Id;
            businesinfo.GetEntity(0).TableName = formGroup.GroupTableName;
            DynamicObjectType dynamicObjectType = businesinfo.GetDynamicObjectType();
            metaReader = null;
            DeleteService deleteService = new DeleteService();
            // The option turns metadata caching off for this delete, which works on the altered
            // copy of the business info.
            OperateOption option = OperateOption.Create();
            OperateOptionUtils.SetCacheMetadata(option, false); //IBD-3507 树形基础资料分组更新
            // The delete service gets the filtered ids and an empty string as its last argument. A
            // null return leaves every result as the checks set it.
            var results = deleteService.Delete(this.Context, businesinfo, groupIdList.ToArray(), option, "");
            deleteService = null;
            if (results != null)
            {

                // Service results overwrite name, status and message by key. Validation errors are
                // applied afterwards and force a failure with their title and message, so they win
                // over a success reported for the same key.
                foreach (OperateResult item in results.OperateResult)
                {
                    OperateResult result = operateResult.GetResultByPKValue(item.PKValue);
                    result.Name = item.Name;
                    result.SuccessStatus = item.SuccessStatus;
                    result.Message = item.Message;
                }
                foreach (var item in results.ValidationErrors)
                {
                    OperateResult result = operateResult.GetResultByPKValue(item.BillPKID);
                    result.Name = item.Title;
                    result.SuccessStatus = false;
                    result.Message = item.Message;
                }
            }
            //清除缓存
            ClearCache(dynamicObjectType, groupIdList.ToArray());
            businesinfo = null;
            //刷新缓存中的数据权限，审批流
            ClearBaseDataRuleCache(dynamicObjectType);

            return operateResult;
        }
        /// <summary>
        /// 递归删除通用基础资料分组节点
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="objID"></param>
        /// <returns></returns>
        public OperateResultCollection DeleteFormGroupRecursive(string groupId, object objID)
        {
            // Takes one root id and deletes it together with all descendant groups, but only if no
            // group in that set is referenced by detail rows. If any is referenced, it returns
            // just the failures and deletes nothing. The result list stays empty until the delete
            // call, then holds one entry per collected id.
            OperateResultCollection operateResult = new OperateResultCollection();
            StringBuilder strSql = new StringBuilder();
            FormGroup formGroup = this.businessinfo.GetForm().GetFormGroup(groupId);
            if (formGroup == null)
            {
                operateResult.Add(new OperateResult());
                operateResult[0].Name = ResManager.LoadKDString("全部", "002002030001732", SubSystemType.BOS);
                operateResult[0].SuccessStatus = false;
                operateResult[0].Message = ResManager.LoadKDString("分组纬度不存在，无法进行删除操作", "002002030001735", SubSystemType.BOS);
                return operateResult;
            }
            //获取基础资料分组表名
            string groupTableName = formGroup.GroupTableName;
            BaseDataField groupField = formGroup.GroupField as BaseDataField;
            //判断是否字符类型
            bool isChar = groupField.LookUpObject.PkFieldType == EnumPkFieldType.String;
            List<SqlParam> paramList = new List<SqlParam>();

            // 迭代删除模型
            IList<object> idPKList = new List<object> { objID };

            // Descendants are only looked up for tree-shaped groups; for any other group field,
            // the list holds just the root.
            if (formGroup.GroupField is GroupField)
            {
                // 如果有下级分组,则进行迭代,取出所有下级分组
                // 获取DBType
                // 如果是mssql
                if (this.Context.DatabaseType == DatabaseType.MS_SQL_Server)
                {
                    // SQL Server walks all levels in one recursive CTE. The anchor picks the
                    // root's direct children, and each recursion step adds the children of rows
                    // already found. The root itself is not returned, since it is already in the
                    // list.
                    strSql.AppendLine("/*dialect*/ with t as (");
                    strSql.AppendLine($" select b.FID from {groupTableName} b where b.FParentID = @FPARENTID");
                    strSql.AppendLine($" union all select a.FID from {groupTableName} a join t b on a.FParentID=b.FID");
                    strSql.AppendLine(" ) select * from t");
                    paramList.Add(new SqlParam("@FPARENTID", isChar ? KDDbType.String : KDDbType.Int32, objID));
                    using (IDataReader row = DBUtils.ExecuteReader(this.Context, strSql.ToString(), paramList))
                    {
                        while (row.Read())
                        {
                            idPKList.Add(row.GetValue<object>(0));
                        }
                    };
                }
                else if (this.Context.DatabaseType == DatabaseType.DMDb || this.Context.DatabaseType == DatabaseType.Oracle || this.Context.DatabaseType == DatabaseType.GaussDB)
                {
                    // Oracle, DMDb and GaussDB use CONNECT BY starting from the root's direct
                    // children and going down. This likewise returns every descendant but not the
                    // root.
                    strSql.AppendLine($"/*dialect*/ SELECT FID FROM {groupTableName} CONNECT BY PRIOR FID=FParentID START WITH FParentID = :FPARENTID");

                    paramList.Add(new SqlParam("@FPARENTID", isChar ? KDDbType.String : KDDbType.Int32, objID));
                    using (IDataReader row = DBUtils.ExecuteReader(this.Context, strSql.ToString(), paramList))
                    {
                        while (row.Read())
                        {
                            idPKList.Add(row.GetValue<object>(0));
                        }
                    };
                }
                else
                {
                    // Other databases walk the tree one level per query. For example, take root 1
                    // with children 2 and 3, where 3 has child 4: the first pass returns 2 and 3,
                    // the second joins on {2, 3} and returns 4, and the third returns nothing,
                    // ending with ids [1, 2, 3, 4]. After 100 passes, a tree that still yields
                    // rows gets one failed result and nothing is deleted.
                    int index = 100;
                    IList<object> subPKList = new List<object>() { objID };
                    while (subPKList.Any())
                    {
                        // 限制下级分组迭代不超过100层
                        if (index <= 0)
                        {
                            operateResult.Add(new OperateResult());
                            operateResult[0].Name = ResManager.LoadKDString("全部", "002002030001732", SubSystemType.BOS);
                            operateResult[0].SuccessStatus = false;
                            operateResult[0].Message = ResManager.LoadKDString("下级分组层次超过100，无法进行删除操作", "002002030031837", SubSystemType.BOS);
                            return operateResult;
                        }
                        index--;
                        // 迭代模型
                        strSql.Clear();
                        paramList.Clear();
                        strSql.AppendLine($"SELECT a.FID FROM {groupTableName} a ");
                        // A single pending parent is compared with a plain equality; several
                        // pending parents are joined as a table-valued parameter.
                        if (subPKList.Count() > 1)
                        {
                            strSql.AppendLine($"join {StringUtils.GetSqlWithCardinality(subPKList.Count(), "@FID", isChar ? 2 : 1, true)} sp on a.FParentID = sp.FID ");
                            paramList.Add(new SqlParam("@FID", isChar ? KDDbType.udt_varchartable : KDDbType.udt_inttable, subPKList.ToArray()));
                        }
                        else
                        {
                            strSql.AppendLine("where a.FParentID=@FParentID");
                            paramList.Add(new SqlParam("@FPARENTID", isChar ? KDDbType.String : KDDbType.Int32, subPKList.First()));
                        }
                        using (IDataReader row = DBUtils.ExecuteReader(this.Context, strSql.ToString(), paramList))
                        {
                            // The pending list is cleared inside the reader block and refilled
                            // with this level's rows, which drive the next pass. Every row read is
                            // also collected for deletion.
                            subPKList.Clear();
                            while (row.Read())
                            {
                                var val = row.GetValue<object>(0);
                                subPKList.Add(val);
                                idPKList.Add(val);
                            }
                        };
                    }
                }
            }

            //基础资料分组字段表
            if (groupField != null)
            {
                string lookUpTableName = groupField.Entity.TableName;

                if (!string.IsNullOrEmpty(lookUpTableName))
                {
                    paramList.Clear();
                    strSql.Clear();
                    //查询引用的基础资料被正常数据引用
                    if (groupField.LookUpObject.NameFieldIsLocale == 1)
                    {
                        strSql.AppendLine(string.Format("SELECT a.{0}, c.{1}, count(*) as FCount ", groupField.FieldName, groupField.LookUpObject.NameFieldName));
                        strSql.AppendLine(string.Format("FROM {0} a ", lookUpTableName));
                        if (idPKList.Count > 1)
                        {
                            strSql.AppendLine(string.Format("join {0} sp on a.{1} = sp.FID ", StringUtils.GetSqlWithCardinality(idPKList.Count(), "@FID", isChar ? 2 : 1, true), groupField.FieldName));
                            paramList.Add(new SqlParam("@FID", isChar ? KDDbType.udt_varchartable : KDDbType.udt_inttable, idPKList.ToArray()));
                        }
                        strSql.AppendLine(string.Format("JOIN {0} b on a.{1} = b.{2} {3} ", new object[] {
                            groupTableName,groupField.FieldName,groupField.LookUpObject.PkFieldName,
                            idPKList.Count==1 ?string.Format("AND a.{0} = @IDEXT",groupField.FieldName):"" }));
                        strSql.AppendLine(string.Format("LEFT JOIN {0}_L c on (b.{1} = c.{1} AND c.FLocaleID = @FLOCALEID) ", groupTableName, groupField.LookUpObject.PkFieldName));
                        strSql.AppendLine(string.Format("GROUP BY a.{0},c.{1}", groupField.FieldName, groupField.LookUpObject.NameFieldName));
                        paramList.Add(new SqlParam("@FLOCALEID", KDDbType.Int32, this.Context.UserLocale.LCID));
                    }
                    else
                    {
                        strSql.AppendLine(string.Format("SELECT a.{0}, b.{1}, count(*) as FCount ", groupField.FieldName, groupField.LookUpObject.NameFieldName));
                        strSql.AppendLine(string.Format("FROM {0} a ", lookUpTableName));
                        if (idPKList.Count > 1)
                        {
                            strSql.AppendLine(string.Format("join {0} sp on a.{1} = sp.FID ", StringUtils.GetSqlWithCardinality(idPKList.Count, "@FID", isChar ? 2 : 1, true), groupField.FieldName));
                            paramList.Add(new SqlParam("@FID", isChar ? KDDbType.udt_varchartable : KDDbType.udt_inttable, idPKList.ToArray()));
                        }
                        strSql.AppendLine(string.Format("JOIN {0} b on a.{1} = b.{2} {3} ", new object[] {
                            groupTableName,groupField.FieldName,groupField.LookUpObject.PkFieldName,
                            idPKList.Count==1 ?string.Format("AND a.{0} = @IDEXT",groupField.FieldName):"" }));
                        strSql.AppendLine(string.Format("GROUP BY a.{0},b.{1}", groupField.FieldName, groupField.LookUpObject.NameFieldName));
                    }
                    if (idPKList.Count == 1)
                    {
                        paramList.Add(new SqlParam("@IDEXT", isChar ? KDDbType.String : KDDbType.Int32, idPKList[0]));
                    }

                    List<Tuple<object, string, int>> countList = new List<Tuple<object, string, int>>();
                    using (IDataReader row = DBUtils.ExecuteReader(this.Context, strSql.ToString(), paramList))
                    {
                        while (row.Read())
                        {
                            countList.Add(new Tuple<object, string, int>(row.GetValue<object>(0), row.GetValue<string>(1, Convert.ToString), row.GetValue<int>(2, Convert.ToInt32)));
                        }
                    };
                    // Any referenced group stops the whole deletion. One failed result per
                    // referenced group is returned, with its name and row count, and no group in
                    // the subtree is deleted.
                    if (countList.Any())
                    {
                        foreach (var list in countList)
                        {
                            var result = new OperateResult()
                            {
                                PKValue = list.Item1,
                                Name = list.Item2,
                                SuccessStatus = false,
                                Message = string.Format(ResManager.LoadKDString("【{0}】下已有{1}条明细数据，不允许删除。", "002002030007612", SubSystemType.BOS), list.Item2, list.Item3)
                            };
                            operateResult.Add(result);
                        }
                        return operateResult;
                    }
                }
            }

            //删除主表资料
            {
                // The lookup object's form metadata is cloned and pointed at the group table in
                // the same way as in DeleteFormGroup, with metadata caching turned off for the
                // delete.
                MetadataXmlReader metaReader = new MetadataXmlReader(this.Context);
                FormMetadata formMeta = metaReader.Load(((BaseDataField)formGroup.GroupField).LookUpObject.FormId, true, true, false, 0, false) as FormMetadata;
                BusinessInfo businesinfo = formMeta.BusinessInfo.Clone() as BusinessInfo;
                businesinfo.GetForm().Id = formMeta.Id;
                businesinfo.GetEntity(0).TableName = formGroup.GroupTableName;
                DynamicObjectType dynamicObjectType = businesinfo.GetDynamicObjectType();
                metaReader = null;
                DeleteService deleteService = new DeleteService();
                OperateOption option = OperateOption.Create();
                OperateOptionUtils.SetCacheMetadata(option, false);
                var results = deleteService.Delete(this.Context, businesinfo, idPKList.ToArray(), option, "");
                deleteService = null;
                // Results are created only after the delete call, one per collected id in
                // collection order, each starting as successful. They are then corrected by key
                // from the service's results and validation errors.
                for (int j = 0; j < idPKList.Count; j++)
                {
                    operateResult.Add(new OperateResult());
                    operateResult[j].PKValue = idPKList[j];
                    operateResult[j].SuccessStatus = true;
                    operateResult[j].Message = string.Empty;
                }
                if (results != null)
                {
                    foreach (var item in results.OperateResult)
                    {
                        var result = operateResult.GetResultByPKValue(item.PKValue);
                        result.Name = item.Name;
                        result.SuccessStatus = item.SuccessStatus;
                        result.Message = item.Message;
                    }
                    foreach (var item in results.ValidationErrors)
                    {
                        var result = operateResult.GetResultByPKValue(item.BillPKID);
                        result.Name = item.Title;
                        result.SuccessStatus = false;
                        result.Message = item.Message;
                    }
                }
                // Cache entries are dropped for every collected id, the root included.
                ClearCache(dynamicObjectType, idPKList.ToArray());
                businesinfo = null;
            }

            return operateResult;
        }
        #endregion
        #region MyRegion
        /// <summary>
        /// 设置状态
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="fieldName"></param>
        /// <param name="fieldValue"></param>
        /// <param name="pkFieldName"></param>
        /// <param name="pkFieldValues"></param>
        public void SetState(string tableName, string fieldName, string fieldValue, string pkFieldName, Object[] pkFieldValues)
        {
            // Builds one UPDATE per key, setting fieldName to the same value on the row of
            // tableName where pkFieldName matches. Table and column names are formatted into the
            // statement text, while values are bound as ANSI strings. A null fieldValue is written
            // as an empty string, keys go through Convert.ToString, and all statements run in one
            // batch call.
            List<SqlObject> strs = new List<SqlObject>();
            String sql;
            foreach (Object pkvalue in pkFieldValues)
            {
                sql = String.Format("update {0} set {1}=@FFIELDVALUE where {2}=@FPKVALUE",
                    tableName, fieldName, pkFieldName);
                List<SqlParam> parameters = new List<SqlParam>() {
                    new SqlParam("@FFIELDVALUE", KDDbType.AnsiString, fieldValue ?? string.Empty),
                    new SqlParam("@FPKVALUE", KDDbType.AnsiString, Convert.ToString(pkvalue))
                };
                strs.Add(new SqlObject(sql, parameters));
            }
            DBUtils.ExecuteBatch(Context, strs);
        }

        /// <summary>
        /// 获取通用基础资料分组字段临时表的名称
        /// </summary>
        /// <param name="groupTableName"></param>
        /// <returns></returns>
        public string GetFormGroupLevelTableName(string groupTableName)
        {
            // The level table's name comes from the group table; for example, T_X_GROUP becomes
            // T_X_GROUPLEVEL. It is built and filled only when missing, and an existing table is
            // returned without a refresh. Existence is checked before lockObject is taken, so two
            // callers that both find it missing rebuild it one after the other; the second rebuild
            // truncates and refills.
            string groupLevelTableName = GetGroupLevelTableName(groupTableName);

            if (!GetIsExistTable(groupLevelTableName))
            {
                lock (BusinessDataWriter.lockObject)
                {
                    // 创建虚拟表
                    CreateCustomTable(groupTableName, groupLevelTableName, true);

                    // 加载虚拟表数据
                    GetCustomGroupData(groupTableName, groupLevelTableName);
                }
            }

            return groupLevelTableName;
        }

        /// <summary>
        /// 获取通用基础资料分组字段临时表的名称
        /// </summary>
        /// <param name="groupTableName"></param>
        /// <returns></returns>
        public string GetFormGroupLevelTableName(string groupTableName, string tempTableName)
        {
            // Same as the overload above, except that the level table's name is derived from
            // tempTableName, while its columns and data still come from groupTableName. This way
            // one group table can feed several level tables.
            string groupLevelTableName = GetGroupLevelTableName(tempTableName);

            if (!GetIsExistTable(groupLevelTableName))
            {
                lock (BusinessDataWriter.lockObject)
                {
                    // 创建虚拟表
                    CreateCustomTable(groupTableName, groupLevelTableName, true);

                    // 加载虚拟表数据
                    GetCustomGroupData(groupTableName, groupLevelTableName);
                }
            }

            return groupLevelTableName;
        }

        /// <summary>
        /// 获取通用基础资料分组字段临时表的名称
        /// </summary>
        /// <param name="groupTableName"></param>
        /// <param name="tempTableName"></param>
        /// <param name="idList"></param>
        /// <returns></returns>
        public string GetFormGroupLevelTableById(string groupTableName, string tempTableName, List<long> idList)
        {
            // Creates the level table when it is missing, then fills it only with the given ids
            // and their ancestors through GetCustomGroupDataV2, after duplicate ids are removed. A
            // null or empty list leaves the new table empty and returns its name at once. An
            // existing table is returned untouched, whatever ids are passed.
            string groupLevelTableName = GetGroupLevelTableName(tempTableName);

            if (!GetIsExistTable(groupLevelTableName))
            {
                lock (BusinessDataWriter.lockObject)
                {
                    // 创建虚拟表
                    CreateCustomTable(groupTableName, groupLevelTableName, true);
                    if (idList == null || idList.Count == 0)
                    {
                        return groupLevelTableName;
                    }
                    // 加载虚拟表数据
                    GetCustomGroupDataV2(groupTableName, groupLevelTableName, true, idList.Distinct().ToList());
                }
            }

            return groupLevelTableName;
        }

        /// <summary>
        /// 获取通用基础资料分组字段临时表的名称
        /// </summary>
        /// <param name="groupTableName"></param>
        /// <param name="tempTableName"></param>
        /// <returns></returns>
        public string GetFormGroupLevelTableNameV2(string groupTableName, string tempTableName)
        {
            // Fills a newly created level table from the whole group table. The rows are computed
            // in memory by GetCustomGroupDataV2 instead of by the dialect scripts of
            // GetCustomGroupData.
            string groupLevelTableName = GetGroupLevelTableName(tempTableName);

            if (!GetIsExistTable(groupLevelTableName))
            {
                lock (BusinessDataWriter.lockObject)
                {
                    // 创建虚拟表
                    CreateCustomTable(groupTableName, groupLevelTableName, true);

                    // 加载虚拟表数据
                    GetCustomGroupDataV2(groupTableName, groupLevelTableName, false, null);
                }
            }

            return groupLevelTableName;
        }
        /// <summary>
        /// 批量添加到基础资料分组更新任务表并更新排程ID
        /// </summary>
        /// <param name="updateType">0：增加或修改,1：删除</param>
        /// <param name="groupTableName">分组表名</param>
        /// <param name="groupIds">分组ID</param>
        private void BachAddToFormGroupJobTable(BOSEnums.FormGroupUpdateType updateType, string groupTableName, object[] groupIds)
        {
            // Ids that are blank or cannot be parsed as long are dropped. For example, ids 5, x
            // and 7, with a pending job already there for 7, leave only 5 to insert.
            List<long> groupIdsList = new List<long>();
            long id;
            foreach (var groupId in groupIds)
            {
                if (!groupId.IsNullOrEmptyOrWhiteSpace() && long.TryParse(groupId.ToString(), out id))
                {
                    groupIdsList.Add(id);
                }
            }
            //查询已执行的任务分组
            string getHisSql = @"SELECT DISTINCT FGROUPID FROM  T_BAS_GroupLevUpdateJob 
                                WHERE FGROUPTABLE=@FGROUPTABLE AND FTYPE=@FTYPE AND FSTATUS='0'";
            List<SqlParam> getHisparameters = new List<SqlParam>() {
                new SqlParam("@FGROUPTABLE",KDDbType.AnsiString,groupTableName),
                new SqlParam("@FTYPE",KDDbType.Int32,(int)updateType)
                };
            var hasGroups = new List<long>();
            using (var row = DBUtils.ExecuteReader(this.Context, getHisSql, getHisparameters))
            {
                long fGroupId;
                while (row.Read())
                {
                    if (!row["FGROUPID"].IsNullOrEmptyOrWhiteSpace() && long.TryParse(row["FGROUPID"].ToString(), out fGroupId))
                    {
                        hasGroups.Add(fGroupId);
                    }
                }
            }
            //差异计算
            foreach (var his in hasGroups)
            {
                groupIdsList.Remove(his);
            }
            // Ids that already have a pending job were removed from the list. When none remain, no
            // job row is written and the schedule is left unchanged.
            if (groupIdsList.Count == 0) return;
            //批量添加任务表
            List<SqlObject> sqlObjects = new List<SqlObject>();
            foreach (var groupId in groupIdsList)
            {
                // Each job row gets a new GUID as FID and starts with status '0'. The type column
                // stores the enum's integer value.
                string addSql = @"INSERT INTO T_BAS_GroupLevUpdateJob(FID,FGROUPTABLE,FGROUPID,FTYPE,FSTATUS) VALUES (@FID,@FGROUPTABLE,@FGROUPID,@FTYPE,'0')";
                List<SqlParam> parameters = new List<SqlParam>() {
                new SqlParam("@FID",KDDbType.AnsiString,Guid.NewGuid().ToString()),
                new SqlParam("@FGROUPTABLE",KDDbType.AnsiString,groupTableName),
                new SqlParam("@FGROUPID",KDDbType.Int64,groupId),
                new SqlParam("@FTYPE",KDDbType.Int32,(int)updateType)
                };
                SqlObject lnSql = new SqlObject(addSql, parameters);
                sqlObjects.Add(lnSql);
            }
            // The insert and the schedule update share one try block. Any exception is logged and
            // not rethrown, so the caller sees no error when jobs were not queued.
            try
            {
                DBUtils.ExecuteBatch(this.Context, sqlObjects);
                UpdateScheduleReady(this.Context);
            }
            catch (Exception ex)
            {
                Logger.Error("BOS", ex.Message, ex);
            }
        }
        /// <summary>
        /// 添加到基础资料分组更新任务表并更新排程ID
        /// </summary>
        /// <param name="updateType">0：增加或修改,1：删除</param>
        /// <param name="groupTableName">分组表名</param>
        /// <param name="groupId">分组ID</param>
        private void AddToFormGroupJobTable(BOSEnums.FormGroupUpdateType updateType, string groupTableName, string groupId)
        {
            // Single-id form of the batch method. If a pending job with status '0' already exists
            // for this table, group and type, nothing is written; otherwise one job row is
            // inserted and the schedule is set to Ready. Exceptions here are not caught.
            string hasSql = @"SELECT COUNT(1) FROM  T_BAS_GroupLevUpdateJob 
                                WHERE FGROUPTABLE=@FGROUPTABLE AND FGROUPID=@FGROUPID AND FTYPE=@FTYPE AND FSTATUS='0'";
            var hasParameters = new SqlParam[] { new SqlParam("@FGROUPTABLE", KDDbType.AnsiString, groupTableName),
            new SqlParam("@FGROUPID",KDDbType.AnsiString,groupId),
            new SqlParam("@FTYPE",KDDbType.Int32,(int)updateType)
            };
            bool hasJob = DBUtils.ExecuteScalar<int>(this.Context, hasSql, 0, hasParameters) > 0;
            if (hasJob)
            {
                return;
            }
            string addSql = @"INSERT INTO T_BAS_GroupLevUpdateJob(FID,FGROUPTABLE,FGROUPID,FTYPE,FSTATUS) VALUES (@FID,@FGROUPTABLE,@FGROUPID,@FTYPE,'0')";
            List<SqlParam> parameters = new List<SqlParam>() {
                new SqlParam("@FID",KDDbType.AnsiString,Guid.NewGuid().ToString()),
                new SqlParam("@FGROUPTABLE",KDDbType.AnsiString,groupTableName),
                new SqlParam("@FGROUPID",KDDbType.Int64,groupId),
                new SqlParam("@FTYPE",KDDbType.Int32,(int)updateType)
                };
            DBUtils.Execute(this.Context, addSql, parameters);
            UpdateScheduleReady(this.Context);
        }
        /// <summary>
        /// 更新排程ID
        /// </summary>
        /// <param name="ctx"></param>
        private void UpdateScheduleReady(Context ctx)
        {
            // Sets the schedule with the fixed id BOS_UpdateFromGroupLevScheule to Ready through
            // the schedule writer, using the given context.
            Schedule schedule = new Schedule() { ScheduleId = "BOS_UpdateFromGroupLevScheule", Status = ScheduleStatus.Ready };
            ScheduleService.ScheduleWriter sw = new ScheduleService.ScheduleWriter();
            sw.UpdateStatus(ctx, schedule);
        }
        /// <summary>
        /// 添加分组临时表数据
        /// </summary>
        /// <param name="groupTableName"></param>
        /// <param name="groupId"></param>
        public void AddFormGroupLevelJob(string groupTableName, string groupId)
        {
            // Stores value 0 in a user parameter keyed by mutexKey, under the level table name
            // plus LOCK, when that parameter has no value yet. The code here only creates the
            // entry; it never reads it again or changes it.
            string groupLevelTableName = GetGroupLevelTableName(groupTableName);
            string lockTableName = groupLevelTableName + "LOCK";//并发控制专用信息
            //加锁
            string mutexKey = "GROUPLEVELTABLELOCKOBJ";
            var userParamterService = new UserParameterService();
            var getMutexState = userParamterService.Load(this.Context, mutexKey, -1, lockTableName);
            if (string.IsNullOrWhiteSpace(getMutexState))
            {
                userParamterService.Save(this.Context, mutexKey, -1, "0", lockTableName, true);
            }
            // A missing level table is built and filled in full at once, which already includes
            // the group, so no job is queued. When the table exists, an update job is queued for
            // the group instead.
            if (!GetIsExistTable(groupLevelTableName))
            {
                // 创建虚拟表
                CreateCustomTable(groupTableName, groupLevelTableName, true);

                // 加载虚拟表数据
                GetCustomGroupData(groupTableName, groupLevelTableName);
            }
            else
            {
                AddToFormGroupJobTable(BOSEnums.FormGroupUpdateType.UPDATE, groupTableName, groupId);
            }
        }
        /// <summary>
        /// 更新基础资料分组实时更新临时表
        /// </summary>
        /// <param name="groupTableName"></param>
        public void UpdateFormGroupLevelByGroupIdJob(string groupTableName, string groupId)
        {
            // Queues an update job for one group; the level table itself is not touched here.
            AddToFormGroupJobTable(BOSEnums.FormGroupUpdateType.UPDATE, groupTableName, groupId);
        }
        /// <summary>
        /// 批量删除基础资料分组实时更新临时表
        /// </summary>
        /// <param name="groupTableName"></param>
        /// <param name="objId"></param>
        public void DeleteFormGroupLevelByGroupIdJob(string groupTableName, object[] objId)
        {
            // Queues delete jobs for the given groups in one batch. Non-numeric ids are dropped,
            // and errors are only logged.
            BachAddToFormGroupJobTable(BOSEnums.FormGroupUpdateType.DELETE, groupTableName, objId);
        }
        /// <summary>
        /// 添加分组临时表数据
        /// </summary>
        /// <param name="groupTableName"></param>
        /// <param name="groupId"></param>
        public void AddFormGroupLevel(string groupTableName, string groupId)
        {
            // Same user-parameter setup as in AddFormGroupLevelJob, under the same key and lock
            // name.
            string groupLevelTableName = GetGroupLevelTableName(groupTableName);
            string lockTableName = groupLevelTableName + "LOCK";//并发控制专用信息
            //加锁
            string mutexKey = "GROUPLEVELTABLELOCKOBJ";
            var userParamterService = new UserParameterService();
            var getMutexState = userParamterService.Load(this.Context, mutexKey, -1, lockTableName);
            if (string.IsNullOrWhiteSpace(getMutexState))
            {
                userParamterService.Save(this.Context, mutexKey, -1, "0", lockTableName, true);
            }
            // When the level table is missing, it is built and filled in full. Otherwise only the
            // given group's row is appended and its path is split into level columns.
            if (!GetIsExistTable(groupLevelTableName))
            {
                // 创建虚拟表
                CreateCustomTable(groupTableName, groupLevelTableName, true);

                // 加载虚拟表数据
                GetCustomGroupData(groupTableName, groupLevelTableName);
            }
            else
            {
                StringBuilder sqlBulider = new StringBuilder();
                List<string> strs = new List<string>();
                // 增加组别字段
                int groupLevCount = GetGroupLevelCount(groupTableName);
                var addGroupCol = BuildCreateGroupSql(groupLevelTableName, groupLevCount);
                if (addGroupCol.Count > 0)
                {
                    strs.AddRange(addGroupCol);
                }
                DBUtils.ExecuteBatch(this.Context, strs);

                // 生成虚拟表的插入SQL
                strs.Clear();
                // 分组ID必须是数字，才可以拼入SQL
                long numericGroupId;
                // A non-numeric id returns here, after the columns were already added, with no row
                // inserted.
                if (!long.TryParse(groupId, out numericGroupId))
                {
                    return;
                }
                // 获取DBType
                // 如果是mssql
                if (this.Context.DatabaseType == DatabaseType.MS_SQL_Server)
                {
                    // The recursive CTE rebuilds paths and sort keys for the whole group table, as
                    // GetCustomGroupData does, but the insert keeps only the row whose FID equals
                    // the group id. Its FORDERBY is the row number by FID computed inside the CTE,
                    // not a position in SEQ order.
                    sqlBulider.AppendLine(@"/*dialect*/");
                    sqlBulider.AppendLine(@" WITH TEMPGROUP AS ( ");
                    sqlBulider.AppendLine(@" 	SELECT FID,FNUMBER,FGROUPID,FPARENTID,");
                    sqlBulider.AppendLine(@"  (CASE WHEN LEN(FFULLPARENTID)>0 THEN LTRIM(FFULLPARENTID)+'.'++CAST(FID AS VARCHAR) ELSE '.'");
                    sqlBulider.AppendLine(@"   	+CAST(FID AS VARCHAR)END)AS FFULLPARENTID");
                    sqlBulider.AppendLine(@"   ,FLEFT,FRIGHT ,CAST(ROW_NUMBER() OVER (ORDER BY FID) AS NVARCHAR(max))AS SEQ ");
                    sqlBulider.AppendLine(@"   ,CAST(ROW_NUMBER() OVER (ORDER BY FID) AS NVARCHAR(max)) AS FORDERBY ");
                    sqlBulider.AppendFormat(@"   FROM {0} WHERE FPARENTID=0 ", groupTableName);
                    sqlBulider.AppendLine(@" UNION ALL ");
                    sqlBulider.AppendLine(@" SELECT C.FID,C.FNUMBER,C.FGROUPID,C.FPARENTID,");
                    sqlBulider.AppendLine(@"  	(CASE WHEN LEN(C.FFULLPARENTID)>0 THEN ltrim(C.FFULLPARENTID)+'.'+CAST(C.FID AS VARCHAR) ");
                    sqlBulider.AppendLine(@"   ELSE '.'+CAST(C.FID AS VARCHAR)  END) as FFULLPARENTID");
                    sqlBulider.AppendLine(@"  ,C.FLEFT,C.FRIGHT ,");
                    sqlBulider.AppendLine(@" (");
                    sqlBulider.AppendLine(@" CAST(");
                    sqlBulider.AppendLine(@" 	P.SEQ+ replicate(0,5-len(CAST(ROW_NUMBER() OVER (ORDER BY C.FFULLPARENTID) AS NVARCHAR(max))))  ");
                    sqlBulider.AppendLine(@" +CAST(ROW_NUMBER() OVER (ORDER BY C.FFULLPARENTID) AS NVARCHAR(max))+");
                    sqlBulider.AppendLine(@" CAST(LEN(C.FFULLPARENTID)-LEN(REPLACE(C.FFULLPARENTID,'.','')) AS VARCHAR(Max))");
                    sqlBulider.AppendLine(@" AS NVARCHAR(max) )");
                    sqlBulider.AppendLine(@"	)	AS SEQ");
                    sqlBulider.AppendLine(@"   ,CAST(ROW_NUMBER() OVER (ORDER BY C.FID) AS NVARCHAR(max)) AS FORDERBY ");
                    sqlBulider.AppendFormat(@" 	FROM {0} C INNER JOIN TEMPGROUP P ON C.FPARENTID=P.FID ", groupTableName);
                    sqlBulider.AppendLine(@" )");
                    sqlBulider.AppendLine(string.Format(@"  INSERT /*+append*/ INTO {0}", groupLevelTableName));
                    sqlBulider.AppendLine(@" (FID,FNUMBER,FGROUPID,FPARENTID,FFULLPARENTID ,FLEFT,FRIGHT,SEQ,FORDERBY)");
                    sqlBulider.AppendLine(@"  SELECT  FID,FNUMBER,FGROUPID,FPARENTID,FFULLPARENTID ,FLEFT,FRIGHT,SEQ ,FORDERBY ");
                    sqlBulider.AppendLine(@"  FROM TEMPGROUP  ");
                    sqlBulider.AppendLine(string.Format($@" WHERE FID={groupId}"));
                    sqlBulider.AppendLine("ORDER BY SEQ ");
                    strs.Add(sqlBulider.ToString());
                    sqlBulider.Clear();
                    // The second script splits the inserted row's path into FGROUPn columns and
                    // finds the row by FID. For example, the path .1.5 becomes 1.5. once the first
                    // character is cut and a dot appended; the loop then writes FGROUP1 = 1 and
                    // FGROUP2 = 5, ending with FLevel = 2.
                    sqlBulider.AppendLine("/*dialect*/");
                    sqlBulider.AppendLine(@"  DECLARE @separator CHAR(1),@Item VARCHAR(100)");
                    sqlBulider.AppendLine(@"  DECLARE @CurrentIndex  INT,@NextIndex INT,@Length  INT  ");
                    sqlBulider.AppendLine(@"  DECLARE @J INT");
                    sqlBulider.AppendLine(@"  DECLARE @FFULLPARENTID VARCHAR(Max), @PCOUNT INT");
                    sqlBulider.AppendLine("  DECLARE @COLUMN VARCHAR(1000),@SQLSTR VARCHAR(MAX)");
                    sqlBulider.AppendLine(string.Format("   SELECT @PCOUNT=COUNT(1) FROM {0} ", groupLevelTableName));
                    sqlBulider.AppendLine("  SET @separator='.'");
                    sqlBulider.AppendLine("  BEGIN ");
                    sqlBulider.AppendLine("  SET @J=0 ");
                    sqlBulider.AppendLine("  SET @COLUMN='FGROUP' ");
                    sqlBulider.AppendLine(string.Format("  SELECT @FFULLPARENTID=SUBSTRING(LTRIM(FFULLPARENTID),2,LEN(FFULLPARENTID))+'.' FROM {0} WHERE FID={1} ", groupLevelTableName, groupId));
                    sqlBulider.AppendLine(@" 	IF LEN(@FFULLPARENTID)>1");
                    sqlBulider.AppendLine(@" 	BEGIN");
                    sqlBulider.AppendLine(@" SET @CurrentIndex=1 ");
                    sqlBulider.AppendLine(@" SET @Length=DATALENGTH(@FFULLPARENTID) ");
                    sqlBulider.AppendLine(@" WHILE @CurrentIndex<@Length ");
                    sqlBulider.AppendLine(@" BEGIN ");
                    sqlBulider.AppendLine(@" SET @J=@J+1 ");
                    sqlBulider.AppendLine(@" SET @COLUMN='FGROUP'+CAST(@J AS VARCHAR(20)) ");
                    sqlBulider.AppendLine(@" SET @NextIndex=CHARINDEX(@separator,@FFULLPARENTID,@CurrentIndex)");
                    sqlBulider.AppendLine(@" SET @Item=SUBSTRING(@FFULLPARENTID,@CurrentIndex,@NextIndex-@CurrentIndex) ");
                    sqlBulider.AppendLine(@" SET @CurrentIndex=@NextIndex+1 ");
                    sqlBulider.AppendLine(@"  SET @SQLSTR='UPDATE " + groupLevelTableName + @" SET '+@COLUMN+' = '+@Item+',FLevel='+CAST(@J AS VARCHAR(20))+' WHERE FID=" + groupId + @"' ");
                    sqlBulider.AppendLine(@" 	   EXEC (@SQLSTR)");
                    sqlBulider.AppendLine(@" 	     END");
                    sqlBulider.AppendLine(@"   	END");
                    sqlBulider.AppendLine(@" 	END");
                    sqlBulider.AppendLine("");
                    sqlBulider.AppendLine("");
                    sqlBulider.AppendLine("");
                    strs.Add(sqlBulider.ToString());
                    sqlBulider.Clear();
                }
                // 如果时oracle
                if (this.Context.DatabaseType == DatabaseType.Oracle || this.Context.DatabaseType == DatabaseType.DMDb || this.Context.DatabaseType == DatabaseType.GaussDB)
                {
                    // The new row's ID is the current maximum plus one, with 1 passed as the
                    // fallback value for the scalar read. The hierarchical query walks down from
                    // the roots, and the FID filter keeps only this group's row, so its
                    // ROWNUM-based SEQ and FORDERBY are 1.
                    int id = 1;
                    string sqlID = string.Format(" SELECT MAX(ID) FROM {0} ", groupLevelTableName);
                    id = DBUtils.ExecuteScalar<int>(Context, sqlID, 1);
                    sqlBulider.AppendLine(@"/*dialect*/");
                    sqlBulider.AppendLine(@"INSERT /*+append*/ INTO " + groupLevelTableName);
                    sqlBulider.AppendLine(@" ( ID,FID,FNUMBER,FGROUPID,FPARENTID,FFULLPARENTID ,FLEFT,FRIGHT,SEQ,FORDERBY)");
                    sqlBulider.AppendFormat(" SELECT {0},FID,FNUMBER,FGROUPID,FPARENTID,", id + 1);
                    sqlBulider.AppendLine(@" (CASE");
                    sqlBulider.AppendLine(@"   WHEN LENGTH(FFULLPARENTID)>0 THEN LTRIM(FFULLPARENTID)||'.'||TO_CHAR(FID) ELSE '.'||TO_CHAR(FID) ");
                    sqlBulider.AppendLine(@"   END)  AS FFULLPARENTID");
                    sqlBulider.AppendLine(@"  ,FLEFT,FRIGHT,ROWNUM AS SEQ,ROWNUM AS FORDERBY");
                    sqlBulider.AppendFormat(string.Format("  FROM {0} WHERE FID={1}", groupTableName, groupId));
                    sqlBulider.AppendLine("  START WITH FPARENTID=0 ");
                    sqlBulider.AppendLine("  CONNECT BY PRIOR FID=FPARENTID");
                    strs.Add(sqlBulider.ToString());
                    sqlBulider.Clear();
                    // The PL/SQL block splits this row's path the same way as the SQL Server
                    // script, runs each UPDATE through EXECUTE IMMEDIATE, and commits at the end.
                    sqlBulider.AppendLine("/*dialect*/");
                    sqlBulider.AppendLine(@"  DECLARE ");
                    sqlBulider.AppendLine(@"  separator char(1);");
                    sqlBulider.AppendLine(@"  Item varchar2(100);");
                    sqlBulider.AppendLine(@"  CurrentIndex  INT;");
                    sqlBulider.AppendLine(@"  NextIndex INT;");
                    sqlBulider.AppendLine(@"  Lengths  INT  ; ");
                    sqlBulider.AppendLine(@"  J INT;");
                    sqlBulider.AppendLine(@"  SQLSTR VARCHAR2(4000);");
                    sqlBulider.AppendLine(@"  PFULLPARENTID varchar(1000);");
                    sqlBulider.AppendLine(@"  COLUM VARCHAR(1000); ");
                    sqlBulider.AppendLine(@"  BEGIN ");
                    sqlBulider.AppendLine(@"   separator:='.'; ");
                    sqlBulider.AppendLine(@"   J:=0; ");
                    sqlBulider.AppendLine(string.Format($"  SELECT SUBSTR(LTRIM(FFULLPARENTID),2,LENGTH(FFULLPARENTID))||'.' INTO PFULLPARENTID FROM {groupLevelTableName} WHERE FID={groupId};"));
                    sqlBulider.AppendLine(@"   IF LENGTH(PFULLPARENTID)>1 ");
                    sqlBulider.AppendLine(@"   THEN");
                    sqlBulider.AppendLine(@"   CurrentIndex:=1; ");
                    sqlBulider.AppendLine(@"   Lengths:=LENGTH(PFULLPARENTID); ");
                    sqlBulider.AppendLine(@"   WHILE CurrentIndex<Lengths ");
                    sqlBulider.AppendLine(@"   LOOP ");
                    sqlBulider.AppendLine(@"   J:=J+1;");
                    sqlBulider.AppendLine(@"   COLUM:='FGROUP'||J;");
                    sqlBulider.AppendLine(@"   NextIndex:=INSTR(PFULLPARENTID,separator,CurrentIndex);");
                    sqlBulider.AppendLine(@"   Item:=SUBSTR(PFULLPARENTID,CurrentIndex,NextIndex-CurrentIndex);");
                    sqlBulider.AppendLine(@"   CurrentIndex:=NextIndex+1;");
                    sqlBulider.AppendLine(string.Format("      SQLSTR:='UPDATE {0} SET '||COLUM||' = '||Item||',FLevel='||J||' WHERE FID={1}' ;", groupLevelTableName, groupId));
                    sqlBulider.AppendLine(@"   EXECUTE IMMEDIATE  SQLSTR;");
                    sqlBulider.AppendLine(@"     END LOOP;");
                    sqlBulider.AppendLine(@"    END IF; ");
                    sqlBulider.AppendLine(@"   COMMIT;");
                    sqlBulider.AppendLine(@" END;");
                    sqlBulider.AppendLine("");
                    strs.Add(sqlBulider.ToString());
                    sqlBulider.Clear();
                }

                // For database types matched by neither branch the list is empty, so only the
                // column changes made above take effect.
                DBUtils.ExecuteBatch(Context, strs, 10);
            }


        }
        /// <summary>
        /// 更新基础资料分组实时更新临时表
        /// </summary>
        /// <param name="groupTableName"></param>
        public void UpdateFormGroupLevel(string groupTableName)
        {
            // The name is upper-cased first. Under lockObject, the table is then created if
            // missing, or truncated and refilled in full, with no existence check beforehand.
            groupTableName = groupTableName.ToUpperInvariant();
            string groupLevelTableName = GetGroupLevelTableName(groupTableName);

            lock (BusinessDataWriter.lockObject)
            {
                // 删除并重新创建该表
                CreateCustomTable(groupTableName, groupLevelTableName, true);

                // 加载虚拟表数据
                GetCustomGroupData(groupTableName, groupLevelTableName);
            }
        }

        /// <summary>
        /// 更新基础资料分组实时更新临时表
        /// </summary>
        /// <param name="groupTableName"></param>
        public void UpdateFormGroupLevelByGroupId(string groupTableName, string groupId)
        {
            // Does nothing when the level table does not exist. Otherwise, under lockObject, the
            // group's row is deleted by FID, bound as an ANSI string, and AddFormGroupLevel
            // appends it again with its current path and level columns.
            groupTableName = groupTableName.ToUpperInvariant();
            string groupLevelTableName = GetGroupLevelTableName(groupTableName);

            if (GetIsExistTable(groupLevelTableName))
            {
                string sqlBulider;
                lock (BusinessDataWriter.lockObject)
                {
                    sqlBulider = string.Format(@"  DELETE FROM {0} WHERE FID=@FID ", groupLevelTableName);
                    DBUtils.Execute(Context, sqlBulider, new List<SqlParam>() { new SqlParam("@FID", KDDbType.AnsiString, groupId) });
                    AddFormGroupLevel(groupTableName, groupId);
                }
            }
        }


        /// <summary>
        /// 删除基础资料分组实时更新临时表
        /// </summary>
        /// <param name="groupTableName"></param>
        /// <param name="objID"></param>
        public void DeleteFormGroupLevelByGroupId(string groupTableName, object[] objID)
        {
            // The ids only decide whether anything happens. With at least one id and an existing
            // level table, the whole table is dropped, created again and refilled from the group
            // table. This path does not take lockObject.
            if (objID.Length > 0)
            {
                string groupLevelTableName = GetGroupLevelTableName(groupTableName);

                if (GetIsExistTable(groupLevelTableName))
                {
                    string sqlBulider;

                    sqlBulider = string.Format(@"   DROP TABLE {0} ", groupLevelTableName);
                    DBUtils.Execute(Context, sqlBulider);
                    // 创建虚拟表
                    CreateCustomTable(groupTableName, groupLevelTableName, true);
                    // 加载虚拟表数据
                    GetCustomGroupData(groupTableName, groupLevelTableName);
                }
            }
        }
        /// <summary>
        /// Names of 25 characters or more are cut to their first 25 before LEVEL is appended, so
        /// the result is at most 30 characters; for example, a 28-character name yields 25 + 5 =
        /// 30. The result is upper-cased either way.
        /// </summary>
        private string GetGroupLevelTableName(string groupTableName)
        {
            string groupLevelTableName = string.Empty;

            if (groupTableName.Length >= 25)
            {
                groupLevelTableName = groupTableName.Substring(0, 25) + "LEVEL";
            }
            else
            {
                groupLevelTableName = groupTableName + "LEVEL";
            }

            return groupLevelTableName.ToUpperInvariant();
        }

        /// <summary>
        /// Returns the SQL Server script that splits one level-table row's path into FGROUPn
        /// columns and FLevel; it matches the second script in AddFormGroupLevel. groupId is placed
        /// into the text, and the row is found by FID.
        /// </summary>
        private string GetAddGroupSQL(string groupId, string groupLevelTableName)
        {
            StringBuilder sqlBulider = new StringBuilder();
            sqlBulider.AppendLine("/*dialect*/");
            sqlBulider.AppendLine(@"  DECLARE @separator CHAR(1),@Item VARCHAR(100)");
            sqlBulider.AppendLine(@"  DECLARE @CurrentIndex  INT,@NextIndex INT,@Length  INT  ");
            sqlBulider.AppendLine(@"  DECLARE @J INT");
            sqlBulider.AppendLine(@"  DECLARE @FFULLPARENTID VARCHAR(Max), @PCOUNT INT");
            sqlBulider.AppendLine("  DECLARE @COLUMN VARCHAR(1000),@SQLSTR VARCHAR(MAX)");
            sqlBulider.AppendLine(string.Format("   SELECT @PCOUNT=COUNT(1) FROM {0} ", groupLevelTableName));
            sqlBulider.AppendLine("  SET @separator='.'");
            sqlBulider.AppendLine("  BEGIN ");
            sqlBulider.AppendLine("  SET @J=0 ");
            sqlBulider.AppendLine("  SET @COLUMN='FGROUP' ");
            sqlBulider.AppendLine(string.Format("  SELECT @FFULLPARENTID=SUBSTRING(LTRIM(FFULLPARENTID),2,LEN(FFULLPARENTID))+'.' FROM {0} WHERE FID={1} ", groupLevelTableName, groupId));
            sqlBulider.AppendLine(@" 	IF LEN(@FFULLPARENTID)>1");
            sqlBulider.AppendLine(@" 	BEGIN");
            sqlBulider.AppendLine(@" SET @CurrentIndex=1 ");
            sqlBulider.AppendLine(@" SET @Length=DATALENGTH(@FFULLPARENTID) ");
            sqlBulider.AppendLine(@" WHILE @CurrentIndex<@Length ");
            sqlBulider.AppendLine(@" BEGIN ");
            sqlBulider.AppendLine(@" SET @J=@J+1 ");
            sqlBulider.AppendLine(@" SET @COLUMN='FGROUP'+CAST(@J AS VARCHAR(20)) ");
            sqlBulider.AppendLine(@" SET @NextIndex=CHARINDEX(@separator,@FFULLPARENTID,@CurrentIndex)");
            sqlBulider.AppendLine(@" SET @Item=SUBSTRING(@FFULLPARENTID,@CurrentIndex,@NextIndex-@CurrentIndex) ");
            sqlBulider.AppendLine(@" SET @CurrentIndex=@NextIndex+1 ");
            sqlBulider.AppendLine(@"  SET @SQLSTR='UPDATE " + groupLevelTableName + @" SET '+@COLUMN+' = '+@Item+',FLevel='+CAST(@J AS VARCHAR(20))+' WHERE FID=" + groupId + @"' ");
            sqlBulider.AppendLine(@" 	   EXEC (@SQLSTR)");
            sqlBulider.AppendLine(@" 	     END");
            sqlBulider.AppendLine(@"   	END");
            sqlBulider.AppendLine(@" 	END");
            sqlBulider.AppendLine("");
            sqlBulider.AppendLine("");
            sqlBulider.AppendLine("");
            return sqlBulider.ToString();
        }
        /// <summary>
        /// 创建自定义临时表
        /// </summary>
        /// <param name="groupTableName"></param>
        /// <param name="groupLevelTableName"></param>
        /// <param name="isRefesh"></param>
        private void CreateCustomTable(string groupTableName, string groupLevelTableName, bool isRefesh)
        {
            // Does nothing when the source group table is missing. Otherwise the number of FGROUPn
            // columns is the deepest path found in the group table.
            StringBuilder sqlBulider = new StringBuilder();
            List<string> strs = new List<string>();
            int groupLevCount = 0;

            if (!GetIsExistTable(groupTableName))
            {
                return;
            }
            else
            {
                groupLevCount = GetGroupLevelCount(groupTableName);
            }

            string strPkTableName = GetPrimaryKeyName(groupLevelTableName);
            string strIndexTableName = GetIndexName(groupLevelTableName);

            // For an existing table, a refresh truncates it and any missing level columns are
            // added, and that batch runs at once. Then the FGROUPID index is dropped, and on
            // Oracle, DMDb and GaussDB the ID column is renumbered 1..n from ROWNUM.
            if (GetIsExistTable(groupLevelTableName))
            {
                if (isRefesh)
                {
                    // 清空表数据
                    string delTruncateTable = string.Format("   TRUNCATE TABLE {0} ", groupLevelTableName);
                    strs.Add(delTruncateTable);
                }

                // 增加组别字段
                var addGroupCol = BuildCreateGroupSql(groupLevelTableName, groupLevCount);
                if (addGroupCol.Count > 0)
                {
                    strs.AddRange(addGroupCol);
                }
                DBUtils.ExecuteBatch(this.Context, strs);

                // 删除索引
                string sqlDelIndex = string.Format("IF EXISTS (SELECT 1 FROM KSQL_INDEXES WHERE KSQL_INDNAME = '{0}') DROP INDEX {1}.{0}"
                    , strIndexTableName, groupLevelTableName);
                strs.Add(sqlDelIndex);

                if (this.Context.DatabaseType == DatabaseType.Oracle || this.Context.DatabaseType == DatabaseType.DMDb || this.Context.DatabaseType == DatabaseType.GaussDB)
                {
                    // 生成ID值
                    string sqlID = string.Format(@"/*dialect*/UPDATE {0} T SET T.ID=ROWNUM ", groupLevelTableName);
                    strs.Add(sqlID);
                }
            }
            else
            {
                // A new table is created only if KSQL_USERTABLES has no table with the upper-cased
                // name. ID is an identity starting at 1, and the SQL Server fill script relies on
                // IDs running from 1 to the row count after a fresh create or a truncate.
                sqlBulider.AppendLine(string.Format("IF NOT EXISTS(SELECT 1 FROM KSQL_USERTABLES WHERE KSQL_TABNAME = ucase('{0}'))", groupLevelTableName));
                sqlBulider.AppendLine(string.Format("  CREATE TABLE {0} ( ", groupLevelTableName));
                sqlBulider.AppendLine(" ID INT IDENTITY(1,1)");
                sqlBulider.AppendLine(@" ,FID  INT ");
                sqlBulider.AppendLine(@" ,FNUMBER VARCHAR(100) NULL");
                sqlBulider.AppendLine(@" ,FGROUPID NVARCHAR(36) NULL");
                sqlBulider.AppendLine(@" ,FPARENTID INT ");
                sqlBulider.AppendLine(@" ,FFULLPARENTID  VARCHAR(500)");
                sqlBulider.AppendLine(@" , FLEFT INT ");
                sqlBulider.AppendLine(" ,FRIGHT INT");
                sqlBulider.AppendLine(" ,SEQ NVARCHAR(500) ");
                sqlBulider.AppendLine(@" ,FORDERBY INT");
                sqlBulider.AppendLine(@" ,FLevel INT");

                // 增加组别字段
                if (groupLevCount > 0)
                {
                    // For example, a deepest path of 3 levels adds FGROUP1, FGROUP2 and FGROUP3,
                    // each VARCHAR(1000).
                    for (int index = 1; index <= groupLevCount; index++)
                    {
                        sqlBulider.AppendLine(string.Format(@" ,FGROUP{0} VARCHAR(1000)", index.ToString()));
                    }
                }

                sqlBulider.AppendLine("  ) ");
                strs.Add(sqlBulider.ToString());
                // The index on FGROUPID takes its name from GetIndexName and is created only if no
                // index of that name exists.
                string sqlIndex = string.Format("IF NOT EXISTS (SELECT 1 FROM KSQL_INDEXES WHERE KSQL_INDNAME = '{0}') CREATE INDEX {0} ON {1} ( FGROUPID ); ", strIndexTableName, groupLevelTableName);
                strs.Add(sqlIndex);
            }

            // 重建主键
            string sqlPK = string.Format("EXEC P_ALTERPK '{0}', '{1}', 'ID', '1' ", strPkTableName, groupLevelTableName);
            strs.Add(sqlPK);

            DBUtils.ExecuteBatch(Context, strs, 100);
        }
        /// <summary>
        /// create 级别 sql
        /// </summary>
        /// <param name="groupLevelTableName"></param>
        /// <param name="iCount"></param>
        /// <returns></returns>
        private List<string> BuildCreateGroupSql(string groupLevelTableName, int iCount)
        {
            // One statement per level from 1 to iCount, each adding FGROUPn only when
            // KSQL_USERCOLUMNS shows it missing, so a table that already has the columns is left
            // unchanged. A count of zero or less yields an empty list.
            List<string> strs = new List<string>();
            if (iCount > 0)
            {
                for (int index = 1; index <= iCount; index++)
                {
                    StringBuilder sqlBulider = new StringBuilder();
                    sqlBulider.AppendLine($"IF NOT EXISTS (SELECT 1 FROM KSQL_USERCOLUMNS WHERE KSQL_COL_TABNAME = '{groupLevelTableName}' AND KSQL_COL_NAME IN ('" + "FGROUP" + index + "')) ");
                    sqlBulider.AppendLine($"ALTER TABLE {groupLevelTableName} ADD (FGROUP{index} VARCHAR(1000)); ");
                    strs.Add(sqlBulider.ToString());
                }
            }
            return strs;
        }
        /// <summary>
        /// 取得基础货币资料最大组别数
        /// </summary>
        /// <param name="groupTableName"></param>
        /// <returns></returns>
        private int GetGroupLevelCount(string groupTableName)
        {
            // Depth is the largest dot count in FFULLPARENTID plus one, since the level table
            // appends the group's own id to its stored path. For example, .1.5 has two dots and
            // gives 3. SQL Server and Oracle each get their own length functions. The result stays
            // 0 when no value or a null is read.
            int groupLevCount = 0;

            StringBuilder sqlBulider = new StringBuilder();
            sqlBulider.AppendLine("/*dialect*/");
            // 获取基础货币资料最大级别
            if (this.Context.DatabaseType == DatabaseType.MS_SQL_Server)
            {
                sqlBulider.AppendLine(string.Format("select max(LEN(FFUllParentid) - LEN(REPLACE(ffullparentid,'.',''))) + 1 from {0}", groupTableName));
            }
            if (this.Context.DatabaseType == DatabaseType.Oracle)
            {
                sqlBulider.AppendLine(string.Format("select max(length(FFUllPARENTID) - length(replace(FFUllPARENTID,'.',''))) + 1 from {0}", groupTableName));
            }

            using (IDataReader dataReader = DBUtils.ExecuteReader(this.Context, sqlBulider.ToString()))
            {
                while (dataReader.Read())
                {
                    object objBody = dataReader[0];

                    if (objBody != null && objBody != DBNull.Value)
                    {
                        if (objBody.ToString().Length > 0)
                        {
                            groupLevCount = Convert.ToInt32(objBody);
                        }
                    }
                }
            }

            return groupLevCount;
        }

        /// <summary>
        /// 是否存在自定义表
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        private bool GetIsExistTable(string tableName)
        {
            // Looks the name up in KSQL_USERTABLES, upper-cased by ucase inside the query. An
            // empty string is the fallback scalar, so any value other than 1 means the table is
            // treated as absent. The name is formatted into the statement text.
            string strFlag = string.Empty;

            string sqlBuilder = string.Format("SELECT 1 FROM KSQL_USERTABLES WHERE KSQL_TABNAME = ucase('{0}')", tableName);
            strFlag = Convert.ToString(DBUtils.ExecuteScalar(Context, sqlBuilder, ""));
            if (strFlag != "1")
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 填充自定义临时表
        /// </summary>
        /// <param name="groupTableName"></param>
        /// <param name="groupLevelTableName"></param>
        private void GetCustomGroupData(string groupTableName, string groupLevelTableName)
        {
            // Fills a freshly created or truncated level table from the whole group table, using
            // two scripts per dialect. The first inserts every group with its extended path and
            // sort key; the second walks the rows and writes each path element into FGROUPn and
            // the depth into FLevel. Nothing is written for other database types.
            StringBuilder sqlBulider = new StringBuilder();
            List<string> strs = new List<string>();
            if (this.Context.DatabaseType == DatabaseType.MS_SQL_Server)
            {
                sqlBulider.AppendLine(@"/*dialect*/");
                // The anchor takes root groups (FPARENTID = 0); each extends its stored path with
                // its own id and uses its row number by FID as SEQ. A child's SEQ is its parent's
                // SEQ, then a row number ordered by path and padded to 5 digits, then the dot
                // count of its stored path. For example, parent SEQ 1, row number 3 and stored
                // path .1 give 1 + 00003 + 1 = 1000031.
                sqlBulider.AppendLine(@" WITH TEMPGROUP AS ( ");
                sqlBulider.AppendLine(@" 	SELECT FID,FNUMBER,FGROUPID,FPARENTID,");
                sqlBulider.AppendLine(@"  (CASE WHEN LEN(FFULLPARENTID)>0 THEN LTRIM(FFULLPARENTID)+'.'++CAST(FID AS VARCHAR) ELSE '.'");
                sqlBulider.AppendLine(@"   	+CAST(FID AS VARCHAR)END)AS FFULLPARENTID");
                sqlBulider.AppendLine(@"   ,FLEFT,FRIGHT ,CAST(ROW_NUMBER() OVER (ORDER BY FID) AS NVARCHAR(max))AS SEQ ");
                sqlBulider.AppendFormat(@"   FROM {0} WHERE FPARENTID=0 ", groupTableName);
                sqlBulider.AppendLine(@" UNION ALL ");
                sqlBulider.AppendLine(@" SELECT C.FID,C.FNUMBER,C.FGROUPID,C.FPARENTID,");
                sqlBulider.AppendLine(@"  	(CASE WHEN LEN(C.FFULLPARENTID)>0 THEN ltrim(C.FFULLPARENTID)+'.'+CAST(C.FID AS VARCHAR) ");
                sqlBulider.AppendLine(@"   ELSE '.'+CAST(C.FID AS VARCHAR)  END) as FFULLPARENTID");
                sqlBulider.AppendLine(@"  ,C.FLEFT,C.FRIGHT ,");
                sqlBulider.AppendLine(@" (");
                sqlBulider.AppendLine(@" CAST(");
                sqlBulider.AppendLine(@" 	P.SEQ+ replicate(0,5-len(CAST(ROW_NUMBER() OVER (ORDER BY C.FFULLPARENTID) AS NVARCHAR(max))))  ");
                sqlBulider.AppendLine(@" +CAST(ROW_NUMBER() OVER (ORDER BY C.FFULLPARENTID) AS NVARCHAR(max))+");
                sqlBulider.AppendLine(@" CAST(LEN(C.FFULLPARENTID)-LEN(REPLACE(C.FFULLPARENTID,'.','')) AS VARCHAR(Max))");
                sqlBulider.AppendLine(@" AS NVARCHAR(max) )");
                sqlBulider.AppendLine(@"	)	AS SEQ");
                sqlBulider.AppendFormat(@" 	FROM {0} C INNER JOIN TEMPGROUP P ON C.FPARENTID=P.FID ", groupTableName);
                sqlBulider.AppendLine(@" )");
                // Rows are inserted in SEQ order, and FORDERBY numbers them 1..n in that same
                // order.
                sqlBulider.AppendLine(string.Format(@"  INSERT /*+append*/ INTO {0}", groupLevelTableName));
                sqlBulider.AppendLine(@" (FID,FNUMBER,FGROUPID,FPARENTID,FFULLPARENTID ,FLEFT,FRIGHT,SEQ,FORDERBY)");
                sqlBulider.AppendLine(@"  SELECT  FID,FNUMBER,FGROUPID,FPARENTID,FFULLPARENTID ,FLEFT,FRIGHT,SEQ ,");
                sqlBulider.AppendLine(@"  ROW_NUMBER() OVER (ORDER BY SEQ  ASC ) BC  FROM TEMPGROUP  ");
                sqlBulider.AppendLine("ORDER BY SEQ ");
                strs.Add(sqlBulider.ToString());
                sqlBulider.Clear();
                sqlBulider.AppendLine("/*dialect*/");
                sqlBulider.AppendLine(@"  DECLARE @separator CHAR(1),@Item VARCHAR(100)");
                sqlBulider.AppendLine(@"  DECLARE @CurrentIndex  INT,@NextIndex INT,@Length  INT  ");
                sqlBulider.AppendLine(@"  DECLARE @J INT");
                sqlBulider.AppendLine(@" DECLARE @FFULLPARENTID VARCHAR(Max), @PCOUNT INT");
                sqlBulider.AppendLine(@" DECLARE @I INT,@COLUMN VARCHAR(1000),@SQLSTR VARCHAR(MAX)");
                sqlBulider.AppendLine(string.Format(@" SELECT @PCOUNT=COUNT(1) FROM {0} ", groupLevelTableName));
                sqlBulider.AppendLine(@" SET @I=0 ");
                sqlBulider.AppendLine(@" SET @separator='.'");
                sqlBulider.AppendLine(@"  WHILE @I<@PCOUNT ");
                sqlBulider.AppendLine(@" BEGIN ");
                sqlBulider.AppendLine(@" SET @J=0 ");
                sqlBulider.AppendLine(@" SET @COLUMN='FGROUP' ");
                sqlBulider.AppendLine(@"  	SET @I=@I+1");
                sqlBulider.AppendLine(string.Format(@"  SELECT @FFULLPARENTID=SUBSTRING(LTRIM(FFULLPARENTID),2,LEN(FFULLPARENTID))+'.' FROM {0} WHERE ID=@I ", groupLevelTableName));
                sqlBulider.AppendLine(@" 	IF LEN(@FFULLPARENTID)>1");
                sqlBulider.AppendLine(@" 	BEGIN");
                sqlBulider.AppendLine(@" SET @CurrentIndex=1 ");
                sqlBulider.AppendLine(@" SET @Length=DATALENGTH(@FFULLPARENTID) ");
                sqlBulider.AppendLine(@" WHILE @CurrentIndex<@Length ");
                sqlBulider.AppendLine(@" BEGIN ");
                sqlBulider.AppendLine(@" SET @J=@J+1 ");
                sqlBulider.AppendLine(@" SET @COLUMN='FGROUP'+CAST(@J AS VARCHAR(20)) ");
                sqlBulider.AppendLine(@" SET @NextIndex=CHARINDEX(@separator,@FFULLPARENTID,@CurrentIndex)");
                sqlBulider.AppendLine(@" SET @Item=SUBSTRING(@FFULLPARENTID,@CurrentIndex,@NextIndex-@CurrentIndex) ");
                sqlBulider.AppendLine(@" SET @CurrentIndex=@NextIndex+1 ");
                sqlBulider.AppendLine(@"  SET @SQLSTR='UPDATE " + groupLevelTableName + @" SET '+@COLUMN+' = '+@Item+',FLevel='+CAST(@J AS VARCHAR(20))+' WHERE ID='+CAST(@I AS VARCHAR(20)) ");
                sqlBulider.AppendLine(@" 	   EXEC (@SQLSTR)");
                sqlBulider.AppendLine(@" 	     END");
                sqlBulider.AppendLine(@"   	END");
                sqlBulider.AppendLine(@" 	END");
                sqlBulider.AppendLine("");
                sqlBulider.AppendLine("");
                sqlBulider.AppendLine("");
                strs.Add(sqlBulider.ToString());
                sqlBulider.Clear();
            }
            if (this.Context.DatabaseType == DatabaseType.Oracle || this.Context.DatabaseType == DatabaseType.DMDb || this.Context.DatabaseType == DatabaseType.GaussDB)
            {
                // Oracle, DMDb and GaussDB insert the whole tree in one hierarchical query from
                // the roots down. ROWNUM supplies ID, SEQ and FORDERBY alike, so the query's tree
                // order is also the sort order.
                sqlBulider.AppendLine(@"/*dialect*/");
                sqlBulider.AppendLine(@"INSERT /*+append*/ INTO " + groupLevelTableName);
                sqlBulider.AppendLine(@" ( ID,FID,FNUMBER,FGROUPID,FPARENTID,FFULLPARENTID ,FLEFT,FRIGHT,SEQ,FORDERBY)");
                sqlBulider.AppendLine(@" SELECT ROWNUM,FID,FNUMBER,FGROUPID,FPARENTID,");
                sqlBulider.AppendLine(@" (CASE");
                sqlBulider.AppendLine(@"   WHEN LENGTH(FFULLPARENTID)>0 THEN LTRIM(FFULLPARENTID)||'.'||TO_CHAR(FID) ELSE '.'||TO_CHAR(FID) ");
                sqlBulider.AppendLine(@"   END)  AS FFULLPARENTID");
                sqlBulider.AppendLine(@"  ,FLEFT,FRIGHT,ROWNUM AS SEQ,ROWNUM AS FORDERBY");
                sqlBulider.AppendFormat(@"  FROM {0} ", groupTableName);
                sqlBulider.AppendLine("  START WITH FPARENTID=0 ");
                sqlBulider.AppendLine("  CONNECT BY PRIOR FID=FPARENTID");
                strs.Add(sqlBulider.ToString());
                sqlBulider.Clear();
                // The PL/SQL block splits each row's path the same way as the SQL Server script,
                // finding rows by ID from 1 to the count, and commits at the end.
                sqlBulider.AppendLine("/*dialect*/");
                sqlBulider.AppendLine(@"  DECLARE ");
                sqlBulider.AppendLine(@"  separator char(1);");
                sqlBulider.AppendLine(@"  Item varchar2(100);");
                sqlBulider.AppendLine(@"  CurrentIndex  INT;");
                sqlBulider.AppendLine(@"  NextIndex INT;");
                sqlBulider.AppendLine(@"  Lengths  INT  ; ");
                sqlBulider.AppendLine(@"  J INT;");
                sqlBulider.AppendLine(@"  SQLSTR VARCHAR2(4000);");
                sqlBulider.AppendLine(@"  PCOUNTS NUMBER; ");
                sqlBulider.AppendLine(@"  I NUMBER;");
                sqlBulider.AppendLine(@"  PFULLPARENTID varchar(1000);");
                sqlBulider.AppendLine(@"  COLUM VARCHAR(1000); ");
                sqlBulider.AppendLine(@"  BEGIN ");
                sqlBulider.AppendLine(string.Format($"   SELECT   COUNT(1) into PCOUNTS FROM {groupLevelTableName}; "));
                sqlBulider.AppendLine(@"   I:=0; ");
                sqlBulider.AppendLine(@"   separator:='.'; ");
                sqlBulider.AppendLine(@"   WHILE I<PCOUNTS ");
                sqlBulider.AppendLine(@"   LOOP ");
                sqlBulider.AppendLine(@"   J:=0; ");
                sqlBulider.AppendLine(@"   I:=I+1; ");
                sqlBulider.AppendLine(string.Format($"  SELECT SUBSTR(LTRIM(FFULLPARENTID),2,LENGTH(FFULLPARENTID))||'.' INTO PFULLPARENTID FROM {groupLevelTableName} WHERE ID=I;"));
                sqlBulider.AppendLine(@"   IF LENGTH(PFULLPARENTID)>1 ");
                sqlBulider.AppendLine(@"   THEN");
                sqlBulider.AppendLine(@"   CurrentIndex:=1; ");
                sqlBulider.AppendLine(@"   Lengths:=LENGTH(PFULLPARENTID); ");
                sqlBulider.AppendLine(@"   WHILE CurrentIndex<Lengths ");
                sqlBulider.AppendLine(@"   LOOP ");
                sqlBulider.AppendLine(@"  J:=J+1;");
                sqlBulider.AppendLine(@"   COLUM:='FGROUP'||J;");
                sqlBulider.AppendLine(@"   NextIndex:=INSTR(PFULLPARENTID,separator,CurrentIndex);");
                sqlBulider.AppendLine(@"   Item:=SUBSTR(PFULLPARENTID,CurrentIndex,NextIndex-CurrentIndex);");
                sqlBulider.AppendLine(@"   CurrentIndex:=NextIndex+1;");
                sqlBulider.AppendLine(string.Format($"      SQLSTR:='UPDATE {groupLevelTableName} SET '||COLUM||' = '||Item||',FLevel='||J||' WHERE ID='||I;"));
                sqlBulider.AppendLine(@"   EXECUTE IMMEDIATE  SQLSTR;");
                sqlBulider.AppendLine(@"     END LOOP;");
                sqlBulider.AppendLine(@"    END IF; ");
                sqlBulider.AppendLine(@"   END LOOP;");
                sqlBulider.AppendLine(@"   COMMIT;");
                sqlBulider.AppendLine(@" END;");
                sqlBulider.AppendLine("");
                strs.Add(sqlBulider.ToString());
                sqlBulider.Clear();
            }

            DBUtils.ExecuteBatch(Context, strs, 10);
        }

        /// <summary>
        /// 获取数据集
        /// </summary>
        /// <param name="groupTableName"></param>
        /// <param name="groupIdList"></param>
        /// <param name="isFilterData"></param>
        /// <returns></returns>
        private DataSet GetNeedGroupData(string groupTableName, List<long> groupIdList, bool isFilterData)
        {
            // Without filtering, the whole group table is read. With filtering, only the given ids
            // and their ancestors are read by the query for the current dialect. For database
            // types outside both branches the result is null.
            if (!isFilterData)
            {
                return DBUtils.ExecuteDataSet(this.Context, string.Format("SELECT * FROM {0}; ", groupTableName));
            }

            DataSet ds = null;
            // 如果是mssql
            if (this.Context.DatabaseType == DatabaseType.MS_SQL_Server)
            {
                ds = GetGroupDataSqlServer(groupTableName, groupIdList);
            }
            else if (this.Context.DatabaseType == DatabaseType.Oracle || this.Context.DatabaseType == DatabaseType.DMDb || this.Context.DatabaseType == DatabaseType.GaussDB)
            {
                ds = GetGroupDataOracle(groupTableName, groupIdList);
            }

            return ds;
        }

        /// <summary>
        /// 获取数据集 oracle 
        /// </summary>
        /// <param name="groupTableName"></param>
        /// <param name="groupIdList"></param>
        /// <returns></returns>
        private DataSet GetGroupDataOracle(string groupTableName, List<long> groupIdList)
        {
            string whereStr = string.Empty;
            List<SqlParam> lstParams = new List<SqlParam>();
            // One id is bound as a scalar, up to 100 are written into an IN list as numbers, and
            // more go through a table-valued parameter split by FN_STRSPLIT with a cardinality
            // hint. CONNECT BY PRIOR FPARENTID = FID climbs from each start row to its ancestors,
            // so a shared ancestor appears once for each start row that reaches it. The only
            // caller passes a non-empty list.
            if (groupIdList.Count == 1)
            {
                whereStr = " T1.FID =:FID";
                var p1 = new SqlParam(":FID", KDDbType.Int64, groupIdList[0]);
                lstParams.Add(p1);
            }
            else if (groupIdList.Count <= 100)
            {
                whereStr = $" T1.FID IN ({string.Join(",", groupIdList)})";
            }
            else
            {
                whereStr = $" exists ( SELECT /*+ CARDINALITY(B {groupIdList.Count}) */ FID FROM \r\n                    ( select  COLUMN_VALUE as FID from TABLE(FN_STRSPLIT(:FID_udt))) b WHERE T1.FID = B.FID)";
                var p1 = new SqlParam("@FID", KDDbType.udt_inttable, groupIdList.ToArray());
                lstParams.Add(p1);
            }

            var strSql = string.Format(
                $@"/*dialect*/
                SELECT T1.FID,
                       T1.FNUMBER,
                       T1.FGROUPID,
                       T1.FPARENTID,
                       T1.FFULLPARENTID,
                       T1.FLEFT,
                       T1.FRIGHT
                  FROM {groupTableName} T1
                 START WITH {whereStr}
                CONNECT BY PRIOR FPARENTID = FID");
            return DBUtils.ExecuteDataSet(this.Context, strSql, lstParams);
        }
        /// <summary>
        /// 获取数据集 Sql server
        /// </summary>
        /// <param name="groupTableName"></param>
        /// <param name="groupIdList"></param>
        /// <returns></returns>
        private DataSet GetGroupDataSqlServer(string groupTableName, List<long> groupIdList)
        {
            string whereStr = string.Empty;
            List<SqlParam> lstParams = new List<SqlParam>();
            // Same thresholds as the Oracle query, with a table-valued parameter beyond 100 ids.
            // The recursive CTE starts at the chosen rows and joins each row's parent, climbing to
            // the roots. UNION ALL keeps one copy per path, so ancestors shared by several ids are
            // repeated.
            if (groupIdList.Count == 1)
            {
                whereStr = " T1.FID =@FID";
                var p1 = new SqlParam("@FID", KDDbType.Int64, groupIdList[0]);
                lstParams.Add(p1);
            }
            else if (groupIdList.Count <= 100)
            {
                whereStr = $" T1.FID IN ({string.Join(",", groupIdList)})";
            }
            else
            {
                whereStr = $" exists ( SELECT FID FROM @FID_udt1 B where T1.FID = b.FID)";
                var p1 = new SqlParam("@FID", KDDbType.udt_inttable, groupIdList.ToArray());
                lstParams.Add(p1);
            }

            var strSql = string.Format(
                $@"/*dialect*/
                WITH CTE AS
                 (SELECT T1.FID,
                         T1.FNUMBER,
                         T1.FGROUPID,
                         T1.FPARENTID,
                         T1.FFULLPARENTID,
                         T1.FLEFT,
                         T1.FRIGHT
                    FROM {groupTableName} T1
                   WHERE {whereStr}
                  UNION ALL
                  SELECT G.FID,
                         G.FNUMBER,
                         G.FGROUPID,
                         G.FPARENTID,
                         G.FFULLPARENTID,
                         G.FLEFT,
                         G.FRIGHT
                    FROM CTE
                   INNER JOIN {groupTableName} AS G
                      ON CTE.FPARENTID = G.FID)
                SELECT G.FID,
                         G.FNUMBER,
                         G.FGROUPID,
                         G.FPARENTID,
                         G.FFULLPARENTID,
                         G.FLEFT,
                         G.FRIGHT
                    FROM CTE G");
            return DBUtils.ExecuteDataSet(this.Context, strSql, lstParams);
        }
        /// <summary>
        /// 填充自定义临时表
        /// </summary>
        /// <param name="groupTableName"></param>
        /// <param name="groupLevelTableName"></param>
        /// <param name="isFilterData"></param>
        /// <param name="groupIdList"></param>
        private void GetCustomGroupDataV2(string groupTableName, string groupLevelTableName, bool isFilterData, List<long> groupIdList)
        {
            //取数据
            DataSet need_ds = GetNeedGroupData(groupTableName, groupIdList, isFilterData);
            // The existing level table is read into a DataTable, whose columns, FGROUPn included,
            // give the new rows their shape.
            DataSet existed_ds = DBUtils.ExecuteDataSet(this.Context, string.Format("SELECT * FROM {0}; ", groupLevelTableName));
            DataTable need_dt = need_ds.Tables[0];
            DataTable existed_dt = existed_ds.Tables[0];
            existed_dt.TableName = groupLevelTableName; 
            Dictionary<int, string> fullPareantIdMap = new Dictionary<int, string>();
            Dictionary<int, string> sequenceMap = new Dictionary<int, string>();
            Dictionary<int, int> levelMap = new Dictionary<int, int>();
            Dictionary<int, int> parentIdMap = new Dictionary<int, int>();
            Dictionary<int, DataRow> idRowMap = new Dictionary<int, DataRow>();
            // Rows are grouped by parent, and within each group children are ordered by FID as
            // text, so 10 sorts before 9. Roots (parent 0) get level 1 and their position as
            // sequence. Other rows get level = dots in their stored path + 1, and sequence =
            // position padded to 5 digits followed by level - 1. For example, the third child with
            // stored path .1 gets level 2 and sequence 000031.
            var needGroups = need_dt.AsEnumerable().GroupBy(r => Convert.ToInt32(r["FPARENTID"]),
                                                            r => r);
            foreach (var group in needGroups)
            {
                //当前分组里，排序子项
                var groupList = group.OrderBy(r => Convert.ToString(r["FID"])).ToList();
                int len = groupList.Count;
                for (int i = 1; i <= len; i++)
                {
                    DataRow dr = groupList[i - 1];
                    var id = Convert.ToInt32(dr["FID"]);

                    int level = 1;
                    string sequence = i.ToString();

                    //计算层级序列
                    if (group.Key != 0)
                    {
                        level = Convert.ToString(dr["FFULLPARENTID"]).Count((char c) => c == '.') + 1;
                        var position = i.ToString();
                        sequence = new string('0', 5 - position.Length) + position + (level - 1);
                    }

                    // A row whose FID equals its parent id is left out of every map and so is
                    // never written. A repeated row overwrites the earlier entries for the same
                    // id.
                    if (id != group.Key)
                    {   //排除顶层节点，顶层节点不能做计算
                        levelMap[id] = level;
                        fullPareantIdMap[id] = sequence;
                        parentIdMap[id] = group.Key;
                        idRowMap[id] = dr;
                    }
                }
            }

            //整理排序码
            foreach (var kvp in fullPareantIdMap)
            {
                string fullParentId = kvp.Value;
                int pid = parentIdMap[kvp.Key];
                if (pid != 0)
                {
                    while (pid > 0)
                    {
                        if (kvp.Key == pid)
                        {
                            pid = -1;
                        }
                        else
                        {
                            fullParentId = $"{(fullPareantIdMap.ContainsKey(pid) ? fullPareantIdMap[pid] : string.Empty)}{fullParentId}";
                            if (parentIdMap.ContainsKey(pid) && pid == parentIdMap[pid])
                            {   //顶层节点的父ID等于其自身，为防止死循环，应予以忽略
                                pid = -1;
                            }
                            else if (parentIdMap.ContainsKey(pid))
                            {
                                pid = parentIdMap[pid];
                            }
                            else
                            {
                                pid = -1;//节点不存在
                            }
                        }
                    }
                }
                sequenceMap[kvp.Key] = fullParentId;
            }

            //填充整理后的数据到表
            var kvps = sequenceMap.OrderBy(s => s.Value).ToList();
            for (int i = 0; i < kvps.Count; i++)
            {
                var row = existed_dt.NewRow();
                var kvp = kvps[i];
                var dataRow = idRowMap[kvp.Key];
                var id = Convert.ToInt32(dataRow["FID"]);
                var pid = Convert.ToInt32(dataRow["FPARENTID"]);
                row["ID"] = i+1;
                row["FID"] = id;
                row["FPARENTID"] = pid;
                row["FNUMBER"] = dataRow["FNUMBER"];
                row["FGROUPID"] = dataRow["FGROUPID"];
                row["FLEFT"] = dataRow["FLEFT"];
                row["FRIGHT"] = dataRow["FRIGHT"];
                row["FLEVEL"] = levelMap[id];
                var fulPid = $"{Convert.ToString(dataRow["FFULLPARENTID"]).TrimStart()}.{id}";
                row["FFULLPARENTID"] = fulPid;
                row["SEQ"] = kvp.Value;
                row["FORDERBY"] = i + 1;

                 string[] allStrs = fulPid.Split('.');
                var list = allStrs.Where(e => !e.IsNullOrEmptyOrWhiteSpace()).ToList();
                for (int gidx = 0; gidx < list.Count; gidx++)
                {
                    var gcCol = $"FGROUP{gidx + 1}";
                    if (existed_dt.Columns.Contains(gcCol))
                    {
                        row[gcCol] = list[gidx];
                    }
                }
                existed_dt.Rows.Add(row);
            }
           
            // All rows of the DataTable, which is named after the level table, are then written to
            // the database in one bulk copy.
            DBUtils.BulkCopy(this.Context, existed_dt);           
        }
        /// <summary>
        /// 取得主键名称
        /// </summary>
        /// <param name="strTableName"></param>
        /// <returns></returns>
        private string GetPrimaryKeyName(string strTableName)
        {
            // Names of up to 27 characters lose their first 2 characters, and longer ones their
            // first 3, before PK_ is prefixed. For example, T_X_GROUPLEVEL becomes
            // PK_X_GROUPLEVEL, and a 30-character name gives a 30-character key name.
            string strPkTableName = string.Empty;

            // 主键 长度有限制
            if (strTableName.Length <= 27)
            {
                strPkTableName = "PK_" + strTableName.Substring(2);
            }
            else
            {
                strPkTableName = "PK_" + strTableName.Substring(3);
            }

            return strPkTableName;
        }

        /// <summary>
        /// 取得索引名称
        /// </summary>
        /// <param name="strTableName"></param>
        /// <returns></returns>
        private string GetIndexName(string strTableName)
        {
            // Names of up to 26 characters lose their first 2 characters, and longer ones their
            // first 4, before IDX_ is prefixed. T_X_GROUPLEVEL gives IDX_X_GROUPLEVEL, and a
            // 30-character name gives an index name of the same length.
            string strIndex = string.Empty;

            // 索引 长度有限制
            if (strTableName.Length <= 26)
            {
                strIndex = "IDX_" + strTableName.Substring(2);
            }
            else
            {
                strIndex = "IDX_" + strTableName.Substring(4);
            }

            return strIndex;
        }
        /// <summary>
        /// 刷新基础资料的数据规则的缓存
        /// </summary>
        /// <param name="dt">数据类型</param>
        private void ClearBaseDataRuleCache(IDataEntityType dt)
        {
            // A null type is ignored. The key is the type's alias or name from GetTableName; when
            // it is not empty, the permission base-data service clears its cache for that key,
            // with false as the last argument.
            if (dt == null)
            {
                return;
            }

            string bussinessObjectKey = GetTableName(dt);
            if (!StringUtils.IsEmpty(bussinessObjectKey))
            {
                IPermissionBaseDataApplyService applyService = ServiceFactory.GetService<IPermissionBaseDataApplyService>(this.Context);
                applyService.ClearBaseDataCache(this.Context, bussinessObjectKey, false);
            }
        }

        private string GetTableName(IDataEntityType dt)
        {
            if (dt == null)
            {
                return string.Empty;
            }

            // Only the first DataEntityTypeAttribute found is used. Its Alias wins over the type
            // name when not blank, and the result is upper-cased with the invariant culture.
            DataEntityTypeAttribute entityTypeAttr = dt.GetCustomAttributes(false).Where(prop => prop is DataEntityTypeAttribute).FirstOrDefault() as DataEntityTypeAttribute;

            string name = dt.Name;

            if (entityTypeAttr != null && !string.IsNullOrWhiteSpace(entityTypeAttr.Alias))
            {
                name = entityTypeAttr.Alias;
            }

            return name.ToUpperInvariant();
        }
        #endregion

        #region 成员变量
        /// <summary>
        /// Static, so every instance in the process shares one lock, and the level-table builds
        /// that take it run one at a time there. The lock does not reach other processes or
        /// servers.
        /// </summary>
        public static object lockObject = new object();
        #endregion
    }

}
