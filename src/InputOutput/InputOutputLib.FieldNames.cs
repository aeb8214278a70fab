/*
 * Builds the two header rows that import and export tables carry: a key row holding each column's
 * field key and a name row holding a readable caption, with a leading asterisk on required fields.
 * FillFieldName and FillFieldNameNew walk the columns of every table in the DataSet, resolve each
 * column to a business element through InputOutputHelper, and append the two rows after the
 * existing data rows. Fields spanning several adjacent columns advance the column index themselves
 * so companion columns are skipped. FillFlexFieldName does this for flexible-group subfields in
 * the same order and skip rule as AddFlexFildColumn, while GetMainOrg, CanExportField and
 * CanImportField are standalone lookups; the fill methods read the instance state isForImport,
 * langs and currentLang.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.InputOutput
{
    /// <summary>
    /// 导入导出
    /// </summary>
    public partial class InputOutputLib : IInOutDataService
    {
        # region 数据矫正
        /// <summary>
        /// 填充栏位名
        /// </summary>
        /// <param name="dataSet">导出数据(引用变化)</param>
        /// <param name="businessInfo">单据业务模型</param>
        private void FillFieldNameNew(ref DataSet dataSet, BusinessInfo businessInfo)
        {
            // Declared outside the table loop, so split columns are numbered across the whole
            // DataSet: two split columns in the first table and one in the second produce the keys
            // "*Split*1", "*Split*2" and "*Split*3".
            int index = 0;
            // Collects entities whose ElementType is 38, plus entry entities with IsKeyEntry equal
            // to 1; only membership in this list is tested later.
            List<Entity> keyBoDYList = businessInfo.Entrys.Where(p => p.ElementType == 38 ||
              (p.ElementType == MetaDataType.EntryEntity && ((EntryEntity)p).IsKeyEntry == 1)).ToList();
            foreach (DataTable dataTable in dataSet.Tables)
            {
                // Both rows take the table's schema but are added only after every column is
                // processed, so they land after the existing data rows, key row first and name row
                // second.
                DataRow newKeyRow = dataTable.NewRow();
                DataRow newNameRow = dataTable.NewRow();

                for (int i = 0; i < dataTable.Columns.Count; i++)
                {
                    string key = string.Empty;

                    // 间隔列处理: 间隔列与实体间隔列分开
                    if (IsSpiltCol(dataTable.Columns[i].ColumnName.ToString()))
                    {
                        index += 1;
                        key = dataTable.Columns[i].ColumnName;
                        // The key cell gets the running split marker, and the name cell gets a
                        // localized caption loaded through ResManager.
                        newKeyRow[dataTable.Columns[i].ColumnName] = "*Split*" + index;
                        newNameRow[key] = ResManager.LoadKDString("间隔列", "002002030027623", SubSystemType.BD);
                        continue;
                    }

                    // A column whose key resolves to no element is treated the same as an entity
                    // column, as a sequence-number column.
                    key = InputOutputHelper.GetFieldKey(dataTable.Columns[i].ColumnName);
                    Element element = businessInfo.GetElement(key);
                    // 实体并且第一行为实体对应值(或与关键字段都为对应实体)
                    if (element == null
                        || element is Entity)
                    {
                        // Both branches write identical values, so every null or entity column
                        // gets its own column name as key and an asterisked entry name with the
                        // sequence suffix as caption.
                        if (!ObjectUtils.IsNullOrEmpty(keyBoDYList) && keyBoDYList.Contains(element))
                        {
                            newKeyRow[dataTable.Columns[i].ColumnName] = dataTable.Columns[i].ColumnName;
                            newNameRow[key] = "*" + InputOutputHelper.GetEntryName(businessInfo, key) + ResManager.LoadKDString("(序号)", "002002030027624", SubSystemType.BD);
                        }
                        else
                        {
                            newKeyRow[dataTable.Columns[i].ColumnName] = dataTable.Columns[i].ColumnName;
                            newNameRow[key] = "*" + InputOutputHelper.GetEntryName(businessInfo, key) + ResManager.LoadKDString("(序号)", "002002030027624", SubSystemType.BD);
                        }

                        continue;
                    }

                    newKeyRow[dataTable.Columns[i].ColumnName] = dataTable.Columns[i].ColumnName;
                    // Past the entity check, the element is read as a Field. Its entry name and
                    // IsMustInput result feed every caption below, and the must-input flag decides
                    // whether "*" is prefixed.
                    Field currentField = element as Field;
                    string entryName = InputOutputHelper.GetEntryName(businessInfo, currentField.EntityKey);
                    bool isNotNull = currentField.IsMustInput();

                    if (isForImport && currentField is MultiLangTextField)
                    {
                        // 导入模板多语言特殊处理
                        foreach (LanguageInfo info in this.langs)
                        {
                            // Writes one key and name cell per language in this.langs, but only
                            // the current login language is marked required. For field key FName
                            // and locale 1033, the key cell reads "FName#1033".
                            isNotNull = currentField.IsMustInput() && info.LocaleId == this.currentLang; //导入时必填项仅限当前登录语言
                            newKeyRow[InputOutputHelper.GetColumnName(currentField, info.LocaleId.ToString())] = string.Format("{0}#{1}", currentField.Key, info.LocaleId);
                            // Argument {3} is the asterisk, so a required Name field in entry
                            // Header gives "*(Header)Name#" followed by the language name.
                            newNameRow[InputOutputHelper.GetColumnName(currentField, info.LocaleId.ToString())] = string.Format("{3}({0}){1}#{2}", entryName, currentField.Name, info.LocaleName, isNotNull ? "*" : "");
                        }
                    }
                    else if (currentField is LargeTextField)
                    {
                        // Large text fields get a caption on their own column plus a companion Tag
                        // column keyed "key#Tag". Unlike the branches below, this one does not
                        // advance i.
                        newNameRow[currentField.Key] = string.Format("{2}({0}){1}", entryName, currentField.Name, isNotNull ? "*" : "");
                        newKeyRow[InputOutputHelper.GetColumnName(currentField, "Tag")] = string.Format("{0}#{1}", currentField.Key, "Tag");
                        newNameRow[InputOutputHelper.GetColumnName(currentField, "Tag")] = string.Format("{3}({0}){1}#{2}", entryName, currentField.Name, ResManager.LoadKDString("正文", "002002000003215", SubSystemType.BD), isNotNull ? "*" : "");
                    }
                    else if (currentField is LotField)
                    {
                        // Lot fields count as required only in the MainDataLot input model, and
                        // the same flag marks both the master caption and the manual caption.
                        isNotNull = isNotNull && (((LotField)currentField).InputModel == LotField.Enum_InputModel.MainDataLot);

                        newNameRow[currentField.Key] = string.Format(ResManager.LoadKDString("{2}({0}){1}#主档", "002002030007795", SubSystemType.BD), entryName, currentField.Name, isNotNull ? "*" : "");
                        newKeyRow[InputOutputHelper.GetColumnName(currentField, "Text")] = string.Format("{0}#{1}", currentField.Key, "Text");
                        newNameRow[InputOutputHelper.GetColumnName(currentField, "Text")] = string.Format(ResManager.LoadKDString("{2}({0}){1}#手工", "002002030007798", SubSystemType.BD), entryName, currentField.Name, isNotNull ? "*" : "");
                        // Skips the next column so it is not resolved again. This relies on the
                        // Text companion column sitting directly after the field's own column.
                        i++;
                    }
                    else if (currentField is BaseDataTextField)
                    {
                        // Same two-column pattern as lots, but the field counts as required only
                        // in the MainDataBaseData input model, and the main caption ends with a
                        // bare "#".
                        isNotNull = isNotNull && (((BaseDataTextField)currentField).InputModel == BaseDataTextField.Enum_InputModel.MainDataBaseData);

                        newNameRow[currentField.Key] = string.Format("{2}({0}){1}#", entryName, currentField.Name, isNotNull ? "*" : "");
                        newKeyRow[InputOutputHelper.GetColumnName(currentField, "Text")] = string.Format("{0}#{1}", currentField.Key, "Text");
                        newNameRow[InputOutputHelper.GetColumnName(currentField, "Text")] = string.Format(ResManager.LoadKDString("{2}({0}){1}#手工", "002002030007798", SubSystemType.BD), entryName, currentField.Name, isNotNull ? "*" : "");
                        i++;
                    }
                    else if (currentField is BaseDataField || currentField is BillTypeField)
                    {
                        // Where the asterisk goes depends on NumberProperty. With no number
                        // property, the code caption gets an empty mark and the name column
                        // carries it. Otherwise the code column carries it and the name caption
                        // never does. For a required Customer field in entry Header with a number
                        // property, the default text gives "*(Header)Customer#编码" and
                        // "(Header)Customer#名称".
                        if ((currentField as BaseDataField).NumberProperty == null)
                        {
                            newNameRow[currentField.Key] = string.Format(ResManager.LoadKDString("{2}({0}){1}#编码", "002002030007801", SubSystemType.BD), entryName, currentField.Name, "");
                            newKeyRow[InputOutputHelper.GetColumnName(currentField, "Name")] = string.Format("{0}#{1}", currentField.Key, "Name");
                            newNameRow[InputOutputHelper.GetColumnName(currentField, "Name")] = string.Format(ResManager.LoadKDString("{2}({0}){1}#名称", "002002030026316", SubSystemType.BD), entryName, currentField.Name, isNotNull ? "*" : "");
                        }
                        else
                        {
                            newNameRow[currentField.Key] = string.Format(ResManager.LoadKDString("{2}({0}){1}#编码", "002002030007801", SubSystemType.BD), entryName, currentField.Name, isNotNull ? "*" : "");
                            newKeyRow[InputOutputHelper.GetColumnName(currentField, "Name")] = string.Format("{0}#{1}", currentField.Key, "Name");
                            newNameRow[InputOutputHelper.GetColumnName(currentField, "Name")] = string.Format(ResManager.LoadKDString("({0}){1}#名称", "002002030026317", SubSystemType.BD), entryName, currentField.Name);
                        }

                        // Skips the Name companion column, which must directly follow the code
                        // column.
                        i++;
                    }
                    else if (currentField is RelatedFlexGroupField)
                    {
                        // Passes i by reference so the flexible-group routine can advance past
                        // every subfield column it fills.
                        FillFlexFieldName(newNameRow, newKeyRow, isNotNull, currentField, entryName, ref i);
                    }
                    else
                    {
                        newNameRow[currentField.Key] = string.Format("{2}({0}){1}", entryName, currentField.Name, isNotNull ? "*" : "");
                    }
                }

                // The key row is added first; the name row follows as the last row of the table.
                dataTable.Rows.Add(newKeyRow);
                dataTable.Rows.Add(newNameRow);
            }
        }
        /// <summary>
        /// 获取主维护组织
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        private OrgField GetMainOrg(BusinessInfo info)
        {
            // Forms with ElementType 400 use their UseOrgFieldKey when it is set. The field found
            // under that key is cast with as, so a non-OrgField gives null. In every other case
            // MainOrgField is returned.
            Form form = info.GetForm();
            OrgField mainOrg = null;
            if (form.ElementType == 400)
            {
                string useOrgKey = form.UseOrgFieldKey;
                if (!string.IsNullOrWhiteSpace(useOrgKey))
                {
                    mainOrg = info.GetField(useOrgKey) as OrgField;
                }
                else
                {
                    mainOrg = info.MainOrgField;
                }
            }
            else
            {
                mainOrg = info.MainOrgField;
            }

            return mainOrg;
        }

        /// <summary>
        ///  是否可导出字段
        /// </summary>
        /// <param name="info"></param>
        /// <param name="field"></param>
        /// <returns></returns>
        private bool CanExportField(BusinessInfo info, Field field)
        {
          
            // The NotExportField veto is checked first, so it excludes a field even when that
            // field is required.
            if (InputOutputHelper.NotExportField(field))
            {
                return false;
            }

            //必录字段固定可以导出,其中主键和文本字段不可导出
            //true: 可导出
            if (MustImportField(info, field))
            {
                // Required import fields are always exportable once they pass the veto.
                return true;
            }

            //显示在导入模板的字段可以导出
            //true: 可导出
            if (field.IsExportFieldTemplateControl())
            {
                // Otherwise a field is exportable only when it is shown on the export template.
                return true;
            }

            return false;
        }
        /// <summary>
        ///  是否可导入字段
        /// </summary>
        /// <param name="info"></param>
        /// <param name="field"></param>
        /// <returns></returns>
        private bool CanImportField(BusinessInfo info, Field field)
        {
            // Mirrors CanExportField with the same veto and required-field rule. It also accepts
            // fields marked by IsImportFieldControl, so every field CanExportField accepts is
            // accepted here too.
            if (InputOutputHelper.NotExportField(field))
            {
                return false;
            }

            //必录字段固定可以导出,其中主键和文本字段不可导出
            //true: 可导出
            if (MustImportField(info, field))
            {
                return true;
            }
            if (field.IsImportFieldControl()||field.IsExportFieldTemplateControl())
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// 为弹性字段添加列
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="field"></param>
        private void AddFlexFildColumn(DataTable dt, Field field)
        {
            // Adds one column per subfield of the related flexible business info, in field-list
            // order.
            RelatedFlexGroupField flexField = field as RelatedFlexGroupField;
            BusinessInfo flexInfo = flexField.RelateFlexBusinessInfo;
            string colName = "";

            foreach (Field flexColumn in flexInfo.GetFieldList())
            {
                //跳过弹性单据会计组织字段导出导入
                if (StringUtils.EqualsIgnoreCase(flexColumn.Key, "FOpCode")) continue;
                    colName = InputOutputHelper.GetFlexColumnName(field, flexColumn);
                    // DataTable.Columns.Add throws on a duplicate name, so calling this twice for
                    // the same field on one table fails.
                    dt.Columns.Add(colName);
                    if (flexColumn is BaseDataField)
                    {
                        // Base data subfields get a second Name column right after the code
                        // column, matching the two cells and i += 2 in FillFlexFieldName.
                        colName = InputOutputHelper.GetFlexColumnName(field, flexColumn, "Name");
                        dt.Columns.Add(colName);
                    }
                
            }

        }

        /// <summary>
        /// 填充栏位名
        /// </summary>
        /// <param name="dataSet">导出数据(引用变化)</param>
        /// <param name="businessInfo">单据业务模型</param>
        private void FillFieldName(ref DataSet dataSet, BusinessInfo businessInfo)
        {
            // Declared outside the table loop, so split markers are numbered continuously across
            // all tables.
            int index = 0;
            // Same entity selection as in FillFieldNameNew.
            List<Entity> keyBoDYList = businessInfo.Entrys.Where(p => p.ElementType == 38 ||
               (p.ElementType == MetaDataType.EntryEntity && ((EntryEntity)p).IsKeyEntry == 1)).ToList();
            foreach (DataTable dataTable in dataSet.Tables)
            {
                // Rows are filled cell by cell and appended after the loop, key row before name
                // row.
                DataRow newKeyRow = dataTable.NewRow();
                DataRow newNameRow = dataTable.NewRow();

                for (int i = 0; i < dataTable.Columns.Count; i++)
                {
                    string key = string.Empty;

                    // 间隔列处理: 间隔列与实体间隔列分开
                    if (IsSpiltCol(dataTable.Columns[i].ColumnName.ToString()))
                    {
                        index += 1;
                        key = dataTable.Columns[i].ColumnName;
                        newKeyRow[dataTable.Columns[i].ColumnName] = "*Split*" + index;
                        // The caption differs from FillFieldNameNew, which uses a different
                        // localized text for split columns.
                        newNameRow[key] = ResManager.LoadKDString("实体间隔列", "002002030007789", SubSystemType.BD);
                        continue;
                    }

                    key = InputOutputHelper.GetFieldKey(dataTable.Columns[i].ColumnName);
                    Element element = businessInfo.GetElement(key);

                    // 实体并且第一行为实体对应值(或与关键字段都为对应实体)
                    if (element == null
                        || element is Entity)
                    {
                        // The first two columns always receive sequence captions. Later null or
                        // entity columns get them only when the entity is in keyBoDYList, and any
                        // others keep both cells unset.
                        if (i < 2) //第一行
                        {
                            newKeyRow[dataTable.Columns[i].ColumnName] = dataTable.Columns[i].ColumnName;
                            newNameRow[key] = "*" + InputOutputHelper.GetEntryName(businessInfo, key) + ResManager.LoadKDString("(实体序号)", "002002030007792", SubSystemType.BD);
                        }
                        else if (!ObjectUtils.IsNullOrEmpty(keyBoDYList) && keyBoDYList.Contains(element))
                        {
                            newKeyRow[dataTable.Columns[i].ColumnName] = dataTable.Columns[i].ColumnName;
                            newNameRow[key] = "*" + InputOutputHelper.GetEntryName(businessInfo, key) + ResManager.LoadKDString("(实体序号)", "002002030007792", SubSystemType.BD);
                        }

                        continue;
                    }

                    // Everything from here to the end of the loop matches FillFieldNameNew. The
                    // two methods differ only in split captions and in the entity-column rule
                    // above.
                    newKeyRow[dataTable.Columns[i].ColumnName] = dataTable.Columns[i].ColumnName;
                    Field currentField = element as Field;
                    string entryName = InputOutputHelper.GetEntryName(businessInfo, currentField.EntityKey);
                    bool isNotNull = currentField.IsMustInput();

                    // Each language column receives its own key and caption, and only the current
                    // login language can show an asterisk.
                    if (isForImport && currentField is MultiLangTextField)
                    {
                        // 导入模板多语言特殊处理
                        foreach (LanguageInfo info in this.langs)
                        {
                            isNotNull = currentField.IsMustInput() && info.LocaleId == this.currentLang; //导入时必填项仅限当前登录语言
                            newKeyRow[InputOutputHelper.GetColumnName(currentField, info.LocaleId.ToString())] = string.Format("{0}#{1}", currentField.Key, info.LocaleId);
                            newNameRow[InputOutputHelper.GetColumnName(currentField, info.LocaleId.ToString())] = string.Format("{3}({0}){1}#{2}", entryName, currentField.Name, info.LocaleName, isNotNull ? "*" : "");
                        }
                    }
                    else if (currentField is LargeTextField)
                    {
                        newNameRow[currentField.Key] = string.Format("{2}({0}){1}", entryName, currentField.Name, isNotNull ? "*" : "");
                        newKeyRow[InputOutputHelper.GetColumnName(currentField, "Tag")] = string.Format("{0}#{1}", currentField.Key, "Tag");
                        newNameRow[InputOutputHelper.GetColumnName(currentField, "Tag")] = string.Format("{3}({0}){1}#{2}", entryName, currentField.Name, ResManager.LoadKDString("正文", "002002000003215", SubSystemType.BD), isNotNull ? "*" : "");
                    }
                    else if (currentField is LotField)
                    {
                        // Lot fields count as required only in the MainDataLot input model.
                        isNotNull = isNotNull && (((LotField)currentField).InputModel == LotField.Enum_InputModel.MainDataLot);

                        newNameRow[currentField.Key] = string.Format(ResManager.LoadKDString("{2}({0}){1}#主档", "002002030007795", SubSystemType.BD), entryName, currentField.Name, isNotNull ? "*" : "");
                        newKeyRow[InputOutputHelper.GetColumnName(currentField, "Text")] = string.Format("{0}#{1}", currentField.Key, "Text");
                        newNameRow[InputOutputHelper.GetColumnName(currentField, "Text")] = string.Format(ResManager.LoadKDString("{2}({0}){1}#手工", "002002030007798", SubSystemType.BD), entryName, currentField.Name, isNotNull ? "*" : "");
                        // Skips the adjacent Text column that this branch has just labelled.
                        i++;
                    }
                    else if (currentField is BaseDataTextField)
                    {
                        // The required mark survives only in the MainDataBaseData input model.
                        isNotNull = isNotNull && (((BaseDataTextField)currentField).InputModel == BaseDataTextField.Enum_InputModel.MainDataBaseData);

                        newNameRow[currentField.Key] = string.Format("{2}({0}){1}#", entryName, currentField.Name, isNotNull ? "*" : "");
                        newKeyRow[InputOutputHelper.GetColumnName(currentField, "Text")] = string.Format("{0}#{1}", currentField.Key, "Text");
                        newNameRow[InputOutputHelper.GetColumnName(currentField, "Text")] = string.Format(ResManager.LoadKDString("{2}({0}){1}#手工", "002002030007798", SubSystemType.BD), entryName, currentField.Name, isNotNull ? "*" : "");
                        i++;
                    }
                    else if (currentField is BaseDataField || currentField is BillTypeField)
                    {
                        // Without a number property the name caption carries the asterisk; with
                        // one, the code caption does.
                        if ((currentField as BaseDataField).NumberProperty == null)
                        {
                            newNameRow[currentField.Key] = string.Format(ResManager.LoadKDString("{2}({0}){1}#编码", "002002030007801", SubSystemType.BD), entryName, currentField.Name, "");
                            newKeyRow[InputOutputHelper.GetColumnName(currentField, "Name")] = string.Format("{0}#{1}", currentField.Key, "Name");
                            newNameRow[InputOutputHelper.GetColumnName(currentField, "Name")] = string.Format(ResManager.LoadKDString("{2}({0}){1}#名称", "002002030026316", SubSystemType.BD), entryName, currentField.Name, isNotNull ? "*" : "");
                        }
                        else
                        {
                            newNameRow[currentField.Key] = string.Format(ResManager.LoadKDString("{2}({0}){1}#编码", "002002030007801", SubSystemType.BD), entryName, currentField.Name, isNotNull ? "*" : "");
                            newKeyRow[InputOutputHelper.GetColumnName(currentField, "Name")] = string.Format("{0}#{1}", currentField.Key, "Name");
                            newNameRow[InputOutputHelper.GetColumnName(currentField, "Name")] = string.Format(ResManager.LoadKDString("({0}){1}#名称", "002002030026317", SubSystemType.BD), entryName, currentField.Name);
                        }

                        // Skips the adjacent Name column labelled above.
                        i++;
                    }
                    else if (currentField is RelatedFlexGroupField)
                    {
                        // The flexible routine leaves i on the last subfield column, so the loop's
                        // increment moves past the whole group.
                        FillFlexFieldName(newNameRow, newKeyRow, isNotNull, currentField, entryName, ref i);
                    }
                    else
                    {
                        newNameRow[currentField.Key] = string.Format("{2}({0}){1}", entryName, currentField.Name, isNotNull ? "*" : "");
                    }
                }

                // Appends the key row and then the name row after all data rows.
                dataTable.Rows.Add(newKeyRow);
                dataTable.Rows.Add(newNameRow);
            }
        }
        /// <summary>
        /// 填充弹性域栏位名
        /// </summary>
        /// <param name="newNameRow">新名称行</param>
        /// <param name="newKeyRow">新键值行</param>
        /// <param name="isMustInput">是否必录</param>
        /// <param name="field">原始字段</param>
        /// <param name="entryName">实体名称</param>
        /// <param name="i">当前字段数量</param>
        private void FillFlexFieldName(DataRow newNameRow, DataRow newKeyRow, bool isMustInput, Field field, string entryName, ref int i)
        {
            // The field is cast to RelatedFlexGroupField, and its related business info supplies
            // the subfields in the same order AddFlexFildColumn used to create the columns.
            RelatedFlexGroupField flexField = field as RelatedFlexGroupField;
            BusinessInfo flexInfo = flexField.RelateFlexBusinessInfo;
            foreach (Field flexColumn in flexInfo.GetFieldList())
            {
                //跳过弹性单据会计组织字段导出导入
                if (StringUtils.EqualsIgnoreCase(flexColumn.Key, "FOpCode")) continue;
                if (flexColumn is BaseDataField)
                {
                    // Key cells join the group key and the subfield key, so group FFlex with
                    // subfield FDept gives "FFlex#FDept" and "FFlex#FDept#Name".
                    newKeyRow[InputOutputHelper.GetFlexColumnName(flexField, flexColumn)] = string.Format("{0}#{1}", field.Key, flexColumn.Key);
                    newKeyRow[InputOutputHelper.GetFlexColumnName(flexField, flexColumn, "Name")] = string.Format("{0}#{1}#{2}", field.Key, flexColumn.Key, "Name");
                    // The group's own required flag marks every subfield's code caption. The name
                    // caption is never marked and carries the "(Null)" suffix in its default text.
                    newNameRow[InputOutputHelper.GetFlexColumnName(flexField, flexColumn)] = string.Format(ResManager.LoadKDString("{2}({0}){1}#编码", "002002030007801", SubSystemType.BD), entryName, flexColumn.Name, isMustInput ? "*" : "");
                    newNameRow[InputOutputHelper.GetFlexColumnName(flexField, flexColumn, "Name")] = string.Format(ResManager.LoadKDString("({0}){1}#名称(Null)", "002002030007804", SubSystemType.BD), entryName, flexColumn.Name);
                    // A base data subfield fills two columns, code then name.
                    i += 2;
                }
                else
                {
                    newKeyRow[InputOutputHelper.GetFlexColumnName(flexField, flexColumn)] = string.Format("{0}#{1}", field.Key, flexColumn.Key);
                    newNameRow[InputOutputHelper.GetFlexColumnName(flexField, flexColumn)] = string.Format("{2}({0}){1}", entryName, flexColumn.Name, isMustInput ? "*" : "");
                    // A subfield of any other kind fills one column.
                    i++;
                }
            }

            // Steps back one because the caller's loop increments i again. If a group starts at
            // index 5 with one base data subfield and one text subfield, i goes 5 to 7 to 8 to 7,
            // and the loop then moves to column 8, the first one after the group's three columns.
            i--;
        }
        #endregion
    }
}
