/*
 * Builds empty DataSet schemas that describe a business form's entities as columns, for exporting
 * and importing its data. Both builders load the form metadata, keep its first layout in the
 * shared _layOutInfo field, and walk the form's entities in a fixed order. BuildDataSet hands the
 * head, the description units, the entry entities and two levels of sub-entries to
 * AddEntityToExportData, all into one table, with a split counter shared across the calls.
 * BuildImportDataSet picks the fields per entity from user configuration or import settings and
 * writes the columns itself. AddExtendColumnToFields gives the leading key columns for an entity
 * as Field objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Util;
namespace Kingdee.BOS.App.Core.InputOutput
{
    public partial class InputOutputLib : IInOutDataService
    {
        #region 构建表结构
        /// <summary>
        /// 通过业务对象创建表结构
        /// </summary>
        /// <param name="businessInfo">业务信息</param>
        /// <param name="ctx">上下文</param>
        /// <param name="isnew">是否新单据(新建单据/复制单据)</param>
        /// <returns>以业务对象创建出来的表结构</returns>
        private DataSet BuildDataSet(BusinessInfo businessInfo, Context ctx, bool isnew)
        {
            DataSet ds = new DataSet();
            // Only one table is created here, and every entity below writes into it, so the export
            // schema is a single sheet. It is renamed once the head has been added.
            ds.Tables.Add();
            IMetaDataService metaService = ServiceHelper.GetService<IMetaDataService>();
            string strFormId = businessInfo.GetForm().Id;
            // The cast uses "as", so metadata that is not a FormMetadata leaves meta null, and
            // reading LayoutInfos on the next line then throws.
            FormMetadata meta = metaService.Load(ctx, strFormId, true) as FormMetadata;
            string _strSheetName = businessInfo.GetForm().Name.ToString();
            //组件布局信息
            var layOutInfo = meta.LayoutInfos[0] as LayoutInfo;
            // The layout is stored on the instance, so each build overwrites it and later calls on
            // the same object see the last form loaded.
            _layOutInfo = layOutInfo;

            //单据头列
            var entityColName = InputOutputHelper.GetEntityColName(strFormId, businessInfo.Entrys[0]);
            //单据头单元输出
            int splitNum = 0;
            System.Data.DataTable dt = ds.Tables[0];
            var rootEntry = businessInfo.Entrys.Where(p => p.ElementType == MetaDataType.Head).FirstOrDefault();
            AddEntityToExportData(ref dt, rootEntry, businessInfo, ctx, ref splitNum);
            // The sheet name joins the form name and the head's table name with '#', for example
            // "Order#T_HEAD", before TableNameToSheetName is applied.
            dt.TableName = TableNameToSheetName(string.Format($"{_strSheetName}#{InputOutputHelper.GetTableName(rootEntry)}"));
            //描述单元
            var descriptionEntrys = businessInfo.Entrys.Where(p => p.ElementType == 38).ToList();
            if (descriptionEntrys != null && descriptionEntrys.Count > 0)
            {
                descriptionEntrys.ForEach(y => AddEntityToExportData(ref dt, y, businessInfo, ctx, ref splitNum));
            }
            //表体
            var entity = businessInfo.Entrys.Where(x => x is EntryEntity && !(x is SubEntryEntity) && x.EntityType != EntityType.Special).ToList();
            // ToList never returns null, so in practice this returns early when the form has no
            // entry entities, leaving only the head and description columns.
            if (entity == null || entity.Count() <= 0)
            {
                return ds;
            }
            // Each entry is followed right away by its own sub-entries, and each sub-entry by its
            // children, so the columns stay grouped by hierarchy. Anything nested below the second
            // level is not added.
            entity.ForEach(x =>
            {
                AddEntityToExportData(ref dt, x, businessInfo, ctx, ref splitNum);
                // Children are matched to a parent by comparing ParentEntity.EntryName with the
                // parent's EntryName.
                var subEntities = businessInfo.Entrys.Where(y => y is SubEntryEntity &&
                                               (y as SubEntryEntity).ParentEntity.EntryName ==
                                               x.EntryName && y.EntityType != EntityType.Special).ToList();
                if (subEntities != null && subEntities.Count() > 0)
                {
                    subEntities.ForEach(z =>
                    {
                        AddEntityToExportData(ref dt, z, businessInfo, ctx, ref splitNum);
                        var nestedSubEntities = businessInfo.Entrys.Where(sz => sz is SubEntryEntity &&
                                                       (sz as SubEntryEntity).ParentEntity.EntryName ==
                                                       z.EntryName && sz.EntityType != EntityType.Special)
                            .ToList();
                        if (nestedSubEntities != null && nestedSubEntities.Count() > 0)
                        {
                            nestedSubEntities.ForEach(sz => AddEntityToExportData(ref dt, sz, businessInfo, ctx, ref splitNum));
                        }
                    });
                }
            });
            return ds;
        }

        /// <summary>
        /// 构建导入数据集
        /// </summary>
        /// <param name="businessInfo"></param>
        /// <param name="ctx"></param>
        /// <returns></returns>
        private DataSet BuildImportDataSet(BusinessInfo businessInfo, Context ctx)
        {
            // The DataSet starts without tables. The head is processed first and always gets a
            // table, so Tables[0] ends up being the head's table.
            DataSet ds = new DataSet();
            IMetaDataService metaService = ServiceHelper.GetService<IMetaDataService>();
            var strFormId = businessInfo.GetForm().Id;
            string _strSheetName = businessInfo.GetForm().Name.ToString();
            // mainOrg may be null. Every later use either checks for null or compares by
            // reference.
            OrgField mainOrg = this.GetMainOrg(businessInfo);

            FormMetadata meta = metaService.Load(ctx, strFormId, true) as FormMetadata;
            var layOutInfo = meta.LayoutInfos[0] as LayoutInfo;
            //组件布局信息
            _layOutInfo = layOutInfo;
            // This name is used as the head's own column and as the link column that non-shared
            // entries point back to.
            var entityColName = InputOutputHelper.GetEntityColName(strFormId, businessInfo.Entrys[0]);
            //用户配置数据信息
            var userConfig = false;
            JSONObject userConfigData = null;
            var configData = InputOutputHelper.GetUserConfigData(ctx, strFormId);  //获取用户配置数据
            // Any non-empty configuration switches field selection to the configured keys for
            // every entity in this build.
            if (!ObjectUtils.IsNullOrEmpty(configData))
            {
                userConfig = true;
                userConfigData = (JSONObject)configData;//强制转换成JSON对象
            }
            //单据头列
            var dbEntry = businessInfo.Entrys.Where(p => p.ElementType == MetaDataType.Head).FirstOrDefault();
            // Only the first entry entity flagged IsKeyEntry == 1 counts as the key entry.
            var keyEntry = businessInfo.Entrys.Where(p => p.ElementType == MetaDataType.EntryEntity && (p as EntryEntity).IsKeyEntry == 1).FirstOrDefault();
            //与单据头共用一张表的单元：描述单元、关键表体
            var entity = businessInfo.Entrys.Where(p => p.ElementType == 38 || (p.ElementType == MetaDataType.EntryEntity && (p as EntryEntity).IsKeyEntry == 1)).ToList();

            int splitNum = 0;
            List<Entity> targetEntitys = new List<Entity>();

            // When a key entry exists it is moved last. For example, head, A (tab 2), K key (tab
            // 1) and B (tab 3) become head, A, B, K. Without one, all non-head, non-Special
            // entities simply follow the head in tab order.
            if (!ObjectUtils.IsNullOrEmpty(keyEntry)) //存在主键表体时，单据头、描述单元、非关键表体、关键表体
            {
                targetEntitys.Add(dbEntry);
                targetEntitys.AddRange(businessInfo.Entrys.Where(p => p.ElementType != MetaDataType.Head && p.EntityType != EntityType.Special && p.Key != keyEntry.Key).OrderBy(p => layOutInfo.GetEntityAppearance(p.Key).Tabindex).ToList());
                targetEntitys.Add(keyEntry);
            }
            else
            {
                targetEntitys.Add(dbEntry);
                targetEntitys.AddRange(businessInfo.Entrys.Where(p => p.ElementType != MetaDataType.Head && p.EntityType != EntityType.Special).OrderBy(p => layOutInfo.GetEntityAppearance(p.Key).Tabindex).ToList());
            }

            foreach (var x in targetEntitys)
            {
                // The counter is advanced before the field check, so a skipped entity still uses
                // up a number. The head takes 1, and the next entity gets *Split*2.
                splitNum++;
                List<Field> fields = new List<Field>();
                fields.AddRange(x.Fields);
                // The main org field is forced into the field list of the entity that owns it,
                // even when that entity does not list it.
                if (mainOrg != null && x.Key == mainOrg.Entity.Key)
                {
                    if (!fields.Contains(mainOrg))
                    {
                        fields.Add(mainOrg);
                    }
                }
                // The fields are sorted by Tabindex, so the column order follows the form layout.
                fields.Sort((Field f1, Field f2) => (f1.Tabindex.CompareTo(f2.Tabindex)));
                List<Field> targetFields = new List<Field>();
                if (userConfig)
                {
                    //如设置了用户配置数据，则只输入配置中以表单标识为KEY的字段
                    targetFields = fields.Where(p => p == mainOrg || userConfigData.ContainsKey(p.Key)).ToList();
                }
                else
                {
                    //否则则输引入引出界面选中的字段
                    targetFields = fields.Where(p => p == mainOrg || (p.IsImportFieldControl())).ToList();
                }

                // An entity with no selected fields gets no columns, unless it is the head, which
                // always gets its table.
                if (targetFields.Count() != 0 || x is HeadEntity)
                {
                    // For BOS_FORMGROUP, fields without a FieldName are dropped before their
                    // columns are written.
                    if (StringUtils.EqualsIgnoreCase(strFormId, "BOS_FORMGROUP"))
                    {
                        targetFields = targetFields.Where(f => !ObjectUtils.IsNullOrEmptyOrWhiteSpace(f.FieldName)).ToList();
                    }
                    System.Data.DataTable dt;
                    if (!ObjectUtils.IsNullOrEmpty(entity) && entity.Contains(x))
                    {
                        dt = ds.Tables[0];
                    }
                    else
                    {
                        dt = new DataTable();
                        dt.TableName = TableNameToSheetName(string.Format($"{_strSheetName}#{InputOutputHelper.GetTableName(x)}"));
                    }


                    // The leading columns identify the row. The head uses entityColName, shared
                    // entities use a "*Split*n" marker followed by their key, and other entities
                    // use their key followed by the column name of their parent.
                    if (x.ElementType == MetaDataType.Head)
                    {
                        //单据头
                        dt.Columns.Add(entityColName);
                    }
                    else if (x.ElementType == 38)
                    {
                        //描述单元
                        dt.Columns.Add(string.Format($"*Split*{splitNum}"));
                        dt.Columns.Add(x.Key);
                    }
                    else if (x.ElementType == MetaDataType.EntryEntity)
                    {
                        //表体
                        if (!ObjectUtils.IsNullOrEmpty(entity) && entity.Contains(x))
                        {
                            // The split marker separates this entity's columns from those before
                            // it in the shared head table.
                            dt.Columns.Add(string.Format($"*Split*{splitNum}"));
                            dt.Columns.Add(x.Key);
                        }
                        else
                        {
                            dt.Columns.Add(x.Key);
                            dt.Columns.Add(entityColName);
                        }
                    }
                    else if (x.ElementType == 48)
                    {
                        dt.Columns.Add(x.Key);
                        dt.Columns.Add(entityColName);
                    }
                    else if (x.ElementType == 80)
                    {
                        dt.Columns.Add(x.Key);
                        dt.Columns.Add(entityColName);
                    }
                    else if (x.ElementType == 60528)
                    {
                        dt.Columns.Add(x.Key);
                        var taxDetail = x as TaxDetailSubEntryEntity;
                        // Tax detail sub-entries link to the column name of their parent entry,
                        // not to the head's column.
                        dt.Columns.Add(InputOutputHelper.GetEntityColName(strFormId, taxDetail.ParentEntity));
                    }
                    else if (x.ElementType == 60531)
                    {
                        dt.Columns.Add(x.Key);
                        var snDetail = x as SNSubEntryEntity;
                        dt.Columns.Add(InputOutputHelper.GetEntityColName(strFormId, snDetail.ParentEntity));
                    }
                    else if (x.ElementType == MetaDataType.SubEntryEntity)
                    {
                        dt.Columns.Add(x.Key);
                        var paraDetail = x as SubEntryEntity;
                        dt.Columns.Add(InputOutputHelper.GetEntityColName(strFormId, paraDetail.ParentEntity));
                    }
                    foreach (var f in targetFields)
                    {
                        // mainOrg skips the CanImportField check, so it always gets a column.
                        if (f == mainOrg || CanImportField(businessInfo, f))
                        {
                            if (f is MultiLangTextField)
                            {
                                //多语言文本控件，有几种语言就有几列
                                foreach (int langId in ctx.UseLanguageIds)
                                {
                                    dt.Columns.Add(string.Format($"{f.Key}#{langId}"));
                                }
                            }
                            else if (f is LargeTextField)
                            {
                                // Each large text field gets its value column plus a #Tag column.
                                dt.Columns.Add(f.Key);
                                dt.Columns.Add(string.Format($"{f.Key}#Tag")); //Tag列用于校验文本控件是否超长
                            }
                            else if (f is LotField || f is BaseDataTextField)
                            {
                                // Lot and base-data-text fields get a value column and a #Text
                                // column.
                                dt.Columns.Add(f.Key);
                                dt.Columns.Add(string.Format($"{f.Key}#Text"));
                            }
                            else if (f is BaseDataField || f is BillTypeField)
                            {
                                // Base data and bill type fields get a value column and a #Name
                                // column.
                                dt.Columns.Add(f.Key);
                                dt.Columns.Add(string.Format($"{f.Key}#Name")); //基础资料字段
                            }
                            else if (f is RelatedFlexGroupField)
                            {
                                // 专门处理核算项目数据类型的字段的添加
                                AddFlexFildColumn(dt, f);
                            }
                            else
                            {
                                dt.Columns.Add(f.Key);
                            }
                        }
                    }
                    // The shared head table is already in the set, so it is not added again. New
                    // tables are added under their sheet name.
                    if (!ds.Tables.Contains(dt.TableName))
                    {
                        ds.Tables.Add(dt);
                    }
                }
            }
            return ds;
        }

        /// <summary>
        /// 增加扩展列到字段集合Field中
        /// </summary>
        /// <param name="fields"></param>
        /// <param name="entity"></param>
        /// <param name="strHeadEntryKey"></param>
        /// <param name="strFormId"></param>
        private void AddExtendColumnToFields(ref List<Field> fields, Entity entity, string strHeadEntryKey, string strFormId)
        {
            // parentKeyField stays without a key unless the entity is a sub-entry type that links to a
            // parent column. In that case no second column is added.
            Field field = new Field();
            // Unlike field, parentKeyField gets a key only in the three sub-entry branches below.
            Field parentKeyField = new Field();

            // The head's leading column is strHeadEntryKey. Other non-sub-entry entities use their
            // own key as the only leading column.
            if (entity.ElementType == MetaDataType.Head)
            {
                field.Key = strHeadEntryKey;
            }
            else if (entity.ElementType == 60528)
            {
                field.Key = entity.Key;
                var taxDetail = entity as TaxDetailSubEntryEntity;
                // Each of the three sub-entry branches gives two keys, the entity key and then the
                // column name of its parent, the same pair BuildImportDataSet writes for these
                // element types.
                parentKeyField.Key = InputOutputHelper.GetEntityColName(strFormId, taxDetail.ParentEntity);
            }
            else if (entity.ElementType == 60531)
            {
                field.Key = entity.Key;
                var snDetail = entity as SNSubEntryEntity;
                parentKeyField.Key = InputOutputHelper.GetEntityColName(strFormId, snDetail.ParentEntity);
            }
            else if (entity.ElementType == MetaDataType.SubEntryEntity)
            {
                field.Key = entity.Key;
                var paraDetail = entity as SubEntryEntity;
                parentKeyField.Key = InputOutputHelper.GetEntityColName(strFormId, paraDetail.ParentEntity);

            }
            else
            {
                field.Key = entity.Key;
            }
            // The leading field is always appended. The parent link is appended after it only when
            // a key was set, so the list keeps the same column order as the table.
            fields.Add(field);
            if (parentKeyField.Key != null && !string.IsNullOrEmpty(parentKeyField.Key))
            {
                fields.Add(parentKeyField);
            }
        }
        #endregion
    }
}
