/*
 * Turns an array of business objects into rows of one export sheet in a DataSet, flattening a head
 * entity, its sub-head entities, its entry entities and up to two further levels of sub-entries
 * into a single table. FillImportDataNew finds the head sheet, records for each entity key the
 * index of the column carrying that key, and then walks the objects. FillImportDataheadEntry and
 * FillImportDataSubHead write head values into one head row per object. Each entry row, and each
 * nested row built by FillSubEntity, is filled from its entity's key column up to the next column
 * IsSpiltCol accepts. The first non-empty child row under a parent gets the parent's non-empty
 * values copied in, and a parent row is added on its own only when the code finds no child row was
 * added for it; the shared fields _noViewFieldList, _mkScheme, _cxt and _businessInfo are set
 * before any row is filled.
 */
using Kingdee.BOS;
using Kingdee.BOS.App.Core.CvpManage;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.App.Core.InputOutput
{
    public partial class InputOutputLib : IInOutDataService
    {
        /// <summary>
        /// 导出数据填充
        /// </summary>
        /// <param name="dataSet"></param>
        /// <param name="businessInfo"></param>
        /// <param name="collection"></param>
        /// <param name="isControl"></param>

        private void FillImportDataNew(ref DataSet dataSet, BusinessInfo businessInfo, DynamicObject[] collection, Context ctx, bool isControl = true)
        {
            // The initial true is replaced by the user's saved export setting below before it is
            // ever read.
            var mergeHead = true;
            // 通过user配置检查是否允许合并表头配置
            if (!isControl)
            {
                // Without control no field list is looked up, so an empty dictionary is stored
                // instead of leaving the previous call's list in place.
                _noViewFieldList = new Dictionary<string, List<string>>();
            }
            else
            {
                _noViewFieldList = InputOutputHelper.GetNoViewFieldList(collection, businessInfo, ctx);
            }
            // These fields are assigned on every call before any row is filled, so the helpers
            // called below run with this call's context, form and scheme.
            _mkScheme = new CvpMkService().GetMkScheme(ctx, businessInfo.GetForm().Id);
            _cxt = ctx;
            var userService = new UserParameterService();
            // The setting key joins "ExportSetting" with the hash code of the upper-cased form id,
            // so the merge choice is stored per user and per form; ParameterUtils reads the flag
            // out of the returned JSON.
            var json = userService.Load(ctx, "ExportSetting" + businessInfo.GetForm().Id.ToUpperInvariant().GetHashCode(), ctx.UserId, "");
            mergeHead = ParameterUtils.GetExportUserInfoIsMergeHead(json);

            _businessInfo = businessInfo;
            var strFormId = businessInfo.GetForm().Id;
            var strFormName = businessInfo.GetForm().Name.ToString();
            var strKeyFeildName = string.Empty;
            Entity headEntity = businessInfo.Entrys[0];
            // The head sheet name is the form name and the head table name joined by '#', passed
            // through TableNameToSheetName; with no such sheet the method returns and the DataSet
            // is left unchanged.
            var sheetName = TableNameToSheetName(strFormName + "#" + InputOutputHelper.GetTableName(headEntity));
            DataTable dtHead = dataSet.Tables[sheetName];
            if (dtHead == null)
            {
                return;
            }
            // This column receives each object's Id as the first value of its head row.
            strKeyFeildName = InputOutputHelper.GetEntityColName(strFormId, headEntity);
            var subHeadEntrys = new List<Entity>();
            subHeadEntrys = businessInfo.Entrys.Where(p => p is SubHeadEntity).ToList();
            // Top-level entries are the EntryEntity elements that are not SubEntryEntity; deeper
            // levels are reached through ParentEntityKey below.
            var entrys = businessInfo.Entrys.Where(p => p is EntryEntity && !(p is SubEntryEntity)).ToList();
            // entity key -> idx
            var colidx = new Dictionary<object, int>();
            // subsubentity maps each top-level entry to its second-level sub-entries, and
            // ssbsubsubentity maps each of those to its third-level ones; elements with
            // ElementType 2 or EntityType 2 are left out at both levels.
            var subsubentity = new Dictionary<Entity, List<Entity>>();
            var ssbsubsubentity = new Dictionary<Entity, List<Entity>>();
            // A colidx value of 0 comes back when the key has no column, and every loop below
            // treats 0 as "this entity has no block to fill".
            if (subHeadEntrys != null && subHeadEntrys.Count > 0)
            {
                foreach (var item in subHeadEntrys)
                {
                    // headidx是单据头除表头之外的第一个col
                    colidx[item.Key] = this.FindFirstColFromImportRow(dtHead, item.Key);
                }
            }

            foreach (var entity in entrys)
            {
                colidx[entity.Key] = this.FindFirstColFromImportRow(dtHead, entity.Key);
                var subsubs = businessInfo.Entrys.Where(p =>
                    p is SubEntryEntity && (p as SubEntryEntity).ParentEntityKey == entity.Key
                                        && p.ElementType != 2 && !((p as SubEntryEntity).EntityType == 2)).ToList();
                subsubentity[entity] = subsubs;
                if (subsubs != null && subsubs.Count > 0)
                {
                    foreach (var sub in subsubs)
                    {
                        colidx[sub.Key] = this.FindFirstColFromImportRow(dtHead, sub.Key);
                        // Third-level entities are indexed the same way; FillSubEntity receives
                        // this map for the second level and null when it recurses, so nesting
                        // stops at the third level.
                        var subsubsubs = businessInfo.Entrys.Where(p =>
                                 p is SubEntryEntity
                                 && (p as SubEntryEntity).ParentEntityKey == sub.Key
                                 && p.ElementType != 2 && !((p as SubEntryEntity).EntityType == 2)).ToList();
                        ssbsubsubentity[sub] = subsubsubs;
                        if (subsubsubs != null && subsubsubs.Count > 0)
                        {
                            foreach (var subsub in subsubsubs)
                            {
                                colidx[subsub.Key] = this.FindFirstColFromImportRow(dtHead, subsub.Key);
                            }
                        }
                    }
                }
            }
            // 插入到表格
            for (var i = 0; i < collection.Length; i++)
            {
                // The object's Id as text is passed to every FillRowData call for this object,
                // including those for its entries and sub-entries.
                var pkValue = Convert.ToString(collection[i]["Id"]);
                // Records whether any row for this object has been added; if none has, the bare
                // head row is added after the entries.
                var isheadadd = false;
                var newHeadRow = dtHead.NewRow();
                newHeadRow[strKeyFeildName] = collection[i]["Id"];
                this.FillImportDataheadEntry(dtHead, businessInfo, ref newHeadRow, strFormId, collection[i], isControl);
                // 填充多级子表 假设多级子表只允许放到第一个子表，不支持到第二个子表下面。注意数据交换，否则会导致无限递归
                foreach (var subHeadEntry in subHeadEntrys ?? Enumerable.Empty<Entity>())
                {
                    // Only the first object of a sub-head collection is exported, and its values
                    // go into the head row rather than into a row of their own.
                    var entityCollection = collection[i][subHeadEntry.EntryName] as
                        DynamicObjectCollection;
                    if (entityCollection != null && entityCollection.Count != 0)
                    {
                        var subHeadSpilt = colidx[subHeadEntry.Key];
                        if (subHeadSpilt != 0)
                        {
                            var subHeadObj = entityCollection[0];
                            this.FillImportDataSubHead(businessInfo, isControl, pkValue, dtHead, ref newHeadRow,
                                subHeadEntry, subHeadSpilt, subHeadObj);
                        }
                    }
                }
                // With no entry entities the head row is the whole record for this object.
                if (entrys == null || entrys.Count() == 0)
                {
                    dtHead.Rows.Add(newHeadRow);
                    isheadadd = true;
                    continue;
                }
                // Counts non-empty entry rows of this object across all entry entities, so with
                // mergeHead only the very first of them receives the head values.
                var j = 0;

                // EntityEntry
                foreach (Entity entity in entrys)
                {
                    var entityCollection = (DynamicObjectCollection)collection[i][entity.EntryName];
                    // 根据Seq字段排序
                    this.ReSortBySeqField(entity, entityCollection);
                    var subEntryEntitys = subsubentity != null ? subsubentity[entity] : null;
                    // Rows are read in Seq order here because the collection was re-sorted just
                    // above.
                    var entityObjectCount = entityCollection.Count();
                    for (var m = 0; m < entityObjectCount; m++)
                    {
                        var isentityadd = false;
                        var spiltCol = colidx[entity.Key];
                        // An entry entity whose key has no column contributes no rows.
                        if (spiltCol == 0)
                        {
                            continue;
                        }
                        // 用于记录这个行对象之前是否分配过DataRow
                        var newEntityRow = dtHead.NewRow();
                        // Only this entity's block is read, from its key column up to the first
                        // split column; n is passed by reference, so the scan resumes wherever
                        // FillRowData leaves it.
                        for (var n = spiltCol; n < dtHead.Columns.Count; n++)
                        {
                            var colName = dtHead.Columns[n].ColumnName.ToString();
                            if (this.IsSpiltCol(colName))
                            {
                                break;
                            }
                            var fieldKey = InputOutputHelper.GetFieldKey(colName);
                            var entryField = businessInfo.GetElement(fieldKey);
                            if (entryField == null || (entryField is Entity))
                            {
                                continue;
                            }
                            this.FillRowData(newEntityRow, entryField as Field, entityCollection[m], isControl, pkValue, ref n);
                        }
                        // 当前行是不是内容为空 如果行为空则跳过
                        var isEmptyRow = newEntityRow.ItemArray.Any(p => !string.IsNullOrWhiteSpace(p as string));
                        if (!isEmptyRow)
                        {
                            continue;
                        }
                        // 合并列
                        if (j++ == 0 || !mergeHead)
                        {
                            // 合并表头列，下面可能用到这一行的值
                            foreach (DataColumn dataColumn in dtHead.Columns)
                            {
                                var tmpValue = newHeadRow[dataColumn.ColumnName].ToString();
                                newEntityRow[dataColumn.ColumnName] = string.IsNullOrEmpty(tmpValue) ? newEntityRow[dataColumn.ColumnName] : tmpValue;
                            }
                        }
                        //body id列
                        DynamicProperty dp = null;
                        // The entry object's Id goes into the column named by the entity key when
                        // that column exists past column 0.
                        if (entityCollection[m].DynamicObjectType.Properties.TryGetValue("Id", out dp) && dtHead.Columns.IndexOf(entity.Key) > 0)
                            newEntityRow[entity.Key] = entityCollection[m]["Id"];
                        // 当前行条目是不是存在子条目
                        if (!(subsubentity != null && subEntryEntitys.Count() != 0))
                        {
                            isheadadd = true;
                            dtHead.Rows.Add(newEntityRow);
                            continue;
                        }
                        // Returns how many non-empty sub rows were built for entry row m and sets
                        // isentityadd once a sub row is added or a sub collection is found empty.
                        var count = this.FillSubEntity(businessInfo, isControl, dtHead, colidx,
                            ssbsubsubentity,
                            pkValue, ref isheadadd, entityCollection, subEntryEntitys, m, ref isentityadd, newEntityRow,
                            dp);
                        // 没有子条目经过则只有子条目为0时添加当前行 //有子条目经过则必须有一个子条目经过一次了才添加
                        if (count == 0 && isentityadd != false || !isentityadd)
                        {
                            // 至少填一次头部分 不然头部分就会有多行
                            isheadadd = true;
                            dtHead.Rows.Add(newEntityRow);
                        }
                    }
                }
                // The head row is added alone only when no row at all was added for this object.
                if (isheadadd)
                {
                    continue;
                }
                dtHead.Rows.Add(newHeadRow);
            }
        }

        /// <summary>
        /// 填充子条目（递归，支持多级子表）
        /// </summary>
        /// <param name="businessInfo"></param>
        /// <param name="isControl"></param>
        /// <param name="dtHead"></param>
        /// <param name="colidx"></param>
        /// <param name="pkvalue"></param>
        /// <param name="isheadadd"></param>
        /// <param name="entityCollection"></param>
        /// <param name="j"></param>
        /// <param name="isentityadd"></param>
        /// <param name="newEntityRow"></param>
        private int FillSubEntity(BusinessInfo businessInfo, bool isControl, DataTable dtHead,
            Dictionary<object, int> colidx, Dictionary<Entity, List<Entity>> subsubentity, string pkvalue,
            ref bool isheadadd, DynamicObjectCollection entityCollection, List<Entity> subEntryEntitys, int j,
            ref bool isentityadd, DataRow newEntityRow, DynamicProperty dp)
        {
            // Counts non-empty sub rows across every entity in subEntryEntitys for parent row j,
            // which lets the caller decide whether to add the parent row itself.
            var result = 0;
            foreach (var subEntryEntity in subEntryEntitys)
            {
                var subEntityCollection =
                    (DynamicObjectCollection)entityCollection[j][subEntryEntity.EntryName];
                this.ReSortBySeqField(subEntryEntity, subEntityCollection);
                var subEntityCollectionCount = subEntityCollection.Count();
                // An empty collection marks the parent as handled so the caller adds the parent
                // row; once isentityadd is already true, an empty collection simply yields no
                // rows.
                if (subEntityCollectionCount == 0 && !isentityadd)
                {
                    // 如果子条目没有内容，但是该行的父条目也没有经历过子条目的话
                    // 会导致后续父条目内容填充到错误的地方
                    isheadadd = true;
                    isentityadd = true;
                    continue;
                }

                // 该子条目的下级子条目
                var subsubEntryEntitys = subsubentity != null ? subsubentity[subEntryEntity] : null;
                // 循环每条父条目的子子条目
                for (var subIdx = 0; subIdx < subEntityCollectionCount; subIdx++)
                {
                    // 子子条目的列号
                    var spilttCol = colidx[subEntryEntity.Key]; // subEntryEntity Idx
                    // A sub-entity without a column produces no row; the assignment is the only
                    // work done for this sub row.
                    if (spilttCol == 0)
                    {
                        spilttCol = dtHead.Columns.Count;
                    }
                    else
                    {
                        var newSubEntityRow = dtHead.NewRow();
                        // 循环该列后面的所有列
                        for (var subColIdx = spilttCol; subColIdx < dtHead.Columns.Count; subColIdx++)
                        {
                            var colName = dtHead.Columns[subColIdx].ColumnName.ToString();
                            // 最后一列
                            if (this.IsSpiltCol(colName))
                            {
                                break;
                            }
                            var fieldKey = InputOutputHelper.GetFieldKey(colName);
                            var subSubEntryField = businessInfo.GetElement(fieldKey);
                            if (subSubEntryField == null || (subSubEntryField is Entity))
                            {
                                continue;
                            }

                            this.FillRowData(newSubEntityRow, subSubEntryField as Field, subEntityCollection[subIdx],
                                isControl, pkvalue, ref subColIdx);
                        }

                        // 当前子子条目的行是不是内容为空 如果行为空则跳过
                        var isEmptyRow = newSubEntityRow.ItemArray.Any(p => !string.IsNullOrWhiteSpace(p as string));
                        if (!isEmptyRow)
                        {
                            continue;
                        }

                        // result is shared by every sub-entity in this call, so only the first
                        // non-empty sub row receives the parent row's non-empty, trimmed values.
                        if (result++ == 0)
                        {
                            // 合并表头列，下面可能用到这一行的值
                            foreach (DataColumn dataColumn in dtHead.Columns)
                            {
                                // 向新行写入新行前的值
                                var tmpValue = newEntityRow[dataColumn.ColumnName].ToString().Trim();
                                newSubEntityRow[dataColumn.ColumnName] = string.IsNullOrEmpty(tmpValue) ? newSubEntityRow[dataColumn.ColumnName] : tmpValue;
                            }
                        }
                        DynamicProperty dp1 = null;
                        // The Id property is looked up on the parent object's type, while the
                        // value written is the sub object's Id, into the sub-entity key column
                        // when it lies past column 0.
                        if (entityCollection[j].DynamicObjectType.Properties.TryGetValue("Id", out dp1) && dtHead.Columns.IndexOf(subEntryEntity.Key) > 0)
                            newSubEntityRow[subEntryEntity.Key] = subEntityCollection[subIdx]["Id"];

                        // 当前行条目是存在子条目吗
                        if (subsubEntryEntitys == null || subsubEntryEntitys.Count == 0)
                        {
                            // Both flags tell the callers that this branch already produced a row.
                            isheadadd = true;
                            isentityadd = true;
                            dtHead.Rows.Add(newSubEntityRow);
                            continue;
                        }
                        // 调用下级条目函数
                        var count = FillSubEntity(businessInfo, isControl, dtHead, colidx, null, pkvalue, ref isheadadd,
                            subEntityCollection, subsubEntryEntitys, subIdx, ref isentityadd, newSubEntityRow, dp1);
                        //没有子条目则只有子条目为0时添加当前行 //有子条目则父条目需要父条目经过一次了才添加
                        if (count == 0 && isentityadd != false || !isentityadd)
                        {
                            // 至少填一次头部分 不然头部分就会有多行
                            isheadadd = true;
                            dtHead.Rows.Add(newSubEntityRow);
                            continue;
                        }
                    }
                }
            }
            return result;
        }
        private void ReSortBySeqField(Entity entity, DynamicObjectCollection objs)
        {
            // A null collection is left as it is.
            if (objs == null)
            {
                return;
            }
            // Sorting happens only when the entity has a sequence property and the item type has a
            // Seq property; the items are then reordered by their Seq value read as an int.
            if (entity.SeqDynamicProperty != null &&
                objs.DynamicCollectionItemPropertyType.Properties.TryGetValue("Seq", out DynamicProperty seqProperty))
            {
                // 导出前按照Seq排序
                objs.Sort<int>((DynamicObject p) => seqProperty.GetValue<int>(p), null);
            }
        }

        /// <summary>
        /// 填充导出数据 父条目（递归，支持多级子表）
        /// </summary>
        /// <param name="businessInfo"></param>
        /// <param name="isControl"></param>
        /// <param name="pkvalue"></param>
        /// <param name="dtHead"></param>
        /// <param name="newHeadRow"></param>
        /// <param name="subHeadEntry"></param>
        /// <param name="subHeadSpilt"></param>
        /// <param name="subHeadObj"></param>
        private void FillImportDataSubHead(BusinessInfo businessInfo, bool isControl, string pkvalue,
            DataTable dtHead, ref DataRow newHeadRow, Entity subHeadEntry, int subHeadSpilt,
            DynamicObject subHeadObj)
        {
            // 从拼音码列开始填充列数据
            for (var j = subHeadSpilt; j < dtHead.Columns.Count; j++)
            {
                // Scans from the sub-head's key column up to the next split column, writing into
                // the shared head row for this object.
                var colName = dtHead.Columns[j].ColumnName.ToString();
                // 最后一列
                if (this.IsSpiltCol(colName))
                {
                    return;
                }
                // 取Field
                var fieldKey = InputOutputHelper.GetFieldKey(colName);
                var field = businessInfo.GetElement(fieldKey);
                if (field == null)
                {
                    continue;
                }

                // A column that resolves to an Entity element writes the sub-head object's Id into
                // the sub-head key column.
                if (field is Entity)
                {
                    newHeadRow[subHeadEntry.Key] = subHeadObj["Id"];
                    continue;
                }
                var tempField = field as Field;

                // j is passed by reference, so the scan continues after whatever column
                // FillRowData leaves it at.
                FillRowData(newHeadRow, tempField, subHeadObj, isControl, pkvalue, ref j);
            }
        }

        /// <summary>
        /// 查询导入excel的第一个对应的实体的col
        /// </summary>
        /// <param name="dtHead"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private int FindFirstColFromImportRow(DataTable dtHead, string key)
        {
            // Returns the index of the first column named exactly key, or 0 when none matches; a
            // match at column 0 also yields 0, and callers read 0 as no column.
            int result = 0;
            for (var i = 0; i < dtHead.Columns.Count; i++)
            {
                if (dtHead.Columns[i].ColumnName == key)
                {
                    result = i;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// 填充导出数据 表头
        /// </summary>
        /// <param name="dtHead"></param>
        /// <param name="businessInfo"></param>
        /// <param name="newHeadRow"></param>
        /// <param name="strFormId"></param>
        /// <param name="collection"></param>
        /// <param name="isControl"></param>
        private void FillImportDataheadEntry(DataTable dtHead, BusinessInfo businessInfo, ref DataRow newHeadRow,
            string strFormId, DynamicObject collection, bool isControl)
        {
            // 从拼音码列开始填充列数据
            for (var j = 0; j < dtHead.Columns.Count; j++)
            {
                // Head values start at column 0 and end before the first column IsSpiltCol
                // accepts.
                var colName = dtHead.Columns[j].ColumnName.ToString();
                // 拼音码列
                if (this.IsSpiltCol(colName))
                {
                    return;
                }
                // 取Field
                var fieldKey = InputOutputHelper.GetFieldKey(colName);
                var field = businessInfo.GetElement(fieldKey);
                if (field == null || (field is Entity))
                {
                    continue;
                }

                var tempField = field as Field;

                // For BOS_FORMGROUP the FParentId column is written from the object's ParentNumber
                // value as text instead of going through FillRowData.
                if (strFormId == "BOS_FORMGROUP" && tempField.Key == "FParentId")
                {
                    var parentNumber = Convert.ToString(collection["ParentNumber"]);
                    newHeadRow[tempField.Key] = parentNumber;
                    continue;
                }
                // The object's Id is converted to text again for each column and passed to
                // FillRowData along with the column index by reference.
                var pkvalue = Convert.ToString(collection["Id"]);
                FillRowData(newHeadRow, tempField, collection, isControl, pkvalue, ref j);
            }
        }
    }
}
