/*
 * Gathers EntityAllocationInfo objects for a batch allocation and, in Deal, runs each one and
 * groups the resulting AllocateInfo records by table name in InfoDic. Callers bracket additions
 * with BeginInit and EndInit: BeginInit opens adding only the first time a given source id, target
 * id and entity table combination is seen, so a repeated combination does not reopen it. Each
 * added info receives the collection's CurSetter, which therefore must be set before Add.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.BusinessEntity.Organizations;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 用于处理批量的分配，主要用于存储
    /// </summary>
    internal class EntityAllocationInfoCollection : IListSource
    {
        #region ctor
        public EntityAllocationInfoCollection()
        {
            this.InfoDic = new Dictionary<string, List<AllocateInfo>>();
        }
        #endregion
        #region IListSource
        public bool ContainsListCollection
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The returned list is the internal list itself, so changes made through it affect what
        /// Deal processes.
        /// </summary>
        public System.Collections.IList GetList()
        {
            return this.entityAllcationInfos;
        }
        #endregion


        #region private field
        /// <summary>
        /// Gate for Add; set by BeginInit only for a new combination and cleared by EndInit.
        /// </summary>
        private bool isCanInite = false;
        /// <summary>
        /// Keys of the form source|target|table already opened by BeginInit; Clear does not reset
        /// it.
        /// </summary>
        private HashSet<string> dealedEntity = new HashSet<string>();
        private List<EntityAllocationInfo> entityAllcationInfos = new List<EntityAllocationInfo>();
        private const string insertBasedataAllocate = @" insert into {0} (FENTRYID, FPKID, FSOURCEID, FDESTID)
                values (@FENTRYID, @FPKID, @FSOURCEID, @FDESTID)";
        #endregion

        public ValueSetter CurSetter
        {
            get;
            set;
        }

        private DataTable CreateDataTable(string entryAlloctionTable)
        {
            DataTable dtFuncEntry = new DataTable(entryAlloctionTable)
            {
                Columns ={
                    CreateDataColumn("FENTRYID", typeof(String)),
                    CreateDataColumn("FPKID", typeof(String)),
                    CreateDataColumn("FSOURCEID", typeof(String)),
                    CreateDataColumn("FDESTID", typeof(String))
                    }
            };
            return dtFuncEntry;
        }

        private DataColumn CreateDataColumn(string strColumnName, Type type)
        {
            return new DataColumn(strColumnName, type);
        }

        #region 通用基础方法
        public string CurSourceId
        {
            get;
            private set;
        }

        public string CurTargetId
        {
            get;
            private set;
        }

        public Dictionary<string, List<AllocateInfo>> InfoDic
        {
            get;
            private set;
        }

        public void BeginInit(string sourceId, string targetId, string entityTableName)
        {
            this.CurSourceId = sourceId;
            this.CurTargetId = targetId;
            string dealKey = string.Format("{0}|{1}|{2}", sourceId, targetId, entityTableName);
            // Example: ("100", "200", "T_X") gives "100|200|T_X"; a second call with the same
            // three values returns here and leaves the gate as it was, though CurSourceId and
            // CurTargetId are still updated.
            if (this.dealedEntity.Contains(dealKey))
            {
                return;
            }

            this.dealedEntity.Add(dealKey);
            this.isCanInite = true;
        }

        /// <summary>
        /// Ignored outside an open BeginInit and for null; otherwise the item's CurSetter is
        /// replaced by this collection's.
        /// </summary>
        public void Add(EntityAllocationInfo entityAllocationInfo)
        {
            if (!this.isCanInite)
            {
                return; ;
            }
            if (entityAllocationInfo == null)
            {
                return;
            }
            entityAllocationInfo.CurSetter = this.CurSetter;
            this.entityAllcationInfos.Add(entityAllocationInfo);
        }

        public void EndInit()
        {
            this.isCanInite = false;
        }

        /// <summary>
        /// Empties only the info list; InfoDic and the seen combinations stay.
        /// </summary>
        public void Clear()
        {
            this.entityAllcationInfos.Clear();
        }

        /// <summary>
        /// Writes HeadSourceId to FENTRYID, EntryId to FPKID, SourceId to FSOURCEID and DestId to
        /// FDESTID, matching the columns CreateDataTable defines.
        /// </summary>
        public void CreateEntryNewRow(AllocateInfo info, DataTable dtFuncEntry)
        {
            DataRow rowEntry = dtFuncEntry.NewRow();
            rowEntry.BeginEdit();
            rowEntry["FENTRYID"] = info.HeadSourceId;
            rowEntry["FPKID"] = info.EntryId;
            rowEntry["FSOURCEID"] = info.SourceId;
            rowEntry["FDESTID"] = info.DestId;
            rowEntry.EndEdit();
            dtFuncEntry.Rows.Add(rowEntry);
        }

        /// <summary>
        /// Each info's Deal runs before its LstAllocateInfo is read, since Deal is what fills that
        /// list. Records are appended to the list for their TableName, created on first use; a
        /// second call runs each Deal again and re-adds everything in each list.
        /// </summary>
        public void Deal(Context ctx)
        {
            foreach (EntityAllocationInfo info in this.entityAllcationInfos)
            {
                info.Deal();
                foreach (AllocateInfo allocateInfo in info.LstAllocateInfo)
                {
                    string tableName = allocateInfo.TableName;
                    List<AllocateInfo> dealInfoDic;
                    if (!this.InfoDic.TryGetValue(tableName, out dealInfoDic))
                    {
                        dealInfoDic = new List<AllocateInfo>();
                        this.InfoDic.Add(tableName, dealInfoDic);
                    }
                    dealInfoDic.Add(allocateInfo);
                }
            }
        }

        /// <summary>
        /// 用于清除部分无用的对象
        /// </summary>
        public void ClearUselessFields()
        {
            foreach (EntityAllocationInfo info in this.entityAllcationInfos)
            {
                info.ClearUselessFields();
            }
        }
        #endregion


    }
}
