/*
 * Flattens bill data objects into per-column value lists for a report, together with the type,
 * caption and column name of each column. Row objects are collected by walking from the bill
 * object down through its entry and subentry collections, and GetFieldValue reads one value per
 * row in a shape that depends on the field type. The Parse methods then add to four dictionaries
 * that the caller passes in and shares: type, value list, caption and column name. An entry is
 * added only when its key is not present yet, so the first call that registers a key wins. Image
 * columns are filled by fetching bytes in at most five parallel batches through GetImageByte,
 * which reads from a cache, from the file server for a Guid, or from an http or https address.
 */
namespace Kingdee.BOS.App.Core.Utils
{
    using Kingdee.BOS;
    using Kingdee.BOS.Contracts;
    using Kingdee.BOS.Core;
    using Kingdee.BOS.Core.Const;
    using Kingdee.BOS.Core.Metadata;
    using Kingdee.BOS.Core.Metadata.ControlElement;
    using Kingdee.BOS.Core.Metadata.EntityElement;
    using Kingdee.BOS.Core.Metadata.FieldElement;
    using Kingdee.BOS.Core.Metadata.FormElement;
    using Kingdee.BOS.Core.Metadata.QueryElement;
    using Kingdee.BOS.FileServer.Core;
    using Kingdee.BOS.FileServer.Core.Object;
    using Kingdee.BOS.FileServer.Core.Proxys;
    using Kingdee.BOS.JSON;
    using Kingdee.BOS.Log;
    using Kingdee.BOS.Orm;
    using Kingdee.BOS.Orm.DataEntity;
    using Kingdee.BOS.Orm.Metadata.DataEntity;
    using Kingdee.BOS.Resource;
    using Kingdee.BOS.Util;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Data;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Text;
    using System.Threading.Tasks;

    /// <summary>
    /// Holds no state; every member is static and works only on its arguments.
    /// </summary>
    public class DevReportUtils
    {
        /// <summary>
        /// Returns every row of the given entity that can be reached from one bill object. A head
        /// entity yields the bill object itself, and any entity that is not a subentry yields the
        /// child collection of the bill. A subentry is reached level by level along its entity
        /// chain. A null bill returns null rather than an empty list.
        /// </summary>
        public static List<DynamicObject> GetEntityDatas(Entity entity, DynamicObject billData)
        {
            if (billData == null)
                return null;
            if (entity is HeadEntity)
                return new List<DynamicObject>()
          {
            billData
          };
            // Any non-head entity that is not a subentry, such as a plain entry, is read as a
            // direct child collection of the bill object.
            if (!(entity is SubEntryEntity))
                return DevReportUtils.GetSubEntityDatas(entity, new List<DynamicObject>()
        {
          billData
        });
            // The chain runs from the outermost entry down to the subentry itself. For a subentry
            // S under entry E it is [E, S]: the loop first gathers all E rows of the bill, then
            // all S rows of those E rows.
            List<Entity> entityChain = DevReportUtils.GetEntityChain((SubEntryEntity)entity);
            List<DynamicObject> parentDatas = new List<DynamicObject>()
        {
          billData
        };
            // The chain always has at least two elements, so the loop runs and the result is never
            // null here.
            List<DynamicObject> dynamicObjectList = null;
            foreach (Entity current in entityChain)
            {
                dynamicObjectList = DevReportUtils.GetSubEntityDatas(current, parentDatas);
                parentDatas = dynamicObjectList;
            }
            return dynamicObjectList;
        }

        /// <summary>
        /// Concatenates the child collections of all parents, keeping parent order. A parent whose
        /// collection cannot be read or is empty adds nothing, so the result is never null and is
        /// empty for an empty parent list.
        /// </summary>
        public static List<DynamicObject> GetSubEntityDatas(Entity entity, List<DynamicObject> parentDatas)
        {
            List<DynamicObject> dynamicObjectList = new List<DynamicObject>();
            foreach (DynamicObject dynamicObject in parentDatas)
            {
                DynamicObjectCollection entityValue = DevReportUtils.GetEntityValue(entity, dynamicObject);
                if (entityValue != null && entityValue.Count > 0)
                    dynamicObjectList.AddRange(entityValue);
            }
            return dynamicObjectList;
        }

        /// <summary>
        /// Reads the collection property of the entity from the given object. Any exception is
        /// turned into null, which GetSubEntityDatas and GetControlFieldData treat as having no
        /// rows.
        /// </summary>
        public static DynamicObjectCollection GetEntityValue(Entity entity, DynamicObject obj)
        {
            try
            {
                return entity.DynamicProperty.GetValue<DynamicObjectCollection>(obj);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The shape of the result depends on the field type. A large text field gives a Tuple of
        /// (text, tag value), which ParseLargeTextField unpacks. A base property field gives a
        /// display value resolved through its controlling field. A base data field gives the whole
        /// referenced object. A LocaleValue is turned into a string. A null object or any exception
        /// gives null.
        /// </summary>
        public static object GetFieldValue(Field field, DynamicObject obj)
        {
            if (obj == null)
                return null;
            try
            {
                if (field is LargeTextField)
                {
                    string fieldValue = field.GetFieldValue(obj) as string;
                    // The tag value is read raw from its own property; ParseLargeTextField later
                    // decodes it when it is a byte array.
                    object tagValue = ((LargeTextField)field).TagDynamicProperty.GetValue(obj);
                    return new Tuple<object, object>(fieldValue, tagValue);
                }
                // The result stays null when the control field is not a base data field, when the
                // reference is empty, or when no source display field name is set.
                if (field is BasePropertyField)
                {
                    BasePropertyField basePropertyField = (BasePropertyField)field;
                    object displayValue = null;
                    if (basePropertyField.ControlField is BaseDataField controlField)
                    {
                        DynamicObject fieldValue = controlField.GetFieldValue(obj) as DynamicObject;
                        if (fieldValue != null && basePropertyField.SrcDisplayFieldName != null)
                        {
                            displayValue = controlField.GetRefPropertyValue2(fieldValue, basePropertyField.SrcDisplayFieldName);
                            // When the resolved property is itself an object, its localized name
                            // is used instead; if its type has no name property the value becomes
                            // null.
                            if (displayValue is DynamicObject)
                            {
                                DynamicObject srcDynObj = (DynamicObject)displayValue;
                                DynamicProperty nameProperty = LocaleHelper.GetNameProperty(srcDynObj.DynamicObjectType);
                                displayValue = nameProperty == null ? null : nameProperty.GetValue(srcDynObj);
                            }
                        }
                    }
                    return displayValue;
                }
                // The raw property value is returned, so callers get the referenced DynamicObject.
                // GetBdDatas and ParseBaseDataField depend on this.
                if (field is BaseDataField)
                    return field.DynamicProperty.GetValue(obj);
                object value = field.GetFieldValue(obj);
                if (value is LocaleValue)
                    return value.ToString();
                return value;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Builds the entity path from the outermost entry down to the given subentry. For S2 under
        /// subentry S1 under entry E it first collects [S2, S1, E], then reverses it to [E, S1,
        /// S2]. The loop climbs only while the parent is itself a subentry, so the first element is
        /// the first parent that is not one.
        /// </summary>
        public static List<Entity> GetEntityChain(SubEntryEntity subEntryEntity)
        {
            List<Entity> entityList = new List<Entity>();
            entityList.Add(subEntryEntity);
            EntryEntity parentEntity = subEntryEntity.ParentEntity;
            entityList.Add(parentEntity);
            while (parentEntity is SubEntryEntity parentSubEntry)
            {
                parentEntity = parentSubEntry.ParentEntity;
                entityList.Add(parentEntity);
            }
            entityList.Reverse();
            return entityList;
        }

        /// <summary>
        /// Builds a dotted binding path from table names. A head entity gives its own table name.
        /// An entry with table T_E under head table T_H gives "T_H.R_T_E". A subentry T_S under it
        /// gives "T_H.R_T_E.R_T_S". The method returns null when the business info has no head
        /// entity, and it checks this before the head-entity case.
        /// </summary>
        public static string GetEntityBindingPath(Entity entity, BusinessInfo billBusiInfo)
        {
            Entity headEntity = billBusiInfo.Entrys.FirstOrDefault(e => e is HeadEntity);
            if (headEntity == null)
                return null;
            if (entity is HeadEntity)
                return entity.TableName;
            if (entity is SubEntryEntity)
            {
                List<Entity> entityChain = DevReportUtils.GetEntityChain((SubEntryEntity)entity);
                string subEntryPath = string.Join(".", entityChain.Select<Entity, string>(c => string.Format("{0}_{1}", "R", c.TableName)));
                return string.Format("{0}.{1}", headEntity.TableName, subEntryPath);
            }
            return string.Format("{0}.{1}_{2}", headEntity.TableName, "R", entity.TableName);
        }

        /// <summary>
        /// Makes a flat upper-case name from the entity path, the base data head table and the
        /// field name. With path "T_H.R_T_E", table "T_BD" and field name "F1", it first joins them
        /// into "T_H.R_T_E_T_BD_F1" and then replaces the dots with underscores. It returns null
        /// when no path can be built.
        /// </summary>
        public static string GetBdTableName(BaseDataField bdField, HeadEntity bdHeadEntity, Entity entity, BusinessInfo billBusiInfo)
        {
            string entityBindingPath = DevReportUtils.GetEntityBindingPath(entity, billBusiInfo);
            if (string.IsNullOrEmpty(entityBindingPath))
                return null;
            string bdFieldTableName = string.Format("{0}_{1}", bdHeadEntity.TableName, bdField.FieldName);
            return string.Format("{0}_{1}", entityBindingPath, bdFieldTableName).Replace(".", "_").ToUpperInvariant();
        }

        /// <summary>
        /// Collects the referenced objects of the base data field across all rows of the field's
        /// entity and drops empty references. It then removes duplicates by the value of each
        /// object's first property, keeping the first occurrence. The entity row list is never null
        /// here because the bill object was checked first.
        /// </summary>
        public static List<DynamicObject> GetBdDatas(BaseDataField bdField, DynamicObject billData)
        {
            if (billData == null)
                return null;
            return DevReportUtils.GetEntityDatas(bdField.Entity, billData).Select<DynamicObject, DynamicObject>(e => DevReportUtils.GetFieldValue(bdField, e) as DynamicObject).Where<DynamicObject>(e => e != null).DistinctBy<DynamicObject, object>(e => e[0]).ToList<DynamicObject>();
        }

        /// <summary>
        /// Returns a list with one entry per input key, in input order. Each entry is the fully
        /// loaded object or null when the key is null or was not loaded. Keys are matched by
        /// ToString, so the integer 7 and "7" match, and each distinct key is loaded only once.
        /// Example: keys [7, null, 7, 9] with only 7 found give [obj7, null, obj7, null].
        /// </summary>
        public static List<DynamicObject> GetFullBdDatas(List<object> lstPK, BusinessDataReader reader, BusinessInfo bdBusinessInfo)
        {
            List<DynamicObject> dynamicObjectList = new List<DynamicObject>();
            Dictionary<string, DynamicObject> bdDatasByPk = reader.Load(lstPK.Where<object>(p => p != null).DistinctBy<object, string>(p => p.ToString()).ToArray<object>(), bdBusinessInfo.GetDynamicObjectType(), true).ToDictionary<DynamicObject, string>(d => d[0].ToString());
            foreach (object p in lstPK)
            {
                if (p == null)
                {
                    dynamicObjectList.Add(null);
                }
                else
                {
                    string key = p.ToString();
                    dynamicObjectList.Add(!bdDatasByPk.ContainsKey(key) ? null : bdDatasByPk[key]);
                }
            }
            return dynamicObjectList;
        }

        /// <summary>
        /// These two field types are the ones ParseField sends to ParseImageField.
        /// </summary>
        public static bool IsImageFileServerField(Field field)
        {
            return field is ImageFileServerField || field is PictureField;
        }

        /// <summary>
        /// Routes one field to the parser for its kind. fieldDatas is the column of per-row values
        /// for this field; when it is null, only type, caption and column name are registered. A
        /// base data field is parsed only for the listed lookup type codes, or a group field with
        /// code 1, and only when a lookup object is set. Otherwise it adds nothing to any
        /// dictionary.
        /// </summary>
        public static void ParseField(Context ctx, Field field, QueryInfo queryInfo, List<object> fieldDatas, MetadataXmlReader reader, Dictionary<string, Type> dicFieldType, Dictionary<string, List<object>> dicFieldValue, Dictionary<string, string> dicKey2Caption, Dictionary<string, string> dickey2FieldName)
        {
            if (field is BaseDataField)
            {
                BaseDataField baseDataField = field as BaseDataField;
                if ((baseDataField.LookUpType == 100 || baseDataField.LookUpType == 400 || (baseDataField.LookUpType == 402 || baseDataField.LookUpType == 401) || baseDataField is GroupField && baseDataField.LookUpType == 1) && baseDataField.LookUpObject != null)
                    DevReportUtils.ParseBaseDataField(ctx, baseDataField, queryInfo, fieldDatas, reader, dicFieldType, dicFieldValue, dicKey2Caption, dickey2FieldName);
            }
            else
            {
                // A flex field is routed here only when the query has reference select fields for
                // it, because ParseFlexField indexes that map without checking. Without such
                // fields it goes on to the checks below.
                if (field is RelatedFlexGroupField && queryInfo.SelectRefFieldsMap.ContainsKey(field.Key))
                {
                    DevReportUtils.ParseFlexField(ctx, (RelatedFlexGroupField)field, queryInfo, fieldDatas, dicFieldType, dicFieldValue, dicKey2Caption, dickey2FieldName);
                    return;
                }
                if (field is LargeTextField)
                {
                    DevReportUtils.ParseLargeTextField(ctx, (LargeTextField)field, fieldDatas, dicFieldType, dicFieldValue, dicKey2Caption, dickey2FieldName);
                    return;
                }
                if (DevReportUtils.IsImageFileServerField(field))
                {
                    DevReportUtils.ParseImageField(ctx, (FileServerField)field, fieldDatas, dicFieldType, dicFieldValue, dicKey2Caption, dickey2FieldName);
                    return;
                }
                // On the generic path the column name is the field key itself, and the caption
                // uses the current user's locale.
                if (!dicKey2Caption.ContainsKey(field.Key))
                    dicKey2Caption.Add(field.Key, field.Name[ctx.UserLocale.LCID]);
                if (!dickey2FieldName.ContainsKey(field.Key))
                    dickey2FieldName.Add(field.Key, field.Key);
                if (fieldDatas != null && !dicFieldValue.ContainsKey(field.Key))
                    dicFieldValue.Add(field.Key, fieldDatas);
                if (dicFieldType.ContainsKey(field.Key))
                    return;
                dicFieldType.Add(field.Key, FormDBUtils.GetDatatableFieldType(field));
            }
        }

        /// <summary>
        /// Loads the lookup form's metadata, then registers the field as a column of referenced
        /// primary keys. Each reference select field that the query lists for this field then
        /// becomes its own column, typed from the lookup form and filled per row from the
        /// referenced object. Value lists stay aligned with fieldDatas, one entry per row.
        /// </summary>
        public static void ParseBaseDataField(Context ctx, BaseDataField bdField, QueryInfo queryInfo, List<object> fieldDatas, MetadataXmlReader reader, Dictionary<string, Type> dicFieldType, Dictionary<string, List<object>> dicFieldValue, Dictionary<string, string> dicKey2Caption, Dictionary<string, string> dickey2FieldName)
        {
            bool noFieldDatas = fieldDatas == null;
            FormMetadata bdMetadata = (FormMetadata)reader.Load(bdField.LookUpObject.FormId, true, true, false, 0, false);
            BusinessInfo bdBusinessInfo = bdMetadata.BusinessInfo;
            LayoutInfo layoutInfo = bdMetadata.GetLayoutInfo();
            // Values are cast with "as", so any row value that is not a DynamicObject becomes null
            // and gives a null cell in every column below.
            List<DynamicObject> bdDatas = noFieldDatas ? null : fieldDatas.Select<object, DynamicObject>(d => d as DynamicObject).ToList<DynamicObject>();
            if (!dicKey2Caption.ContainsKey(bdField.Key))
                dicKey2Caption.Add(bdField.Key, bdField.Name[ctx.UserLocale.LCID]);
            if (!dickey2FieldName.ContainsKey(bdField.Key))
                dickey2FieldName.Add(bdField.Key, bdField.Key);
            if (!dicFieldType.ContainsKey(bdField.Key))
                dicFieldType.Add(bdField.Key, FormDBUtils.GetDatatableFieldType(bdField));
            if (!noFieldDatas && !dicFieldValue.ContainsKey(bdField.Key))
            {
                // Only the first property value of each referenced object is stored in the main
                // column, not the object itself.
                List<object> objectList = bdDatas.Select<DynamicObject, object>(b => b == null ? null : b[0]).ToList<object>();
                dicFieldValue.Add(bdField.Key, objectList);
            }
            if (!queryInfo.SelectRefFieldsMap.ContainsKey(bdField.Key))
                return;
            List<SelectField> refSelectFields = queryInfo.SelectRefFieldsMap[bdField.Key];
            foreach (SelectField selectField in refSelectFields)
            {
                // The select field that stands for the base data field itself is skipped, because
                // its column was registered above.
                if (!StringUtils.EqualsIgnoreCase(selectField.FieldName, bdField.Key))
                {
                    // Column names are cut to 30 characters, so select fields whose FieldName
                    // agrees in the first 30 characters share one column. The type and value
                    // checks below then keep the first one.
                    string columnName = DevReportUtils.GetColumnName(selectField.FieldName);
                    if (!dicKey2Caption.ContainsKey(selectField.Key))
                    {
                        string caption = selectField.Caption[ctx.UserLocale.LCID];
                        if (selectField is SelectLookUpField selectLookUpField)
                        {
                            // For a lookup display field the caption becomes
                            // "FieldName.DisplayCaption", for example "Material.Name", when the
                            // layout has an appearance for that display field.
                            FieldAppearance fieldAppearance = layoutInfo.GetFieldAppearance(selectLookUpField.DispalyFieldName);
                            if (fieldAppearance != null)
                                caption = string.Format("{0}.{1}", bdField.Name[ctx.UserLocale.LCID], fieldAppearance.Caption[ctx.UserLocale.LCID]);
                        }
                        dicKey2Caption.Add(selectField.Key, caption);
                    }
                    if (!dickey2FieldName.ContainsKey(selectField.Key))
                        dickey2FieldName.Add(selectField.Key, columnName);
                    // The last segment of the key names the property on the lookup form; for
                    // example "FMaterialId.FNumber" gives "FNumber".
                    string lastKey = DevReportUtils.GetLastKey(selectField.Key);
                    if (!dicFieldType.ContainsKey(columnName))
                    {
                        Field field = bdBusinessInfo.GetField(lastKey);
                        Type type;
                        // A nested base data field becomes a string column. An unknown property
                        // falls back to the select field's own type, and the master id property
                        // takes the type of the base data field column.
                        if (field != null)
                            type = !(field is BaseDataField) ? FormDBUtils.GetDatatableFieldType(field) : typeof(string);
                        else
                            type = FormDBUtils.GetDatatableFieldType(selectField.FieldType);
                        if (StringUtils.EqualsIgnoreCase(lastKey, bdField.LookUpObject.MasterIdFieldName))
                            type = FormDBUtils.GetDatatableFieldType(bdField);
                        dicFieldType.Add(columnName, type);
                    }
                    List<object> objectList = new List<object>();
                    if (!noFieldDatas && !dicFieldValue.ContainsKey(columnName))
                    {
                        foreach (DynamicObject bdData in bdDatas)
                        {
                            // Per row, a null reference gives null. The master id is read through
                            // the form's master id property when one exists, and otherwise through
                            // FormConst.MASTER_ID. Any other property is read with
                            // GetRefPropertyValue.
                            if (bdData == null)
                                objectList.Add(null);
                            else if (!StringUtils.EqualsIgnoreCase(lastKey, bdField.LookUpObject.MasterIdFieldName))
                            {
                                object refPropertyValue = bdField.GetRefPropertyValue((object)bdData, lastKey);
                                objectList.Add(refPropertyValue);
                            }
                            else if (bdBusinessInfo != null && bdBusinessInfo.GetForm().MasterIdDynamicProperty != null)
                            {
                                object masterId = bdBusinessInfo.GetForm().MasterIdDynamicProperty.GetValue(bdData);
                                objectList.Add(masterId);
                            }
                            else
                                objectList.Add(bdData[FormConst.MASTER_ID]);
                        }
                        dicFieldValue.Add(columnName, objectList);
                    }
                }
            }
        }

        /// <summary>
        /// Registers the flex field as a string column whose cell is the display text of all its
        /// sub-fields, then adds one string column for each display-property reference select
        /// field. A null row value gives a null cell in each column. The query map must contain
        /// this field's key, which ParseField checks before calling.
        /// </summary>
        public static void ParseFlexField(Context ctx, RelatedFlexGroupField flexField, QueryInfo queryInfo, List<object> fieldDatas, Dictionary<string, Type> dicFieldType, Dictionary<string, List<object>> dicFieldValue, Dictionary<string, string> dicKey2Caption, Dictionary<string, string> dickey2FieldName)
        {
            bool noFieldDatas = fieldDatas == null;
            if (!dickey2FieldName.ContainsKey(flexField.Key))
                dickey2FieldName.Add(flexField.Key, flexField.FieldName);
            if (!dicKey2Caption.ContainsKey(flexField.Key))
                dicKey2Caption.Add(flexField.Key, flexField.Name[ctx.UserLocale.LCID]);
            if (!dicFieldType.ContainsKey(flexField.Key))
                dicFieldType.Add(flexField.Key, typeof(string));
            if (!noFieldDatas && !dicFieldValue.ContainsKey(flexField.Key))
            {
                List<object> objectList = new List<object>();
                JSONArray jsonArray = null;
                // Sub-fields are bound in Tabindex order, so the parts of the display text joined
                // with ";" follow that order.
                List<Field> flexFields = flexField.RelateFlexBusinessInfo.GetFieldList().OrderBy<Field, int>(p => p.Tabindex).ToList<Field>();
                foreach (object fieldData in fieldDatas)
                {
                    if (fieldData != null)
                    {
                        jsonArray = new JSONArray();
                        foreach (Field field in flexFields)
                            flexField.GetBindSinleValue(field.Key, fieldData as DynamicObject, jsonArray, 0, false);
                        objectList.Add(flexField.GetDisplayName(jsonArray, ";"));
                    }
                    else
                        objectList.Add(null);
                }
                dicFieldValue.Add(flexField.Key, objectList);
            }
            List<SelectField> refSelectFields = queryInfo.SelectRefFieldsMap[flexField.Key];
            foreach (SelectField selectField in refSelectFields)
            {
                if (!StringUtils.EqualsIgnoreCase(selectField.FieldName, flexField.Key))
                {
                    // The column name is the select field key with dots replaced by underscores,
                    // cut to 30 characters.
                    string columnName = DevReportUtils.GetColumnName(selectField.Key.Replace('.', '_'));
                    SelectFlexField selectFlexField = selectField as SelectFlexField;
                    // Only display properties become columns, and one whose display field name is
                    // "FOPCODE" is skipped.
                    if (selectFlexField != null && selectFlexField.IsDisplayProperty && !StringUtils.EqualsIgnoreCase("FOPCODE", selectFlexField.DispalyFieldName))
                    {
                        if (!dicFieldType.ContainsKey(columnName))
                            dicFieldType.Add(columnName, typeof(string));
                        if (!dickey2FieldName.ContainsKey(selectField.Key))
                            dickey2FieldName.Add(selectField.Key, columnName);
                        if (!dicKey2Caption.ContainsKey(selectField.Key))
                            dicKey2Caption.Add(selectField.Key, selectField.Caption[ctx.UserLocale.LCID]);
                        if (!noFieldDatas && !dicFieldValue.ContainsKey(columnName))
                        {
                            List<object> objectList = new List<object>();
                            foreach (object fieldData in fieldDatas)
                            {
                                if (fieldData == null)
                                {
                                    objectList.Add(null);
                                }
                                else
                                {
                                    // For a select field that is not a lookup, only the sub-field
                                    // named by the last key segment is bound, and its display text
                                    // is stored.
                                    if (!(selectField is SelectFlexLookUpField flexLookUpField))
                                    {
                                        JSONArray jsonArray = new JSONArray();
                                        string lastKey = DevReportUtils.GetLastKey(selectField.Key);
                                        if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(lastKey))
                                        {
                                            flexField.GetBindSinleValue(lastKey, fieldData as DynamicObject, jsonArray, 0, false);
                                            objectList.Add(flexField.GetDisplayName(jsonArray, ";"));
                                        }
                                        else
                                            objectList.Add(null);
                                    }
                                    else if (flexLookUpField.LookUpField2 == null)
                                    {
                                        objectList.Add(null);
                                    }
                                    else
                                    {
                                        Field field = (Field)flexLookUpField.LookUpField2;
                                        // A row whose object type lacks the lookup property gives
                                        // null instead of an indexer failure.
                                        if (!((DynamicObject)fieldData).DynamicObjectType.Properties.ContainsKey(field.PropertyName))
                                        {
                                            objectList.Add(null);
                                        }
                                        else
                                        {
                                            object lookUpValue = ((DynamicObject)fieldData)[field.PropertyName];
                                            if (lookUpValue == null)
                                            {
                                                objectList.Add(null);
                                            }
                                            else
                                            {
                                                // A base data lookup gives the name or number
                                                // property value, whichever one's key equals the
                                                // last key segment, and null otherwise. Any other
                                                // lookup type gives the raw value as a string. Each
                                                // continue moves on to the next row after exactly
                                                // one value has been added, which keeps the list
                                                // aligned with fieldDatas.
                                                switch (field)
                                                {
                                                    case BaseDataField _:
                                                        DynamicObject lookUpObject = (DynamicObject)lookUpValue;
                                                        if (((BaseDataField)field).NameProperty == null && ((BaseDataField)field).NumberProperty == null)
                                                        {
                                                            objectList.Add(null);
                                                            continue;
                                                        }
                                                        string lastKey = DevReportUtils.GetLastKey(selectField.Key);
                                                        if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(lastKey))
                                                        {
                                                            objectList.Add(null);
                                                            continue;
                                                        }
                                                        if (((BaseDataField)field).NameProperty != null && StringUtils.EqualsIgnoreCase(lastKey, ((BaseDataField)field).NameProperty.Key))
                                                        {
                                                            objectList.Add(lookUpObject[((BaseDataField)field).NameProperty.PropertyName]);
                                                            continue;
                                                        }
                                                        if (((BaseDataField)field).NumberProperty != null && StringUtils.EqualsIgnoreCase(lastKey, ((BaseDataField)field).NumberProperty.Key))
                                                        {
                                                            objectList.Add(lookUpObject[((BaseDataField)field).NumberProperty.PropertyName]);
                                                            continue;
                                                        }
                                                        objectList.Add(null);
                                                        continue;
                                                    default:
                                                        objectList.Add(lookUpValue.ToString());
                                                        continue;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            dicFieldValue.Add(columnName, objectList);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Registers two string columns for a large text field: one under the field key for the
        /// text and one under TagFieldName for the decoded content. Each caption gets a localized
        /// suffix loaded from resources. Row values must be the Tuples that GetFieldValue returns
        /// for this field type.
        /// </summary>
        public static void ParseLargeTextField(Context ctx, LargeTextField largeTextField, List<object> fieldDatas, Dictionary<string, Type> dicFieldType, Dictionary<string, List<object>> dicFieldValue, Dictionary<string, string> dicKey2Caption, Dictionary<string, string> dickey2FieldName)
        {
            bool noFieldDatas = fieldDatas == null;
            if (!dicKey2Caption.ContainsKey(largeTextField.Key))
                dicKey2Caption.Add(largeTextField.Key, largeTextField.Name[ctx.UserLocale.LCID] + ResManager.LoadKDString("_标题", "002002000005099", SubSystemType.BOS, new object[0]));
            if (!dickey2FieldName.ContainsKey(largeTextField.Key))
                dickey2FieldName.Add(largeTextField.Key, largeTextField.Key);
            if (!dicFieldType.ContainsKey(largeTextField.Key))
                dicFieldType.Add(largeTextField.Key, typeof(string));
            if (!noFieldDatas && !dicFieldValue.ContainsKey(largeTextField.Key))
            {
                // Each row value is cast to Tuple, so a null or differently shaped value throws
                // here instead of giving a null cell.
                List<object> objectList = fieldDatas.Select<object, object>(d => ((Tuple<object, object>)d).Item1).ToList<object>();
                dicFieldValue.Add(largeTextField.Key, objectList);
            }
            if (!dicKey2Caption.ContainsKey(largeTextField.TagFieldName))
                dicKey2Caption.Add(largeTextField.TagFieldName, largeTextField.Name[ctx.UserLocale.LCID] + ResManager.LoadKDString("_内容", "002002000005100", SubSystemType.BOS, new object[0]));
            if (!dickey2FieldName.ContainsKey(largeTextField.TagFieldName))
                dickey2FieldName.Add(largeTextField.TagFieldName, largeTextField.TagFieldName);
            if (!dicFieldType.ContainsKey(largeTextField.TagFieldName))
                dicFieldType.Add(largeTextField.TagFieldName, typeof(string));
            if (noFieldDatas || dicFieldValue.ContainsKey(largeTextField.TagFieldName))
                return;
            List<object> tagValues = fieldDatas.Select<object, object>(d => ((Tuple<object, object>)d).Item2).ToList<object>();
            List<object> tagTexts = new List<object>();
            // A null tag gives an empty string and a byte array is decoded as UTF-8. A tag of any
            // other type adds no entry.
            foreach (object tagValue in tagValues)
            {
                if (tagValue == null)
                    tagTexts.Add(string.Empty);
                else if (tagValue is byte[] bytes)
                {
                    tagTexts.Add(Encoding.UTF8.GetString(bytes));
                }
            }
            dicFieldValue.Add(largeTextField.TagFieldName, tagTexts);
        }

        /// <summary>
        /// Registers a byte-array column and fills it with image bytes, one entry per row. Distinct
        /// non-blank values are fetched in parallel batches through GetImageByte and merged by
        /// trimmed key. Each row value is then trimmed and looked up, and blank or unmatched values
        /// give null.
        /// </summary>
        public static void ParseImageField(Context ctx, FileServerField fileSrvField, List<object> fieldDatas, Dictionary<string, Type> dicFieldType, Dictionary<string, List<object>> dicFieldValue, Dictionary<string, string> dicKey2Caption, Dictionary<string, string> dickey2FieldName)
        {
            bool noFieldDatas = fieldDatas == null;
            if (!dicKey2Caption.ContainsKey(fileSrvField.Key))
                dicKey2Caption.Add(fileSrvField.Key, fileSrvField.Name[ctx.UserLocale.LCID]);
            if (!dickey2FieldName.ContainsKey(fileSrvField.Key))
                dickey2FieldName.Add(fileSrvField.Key, fileSrvField.Key);
            if (!dicFieldType.ContainsKey(fileSrvField.Key))
                dicFieldType.Add(fileSrvField.Key, typeof(byte[]));
            if (noFieldDatas)
                return;
            Dictionary<string, byte[]> imagesByKey = new Dictionary<string, byte[]>();
            // Duplicates are removed before trimming, so " a" and "a" are both fetched, but they
            // share one trimmed key and only the first result is kept.
            List<string> imageIds = fieldDatas.Select<object, string>(d => Convert.ToString(d)).Where<string>(d => !ObjectUtils.IsNullOrEmptyOrWhiteSpace(d)).Distinct<string>().ToList<string>();
            if (imageIds.Count > 0)
            {
                TaskFactory taskFactory = new TaskFactory();
                List<Task<Dictionary<string, byte[]>>> tasks = new List<Task<Dictionary<string, byte[]>>>();
                // The batch size is the count divided by five, rounded up, so there are at most
                // five tasks. With 12 ids the size is 11/5+1 = 3, giving four batches of 3; with 3
                // ids the size is 1, giving three batches.
                int batchSize = (imageIds.Count - 1) / 5 + 1;
                int batchNo = 1;
                List<string> rangeData;
                // Each pass takes the next slice by batch number, and the loop ends when Skip runs
                // past the end and returns an empty slice.
                for (rangeData = imageIds.Skip<string>((batchNo - 1) * batchSize).Take<string>(batchSize).ToList<string>(); rangeData.Count > 0; rangeData = imageIds.Skip<string>((batchNo - 1) * batchSize).Take<string>(batchSize).ToList<string>())
                {
                    Task<Dictionary<string, byte[]>> task = taskFactory.StartNew<Dictionary<string, byte[]>>(new Func<object, Dictionary<string, byte[]>>(DevReportUtils.GetImageByte), new Tuple<Context, List<string>>(ctx, rangeData));
                    tasks.Add(task);
                    ++batchNo;
                }
                // All batches must finish before their results are merged. Errors for single
                // images are caught inside GetImageByte and come back as null bytes.
                Task.WaitAll(tasks.ToArray());
                foreach (Task<Dictionary<string, byte[]>> task in tasks)
                {
                    foreach (KeyValuePair<string, byte[]> keyValuePair in task.Result)
                    {
                        if (!imagesByKey.ContainsKey(keyValuePair.Key))
                            imagesByKey.Add(keyValuePair.Key, keyValuePair.Value);
                    }
                }
            }
            List<object> objectList = new List<object>();
            foreach (object imageId in fieldDatas)
            {
                if (imageId == null || ObjectUtils.IsNullOrEmptyOrWhiteSpace(imageId.ToString()))
                {
                    objectList.Add(null);
                }
                else
                {
                    string key = imageId.ToString().Trim();
                    if (!imagesByKey.ContainsKey(key))
                    {
                        objectList.Add(null);
                    }
                    else
                    {
                        objectList.Add(imagesByKey[key]);
                    }
                }
            }
            // The values are computed even when the key already has a value list; in that case the
            // existing list is kept.
            if (dicFieldValue.ContainsKey(fileSrvField.Key))
                return;
            dicFieldValue.Add(fileSrvField.Key, objectList);
        }

        /// <summary>
        /// Task body for one batch. It expects a Tuple of context and id list and returns an empty
        /// dictionary for anything else, for a null item or for an empty list. Ids are trimmed, and
        /// an id that repeats after trimming is fetched only once.
        /// </summary>
        private static Dictionary<string, byte[]> GetImageByte(object pData)
        {
            Dictionary<string, byte[]> imageBytesById = new Dictionary<string, byte[]>();
            if (!(pData is Tuple<Context, List<string>> tuple) || tuple.Item1 == null || tuple.Item2 == null || tuple.Item2.Count == 0)
                return imageBytesById;
            Context ctx = tuple.Item1;
            List<string> imageIds = tuple.Item2;
            foreach (string imageId in imageIds)
            {
                string key = imageId.Trim();
                if (!imageBytesById.ContainsKey(key))
                {
                    imageBytesById.Add(key, DevReportUtils.GetImageByte(ctx, key));
                }
            }
            return imageBytesById;
        }

        /// <summary>
        /// Reads the controlling field's value for the current row, but only when the query selects
        /// that field; otherwise it returns null. The owning entity decides where the value is read
        /// from: the current row, the bill object, the first row of a sub-head collection, or a
        /// parent row found by walking up from a subentry row. Any other case returns null.
        /// </summary>
        public static object GetControlFieldData(Field ctrlField, BusinessInfo busiInfo, Entity currentEntity, DynamicObject entityData, DynamicObject billData)
        {
            if (ctrlField != null && busiInfo.GetQueryInfo().SelectFields.Any<SelectField>(e => StringUtils.EqualsIgnoreCase(e.Key, ctrlField.Key)))
            {
                if (!StringUtils.EqualsIgnoreCase(ctrlField.Entity.Id, currentEntity.Id))
                {
                    if (ctrlField.Entity is HeadEntity)
                        return DevReportUtils.GetFieldValue(ctrlField, billData);
                    if (ctrlField.Entity is SubHeadEntity)
                    {
                        DynamicObjectCollection entityValue = DevReportUtils.GetEntityValue(ctrlField.Entity, billData);
                        if (entityValue != null && entityValue.Count > 0)
                            return DevReportUtils.GetFieldValue(ctrlField, entityValue[0]);
                    }
                    else if (currentEntity is SubEntryEntity subEntryEntity)
                    {
                        List<Entity> entityChain = DevReportUtils.GetEntityChain(subEntryEntity);
                        DynamicObject fieldValue = entityData;
                        // The walk starts at the innermost level, where the current row belongs,
                        // and moves up one Parent per step in line with the chain. For chain [E,
                        // S] the S row does not match, its parent E row does, and that row is
                        // read.
                        for (int index = entityChain.Count - 1; index >= 0; --index)
                        {
                            if (StringUtils.EqualsIgnoreCase(entityChain[index].Id, ctrlField.Entity.Id))
                                return DevReportUtils.GetFieldValue(ctrlField, fieldValue);
                            fieldValue = fieldValue.Parent as DynamicObject;
                            if (fieldValue == null)
                                break;
                        }
                    }
                }
                else
                    return DevReportUtils.GetFieldValue(ctrlField, entityData);
            }
            return null;
        }

        /// <summary>
        /// Any enum value not listed falls back to string, the same as String.
        /// </summary>
        public static Type GetPKType(EnumPkFieldType type)
        {
            switch (type)
            {
                case EnumPkFieldType.Int:
                    return typeof(int);
                case EnumPkFieldType.Long:
                    return typeof(long);
                case EnumPkFieldType.String:
                    return typeof(string);
                default:
                    return typeof(string);
            }
        }

        /// <summary>
        /// Keeps the input fields whose key is among the query's select field keys, in input order,
        /// comparing keys by exact case.
        /// </summary>
        public static List<Field> GetNeedFields(List<Field> fields, BusinessInfo busiInfo)
        {
            List<string> selectflds = busiInfo.GetQueryInfo().SelectFields.Select<SelectField, string>(f => f.Key).ToList<string>();
            return fields.Where<Field>(f => selectflds.Contains(f.Key)).ToList<Field>();
        }

        /// <summary>
        /// Goes through the query's select keys in order and takes the field with a matching key,
        /// ignoring case. The field is kept when some bound column string contains
        /// "baseTableName.key" as a substring. Because the match is on substrings, "T.F1" also
        /// matches a column "T.F10". A key that is listed twice adds its field twice.
        /// </summary>
        public static List<Field> GetNeedFieldByBindCols(
          List<Field> fieldList, BusinessInfo info, string baseTableName, List<string> bingCols)
        {
            List<string> selectKeys = info.GetQueryInfo().SelectFields.Select<SelectField, string>(f => f.Key).ToList<string>();
            List<Field> fieldByBindCols = new List<Field>();
            foreach (string key in selectKeys)
            {
                string bindKey = string.Format("{0}.{1}", baseTableName, key);
                Field field = fieldList.FirstOrDefault<Field>(f => StringUtils.EqualsIgnoreCase(f.Key, key));
                if (bingCols.Any<string>(f => f.Contains(bindKey)) && field != null)
                    fieldByBindCols.Add(field);
            }
            return fieldByBindCols;
        }

        /// <summary>
        /// 获取全部需要的字段，包括控制字段
        /// </summary>
        public static List<Field> GetNeedFieldsIncludeControlField(List<Field> fields, BusinessInfo busiInfo)
        {
            // A field's control field is added only when the control field's entity Seq is not
            // greater than the field's own entity Seq. After the union with the input fields, only
            // fields selected by the query are returned.
            List<string> selectflds = busiInfo.GetQueryInfo().SelectFields.Select<SelectField, string>(f => f.Key).ToList<string>();
            List<Field> controlFields = ((IEnumerable<Field>)(fields.Where(f => f.ControlField != null && f.ControlField.Entity.Seq <= f.Entity.Seq).Select(f => f.ControlField
            ).Distinct())).ToList();
            List<Field> allFields = fields.Union(controlFields).Distinct().ToList();
            return allFields.Where(f => selectflds.Contains(f.Key)).ToList();
        }

        /// <summary>
        /// Gets image bytes in a fixed order. First comes the cache under the trimmed value, then a
        /// file server download when the value parses as a Guid. Otherwise the value is treated as
        /// an address and downloaded only over http or https. Each successful fetch is cached,
        /// while null, blank, other schemes and errors return null and are not cached, so they are
        /// tried again on the next call.
        /// </summary>
        public static byte[] GetImageByte(Context ctx, object value)
        {
            if (value == null)
                return null;
            try
            {
                string cacheKey = value.ToString().Trim();
                if (CacheUtil.GetCache(ctx.GetAreaCacheKey(), "DevRpt_Cache_ImageRegion", cacheKey) is byte[] cache)
                    return cache;
                if (Guid.TryParse(value.ToString(), out Guid _))
                {
                    IUpDownloadService upDownloadService = FileServiceContainer.GetUpDownloadService();
                    TFileInfo pFileInfo = new TFileInfo()
                    {
                        FileId = value.ToString(),
                        CTX = ctx
                    };
                    byte[] fileData = upDownloadService.GetFileData(pFileInfo);
                    CacheUtil.SetCache(ctx.GetAreaCacheKey(), "DevRpt_Cache_ImageRegion", cacheKey, fileData);
                    return fileData;
                }
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(value))
                    return null;
                // UriBuilder gives a value without a scheme the http scheme, so a bare host and
                // path is downloaded over http.
                Uri uri = new UriBuilder(value.ToString()).Uri;
                if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                    return null;
                using (WebClient webClient = new WebClient())
                {
                    byte[] imageData = webClient.DownloadData(uri);
                    CacheUtil.SetCache(ctx.GetAreaCacheKey(), "DevRpt_Cache_ImageRegion", cacheKey, imageData);
                    return imageData;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("万能报表", "获取图片字段数据异常！", ex);
                return null;
            }
        }

        /// <summary>
        /// Cuts a column name to at most 30 characters; a name of 35 characters keeps its first 30.
        /// </summary>
        public static string GetColumnName(string colName)
        {
            return colName.Length > 30 ? colName.Substring(0, 30) : colName;
        }

        /// <summary>
        /// Returns the segment after the last dot, for example "A.B.C" gives "C". A key without
        /// dots is returned whole, because Split always yields at least one element.
        /// </summary>
        private static string GetLastKey(string fullKey)
        {
            return fullKey.Split('.').LastOrDefault<string>();
        }
    }
}
