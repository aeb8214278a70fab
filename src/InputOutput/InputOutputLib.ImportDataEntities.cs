/*
 * Builds the column layout of a single DataTable that serves as an import template for a business
 * form, with a parallel method for export columns. BuildImportDataSetNew visits the form's
 * entities in a fixed order: the head, then tree entries, then ordinary entries ordered by Seq,
 * each followed by its sub-entries and their sub-entries. Each entity goes to
 * AddEntityToImportData, which picks fields through ImportDataFieldFilter and adds one or more
 * columns per field. Before an entity's own columns, AddExtColToImportDataDt adds its marker
 * columns. A split counter passed by ref is shared by every entity of one build, and
 * BuildImportDataSetNew also stores the form's first layout in the instance field _layOutInfo.
 */
using Kingdee.BOS;
using Kingdee.BOS.App.EnvironmentDetect;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.DataEntity;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
 
 
namespace Kingdee.BOS.App.Core.InputOutput
{
    public partial class InputOutputLib : IInOutDataService
    {
        #region 基础数据

        /// <summary>
        /// 向要导入的datatable中添加扩展字段(对于分录列，扩展序号字段)
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="entity"></param>
        /// <param name="splitNum"></param>
        /// <param name="businessInfo"></param>
        private void AddExtColToImportDataDt(ref DataTable dt, Entity entity, int splitNum, BusinessInfo businessInfo)
        {
            // The head's key column is named from the first entity in Entrys, not from the entity
            // passed in, so the head always gets the same column name for a given form.
            string formId = businessInfo.GetForm().Id;
            string projectValueKey = InputOutputHelper.GetEntityColName(formId, businessInfo.Entrys[0]);

            if (entity.ElementType == MetaDataType.Head)
            {
                dt.Columns.Add(projectValueKey);
            }
            else if (entity.ElementType == MetaDataType.EntryEntity)
            {
                // Each non-head entity of the listed kinds gets a "*Split*N" separator column and
                // then a column named by its key. N comes from the shared counter, so separators
                // stay distinct across entities. Element types not listed here get no marker
                // columns.
                dt.Columns.Add(string.Format("*Split*{0}", splitNum));
                dt.Columns.Add(entity.Key);
            }
            else if (entity.ElementType == MetaDataType.SubEntryEntity)
            {
                dt.Columns.Add(string.Format("*Split*{0}", splitNum));
                dt.Columns.Add(entity.Key);
            }
            else if (entity.ElementType == MetaDataType.TreeEntryEntity)
            {
                dt.Columns.Add(string.Format("*Split*{0}", splitNum));
                dt.Columns.Add(entity.Key);
            }
            else if (entity.ElementType == MetaDataType.SubReportEntity)
            {
                dt.Columns.Add(string.Format("*Split*{0}", splitNum));
                dt.Columns.Add(entity.Key);
            }
            else if (entity.ElementType == MetaDataType.LeaveWordEntity)
            {
                dt.Columns.Add(string.Format("*Split*{0}", splitNum));
                dt.Columns.Add(entity.Key);
            }
            else if (entity.ElementType == MetaDataType.OptionEntryEntity)
            {
                dt.Columns.Add(string.Format("*Split*{0}", splitNum));
                dt.Columns.Add(entity.Key);
            }
            else if (entity.ElementType == MetaDataType.HistoryEntity)
            {
                dt.Columns.Add(string.Format("*Split*{0}", splitNum));
                dt.Columns.Add(entity.Key);
            }
        }

        /// <summary>
        /// 导入模板数据集构建
        /// </summary>
        /// <param name="businessInfo"></param>
        /// <param name="ctx"></param>
        /// <returns></returns>
        private DataSet BuildImportDataSetNew(BusinessInfo businessInfo, Context ctx)
        {
            #region 变量定义
            // 数据集
            DataSet result = new DataSet();
            // The set holds one unnamed table. Every entity adds its columns to this same table,
            // so head and entries end up side by side on one sheet.
            result.Tables.Add();
            IMetaDataService metaService = ServiceHelper.GetService<IMetaDataService>(); // 元数据服务
            string formId = businessInfo.GetForm().Id; //单据标识
            string formName = businessInfo.GetForm().Name.ToString();//单据名称
            OrgField mainOrg = GetMainOrg(businessInfo); //主业务组织
            FormMetadata form = metaService.Load(ctx, formId, true) as FormMetadata; // 单据元数据
            var _layOutInfo = form.LayoutInfos[0];  //单据布局信息
            // Assigning the instance field keeps this layout on the object after the call returns.
            this._layOutInfo = _layOutInfo;
            string formColName = InputOutputHelper.GetEntityColName(formId, businessInfo.Entrys[0]);
            #endregion

            // 判断是否是用户自定义模板
            bool isUserConfig = false;
            JSONObject jsUserConfigData = null;
            // A non-empty user configuration switches field selection from each field's import
            // flag to the keys present in this JSON object.
            object actObj = InputOutputHelper.GetUserConfigData(ctx, formId);
            if (!ObjectUtils.IsNullOrEmpty(actObj))
            {
                isUserConfig = true;
                jsUserConfigData = (JSONObject)actObj;
            }

            //分录分割序列,用于区分多个分录
            int splitNum = 0;


            // 最终用于导入数据的表名
            DataTable dt = result.Tables[0];
            // The head goes first, so its marker column and fields lead the table and the head
            // takes split number 1.
            Entity headEntry = businessInfo.Entrys.Where(p => p.ElementType == MetaDataType.Head).FirstOrDefault();
            AddEntityToImportData(ref dt, headEntry, businessInfo, ctx, mainOrg, isUserConfig, jsUserConfigData, ref splitNum);
            // The sheet name is built as form name, "#", head table name, and then passed through
            // TableNameToSheetName. It is set after the head's columns are added.
            dt.TableName = TableNameToSheetName(string.Format("{0}#{1}", formName, InputOutputHelper.GetTableName(headEntry)));

            // Tree entries come right after the head, before any ordinary entry.
            List<Entity> treeEntry = businessInfo.Entrys.Where(p => p.ElementType == MetaDataType.TreeEntryEntity).ToList();

            if (treeEntry != null && treeEntry.Count > 0)
            {
                treeEntry.ForEach(y =>
                {
                    AddEntityToImportData(ref dt, y, businessInfo, ctx, mainOrg, isUserConfig, jsUserConfigData, ref splitNum);

                });

            }
            //优化以：处理一般的单据体，子单据体，子报表等情况
            List<Entity> eentries = businessInfo.Entrys.Where(x => x is EntryEntity && !(x is SubEntryEntity) && x.EntityType != MdEntityType.BILLVIEWENTRYENTITYTYPEID).OrderBy(x => x.Seq).ToList();
            // Sub-entries and bill-view entries are left out here. Sub-entries are added under
            // their parent below, so each parent's columns are directly followed by its children's
            // columns.
            if (eentries != null && eentries.Count() > 0)
            {

                #region MyRegion

                eentries.ForEach(
                 x =>
                 {
                     // After each entry, its direct sub-entries are found by matching
                     // ParentEntity.EntryName, then their own sub-entries. Levels deeper than that
                     // are not visited by this method, and bill-view entity types are skipped at
                     // every level.
                     AddEntityToImportData(ref dt, x, businessInfo, ctx, mainOrg, isUserConfig, jsUserConfigData, ref splitNum);
                     //获取当前单据体上引用的子单据体
                     List<Entity> subEntries = businessInfo.Entrys.Where(y => y is SubEntryEntity && ((SubEntryEntity)y).ParentEntity.EntryName == x.EntryName && y.EntityType != MdEntityType.BILLVIEWENTRYENTITYTYPEID).ToList();
                     if (subEntries != null && subEntries.Count() > 0)
                     {
                         subEntries.ForEach(z =>
                         {
                             AddEntityToImportData(ref dt, z, businessInfo, ctx, mainOrg, isUserConfig, jsUserConfigData, ref splitNum);
                             //获取当前单据体上引用的子单据体
                             List<Entity> nestedSubEntries = businessInfo.Entrys.Where(y => y is SubEntryEntity && ((SubEntryEntity)y).ParentEntity.EntryName == z.EntryName && y.EntityType != MdEntityType.BILLVIEWENTRYENTITYTYPEID).ToList();
                             if (nestedSubEntries != null && nestedSubEntries.Count() > 0)
                             {
                                 nestedSubEntries.ForEach(sz =>
                                 {
                                     AddEntityToImportData(ref dt, sz, businessInfo, ctx, mainOrg, isUserConfig, jsUserConfigData, ref splitNum);
                                 });

                             }
                         });

                     }

                 });
                #endregion
            }

            return result;
        }

        /// <summary>
        /// Adds one entity's marker columns and field columns to the shared table. Column names
        /// must be unique within a DataTable, because Columns.Add throws DuplicateNameException on
        /// a name that is already present.
        /// </summary>
        private void AddEntityToImportData(ref DataTable dt, Entity entity, BusinessInfo businessInfo, Context ctx, OrgField mainOrg, bool isUserConfig, JSONObject jsUserConfigData, ref int splitNum)
        {
            List<Field> entityFields = new List<Field>();
            // The counter rises before the empty check, so a skipped entity still uses a number.
            // For example, if the head takes 1 and the first entry has no fields, that entry uses
            // 2 and the next entry's separator is "*Split*3".
            splitNum++;
            entityFields = ImportDataFieldFilter(ctx, entity, mainOrg, isUserConfig, jsUserConfigData);
            // A head entity is kept even with no fields, so its key column is always present.
            if (entityFields.Count() == 0 && !(entity is HeadEntity))
            {
                return;
            }
            AddExtColToImportDataDt(ref dt, entity, splitNum, businessInfo);
            foreach (var field in entityFields)
            {
                // The main organization field is added without asking CanImportField. All other
                // fields must pass it.
                if (field == mainOrg || (CanImportField(businessInfo, field)))
                {
                    if (field is MultiLangTextField)
                    {
                        // One column per language in use, named Key#languageId. With two languages
                        // in ctx.UseLanguageIds, a field gets two columns.
                        foreach (int langid in ctx.UseLanguageIds)
                        {
                            dt.Columns.Add(string.Format("{0}#{1}", field.Key, langid));
                        }
                    }
                    else if (field is LargeTextField)
                    {
                        dt.Columns.Add(field.Key);
                        dt.Columns.Add(field.Key + "#Tag");
                    }
                    else if (field is LotField || field is BaseDataTextField)
                    {
                        dt.Columns.Add(field.Key);
                        dt.Columns.Add(string.Format("{0}#{1}", field.Key, "Text"));
                    }
                    else if (field is BaseDataField || field is BillTypeField)
                    {
                        dt.Columns.Add(field.Key);
                        dt.Columns.Add(string.Format("{0}#{1}", field.Key, "Name"));
                    }
                    else if (field is RelatedFlexGroupField)
                    {
                        // Flex group fields get their columns from AddFlexFildColumn rather than a
                        // single key column.
                        AddFlexFildColumn(dt, field);
                    }
                    else
                    {
                        dt.Columns.Add(field.Key);
                    }
                }

            }
        }
        #region 导出数据集构建
        /// <summary>
        /// 构建导出数据集
        /// </summary>
        /// <param name="businessInfo"></param>
        /// <param name="ctx"></param>
        private void AddEntityToExportData(ref DataTable dt, Entity entity, BusinessInfo businessInfo, Context ctx, ref int splitNum)
        {
            List<Field> entityFields = new List<Field>();
            splitNum++;
            // Export candidates are fields allowed by the export template control and not excluded
            // by NotExportField, ordered by Tabindex. The split counter again advances before the
            // empty check.
            entityFields = (from p in entity.Fields where p.IsExportFieldTemplateControl()  && !InputOutputHelper.NotExportField(p) orderby p.Tabindex select p).ToList();
            if (entityFields.Count() == 0 && !(entity is HeadEntity))
            {
                return;
            }
            AddExtColToImportDataDt(ref dt, entity, splitNum, businessInfo);
            foreach (var field in entityFields)
            {
                    // Unlike the import path, the edition-visibility check and CanExportField are
                    // both applied here per field. There is no per-language branch, so a
                    // multi-language field follows whichever later branch its type matches.
                    if (MetadataUtil.IsVisible4StandardEdition(field, ctx) && CanExportField(businessInfo, field))
                    {
                        if (field is LotField || field is BaseDataTextField)
                        {
                            dt.Columns.Add(field.Key);
                            dt.Columns.Add(string.Format("{0}#{1}", field.Key, "Text"));
                        }
                        else if (field is BaseDataField || field is BillTypeField)
                        {
                            dt.Columns.Add(field.Key);
                            dt.Columns.Add(string.Format("{0}#{1}", field.Key, "Name"));
                        }
                        else if (field is LargeTextField)
                        {
                            dt.Columns.Add(field.Key);
                            dt.Columns.Add(string.Format("{0}#{1}", field.Key, "Tag"));
                        }
                        else if (field is RelatedFlexGroupField)
                        {
                            AddFlexFildColumn(dt, field);
                        }
                        else
                        {
                            dt.Columns.Add(field.Key);
                        }
                    }
            }
        }
        /// <summary>
        /// Returns the fields an entity contributes to the import template, in Tabindex order.
        /// </summary>
        private List<Field> ImportDataFieldFilter(Context ctx, Entity entity, OrgField mainOrg, bool isUserConfig, JSONObject jsUserConfigData)
        {
            List<Field> entityFields = new List<Field>();
            List<Field> fields = new List<Field>();
            fields.AddRange(entity.Fields);
            // The main organization field is added to the entity it belongs to if that entity's
            // field list lacks it. This lets it reach the template even when the entity does not
            // list it.
            if (mainOrg != null && entity.Key == ((Field)mainOrg).Entity.Key && !fields.Contains(mainOrg))
            {
                fields.Add(mainOrg);
            }
            // 对fields做排序，按照tabindex由小到大排序
            fields.Sort((Field x, Field y) => x.Tabindex.CompareTo(y.Tabindex));
            // 根据模版类型使用不同的字段筛选方法
            if (isUserConfig)
            {
                // The main organization field passes either filter regardless of the configuration
                // or its import flag.
                entityFields = fields.Where(p => p == mainOrg || jsUserConfigData.ContainsKey(p.Key)).ToList();
            }
            else
            {
                entityFields = fields.Where(p => p == mainOrg || p.IsImportFieldControl()).ToList();
            }

            //排除非标版不可见字段
            entityFields = entityFields.Where(f => MetadataUtil.IsVisible4StandardEdition(f, ctx)).ToList();
            return entityFields;
        }
        #endregion

        /// <summary>
        /// 为导入模板纠正数据
        /// </summary>
        /// <param name="dataSet"></param>
        /// <param name="businessInfo"></param>
        /// <param name="collection"></param>
        /// <param name="ctx"></param>
        private void FinishingImportTemplateData(ref DataSet dataSet, BusinessInfo businessInfo, DynamicObject[] collection, Context ctx, bool isControl = true)
        {

        }
    }
    #endregion


}
