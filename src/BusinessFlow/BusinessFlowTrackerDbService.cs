/*
 * Reads and writes the tracking data of business-flow conversions. That data is snapshot sheets in
 * T_BF_InstanceSnap, tracker rows in T_BF_InstanceEntry with their amount rows in
 * T_BF_InstanceAmount, and flow instances in T_BF_Instance. Most reads first ask
 * BFHisDataRepository to move matching rows back from the history tables, then load them through a
 * data manager or hand-built SQL. Saves assign sequence ids and bulk-save, and the primary-key
 * snapshot taken at read time tells the tracker save which old route ids to delete. Each id filter
 * is chosen by count: one equality parameter, a cardinality subquery or parameter filter, or a
 * session temp table above 500 ids, which is dropped after its query. Snapshot bodies are written
 * as version 3: serialized by a DCXML serializer, compressed by MSGZipWrapper and wrapped in
 * <xzip> tags.
 */
using Kingdee.BOS.App.Core.BusinessFlow;
using Kingdee.BOS.App.Core.BusinessFlow.Repositories;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.BusinessFlow;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Drivers;
using Kingdee.BOS.Orm.Metadata;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Serialization;
using Kingdee.BOS.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Transactions;
using System.Xml;

namespace Kingdee.BOS.App.Core.BusinessFlow
{
    /// <summary>
    /// 转换状态追踪数据库服务
    /// </summary>
    /// <typeparam name="T">操作表单类型</typeparam>
    internal class BusinessFlowTrackerDbService<T> : IBusinessFlowTrackerDbService<T>
        where T : Kingdee.BOS.BusinessEntity.BusinessFlow.IDbIdentifier<T>
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public BusinessFlowTrackerDbService()
        {
        }

        /// <summary>
        /// BusinessFlowTrackerDbService
        /// </summary>
        /// <param name="dbDriver">数据驱动库</param>
        public BusinessFlowTrackerDbService(IDbDriver dbDriver)
        {
            // Only this constructor sets the driver, the snapshot type and the write-back helper.
            // The snapshot and data-manager methods below dereference all three, so an instance
            // made with the parameterless constructor cannot run them.
            if (dbDriver == null)
            {
                throw new ArgumentNullException("dbDriver");
            }
            this.DbDriver = dbDriver;

            // Binds the snapshot metadata to table T_BF_InstanceSnap. Every snapshot read, save
            // and property access in this class goes through this single instance, including the
            // CId, XmlBody, FVersion, Rows and time properties.
            _sheetSnapShotType = new Kingdee.BOS.Core.BusinessFlow.SheetSnapshotType("T_BF_InstanceSnap");
            _rWriteHelper = new BusinessFlowWriteBackHelper<T>();
        }

        #endregion Constructor

        #region 快照表

        /// <summary>
        /// 快照对象类型元数据
        /// </summary>
        private Kingdee.BOS.Core.BusinessFlow.SheetSnapshotType _sheetSnapShotType;

        /// <summary>
        /// 反写帮助类
        /// </summary>
        private BusinessFlowWriteBackHelper<T> _rWriteHelper;

        /// <summary>
        /// 数据库驱动
        /// </summary>
        public IDbDriver DbDriver { get; set; }

        /// <summary>
        /// 当前上下文
        /// </summary>
        public Context Cxt { get; set; }

        /// <summary>
        /// 读取快照
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="sheets">表单集合</param>
        /// <returns></returns>
        public virtual Sheets<T> ReadSnapshot(Context ctx, Sheets<T> sheets)
        {
            // 读取快照表
            var ids = sheets.Select(p => p.Id).ToList();
            // Only the ids are passed on. Duplicate ids in the incoming sheets are not removed
            // here.
            return this.ReadSnapshot(ctx, ids);
        }

        /// <summary>
        /// 读取快照
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="ids"></param>
        public Sheets<T> ReadSnapshot(Context ctx, IEnumerable<string> ids)
        {
            // Keeps the context on the instance. The obsolete upgrade methods further down query
            // through Cxt rather than through a parameter.
            Cxt = ctx;
            BFHisDataRepository repository = new BFHisDataRepository(ctx);
            // Snapshot rows may have been moved to the history table. They are moved back into the
            // current table before the select; otherwise the primary-key select below would not
            // find them and those sheets would be missing from the result.
            if (repository.SnapInHisTable(ids))
            {
                var hisids = repository.GetSnapIdInHis(ids);
                repository.MoveSnapToCurrTable(hisids);
            }

            // Selects snapshot objects by primary key (the sheet ids). An id with no stored
            // snapshot contributes no object, so the result can have fewer sheets than ids.
            IList dbSnapshotList = GetDataManager(_sheetSnapShotType).Select(ids, null);

            // The result is built on the loaded database list. SaveSnapshot later reads it back as
            // DbList, so it updates these same objects instead of inserting duplicates.
            var results = new Sheets<T>(dbSnapshotList);
            var serializer = CreateSerializer();

            foreach (DynamicObject dbSnapshot in dbSnapshotList)
            {
                // A missing or non-numeric version becomes 0 and takes the XML branch. Only
                // version 1 is rebuilt from column rows.
                int version = ObjectUtils.Object2Int(this._sheetSnapShotType.FVersionProperty.GetValue(dbSnapshot), 0);

                // 表单类型
                if (version != 1)
                {
                    // 版本为1的历史数据（保存时，清空xmlbody 只保存到快照表保存行转xml）
                    // 版本为2的数据 使用数据服务保存序列化到xmlbody（改版为 保存时不再向快照表保存，保持3次读xmlbody）
                    // 版本为3的数据 使用数据服务保存序列化到xmlbody(改版为 保存xmlbody的内容使用压缩)

                    String xmlbody = GetXmlbody(ctx, dbSnapshot);

                    // 历史数据反序列化
                    using (var serializeReader = new StringReader(xmlbody))
                    {
                        using (var reader = new XmlTextReader(serializeReader))
                        {
                            // The binder maps the root element to Sheet<T> only. A body whose root
                            // element is another type fails to bind or fails this cast.
                            results.Add((Sheet<T>)serializer.Deserialize(reader, null));
                        }
                    }
                }
                else
                {
                    // 列数据
                    var sheet = _rWriteHelper.CreateSheet(ctx, _sheetSnapShotType, dbSnapshot);
                    // Version 1 rows carry their data in the snapshot's column rows rather than in
                    // the body, so the write-back helper rebuilds the sheet from those columns.
                    results.Add(sheet); //当是 部分快照时，可能存在重复键的问题
                }
            }

            return results;
        }

        /// <summary>
        /// 获取信息体
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="snapshot">快照对象</param>
        /// <returns>信息体</returns>
        private string GetXmlbody(Context ctx, DynamicObject snapshot)
        {
            // Unwraps compression layers. Each pass strips every <xzip> and </xzip> tag from the
            // text and decompresses what remains. The loop stops when no tag is left or after 5
            // passes. For example, a version 3 body "<xzip>QUJD</xzip>" becomes "QUJD" and is then
            // decompressed to the serialized sheet XML. A body with no tag is returned unchanged.
            int i = 0;
            string xmlbody = (string)_sheetSnapShotType.XmlBodyProperty.GetValue(snapshot);
            while (xmlbody.IndexOf("<xzip>") > -1 && i < 5)
            {
                string head = xmlbody.Replace("<xzip>", "").Replace("</xzip>", "");
                xmlbody = MSGZipWrapper.Decompress(head);
                i++;
            }
            // ORACLE XML存储工具限制，初始化存储到XML的时候，此处不正确，强制处理
            // xmlBODY最前面的<?xml version="1.0" encoding="UTF-8"?>在ORACLE初始化时报错，强制去除
            if (ctx.DatabaseType == DatabaseType.Oracle)
            {
                // On Oracle the exact UTF-8 XML declaration string is removed before the text
                // reaches XmlTextReader. Other database types keep it.
                xmlbody = xmlbody.Replace("<?xml version=\"1.0\" encoding=\"UTF-8\"?>", "");
            }
            return xmlbody;
        }

        /// <summary>
        /// 创建快照序列化器
        /// </summary>
        /// <returns>DcxmlSerializer</returns>
        private static DcxmlSerializer CreateSerializer()
        {
            // A new binder and serializer are made per call. Callers create one and reuse it
            // across all sheets of one read or save.
            var binder = new ArticulationSheetBinder();
            var serializer = new DcxmlSerializer(binder);

            return serializer;
        }

        /// <summary>
        /// 取得动态DataManager
        /// </summary>
        /// <param name="dynamicObjectType">DynamicObjectType</param>
        /// <returns>DataManager</returns>
        private IDataManager GetDataManager(DynamicObjectType dynamicObjectType)
        {
            // Every data manager in this class is built over the same DbDriver, so all reads and
            // saves go through the driver given to the constructor.
            return DataManagerUtils.GetDataManager(dynamicObjectType, this.DbDriver);
        }

        /// <summary>
        /// 保存快照
        /// </summary>
        /// <param name="sheets">表单集合</param>
        /// <param name="now">当前时间</param>
        public virtual void SaveSnapshot(Sheets<T> sheets, DateTime now)
        {
            if (sheets == null)
            {
                throw new ArgumentNullException("sheets");
            }

            // 移除缓存中的空系列
            sheets.DeleteEmptyRows();

            // 创建当前快照集合的字典对象
            var dbcSheets = BuildSheetSnapshotDict(sheets);

            // This serializer is shared by every sheet compressed during this save.
            var serializer = CreateSerializer();

            // DbList is the list of snapshot objects this Sheets<T> was built from in
            // ReadSnapshot. It is edited in place and then saved as a whole, so a new Sheets<T>
            // starts with whatever list its constructor gave it.
            var dbSnapshots = sheets.DbList;

            // 使用 Index 倒序遍历
            for (int index = dbSnapshots.Count - 1; index >= 0; index--)
            {
                // The loop walks indexes from last to first. RemoveAt(index) then only shifts
                // entries that were already visited, so no stored snapshot is skipped.
                var dbSnapshot = dbSnapshots[index] as DynamicObject;

                // The stored CId is upper-cased the same way as the dictionary keys, so matching
                // ignores case. For example, a stored "ab,1" matches a sheet id "AB,1".
                var dbCId = ((string)_sheetSnapShotType.CIdProperty.GetValue(dbSnapshot)).ToUpperInvariant();

                // Receives the current sheet when a stored snapshot matches.
                Sheet<T> sheet;

                // A stored snapshot that matches a current sheet is updated in place. Its key is
                // then removed from the dictionary so it is not inserted again below.
                if (dbcSheets.TryGetValue(dbCId, out sheet))
                {
                    // 找到待更新的快照表单
                    this._sheetSnapShotType.ModifyTimeProperty.SetValue(dbSnapshot, now);

                    // The column rows belong to the version 1 layout.
                    var snapshotRows = _sheetSnapShotType.RowsProperty.GetValue(dbSnapshot) as DynamicObjectCollection;
                    // The column rows are cleared so the updated snapshot holds only the
                    // compressed body. Since the version also becomes 3, ReadSnapshot will take
                    // the XML branch for it from now on.
                    snapshotRows.Clear();

                    // Rewrites the body and version from the current sheet.
                    this.CompressSnapToVersion3(serializer, dbSnapshot, sheet);

                    // 在快照字典中移除该快照
                    dbcSheets.Remove(dbCId);
                }
                else
                {
                    // A stored snapshot with no current sheet is dropped from the list before the
                    // save.
                    dbSnapshots.RemoveAt(index);
                }
            }

            // 迭代所有快照
            foreach (var sheet in dbcSheets.Values)
            {
                // Sheets still in the dictionary had no stored snapshot and become new rows. Their
                // create and modify times are both set to now.
                var dbSnapshot = (DynamicObject)this._sheetSnapShotType.CreateInstance();

                // 设置快照状态
                this._sheetSnapShotType.CIdProperty.SetValue(dbSnapshot, sheet.Id);

                // New rows get the same version 3 body as updated ones.
                this.CompressSnapToVersion3(serializer, dbSnapshot, sheet);

                // 设置时间
                this._sheetSnapShotType.CreateTimeProperty.SetValue(dbSnapshot, now);
                // Only updated rows keep their original create time. New rows get now for both
                // create and modify time.
                this._sheetSnapShotType.ModifyTimeProperty.SetValue(dbSnapshot, now);

                // The new row is appended to the same list as the updated ones.
                dbSnapshots.Add(dbSnapshot);
            }

            // One save writes both the updated rows and the new rows.
            this.GetDataManager(this._sheetSnapShotType).Save(dbSnapshots);
        }

        #region 快照存储升级版为压缩+列

        /// <summary>
        /// 压缩快照
        /// </summary>
        /// <param name="serializer">dcxml 序列化器</param>
        /// <param name="dbSnapshot">数据库快照对象</param>
        /// <param name="currentSheet">当前的快照对象</param>
        private void CompressSnapToVersion3(DcxmlSerializer serializer, DynamicObject dbSnapshot, Sheet<T> currentSheet)
        {
            // The sheet is serialized to DCXML text, compressed to a base64 string and wrapped in
            // <xzip>. GetXmlbody reverses these steps on read.
            string xmlDoc = serializer.SerializeToString(currentSheet);

            string base64 = MSGZipWrapper.Compress(xmlDoc);

            var head = string.Format("<xzip>{0}</xzip>", base64);

            this._sheetSnapShotType.XmlBodyProperty.SetValue(dbSnapshot, head);
            // The version is written as the string "3". ReadSnapshot reads it back through
            // Object2Int as 3, which selects the XML branch.
            this._sheetSnapShotType.FVersionProperty.SetValue(dbSnapshot, "3");
        }

        /// <summary>
        /// 创建当前快照集合的字典对象
        /// </summary>
        /// <param name="list">快照集合对象</param>
        /// <returns>快照字典</returns>
        private Dictionary<string, Sheet<T>> BuildSheetSnapshotDict(Sheets<T> list)
        {
            // Keys are upper-cased ids. If two sheets share an id, differing only in case or not
            // at all, the first one is kept and the later ones are not saved.
            var dict = new Dictionary<string, Sheet<T>>(list.Count);

            foreach (var sheet in list)
            {
                var id = sheet.Id.ToUpperInvariant();

                Sheet<T> temp;

                if (!dict.TryGetValue(id, out temp))
                {
                    dict.Add(id, sheet);
                }
            }

            return dict;
        }

        #endregion 快照存储升级版为压缩+列

        #endregion 快照表

        #region 实例（转换）表

        /// <summary>
        /// 读取转换跟踪器
        /// </summary>
        /// <param name="context">上下文</param>
        /// <param name="dt">对象类型</param>
        /// <param name="dctTargetTableAndIds">目标表单名称与Id集合</param>
        /// <returns>转换跟踪器集合</returns>
        public virtual BusinessFlowTrackerCollection ReadBusinessFlowTrackerRows(Context context, DynamicObjectType dt, Dictionary<string, HashSet<long>> dctTargetTableAndIds)
        {
            // 使用空集合可直接退出，减少不必要的查询逻辑
            if (null == dctTargetTableAndIds || dctTargetTableAndIds.Count == 0)
            {
                // Returns an empty collection that has no PkSnapshot set.
                return new BusinessFlowTrackerCollection();
            }

            // The cast result is used only as the type of each new tracker DynamicObject.
            var type = dt as BusinessFlowTrackerType;

            BFHisDataRepository repository = new BFHisDataRepository(context);
            foreach (KeyValuePair<string, HashSet<long>> tableIds in dctTargetTableAndIds)
            {
                // Instance rows found in the history table for this target table and these ids are
                // moved back. The select below reads only the current T_BF_InstanceEntry.
                if (repository.InstanceInHisTable(tableIds.Key, tableIds.Value))
                {
                    repository.MoveInstToCurrTable(tableIds.Key, tableIds.Value);
                }
            }

            // lst keeps the trackers in read order. dicRouteIdXTracker maps each route id to its
            // tracker so the amount rows can be attached to it.
            List<BusinessFlowTracker> lst = new List<BusinessFlowTracker>();
            StringBuilder sqlBuilder = new StringBuilder();
            List<SqlParam> sqlParms = new List<SqlParam>();
            var dicRouteIdXTracker = new Dictionary<string, BusinessFlowTracker>();

            // Runs one query per target table name. The builder and parameters are cleared at the
            // end of each pass so each table's query starts empty.
            foreach (string selectKey in dctTargetTableAndIds.Keys)
            {
                HashSet<long> targetIdis = dctTargetTableAndIds[selectKey];
                Tuple<string, string> tempTable = null;
                sqlBuilder.AppendLine("SELECT t0.FRouteId,t0.FInstanceId,t0.FSTableName,t0.FSID,t0.FTTableName,t0.FTID,t0.FFirstNode ");
                // The filter form depends on the id count. More than 500 ids join a temp table.
                // Exactly one id uses an equality parameter. Otherwise QueryUtil returns either a
                // join source with a parameter (Item2 set) or a plain WHERE fragment. For example,
                // 3 ids take the last branch.
                if (targetIdis.Count > 500)
                {
                    // In the returned tuple, Item2 is the select text used as the join source and
                    // Item1 is the temp table name, which is dropped after the reader closes.
                    tempTable = BFUtils.CreateTempTbWithCardinality(context, targetIdis, null);
                    sqlBuilder.AppendFormat(" FROM ({0}) t1 ", tempTable.Item2).AppendLine();
                    sqlBuilder.AppendFormat(" Inner join {0} t0 on t0.FTID = t1.FID ", "T_BF_InstanceEntry").AppendLine();
                    sqlBuilder.AppendFormat(" WHERE t0.FTTableName = @FTTableName");
                }
                else if (targetIdis.Count() == 1)
                {
                    // BFUtils returns the condition text in Item1 and its parameter in Item2.
                    var filter = BFUtils.GetEqualsFilter("t0.FTID", targetIdis.ToList()[0]);
                    sqlParms.Add(filter.Item2);
                    sqlBuilder.AppendFormat(" FROM {0} t0 ", "T_BF_InstanceEntry").AppendLine();
                    sqlBuilder.AppendFormat(" WHERE t0.FTTableName = @FTTableName AND {0}", filter.Item1);
                }
                else
                {
                    var filter = QueryUtil.GetFilterByPkName("t0.FTID", targetIdis.ToList(), true);

                    if (filter.Item2 != null)
                    {
                        sqlParms.Add(filter.Item2);
                        sqlBuilder.AppendFormat(" FROM {0} t1 ", filter.Item1).AppendLine();
                        sqlBuilder.AppendFormat(" Inner join {0} t0 on t0.FTID = t1.FID ", "T_BF_InstanceEntry").AppendLine();
                        sqlBuilder.AppendFormat(" WHERE t0.FTTableName = @FTTableName");
                    }
                    else
                    {
                        sqlBuilder.AppendFormat(" FROM {0} t0 ", "T_BF_InstanceEntry").AppendLine();
                        sqlBuilder.AppendFormat(" WHERE t0.FTTableName = @FTTableName AND {0}", filter.Item1);
                    }
                }
                // The table-name parameter is added after the branch's own parameter. Every
                // branch's SQL refers to @FTTableName.
                sqlParms.Add(new SqlParam("@FTTableName", KDDbType.AnsiString, selectKey));
                using (IDataReader reader = DBUtils.ExecuteReader(context, sqlBuilder.ToString(), sqlParms))
                {
                    while (reader.Read())
                    {
                        // Reads the instance id of the tracker row.
                        string instanceId = reader["FInstanceId"] as string;

                        BusinessFlowTracker tracker = new BusinessFlowTracker(new DynamicObject(type));
                        tracker.InstanceId = instanceId;
                        tracker.Id = reader["FRouteId"] as string;
                        tracker.SourceTableName = reader["FSTableName"] as string;
                        tracker.SourceId = Convert.ToInt64(reader["FSID"]);
                        tracker.TargetTableName = reader["FTTableName"] as string;
                        tracker.TargetId = Convert.ToInt64(reader["FTID"]);
                        // Only the string value "1" marks the first node. Any other value or a
                        // null column gives false.
                        tracker.FirstNode = (reader["FFirstNode"] as string) == "1";

                        lst.Add(tracker);
                        // Later rows with the same route id replace the mapping, so amounts attach
                        // to the last tracker read for that id.
                        dicRouteIdXTracker[tracker.Id] = tracker;
                    }
                }
                // The temp table is dropped only after the reader is disposed.
                if (tempTable != null && !string.IsNullOrWhiteSpace(tempTable.Item1))
                {
                    DBUtils.DropSessionTemplateTable(context, tempTable.Item1);
                }
                // Logs the SQL text before the builder is cleared.
                BFLogger.Info("SaveConvertData", "ReadBusinessFlowTrackerRows.dicRouteIdXTracker:" + sqlBuilder.ToString());
                sqlBuilder.Clear();
                sqlParms.Clear();
            }

            // Amount rows are queried only when at least one tracker was found.
            if (lst.Count > 0)
            {
                sqlParms.Clear();
                sqlBuilder.Clear();
                Tuple<string, string> tempRouteTable = null;

                // A second query loads the amount rows by route id, using the same three-way
                // choice by id count.
                sqlBuilder.AppendLine("SELECT t0.FDetailId ,t0.FRouteId ,t0.FSourceField,t0.FTargetField, t0.FAmount ");
                if (dicRouteIdXTracker.Keys.Count > 500)
                {
                    tempRouteTable = BFUtils.CreateTempTbWithCardinality(context, dicRouteIdXTracker.Keys, null);

                    sqlBuilder.AppendFormat(" FROM ({0}) t1 ", tempRouteTable.Item2).AppendLine();
                    sqlBuilder.AppendFormat(" Inner join {0} t0 on t0.FRouteId = t1.FID ", "T_BF_InstanceAmount").AppendLine();
                }
                else if (dicRouteIdXTracker.Keys.Count == 1)
                {
                    // One route id uses a direct equality parameter.
                    var filter = BFUtils.GetEqualsFilter("t0.FRouteId", dicRouteIdXTracker.Keys.ToList()[0]);
                    sqlParms.Add(filter.Item2);

                    sqlBuilder.AppendFormat(" FROM {0} t0 ", "T_BF_InstanceAmount").AppendLine();
                    sqlBuilder.AppendFormat(" WHERE {0}", filter.Item1);
                }
                else
                {
                    var filter = QueryUtil.GetFilterByPkName("t0.FRouteId", dicRouteIdXTracker.Keys.ToList(), true);
                    if (filter.Item2 != null)
                    {
                        sqlParms.Add(filter.Item2);
                        sqlBuilder.AppendFormat(" FROM {0} t1 ", filter.Item1).AppendLine();
                        sqlBuilder.AppendFormat(" Inner join {0} t0 on t0.FRouteId = t1.FID ", "T_BF_InstanceAmount").AppendLine();
                    }
                    else
                    {
                        sqlBuilder.AppendFormat(" FROM {0} t0 ", "T_BF_InstanceAmount").AppendLine();
                        sqlBuilder.AppendFormat(" WHERE {0}", filter.Item1);
                    }
                }
                // Describes the amount objects attached to each tracker.
                var amountType = new BusinessFlowTrackerAmountType("T_BF_InstanceAmount");

                using (IDataReader reader = DBUtils.ExecuteReader(context, sqlBuilder.ToString(), sqlParms))
                {
                    while (reader.Read())
                    {
                        // Reads the route id of the amount row.
                        string routeId = reader["FRouteId"].ToString();

                        BusinessFlowTrackerAmount amount = new BusinessFlowTrackerAmount(new DynamicObject(amountType));
                        amount.Id = reader["FDetailId"].ToString();
                        amount.SourceField = reader["FSourceField"].ToString();
                        amount.TargetField = reader["FTargetField"].ToString();
                        amount.Amount = Convert.ToDecimal(reader["FAmount"]);

                        // Each returned FRouteId came from the filter built from this dictionary's
                        // keys, so the lookup finds its tracker.
                        dicRouteIdXTracker[routeId].AmountEntity.Add(amount);
                    }
                }

                if (tempRouteTable != null && !string.IsNullOrWhiteSpace(tempRouteTable.Item1))
                {
                    DBUtils.DropSessionTemplateTable(context, tempRouteTable.Item1);
                }
                BFLogger.Info("SaveConvertData", "ReadBusinessFlowTrackerRows.dicRouteIdXTracker:" + sqlBuilder.ToString());

                // Collects the tracker data entities for the reference load.
                var dataObjs = lst.Select(x => x.DataEntity).ToArray();

                var refDataManager = new LoadReferenceObjectManager(dt, this.DbDriver, false);
                // Fills the referenced objects of the tracker entities as described by dt, through
                // the same driver.
                refDataManager.Load(dataObjs);
                BFLogger.Info("SaveConvertData", "ReadBusinessFlowTrackerRows.refDataManager.Load(dataObjs)");
            }

            var result = new BusinessFlowTrackerCollection(lst);

            // The snapshot records every loaded route id. SaveBusinessFlowTrackerRows compares
            // these ids with the rows being saved and deletes the ones no longer present.
            result.PkSnapshot = new PkSnapshot() { TableName = "T_BF_InstanceEntry" };
            result.PkSnapshot.Oids = lst.Select(x => x.Id).ToArray();

            return result;
        }

        /// <summary>
        /// 根据当前的表单类型读取BusinessFlowInstances
        /// </summary>
        /// <param name="context">上下文</param>
        /// <param name="dt">当前的表单实例类型</param>
        /// <param name="lstMasterId">实例所有的主ID</param>
        /// <param name="lstIds">当前表单ids</param>
        /// <param name="BFNewInstCollection">历史引用中的实例化对象</param>
        /// <param name="BfTackerCollection">读取的历史转换记录</param>
        /// <returns>转换跟踪器实例</returns>
        public virtual BusinessFlowInstanceCollection ReadBusinessFlowInstances(Context context, BusinessFlowInstanceType dt, List<string> lstMasterId, List<T> lstIds, BusinessFlowInstanceCollection BFNewInstCollection, BusinessFlowTrackerCollection BfTackerCollection)
        {
            // 使用空集合时直接退出，减少不必要的查询逻辑
            if (null == lstMasterId || lstMasterId.Count == 0)
            {
                // Returns an empty collection when no master ids are given.
                return new BusinessFlowInstanceCollection();
            }

            // Master ids are de-duplicated before counting and filtering. The level read below
            // still receives the original list.
            string[] masterIds = lstMasterId.Distinct().ToArray();

            // The route count decides the strategy. At 10000 or more entry rows, instances are
            // assembled level by level instead of by one data-manager select.
            int routeCount = (int)ReadRouteCount(context, masterIds);

            if (routeCount >= 10000)
            {
                return ReadBusinessFlowByLevel(context, dt, lstIds, lstMasterId, BFNewInstCollection,
                    BfTackerCollection);
            }

            var results = new List<BusinessFlowInstance>();

            var dataObjects = new DataEntityCollectionWithSnapshot<Object>();

            Tuple<string, string> tempTable = null;
            var sqlbuilder = new StringBuilder();
            var sqlParms = new List<ISqlParam>();

            // This filter text becomes the WHERE clause of the data-manager select. One id uses an
            // equality parameter. Up to 500 ids pass one array parameter into a cardinality
            // subquery aliased b, which the EXISTS compares with T_BF_Instance.FMasterId. More ids
            // use a temp table.
            if (masterIds.Length == 1)
            {
                sqlbuilder.Append(" FMasterId  = @FMASTERID");
                sqlParms.Add(new SqlParam("@FMASTERID", KDDbType.AnsiString, masterIds[0]));
            }
            else if (masterIds.Length <= 50)
            {
                String val = StringUtils.GetSqlWithCardinality(masterIds.Length, "@FMASTERID", 2, false);
                // The EXISTS refers to the outer table by its name, T_BF_Instance, because the
                // select issued by the data manager has no alias to use.
                String fileter = string.Format(" EXISTS ( {0} WHERE b.FID = {1}.FMasterId  ) ", val, "T_BF_Instance");
                sqlParms.Add(new SqlParam("@FMASTERID", KDDbType.AnsiString, masterIds));
                sqlbuilder.Append(fileter);
            }
            else if (masterIds.Length <= 500)
            {
                String val = StringUtils.GetSqlWithCardinality(masterIds.Length, "@FMASTERID", 2, false);
                String fileter = string.Format(" EXISTS ( {0} WHERE b.FID = {1}.FMasterId  ) ", val, "T_BF_Instance");
                sqlParms.Add(new SqlParam("@FMASTERID", KDDbType.AnsiString, masterIds));
                sqlbuilder.Append(fileter);
            }
            else
            {
                tempTable = BFUtils.CreateTempTbWithCardinality(context, masterIds, null);

                String fileter = string.Format(" EXISTS ( {0} WHERE b.FID = {1}.FMasterId  ) ", tempTable.Item2,
                    "T_BF_Instance");
                sqlbuilder.Append(fileter);
            }

            // The manager is built from the instance type, so the select returns instance objects
            // loaded with their child data as that type describes them.
            IDataManager manager =
                DataManagerUtils.GetDataManager(dt, DbDriver);
            OperateOption opt = OperateOption.Create();

            // Parameters travel to the select through the "sqlparams" option variable. It is set
            // only when a branch added one.
            if (sqlParms.Count > 0)
                opt.SetVariableValue("sqlparams", sqlParms);
            IList dataObjs = null;

            // The select is retried on KeyNotFoundException, up to 10 attempts in all, with a 200
            // ms sleep after each failure. Attempts 1 to 9 set the retry flag. A failure on
            // attempt 10 is rethrown. Any other exception leaves at once.
            bool exceptionRetry = true;
            int retryCount = 0;
            while (exceptionRetry && retryCount < 10)
            {
                exceptionRetry = false;
                retryCount++;
                try
                {
                    dataObjs = manager.Select(sqlbuilder.ToString(), opt);
                }
                catch (KeyNotFoundException)
                {
                    System.Threading.Thread.Sleep(200);
                    if (retryCount < 10)
                    {
                        exceptionRetry = true;
                    }
                    else
                    {
                        throw;
                    }
                }
            }

            // A null select result gives an empty collection.
            if (dataObjs == null)
            {
                return new BusinessFlowInstanceCollection();
            }

            // 当临时表不为空时候进行清理
            if (tempTable != null && !string.IsNullOrWhiteSpace(tempTable.Item1))
            {
                // Drops the temp table created for more than 500 master ids.
                DBUtils.DropSessionTemplateTable(context, tempTable.Item1);
            }

            // Each object is wrapped as an instance and also added to a snapshot-tracking
            // collection. That collection's primary-key snapshot goes onto the result.
            foreach (object item in dataObjs)
            {
                results.Add(new BusinessFlowInstance(item as DynamicObject));
                dataObjects.Add(item);
            }

            var collection = new BusinessFlowInstanceCollection(results);
            // SaveBusinessFlowInstances passes this PkSnapshot on to the data manager's save.
            collection.PkSnapshot = dataObjects.PkSnapshot;
            return collection;
        }

        /// <summary>
        /// Builds instances without the bulk select. It first gathers the instances known from the
        /// arguments and from T_BF_Instance by master id. It then walks the entry rows level by
        /// level from the given targets back to their sources, and attaches the entries and their
        /// amounts to the known instances.
        /// </summary>
        private BusinessFlowInstanceCollection ReadBusinessFlowByLevel(Context context,
            BusinessFlowInstanceType instType, List<T> ids, List<string> masterIds,
            BusinessFlowInstanceCollection BFNewInstCollection, BusinessFlowTrackerCollection BfTackerCollection)
        {
            //1. 有应用时,将之前的具有存在引用情况记录加载
            //2. 使用字典生成唯一集合
            BusinessFlowInstanceCollection actuallyBfinstLst = new BusinessFlowInstanceCollection();
            // When the caller supplies instances, that collection itself is used and extended.
            // Items added below are appended to the caller's object.
            if (BFNewInstCollection != null && BFNewInstCollection.Count > 0)
            {
                actuallyBfinstLst = BFNewInstCollection;
            }
            // Maps instance id to instance. A later duplicate id replaces the earlier mapping, but
            // the list keeps both.
            var actuallyBfinstDict = new Dictionary<string, BusinessFlowInstance>();
            foreach (var objitem in actuallyBfinstLst)
            {
                actuallyBfinstDict[objitem.Id] = objitem;
            }

            //3. 如果缓存历史转换数据不一致，则将没有的系列数据查询后追加到字典中
            if (BfTackerCollection != null)
            {
                // Each tracker whose instance id is not yet known becomes a stub instance. The
                // stub takes its source and master ids from the tracker's Instance.
                foreach (var objitem in BfTackerCollection)
                {
                    // An exception while building one stub skips only that tracker; the loop
                    // continues with the next one.
                    try
                    {
                        if (!actuallyBfinstDict.Keys.Contains(objitem.InstanceId))
                        {
                            var instItem = new BusinessFlowInstance(new DynamicObject(instType))
                            {
                                Id = objitem.InstanceId,
                                SourceId = objitem.Instance.SourceId,
                                MasterId = objitem.Instance.MasterId
                            };

                            actuallyBfinstLst.Add(instItem);
                            actuallyBfinstDict[objitem.InstanceId] = instItem;
                        }
                    }
                    catch
                    {
                    }
                }
            }

            //4. 将masterids以外的上级BusinessFlowInstance数据添加到集合中
            bool existret = false; // Filter 第一次带过进去就是 and
            // existret records whether a WHERE clause has already been written. The exclusion
            // filter then starts with AND instead of WHERE.
            List<SqlParam> sqlParams = new List<SqlParam>();

            StringBuilder otherrouteinst = new StringBuilder();
            otherrouteinst.AppendLine("SELECT t0.FInstanceId, t0.FSourceId, t0.FMasterId ");
            Tuple<string, string> temptableinfo = null;

            #region 过滤是累加查询

            // Selects the instances of the given master ids, again choosing a temp table, an
            // equality parameter or a QueryUtil filter by count.
            if (masterIds.Count > 500)
            {
                var tempTable = BFUtils.CreateTempTbWithCardinality(context, masterIds, null);
                temptableinfo = tempTable;
                otherrouteinst.AppendFormat(" FROM ({0}) t1 ", tempTable.Item2).AppendLine();
                otherrouteinst.AppendFormat(" Inner join {0} t0 on t0.FMasterId = t1.FID ", "T_BF_Instance").AppendLine();
            }
            else if (masterIds.Count == 1)
            {
                var filter = BFUtils.GetEqualsFilter("t0.FMasterId", masterIds[0]);
                sqlParams.Add(filter.Item2);
                otherrouteinst.AppendFormat(" FROM {0} t0 ", "T_BF_Instance").AppendLine();
                otherrouteinst.AppendFormat(" WHERE {0}", filter.Item1);
                existret = true;
            }
            else
            {
                var filter = QueryUtil.GetFilterByPkName("t0.FMasterId", masterIds, true);
                if (filter.Item2 != null)
                {
                    sqlParams.Add(filter.Item2);
                    otherrouteinst.AppendFormat(" FROM {0} t1 ", filter.Item1).AppendLine();
                    otherrouteinst.AppendFormat(" Inner join {0} t0 on t0.FMasterId = t1.FID ", "T_BF_Instance").AppendLine();
                }
                else
                {
                    otherrouteinst.AppendFormat(" FROM {0} t0 ", "T_BF_Instance").AppendLine();
                    otherrouteinst.AppendFormat(" WHERE {0}", filter.Item1);
                    existret = true;
                }
            }

            #endregion

            #region 过滤是更新
            Tuple<string, string> temptableinfo2 = null;

            // These are the instance ids already known. They are excluded below so the query
            // returns only the instances still missing.
            var masteridsstrs = actuallyBfinstDict.Keys.ToList();
            if (masteridsstrs.Count > 500)
            {
                var tempTable = BFUtils.CreateTempTbWithCardinality(context, masteridsstrs, "TM_BF_BOSSTRINGIDX");
                temptableinfo2 = tempTable;
                if (existret)
                {
                    otherrouteinst.AppendFormat(" AND NOT EXISTS ( {0} WHERE b.FID = t0.FInstanceId )", tempTable.Item2).AppendLine();
                }
                else
                {
                    otherrouteinst.AppendFormat(" WHERE NOT EXISTS ( {0} WHERE b.FID = t0.FInstanceId )", tempTable.Item2).AppendLine();
                }
            }
            else if (masteridsstrs.Count == 1)
            {
                // One known id becomes a single not-equals condition.
                var filter = BFUtils.GetNotEqualsFilter("t0.FInstanceId", masteridsstrs[0]);
                sqlParams.Add(filter.Item2);
                if (existret)
                {
                    otherrouteinst.AppendFormat(" AND {0}", filter.Item1).AppendLine();
                }
                else
                {
                    otherrouteinst.AppendFormat(" WHERE {0}", filter.Item1).AppendLine();
                }
            }
            else
            {
                // A null filter adds no exclusion. In that case every instance of the master ids
                // is read and merged into the dictionary.
                var filter = QueryUtil.GetNoFilterByPkName("t0.FInstanceId", masteridsstrs, false);
                if (filter != null)
                {
                    if (filter.Item2 != null)
                    {
                        sqlParams.Add(filter.Item2);
                    }

                    if (existret)
                    {
                        otherrouteinst.AppendFormat(" AND {0}", filter.Item1).AppendLine();
                    }
                    else
                    {
                        otherrouteinst.AppendFormat(" WHERE {0}", filter.Item1).AppendLine();
                    }
                }

            }
            #endregion

            // Logs the instance query before it runs.
            BFLogger.Info("SaveConvertData", "BusinessFlowTrackerDbService.ReadBusinessFlowByLevel_BusinessFlowInstance:" + otherrouteinst.ToString());
            using (IDataReader reader = DBUtils.ExecuteReader(context, otherrouteinst.ToString(), sqlParams))
            {
                while (reader.Read())
                {
                    var instItem = new BusinessFlowInstance(new DynamicObject(instType))
                    {
                        Id = reader["FInstanceId"] as string,
                        SourceId = reader["FSourceId"] as string,
                        MasterId = reader["FMasterId"] as string
                    };

                    actuallyBfinstLst.Add(instItem);
                    // Instances read here extend both the list and the dictionary that the entry
                    // walk filters on.
                    actuallyBfinstDict[instItem.Id] = instItem;
                }
            }
            // 释放临时表
            if (temptableinfo != null && !string.IsNullOrWhiteSpace(temptableinfo.Item1))
            {
                DBUtils.DropSessionTemplateTable(context, temptableinfo.Item1);
            }
            if (temptableinfo2 != null && !string.IsNullOrWhiteSpace(temptableinfo2.Item1))
            {
                DBUtils.DropSessionTemplateTable(context, temptableinfo2.Item1);
            }

            // Builds the first level: target ids grouped by Tbl, with each EId kept once per
            // table. For example, the inputs (A,5), (A,5), (B,7) give A:[5], B:[7].
            var dicTbNumberId = new Dictionary<string, List<long>>();
            ids.ForEach(x =>
            {
                if (!dicTbNumberId.ContainsKey(x.Tbl))
                {
                    dicTbNumberId[x.Tbl] = new List<long>();
                }
                // List.Contains makes the duplicate check linear in each table's list.
                if (!dicTbNumberId[x.Tbl].Contains(x.EId))
                {
                    dicTbNumberId[x.Tbl].Add(x.EId);
                }
            });

            // The entry type and its amount type are used to create the row objects below.
            var type = instType.EntityType;
            var amountEntityType = type.AmountEntityType;
            // Each pass reads the entry rows whose target is in the current level. The source ids
            // of those rows form the next level. The loop ends when a pass yields no source id
            // above 0.
            while (dicTbNumberId.Count > 0)
            {
                // Both maps are rebuilt on every pass, so amounts are queried only for this
                // level's route ids.
                var dicRouteIdXTracker = new Dictionary<string, BusinessFlowInstanceEntity>();
                var dicTbNumberIdNext = new Dictionary<string, List<long>>();

                foreach (var kv in dicTbNumberId)
                {
                    otherrouteinst.Clear();
                    sqlParams.Clear();

                    // The builder is reused from the instance query; it was cleared just above.
                    otherrouteinst.AppendLine("SELECT t0.FRouteId,t0.FInstanceId,t0.FSTableName,t0.FSID,t0.FTTableName,t0.FTID,t0.FFirstNode ");

                    Tuple<string, string> temptableInfo = null;
                    // Uses the same three-way choice by id count as the tracker read.
                    if (kv.Value.Count > 500)
                    {
                        temptableInfo = BFUtils.CreateTempTbWithCardinality(context, kv.Value, null);

                        otherrouteinst.AppendFormat(" FROM ({0}) t1 ", temptableInfo.Item2).AppendLine();
                        otherrouteinst.AppendFormat(" Inner join {0} t0 on t0.FTID = t1.FID ", "T_BF_InstanceEntry").AppendLine();
                        otherrouteinst.AppendFormat(" WHERE FTTableName = @FTTableName");
                    }
                    else if (kv.Value.Count == 1)
                    {
                        var filter = BFUtils.GetEqualsFilter("t0.FTID", kv.Value[0]);
                        sqlParams.Add(filter.Item2);
                        otherrouteinst.AppendFormat(" FROM {0} t0 ", "T_BF_InstanceEntry").AppendLine();
                        otherrouteinst.AppendFormat(" WHERE t0.FTTableName = @FTTableName AND {0}", filter.Item1);
                    }
                    else
                    {
                        var filter = QueryUtil.GetFilterByPkName("t0.FTID", kv.Value, true);

                        if (filter.Item2 != null)
                        {
                            sqlParams.Add(filter.Item2);
                            otherrouteinst.AppendFormat(" FROM {0} t1 ", filter.Item1).AppendLine();
                            otherrouteinst.AppendFormat(" Inner join {0} t0 on t0.FTID = t1.FID ", "T_BF_InstanceEntry").AppendLine();
                            otherrouteinst.AppendFormat(" WHERE FTTableName = @FTTableName");
                        }
                        else
                        {
                            otherrouteinst.AppendFormat(" FROM {0} t0 ", "T_BF_InstanceEntry").AppendLine();
                            otherrouteinst.AppendFormat(" WHERE t0.FTTableName = @FTTableName AND {0}", filter.Item1);
                        }

                    }
                    // The table name goes in as a parameter for every branch.
                    sqlParams.Add(new SqlParam("@FTTableName", KDDbType.AnsiString, kv.Key));
                    using (IDataReader reader = DBUtils.ExecuteReader(context, otherrouteinst.ToString(), sqlParams))
                    {
                        while (reader.Read())
                        {
                            // Reads the instance id of the entry row.
                            string instId = reader["FInstanceId"].ToString();

                            // 因为参数存在没有主ID的情况也查询出来，所以需要进行过滤
                            if (actuallyBfinstDict.ContainsKey(instId))
                            {
                                // The entry becomes a child of its known instance. Rows whose
                                // instance is not in the dictionary are skipped by the check
                                // above.
                                var tracker = new BusinessFlowInstanceEntity(new DynamicObject(type))
                                {
                                    Id = reader["FRouteId"].ToString(),
                                    SourceTableName = reader["FSTableName"].ToString(),
                                    SourceId = Convert.ToInt64(reader["FSID"]),
                                    TargetTableName = reader["FTTableName"].ToString(),
                                    TargetId = Convert.ToInt64(reader["FTID"]),
                                    FirstNode = reader["FFirstNode"].ToString() == "1"
                                };

                                actuallyBfinstDict[instId].Entity.Add(tracker);
                                dicRouteIdXTracker[tracker.Id] = tracker;

                                // A source id above 0 queues that source for the next level,
                                // grouped by source table. Ids are not de-duplicated here.
                                if (tracker.SourceId > 0)
                                {
                                    if (!dicTbNumberIdNext.ContainsKey(tracker.SourceTableName))
                                    {
                                        dicTbNumberIdNext[tracker.SourceTableName] = new List<long>();
                                    }

                                    dicTbNumberIdNext[tracker.SourceTableName].Add(tracker.SourceId);
                                }
                            }
                        }
                    }
                    // Logs the SQL text after the query has run.
                    BFLogger.Info("SaveConvertData", "BusinessFlowTrackerDbService.ReadBusinessFlowByLevel_BF_InstanceEntry" + otherrouteinst.ToString());
                    // 释放临时表
                    if (temptableInfo != null && temptableInfo.Item1 != null)
                    {
                        DBUtils.DropSessionTemplateTable(context, temptableInfo.Item1);
                    }
                }
                // The frontier is swapped before the amount query. That query uses only this
                // pass's route map.
                dicTbNumberId = dicTbNumberIdNext;
                // Amounts are queried only when this level produced entries.
                if (dicRouteIdXTracker.Count > 0)
                {
                    sqlParams.Clear();
                    otherrouteinst.Clear();

                    otherrouteinst.AppendLine("SELECT t0.FDetailId ,t0.FRouteId ,t0.FSourceField,t0.FTargetField, t0.FAmount ");

                    Tuple<string, string> temptableInfo = null;
                    // Uses the same three-way size choice for the route ids.
                    if (dicRouteIdXTracker.Keys.Count > 500)
                    {
                        temptableInfo = BFUtils.CreateTempTbWithCardinality(context, dicRouteIdXTracker.Keys, null);

                        otherrouteinst.AppendFormat(" FROM ({0}) t1 ", temptableInfo.Item2).AppendLine();
                        otherrouteinst.AppendFormat(" Inner join {0} t0 on t0.FRouteId = t1.FID ", "T_BF_InstanceAmount").AppendLine();
                    }
                    else if (dicRouteIdXTracker.Keys.Count == 1)
                    {
                        var filter = BFUtils.GetEqualsFilter("t0.FRouteId", dicRouteIdXTracker.Keys.ToList()[0]);
                        sqlParams.Add(filter.Item2);
                        otherrouteinst.AppendFormat(" FROM {0} t0 ", "T_BF_InstanceAmount").AppendLine();
                        otherrouteinst.AppendFormat(" WHERE {0}", filter.Item1);
                    }
                    else
                    {
                        var filter = QueryUtil.GetFilterByPkName("t0.FRouteId", dicRouteIdXTracker.Keys.ToList(), true);
                        if (filter.Item2 != null)
                        {
                            sqlParams.Add(filter.Item2);
                            otherrouteinst.AppendFormat(" FROM {0} t1 ", filter.Item1).AppendLine();
                            otherrouteinst.AppendFormat(" Inner join {0} t0 on t0.FRouteId = t1.FID ", "T_BF_InstanceAmount").AppendLine();
                        }
                        else
                        {
                            otherrouteinst.AppendFormat(" FROM {0} t0 ", "T_BF_InstanceAmount").AppendLine();
                            otherrouteinst.AppendFormat(" WHERE {0}", filter.Item1);
                        }
                    }

                    BFLogger.Info("SaveConvertData", "BusinessFlowTrackerDbService.ReadBusinessFlowByLevel_BF_InstanceAmount" + otherrouteinst.ToString());
                    // Reads the amount rows for this level's route ids.
                    using (IDataReader reader = DBUtils.ExecuteReader(context, otherrouteinst.ToString(), sqlParams))
                    {
                        while (reader.Read())
                        {
                            // Reads the route id of the amount row.
                            string routeId = reader["FRouteId"] as string;

                            var amount = new BusinessFlowInstanceAmount(new DynamicObject(amountEntityType))
                            {
                                Id = reader["FDetailId"] as string,
                                SourceField = reader["FSourceField"] as string,
                                TargetField = reader["FTargetField"] as string,
                                Amount = Convert.ToDecimal(reader["FAmount"]),
                            };

                            // Every route id in the result came from this pass's map keys, so the
                            // lookup finds its entry.
                            dicRouteIdXTracker[routeId].AmountEntity.Add(amount);
                        }
                    }

                    // 释放临时表
                    if (temptableInfo != null && temptableInfo.Item1 != null)
                    {
                        DBUtils.DropSessionTemplateTable(context, temptableInfo.Item1);
                    }
                }
            }
            // Returns the gathered collection, which may be the caller's own object.
            return actuallyBfinstLst;
        }

        /// <summary>
        /// Returns page index of ids, everyCount per page. For example, with 1203 ids and 500 per
        /// page, index 2 skips 1000 and takes 203. Index 3 skips 1500, computes -297, clamps it to
        /// 0 and returns an empty array.
        /// </summary>
        private string[] GetCurrentIds(string[] ids, int idsCount, int index, int everyCount)
        {
            var skip = index * everyCount;
            var take = idsCount - skip > everyCount ? everyCount : idsCount - skip;
            if (take < 0)
            {
                take = 0;
            }

            var currentIds = new string[take];
            for (var i = 0; i < take; i++)
            {
                currentIds[i] = ids.ElementAt(skip + i);
            }
            return currentIds;
        }

        /// <summary>
        /// 读取路由数量
        /// </summary>
        /// <param name="context">上下文</param>
        /// <param name="masterIds">当前的master id</param>
        /// <returns>路由数量</returns>
        public virtual long ReadRouteCount(Context context, string[] masterIds)
        {
            // 使用空集合可直接退出，减少不必要的查询逻辑
            if (null == masterIds || masterIds.Length == 0)
            {
                // No master ids count as zero routes, and no query is run.
                return 0;
            }

            // The default parameter passes all ids as a table-typed value. The single-id branch
            // replaces it with a plain string parameter.
            SqlParam masterIdsParam = new SqlParam("@FMASTERID", KDDbType.udt_varchartable, masterIds);

            var sqlbuilder = new StringBuilder();
            Tuple<string, string> temptableinfo = null;

            // Counts the entry rows joined to instances of the given master ids.
            // ReadBusinessFlowInstances compares this count with 10000.
            sqlbuilder.AppendLine("SELECT count(1) ");
            sqlbuilder.AppendFormat("  FROM {0} t1 ", "T_BF_InstanceEntry").AppendLine();
            sqlbuilder.AppendFormat(" INNER JOIN {0} t0 ON (t0.FInstanceId = t1.FInstanceId) ", "T_BF_Instance").AppendLine();
            // One id is filtered by equality. Up to 500 ids join a cardinality subquery over the
            // table parameter. More ids join a temp table.
            if (masterIds.Length == 1)
            {
                masterIdsParam = new SqlParam("@FMASTERID", KDDbType.AnsiString, masterIds[0]);
                sqlbuilder.AppendFormat(" WHERE t0.FMasterId = @FMASTERID", masterIds[0]);
            }
            else if (masterIds.Length <= 50)
            {
                String masterIdWithCardinality = StringUtils.GetSqlWithCardinality(masterIds.Length, "@FMASTERID", 2, true);
                sqlbuilder.AppendFormat(" INNER JOIN {0} t2 ON (t2.FID = t0.FMasterId) ", masterIdWithCardinality);
            }
            else if (masterIds.Length <= 500)
            {
                String masterIdWithCardinality = StringUtils.GetSqlWithCardinality(masterIds.Length, "@FMASTERID", 2, true);
                sqlbuilder.AppendFormat(" INNER JOIN {0} t2 ON (t2.FID = t0.FMasterId) ", masterIdWithCardinality);
            }
            else
            {
                var tempTable = BFUtils.CreateTempTbWithCardinality(context, masterIds, null);
                temptableinfo = tempTable;
                sqlbuilder.AppendFormat(" INNER JOIN ({0}) t2 ON (t2.FID = t0.FMasterId) ", tempTable.Item2);
            }

            // Returns 0 when the query yields no value.
            long result = DBUtils.ExecuteScalar<long>(
                context, sqlbuilder.ToString(), 0, masterIdsParam);

            // 释放临时表
            if (temptableinfo != null && !string.IsNullOrWhiteSpace(temptableinfo.Item1))
            {
                // Drops the temp table used for more than 500 master ids.
                DBUtils.DropSessionTemplateTable(context, temptableinfo.Item1);
            }
            // Returns the count of entry rows for the given master ids.
            return result;
        }

        /// <summary>
        /// 插入id数据到临时表中
        /// </summary>
        /// <param name="context">上下文</param>
        /// <param name="tempTable">临时表</param>
        /// <param name="ids">ids集合</param>
        private void InsertIdsToTempTable2(Context context, String tempTable, Array ids)
        {
            // Builds a one-column string table named after the temp table and bulk-inserts it. No
            // table is created here, unlike InsertIdsToTempTable.
            var table = new DataTable();
            var col = table.Columns.Add("FMASTERID");
            col.DataType = typeof(string);
            table.BeginLoadData();
            foreach (var item in ids)
            {
                table.LoadDataRow(new object[] { item }, true);
            }
            table.EndLoadData();
            table.TableName = tempTable;
            DBUtils.BulkInserts(context, table);
        }

        /// <summary>
        /// 保存转换跟踪器
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="dt">对象类型</param>
        /// <param name="rows">转换跟踪器集合</param>
        public virtual void SaveBusinessFlowTrackerRows(Context ctx, DynamicObjectType dt, BusinessFlowTrackerCollection rows)
        {
            // Only trackers without an id are collected for saving. Trackers that already have ids
            // only get ids filled in for their amount rows.
            List<object> dataObjects = new List<object>(rows.Count);
            HashSet<string> rowIds = new HashSet<string>();

            if (rows.Count > 0)
            {
                // Reserves one sequence id per tracker plus one per amount without an id. For
                // example, 3 trackers of which one is new, plus 2 amounts without ids, reserve 5
                // ids and use 3.
                int idCount = rows.Count;
                foreach (var item in rows)
                {
                    foreach (DynamicObject amountObject in item.AmountEntity)
                    {
                        // 子节点ID未赋值的情况，需要生成新的ID
                        if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(amountObject["Id"]))
                        {
                            idCount++;
                        }
                    }
                }

                IDBService service = ServiceHelper.GetService<IDBService>();
                // Sequence ids are handed out in walk order: a new tracker's id first, then its
                // blank amount ids.
                var ids = service.GetSequenceString(idCount);

                int index = 0;
                foreach (var item in rows)
                {
                    var id = item.Id;

                    // 记录转换跟踪器内码;ID
                    if (string.IsNullOrWhiteSpace(item.Id))
                    {
                        // A blank tracker id takes the next reserved sequence id.
                        id = ids[index];

                        item.Id = id;

                        dataObjects.Add(item.DataEntity);
                        ++index;
                    }

                    // 记录转换跟踪器规则集合
                    foreach (DynamicObject amountObject in item.AmountEntity)
                    {
                        if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(amountObject["Id"]))
                        {
                            // A blank amount id takes the next reserved id.
                            amountObject["Id"] = ids[index];
                            ++index;
                        }
                    }

                    // Every tracker id, old or new, is recorded so that ids still in use are not
                    // deleted below.
                    rowIds.Add(id);
                }
            }

            // The collection is built with a null snapshot, so the save here receives only the new
            // trackers.
            var transformResult = new DataEntityCollectionWithSnapshot<object>(null, dataObjects);

            // 如果实体集合数据为空,且没有快照值,则直接退出
            if (transformResult.Count == 0 && (null == rows.PkSnapshot || null == rows.PkSnapshot.Oids || rows.PkSnapshot.Oids.Length == 0))
            {
                return;
            }

            List<string> deleteParams = new List<string>();

            // 处理快照数据
            if (null != rows.PkSnapshot && null != rows.PkSnapshot.Oids && rows.PkSnapshot.Oids.Length > 0)
            {
                // Every route id in the read snapshot that is not among the current trackers is
                // queued for deletion.
                foreach (var item in rows.PkSnapshot.Oids)
                {
                    var val = Convert.ToString(item);
                    if (!rowIds.Contains(val))
                    {
                        deleteParams.Add(val);
                    }
                }
            }

            // 删除的记录本身不在本次写入集合中，则需要被删除
            if (deleteParams.Count > 0)
            {
                // The deletes run before the save of new trackers.
                this.DeleteBusinessFlowTrackerRows(ctx, deleteParams.ToArray());
            }

            // After the deletes, the method returns if no new tracker needs saving.
            if (transformResult.Count == 0)
            {
                return;
            }

            OperateOption option = OperateOption.Create();

            // 定制批次
            option.SetVariableValue("BatchSize", 2000);
            option.SetVariableValue("BulkCopy", true);

            IDataManager dataManager = this.GetDataManager(dt);
            // Saves the new trackers through the driver's data manager.
            dataManager.Save(transformResult, null, option);
        }

        /// <summary>
        /// 删除转换跟踪器
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="ids">表单内码集合</param>
        private void DeleteBusinessFlowTrackerRows(Context ctx, String[] ids)
        {
            // Deletes entry rows and amount rows by route id. More than 500 ids go through a temp
            // table inside a SessionScope, one id uses a parameter, and otherwise an array
            // parameter feeds a cardinality subquery.
            if (ids.Length > 500)
            {
                using (new SessionScope())
                {
                    var tempTable = BFUtils.CreateTempTbWithCardinality(ctx, ids, null);
                    // In the EXISTS, b.FID is the temp table column and FRouteId belongs to the
                    // table being deleted from.
                    string temple = @"DELETE {0} WHERE EXISTS ({1} WHERE b.FID=FRouteId);";
                    var sqlstr1 = string.Format(temple, "T_BF_InstanceEntry", tempTable.Item2);
                    var sqlstr2 = string.Format(temple, "T_BF_InstanceAmount", tempTable.Item2);

                    // Entry rows are deleted before amount rows.
                    DBUtils.Execute(ctx, sqlstr1);
                    DBUtils.Execute(ctx, sqlstr2);

                    if (tempTable != null && !string.IsNullOrWhiteSpace(tempTable.Item1))
                    {
                        DBUtils.DropSessionTemplateTable(ctx, tempTable.Item1);
                    }
                }
            }
            else
            {
                if (ids.Length == 1)
                {
                    var temple = @"DELETE {0} WHERE FRouteId = @FRouteId;";
                    var sqlstr1 = string.Format(temple, "T_BF_InstanceEntry");
                    var sqlstr2 = string.Format(temple, "T_BF_InstanceAmount");
                    // The same parameter object serves both delete statements.
                    var param = new SqlParam("@FRouteId", System.Data.DbType.String, ids[0]);

                    DBUtils.Execute(ctx, sqlstr1, param);
                    DBUtils.Execute(ctx, sqlstr2, param);
                }
                else
                {
                    // Builds the cardinality subquery over the array parameter @FID.
                    String tempIds = StringUtils.GetSqlWithCardinality(ids.Length, "@FID", 2, false);

                    var temple = @"DELETE {0} WHERE EXISTS ({1}  WHERE b.FID=FRouteId);";
                    var sqlstr1 = string.Format(temple, "T_BF_InstanceEntry", tempIds);
                    var sqlstr2 = string.Format(temple, "T_BF_InstanceAmount", tempIds);

                    // Each delete statement gets its own @FID parameter.
                    DBUtils.Execute(ctx, sqlstr1, new SqlParam("@FID", System.Data.DbType.String, ids));
                    DBUtils.Execute(ctx, sqlstr2, new SqlParam("@FID", System.Data.DbType.String, ids));
                }
            }
        }

        /// <summary>
        /// 插入id数据到临时表中
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="tempTable">临时表</param>
        /// <param name="ids">ids集合</param>
        private void InsertIdsToTempTable(Context ctx, string tempTable, Array ids)
        {
            // Loads a one-column FID table for a bulk insert into the named temp table.
            var table = new DataTable();
            table.Columns.Add("FID");
            table.BeginLoadData();
            foreach (var item in ids)
            {
                table.LoadDataRow(new object[] { item }, true);
            }
            table.EndLoadData();
            table.TableName = tempTable;

            // The suppressing scope keeps the table creation, insert and index outside any ambient
            // transaction. The column is varchar(100) when the first id is a string and int
            // otherwise.
            using (var scope = new KDTransactionScope(TransactionScopeOption.Suppress))
            {
                DBUtils.BulkInserts(ctx,
                    string.Format("INSERT INTO {0} values(@FID)", tempTable),
                    string.Format("create table {0} (FID {1})", tempTable,
                        ids.Length > 0 && ids.GetValue(0) is string ? "varchar(100)" : "int"), table);
                // The index name uses the first 13 characters of the table name with '-' removed,
                // so the name must be at least 13 characters long.
                var tablePrefix = tempTable.Substring(0, 13).ToString().Replace("-", "").ToString();
                DBUtils.Execute(ctx, string.Format("CREATE  INDEX IDX_{0} ON {1}(FID) ", tablePrefix, tempTable));
                scope.Complete();
            }
        }

        /// <summary>
        /// 保存转换跟踪器实例
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="dt">对象类型</param>
        /// <param name="instances">流程实体集合</param>
        public virtual void SaveBusinessFlowInstances(Context ctx, DynamicObjectType dt, BusinessFlowInstanceCollection instances)
        {
            // Counts one id per instance, entry and amount. For example, two instances, the first
            // with 2 entries of 1 amount each and the second with 1 entry and no amount, give 2 +
            // 4 + 1 = 7 ids.
            var dataNum = instances.Count;
            List<object> dataObjects = new List<object>(dataNum);
            var total = dataNum;
            foreach (var item in instances)
            {
                total += item.Entity.Count;
                foreach (DynamicObject entryObjs in item.Entity)
                {
                    // Each entry must carry a non-null Amount collection; its count is read here.
                    var dyAmounts = entryObjs["Amount"] as DynamicObjectCollection;
                    total += dyAmounts.Count;
                }
            }

            if (dataNum > 0)
            {
                IDBService service = ServiceHelper.GetService<IDBService>();
                var ids = service.GetSequenceString(total);

                int index = 0;
                foreach (var item in instances)
                {
                    // Every instance gets a new id, even one that already had an id.
                    var id = ids[index];
                    ++index;
                    //InstanceId
                    item.Id = id;
                    if (string.IsNullOrWhiteSpace(item.MasterId))
                    {
                        // An instance without a master id becomes its own master.
                        item.MasterId = id;
                    }

                    foreach (DynamicObject entryObjs in item.Entity)
                    {
                        var entryItem = new BusinessFlowInstanceEntity(entryObjs);

                        //RouteId
                        entryItem.Id = ids[index];
                        ++index;

                        //AmountEntry
                        var amounts = entryObjs["Amount"] as DynamicObjectCollection;
                        foreach (DynamicObject amountObjs in amounts)
                        {
                            //AmountId
                            amountObjs["Id"] = (string)ids[index];
                            ++index;
                        }
                    }
                    dataObjects.Add(item.DataEntity);
                }
            }

            var transformResult = new DataEntityCollectionWithSnapshot<object>(null, dataObjects);
            // Passes the snapshot from the read with the new objects to the data manager's save.
            transformResult.PkSnapshot = instances.PkSnapshot;

            OperateOption option = OperateOption.Create();

            // 定制批次
            option.SetVariableValue("BatchSize", 2000);
            // Uses the same 2000-row batch and bulk-copy settings as the tracker save.
            option.SetVariableValue("BulkCopy", true);

            IDataManager dataManager = this.GetDataManager(dt);
            dataManager.Save(transformResult, null, option);
        }

        #endregion 实例（转换）表

        #region 反写历史快照升级

        /// <summary>
        /// 获取反写单据总数(历史快照升级)
        /// </summary>
        /// <param name="formId">单据ID</param>
        /// <returns>反写单据总数</returns>
        [Obsolete("此方法为反写记录升级老方法")]
        public int GetSnapShotCountByFormId(string formId)
        {
            // Counts version '0' snapshots whose FCID begins with the form id and a comma. For
            // example, form "X" uses the pattern "X,%". It queries through Cxt.
            string sqlString = @"select count(1) as sCount from t_bf_instanceSnap where FFVersion ='0'  
                                    and FCID like @FCID ";
            List<SqlParam> sqlParams = new List<SqlParam>();
            sqlParams.Add(new SqlParam("@FCID", KDDbType.AnsiString, formId + ",%"));
            DataSet ds = DBUtils.ExecuteDataSet(this.Cxt, sqlString, sqlParams);

            int count = ObjectUtils.Object2Int(ds.Tables[0].Rows[0]["sCount"], 0);
            return count;
        }

        /// <summary>
        /// 获取单据快照FCID集合(历史快照升级)
        /// </summary>
        /// <param name="formId">单据ID</param>
        /// <returns>单据快照FCID集合</returns>
        [Obsolete("此方法为反写记录升级老方法")]
        public List<string> GetSnapShotFCIDByFormId(string formId)
        {
            // Returns at most 1000 matching FCIDs, for upgrades done in batches.
            string sqlString = @"select Top 1000 FCID from t_bf_instanceSnap where FFVersion ='0'  
                                    and FCID like @FCID ";
            List<SqlParam> sqlParams = new List<SqlParam>();
            sqlParams.Add(new SqlParam("@FCID", KDDbType.AnsiString, formId + ",%"));
            DataSet ds = DBUtils.ExecuteDataSet(this.Cxt, sqlString, sqlParams);
            // Reads the FCID column as strings.
            List<string> fcids = ds.Tables[0].Rows.OfType<DataRow>().Select(r => r.Field<string>("FCID")).ToList();
            return fcids;
        }

        /// <summary>
        /// 升级快照（历史快照升级）
        /// </summary>
        /// <param name="sheet">表单行集合</param>
        /// <param name="now">当前时间</param>
        [Obsolete("此方法为反写记录升级老方法")]
        public void UpgradeSnapshot(Sheet<T> sheet, DateTime now)
        {
            StringBuilder insertInstanceRows = new StringBuilder();
            // Clears the body and sets the version to '1', so ReadSnapshot rebuilds this sheet
            // from the column rows inserted below.
            insertInstanceRows.AppendLine("update T_BF_INSTANCESNAP set Fxmlbody='',FFVersion='1' where FCID=@FCID ;");

            List<Sheet<T>> updSheets = new List<Sheet<T>>();
            updSheets.Add(sheet);

            // Converts this one sheet into the column tables that are bulk-inserted below.
            var tables = this._rWriteHelper.SheetToDataTable(this.Cxt, updSheets, new List<Sheet<T>>(), 10000);

            // The update and all inserts share one required transaction and commit together.
            using (var tx = new KDTransactionScope(TransactionScopeOption.Required))
            {
                string rNextSQL = insertInstanceRows.ToString();
                if (!string.IsNullOrWhiteSpace(rNextSQL))
                {
                    // The sheet id is bound as the FCID key of the update.
                    DBUtils.Execute(this.Cxt, rNextSQL, new SqlParam("@FCID", KDDbType.AnsiString, sheet.Id));
                }

                // Inserts each column table built from the sheet.
                foreach (var table in tables)
                {
                    DBUtils.BulkInserts(this.Cxt, table);
                }

                // Commits the update and the inserts together.
                tx.Complete();
            }
        }

        /// <summary>
        /// 读取快照（历史快照升级）
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="fcid">表单FCID</param>
        /// <returns>表单行集合</returns>
        [Obsolete("此方法为反写记录升级老方法")]
        public Sheet<T> ReadSnapshot1(Context ctx, string fcid)
        {
            // Reads the first FXMLBODY for the FCID. The text is deserialized as it is, without
            // the <xzip> unwrapping done in GetXmlbody.
            string xmlbody = string.Empty;

            var serializer = CreateSerializer();

            // With no row or an empty body, an empty sheet is returned.
            Sheet<T> results = new Sheet<T>();

            string sql = "select FXMLBODY from t_bf_instanceSnap  where FCID=@FCID";
            List<SqlParam> sqlParams = new List<SqlParam>();
            sqlParams.Add(new SqlParam("@FCID", KDDbType.AnsiString, fcid));

            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, sqlParams))
            {
                while (reader.Read())
                {
                    xmlbody = reader["FXMLBODY"] as string;
                    // Only the first row is used.
                    break;
                }
                if (!string.IsNullOrWhiteSpace(xmlbody))
                {
                    using (var serializeReader = new StringReader(xmlbody))
                    {
                        using (var xreader = new XmlTextReader(serializeReader))
                        {
                            // Deserializes through the Sheet<T> binder.
                            results = (Sheet<T>)serializer.Deserialize(xreader, null);
                        }
                    }
                }
            }

            // The id is set from the fcid argument whether or not a body was found.
            results.Id = fcid;
            return results;
        }

        #endregion

        #region old

        /// <summary>
        /// 已经不再支持 xml 方式
        /// </summary>
        [Obsolete("很抱歉，已不再支持升级为表形式存储！")]
        public void UpgateSheet(Context ctx, int everyUpgrateCount, int threadCount)
        {
            // Throws on every call.
            throw new KDException("UpgradeSheet", ResManager.LoadKDString("很抱歉，已不再支持升级为表形式存储！", "002002030037685", SubSystemType.BOS));
        }

        /// <summary>
        /// 已经不再支持 xml 方式
        /// </summary>
        [Obsolete("很抱歉，已不再支持升级为表形式存储！")]
        public int GetUpgrateTotalCount(Context ctx)
        {
            // Throws on every call, like UpgateSheet.
            throw new KDException("UpgradeSheet", ResManager.LoadKDString("很抱歉，已不再支持升级为表形式存储！", "002002030037685", SubSystemType.BOS));
        }

        #endregion old

        #region 快照存储升级版为压缩+列(Ver1.1升级到Ver2+)

        /// <summary>
        /// 升级快照
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <returns>是否完成升级</returns>
        public bool UpgrateSheet(Context ctx)
        {
            // Upgrades up to 10000 version '0' snapshots created on or before a fixed cutoff, one
            // per pass. Returns true once none is left and false when the pass limit is reached
            // first.
            var serializer = CreateSerializer();

            var sqlParams = new List<SqlParam>();

            bool complete = false;
            // 最多处理10000条记录
            for (int teration = 0; teration < 10000; teration++)
            {
                sqlParams.Clear();

                // The cutoff is bound as a DateTime parameter on every pass.
                SqlParam sqlParamCreateTime = new SqlParam("@FCREATETIME", KDDbType.DateTime, DateTime.Parse("2021-01-01"));
                sqlParams.Add(sqlParamCreateTime);

                string fcid = string.Empty;
                string base64 = string.Empty;

                // Only the first matching row is read each pass. The update below moves it out of
                // version '0', so the next pass gets another row.
                string sql = @"select TOP 1 FXMLBODY,FCID from t_bf_instanceSnap where FFVersion ='0' and FCREATETIME<= @FCREATETIME ";

                using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, sqlParams))
                {
                    while (reader.Read())
                    {
                        fcid = reader["FCID"] as string;
                        String xmlbody = reader["FXMLBODY"] as string;
                        if (!string.IsNullOrWhiteSpace(xmlbody))
                        {
                            using (var serializeReader = new StringReader(xmlbody))
                            {
                                using (var xreader = new XmlTextReader(serializeReader))
                                {
                                    // The body is deserialized as Sheet<Id>, whatever T is.
                                    var model = (Sheet<Id>)serializer.Deserialize(xreader, null);
                                    foreach (var row in model.Rows)
                                    {
                                        var det = row.SId;
                                        foreach (var rule in row.WRules)
                                        {
                                            if (null != rule.SRs)
                                            {
                                                foreach (var src in rule.SRs)
                                                {
                                                    // A rule source whose SId has the same CId as its
                                                    // row's SId is set to null before re-serializing.
                                                    if (null != src.SId && src.SId.CId == det.CId)
                                                    {
                                                        src.SId = null; //忽略表自身的SId = null
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // The stored value is the re-serialized XML text. It is not
                                    // compressed and gets no <xzip> wrapper.
                                    base64 = serializer.SerializeToString(model);
                                }
                            }
                        }
                    }
                }

                // 没记录则退出循环
                if (fcid != string.Empty)
                {
                    sqlParams.Clear();
                    sqlParams.Add(new SqlParam("@FCID", KDDbType.AnsiString, fcid));
                    sqlParams.Add(new SqlParam("@FXMLBODY", KDDbType.Xml, base64));
                    sql = @"Update t_bf_instanceSnap set FFVersion= '2',FXMLBODY=@FXMLBODY where FCID=@FCID";

                    // A row with an empty body is still marked '2' with an empty value, so it is
                    // not selected again.
                    DBUtils.Execute(ctx, sql, sqlParams);
                }
                else
                {
                    // The loop ends with complete set to true.
                    complete = true;
                    break;
                }
            }
            // Returns whether every matching snapshot was upgraded.
            return complete;
        }

        #endregion 快照存储升级版为压缩+列(Ver1.1升级到Ver2+)

        /// <summary>
        /// 带Dcxml通过Bindtoname找到BusinessFlowEntityType对应的BusinessFlow对象
        /// </summary>
        private sealed class ArticulationSheetBinder : DcxmlBinder
        {
            /// <summary>
            /// Holds a single entry: the Sheet&lt;T&gt; ORM type keyed by its name without the "`1"
            /// suffix.
            /// </summary>
            private Dictionary<string, IDataEntityType> _dts;

            public ArticulationSheetBinder()
            {
                _dts = new Dictionary<string, IDataEntityType>();

                var dt = OrmUtils.GetDataEntityType(typeof(Sheet<T>));
                // The "`1" generic marker is removed so the key matches the element names written
                // by BindToName.
                _dts.Add(dt.Name.Replace("`1", ""), dt);
            }

            public override bool TryBindToType(string elementName, IDictionary<string, string> attributes, out IDataEntityType result)
            {
                // Any element name other than the sheet's fails to bind.
                return _dts.TryGetValue(elementName, out result);
            }

            public override IDataEntityType GetDataEntityType(object dataEntity)
            {
                // When the base binder finds no type, the ORM type is taken from the object's
                // runtime type.
                var dt = base.GetDataEntityType(dataEntity);
                if (dt == null && dataEntity != null)
                {
                    return OrmUtils.GetDataEntityType(dataEntity.GetType());
                }
                return dt;
            }

            public override string BindToName(IDataEntityType dt)
            {
                // Strips "`1" on write, so serialized element names round-trip through
                // TryBindToType.
                return base.BindToName(dt).Replace("`1", "");
            }
        }
    }
}
