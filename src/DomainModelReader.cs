/*
 * Builds a DomainModel for one model type id from the database and caches it per database, type id
 * and user locale. GetDomainModel fills the header fields and localized names, then runs the
 * loaders in a fixed order: sub models, element groups, element types, the property ids of those
 * element types, and metadata check rules. Element types must exist before property ids are read,
 * because that loader looks each type up on the model. Static element properties are cached
 * separately under a locale-only key and handed to every element type. Both kinds of entry share
 * the cache region that ClearDomainModelCacheData clears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using Kingdee.BOS.AppServer;
using Kingdee.BOS.Core.Metadata.ElementMetadata;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.MetaCheck;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// Every read uses the database and user locale of the Context given to the constructor.
    /// </summary>
    public class DomainModelReader : AppServerObject
    {
        public DomainModelReader(Context ctx) : base(ctx)
        {
        }

        /// <summary>
        /// For database db1, model type 100 and LCID 2052 the key is DomainModeldb1.100.2052, so
        /// each language gets its own cached model.
        /// </summary>
        private String GetDomainModelCacheKey(int modelTypeID)
        {
            return "DomainModel" + Context.DBId + "." + modelTypeID + "." + Context.UserLocale.LCID;
        }

        /// <summary>
        /// Carries no model type id, because the property table is the same for every model, so one
        /// entry per database and locale serves all of them.
        /// </summary>
        private String GetPropertyCacheKey()
        {
            return "DomainModelProperty" + Context.DBId + "." + Context.UserLocale.LCID;
        }

        /// <summary>
        /// Clears the region named by this class's full type name for the current database, which
        /// is where both the model entries and the property entry are stored, so the next read
        /// rebuilds them.
        /// </summary>
        public void ClearDomainModelCacheData()
        {
            CacheUtil.ClearCache(Context.DBId, this.GetType().FullName);
        }

        public DomainModel GetDomainModel(int modelTypeID)
        {
            String key = GetDomainModelCacheKey(modelTypeID);
            DomainModel model = null;
            // A cached object that is not a DomainModel turns into null through the as-cast and is
            // rebuilt.
            Object cache = CacheUtil.GetCache(Context.DBId, this.GetType().FullName, key);
            if (cache != null)
            {
                model = cache as DomainModel;
            }
            if (model != null)
            {
                return model;
            }
            // Id is set from the argument first, so the loaders below still get an id if the
            // reader returns no rows.
            model = new DomainModel();
            model.Id = modelTypeID;
            
            #region 单据检查类型
            // Loaded once per build and reused: the same list is assigned to the model in the loop
            // and may also become the static default below.
            List<FormValidationType> formValidationTypes = GetFormValidationTypes();
            #endregion

            // Localized names are fetched before the reader opens and copied into Name for each
            // row read.
            IdNameLocaleIdObject[] objects = DomainDBUtil.GetDomainModelLang(Context, modelTypeID);
            
            using (IDataReader reader = DomainDBUtil.GetDomainModel(Context,modelTypeID))
            {
                // Each row overwrites the fields, so with several rows the last one wins; with
                // none, FormValidationTypeList is not assigned here.
                while (reader.Read())
                {
                    model.Id = DBReaderUtils.GetInt(reader, "FID");
                   
                    foreach (IdNameLocaleIdObject o in objects)
                    {
                        model.Name[o.LocaleId] = o.Name;
                    }
                    model.ModelClass = DBReaderUtils.GetString(reader, "FModelClass");
                    model.ViewClass = DBReaderUtils.GetString(reader, "FViewClass");
                    model.Controller = DBReaderUtils.GetString(reader, "FController");
                    model.ModelEventProxy = DBReaderUtils.GetString(reader, "FModelEventProxy");
                    model.ViewEventProxy = DBReaderUtils.GetString(reader, "FViewEventProxy");
                    model.DesignerClass = DBReaderUtils.GetString(reader, "FDesignerClass");
                    model.MetadataServiceClass = DBReaderUtils.GetValue<string>(reader, "FMetadataServiceClass");
                    model.ImgKey = DBReaderUtils.GetString(reader, "FImgKey");

                    #region 单据检查处理类型
                    model.FormValidationTypeList = formValidationTypes;
                    #endregion
                }
            }
           
            // Order matters: GetElementProertyID finds its element types through the model, so it
            // must run after GetElementType has added them.
            GetDomainModelSub(model);
            GetElementGroup(model);
            GetElementType(model);
            GetElementProertyID(model);
            //读取元数据检查规则
            GetMetaCheckRules(model);

            // The static list is set only while it is still null, so the first model built this
            // way fixes it and later builds leave it alone.
            if (DomainModel.FormValidationTypes == null)
            {
                DomainModel.FormValidationTypes = formValidationTypes;
            }

            // Stored only after every loader has finished, so a loader that throws leaves nothing
            // in the cache.
            CacheUtil.SetCache(Context.DBId, this.GetType().FullName, key, model);
            return model;
        }

        /// <summary>
        /// Joins the ids into a comma list, e.g. [5, 12, 7] becomes 5,12,7, and passes it as the
        /// filter of the string overload; an empty list returns an empty result without any query.
        /// </summary>
        public List<DomainModel> GetDomainModelList(List<int> listModelTypeID)
        {
            List<DomainModel> result = new List<DomainModel>();
            if (listModelTypeID.Count > 0)
            {
                string filter = string.Empty;
                StringBuilder sb = new StringBuilder();
                foreach (int i in listModelTypeID)
                {
                    // A comma is added only when the builder already holds text, so the list has
                    // no leading separator.
                    sb.Append(((sb.ToString().Length > 0) ? "," : "") + i.ToString());
                }
                filter = sb.ToString();
                result = GetDomainModelList(filter);
            }
            return result;
        }

        /// <summary>
        /// Only FID is taken from each row; the full model comes from GetDomainModel, so cached
        /// models are reused and the result follows the row order of the query.
        /// </summary>
        public List<DomainModel> GetDomainModelList(String filter)
        {
            List<DomainModel> models = new List<DomainModel>();
            using (IDataReader reader = DomainDBUtil.GetDomainModel(Context, filter))
            {
                while (reader.Read())
                {
                    DomainModel model = GetDomainModel(DBReaderUtils.GetInt(reader, "FID"));
                    models.Add(model);
                }
            }
            return models;
        }

        /// <summary>
        /// Element type names and descriptions, kept per reader instance after the first load and
        /// not refreshed while the instance lives.
        /// </summary>
        IdNameDescriptionLocaleIdObject[] dsElementLang = null;

        private IdNameDescriptionLocaleIdObject[] GetElementTypeLang()
        {
            if (dsElementLang == null)
            {
                dsElementLang = DomainDBUtil.GetElementTypeLang(Context);
            }
            return dsElementLang;
        }


        /// <summary>
        /// Returns properties keyed by id, built in two passes: property rows first, then their
        /// localized names and descriptions matched by id.
        /// </summary>
        private Dictionary<string, StaticElementProperty> GetStaticProperties()
        {
            String key = GetPropertyCacheKey();
            Dictionary<string, StaticElementProperty> dict = null;
            Object cache = CacheUtil.GetCache(Context.DBId, this.GetType().FullName, key);
            if (cache != null)
            {
                dict = cache as Dictionary<string, StaticElementProperty>;
            }
            if (dict != null)
            {
                return dict;
            }
            dict = new Dictionary<string, StaticElementProperty>();
            using (IDataReader reader = DomainDBUtil.GetElementPropertys(Context))
            {
                while (reader.Read())
                {
                    // FValueType is read with a fallback of 16 and FImportLevel below with 9; the
                    // second constructor argument is always 0 here.
                    StaticElementProperty p = new StaticElementProperty(
                        DBReaderUtils.GetString(reader, "FID"),
                        0,
                        DBReaderUtils.GetString(reader, "FFieldName"),
                        DBReaderUtils.GetString(reader, "FPropertyName"),
                        "",
                        DBReaderUtils.GetIntCompatibleNull(reader, "FValueType", 16),
                        DBReaderUtils.GetIntCompatibleNull(reader, "FVisible"),
                        DBReaderUtils.GetIntCompatibleNull(reader, "FLock")
                        );
                    // Any nonzero FMulLanguage marks the property as localizable.
                    p.IsLocalizable = DBReaderUtils.GetInt(reader, "FMulLanguage") == 0 ? false : true;
                    p.CheckRule = DBReaderUtils.GetString(reader, "FCheckRule");
                    p.BindingFlags = DBReaderUtils.GetIntCompatibleNull(reader, "FBindingFlags");
                    p.PropClass = DBReaderUtils.GetString(reader, "FPropClass");
                    p.AfterClass= DBReaderUtils.GetString(reader, "FAfterClass");
                    p.ExtProperty = DBReaderUtils.GetInt(reader, "FExtProperty");
                    p.ImportantLevel = DBReaderUtils.GetIntCompatibleNull(reader, "FImportLevel", 9);
                    // Dictionary.Add throws on a repeated FID, so property ids must be unique.
                    dict.Add(p.Id, p);
                }
            }
            using (IDataReader reader = DomainDBUtil.GetElementPropertysLang(Context))
            {
                while (reader.Read())
                {
                    String fid = DBReaderUtils.GetString(reader, "FId");
                    StaticElementProperty p = null;
                    // Language rows whose id has no property row are ignored.
                    if (dict.TryGetValue(fid, out p))
                    {
                        int localeid = DBReaderUtils.GetInt(reader, "FLocaleId");
                        p.Name[localeid] = DBReaderUtils.GetString(reader, "FName");
                        p.Description[localeid] = DBReaderUtils.GetString(reader, "FDescription");
                    }
                }
            }
            // Later calls for the same database and locale get this dictionary from the cache
            // instead of querying.
            CacheUtil.SetCache(Context.DBId, this.GetType().FullName, key, dict);
            return dict;
        }

        private void GetDomainModelSub(DomainModel model)
        {
            // All sub model names for this model are loaded once into a DataSet, and its first
            // table is filtered per sub row instead of being queried again.
            DataSet set = DomainDBUtil.GetDomainModelSubLang(Context,model.Id);
            DataView vw = new DataView(set.Tables[0]);
            using (IDataReader reader = DomainDBUtil.GetDomainModelSub(Context, model.Id))
            {
                while (reader.Read())
                {
                    DomainModelSub sub = new DomainModelSub();
                    sub.Id = DBReaderUtils.GetInt(reader, "FSUBMODELTYPEID");

                    // Resetting RowFilter narrows the view to the current sub; for sub 7 the
                    // filter is FSUBMODELTYPEID=7 and each matching row sets Name for one locale.
                    vw.RowFilter = "FSUBMODELTYPEID=" + sub.Id;

                    foreach (DataRowView rowView in vw)
                    {
                        sub.Name[Convert.ToInt32(rowView["FLocaleId"])] = Convert.ToString(rowView["FName"]);
                    }

                    sub.SubDesignerClass = DBReaderUtils.GetString(reader, "FSubDesignerClass");
                    sub.ImgKey = DBReaderUtils.GetString(reader, "FImgKey");
                    sub.ModelClass = DBReaderUtils.GetString(reader, "FModelClass");
                    sub.ViewClass = DBReaderUtils.GetString(reader, "FViewClass");
                    sub.Controller = DBReaderUtils.GetString(reader, "FController");
                    sub.ModelEventProxy = DBReaderUtils.GetString(reader, "FModelEventProxy");
                    sub.ViewEventProxy = DBReaderUtils.GetString(reader, "FViewEventProxy");
                    model.DomainModelSubs.Add(sub);
                }
            }
        }

        /// <summary>
        /// 读取元素组
        /// </summary>
        /// <param name="model"></param>
        private void GetElementGroup(DomainModel model)
        {
            // Group names come straight from FName, with no per-locale lookup as sub models and
            // element types have.
            using (IDataReader reader = DomainDBUtil.GetElementGroup(Context, model.Id))
            {
                while (reader.Read())
                {
                    ElementGroup group = new ElementGroup(
                        DBReaderUtils.GetInt(reader, "FID"),
                        DBReaderUtils.GetString(reader, "FName")
                        );
                    group.ImgKey = DBReaderUtils.GetString(reader, "FImgKey");
                    model.AddGroup(group);
                }
            }
        }

        private void GetElementType(DomainModel model)
        {
            // Both inputs are reused: the language rows per reader instance and the static
            // properties through the cache.
            IdNameDescriptionLocaleIdObject[] ds = GetElementTypeLang();
            Dictionary<string, StaticElementProperty> dictElementProperty = GetStaticProperties();

            // Language rows are grouped by id once, so each element type finds its texts with one
            // dictionary lookup.
            var multiLangDict = ds.GroupBy(p => p.Id).ToDictionary(p => p.Key);
            using (IDataReader reader = DomainDBUtil.GetElementType(Context, model.Id))
            {
                while (reader.Read())
                {
                    // Each element type is given the same property dictionary.
                    ElementType elementType = new ElementType(dictElementProperty);
                    elementType.Id = DBReaderUtils.GetInt(reader, "FID");

                    IGrouping<long, IdNameDescriptionLocaleIdObject> localObjectGroup;
                    // A type with no language rows keeps Name and Description unset.
                    if (multiLangDict.TryGetValue(elementType.Id, out localObjectGroup))
                    {
                        foreach (var localObj in localObjectGroup)
                        {
                            elementType.Name[localObj.LocaleId] = Convert.ToString(localObj.Name);
                            elementType.Description[localObj.LocaleId] = Convert.ToString(localObj.Description);
                        }
                    }

                    elementType.Seq = DBReaderUtils.GetInt(reader, "FSeq");
                    elementType.GroupID = DBReaderUtils.GetIntCompatibleNull(reader, "FElementGroupID");
                    elementType.EntryId = DBReaderUtils.GetInt(reader, "FEntryId");
                    elementType.ImgKey = DBReaderUtils.GetString(reader, "FImgKey");
                    elementType.Type = DBReaderUtils.GetInt(reader, "FTypeID");
                    elementType.Visible = DBReaderUtils.GetBoolean(reader, "FIsVisible");
                    elementType.ElementClass = DBReaderUtils.GetString(reader, "FElementClass");
                    elementType.AppearanceClass = DBReaderUtils.GetString(reader, "FAppearanceClass");
                    model.AddElementType(elementType);
                }
            }

        }

        /// <summary>
        /// Rows are read in the order the query returns them; the last looked-up type is reused
        /// while FElementTypeID stays the same, so a run of rows for type 12 costs one
        /// GetElementType call.
        /// </summary>
        private void GetElementProertyID(DomainModel model)
        {
            using (IDataReader reader = DomainDBUtil.GetElementPropertyID(Context, model.Id))
            {
                ElementType element = null;

                int lasttypeID = 0;
                int curTypeId = 0;
                while (reader.Read())
                {
                    curTypeId = Convert.ToInt32(reader["FElementTypeID"]);

                    // The null check makes the first row look up its type even when its id is 0,
                    // and repeats the lookup after a miss.
                    if (curTypeId != lasttypeID || element == null)
                    {
                        element = model.GetElementType(curTypeId);
                        lasttypeID = curTypeId;
                    }

                    // Rows whose type is not on the model are skipped.
                    if (element != null)
                    {
                        // The property id string serves both as the key and inside the spec.
                        element.AddPropertyID(reader["FElementPropertyID"].ToString(),
                            new ElementPropertySpec(
                                DBReaderUtils.GetInt(reader, "FModeTypeID"),
                                DBReaderUtils.GetInt(reader, "FElementTypeID"),
                                reader["FElementPropertyID"].ToString(),
                                DBReaderUtils.GetInt(reader, "FSeq"),
                                DBReaderUtils.GetString(reader, "FDefaultValue")
                            ));
                    }
                }
            }
        }
        #region 元数据检查
        /// <summary>
        /// 获取业务模型相关联的元数据检查规则
        /// </summary>
        /// <param name="model">业务模型</param>
        private void GetMetaCheckRules(DomainModel model)
        {
            DBService service = new DBService();
            // A database without the checker table yields no rules and no error.
            if (!service.IsExistTable(Context, "T_MDL_METACHECKER"))
            {
                return;
            }
            // All checker rows are read, not only those for this model; each valid rule is added
            // to this model with its own list of fitting model ids.
            using (IDataReader reader = DomainDBUtil.GetMetaChecker(Context))
            {
                while (reader.Read())
                {
                    String domainModelIds = Convert.ToString(reader["FFitDomainModelIds"]);
                    String checkClassName = Convert.ToString(reader["FMetaCheckClass"]);
                    //校验规则信息完整性
                    if (String.IsNullOrWhiteSpace(checkClassName)
                        || String.IsNullOrWhiteSpace(domainModelIds))
                    {
                        continue;
                    }
                    // Rows whose class cannot be resolved, or whose instance is not an
                    // IMetaCheckRule, are skipped instead of failing the load.
                    Type type = TypesContainer.GetOrRegister(checkClassName);
                    if (type == null)
                    {
                        continue;
                    }
                    // A new rule object is created on each model build, so models do not share
                    // rule instances.
                    IMetaCheckRule checker = Activator.CreateInstance(type) as IMetaCheckRule;
                    if (checker == null)
                    {
                        continue;
                    }
                    List<int> ids = ParseDomainModelIds(domainModelIds);//解析业务模型Id列表
                    // Cleared before filling, so ids set by the rule's constructor do not mix with
                    // the ones from the table.
                    checker.FitDomainModelIds.Clear();
                    checker.FitDomainModelIds.AddRange(ids);
                    model.MetaCheckRules.Add(checker);
                }
            }
        }

        /// <summary>
        /// 解析业务模型ID列表
        /// </summary>
        /// <param name="domainModelIds">使用,分割的业务模型ID列表</param>
        /// <returns>业务模型ID列表</returns>
        private List<int> ParseDomainModelIds(String domainModelIds)
        {
            // Example: 3,x,0,,15 gives [3, 15], since text that is not a number, empty entries and
            // zero are dropped; repeated ids are kept.
            String[] ids = domainModelIds.Split(new char[] { ',' });
            List<int> result = new List<int>();
            int id;
            foreach (String item in ids)
            {
                id = 0;
                if (int.TryParse(item, out id)
                    && id != 0)
                {
                    result.Add(id);
                }
            }

            return result;
        }
        #endregion


        #region "单据检查"

        /// <summary>
        /// 单据检查验证类型
        /// </summary>
        /// <returns></returns>
        public List<FormValidationType> GetFormValidationTypes()
        {
            // Built from two queries: the type rows, then localized names and descriptions matched
            // to them by id.
            List<FormValidationType> formValidationTypes = new List<FormValidationType>();

            IdNameDescriptionLocaleIdObject[] ds = DomainDBUtil.GetFormValidationTypeLang(Context);

            var multiLangDict = ds.GroupBy(p => p.Id).ToDictionary(p => p.Key);

            using (IDataReader reader = DomainDBUtil.GetFormValidationType(Context))
            {
                while (reader.Read())
                {
                    FormValidationType type = new FormValidationType
                    {
                        Id = DBReaderUtils.GetValue<Int32>(reader, "FTYPEID"),
                        RuntimeClass = DBReaderUtils.GetString(reader, "FRUNTIMECLASS"),
                        DesignerClass = DBReaderUtils.GetString(reader, "FDESIGNERCLASS"),
                        TimingPoint = DBReaderUtils.GetString(reader, "FTIMINGPOINT")
                    };

                    formValidationTypes.Add(type);
                }
            }

            foreach (FormValidationType type in formValidationTypes)
            {
                IGrouping<long, IdNameDescriptionLocaleIdObject> localObjectGroup;
                if (multiLangDict.TryGetValue(type.Id, out localObjectGroup))
                {
                    foreach (var localObj in localObjectGroup)
                    {
                        type.Name[localObj.LocaleId] = localObj.Name;
                        // Empty descriptions are left unset; others have each <br> replaced by the
                        // server's newline.
                        if (!string.IsNullOrEmpty(localObj.Description))
                        {
                            type.Description[localObj.LocaleId] = localObj.Description.Replace("<br>", Environment.NewLine);
                        }
                    }
                }
            }
            // A new list is built on every call, and GetDomainModel calls this on each cache miss.
            return formValidationTypes;
        }

        #endregion

    }
}
