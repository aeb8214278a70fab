/*
 * Stores two kinds of state-tracking data through ORM data managers built from the schema's object
 * types. The first kind is per-document snapshots, each held as an XML body keyed by a CId. The
 * second is state-tracker rows, which have no primary key of their own. ReadSnapshot loads
 * snapshot objects by id and deserializes each body with a custom binder into an
 * ArticulationSheet<T>. SaveSnapshot matches the collection's DbList against the sheets in memory,
 * then updates, drops or appends snapshot objects before a single Save call. Tracker rows are read
 * through a SqlInCommand that keeps a primary-key snapshot, and that snapshot has to come back on
 * the row collection passed to SaveStateTrackerRows.
 */
using Kingdee.BOS.App.Core.StateTracker.DataEntities;
using Kingdee.BOS.App.Core.Utils;
using Kingdee.BOS.Core.Metadata.StateTracker;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Drivers;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Serialization;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System;
using KingdeeDB = Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.Core.StateTracker
{
    /// <summary>
    /// 状态追踪数据层
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class StateTrackerDbService<T> : IStateTrackerDbService<T>
             where T : Kingdee.BOS.App.Core.StateTracker.DataEntities.IDbIdentifier<T>
    {
        public StateTrackerDbService(Kingdee.BOS.Orm.Drivers.IDbDriver dbDriver, Kingdee.BOS.Core.Metadata.StateTracker.StateTrackerElement schema)
        {
            // Schema is checked before dbDriver, so when both are null the exception names schema.
            if (schema == null)
            {
                throw new ArgumentNullException("schema");
            }
            if (dbDriver == null)
            {
                throw new ArgumentNullException("dbDriver");
            }
            DbDriver = dbDriver;
            Schema = schema;
        }

        /// <summary>
        /// 数据库访问接口
        /// </summary>
        public IDbDriver DbDriver { get; set; }

        /// <summary>
        /// 单据状态记录表
        /// </summary>
        public StateTrackerElement Schema { get; private set; }

        #region 单据状态快照
        /// <summary>
        /// 读取源单状态快照
        /// </summary>
        /// <param name="sheets"></param>
        public virtual ArticulationSheetCollection<T> ReadSnapshot(ArticulationSheetCollection<T> sheets)
        {
            // Only each incoming sheet's Id is used; the returned sheets are rebuilt entirely from
            // what the database holds.
            IEnumerable<string> ids = sheets.Select(p => p.Id);
            return ReadSnapshot(ids);
        }

        public ArticulationSheetCollection<T> ReadSnapshot(IEnumerable<string> ids)
        {
            IList sheetSnapshotList;
            // A data manager is created on each call from the current DbDriver, so a driver set
            // through the public setter is used by the next read.
            IDataManager dm = GetDataManager(Schema.SheetSnapshotType);
            sheetSnapshotList = dm.Select(ids);
            // The collection is built from the raw loaded list, and the deserialized sheets are
            // then added in the same order as those objects.
            ArticulationSheetCollection<T> list = new ArticulationSheetCollection<T>(sheetSnapshotList);

            DcxmlSerializer serializer = CreateSerializer();
            foreach (object obj in sheetSnapshotList)
            {
                KingdeeDB.DynamicObject snap = (KingdeeDB.DynamicObject)obj;
                // The cast assumes the XML body property holds a string.
                using (StringReader sr = new StringReader((string)Schema.SheetSnapshotType.XmlBodyProperty.GetValue(snap)))
                using (XmlTextReader reader = new XmlTextReader(sr))
                {
                    // Clearing the resolver stops the reader from fetching external DTDs or
                    // entities while parsing stored XML.
                    reader.XmlResolver = null;
                    // The cast relies on the binder resolving the root element to
                    // ArticulationSheet<T>; any other resulting type throws InvalidCastException.
                    list.Add((ArticulationSheet<T>)serializer.Deserialize(reader, null));
                }
            }
            return list;
        }

        /// <summary>
        /// A fresh binder and serializer are made for each read or save, and the binder knows only
        /// ArticulationSheet&lt;T&gt;.
        /// </summary>
        static DcxmlSerializer CreateSerializer()
        {
            DcxmlBinder binder = new ArticulationSheetBinder();
            DcxmlSerializer serializer = new DcxmlSerializer(binder);
            return serializer;
        }

        private IDataManager GetDataManager(DynamicObjectType dynamicObjectType)
        {
            return DataManagerUtils.GetDataManager(dynamicObjectType, DbDriver, null);
        }

        /// <summary>
        /// 保存单据状态快照
        /// </summary>
        /// <param name="sheets"></param>
        public virtual void SaveSnapshot(ArticulationSheetCollection<T> sheets)
        {
            // Duplicate sheet Ids make BuildSheetSnapshotDict throw before any snapshot object is
            // touched.
            if (sheets == null)
            {
                throw new ArgumentNullException("sheets");
            }
            Dictionary<string, ArticulationSheet<T>> waitingforSaveMap = BuildSheetSnapshotDict(sheets);

            ArticulationSheet<T> nextData;
            DcxmlSerializer serializer = CreateSerializer();

            var snapList = sheets.DbList;
            // Walking backwards lets RemoveAt drop entries without shifting indexes still to be
            // visited. Example: stored snapshots for A, B and C with sheets for A and C gives C
            // (index 2) updated, B (index 1) removed and A (index 0) updated.
            for (int i = snapList.Count - 1; i >= 0; i--)
            {
                KingdeeDB.DynamicObject item = (KingdeeDB.DynamicObject)snapList[i];
                string curId = (string)Schema.SheetSnapshotType.CIdProperty.GetValue(item);
                if (waitingforSaveMap.TryGetValue(curId, out nextData))
                {
                    Schema.SheetSnapshotType.XmlBodyProperty.SetValue(item, serializer.SerializeToString(nextData));
                    // Removing the matched id leaves only sheets that have no stored snapshot, and
                    // the next loop inserts those.
                    waitingforSaveMap.Remove(curId);
                }
                else
                {
                    //如果数据库中已存快照，但待保存集合中不存在该追踪对象，则移除该快照数据对象

                    snapList.RemoveAt(i);
                }
            }
            // Each remaining sheet becomes a new snapshot object whose CId is the sheet's Id.
            foreach (ArticulationSheet<T> ptract in waitingforSaveMap.Values)
            {
                KingdeeDB.DynamicObject snap = (KingdeeDB.DynamicObject)Schema.SheetSnapshotType.CreateInstance();
                Schema.SheetSnapshotType.CIdProperty.SetValue(snap, ptract.Id);
                Schema.SheetSnapshotType.XmlBodyProperty.SetValue(snap, serializer.SerializeToString(ptract));
                snapList.Add(snap);
            }

            // The reconciled list is written in a single Save call.
            GetDataManager(Schema.SheetSnapshotType).Save(snapList, null);
        }

        /// <summary>
        /// 基于单据主键id,将单据集合构造成单据集合Map容器
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        Dictionary<string, ArticulationSheet<T>> BuildSheetSnapshotDict(ArticulationSheetCollection<T> list)
        {
            // Dictionary.Add throws ArgumentException on a repeated Id and ArgumentNullException
            // on a null Id.
            Dictionary<string, ArticulationSheet<T>> dict = new Dictionary<string, ArticulationSheet<T>>(list.Count);
            foreach (ArticulationSheet<T> ptract in list)
            {
                dict.Add(ptract.Id, ptract);
            }
            return dict;
        }

        /// <summary>
        /// 自定义序列化类数据绑定,默认用DataEntityName进行反序列化绑定,对应的XML tag
        /// 可能是DataEntityName或
        /// DataEntityName`1(_x0060_1)
        /// </summary>
        sealed class ArticulationSheetBinder : DcxmlBinder
        {
            /// <summary>
            /// Maps XML element names to entity types and holds exactly one entry.
            /// </summary>
            private Dictionary<string, IDataEntityType> _dts;

            public ArticulationSheetBinder()
            {
                _dts = new Dictionary<string, IDataEntityType>();
                var dt = Kingdee.BOS.Orm.OrmUtils.GetDataEntityType(typeof(ArticulationSheet<T>));
                // The `1 arity marker is stripped from the type name so the key matches the names
                // that BindToName writes.
                _dts.Add(dt.Name.Replace("`1", ""), dt);
            }

            public override bool TryBindToType(string elementName, IDictionary<string, string> attributes, out IDataEntityType result)
            {
                // Any element name other than the single registered one fails to bind.
                return _dts.TryGetValue(elementName, out result);
            }

            public override IDataEntityType GetDataEntityType(object dataEntity)
            {
                //泛型IDbIdentifier<T>对应的XMl tag值为
                //DataEntityName`1(_x0060_1),
                //和定义的dynamicObjectType.Name (DataEntityName) 不相同
                var dt = base.GetDataEntityType(dataEntity);
                // When the base binder has no type for the entity, the ORM type is derived from
                // the object's runtime type.
                if (dt == null && dataEntity != null)
                {
                    return Kingdee.BOS.Orm.OrmUtils.GetDataEntityType(dataEntity.GetType());
                }
                return dt;
            }

            public override string BindToName(IDataEntityType dt)
            {
                // Stripping `1 here keeps written element names equal to the constructor's key, so
                // saved snapshots bind again through TryBindToType when read.
                return base.BindToName(dt).Replace("`1", "");
            }
        }
        #endregion


        #region 单据状态记录
        /// <summary>
        /// 读取状态记录行数据
        /// </summary>
        /// <param name="where">SQL语句</param>
        /// <param name="pars">批量参数</param>
        public virtual StateTrackerRowCollection ReadStateTrackerRows(string where, Dictionary<string, HashSet<T>> pars)
        {
            //状态记录行没有主键,故必须用DataEntityCollectionWithSnapshot保存pks快照,用于后续保存状态记录时使用
            DataEntityCollectionWithSnapshot<object> dynCol;
            // The where text is run with the batched parameter sets in pars.
            SqlInCommand<T> command = new SqlInCommand<T>(where, pars);
            // The result has to be a DataEntityCollectionWithSnapshot so that its PkSnapshot can
            // be carried forward.
            dynCol = command.Execute(DbDriver, Schema.StateTrackerDynamicObjectType) as DataEntityCollectionWithSnapshot<object>;

            List<StateTrackerRow> stateTrackerRowList = new List<StateTrackerRow>(dynCol.Count);
            foreach (object dyn in dynCol)
            {
                stateTrackerRowList.Add(new StateTrackerRow((KingdeeDB.DynamicObject)dyn));
            }
            // PkSnapshot goes onto the returned collection because SaveStateTrackerRows passes it
            // back to the save.
            return new StateTrackerRowCollection(stateTrackerRowList) { PkSnapshot = dynCol.PkSnapshot };
        }

        /// <summary>
        /// 保存状态追踪记录行
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="rows"></param>
        public virtual void SaveStateTrackerRows(Context ctx, StateTrackerRowCollection rows)
        {
            // Sequence ids are requested only when there are rows; an empty collection still
            // reaches Save, with an empty list and the read-time PkSnapshot.
            int cnt = rows.Count;
            IDataManager dm = GetDataManager(Schema.StateTrackerDynamicObjectType);
            List<object> dyns = new List<object>(cnt);
            if (cnt > 0)
            {
                SequenceReader reader = new SequenceReader(ctx);
                //批量申请tableName表的主键(无主键记录行, tableName为转化规则的SourceStateTrackerApplyTableName)
                List<int> newIds = reader.GetSequence(Schema.TableName, cnt).ToList();
                // Row i takes newIds[i], and rows that already have an Id leave their reserved id
                // unused. Example: rows with Ids 0, 57 and 0 receive newIds[0] and newIds[2],
                // while 57 is kept.
                for (int i = 0; i < cnt; i++)
                {
                    var row = rows[i];
                    if (row.Id == 0)
                    {
                        row.Id = newIds[i]; //此处 为 Dynamic.Id = newIds[i]; 设置ID
                    }
                    dyns.Add(row.DataEntity);
                }
            }

            //状态记录行没有主键(和TableName组成唯一性),当前记录行为修改状态,则沿用使用之前的where条件
            DataEntityCollectionWithSnapshot<object> dynresult = new DataEntityCollectionWithSnapshot<object>(null, dyns);
            // The key snapshot taken at read time lets the save match rows that were loaded
            // earlier.
            dynresult.PkSnapshot = rows.PkSnapshot;
            OperateOption option = OperateOption.Create();
            // BatchSize 2000 is passed through the operate option to the data manager's Save.
            option.SetVariableValue("BatchSize", 2000);
            dm.Save(dynresult, null, option);
        }
        #endregion
    }
}
