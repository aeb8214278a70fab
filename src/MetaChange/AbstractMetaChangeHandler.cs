/*
 * Builds change records (ElementChangeModel) that describe how a current metadata object differs
 * from its previous version. GetMetaChangeType picks a handler class from the runtime type of a
 * sample object and hands it the DomainModel, which SerializeData later uses. GetChange compares
 * two scalar values. GetComplexChangeList and the base GetChangeList serialize whole objects to
 * XML strings. The subclasses instead pair current and previous items by Id and pass each pair to
 * GetPropertyChange, which reflects over attribute-marked properties and recurses into collection
 * properties through a handler chosen from the first item. The subclasses override GetPropertyName
 * to build labelled property paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Metadata.ElementMetadata;
using Kingdee.BOS.Serialization;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Objects.Metadata;
using System.Collections;
using Kingdee.BOS.Resource;
using System.Reflection;
using System.Globalization;

namespace Kingdee.BOS.App.Core.MetaChange
{
    /// <summary>
    /// 元数据变更类型
    /// </summary>
    class DefaultMetaDataChangeType
    {
        #region 构造函数
        /// <summary>
        /// Leaves domainModel null; only GetMetaChangeType assigns it, so an instance created here
        /// directly passes a null model to the binder in SerializeData.
        /// </summary>
        public DefaultMetaDataChangeType()
        {
        }
        #endregion
        /// <summary>
        /// 获取元数据变更类型
        /// </summary>
        /// <param name="changeType"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public static DefaultMetaDataChangeType GetMetaChangeType(object changeType, DomainModel model)
        {
            // The checks run in order and the first match wins; any other type, including a null
            // changeType, falls back to this base handler.
            DefaultMetaDataChangeType metaChangeType = null;
            if (changeType is PlugIn)//插件
            {
                metaChangeType = new PlugInChangeType();

            }
            else if (changeType is EntityServiceRule)//实体服务
            {
                metaChangeType = new EntityRuleChangeType();
            }
            else if (changeType is AbstractElement)//元数据元素
            {
                metaChangeType = new ElementChangeType();
            }
            else if (changeType is FormBusinessService)//窗体业务操作
            {
                metaChangeType = new FormBusinessServiceChangeType();
            }
            else
                metaChangeType = new DefaultMetaDataChangeType();

            // Every handler returned here, the fallback included, gets the model, so SerializeData
            // can bind against it and nested handlers created in GetPropertyChange inherit the
            // same model.
            metaChangeType.domainModel = model;
            return metaChangeType;
        }

        /// <summary>
        /// The metadata model used to build the serialization binder, and passed on to handlers
        /// created for nested collections.
        /// </summary>
        DomainModel domainModel;//当前元数据

        /// <summary>
        /// 获取复杂属性变更列表
        /// </summary>
        /// <param name="element">父Element</param>
        /// <param name="propKey"></param>
        /// <param name="propName"></param>
        /// <param name="curModel"></param>
        /// <param name="preModel"></param>
        /// <returns></returns>
        public virtual List<ElementChangeModel> GetComplexChangeList(AbstractElement element, string propKey, string propName, object curModel, object preModel)
        {
            List<ElementChangeModel> result = new List<ElementChangeModel>();
            // With no current value there is nothing to record, so an empty list is returned
            // rather than null.
            if (curModel == null)
            {
                return result;
            }
            // Both sides are serialized whole rather than compared property by property, so one
            // record carries the full before and after XML (IsXml) and is added even when the two
            // strings are identical; a null preModel is still passed to SerializeData.
            string baseValue = SerializeData(preModel);
            string value = SerializeData(curModel);
            // Id and ParentId are both the owning element's Id, so the record hangs off the
            // element itself.
            ElementChangeModel change = new ElementChangeModel()
            {
                Id = element.Id,
                Key = element.Key,
                ElementName = GetName(element),
                Property = propKey,
                ParentId = element.Id,
                PropertyName = propName,
                Type = ChangeType.Element,
                OperateType = OperationType.Default,
                PropertyChangeType = PropertyChangeType.MetaDataInfo,
                Value = value,
                BaseValue = baseValue,
                IsXml = true
            };
            result.Add(change);
            return result;
        }

        /// <summary>
        /// 获取集合变更列表
        /// </summary>
        /// <param name="element"></param>
        /// <param name="propKey"></param>
        /// <param name="propName"></param>
        /// <param name="curModelList"></param>
        /// <param name="preModelList"></param>
        /// <returns></returns>
        public virtual List<ElementChangeModel> GetChangeList(AbstractElement element, string propKey, string propName, IList curModelList, IList preModelList)
        {
            List<ElementChangeModel> result = new List<ElementChangeModel>();
            // Only items in curModelList are visited, so an item present only in the previous list
            // never produces a record.
            for (int i = 0; i < curModelList.Count; i++)
            {
                string id;
                object curModel = curModelList[i];
                // Items without a primary-key match in preModelList are skipped, so newly added
                // items are not reported by this method.
                object preModel = GetBaseModel(curModel, preModelList, out id);
                if (preModel == null)
                    continue;
                string baseValue = SerializeData(preModel);
                string value = SerializeData(curModel);
                ElementChangeModel change = new ElementChangeModel()
                {
                    Id = id,
                    Key = element.Key,
                    ElementName = GetName(element),
                    Property = string.Format("{0}.{1}", propKey, curModel.ToString()),
                    ParentId = element.Id,
                    PropertyName = string.Format("{0}.{1}", propName, curModel.ToString()),
                    Type = ChangeType.Element,
                    OperateType = OperationType.Default,
                    PropertyChangeType = PropertyChangeType.MetaDataInfo,
                    Value = value,
                    BaseValue = baseValue,
                    IsXml = true
                };
                result.Add(change);
            }
            return result;
        }

        /// <summary>
        /// Creates a new binder and serializer on each call, both configured identically, so the
        /// previous and current objects of one comparison are serialized under the same settings.
        /// </summary>
        private string SerializeData(object complexData)
        {
            var contextBinder = new DomainModleDcxmlBinder(domainModel);
            contextBinder.OnlyDbProperty = false;
            DcxmlSerializer serializer = new DcxmlSerializer(contextBinder);
            // The culture is fixed and assigned to the binder before serialization, so the text
            // does not follow whatever culture the calling thread uses.
            CultureInfo format = new CultureInfo(2052);
            contextBinder.Culture = format;
            string value = serializer.SerializeToString(complexData, null);
            return value;
        }

        /// <summary>
        /// 取得匹配的原型数据
        /// </summary>
        /// <param name="curModel"></param>
        /// <param name="preModelList"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        private object GetBaseModel(object curModel, IList preModelList, out string id)
        {
            // The key property is looked up on the current object's type and then read from every
            // previous item with the same PropertyInfo, so items in preModelList must be of a type
            // that declares that property.
            Type type = curModel.GetType();
            PropertyInfo keyProperty = null;
            //获取主键
            PropertyInfo[] propertys = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            // id stays null unless a match is found, and the caller only reads it after a non-null
            // return.
            id = null;
            // The first public instance property whose SimplePropertyAttribute has PrimaryKey set
            // is taken as the key; later key properties are ignored.
            foreach (var item in propertys)
            {
                SimplePropertyAttribute[] simpleAttributes = item.GetCustomAttributes(typeof(SimplePropertyAttribute), true) as SimplePropertyAttribute[];
                if (simpleAttributes != null && simpleAttributes.Length > 0)
                {
                    SimplePropertyAttribute keyAttribute = simpleAttributes.FirstOrDefault(f => f.PrimaryKey);
                    if (keyAttribute != null)
                    {
                        keyProperty = item;
                        break;
                    }
                }
            }
            // A type with no primary-key property can never be paired, so every one of its items
            // is skipped by the caller.
            if (keyProperty == null)
            {
                return null;
            }
            var key = keyProperty.GetValue(curModel, null);
            // A current item with a null key cannot be paired either.
            if (key == null)
            {
                return null;
            }
            foreach (var item in preModelList)
            {
                var value = keyProperty.GetValue(item, null);
                // Keys match by case-insensitive string form, so a current key "A1" pairs with a
                // previous key "a1"; the first matching previous item wins and id takes the
                // current item's key text.
                if (value != null && StringUtils.EqualsIgnoreCase(key.ToString(), value.ToString()))
                {
                    id = key.ToString();
                    return item;
                }
            }
            return null;
        }


        /// <summary>
        /// 获取变更描述属性
        /// </summary>
        /// <param name="element"></param>
        /// <param name="elementProperty"></param>
        /// <param name="curObj"></param>
        /// <param name="preObj"></param>
        /// <param name="isAllChange"></param>
        /// <returns></returns>
        public virtual ElementChangeModel GetChange(AbstractElement element, ElementProperty elementProperty, object curObj, object preObj, bool isAllChange)
        {
            // Unless isAllChange forces a record, equal values yield null; equality is by
            // case-insensitive string form, so a bool true and the string "true" count as
            // unchanged.
            if (!isAllChange && IsEqual(curObj, preObj))
            {//变化比较
                return null;
            }
            string parentId = null;
            // Form elements get no ParentId; every other element is recorded as its own parent.
            if (!(element is Form))
            {
                parentId = element.Id;
            }
            ElementChangeModel change = new ElementChangeModel()
            {
                Id = element.Id,
                Key = element.Key,
                ElementName = GetName(element),
                Property = elementProperty.PropertyName,
                PropertyName = elementProperty.Name,
                ParentId = parentId,
                Type = this.GetChangeType(element),
                OperateType = OperationType.Default,
                PropertyChangeType = PropertyChangeType.MetaDataInfo,
                Value = curObj == null ? string.Empty : curObj.ToString(),
                BaseValue = preObj == null ? string.Empty : preObj.ToString()
            };
            return change;
        }
        /// <summary>
        /// 获取元数据元素变更类型
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        private ChangeType GetChangeType(AbstractElement element)
        {
            // An element that is neither an Element nor an Appearance is classed as Other.
            if (element is Element)
            {
                return ChangeType.Element;
            }
            else if (element is Appearance)
            {
                return ChangeType.ControlAppearance;
            }
            else
            {
                return ChangeType.Other;
            }
        }
        /// <summary>
        /// 获取元素名称
        /// </summary>
        /// <param name="curElement"></param>
        /// <returns></returns>
        protected string GetName(AbstractElement curElement)
        {
            // Elements and appearances get a readable caption; anything else is shown by its Key
            // alone.
            if (curElement is Element)
            {
                return GetElementName(curElement as Element);
            }
            else if (curElement is Appearance)
            {
                return GetAppearanceName(curElement as Appearance);
            }
            else
            {
                return curElement.Key;
            }
        }
        /// <summary>
        /// 获取元素名称
        /// </summary>
        /// <param name="curElement"></param>
        /// <returns></returns>
        protected string GetElementName(Element curElement)
        {
            // The default form is "Name(Key)", e.g. "Qty(FQty)".
            string name = string.Format("{0}({1})", curElement.Name, curElement.Key);
            // Fields that belong to an entity are prefixed with the entity name, e.g. a field
            // "Qty" with key "FQty" in entity "Entry" gives "Entry.Qty(FQty)".
            if (curElement is Field && ((Field)curElement).Entity != null)
            {
                name = string.Format("{0}.{1}({2})", ((Field)curElement).Entity.Name, curElement.Name, curElement.Key);
            }
            return name;
        }
        /// <summary>
        /// 获取显示名字
        /// </summary>
        /// <param name="app"></param>
        /// <returns></returns>
        private string GetAppearanceName(Appearance app)
        {
            // Appearances use their Caption in place of a Name, giving "Caption(Key)".
            string name = string.Format("{0}({1})", app.Caption, ((AbstractElement)app).Key);
            // When EntityKey is set, the code reads Field.Entity.Name, so such an appearance must
            // have its Field and that field's Entity set.
            if (app is FieldAppearance && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(((FieldAppearance)app).EntityKey))
            {
                name = string.Format("{0}.{1}({2})", ((FieldAppearance)app).Field.Entity.Name, app.Caption, ((AbstractElement)app).Key);
            }
            return name;
        }

        /// <summary>
        /// 获取属性名称
        /// </summary>
        /// <param name="parentPropName"></param>
        /// <param name="propertyKey"></param>
        /// <param name="propertyObj"></param>
        /// <returns></returns>
        protected virtual string GetPropertyName(string parentPropName, string propertyKey, object propertyObj)
        {
            // With no parent path the key stands alone; otherwise the parts are joined with a dot,
            // e.g. "Rules" and "IsEnabled" give "Rules.IsEnabled". An empty parent gives
            // ".IsEnabled".
            if (parentPropName == null)
            {
                return propertyKey;
            }
            return string.Format("{0}.{1}", parentPropName, propertyKey);

        }

        /// <summary>
        /// 获取属性变更
        /// </summary>
        /// <param name="model"></param>
        /// <param name="preObj"></param>
        /// <param name="curObj"></param>
        /// <returns></returns>
        protected List<ElementChangeModel> GetPropertyChange(EntityChangeModel model, object preObj, object curObj)
        {
            // Returns null, not an empty list, when either side is missing; the GetChangeList
            // overrides rely on this, so an unpaired current element adds nothing.
            if (preObj == null || curObj == null)
            {
                return null;
            }
            List<ElementChangeModel> list = new List<ElementChangeModel>();
            // Properties are taken from the previous object's type and read from both objects, so
            // both must be of a type that declares them.
            Type elementType = preObj.GetType();
            PropertyInfo[] propertys = elementType.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (PropertyInfo propInfo in propertys)
            {
                object[] simpleAttributes = propInfo.GetCustomAttributes(typeof(SimplePropertyAttribute), true);
                //get the Property Type attributes of the current property 
                object[] collectionAttributes = propInfo.GetCustomAttributes(typeof(CollectionPropertyAttribute), true);
                object[] complexAttributes = propInfo.GetCustomAttributes(typeof(ComplexPropertyAttribute), true);
                // A simple property yields a record for each property found, without comparing the
                // two values, so unchanged properties are reported as well.
                if (simpleAttributes.Length > 0)
                {  //处理简单属性        
                    object value = propInfo.GetValue(curObj, null);
                    object baseValue = preObj == null ? null : propInfo.GetValue(preObj, null);
                    // The record's Id and change type come from the model the caller built, so
                    // each override decides whether records carry the item's Id or the parent
                    // element's Id.
                    ElementChangeModel result = new ElementChangeModel()
                    {
                        Id = model.Id,
                        Key = model.Element.Key,
                        ElementName = this.GetName(model.Element),
                        Property = propInfo.Name,
                        PropertyName = GetPropertyName(model.PropertyName, propInfo.Name, curObj),
                        Type = ChangeType.Element,
                        OperateType = OperationType.Default,
                        PropertyChangeType = model.ChangeType,
                        Value = value == null ? string.Empty : value.ToString(),
                        BaseValue = baseValue == null ? string.Empty : baseValue.ToString()
                    };
                    if (result != null)
                        list.Add(result);
                }
                else if (collectionAttributes.Length > 0)
                {//处理集合属性
                    IList value = propInfo.GetValue(curObj, null) as IList;
                    IList baseValue = propInfo.GetValue(preObj, null) as IList;
                    // Collections missing on either side, or empty in the current object, produce
                    // no records.
                    if (value == null || baseValue == null || value.Count == 0)
                        continue;
                    // The nested handler is chosen from the first item's type alone, so every item
                    // in the list is processed by that one handler, and it receives this handler's
                    // domainModel.
                    DefaultMetaDataChangeType typeObj = GetMetaChangeType(value[0], domainModel);
                    if (typeObj != null)
                    {
                        string propName = GetPropertyName(model.PropertyName, propInfo.Name, curObj);
                        // The top element and model.Property are passed down unchanged, so nested
                        // records still point at the same owning element while only the property
                        // path grows.
                        List<ElementChangeModel> collList = typeObj.GetChangeList(model.Element, model.Property, propName, value, baseValue);
                        if (collList != null && collList.Count > 0)
                            list.AddRange(collList);
                    }
                }
            }
            return list;
        }

        private bool IsEqual(object obj1, object obj2)
        {
            // Both null counts as equal and exactly one null as unequal; otherwise the
            // case-insensitive string forms decide.
            if (obj1 == null && obj2 == null)
                return true;
            if (obj1 == null && obj2 != null)
                return false;
            if (obj1 != null && obj2 == null)
                return false;
            return StringUtils.EqualsIgnoreCase(obj1.ToString(), obj2.ToString()) ? true : false;
        }

        /// <summary>
        /// Carries per-item context from a GetChangeList override into GetPropertyChange, which
        /// reads Element, Id, Property, PropertyName and ChangeType from it.
        /// </summary>
        protected class EntityChangeModel
        {
            /// <summary>
            /// 元数据对象
            /// </summary>
            public AbstractElement Element { get; set; }
            /// <summary>
            /// 元数据ID
            /// </summary>
            public string Id { get; set; }
            /// <summary>
            /// 父ID
            /// </summary>
            public string ParentId { get; set; }
            /// <summary>
            /// 属性Key
            /// </summary>
            public string Property { get; set; }
            /// <summary>
            /// 属性名称
            /// </summary>
            public string PropertyName { get; set; }
            /// <summary>
            /// 元数据变更类型
            /// </summary>
            public PropertyChangeType ChangeType { get; set; }
            /// <summary>
            /// 层级
            /// </summary>
            public int Level { get; set; }
        }
    }

    /// <summary>
    /// 元数据元素类型
    /// </summary>
    class ElementChangeType : DefaultMetaDataChangeType
    {
        /// <summary>
        /// Returns null when either list is null; otherwise it walks the current Element items and
        /// compares each with the previous item that has the same Id.
        /// </summary>
        public override List<ElementChangeModel> GetChangeList(AbstractElement element, string propKey, string propName, IList curModelList, IList preModelList)
        {
            if (curModelList == null || preModelList == null)
            {
                return null;
            }
            List<ElementChangeModel> result = new List<ElementChangeModel>();
            Dictionary<string, Element> baseDictionary = new Dictionary<string, Element>();
            // Previous elements are indexed by Id; if two share an Id the later one overwrites the
            // earlier, and non-Element items are ignored.
            foreach (var item in preModelList)
            {
                Element curElement = item as Element;
                if (curElement != null)
                {
                    baseDictionary[curElement.Id] = curElement;
                }
            }
            foreach (var item in curModelList)
            {
                Element curElement = item as Element;
                if (curElement != null)
                {
                    // An element with no previous match keeps a null base, and GetPropertyChange
                    // then returns null, so new elements add no records.
                    Element baseElement = null;
                    if (baseDictionary.ContainsKey(curElement.Id))
                    {
                        baseElement = baseDictionary[curElement.Id];
                    }
                    EntityChangeModel model = new EntityChangeModel();
                    model.Element = element;
                    // The model Id is the owning element's Id, not the nested element's, so every
                    // record from this list carries the owner's Id; Property is left null.
                    model.Id = element.Id;
                    model.ParentId = null;
                    model.ChangeType = Kingdee.BOS.Core.Objects.Metadata.PropertyChangeType.MetaDataInfo;
                    model.PropertyName = propName;

                    List<ElementChangeModel> list = GetPropertyChange(model, baseElement, curElement);
                    if (list != null)
                        result.AddRange(list);
                }
            }
            return result;
        }
    }


    /// <summary>
    /// 元数据实体规则类型
    /// </summary>
    class EntityRuleChangeType : DefaultMetaDataChangeType
    {
        private Dictionary<string, LocaleValue> EntityRuleNameDictionary = new Dictionary<string, LocaleValue>()
        {
            { "PreCondition", new LocaleValue(ResManager.LoadKDString("前置条件","0151515155404030039515", SubSystemType.BOS))},
            { "Description", new LocaleValue(ResManager.LoadKDString("描述","0151515155404030039516", SubSystemType.BOS))},
            { "PreConditionDesc", new LocaleValue(ResManager.LoadKDString("前置条件描述","0151515155404030039517", SubSystemType.BOS))},
            { "IsEnabled", new LocaleValue(ResManager.LoadKDString("启用","0151515155404030039518", SubSystemType.BOS))},
            { "Seq", new LocaleValue(ResManager.LoadKDString("序号","002002030026728", SubSystemType.BOS))},
            { "WhenTrueBusinessServices", new LocaleValue(ResManager.LoadKDString("规则成立执行服务","0151515155404030039519", SubSystemType.BOS))},
            { "WhenFalseBusinessServices", new LocaleValue(ResManager.LoadKDString("规则不成立执行服务","0151515155404030039520", SubSystemType.BOS))},
        };
        /// <summary>
        /// Returns null when either list is null, and pairs EntityServiceRule items by Id, skipping
        /// rules that have no previous match.
        /// </summary>
        public override List<ElementChangeModel> GetChangeList(AbstractElement element, string propKey, string propName, IList curModelList, IList preModelList)
        {
            if (curModelList == null || preModelList == null)
            {
                return null;
            }

            // Previous rules are indexed by Id; a duplicate Id keeps the last rule seen, and items
            // of other types are ignored.
            Dictionary<string, EntityServiceRule> baseDictionary = new Dictionary<string, EntityServiceRule>();
            foreach (var item in preModelList)
            {
                EntityServiceRule curEle = item as EntityServiceRule;
                if (curEle != null)
                {
                    baseDictionary[curEle.Id] = curEle;
                }
            }
            List<ElementChangeModel> result = new List<ElementChangeModel>();
            foreach (var item in curModelList)
            {
                EntityServiceRule curEle = item as EntityServiceRule;
                if (curEle != null)
                {
                    EntityServiceRule baseElement = null;
                    if (baseDictionary.ContainsKey(curEle.Id))
                    {
                        baseElement = baseDictionary[curEle.Id];
                    }
                    if (baseElement == null)
                    {
                        continue;
                    }
                    EntityChangeModel model = new EntityChangeModel();
                    model.Element = element;
                    // Unlike ElementChangeType, each record carries the rule's own Id with the
                    // owning element as its parent, and is marked as an ExecuteRule change.
                    model.Id = curEle.Id;
                    model.ParentId = element.Id;
                    model.ChangeType = Kingdee.BOS.Core.Objects.Metadata.PropertyChangeType.ExecuteRule;
                    model.Level = 1;
                    model.Property = propKey;
                    model.PropertyName = propName;
                    List<ElementChangeModel> list = GetPropertyChange(model, baseElement, curEle);
                    if (list != null)
                        result.AddRange(list);
                }
            }
            return result;
        }

        /// <summary>
        /// GetPropertyChange calls this through virtual dispatch with the rule as propertyType, so
        /// listed keys get a labelled path such as parent "Rules", rule description "Check" and key
        /// "IsEnabled" giving "Rules.Check.&lt;IsEnabled label&gt;"; any other key falls back to
        /// the plain dotted path.
        /// </summary>
        protected override string GetPropertyName(string parentPropName, string propertyKey, object propertyType)
        {
            if (propertyType is EntityServiceRule && EntityRuleNameDictionary.ContainsKey(propertyKey))
            {
                LocaleValue topPropName = ((EntityServiceRule)propertyType).Description;
                return string.Format("{0}.{1}.{2}", parentPropName, topPropName, EntityRuleNameDictionary[propertyKey]);
            }
            return base.GetPropertyName(parentPropName, propertyKey, propertyType);
        }
    }

    /// <summary>
    /// Reports changes to FormBusinessService items of a form, pairing them by Id the same way the
    /// rule handler pairs rules.
    /// </summary>
    class FormBusinessServiceChangeType : DefaultMetaDataChangeType
    {

        /// <summary>
        /// Maps service property names to localized display labels used by GetPropertyName; keys
        /// not listed keep their raw property name.
        /// </summary>
        private Dictionary<string, LocaleValue> ServicesNameDictionary = new Dictionary<string, LocaleValue>
        {
            { "ForbitEdit", new LocaleValue(ResManager.LoadKDString("禁止修改","0151515155404030039521", SubSystemType.BOS))},
            { "Type", new LocaleValue(ResManager.LoadKDString("类型","0151515155404030039522", SubSystemType.BOS))},
            { "PreConditionDesc", new LocaleValue(ResManager.LoadKDString("前置条件描述","0151515155404030039517", SubSystemType.BOS))},
            { "PreCondition", new LocaleValue(ResManager.LoadKDString("前置条件","0151515155404030039515", SubSystemType.BOS))},
            { "ConfirmInfo", new LocaleValue(ResManager.LoadKDString("确认信息","0151515155404030039523", SubSystemType.BOS))},
            { "Parameters", new LocaleValue(ResManager.LoadKDString("表达式","0151515155404030039524", SubSystemType.BOS))},
            { "ActionId", new LocaleValue(ResManager.LoadKDString("操作Id","0151515155404030039525", SubSystemType.BOS))},
            { "Name", new LocaleValue(ResManager.LoadKDString("服务名称","0151515155404030039526", SubSystemType.BOS))},
            { "Description", new LocaleValue(ResManager.LoadKDString("描述","0151515155404030039516", SubSystemType.BOS))},
            { "IsEnabled", new LocaleValue(ResManager.LoadKDString("是否启用","0151515155404030039527", SubSystemType.BOS))},
            { "IsForbidden", new LocaleValue(ResManager.LoadKDString("是否禁止","0151515155404030039528", SubSystemType.BOS))},
            { "ExcludedRuleIds", new LocaleValue(ResManager.LoadKDString("不执行此服务的单据转换规则ID","0151515155404030039529", SubSystemType.BOS))},
            { "Setting", new LocaleValue(ResManager.LoadKDString("配置信息","0151515155404030039530", SubSystemType.BOS))},
            { "ObjectKey", new LocaleValue(ResManager.LoadKDString("目标key","0151515155404030039531", SubSystemType.BOS))},
            { "Seq", new LocaleValue(ResManager.LoadKDString("顺序","0151515155404030039532", SubSystemType.BOS))},
    };
        /// <summary>
        /// Returns null when either list is null; services without a previous match are skipped, so
        /// added services produce no records here.
        /// </summary>
        public override List<ElementChangeModel> GetChangeList(AbstractElement element, string propKey, string propName, IList curModelList, IList preModelList)
        {
            if (curModelList == null || preModelList == null)
            {
                return null;
            }
            Dictionary<string, FormBusinessService> baseDictionary = new Dictionary<string, FormBusinessService>();
            foreach (var item in preModelList)
            {
                FormBusinessService curEle = item as FormBusinessService;
                if (curEle != null)
                {
                    // A duplicate Id keeps the last previous service seen, and items of other
                    // types are ignored.
                    baseDictionary[curEle.Id] = curEle;
                }
            }
            List<ElementChangeModel> result = new List<ElementChangeModel>();
            foreach (var item in curModelList)
            {
                FormBusinessService curEle = item as FormBusinessService;
                if (curEle != null)
                {
                    FormBusinessService baseElement = null;
                    if (baseDictionary.ContainsKey(curEle.Id))
                    {
                        baseElement = baseDictionary[curEle.Id];
                    }
                    if (baseElement == null)
                    {
                        continue;
                    }
                    EntityChangeModel model = new EntityChangeModel();
                    model.Element = element;
                    // Each record carries the service's Id, parented to the owning element, and is
                    // marked as a BusinessService change.
                    model.Id = curEle.Id;
                    model.ParentId = element.Id;
                    model.ChangeType = Kingdee.BOS.Core.Objects.Metadata.PropertyChangeType.BusinessService;
                    model.Property = propKey;
                    model.Level = 1;
                    model.PropertyName = propName;
                    List<ElementChangeModel> list = GetPropertyChange(model, baseElement, curEle);
                    if (list != null)
                        result.AddRange(list);
                }
            }
            return result;
        }

        /// <summary>
        /// Listed keys become "parent.service description.label", e.g. parent "Services",
        /// description "Audit" and key "IsEnabled" give "Services.Audit.&lt;IsEnabled label&gt;";
        /// other keys use the base dotted path.
        /// </summary>
        protected override string GetPropertyName(string parentPropName, string propertyKey, object propertyType)
        {
            if (propertyType is FormBusinessService && ServicesNameDictionary.ContainsKey(propertyKey))
            {
                LocaleValue topPropName = ((FormBusinessService)propertyType).Description;
                return string.Format("{0}.{1}.{2}", parentPropName, topPropName, ServicesNameDictionary[propertyKey]);
            }
            return base.GetPropertyName(parentPropName, propertyKey, propertyType);
        }
    }


}
