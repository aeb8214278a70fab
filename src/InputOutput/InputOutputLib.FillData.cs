using System;
using System.Data;
using System.Linq;
using Kingdee.BOS.App.Core.CvpManage;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.InputOutput
{
    public partial class InputOutputLib : IInOutDataService
    {
        /// <summary>
        /// Flattens each header object in collection into rows of the DataSet's tables, one table
        /// per entity. Every table is looked up by its entity's table name, and entities whose
        /// table is absent are skipped. Only the first header table gets one row per object, and
        /// detail, sub-entry and sub-head tables get rows only when a row ends up holding a string
        /// value.
        /// </summary>
        private void FillData(ref DataSet dataSet, BusinessInfo businessInfo, DynamicObject[] collection, Context ctx,
            bool isControl = true)
        {
            // These four fields are assigned before any FillRowData call, so whatever reads them
            // during the fill sees this call's form, context and scheme. They stay set after the
            // method returns.
            _noViewFieldList = InputOutputHelper.GetNoViewFieldList(collection, businessInfo, ctx);
            _businessInfo = businessInfo;
            var formId = businessInfo.GetForm().Id;
            _mkScheme = new CvpMkService().GetMkScheme(ctx, formId);
            _cxt = ctx;
            // An empty collection skips the loop, but the shared fields above are still set.
            for (var index = 0; index < collection.Length; index++)
            {
                // The header object's Id, as a string, is passed to every FillRowData call for
                // this object, including the calls for its detail and sub-entry lines.
                var uuid = Convert.ToString(collection[index]["Id"]);
                var entityEntry = businessInfo.Entrys[0];
                var tableName = InputOutputHelper.GetTableName(entityEntry);
                // If the header entity has no table in the DataSet, the whole object is skipped,
                // including its details and sub-head data.
                var dataTable = dataSet.Tables[tableName];
                if (dataTable != null)
                {
                    var newRow = dataTable.NewRow();
                    var uiParentKey = InputOutputHelper.GetEntityColName(formId, businessInfo.Entrys[0]);
                    // The header row's parent-key column holds the object's Id. Detail rows below
                    // reuse the same column name, uiParentKey, to point back to it.
                    newRow[uiParentKey] = collection[index]["Id"];
                    // FillRowData takes the column index by ref, so it can move the loop forward
                    // past columns it has filled itself. The loop then resumes after whatever
                    // index it leaves.
                    for (var ji = 0; ji < dataTable.Columns.Count; ji++)
                    {
                        var fieldKey = InputOutputHelper.GetFieldKey(dataTable.Columns[ji].ColumnName);
                        var element = businessInfo.GetElement(fieldKey);
                        // Columns that resolve to an Entity hold entity keys, not field values.
                        // They are skipped here and filled with Ids after the row is checked.
                        if (element != null && !(element is Entity))
                        {
                            var field = element as Field;
                            FillRowData(newRow, field, collection[index], isControl, uuid, ref ji);
                        }
                    }

                    //获取该实体明细列表，副实体&&单据头明细
                    var entrys =
                        businessInfo.Entrys.Where(
                            p => (p.ElementType == MetaDataType.EntryEntity || p.ElementType == 48 || p.ElementType == 80) && p.EntityType != 2);

                    foreach (var detailEntity in entrys)
                    {
                        // The DynamicObject property named by the entry's EntryName holds that
                        // entity's lines for this header object.
                        DynamicObjectCollection entitys = (DynamicObjectCollection)collection[index][detailEntity.EntryName];
                        // Sub-entries are matched to this detail entity through ParentEntityKey.
                        // They are read from each detail line below, one sub-table per sub-entry.
                        var subList =
                              businessInfo.Entrys.Where(p => p is SubEntryEntity && ((SubEntryEntity)p).ParentEntityKey ==
                              detailEntity.Key && p.ElementType != 2);
                        var iCount = entitys.Count();
                        for (var i = 0; i < iCount; i++)
                        {
                            // The table name depends only on detailEntity, so for a given entity
                            // this lookup returns the same table on every line.
                            var detailTableName = InputOutputHelper.GetTableName(detailEntity);
                            DataTable detailTable = dataSet.Tables[detailTableName];
                            if (detailTable != null)
                            {
                                var detailRow = detailTable.NewRow();
                                for (int u = 0; u < detailTable.Columns.Count; u++)
                                {
                                    var fieldKey = InputOutputHelper.GetFieldKey(detailTable.Columns[u].ColumnName);
                                    var element = businessInfo.GetElement(fieldKey);
                                    if (element != null && !(element is Entity))
                                    {
                                        var field = element as Field;
                                        FillRowData(detailRow, field, entitys[i], isControl, uuid, ref u);
                                    }
                                }

                                // A row counts as filled only if some cell is a non-blank string.
                                // A row holding only numbers, dates or DBNull is treated as empty
                                // and dropped. The parent and key Ids are written after this
                                // check, so they cannot make an empty row pass it.
                                var hasValue = detailRow.ItemArray.Any(p => !string.IsNullOrWhiteSpace(p as string));
                                if (hasValue)
                                {
                                    detailRow[uiParentKey] = collection[index]["Id"];
                                    DynamicProperty dynamicProperty;
                                    // The Id is copied into the entity's own key column only when
                                    // the line's type declares an Id property.
                                    entitys[i].DynamicObjectType.Properties.TryGetValue("Id", out dynamicProperty);
                                    if (dynamicProperty != null)
                                    {
                                        detailRow[detailEntity.Key] = entitys[i]["Id"];
                                    }
                                    detailTable.Rows.Add(detailRow);
                                }

                                //取物料明细对应的子实体列表
                                foreach (var entryEntity in subList)
                                {
                                    var dynamicObjectCollection = (DynamicObjectCollection)entitys[i][entryEntity.EntryName];
                                    var count = dynamicObjectCollection.Count();
                                    var subTableName = InputOutputHelper.GetTableName(entryEntity);
                                    DataTable subTable = dataSet.Tables[subTableName];
                                    if (subTable != null)
                                    {
                                        for (var d = 0; d < count; d++)
                                        {
                                            var subRow = subTable.NewRow();
                                            for (var j = 0; j < subTable.Columns.Count; j++)
                                            {
                                                var fieldKey = InputOutputHelper.GetFieldKey(subTable.Columns[j].ColumnName);
                                                var element = businessInfo.GetElement(fieldKey);
                                                if (element != null && !(element is Entity))
                                                {
                                                    var field = element as Field;
                                                    FillRowData(subRow, field, dynamicObjectCollection[d],
                                                        isControl, uuid, ref j);
                                                }
                                            }

                                            var subRowHasValue =
                                                subRow.ItemArray.Any(p => !string.IsNullOrWhiteSpace(p as string));
                                            if (subRowHasValue)
                                            {
                                                // The parent column name comes from the sub-entry's
                                                // parent entity. It receives the detail line's Id,
                                                // while the sub-entry's own key column gets the
                                                // sub-line's Id.
                                                string parentKey =  InputOutputHelper.GetEntityColName(formId, ((SubEntryEntity)entryEntity).ParentEntity);
                                                subRow[parentKey] = entitys[i]["Id"];
                                                subRow[entryEntity.Key] = dynamicObjectCollection[d]["Id"];
                                                subTable.Rows.Add(subRow);
                                            }
                                        }
                                    }
                                } 
                            }
                        }
                    }
                    // The header row is added after its details have been processed. It is added
                    // even when no field put a value in it, unlike the detail and sub rows.
                    dataTable.Rows.Add(newRow);


                    //单据子个性化子实体获取其父表记录
                    var subHeadEntitys = businessInfo.Entrys.Where(p => p is SubHeadEntity);
                    // Sub-head entities hold at most one meaningful object per header. Only the
                    // first element is exported, and empty or missing collections are skipped.
                    foreach (var item in subHeadEntitys)
                    {
                        var subHeadEntity = collection[index][item.EntryName] as DynamicObjectCollection;
                        if (subHeadEntity == null || subHeadEntity.Count == 0) continue;
                        var subHeadEntityRow = subHeadEntity[0];
                        var subHeadTableName = InputOutputHelper.GetTableName(item);
                        DataTable subHeadTable = dataSet.Tables[subHeadTableName];
                        if (subHeadTable != null)
                        {
                            var subHeadRow = subHeadTable.NewRow();
                            for (int u = 0; u < subHeadTable.Columns.Count; u++)
                            {
                                var fieldKey = InputOutputHelper.GetFieldKey(subHeadTable.Columns[u].ColumnName);
                                var element = businessInfo.GetElement(fieldKey);
                                if (element != null && !(element is Entity))
                                {
                                    var field = element as Field;
                                    FillRowData(subHeadRow, field, subHeadEntityRow, isControl, uuid, ref u);
                                }
                            }
                            var hasValue = subHeadRow.ItemArray.Any(p => !string.IsNullOrWhiteSpace(p as string));
                            if (hasValue)
                            {
                                // These writes go by position, not by name. They rely on the
                                // sub-head table's first column holding the sub-head object's Id
                                // and its second holding the header Id.
                                subHeadRow[0] = subHeadEntityRow["Id"];
                                subHeadRow[1] = collection[index]["Id"];
                                subHeadTable.Rows.Add(subHeadRow);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the import-template sheets for the objects in collection. Table names are formed
        /// from the form name and the entity table name, passed through TableNameToSheetName.
        /// Sub-head fields are written into the header row itself. Lines of the key detail entity
        /// are merged into the header table, with its first line sharing the header's row.
        /// </summary>
        private void FillImportData(ref DataSet dataSet, BusinessInfo businessInfo, DynamicObject[] collection,
            Context ctx, bool isControl = true)
        {
            _noViewFieldList = InputOutputHelper.GetNoViewFieldList(collection, businessInfo, ctx);
            _businessInfo = businessInfo;
            var formId = businessInfo.GetForm().Id;
            // Every sheet lookup below prefixes the table name with this form name and a '#'. For
            // example, form "Order" and table "T_A" give "Order#T_A" before TableNameToSheetName
            // is applied.
            var formName = businessInfo.GetForm().Name.ToString();
            _mkScheme = new CvpMkService().GetMkScheme(ctx, formId);
            _cxt = ctx;
            for (var index = 0; index < collection.Length; index++)
            {
                var uuid = Convert.ToString(collection[index]["Id"]);
                var entityEntry = businessInfo.Entrys[0];
                var tableName = TableNameToSheetName(string.Format("{0}#{1}", formName, InputOutputHelper.GetTableName(entityEntry)));
                var dataTable = dataSet.Tables[tableName];
                if (dataTable != null)
                {
                    var newRow = dataTable.NewRow();
                    var uiParentKey = InputOutputHelper.GetEntityColName(formId, businessInfo.Entrys[0]);
                    newRow[uiParentKey] = collection[index]["Id"];
                    for (var ji = 0; ji < dataTable.Columns.Count; ji++)
                    {
                        // The header pass stops at the first column that IsSpiltCol accepts.
                        // Columns after it are left for the sub-head and key-detail passes, which
                        // start scanning at their own column index.
                        if (IsSpiltCol(dataTable.Columns[ji].ColumnName.ToString()))
                            break;

                        var fieldKey = InputOutputHelper.GetFieldKey(dataTable.Columns[ji].ColumnName);
                        var element = businessInfo.GetElement(fieldKey);
                        if (element != null && !(element is Entity))
                        {
                            var field = element as Field;
                            // For the BOS_FORMGROUP form, the FParentId column is written straight
                            // from the object's ParentNumber value instead of going through
                            // FillRowData.
                            if (formId == "BOS_FORMGROUP" && field.Key == "FParentId")
                            {
                                string parentNumber = Convert.ToString(collection[index]["ParentNumber"]);
                                newRow[field.Key] = parentNumber;
                            }
                            else
                            {
                                FillRowData(newRow, field, collection[index], isControl, uuid, ref ji);
                            }
                        }
                    }
                    //获取该实体明细列表，副实体&&单据头明细
                    var entrys = businessInfo.Entrys.Where(p => p is SubHeadEntity);
                    // This flag is reset for each header object. It decides at the end whether the
                    // plain header row is added or has already been absorbed into a merged
                    // key-detail row.
                    var keyEntryHasLines = false;
                    foreach (var subHeadEntity in entrys)
                    {
                        var columnIndex = 0;
                        // If column 0 matches the sub-head key, the scan starts at 0. Otherwise
                        // the first pass sets the index to Count, and a later match replaces it.
                        // For example, with the key in column 5 of 10 the scan starts at 5. With
                        // no match it starts at 10, so no columns are filled.
                        for (int i = 0; i < dataTable.Columns.Count; i++)
                        {
                            if (dataTable.Columns[i].ColumnName == subHeadEntity.Key)
                            {
                                columnIndex = i;
                                break;
                            }
                            if (columnIndex == 0)
                            {
                                columnIndex = dataTable.Columns.Count;
                            }
                        }
                        var entitys = collection[index][subHeadEntity.EntryName] as DynamicObjectCollection;
                        if (entitys != null && entitys.Count != 0)
                        {
                            // As in the export path, only the first object of the sub-head
                            // collection is used.
                            var entity = entitys[0];
                            var subHeadTableName = TableNameToSheetName(string.Format("{0}#{1}", formName, InputOutputHelper.GetTableName(subHeadEntity)));
                            if (dataTable != null)
                            {
                                // Sub-head values land in newRow, the header's own row, not in a
                                // separate table. subHeadTableName is computed but never used for
                                // a lookup.
                                for (int u = columnIndex; u < dataTable.Columns.Count; u++)
                                {
                                    if (IsSpiltCol(dataTable.Columns[u].ColumnName.ToString()))
                                        break;

                                    var fieldKey = InputOutputHelper.GetFieldKey(dataTable.Columns[u].ColumnName);
                                    var element = businessInfo.GetElement(fieldKey);

                                    if (element != null)
                                    {
                                        // A column that resolves to an Entity is taken as the
                                        // sub-head's key column. It receives the sub-head object's
                                        // Id, written under the sub-head entity's Key.
                                        if (element is Entity)
                                        {
                                            newRow[((Entity)subHeadEntity).Key] = entity["Id"];
                                        }
                                        else
                                        {
                                            var field = element as Field;
                                            FillRowData(newRow, field, entity, isControl, uuid, ref u);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    var entrys2 = businessInfo.Entrys.Where(p =>
                        (p.ElementType == MetaDataType.EntryEntity || p.ElementType == 48 || p.ElementType == 80) && p.EntityType != 2);

                    foreach (var detailEntity in entrys2)
                    {
                        // The key entry is the first detail entity flagged with IsKeyEntry == 1.
                        // Its lines are written into the header table instead of a sheet of their
                        // own.
                        var keyEntry = entrys2.FirstOrDefault(p => ((EntryEntity)p).IsKeyEntry == 1);
                        DynamicObjectCollection entitys = (DynamicObjectCollection)collection[index][detailEntity.EntryName];
                        var subList =
                              businessInfo.Entrys.Where(p => p is SubEntryEntity && ((SubEntryEntity)p).ParentEntityKey ==
                              detailEntity.Key && p.ElementType != 2);
                        // If the entry property is missing, this cast yields null and Count()
                        // throws, so every matched detail entity must be present on the object.
                        var iCount = entitys.Count();
                        for (var i = 0; i < iCount; i++)
                        {
                            var columnIndex = 0;
                            DataTable detailTable;
                            // For the key entry, the column scan starts at the column named after
                            // the key entry. If that column is at position 0 or absent, the start
                            // is set to Count, and the loop below fills nothing.
                            if (!ObjectUtils.IsNullOrEmpty(keyEntry) && detailEntity.Key == keyEntry.Key)
                            {
                                // The flag is set as soon as the key entry has any line, before
                                // checking whether the line's row holds a value.
                                keyEntryHasLines = true;
                                detailTable = dataTable;
                                for (int j = 0; j < dataTable.Columns.Count; j++)
                                {
                                    if (dataTable.Columns[j].ColumnName == keyEntry.Key)
                                    {
                                        columnIndex = j;
                                        break;
                                    }
                                }
                                if (columnIndex == 0)
                                {
                                    columnIndex = dataTable.Columns.Count;
                                }
                            }
                            else
                            {
                                var detailTableName = TableNameToSheetName(string.Format("{0}#{1}", formName, InputOutputHelper.GetTableName(detailEntity)));
                                detailTable = dataSet.Tables[detailTableName];
                            }

                            if (detailTable != null)
                            {
                                DataRow detailRow = null;
                                // Key-entry rows are created from the header table. The first line
                                // (i == 0) copies every header cell into its row, so header and
                                // first detail line share one row, and later lines start blank.
                                if (!ObjectUtils.IsNullOrEmpty(keyEntry) && detailEntity.Key == keyEntry.Key)
                                {
                                    detailRow = dataTable.NewRow();
                                    if (i < 1)
                                    {
                                        foreach (DataColumn col in dataTable.Columns)
                                        {
                                            detailRow[col.ColumnName] = newRow[col.ColumnName];
                                        }
                                    }
                                }
                                else
                                {
                                    detailRow = detailTable.NewRow();
                                }
                                // Only columns from columnIndex up to the next split column are
                                // filled. For the key entry this keeps detail values out of the
                                // header's own columns.
                                for (int u = columnIndex; u < detailTable.Columns.Count; u++)
                                {
                                    if (IsSpiltCol(detailTable.Columns[u].ColumnName.ToString()))
                                        break;

                                    var fieldKey = InputOutputHelper.GetFieldKey(detailTable.Columns[u].ColumnName);
                                    var element = businessInfo.GetElement(fieldKey);
                                    if (element != null && !(element is Entity))
                                    {
                                        var field = element as Field;
                                        FillRowData(detailRow, field, entitys[i], isControl, uuid, ref u);
                                    }
                                }

                                // Because the first merged row carries copied header values, it
                                // usually passes this check even when the detail line itself is
                                // empty.
                                var hasValue = detailRow.ItemArray.Any(p => !string.IsNullOrWhiteSpace(p as string));
                                if (hasValue)
                                {
                                    // Among key-entry rows, only the first merged row gets the
                                    // header's Id. Later rows leave the parent column empty, so
                                    // the Id appears once per header object. Rows of other detail
                                    // entities always get it.
                                    if (keyEntryHasLines && detailEntity.Key == keyEntry.Key)
                                    {
                                        if (i < 1)
                                        {
                                            detailRow[uiParentKey] = collection[index]["Id"];
                                        }
                                    }
                                    else
                                    {
                                        detailRow[uiParentKey] = collection[index]["Id"];
                                    }

                                    // As in the export path, the line's own Id goes into the
                                    // entity's key column only if its type declares an Id
                                    // property.
                                    DynamicProperty dynamicProperty;
                                    entitys[i].DynamicObjectType.Properties.TryGetValue("Id", out dynamicProperty);
                                    if (dynamicProperty != null)
                                    {
                                        detailRow[detailEntity.Key] = entitys[i]["Id"];
                                    }

                                    // For the key entry, detailTable is the header table itself,
                                    // so merged rows are appended there in line order.
                                    detailTable.Rows.Add(detailRow);
                                }

                                //取物料明细对应的子实体列表
                                foreach (var entryEntity in subList)
                                {
                                    var dynamicObjectCollection = (DynamicObjectCollection)entitys[i][entryEntity.EntryName];
                                    var count = dynamicObjectCollection.Count();
                                    // The sub-table name follows the same form-name prefix rule as
                                    // the other sheets.
                                    var subTableName = TableNameToSheetName(string.Format("{0}#{1}", formName, InputOutputHelper.GetTableName(entryEntity)));
                                    DataTable subTable = dataSet.Tables[subTableName];
                                    if (subTable != null)
                                    {
                                        for (var d = 0; d < count; d++)
                                        {
                                            var subRow = subTable.NewRow();
                                            // Unlike the header and detail passes, this loop does
                                            // not stop at split columns.
                                            for (var j = 0; j < subTable.Columns.Count; j++)
                                            {
                                                var fieldKey = InputOutputHelper.GetFieldKey(subTable.Columns[j].ColumnName);
                                                var element = businessInfo.GetElement(fieldKey);
                                                if (element != null && !(element is Entity))
                                                {
                                                    var field = element as Field;
                                                    FillRowData(subRow, field, dynamicObjectCollection[d],
                                                        isControl, uuid, ref j);
                                                }
                                            }

                                            // The same rule as above applies: only a non-blank
                                            // string cell keeps the sub-row.
                                            var subRowHasValue =
                                                subRow.ItemArray.Any(p => !string.IsNullOrWhiteSpace(p as string));
                                            if (subRowHasValue)
                                            {
                                                string parentKey = InputOutputHelper.GetEntityColName(formId, ((SubEntryEntity)entryEntity).ParentEntity);
                                                subRow[parentKey] = entitys[i]["Id"];
                                                subRow[entryEntity.Key] = dynamicObjectCollection[d]["Id"];
                                                subTable.Rows.Add(subRow);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Once a key detail has produced a row, that row already carries the header
                    // values, so newRow is not added. If a key detail has no lines, or none of its
                    // rows hold a value, keyEntryHasLines stays false and the plain header row is added.
                    if (!keyEntryHasLines)
                    {
                        dataTable.Rows.Add(newRow);
                    }
                }
            }
        }
    }
}
