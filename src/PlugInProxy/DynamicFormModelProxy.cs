/*
 * Serves a form model's base-data (reference) fields with data. It loads a record by primary key
 * under the field's core filter, loads reference objects singly or in batches, reads file-server
 * file records, and sets a base-data field from an id, a number or another field's value. The
 * three SetItemValue methods that look up records first resolve the key through
 * SetItemValueGetField. That step turns a form, flex or proxy field key into a BaseDataField that
 * has a lookup object, and it may also replace the row. They then build a query from the field,
 * attach a filter made by the field's controller, load matches and write the result back with
 * SetValue. Only LoadFieldDataWithCoreFilter reads through the cache object held by the proxy
 * instance.
 */
using System;
using System.Data;
using System.Linq;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Base.BasedataController.Args;

namespace Kingdee.BOS.App.Core.PlugInProxy
{
    public class DynamicFormModelProxy : AbstractDynamicFormModel
    {
        /// <summary>
        /// 让基础资料获取数据走缓存
        /// </summary>
        BaseDataCache _baseDataCache = new BaseDataCache();


        /// <summary>
        /// 根据基础资料上配置的核心过滤范围加载基础资料
        /// </summary>
        /// <param name="field"></param>
        /// <param name="pkValue">基础资料新值对应的主键</param>
        /// <returns>符合核心过滤范围的基础资料，找不到时返回null</returns>
        public override DynamicObject LoadFieldDataWithCoreFilter(BaseDataField field, object pkValue, DynamicObject activeRow)
        {
            //主键为空直接返回
            if (pkValue == null || string.IsNullOrEmpty(pkValue.ToString()) || pkValue.ToString().Equals("0"))
            {
                // A null key, an empty string or any value whose text is "0" counts as no
                // selection. For example, the integer 0 becomes "0", so null is returned before
                // any query is built.
                return null;
            }
            // Starts from the field's normal query parameter for the active row, then replaces its
            // key filter with the controller's core filter for this key. The record returned must
            // therefore match both the id and the field's configured core range.
            var queryParameter = field.BuildQueryParemeter(this, activeRow);
            queryParameter.FilterClauseWihtKey = field.Controller.BuildCoreFilterWithId(new BuildCoreFilterWithIdArgs(this, field, pkValue, activeRow));
            queryParameter.IsLookUp = true;
            // BusinessInfo may be null here. The parent form id is attached to the query only when
            // form metadata is available.
            if (BusinessInfo != null)
                queryParameter.ParentFormId = BusinessInfo.GetForm().Id;
            var objs = _baseDataCache.Load(Context, field, queryParameter);
            // An empty or null result means no record with this key passed the core filter.
            // Otherwise only the first row is returned.
            if (objs == null || objs.Length == 0)
            {
                return null;
            }
            return objs[0];

        }

        /// <summary>
        /// 加载指定主键的基础资料
        /// </summary>
        /// <param name="dt">基础资料对象类型</param>
        /// <param name="pkValue">对象主键值</param>
        /// <returns>指定主键的基础资料</returns>
        public override DynamicObject LoadReferenceData(DynamicObjectType dt, object pkValue)
        {
            // A new reader is created on every call over the current Context. Nothing from this
            // load is kept on the proxy.
            BusinessDataReader reader = new BusinessDataReader(Context);
            return reader.LoadSingle(pkValue, dt, false, null);
        }

        /// <summary>
        /// 批量加载指定主键的基础资料
        /// </summary>
        /// <param name="dt">基础资料对象类型</param>
        /// <param name="pkValue">对象主键值</param>
        /// <returns>指定主键的基础资料</returns>
        public override DynamicObject[] LoadReferenceDataBatch(DynamicObjectType dt, object[] pkValues)
        {
            BusinessDataReader reader = new BusinessDataReader(Context);
            // Batch load by a key array goes straight to the reader. The overload below, which
            // takes a query parameter, reads through LoadFromCache instead.
            return reader.Load(pkValues, dt, true);
        }

        /// <summary>
        /// 批量加载指定主键的基础资料（优先走缓存）
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="queryParemeter"></param>
        /// <returns></returns>
        public override DynamicObject[] LoadReferenceDataBatch(DynamicObjectType dt, QueryBuilderParemeter queryParemeter)
        {
            BusinessDataReader reader = new BusinessDataReader(Context);
            return reader.LoadFromCache(dt, queryParemeter, true);
        }

        /// <summary>
        /// 获取文件信息
        /// </summary>
        /// <param name="fileIds">模型里图片存储的数组</param>
        /// <returns></returns>
        public override DynamicObject[] LoadFileInfos(string[] fileIds)
        {
            // A null or empty id array returns null rather than an empty array, so callers must
            // check for null.
            if (fileIds == null || fileIds.Length <= 0) { return null; }
            IDBService dbService = ServiceHelper.GetService<IDBService>();
            //文件数不超过20个时逐个传参查询
            if (fileIds.Length <= 20)
            {
                // Up to 20 ids get one parameter each. For example, three ids produce
                // "@FFILEID0,@FFILEID1,@FFILEID2" inside IN (...), each bound as a string.
                // Duplicates are kept in this branch; IN still matches each stored row only once.
                var paramNames = new string[fileIds.Length];
                var queryParams = new SqlParam[fileIds.Length];
                for (int i = 0; i < fileIds.Length; i++)
                {
                    paramNames[i] = "@FFILEID" + i;
                    queryParams[i] = new SqlParam(paramNames[i], KDDbType.String, fileIds[i]);
                }
                var queryIds = string.Join(",", paramNames);
                var queryFileInfosSql = string.Format(@"SELECT FFILEID,FFILESERVERDIRID,FFILENAME,FLOCATIONPATH,FRELATIVEPATH,FCREATEDATE,FCREATORID,FFILESIZE,
  FISCOMPLETED,FSWFLOCATIONPATH,FSWFCOUNT,FFILESTORAGE,FFILESERVERID,FPREVIEWFILEPATH,FTHUMBNAILID 
  FROM T_BAS_FILESERVERFILEINFO WHERE FFILEID IN ({0})", queryIds);
                var fileInfos = dbService.ExecuteDynamicObject(this.Context, queryFileInfosSql, null, null, CommandType.Text, queryParams);
                return fileInfos.ToArray();
            }
            else
            {
                fileIds = fileIds.Distinct().ToArray();//处理掉重复的fileId
                // The clause text is built from the distinct count and the single parameter name
                // @FFILEID. The whole id list is then bound as one table-typed parameter instead
                // of one parameter per id.
                var paramInString = StringUtils.GetSqlWithCardinality(fileIds.Length, "@FFILEID", 2, true);
                var param = new SqlParam("@FFILEID", KDDbType.udt_varchartable, fileIds);
                // Unlike the small branch, {0} has no parentheses around it here, so the generated
                // clause text is inserted exactly as returned.
                var queryFileInfosSql = string.Format(@"SELECT FFILEID,FFILESERVERDIRID,FFILENAME,FLOCATIONPATH,FRELATIVEPATH,FCREATEDATE,FCREATORID,FFILESIZE,
  FISCOMPLETED,FSWFLOCATIONPATH,FSWFCOUNT,FFILESTORAGE,FFILESERVERID,FPREVIEWFILEPATH,FTHUMBNAILID 
  FROM T_BAS_FILESERVERFILEINFO WHERE FFILEID IN {0}", paramInString);
                var fileInfos = dbService.ExecuteDynamicObject(this.Context, queryFileInfosSql, null, null, CommandType.Text, param);
                return fileInfos.ToArray();
            }
        }

        /// <summary>
        /// 根据基础资料文本为字段设置值
        /// </summary>
        /// <param name="combinedKey">组合字段标识</param>
        /// <param name="valueKey">值字段标识</param>
        /// <param name="value">值</param>
        public override void SetCombinedValue(string combinedKey, string valueKey, object value, int row)
        {
            //设置基础资料编码，名称
            this.SetValue(combinedKey, valueKey, row);
            //设置值
            this.SetValue(valueKey, value, row);
        }

        /// <summary>
        /// 根据基础资料Id为字段设置值（获取基础资料时走缓存逻辑）
        /// </summary>
        /// <param name="key">基础资料字段标识</param>
        /// <param name="id">基础资料Id</param>
        /// <param name="row">子实体行号</param>
        public override void SetItemValueByIDFromClient(String key, object id, int row)
        {
            // Filled by SetItemValueGetField, which may also replace row when the key is a proxy
            // field on an entry.
            BaseDataField field = null;

            //设置字段值并获取字段实例信息
            if (!SetItemValueGetField(key, ref field, ref row))
            {
                // If the key does not resolve to a base-data field with a lookup object, the raw
                // id is written unchanged.
                this.SetValue(key, id, row);//找不到基础资料字段则直接设置
                return;
            }

            String formId = Kingdee.BOS.Util.ObjectUtils.Object2String(id);

            // An empty id or the text "0" is written as the raw value without loading anything.
            // For example, id 0 is stored as 0.
            if (formId.Length == 0 || formId == "0")
            {
                this.SetValue(key, id, row);
                return;
            }

            // Loads by id only. No core filter is applied, unlike LoadFieldDataWithCoreFilter, so
            // any id of the referenced type is loaded and set.
            var viewService = new ViewService();
            var dy = viewService.LoadSingle(this.Context, id, field.RefFormDynamicObjectType);//走了基础资料缓存
            SetValue(key, dy, row);
        }

        /// <summary>
        /// 根据字段标识和字段的值设置基础资料的值
        /// </summary>
        /// <param name="key">基础资料字段标识</param>
        /// <param name="fieldKey">字段的属性名，根据此字段的值去查询基础资料数据</param>
        /// <param name="fieldValue">字段的值</param>
        /// <param name="row">子实体行号</param>
        public override void SetItemValueByField(string key, string fieldKey, string fieldValue, int row)
        {
            BaseDataField field = null;

            //设置字段值并获取字段实例信息
            if (!SetItemValueGetField(key, ref field, ref row))
            {
                // An unresolved key writes nothing here, unlike SetItemValueByIDFromClient, which
                // falls back to setting the raw id.
                return;
            }

            // The row's data object for the field's entity. It serves as the target when clearing
            // and as the context for the query and filter.
            DynamicObject parentDynamicObject = GetEntityDataObject(field.Entity, row);

            if (String.IsNullOrEmpty(fieldValue))
            {
                // An empty value clears the field through the overload taking the field and data
                // object, not the key and row.
                this.SetValue(field, parentDynamicObject, null);
                return;
            }

            QueryBuilderParemeter paremeter = field.BuildQueryParemeter(this, parentDynamicObject);
            // The controller builds the filter that matches records whose fieldKey property equals
            // fieldValue.
            paremeter.FilterClauseWihtKey = field.Controller.BuildCoreFilterWithField(new Kingdee.BOS.Core.Base.BasedataController.Args.BuildCoreFilterWithFieldArgs(this, field, fieldKey, fieldValue, parentDynamicObject));


            var viewService = new ViewService();
            var objs = viewService.Load(this.Context, field.RefFormDynamicObjectType, paremeter);
            if (objs == null || objs.Length == 0)
            {
                // No match clears the field.
                this.SetValue(key, null, row);
                return;
            }

            // The field is written only on exactly one match. With two or more matches the value
            // is ambiguous and the field keeps its previous value.
            if (objs.Length == 1)
            {
                this.SetValue(key, objs[0], row);
            }
        }

        /// <summary>
        /// 根据基础资料编码为字段设置值
        /// </summary>
        /// <param name="key">基础资料字段标识</param>
        /// <param name="number">基础资料编码</param>
        /// <returns>基础资料标识对应的对象值</returns>
        public override void SetItemValueByNumber(String key, string number, int row)
        {
            BaseDataField field = null;

            //设置字段值并获取字段实例信息
            if (!SetItemValueGetField(key, ref field, ref row))
            {
                return;
            }
            //获取旧值对象
            DynamicObject parentDynamicObject = GetEntityDataObject(field.Entity, row);
            if (String.IsNullOrEmpty(number))
            {
                this.SetValue(field, parentDynamicObject, null);
                return;
            }
            QueryBuilderParemeter paremeter = field.BuildQueryParemeter(this, parentDynamicObject);
            // Same flow as SetItemValueByField, but the controller filters by base-data number.
            paremeter.FilterClauseWihtKey = field.Controller.BuildCoreFilterWithNumber(new BuildCoreFilterWithNumberArgs(this, field, number, parentDynamicObject));

            var viewService = new ViewService();
            var objs = viewService.Load(this.Context, field.RefFormDynamicObjectType, paremeter);
            if (objs == null || objs.Length == 0)
            {
                this.SetValue(key, null, row);
                return;
            }
            // When several records share the number, the first one returned is used.
            // SetItemValueByField instead requires a single match.
            this.SetValue(key, objs[0], row);
        }

        /// <summary>
        /// 批量设置基础资料编码
        /// </summary>
        /// <param name="key"></param>
        /// <param name="numbers"></param>
        /// <param name="row"></param>
        public override void SetItemValueByNumbers(string key, string[] numbers, int startRow)
        {

        }

        /// <summary>
        /// 取设置值的字段
        /// </summary>
        /// <param name="key"></param>
        /// <param name="baseDataField"></param>
        /// <param name="row"></param>
        /// <returns></returns>
        private bool SetItemValueGetField(string key, ref BaseDataField baseDataField, ref int row)
        {
            // The key is looked up first in the form's metadata and only then among flex fields.
            Field field = BusinessInfo.GetField(key);
            if (field == null)
            {
                //如果指定的字段不在单据元数据里则到灵活域里去找
                field = this.GetFlexFieldByKey(key);
                if (field == null)
                    return false;
            }
            if (field is ProxyField)
            {
                // A proxy field is replaced by the field named in its ControlFieldKey. If that
                // field sits on an entry entity, row is overwritten with the entry's current row
                // index, and the caller sees this through ref.
                field = BusinessInfo.GetField(field.ControlFieldKey);
                if (field.Entity is EntryEntity)
                {
                    row = GetEntryCurrentRowIndex(field.EntityKey);
                }
            }

            // Returns true only for a base-data field that also has a LookUpObject. Any other
            // field, or a missing lookup object, makes the callers skip the lookup.
            if (!(field is BaseDataField))
                return false;

            baseDataField = field as BaseDataField;
            if (baseDataField.LookUpObject == null)
            {
                return false;
            }
            return true;
        }
    }
}
