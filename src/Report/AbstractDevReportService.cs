/*
 * Turns a form's bill data into linked DataTables for a developer report data source, and fills a
 * dictionary of localized display names keyed by binding path. GetDevReportDataSource loads the
 * form metadata and the bills and passes each bill to Do_Bill. Do_Bill runs Do_Entity on the head
 * entity, then on each top-level entry with the head table as parent. Do_Entity recurses into
 * sub-entries and calls Do_BaseData for each table- or view-lookup base-data field; child tables
 * link to their parents through DataRelations that create no constraints. SetImage runs before any
 * values are read and fills missing image values in place from the create-organization copy of
 * org-controlled data. A platform parameter and optional report binding columns decide whether all
 * fields or only bound ones are extracted, and with no bill the same calls build empty tables and
 * captions.
 */
using Kingdee.BOS;
using Kingdee.BOS.App.Core.Utils;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Bill.BillDesignInfo;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ElementMetadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.QueryElement;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.Core.WNReport;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.App.Core.Report
{
    /// <summary>
    /// Holds no fields of its own: every table, map and reader is passed in as a parameter, and the
    /// DataSet wrapper collects the results.
    /// </summary>
    public class AbstractDevReportService
    {
        /// <summary>
        /// Fills ds and, when dispNameDicts is not null, adds captions to it. With a non-empty
        /// pkArray, every loaded bill is appended to the same set of tables. With a null or empty
        /// pkArray, one pass with a null bill creates the table schemas and captions but no rows.
        /// Nothing changes when formId does not load as FormMetadata.
        /// </summary>
        protected virtual void GetDevReportDataSource(Context ctx, string formId, object[] pkArray, DataSet ds, Dictionary<string, string> dispNameDicts, bool includeControlField = true)
        {
            // Every helper below adds its tables to this wrapper. Tables created for the first
            // bill are found again through ContainTable/GetTable for later bills.
            AbstractDevData devData = new DataSetExt(ds);
            BusinessDataReader dataReader = new BusinessDataReader(ctx);
            MetadataXmlReader reader = new MetadataXmlReader(ctx);
            var metadata = reader.Load(formId) as FormMetadata;
            var businessInfo = metadata == null ? null : metadata.BusinessInfo;
            if (businessInfo == null) return;
            if (pkArray != null && pkArray.Length > 0)    // 填了单据编码
            {
                var billDatas = dataReader.Load(pkArray, businessInfo.GetDynamicObjectType());
                // Runs before Do_Bill, so image values copied from the create organization are
                // already in the bill objects when their fields are read. Passing null binding
                // columns means no image field is skipped here.
                SetImage(ctx, businessInfo, billDatas.ToList(), null);
                foreach (var data in billDatas)
                {
                    // Each bill adds rows to the shared tables, so with two bills the head table
                    // ends up with two rows.
                    Do_Bill(ctx, devData, dispNameDicts, metadata, reader, dataReader, data, includeControlField);
                }
            }
            else
            {
                // A null bill sends every helper down its schema-only branch.
                Do_Bill(ctx, devData, dispNameDicts, metadata, reader, dataReader, null, includeControlField);
            }
        }

        /// <summary>
        /// Processes one bill, or null for schema only. When reportId is given, it names a report
        /// whose binding columns limit extraction in slim mode. When it is left empty, bindColList
        /// stays null and every needed field is taken.
        /// </summary>
        internal void Do_Bill(Context ctx, AbstractDevData devData, Dictionary<string, string> dispNameDicts, FormMetadata metadata, MetadataXmlReader reader, BusinessDataReader dataReader, DynamicObject billData, bool includeControlField = true, string reportId = "")
        {
            var businessInfo = metadata.BusinessInfo;
            //绑定列
            List<string> bindColList = null;
            if (!string.IsNullOrWhiteSpace(reportId))
            {
                var reportFormMetadata = reader.Load(reportId) as FormMetadata;
                FormElementBase reportForm = reportFormMetadata.BusinessInfo.GetForm();
                // Only a WNReportForm carries BillDesignInfo. For any other form kind, bindColList
                // stays null and the full field set is used.
                var reportBillDesignInfo = reportForm as WNReportForm;
                if (reportBillDesignInfo != null)
                {
                    bindColList = reportBillDesignInfo.BillDesignInfo.BindingColumns;
                }
            }
            //====================================================
            var head = (HeadEntity)businessInfo.Entrys[0];
            // The head is taken to be the first entry. If it has no table name, nothing is
            // produced for the bill, not even entry tables.
            if (string.IsNullOrEmpty(head.TableName))
            {
                return;
            }
            //主表
            DataTable mainTab = Do_Entity(devData, null, head, metadata, reader, dataReader, dispNameDicts, ctx, billData, includeControlField, bindColList);
            //子表
            var subEntitys = businessInfo.Entrys.Where(o => !(o is SubEntryEntity)
                && !(o is HeadEntity)
                && o.EntityType != EntityType.EntityTypeExtra
                && !string.IsNullOrEmpty(o.TableName)).ToList();
            // Only direct entries that have their own table get the head table as parent here.
            // Sub-entries are reached by Do_Entity through their parent entry, and extra entities
            // are skipped.
            foreach (var entity in subEntitys)
            {
                // The return value is not needed, because Do_Entity registers each table in
                // devData itself.
                Do_Entity(devData, mainTab, entity, metadata, reader, dataReader, dispNameDicts, ctx, billData, includeControlField, bindColList);
            }
        }

        /// <summary>
        /// 判断wn数据提取是否完整模式
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        private bool IsDevReportFullMode(Context ctx)
        {
            // The parameter is read from the service on every call. Do_Entity and Do_BaseData call
            // this method inside their field loops, so the lookup repeats for each field.
            SystemParameterService srv = new SystemParameterService();
            object obj = srv.GetParamter(ctx, 0, 0, "BOS_PlatformConfig", "DevReportFullMode", 0);
            bool result = false;
            // TryParse leaves result false for null, empty or non-boolean text. Only a text that
            // parses as true selects full mode; anything else means slim mode, where binding
            // columns can narrow the fields.
            bool.TryParse(ObjectUtils.GetString(obj), out result);
            return result;
        }

        /// <summary>
        /// 基础资料
        /// </summary>
        /// <param name="devData"></param>
        /// <param name="parent"></param>
        /// <param name="bdField"></param>
        /// <param name="entity"></param>
        /// <param name="reader"></param>
        /// <param name="ctx"></param>
        /// <param name="dispNameDicts"></param>
        /// <param name="metadata"></param>
        /// <param name="bdDatas"></param>
        /// <returns></returns>
        private DataTable Do_BaseData(AbstractDevData devData, DataTable parent, BaseDataField bdField, Entity entity, MetadataXmlReader reader, Context ctx, Dictionary<string, string> dispNameDicts, FormMetadata metadata, List<DynamicObject> bdDatas, List<string> bindColList)
        {
            // ParseField fills four case-insensitive maps. dataDicts holds one value list per
            // column, read by row index; columnDicts holds column types; fieldNameDicts maps field
            // keys to localized captions; fieldColumnNameDicts maps field keys to column names.
            var busiInfo = metadata.BusinessInfo;
            Dictionary<string, List<object>> dataDicts = new Dictionary<string, List<object>>(StringComparer.OrdinalIgnoreCase);
            Dictionary<string, Type> columnDicts = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
            Dictionary<string, string> fieldNameDicts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            Dictionary<string, string> fieldColumnNameDicts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // A null list means schema only. An empty list still counts as data and simply yields
            // no rows.
            bool isEmptyBillData = bdDatas == null;
            // The base-data form is loaded by the lookup's FormId. A missing form, or a head
            // without a table name, returns null and adds no table.
            var bdFormId = bdField.LookUpObject.FormId;
            var bdMetadata = reader.Load(bdFormId) as FormMetadata;
            var businessinfo = bdMetadata == null ? null : bdMetadata.BusinessInfo;
            if (businessinfo == null)
            {
                return null;
            }
            var head = (HeadEntity)businessinfo.Entrys[0];
            if (string.IsNullOrEmpty(head.TableName))
            {
                return null;
            }
            string bdPkFieldName = businessinfo.GetForm().PkFieldName;
            if (!columnDicts.ContainsKey(bdPkFieldName))
            {
                columnDicts.Add(bdPkFieldName, DevReportUtils.GetPKType(businessinfo.GetForm().PkFieldType));
            }
            if (!isEmptyBillData && !dataDicts.ContainsKey(bdPkFieldName))
            {
                // The first property of each object is taken as its key value. SetImage and
                // Do_Entity use the same position.
                var pkValues = bdDatas.Select(b => b[0]).ToList();
                dataDicts.Add(bdPkFieldName, pkValues);
            }
            QueryInfo queryInfo = businessinfo.GetQueryInfo();
            // Only plain head columns are read: unnamed fields, reference fields and nested
            // base-data or lookup fields are left out, but group fields are always kept. Sorting
            // by the user's localized name fixes the order in which columns are registered.
            var fields = head.Fields
                .Where(f => !ObjectUtils.IsNullOrEmptyOrWhiteSpace(f.FieldName) && f.ElementType != ElementType.ELEMENT_REFFIELD && ((!(f is BaseDataField) && !(f is ILookUpField)) || f is GroupField))
                .OrderBy(f => f.Name[ctx.UserLocale.LCID]).ToList();
            //需要取值的字段
            var tableName = DevReportUtils.GetBdTableName(bdField, head, entity, busiInfo);
            // Binding columns narrow the fields only when a report supplied them and full mode is
            // off. Otherwise GetNeedFields picks the set.
            List<Field> needFields = null;
            // 数据提取瘦身
            if (bindColList != null && !IsDevReportFullMode(ctx))
            {
                // 非完整模式，按绑定列取字段
                needFields = DevReportUtils.GetNeedFieldByBindCols(fields, businessinfo, tableName, bindColList);
            }
            else
            {
                needFields = DevReportUtils.GetNeedFields(fields, businessinfo);
            }
            foreach (var field in needFields)
            {
                // With data, each field's values are gathered in bdDatas order so that they line
                // up with the key list. Without data, ParseField gets null, which is how the
                // schema-only pass reaches it.
                if (!isEmptyBillData)
                {
                    var bdData = bdDatas.Select(e =>
                    {
                        return DevReportUtils.GetFieldValue(field, e);
                    }).ToList();
                    DevReportUtils.ParseField(ctx, field, queryInfo, bdData, reader, columnDicts, dataDicts, fieldNameDicts, fieldColumnNameDicts);
                }
                else
                {
                    DevReportUtils.ParseField(ctx, field, queryInfo, null, reader, columnDicts, dataDicts, fieldNameDicts, fieldColumnNameDicts);
                }
            }
            //表体
            var subEntitys = businessinfo.Entrys.Where(ent => ent is SubHeadEntity && !string.IsNullOrEmpty(ent.TableName)).ToList();
            // Sub-head entities that have their own table are flattened into this same base-data
            // table rather than getting tables of their own.
            foreach (var bdSubHeadEntity in subEntitys)
            {
                // Unlike the head filter above, this one does not keep group fields.
                var bdSubHeadFields = bdSubHeadEntity.Fields
                    .Where(f => !string.IsNullOrEmpty(f.FieldName) && f.ElementType != ElementType.ELEMENT_REFFIELD
                    && !(f is BaseDataField) && !(f is ILookUpField))
                    .OrderBy(f => f.Name[ctx.UserLocale.LCID]).ToList();
                //需要取值的字段
                List<Field> bdSubHeadNeedFields = null;
                // 数据提取瘦身
                if (bindColList != null && !IsDevReportFullMode(ctx))
                {
                    // 非完整模式，按绑定列取字段
                    bdSubHeadNeedFields = DevReportUtils.GetNeedFieldByBindCols(bdSubHeadFields, businessinfo, tableName, bindColList);
                }
                else
                {
                    bdSubHeadNeedFields = DevReportUtils.GetNeedFields(bdSubHeadFields, businessinfo);
                }
                //取值
                if (!isEmptyBillData)
                {
                    foreach (var subHeandEntityField in bdSubHeadNeedFields)
                    {
                        // Only the first sub-head row of each object is read. FirstOrDefault
                        // yields null for an object without such a row, and that null is passed to
                        // GetFieldValue, so there is still one value per object.
                        var bdData = bdDatas.Select(d => DevReportUtils.GetEntityDatas(bdSubHeadEntity, d).FirstOrDefault()).ToList().Select(e =>
                        {
                            return DevReportUtils.GetFieldValue(subHeandEntityField, e);
                        }).ToList();
                        DevReportUtils.ParseField(ctx, subHeandEntityField, queryInfo, bdData, reader, columnDicts, dataDicts, fieldNameDicts, fieldColumnNameDicts);
                    }
                }
                else
                {
                    foreach (var field in bdSubHeadNeedFields)
                    {
                        DevReportUtils.ParseField(ctx, field, queryInfo, null, reader, columnDicts, dataDicts, fieldNameDicts, fieldColumnNameDicts);
                    }
                }
            }
            DataTable cTable = null;
            string subTableName = tableName;
            // A table is created once per table name. Any later reference to the same table,
            // within this bill or a later one, reuses it and only adds rows.
            if (!devData.ContainTable(subTableName))
            {
                cTable = new DataTable();
                cTable.TableName = subTableName;
                foreach (var col in columnDicts)
                {
                    cTable.Columns.Add(col.Key, col.Value);
                }
                // The key column is the DataTable primary key, so Rows.Add would throw on a
                // repeated key. The string comparison further down keeps repeats out.
                cTable.PrimaryKey = new DataColumn[] { cTable.Columns[bdPkFieldName] };
                AddTable(devData, cTable, bdMetadata);
                if (parent != null)
                {
                    // The relation links the parent column named by the field key to the base-data
                    // key column. It is added only when both columns exist.
                    var rName = string.Format("Rela_{0}", tableName).ToUpperInvariant();
                    var c = parent.Columns[bdField.Key];
                    var col = cTable.Columns[bdPkFieldName];
                    if (c != null && col != null)
                    {
                        // createConstraints is false, so no unique or foreign-key constraint is
                        // created. Child rows without a parent value, and parent values without a
                        // base-data row, are both accepted.
                        var rela = new DataRelation(rName, c, col, false);
                        // A DataRelation needs both tables to share a locale, so the child takes
                        // the parent's locale before the relation is added.
                        if (parent.Locale.LCID != cTable.Locale.LCID)
                        {
                            cTable.Locale = parent.Locale;
                        }
                        cTable.ParentRelations.Add(rela);
                    }
                }
            }
            else
            {
                // A reused table keeps its first schema. Columns registered this time but absent
                // from it are dropped by the Contains check below.
                cTable = devData.GetTable(subTableName);
            }
            if (!isEmptyBillData)
            {
                // pks is a lazy query over the table rows, so each Any call also sees rows added
                // earlier in this loop. Keys are compared as strings: a long 100 and the text
                // "100" count as the same object, and only the first is added.
                var pks = cTable.AsEnumerable().Select(r => r[bdPkFieldName]);
                int rowCount = bdDatas.Count;
                for (int i = 0; i < rowCount; i++)
                {
                    // The key list exists whenever bdDatas is not null, and it has one entry per
                    // object.
                    object pk = dataDicts[bdPkFieldName][i];
                    if (!pks.Any(v => v.ToString().Equals(pk.ToString())))
                    {
                        var row = cTable.NewRow();
                        foreach (var d in dataDicts)
                        {
                            if (cTable.Columns.Contains(d.Key))
                            {
                                // DataRow does not take null, so missing values become DBNull.
                                var val = d.Value[i] ?? DBNull.Value;
                                row[d.Key] = val;
                            }
                        }
                        cTable.Rows.Add(row);
                    }
                }
            }
            // The table itself is registered hidden with a NOTDISP_ prefix. The referencing
            // field's own caption is hidden and moved to the relation key. Each column gets a
            // caption under that relation path. Apart from that one hidden field, existing keys
            // are left as they are, so the first caption registered wins.
            if (dispNameDicts != null)
            {
                var bdFieldName = bdField.Name[ctx.UserLocale.LCID];
                if (!dispNameDicts.ContainsKey(subTableName))
                {
                    dispNameDicts.Add(subTableName, "NOTDISP_" + bdFieldName);
                }
                var bindingPath = DevReportUtils.GetEntityBindingPath(entity, busiInfo);
                // For example, binding path FBillHead and field FMaterialId give
                // FBillHead.FMaterialId; a caption Material there becomes NOTDISP_Material, and
                // FBillHead.Rela_T_X gets Material.
                var bindingFieldPath = bindingPath + "." + bdField.FieldName;
                string name = "";
                if (dispNameDicts.ContainsKey(bindingFieldPath))
                {
                    name = dispNameDicts[bindingFieldPath];
                    dispNameDicts[bindingFieldPath] = "NOTDISP_" + dispNameDicts[bindingFieldPath];
                }
                else
                {
                    name = bdFieldName;
                }
                var rName = string.Format("Rela_{0}", subTableName);
                var reName = bindingPath + "." + rName;
                if (!dispNameDicts.ContainsKey(reName))
                {
                    dispNameDicts.Add(reName, name);
                }
                // The caption comes from the localized name ParseField recorded, else from the
                // base-data field's own name, else the column is hidden under its column name.
                foreach (var field in fieldColumnNameDicts) //组合字段名  值字段
                {
                    string dispKey = reName + "." + field.Value;
                    if (!dispNameDicts.ContainsKey(dispKey))
                    {
                        if (fieldNameDicts.ContainsKey(field.Key))
                        {
                            dispNameDicts.Add(dispKey, fieldNameDicts[field.Key]);
                        }
                        else if (businessinfo.GetField(field.Key) != null)
                        {
                            dispNameDicts.Add(dispKey, businessinfo.GetField(field.Key).Name[ctx.UserLocale.LCID]);
                        }
                        else
                        {
                            dispNameDicts.Add(dispKey, "NOTDISP_" + field.Value);
                        }
                    }
                }

                // The base-data key column is labeled with the localized primary-key resource
                // text.
                string pkName = reName + "." + bdPkFieldName;
                if (!dispNameDicts.ContainsKey(pkName))
                {
                    dispNameDicts.Add(pkName, ResManager.LoadKDString("主键", "002002030021238", SubSystemType.W1));
                }
            }
            return cTable;
        }

        /// <summary>
        /// 设置图片
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="bi"></param>
        /// <param name="bdDatas"></param>
        /// <param name="bindCols"></param>
        protected void SetImage(Context ctx, BusinessInfo bi, List<DynamicObject> bdDatas, List<string> bindCols)
        {
            // Fills missing image values in the given objects in place, so table building later
            // reads the filled values. It acts only on IsBaseDataTypeControl forms whose create
            // and use organizations differ. For those, an empty image cell is copied from the
            // create-organization copy that has the same master id, at the same row index.
            if (bdDatas == null || bdDatas.Count == 0)
            {
                return;
            }
            Form form = bi.GetForm();
            if (!form.IsBaseDataTypeControl)    // 基础资料类型控件
            {
                return;
            }
            // Both the create- and use-organization fields must exist on the form, or there is
            // nothing to compare.
            Field orgField1 = bi.GetField(form.CreateOrgFieldKey);
            Field orgField2 = bi.GetField(form.UseOrgFieldKey);
            if (orgField1 == null || orgField2 == null)
            {
                return;
            }
            // The master id read through this property links each object to its
            // create-organization copy that is fetched below.
            Orm.Metadata.DataEntity.DynamicProperty property = form.MasterIdDynamicProperty;
            if (property == null)
            {
                return;
            }
            var imageFields = bi.GetFieldList().Where(f => f is ImageField).ToList();
            if (imageFields.Count == 0)
            {
                return;
            }
            var ids = new List<string>();
            List<ToSetImage> toSetImages = new List<ToSetImage>();
            // Read once here and reused for every object and field in the loops.
            bool isDevReportFullMode = IsDevReportFullMode(ctx);
            List<string> columnKeyList = new List<string>();
            // In slim mode, each binding column contributes its last dot segment; for example,
            // FBillHead.FImage gives FImage, which is then compared with image field keys.
            if (bindCols != null && !isDevReportFullMode)
            {
                foreach (var bindCol in bindCols)
                {
                    string[] strAry = bindCol.Split('.');
                    if (strAry.Length > 0)
                    {
                        columnKeyList.Add(strAry.Last());
                    }
                }
            }
            foreach (DynamicObject bd in bdDatas)
            {
                // The first row of each organization field's entity supplies that field's value.
                var orgRows1 = DevReportUtils.GetEntityDatas(orgField1.Entity, bd);
                var orgRows2 = DevReportUtils.GetEntityDatas(orgField2.Entity, bd);
                if (orgRows1 == null || orgRows2 == null || orgRows1.Count == 0 || orgRows2.Count == 0)
                {
                    continue;
                }
                var orgVal1 = DevReportUtils.GetFieldValue(orgField1, orgRows1[0]);
                var orgVal2 = DevReportUtils.GetFieldValue(orgField2, orgRows2[0]);
                if (orgVal1 == null || orgVal2 == null)
                {
                    continue;
                }
                var orgld1 = orgVal1 as DynamicObject;
                var orgld2 = orgVal2 as DynamicObject;
                // Objects whose create and use organization keys match as strings, such as 100 and
                // 100, are skipped. Only a pair like 100 and 200 goes on.
                if (orgld1 == null || orgld2 == null || Convert.ToString(orgld1[0]) == Convert.ToString(orgld2[0]))
                {
                    continue;
                }
                // An empty key list means no field is skipped. That happens in full mode, or when
                // bindCols is null or empty.
                foreach (var fld in imageFields)
                {
                    // 数据提取瘦身
                    if (!isDevReportFullMode && columnKeyList.Count > 0 && !columnKeyList.Any(f => f.EqualsIgnoreCase(fld.Key)))
                    {
                        // 非完整模式，未绑定列，图片字段不查询
                        continue;
                    }
                    var imageEntity = DevReportUtils.GetEntityDatas(fld.Entity, bd);
                    if (imageEntity == null || imageEntity.Count == 0)
                    {
                        continue;
                    }
                    for (int i = 0; i < imageEntity.Count; i++)
                    {
                        var ie = imageEntity[i];
                        var value = DevReportUtils.GetFieldValue(fld, ie);
                        // Only rows whose image value is null are collected. A row that already
                        // has a value keeps it.
                        if (value != null)
                        {
                            continue;
                        }
                        var pk = property.GetValue(bd);
                        if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(pk))
                        {
                            continue;
                        }
                        // ids may repeat the same master id once per collected row. It serves only
                        // as the fetch list below.
                        ids.Add(pk.ToString());
                        toSetImages.Add(new ToSetImage(bd, ie, i, fld));
                    }
                }
            }
            if (ids.Count == 0 || toSetImages.Count == 0)
            {
                return;
            }
            Dictionary<string, DynamicObject> createOrgBills = new Dictionary<string, DynamicObject>();
            var orgService = new OrganizationService();
            // One call fetches the create-organization objects for all collected ids.
            var bds = orgService.GetDataInCreateOrg(ctx, bi, ids.ToArray());
            foreach (var bd in bds)
            {
                var id = property.GetValue(bd);
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(id))
                {
                    continue;
                }
                // When several returned objects share an id, the first one is kept.
                if (!createOrgBills.ContainsKey(id.ToString()))
                {
                    createOrgBills.Add(id.ToString(), bd);
                }
            }
            foreach (var ig in toSetImages)
            {
                // The master id is read again from the owning object to find its
                // create-organization copy. Cells whose copy was not returned stay empty.
                string id = property.GetValue(ig.BillData).ToString();
                if (createOrgBills.ContainsKey(id))
                {
                    var imageEntity = DevReportUtils.GetEntityDatas(ig.ImageField.Entity, createOrgBills[id]);
                    // The value is copied only when the copy has a row at the same index; for
                    // example, row index 2 needs at least three rows. It is written directly into
                    // the original row object.
                    if (imageEntity.Count - 1 >= ig.RowIndex)
                    {
                        ig.ImageField.DynamicProperty.SetValue(ig.EntityData, DevReportUtils.GetFieldValue(ig.ImageField, imageEntity[ig.RowIndex]));
                    }
                }
            }
        }

        /// <summary>
        /// 处理实体数据
        /// </summary>
        /// <param name="devData"></param>
        /// <param name="parent"></param>
        /// <param name="entity"></param>
        /// <param name="metadata"></param>
        /// <param name="reader"></param>
        /// <param name="dataReader"></param>
        /// <param name="dispNameDicts"></param>
        /// <param name="ctx"></param>
        /// <param name="billData"></param>
        /// <param name="includeControlField"></param>
        /// <param name="bindColList">绑定字段列表</param>
        /// <returns></returns>
        private DataTable Do_Entity(AbstractDevData devData, DataTable parent, Entity entity, FormMetadata metadata, MetadataXmlReader reader, BusinessDataReader dataReader, Dictionary<string, string> dispNameDicts, Context ctx, DynamicObject billData, bool includeControlField = true, List<string> bindColList = null)
        {
            // Builds or reuses the table for one entity, adds one row per entity row of billData,
            // and registers captions. It then recurses into sub-entries and base-data lookups, and
            // returns the table so callers can relate children to it. The four maps play the same
            // roles as in Do_BaseData.
            var busiInfo = metadata.BusinessInfo;
            Dictionary<string, List<object>> dataDicts = new Dictionary<string, List<object>>(StringComparer.OrdinalIgnoreCase);
            Dictionary<string, Type> columnDicts = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
            Dictionary<string, string> fieldNameDicts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            Dictionary<string, string> fieldColumnNameDicts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            bool isEmptyBillData = billData == null;

            // These entity rows are only read inside the !isEmptyBillData branches below.
            List<DynamicObject> entityDatas = DevReportUtils.GetEntityDatas(entity, billData);//当前表体实体单据列表
            Type pkType = DevReportUtils.GetPKType(busiInfo.GetForm().PkFieldType);
            var pkFieldName = busiInfo.GetForm().PkFieldName;
            var masterIdCol = string.Empty;
            var subMasterIdCol = string.Empty;
            if (!columnDicts.ContainsKey(pkFieldName))
            {
                columnDicts.Add(pkFieldName, pkType);
            }
            if (!isEmptyBillData && !dataDicts.ContainsKey(pkFieldName))
            {
                // Every row gets the bill's key, so a bill with three entry rows gives three rows
                // that hold the same bill id.
                var idVals = entityDatas.Select(r => billData[0]).ToList();
                dataDicts.Add(pkFieldName, idVals);
            }
            // An entry whose own key name differs from the bill's key name gets an extra column
            // holding each row's first property. Its name is built from the entity key and entry
            // key name; for example, FEntity and FEntryID give FEntity_FEntryID before
            // GetColumnName.
            if (!(entity is HeadEntity) && !entity.EntryPkFieldName.EqualsIgnoreCase(pkFieldName))
            {
                //table's pk
                masterIdCol = DevReportUtils.GetColumnName(entity.Key + "_" + entity.EntryPkFieldName);
                if (!columnDicts.ContainsKey(masterIdCol))
                {
                    columnDicts.Add(masterIdCol, pkType);
                }
                if (!isEmptyBillData && !dataDicts.ContainsKey(masterIdCol))
                {
                    var idVals = entityDatas.Select(e => e[0]).ToList();
                    dataDicts.Add(masterIdCol, idVals);
                }
            }
            // Sub-entries also record the key of their parent entry row, read from the first
            // property of each row's Parent. The relation to the parent table uses that column.
            if (entity is SubEntryEntity)
            {
                var parentEntity = (entity as SubEntryEntity).ParentEntity;
                subMasterIdCol = DevReportUtils.GetColumnName(parentEntity.Key + "_" + parentEntity.EntryPkFieldName);
                if (!columnDicts.ContainsKey(subMasterIdCol))
                {
                    columnDicts.Add(subMasterIdCol, pkType);
                }
                if (!isEmptyBillData && !dataDicts.ContainsKey(subMasterIdCol))
                {
                    var idVals = entityDatas.Select(e => ((DynamicObject)e.Parent)[0]).ToList();
                    dataDicts.Add(subMasterIdCol, idVals);
                }
            }
            // Base-data fields stay in this list. The fs list further down picks them out for
            // Do_BaseData, and fields without a FieldName are kept when they are base-property
            // fields.
            var fields = entity.Fields.Where(f =>
                (!string.IsNullOrEmpty(f.FieldName) || f is BasePropertyField)
                && !(f.ElementType == ElementType.ELEMENT_REFFIELD)
                ).OrderBy(f => f.Name[ctx.UserLocale.LCID]).ToList();
            List<Field> needEntityFields = DevReportUtils.GetNeedFields(fields, busiInfo);
            QueryInfo queryInfo = busiInfo.GetQueryInfo();
            foreach (var entityField in needEntityFields)
            {
                // Fields hidden for the standard edition get no column and no caption.
                if (!MetadataUtil.IsVisible4StandardEdition(entityField, ctx))
                {
                    continue;
                }
                // In slim mode with binding columns, an image file server field is read only when
                // some binding column ends in a dot plus its key; for example, FEntity.FImage
                // matches key FImage.
                if (!isEmptyBillData)
                {
                    // 数据提取瘦身
                    if (!IsDevReportFullMode(ctx) && bindColList != null && DevReportUtils.IsImageFileServerField(entityField) &&
                        !bindColList.Any(f => f.EndsWith(string.Format(".{0}", entityField.Key), StringComparison.OrdinalIgnoreCase)))
                    {
                        // 非完整模式，非绑定列的图片字段不查询
                        continue;
                    }
                    var bdData = entityDatas.Select(e =>
                    {
                        return DevReportUtils.GetFieldValue(entityField, e);
                    }).ToList();
                    DevReportUtils.ParseField(ctx, entityField, queryInfo, bdData, reader, columnDicts, dataDicts, fieldNameDicts, fieldColumnNameDicts);
                }
                else
                {
                    DevReportUtils.ParseField(ctx, entityField, queryInfo, null, reader, columnDicts, dataDicts, fieldNameDicts, fieldColumnNameDicts);
                }
            }
            // Control fields of the listed fields are added once each, unless they are already
            // among the needed fields. Their per-row values come from GetControlFieldData.
            if (includeControlField)
            {
                var ctrlFields = fields
                    .Where(f => f.ControlField != null && !needEntityFields.Contains(f.ControlField))
                    .Select(f => f.ControlField)
                    .Distinct().ToList();
                foreach (var ctrlField in ctrlFields)
                {
                    if (!MetadataUtil.IsVisible4StandardEdition(ctrlField, ctx))
                    {
                        continue;
                    }
                    if (!isEmptyBillData)
                    {
                        // 数据提取瘦身
                        if (!IsDevReportFullMode(ctx) && bindColList != null && DevReportUtils.IsImageFileServerField(ctrlField) &&
                            !bindColList.Any(f => f.EndsWith(string.Format(".{0}", ctrlField.Key), StringComparison.OrdinalIgnoreCase)))
                        {
                            // 非完整模式，非绑定列的图片字段不查询
                            continue;
                        }

                        var ctrlData = entityDatas.Select(e =>
                        {
                            return DevReportUtils.GetControlFieldData(ctrlField, busiInfo, entity, e, billData);
                        }).ToList();
                        DevReportUtils.ParseField(ctx, ctrlField, queryInfo, ctrlData, reader, columnDicts, dataDicts, fieldNameDicts, fieldColumnNameDicts);
                    }
                    else
                    {
                        DevReportUtils.ParseField(ctx, ctrlField, queryInfo, null, reader, columnDicts, dataDicts, fieldNameDicts, fieldColumnNameDicts);
                    }
                }
            }
            // The sequence column name is the entity key plus the sequence key; for example,
            // FEntity with no SeqFieldKey gives FEntity_FSeq. It is added as int only when the
            // query info knows that select field. Otherwise seqName is cleared, so no sequence
            // caption is written.
            var seqName = string.Format("{0}_{1}", entity.Key, ObjectUtils.IsNullOrEmptyOrWhiteSpace(entity.SeqFieldKey) ? "FSeq" : entity.SeqFieldKey);
            if (queryInfo.GetSelectField(seqName) != null)
            {
                if (!columnDicts.ContainsKey(seqName))
                {
                    columnDicts.Add(seqName, typeof(int));
                }
                if (!isEmptyBillData && !dataDicts.ContainsKey(seqName))
                {
                    var idVals = entityDatas.Select(e => entity.SeqDynamicProperty.GetValue(e)).ToList();
                    dataDicts.Add(seqName, idVals);
                }
            }
            else
            {
                seqName = string.Empty;
            }
            DataTable cTable = null;
            string subTableName = entity.TableName;
            // The first call for a table name fixes its schema, and later bills reuse it.
            if (!devData.ContainTable(subTableName))
            {
                cTable = new DataTable();
                cTable.TableName = subTableName;
                foreach (var col in columnDicts)
                {
                    cTable.Columns.Add(col.Key, col.Value);
                }
                // The primary key is the bill key for the head and for entries whose key name
                // equals it. Otherwise it is the entry key column built above.
                string pkColumn = pkFieldName;
                if (!(entity is HeadEntity) && !entity.EntryPkFieldName.EqualsIgnoreCase(pkFieldName) && !string.IsNullOrEmpty(masterIdCol))
                {
                    // 若是子表，有分录主键且分录主键不是FID，则用分录主键做DataTable的主键
                    pkColumn = masterIdCol;
                }
                cTable.PrimaryKey = new DataColumn[] { cTable.Columns[pkColumn] };
                AddTable(devData, cTable, metadata);
                if (parent != null)
                {
                    // The parent's first primary-key column links to this table's bill key column.
                    // For sub-entries it links to the parent entry key column when that column is
                    // present. The relation is named R_ plus the table name and creates no
                    // constraints.
                    var pkCol = parent.Columns[parent.PrimaryKey[0].ColumnName];
                    string fkCol = pkFieldName;
                    if (entity is SubEntryEntity && cTable.Columns.Contains(subMasterIdCol))
                    {
                        fkCol = subMasterIdCol;
                    }
                    var fkCol2 = cTable.Columns[fkCol];
                    if (pkCol != null && fkCol2 != null)
                    {
                        string name = string.Format("R_{0}", entity.TableName);
                        var rela = new DataRelation(name, pkCol, fkCol2, false);
                        // Same locale alignment as for base-data tables, which DataRelation needs.
                        if (parent.Locale.LCID != cTable.Locale.LCID)
                        {
                            cTable.Locale = parent.Locale;
                        }
                        cTable.ParentRelations.Add(rela);
                    }
                }
            }
            else
            {
                cTable = devData.GetTable(subTableName);
            }
            // Every entity row becomes a new table row. There is no existing-key check here,
            // unlike for base-data tables.
            if (!isEmptyBillData)
            {
                int rowCount = entityDatas.Count;
                for (int i = 0; i < rowCount; i++)
                {
                    var row = cTable.NewRow();
                    foreach (var d in dataDicts)
                    {
                        if (cTable.Columns.Contains(d.Key))
                        {
                            var val = d.Value[i] ?? DBNull.Value;
                            row[d.Key] = val;
                        }
                    }
                    cTable.Rows.Add(row);
                }
            }
            // The head is captioned with its entity name, and other entities with the form name
            // and entity name joined by an underscore, such as Order_Details. Key, sequence and
            // entry key columns get resource labels, and a sub-entry's parent key column is
            // hidden.
            if (dispNameDicts != null)
            {
                string name = busiInfo.GetForm().Name[ctx.UserLocale.LCID];
                if (entity is HeadEntity)
                {
                    name = entity.Name[ctx.UserLocale.LCID];
                }
                else
                {
                    name = name + "_" + entity.Name[ctx.UserLocale.LCID];
                }
                string bindingPath = DevReportUtils.GetEntityBindingPath(entity, busiInfo);
                if (!dispNameDicts.ContainsKey(bindingPath))
                {
                    dispNameDicts.Add(bindingPath, name);
                }
                // When the binding path differs from the table name, the table name is registered
                // as well, hidden.
                if (!StringUtils.EqualsIgnoreCase(bindingPath, cTable.TableName))
                {
                    if (!dispNameDicts.ContainsKey(cTable.TableName))
                    {
                        dispNameDicts.Add(cTable.TableName, "NOTDISP_" + entity.Name[ctx.UserLocale.LCID]);
                    }
                }
                var masterIdName = bindingPath + "." + pkFieldName;
                if (!dispNameDicts.ContainsKey(masterIdName))
                {
                    dispNameDicts.Add(masterIdName, ResManager.LoadKDString("主键", "002002030021238", SubSystemType.W1));
                }
                if (!string.IsNullOrEmpty(seqName))
                {
                    var seqKey = bindingPath + "." + seqName;
                    if (!dispNameDicts.ContainsKey(seqKey))
                    {
                        dispNameDicts.Add(seqKey, ResManager.LoadKDString("序号", "002002030026728", SubSystemType.W1));
                    }
                }
                if (!string.IsNullOrEmpty(masterIdCol))
                {
                    var masterIdKey = bindingPath + "." + masterIdCol;
                    if (!dispNameDicts.ContainsKey(masterIdKey))
                    {
                        dispNameDicts.Add(masterIdKey, ResManager.LoadKDString("分录主键", "002002030021239", SubSystemType.W1));
                    }
                }
                if (entity is SubEntryEntity)
                {
                    var otherId = bindingPath + "." + subMasterIdCol;
                    if (!dispNameDicts.ContainsKey(otherId))
                    {
                        dispNameDicts.Add(otherId, "NOTDISP_" + subMasterIdCol);
                    }
                }

                // 列名对应于字段名，配备相应的本地化字段名
                foreach (var field in fieldColumnNameDicts)
                {
                    // Each column's caption key is the binding path plus the column name. A key
                    // that already exists is left untouched.
                    string dispKey = bindingPath + "." + field.Value;
                    if (!dispNameDicts.ContainsKey(dispKey))
                    {
                        if (fieldNameDicts.ContainsKey(field.Key))
                        {
                            dispNameDicts.Add(dispKey, fieldNameDicts[field.Key]);
                        }
                        else
                        {
                            var fld = busiInfo.GetField(field.Key);
                            if (fld != null)
                            {
                                dispNameDicts.Add(dispKey, busiInfo.GetField(field.Key).Name[ctx.UserLocale.LCID]);
                            }
                            else if (field.Key.IndexOf('.') != -1)
                            {
                                //处理二次路径扩展的情况
                                string sourceFieldKey = field.Key.Split('.')[0];
                                // A two-part key such as FItemClass.FNumber belongs to an
                                // item-class field. Its number or name property is captioned with
                                // the field name plus a localized code or name suffix, and the
                                // field's own column is then hidden. Two-part keys of other fields
                                // get no caption.
                                string subFieldKey = field.Key.Split('.')[1];
                                var oField = busiInfo.GetField(sourceFieldKey);
                                if (oField is ItemClassField)
                                {
                                    var itemClassField = (ItemClassField)oField;
                                    if (StringUtils.EqualsIgnoreCase(subFieldKey, itemClassField.NumberProperty.Key))
                                    {
                                        dispNameDicts.Add(dispKey, string.Format("{0}_{1}", oField.Name[ctx.UserLocale.LCID], ResManager.LoadKDString("编码", "002002030018088", SubSystemType.W1)));
                                    }
                                    else if (StringUtils.EqualsIgnoreCase(subFieldKey, itemClassField.NameProperty.Key))
                                    {
                                        dispNameDicts.Add(dispKey, string.Format("{0}_{1}", oField.Name[ctx.UserLocale.LCID], ResManager.LoadKDString("名称", "002002030022981", SubSystemType.W1)));
                                    }
                                    //处理外键
                                    if (fieldColumnNameDicts.ContainsKey(sourceFieldKey))
                                    {
                                        string fid = bindingPath + "." + fieldColumnNameDicts[sourceFieldKey];
                                        // The StartsWith check stops the prefix from being added
                                        // twice when both sub-keys of the same field pass through
                                        // here.
                                        if (dispNameDicts.ContainsKey(fid) && !dispNameDicts[fid].StartsWith("NOTDISP_"))
                                        {
                                            dispNameDicts[fid] = "NOTDISP_" + dispNameDicts[fid];
                                        }
                                    }
                                }
                            }
                            else
                            {
                                dispNameDicts.Add(dispKey, "NOTDISP_" + field.Value);
                            }
                        }
                    }
                }
            }
            // Sub-entries whose parent key equals this entity's key recurse with this table as
            // their parent. They are therefore built before this entity's base-data tables.
            var subEntitys = metadata.BusinessInfo.Entrys
                .Select(o => o as SubEntryEntity)
                .Where(o => o != null && StringUtils.EqualsIgnoreCase(entity.Key, o.ParentEntityKey)
                && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(o.TableName)
                && !(o.EntityType == EntityType.EntityTypeExtra)).ToList();
            foreach (var subEntity in subEntitys)
            {
                Do_Entity(devData, cTable, subEntity, metadata, reader, dataReader, dispNameDicts, ctx, billData, includeControlField, bindColList);
            }
            List<Field> fs = null;
            if (includeControlField)
            {
                // fs decides which base-data fields get their own tables. With
                // includeControlField, control fields are included as well.
                fs = DevReportUtils.GetNeedFieldsIncludeControlField(fields, busiInfo);
            }
            else
            {
                fs = DevReportUtils.GetNeedFields(fields, busiInfo);
            }
            // Only lookups with a lookup object and of table or view type are expanded into
            // tables.
            var baseDataFields = fs.Select(f => f as BaseDataField).Where(f => f != null && f.LookUpObject != null && (f.LookUpType == LookUpType.TableLookUp || f.LookUpType == LookUpType.ViewLookUp)).ToList();
            foreach (var bdField in baseDataFields)
            {
                if (!MetadataUtil.IsVisible4StandardEdition(bdField, ctx))
                {
                    continue;
                }

                if (!isEmptyBillData)
                {
                    // Referenced objects are reloaded in full by their keys and made distinct by
                    // key string before SetImage. Each base-data object is therefore handled once
                    // in this call.
                    var bd = DevReportUtils.GetBdDatas(bdField, billData);    // 取出基础资料对象
                    List<DynamicObject> imageBillDatas = null;
                    if (bd != null && bd.Count > 0)
                    {
                        // 处理图片解析附件的情况，取得对应的创建组织主业务对象
                        var bdFormId = bdField.LookUpObject.FormId;
                        var bdMetadata = reader.Load(bdFormId) as FormMetadata;
                        var businessinfo = bdMetadata.BusinessInfo;
                        var bdIds = bd.Select(d => d[0]).ToList();
                        var bds = DevReportUtils.GetFullBdDatas(bdIds, dataReader, businessinfo);
                        imageBillDatas = bds.Where(d => d != null).DistinctBy(d => d[0].ToString()).ToList();
                        SetImage(ctx, businessinfo, imageBillDatas, bindColList);
                    }
                    // imageBillDatas stays null when the field holds no objects. Do_BaseData then
                    // takes its schema-only path and adds no rows.
                    Do_BaseData(devData, cTable, bdField, entity, reader, ctx, dispNameDicts, metadata, imageBillDatas, bindColList);
                }
                else
                {
                    Do_BaseData(devData, cTable, bdField, entity, reader, ctx, dispNameDicts, metadata, null, bindColList);
                }
            }
            return cTable;
        }

        /// <summary>
        /// Registers the table in the wrapper together with the form metadata it came from.
        /// </summary>
        private void AddTable(AbstractDevData devData, DataTable table, FormMetadata metadata)
        {
            var info = new DevResultTableInfo
            {
                TableName = table.TableName,
                Metadata = metadata
            };
            devData.AddTable(table, info);
        }

        /// <summary>
        /// Records one empty image cell for SetImage: the owning object, so its master id can be
        /// read again; the row object to write into; the row index, to find the matching row in the
        /// create-organization copy; and the image field.
        /// </summary>
        private class ToSetImage
        {
            public DynamicObject BillData { get; set; }
            public DynamicObject EntityData { get; set; }
            public int RowIndex { get; set; }
            public Field ImageField { get; set; }

            public ToSetImage(DynamicObject billData, DynamicObject entityData, int rowIndex, Field imageField)
            {
                this.BillData = billData;
                this.EntityData = entityData;
                this.RowIndex = rowIndex;
                this.ImageField = imageField;
            }
        }
    }
}
