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

    public class DevReportUtils
    {
        public static List<DynamicObject> GetEntityDatas(Entity entity, DynamicObject billData)
        {
            if (billData == null)
                return (List<DynamicObject>)null;
            if (entity is HeadEntity)
                return new List<DynamicObject>()
          {
            billData
          };
            if (!(entity is SubEntryEntity))
                return DevReportUtils.GetSubEntityDatas(entity, new List<DynamicObject>()
        {
          billData
        });
            List<Entity> entityChain = DevReportUtils.GetEntityChain((SubEntryEntity)entity);
            List<DynamicObject> parentDatas = new List<DynamicObject>()
        {
          billData
        };
            List<DynamicObject> dynamicObjectList = (List<DynamicObject>)null;
            foreach (Entity current in entityChain)
            {
                dynamicObjectList = DevReportUtils.GetSubEntityDatas(current, parentDatas);
                parentDatas = dynamicObjectList;
            }
            return dynamicObjectList;
        }

        public static List<DynamicObject> GetSubEntityDatas(Entity entity, List<DynamicObject> parentDatas)
        {
            List<DynamicObject> dynamicObjectList = new List<DynamicObject>();
            foreach (DynamicObject dynamicObject in parentDatas)
            {
                DynamicObjectCollection entityValue = DevReportUtils.GetEntityValue(entity, dynamicObject);
                if (entityValue != null && ((Collection<DynamicObject>)entityValue).Count > 0)
                    dynamicObjectList.AddRange((IEnumerable<DynamicObject>)entityValue);
            }
            return dynamicObjectList;
        }

        public static DynamicObjectCollection GetEntityValue(Entity entity, DynamicObject obj)
        {
            try
            {
                return entity.DynamicProperty.GetValue<DynamicObjectCollection>(obj);
            }
            catch
            {
                return (DynamicObjectCollection)null;
            }
        }

        public static object GetFieldValue(Field field, DynamicObject obj)
        {
            if (obj == null)
                return (object)null;
            try
            {
                if (field is LargeTextField)
                {
                    string fieldValue = field.GetFieldValue(obj) as string;
                    object obj1 = ((LargeTextField)field).TagDynamicProperty.GetValue(obj);
                    return (object)new Tuple<object, object>((object)fieldValue, obj1);
                }
                if (field is BasePropertyField)
                {
                    BasePropertyField basePropertyField = (BasePropertyField)field;
                    object key = (object)null;
                    if (((Field)basePropertyField).ControlField is BaseDataField controlField)
                    {
                        DynamicObject fieldValue = ((Field)controlField).GetFieldValue(obj) as DynamicObject;
                        if (fieldValue != null && basePropertyField.SrcDisplayFieldName != null)
                        {
                            key = controlField.GetRefPropertyValue2(fieldValue, basePropertyField.SrcDisplayFieldName);
                            if (key is DynamicObject)
                            {
                                DynamicObject srcDynObj = (DynamicObject)key;
                                DynamicProperty nameProperty = LocaleHelper.GetNameProperty(srcDynObj.DynamicObjectType);
                                key = nameProperty == null ? (object)null : nameProperty.GetValue(srcDynObj);
                            }
                        }
                    }
                    return key;
                }
                if (field is BaseDataField)
                    return field.DynamicProperty.GetValue(obj);
                object obj2 = field.GetFieldValue(obj);
                if (obj2 is LocaleValue)
                    return (object)obj2.ToString();
                return obj2;
            }
            catch
            {
                return (object)null;
            }
        }

        public static List<Entity> GetEntityChain(SubEntryEntity subEntryEntity)
        {
            List<Entity> entityList = new List<Entity>();
            entityList.Add((Entity)subEntryEntity);
            EntryEntity parentEntity = subEntryEntity.ParentEntity;
            entityList.Add((Entity)parentEntity);
            while (parentEntity is SubEntryEntity subEntryEntity1)
            {
                parentEntity = subEntryEntity1.ParentEntity;
                entityList.Add((Entity)parentEntity);
            }
            entityList.Reverse();
            return entityList;
        }

        public static string GetEntityBindingPath(Entity entity, BusinessInfo billBusiInfo)
        {
            Entity entity1 = ((IEnumerable<Entity>)billBusiInfo.Entrys).FirstOrDefault((Func<Entity, bool>)(e => e is HeadEntity));
            if (entity1 == null)
                return (string)null;
            if (entity is HeadEntity)
                return entity.TableName;
            if (entity is SubEntryEntity)
            {
                List<Entity> entityChain = DevReportUtils.GetEntityChain((SubEntryEntity)entity);
                string str = string.Join(".", entityChain.Select<Entity, string>((Func<Entity, string>)(c => string.Format("{0}_{1}", (object)"R", (object)c.TableName))));
                return string.Format("{0}.{1}", (object)entity1.TableName, (object)str);
            }
            return string.Format("{0}.{1}_{2}", (object)entity1.TableName, (object)"R", (object)entity.TableName);
        }

        public static string GetBdTableName(BaseDataField bdField, HeadEntity bdHeadEntity, Entity entity, BusinessInfo billBusiInfo)
        {
            string entityBindingPath = DevReportUtils.GetEntityBindingPath(entity, billBusiInfo);
            if (string.IsNullOrEmpty(entityBindingPath))
                return (string)null;
            string str1 = string.Format("{0}_{1}", (object)bdHeadEntity.TableName, (object)bdField.FieldName);
            string str2 = string.Format("{0}_{1}", (object)entityBindingPath, (object)str1).Replace(".", "_");
            return str2.ToUpperInvariant();
        }

        public static List<DynamicObject> GetBdDatas(BaseDataField bdField, DynamicObject billData)
        {
            if (billData == null)
                return (List<DynamicObject>)null;
            return ((IEnumerable<DynamicObject>)((IEnumerable<DynamicObject>)((IEnumerable<DynamicObject>)DevReportUtils.GetEntityDatas(((Field)bdField).Entity, billData).Select<DynamicObject, DynamicObject>((Func<DynamicObject, DynamicObject>)(e => DevReportUtils.GetFieldValue((Field)bdField, e) as DynamicObject)).Where<DynamicObject>((Func<DynamicObject, bool>)(e => e != null)).DistinctBy<DynamicObject, object>((Func<DynamicObject, object>)(e => e[0]))))).ToList<DynamicObject>();
        }

        public static List<DynamicObject> GetFullBdDatas(List<object> lstPK, BusinessDataReader reader, BusinessInfo bdBusinessInfo)
        {
            List<DynamicObject> dynamicObjectList = new List<DynamicObject>();
            Dictionary<string, DynamicObject> dictionary = reader.Load(((IEnumerable<object>)lstPK.Where<object>((Func<object, bool>)(p => p != null)).DistinctBy<object, string>((Func<object, string>)(p => p.ToString()))).ToArray<object>(), bdBusinessInfo.GetDynamicObjectType(), true).ToDictionary<DynamicObject, string>((Func<DynamicObject, string>)(d => d[0].ToString()));
            foreach (object p in lstPK)
            {
                if (p == null)
                {
                    dynamicObjectList.Add((DynamicObject)null);
                }
                else
                {
                    string key = p.ToString();
                    dynamicObjectList.Add(!dictionary.ContainsKey(key) ? (DynamicObject)null : dictionary[key]);
                }
            }
            return dynamicObjectList;
        }

        public static bool IsImageFileServerField(Field field)
        {
            return field is ImageFileServerField || field is PictureField;
        }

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

        public static void ParseBaseDataField(Context ctx, BaseDataField bdField, QueryInfo queryInfo, List<object> fieldDatas, MetadataXmlReader reader, Dictionary<string, Type> dicFieldType, Dictionary<string, List<object>> dicFieldValue, Dictionary<string, string> dicKey2Caption, Dictionary<string, string> dickey2FieldName)
        {
            bool flag = fieldDatas == null;
            FormMetadata loadService = (FormMetadata)reader.Load(bdField.LookUpObject.FormId, true, true, false, 0, false);
            BusinessInfo businessInfo1 = loadService.BusinessInfo;
            LayoutInfo layoutInfo = loadService.GetLayoutInfo();
            List<DynamicObject> list = flag ? (List<DynamicObject>)null : fieldDatas.Select<object, DynamicObject>((Func<object, DynamicObject>)(d => d as DynamicObject)).ToList<DynamicObject>();
            if (!dicKey2Caption.ContainsKey(bdField.Key))
                dicKey2Caption.Add(bdField.Key, bdField.Name[ctx.UserLocale.LCID]);
            if (!dickey2FieldName.ContainsKey(bdField.Key))
                dickey2FieldName.Add(bdField.Key, bdField.Key);
            if (!dicFieldType.ContainsKey(bdField.Key))
                dicFieldType.Add(bdField.Key, FormDBUtils.GetDatatableFieldType((Field)bdField));
            if (!flag && !dicFieldValue.ContainsKey(bdField.Key))
            {
                List<object> objectList = ((IEnumerable<DynamicObject>)list).Select<DynamicObject, object>((Func<DynamicObject, object>)(b => b == null ? (object)null : b[0])).ToList<object>();
                dicFieldValue.Add(bdField.Key, objectList);
            }
            if (!queryInfo.SelectRefFieldsMap.ContainsKey(bdField.Key))
                return;
            List<SelectField> selectField = queryInfo.SelectRefFieldsMap[bdField.Key];
            foreach (SelectField selectField1 in selectField)
            {
                if (!StringUtils.EqualsIgnoreCase(selectField1.FieldName, bdField.Key))
                {
                    string columnName = DevReportUtils.GetColumnName(selectField1.FieldName);
                    if (!dicKey2Caption.ContainsKey(selectField1.Key))
                    {
                        string str = selectField1.Caption[ctx.UserLocale.LCID];
                        if (selectField1 is SelectLookUpField selectLookUpField)
                        {
                            FieldAppearance fieldAppearance = layoutInfo.GetFieldAppearance(selectLookUpField.DispalyFieldName);
                            if (fieldAppearance != null)
                                str = string.Format("{0}.{1}", (object)bdField.Name[ctx.UserLocale.LCID], (object)fieldAppearance.Caption[ctx.UserLocale.LCID]);
                        }
                        dicKey2Caption.Add(selectField1.Key, str);
                    }
                    if (!dickey2FieldName.ContainsKey(selectField1.Key))
                        dickey2FieldName.Add(selectField1.Key, columnName);
                    string lastKey = DevReportUtils.GetLastKey(selectField1.Key);
                    if (!dicFieldType.ContainsKey(columnName))
                    {
                        Field field = businessInfo1.GetField(lastKey);
                        Type type;
                        if (field != null)
                            type = !(field is BaseDataField) ? FormDBUtils.GetDatatableFieldType(field) : typeof(string);
                        else
                            type = FormDBUtils.GetDatatableFieldType(selectField1.FieldType);
                        if (StringUtils.EqualsIgnoreCase(lastKey, bdField.LookUpObject.MasterIdFieldName))
                            type = FormDBUtils.GetDatatableFieldType((Field)bdField);
                        dicFieldType.Add(columnName, type);
                    }
                    List<object> objectList = new List<object>();
                    if (!flag && !dicFieldValue.ContainsKey(columnName))
                    {
                        foreach (DynamicObject dynamicObject in list)
                        {
                            if (dynamicObject == null)
                                objectList.Add((object)null);
                            else if (!StringUtils.EqualsIgnoreCase(lastKey, bdField.LookUpObject.MasterIdFieldName))
                            {
                                object refPropertyValue = bdField.GetRefPropertyValue((object)dynamicObject, lastKey);
                                objectList.Add(refPropertyValue);
                            }
                            else if (businessInfo1 != null && businessInfo1.GetForm().MasterIdDynamicProperty != null)
                            {
                                object obj = businessInfo1.GetForm().MasterIdDynamicProperty.GetValue((object)dynamicObject);
                                objectList.Add(obj);
                            }
                            else
                                objectList.Add(dynamicObject[FormConst.MASTER_ID]);
                        }
                        dicFieldValue.Add(columnName, objectList);
                    }
                }
            }
        }

        public static void ParseFlexField(Context ctx, RelatedFlexGroupField flexField, QueryInfo queryInfo, List<object> fieldDatas, Dictionary<string, Type> dicFieldType, Dictionary<string, List<object>> dicFieldValue, Dictionary<string, string> dicKey2Caption, Dictionary<string, string> dickey2FieldName)
        {
            bool flag = fieldDatas == null;
            if (!dickey2FieldName.ContainsKey(flexField.Key))
                dickey2FieldName.Add(flexField.Key, flexField.FieldName);
            if (!dicKey2Caption.ContainsKey(flexField.Key))
                dicKey2Caption.Add(flexField.Key, flexField.Name[ctx.UserLocale.LCID]);
            if (!dicFieldType.ContainsKey(flexField.Key))
                dicFieldType.Add(flexField.Key, typeof(string));
            if (!flag && !dicFieldValue.ContainsKey(flexField.Key))
            {
                List<object> objectList = new List<object>();
                JSONArray jsonArray = (JSONArray)null;
                List<Field> list = ((IEnumerable<Field>)flexField.RelateFlexBusinessInfo.GetFieldList().OrderBy<Field, int>((Func<Field, int>)(p => p.Tabindex))).ToList<Field>();
                foreach (object fieldData in fieldDatas)
                {
                    if (fieldData != null)
                    {
                        jsonArray = new JSONArray();
                        foreach (Field field in list)
                            flexField.GetBindSinleValue(field.Key, fieldData as DynamicObject, jsonArray, 0, false);
                        string displayName = flexField.GetDisplayName((object)jsonArray, ";");
                        objectList.Add((object)displayName);
                    }
                    else
                        objectList.Add((object)null);
                }
                dicFieldValue.Add(flexField.Key, objectList);
            }
            List<SelectField> selectField = queryInfo.SelectRefFieldsMap[flexField.Key];
            foreach (SelectField selectField1 in selectField)
            {
                if (!StringUtils.EqualsIgnoreCase(selectField1.FieldName, flexField.Key))
                {
                    string columnName = DevReportUtils.GetColumnName(selectField1.Key.Replace('.', '_'));
                    SelectFlexField selectFlexField = selectField1 as SelectFlexField;
                    if (selectFlexField != null && selectFlexField.IsDisplayProperty && !StringUtils.EqualsIgnoreCase("FOPCODE", selectFlexField.DispalyFieldName))
                    {
                        if (!dicFieldType.ContainsKey(columnName))
                            dicFieldType.Add(columnName, typeof(string));
                        if (!dickey2FieldName.ContainsKey(selectField1.Key))
                            dickey2FieldName.Add(selectField1.Key, columnName);
                        if (!dicKey2Caption.ContainsKey(selectField1.Key))
                            dicKey2Caption.Add(selectField1.Key, selectField1.Caption[ctx.UserLocale.LCID]);
                        if (!flag && !dicFieldValue.ContainsKey(columnName))
                        {
                            List<object> objectList = new List<object>();
                            foreach (object fieldData in fieldDatas)
                            {
                                if (fieldData == null)
                                {
                                    objectList.Add((object)null);
                                }
                                else
                                {
                                    if (!(selectField1 is SelectFlexLookUpField flexLookUpField))
                                    {
                                        JSONArray jsonArray = new JSONArray();
                                        string lastKey = DevReportUtils.GetLastKey(selectField1.Key);
                                        if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace((object)lastKey))
                                        {
                                            flexField.GetBindSinleValue(lastKey, fieldData as DynamicObject, jsonArray, 0, false);
                                            objectList.Add((object)flexField.GetDisplayName((object)jsonArray, ";"));
                                        }
                                        else
                                            objectList.Add((object)null);
                                    }
                                    else if (flexLookUpField.LookUpField2 == null)
                                    {
                                        objectList.Add((object)null);
                                    }
                                    else
                                    {
                                        Field field = (Field)flexLookUpField.LookUpField2;
                                        if (!((DynamicObject)fieldData).DynamicObjectType.Properties.ContainsKey(field.PropertyName))
                                        {
                                            objectList.Add((object)null);
                                        }
                                        else
                                        {
                                            object obj = ((DynamicObject)fieldData)[field.PropertyName];
                                            if (obj == null)
                                            {
                                                objectList.Add((object)null);
                                            }
                                            else
                                            {
                                                switch (field)
                                                {
                                                    case BaseDataField _:
                                                        DynamicObject dynamicObject = (DynamicObject)obj;
                                                        if (((BaseDataField)field).NameProperty == null && ((BaseDataField)field).NumberProperty == null)
                                                        {
                                                            objectList.Add((object)null);
                                                            continue;
                                                        }
                                                        string lastKey1 = DevReportUtils.GetLastKey(selectField1.Key);
                                                        if (ObjectUtils.IsNullOrEmptyOrWhiteSpace((object)lastKey1))
                                                        {
                                                            objectList.Add((object)null);
                                                            continue;
                                                        }
                                                        if (((BaseDataField)field).NameProperty != null && StringUtils.EqualsIgnoreCase(lastKey1, ((BaseDataField)field).NameProperty.Key))
                                                        {
                                                            objectList.Add(dynamicObject[((BaseDataField)field).NameProperty.PropertyName]);
                                                            continue;
                                                        }
                                                        if (((BaseDataField)field).NumberProperty != null && StringUtils.EqualsIgnoreCase(lastKey1, ((BaseDataField)field).NumberProperty.Key))
                                                        {
                                                            objectList.Add(dynamicObject[((BaseDataField)field).NumberProperty.PropertyName]);
                                                            continue;
                                                        }
                                                        objectList.Add((object)null);
                                                        continue;
                                                    default:
                                                        objectList.Add((object)obj.ToString());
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

        public static void ParseLargeTextField(Context ctx, LargeTextField largeTextField, List<object> fieldDatas, Dictionary<string, Type> dicFieldType, Dictionary<string, List<object>> dicFieldValue, Dictionary<string, string> dicKey2Caption, Dictionary<string, string> dickey2FieldName)
        {
            bool flag = fieldDatas == null;
            if (!dicKey2Caption.ContainsKey(largeTextField.Key))
                dicKey2Caption.Add(largeTextField.Key, largeTextField.Name[ctx.UserLocale.LCID] + ResManager.LoadKDString("_标题", "002002000005099", SubSystemType.BOS, new object[0]));
            if (!dickey2FieldName.ContainsKey(largeTextField.Key))
                dickey2FieldName.Add(largeTextField.Key, largeTextField.Key);
            if (!dicFieldType.ContainsKey(largeTextField.Key))
                dicFieldType.Add(largeTextField.Key, typeof(string));
            if (!flag && !dicFieldValue.ContainsKey(largeTextField.Key))
            {
                List<object> objectList = ((IEnumerable<object>)fieldDatas).Select<object, object>((Func<object, object>)(d => ((Tuple<object, object>)d).Item1)).ToList<object>();
                dicFieldValue.Add(largeTextField.Key, objectList);
            }
            if (!dicKey2Caption.ContainsKey(largeTextField.TagFieldName))
                dicKey2Caption.Add(largeTextField.TagFieldName, largeTextField.Name[ctx.UserLocale.LCID] + ResManager.LoadKDString("_内容", "002002000005100", SubSystemType.BOS, new object[0]));
            if (!dickey2FieldName.ContainsKey(largeTextField.TagFieldName))
                dickey2FieldName.Add(largeTextField.TagFieldName, largeTextField.TagFieldName);
            if (!dicFieldType.ContainsKey(largeTextField.TagFieldName))
                dicFieldType.Add(largeTextField.TagFieldName, typeof(string));
            if (flag || dicFieldValue.ContainsKey(largeTextField.TagFieldName))
                return;
            List<object> objectList1 = ((IEnumerable<object>)fieldDatas).Select<object, object>((Func<object, object>)(d => ((Tuple<object, object>)d).Item2)).ToList<object>();
            List<object> objectList2 = new List<object>();
            foreach (object obj in objectList1)
            {
                if (obj == null)
                    objectList2.Add((object)string.Empty);
                else if (obj is byte[] bytes)
                {
                    string @string = Encoding.UTF8.GetString(bytes);
                    objectList2.Add((object)@string);
                }
            }
            dicFieldValue.Add(largeTextField.TagFieldName, objectList2);
        }

        public static void ParseImageField(Context ctx, FileServerField fileSrvField, List<object> fieldDatas, Dictionary<string, Type> dicFieldType, Dictionary<string, List<object>> dicFieldValue, Dictionary<string, string> dicKey2Caption, Dictionary<string, string> dickey2FieldName)
        {
            bool flag = fieldDatas == null;
            if (!dicKey2Caption.ContainsKey(fileSrvField.Key))
                dicKey2Caption.Add(fileSrvField.Key, fileSrvField.Name[ctx.UserLocale.LCID]);
            if (!dickey2FieldName.ContainsKey(fileSrvField.Key))
                dickey2FieldName.Add(fileSrvField.Key, fileSrvField.Key);
            if (!dicFieldType.ContainsKey(fileSrvField.Key))
                dicFieldType.Add(fileSrvField.Key, typeof(byte[]));
            if (flag)
                return;
            Dictionary<string, byte[]> dictionary = new Dictionary<string, byte[]>();
            List<string> list = fieldDatas.Select<object, string>((Func<object, string>)(d => Convert.ToString(d))).Where<string>((Func<string, bool>)(d => !ObjectUtils.IsNullOrEmptyOrWhiteSpace((object)d))).Distinct<string>().ToList<string>();
            if (list.Count > 0)
            {
                TaskFactory taskFactory = new TaskFactory();
                List<Task<Dictionary<string, byte[]>>> tasks = new List<Task<Dictionary<string, byte[]>>>();
                int num1 = (list.Count - 1) / 5 + 1;
                int num2 = 1;
                List<string> rangeData;
                for (rangeData = list.Skip<string>((num2 - 1) * num1).Take<string>(num1).ToList<string>(); rangeData.Count > 0; rangeData = list.Skip<string>((num2 - 1) * num1).Take<string>(num1).ToList<string>())
                {
                    Task<Dictionary<string, byte[]>> task = taskFactory.StartNew<Dictionary<string, byte[]>>(new Func<object, Dictionary<string, byte[]>>(DevReportUtils.GetImageByte), (object)new Tuple<Context, List<string>>(ctx, rangeData));
                    tasks.Add(task);
                    ++num2;
                }
                Task.WaitAll(tasks.ToArray());
                foreach (Task<Dictionary<string, byte[]>> task in tasks)
                {
                    foreach (KeyValuePair<string, byte[]> keyValuePair in task.Result)
                    {
                        if (!dictionary.ContainsKey(keyValuePair.Key))
                            dictionary.Add(keyValuePair.Key, keyValuePair.Value);
                    }
                }
            }
            List<object> objectList = new List<object>();
            foreach (object idIn in fieldDatas)
            {
                if (idIn == null || ObjectUtils.IsNullOrEmptyOrWhiteSpace((object)idIn.ToString()))
                {
                    objectList.Add((object)null);
                }
                else
                {
                    string key = idIn.ToString().Trim();
                    if (!dictionary.ContainsKey(key))
                    {
                        objectList.Add((object)null);
                    }
                    else
                    {
                        byte[] numArray = dictionary[key];
                        objectList.Add((object)numArray);
                    }
                }
            }
            if (dicFieldValue.ContainsKey(fileSrvField.Key))
                return;
            dicFieldValue.Add(fileSrvField.Key, objectList);
        }

        private static Dictionary<string, byte[]> GetImageByte(object pData)
        {
            Dictionary<string, byte[]> dictionary = new Dictionary<string, byte[]>();
            if (!(pData is Tuple<Context, List<string>> tuple) || tuple.Item1 == null || tuple.Item2 == null || tuple.Item2.Count == 0)
                return dictionary;
            Context ctx = tuple.Item1;
            List<string> stringList = tuple.Item2;
            foreach (string idIn in stringList)
            {
                string key = idIn.Trim();
                if (!dictionary.ContainsKey(key))
                {
                    byte[] imageByte = DevReportUtils.GetImageByte(ctx, (object)key);
                    dictionary.Add(key, imageByte);
                }
            }
            return dictionary;
        }

        public static object GetControlFieldData(Field ctrlField, BusinessInfo busiInfo, Entity currentEntity, DynamicObject entityData, DynamicObject billData)
        {
            if (ctrlField != null && busiInfo.GetQueryInfo().SelectFields.Any<SelectField>((Func<SelectField, bool>)(e => StringUtils.EqualsIgnoreCase(e.Key, ctrlField.Key))))
            {
                if (!StringUtils.EqualsIgnoreCase(ctrlField.Entity.Id, currentEntity.Id))
                {
                    if (ctrlField.Entity is HeadEntity)
                        return DevReportUtils.GetFieldValue(ctrlField, billData);
                    if (ctrlField.Entity is SubHeadEntity)
                    {
                        DynamicObjectCollection entityValue = DevReportUtils.GetEntityValue(ctrlField.Entity, billData);
                        if (entityValue != null && ((Collection<DynamicObject>)entityValue).Count > 0)
                            return DevReportUtils.GetFieldValue(ctrlField, ((Collection<DynamicObject>)entityValue)[0]);
                    }
                    else if (currentEntity is SubEntryEntity subEntryEntity)
                    {
                        List<Entity> entityChain = DevReportUtils.GetEntityChain(subEntryEntity);
                        DynamicObject fieldValue = entityData;
                        for (int index = entityChain.Count - 1; index >= 0; --index)
                        {
                            if (StringUtils.EqualsIgnoreCase(entityChain[index].Id, ctrlField.Entity.Id))
                                return DevReportUtils.GetFieldValue(ctrlField, fieldValue);
                            fieldValue = ((DataEntityBase)fieldValue).Parent as DynamicObject;
                            if (fieldValue == null)
                                break;
                        }
                    }
                }
                else
                    return DevReportUtils.GetFieldValue(ctrlField, entityData);
            }
            return (object)null;
        }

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

        public static List<Field> GetNeedFields(List<Field> fields, BusinessInfo busiInfo)
        {
            List<string> selectflds = busiInfo.GetQueryInfo().SelectFields.Select<SelectField, string>((Func<SelectField, string>)(f => f.Key)).ToList<string>();
            return fields.Where<Field>((Func<Field, bool>)(f => selectflds.Contains(f.Key))).ToList<Field>();
        }

        public static List<Field> GetNeedFieldByBindCols(
          List<Field> fieldList, BusinessInfo info, string baseTableName, List<string> bingCols)
        {
            List<string> list = info.GetQueryInfo().SelectFields.Select<SelectField, string>((Func<SelectField, string>)(f => f.Key)).ToList<string>();
            List<Field> fieldByBindCols = new List<Field>();
            foreach (string key in list)
            {
                string bindKey = string.Format("{0}.{1}", (object)baseTableName, (object)key);
                Field field = fieldList.FirstOrDefault<Field>((Func<Field, bool>)(f => StringUtils.EqualsIgnoreCase(f.Key, key)));
                if (bingCols.Any<string>((Func<string, bool>)(f => f.Contains(bindKey))) && field != null)
                    fieldByBindCols.Add(field);
            }
            return fieldByBindCols;
        }

        /// <summary>
        /// 获取全部需要的字段，包括控制字段
        /// </summary>
        public static List<Field> GetNeedFieldsIncludeControlField(List<Field> fields, BusinessInfo busiInfo)
        {
            List<string> selectflds = busiInfo.GetQueryInfo().SelectFields.Select<SelectField, string>((Func<SelectField, string>)(f => f.Key)).ToList<string>();
            List<Field> list1 = ((IEnumerable<Field>)(fields.Where(f => f.ControlField != null && f.ControlField.Entity.Seq <= f.Entity.Seq).Select(f => f.ControlField
            ).Distinct())).ToList();
            List<Field> list2 = fields.Union(list1).Distinct().ToList();
            return list2.Where(f => selectflds.Contains(f.Key)).ToList();
        }

        public static byte[] GetImageByte(Context ctx, object value)
        {
            if (value == null)
                return (byte[])null;
            try
            {
                string str = value.ToString().Trim();
                if (CacheUtil.GetCache(ctx.GetAreaCacheKey(), "DevRpt_Cache_ImageRegion", str) is byte[] cache)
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
                    CacheUtil.SetCache(ctx.GetAreaCacheKey(), "DevRpt_Cache_ImageRegion", str, (object)fileData);
                    return fileData;
                }
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(value))
                    return (byte[])null;
                Uri uri = new UriBuilder(value.ToString()).Uri;
                if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                    return (byte[])null;
                using (WebClient webClient = new WebClient())
                {
                    byte[] numArray = webClient.DownloadData(uri);
                    CacheUtil.SetCache(ctx.GetAreaCacheKey(), "DevRpt_Cache_ImageRegion", str, (object)numArray);
                    return numArray;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("万能报表", "获取图片字段数据异常！", ex);
                return (byte[])null;
            }
        }

        public static string GetColumnName(string colName)
        {
            return colName.Length > 30 ? colName.Substring(0, 30) : colName;
        }

        private static string GetLastKey(string fullKey)
        {
            return ((IEnumerable<string>)fullKey.Split('.')).LastOrDefault<string>();
        }
    }
}
