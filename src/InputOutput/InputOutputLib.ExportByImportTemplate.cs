/*
 * Builds DataSets laid out as Excel import templates for a form. The output is either header rows
 * only or header rows plus data rows, optionally joined with extra tables for the form's group
 * (category) records. Each public builder first asks GetGroupImportTemplate for the group tables.
 * It then sets the shared instance fields langs, currentLang and isForImport, builds and fills the
 * main DataSet, and merges that into the group DataSet so both end up in one result. The group
 * tables always come from GetImportTemplateNoGroup or GetDataByImportTempNoGroup, which set those
 * same fields from the same context before building. Table names get a "Group" suffix so the group
 * tables do not clash with the main form's tables.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Kingdee.BOS.App.Core.Utils;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.Permission;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.Util;
using Kingdee.BOS.Core.Objects;
using Kingdee.BOS.Core.Objects.Export;
using Kingdee.BOS.Core.Objects.Import;
using Kingdee.BOS.Core.Objects.Permission.Objects;
using Kingdee.BOS.Core.Permission.Objects;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.DataEntity;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.InputOutput
{
	/// <summary>
	/// Excel导入导出
	/// </summary>
	public partial class InputOutputLib  : IInOutDataService
	{
		/// <summary>
		/// 导出数据（标题行）
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="info"></param>
		/// <param name="isControl">是否仅包含控制范围内的列</param>
		/// <returns></returns>
		public DataSet GetExportDataByImportHeader(Context ctx, BusinessInfo info, bool isControl, ExportQueryDataParameter queryPara)
		{
            // Whether group tables are added depends only on GetIsExportGroupField. The same flag
            // is passed as isGetData, so when group tables appear here they are filled with group
            // rows, and queryPara can limit them to its isolation organizations.
            bool isExportGroupField = GetIsExportGroupField(ctx, info);

			DataSet groupTemplate = null;
			if (isExportGroupField)
			{
				groupTemplate = GetGroupImportTemplate(ctx, info, null, isExportGroupField, queryPara);
			}

            // These fields are read by the BuildImportDataSetNew and Fill* methods, so they must
            // be set before the DataSet is built; the group call above also writes them with
            // identical values.
            langs = ctx.UseLanguages;
            currentLang = ctx.UserLocale.LCID;
            isForImport = true;
			DataSet ds = BuildImportDataSetNew(info, ctx);
			FillFieldNameNew(ref ds, info);
			if (groupTemplate != null)
			{
				// DataSet.Merge adds the main tables to the group set; because the group tables
				// were renamed with a "Group" suffix, they sit beside the main tables as separate
				// sheets.
				groupTemplate.Merge(ds);
			}
			else
			{
				groupTemplate = ds;
			}
			return groupTemplate;
		}

		public DataSet GetExportDataByImportHeader(Context ctx, BusinessInfo info, bool isControl)
		{
			return this.GetExportDataByImportHeader(ctx, info, isControl, null);
		}
        /// <summary>
        /// 导出数据（标题行和数据行）
        /// </summary>
        /// <param name="info">导出内容信息</param>
        /// <param name="collection">导出数据</param>
        /// <param name="isControl">是否仅包含控制范围内的列</param>
        /// <returns></returns>
		public DataSet GetExportDataByImportData(Context ctx, BusinessInfo info, DynamicObject[] collection, bool isControl)
		{
            bool isExportGroupField = GetIsExportGroupField(ctx, info);

			DataSet groupTemplate = null;
			if (isExportGroupField)
			{
				// isGetData is false here, so the group tables hold only the title rows written by
				// FillFieldName and no group records.
				groupTemplate = GetGroupImportTemplate(ctx, info, null, false, null);
			}

			langs = ctx.UseLanguages;
            currentLang = ctx.UserLocale.LCID;
            isForImport = true;
			DataSet ds = BuildImportDataSetNew(info, ctx);
			FillImportDataNew(ref ds, info, collection, ctx, isControl);
			if (groupTemplate != null)
			{
				// Clearing every group table removes those title rows and keeps only the column
				// layout before the main data is merged in.
				foreach (DataTable table in groupTemplate.Tables)
				{
					table.Rows.Clear();
				}
				groupTemplate.Merge(ds);
			}
			else
			{
				groupTemplate = ds;
			}
			// When there were no group tables, groupTemplate and ds are the same object, so the
			// returned set is the one disposed here.
			ds.Dispose();
			return groupTemplate;

		}
        /// <summary>
        /// 导出数据（导入模板）
        /// </summary>
        /// <param name="businessInfo"></param>
        /// <param name="isControl">是否仅按照控制范围</param>
        /// <returns></returns>
		public DataSet GetExportDataByImportTemplate(Context ctx, BusinessInfo businessInfo, DynamicObject[] collection, bool isControl,
			ExportQueryDataParameter queryPara)
		{
            bool isExportGroupField = GetIsExportGroupField(ctx, businessInfo);

			DataSet groupTemplate = null;
			if (isExportGroupField)
			{
				// Unlike GetExportDataByImportData, this loads group rows whenever group export is
				// enabled and passes queryPara for organization isolation.
				groupTemplate = GetGroupImportTemplate(ctx, businessInfo, null, isExportGroupField, queryPara);
			}

            langs = ctx.UseLanguages;
            currentLang = ctx.UserLocale.LCID;
            isForImport = true;
			DataSet ds = BuildImportDataSetNew(businessInfo, ctx);
			// Title rows are filled before data rows, so the data follows the field-name rows in
			// each table.
			FillFieldNameNew(ref ds, businessInfo);
			FillImportDataNew(ref ds, businessInfo, collection, ctx, isControl);
			if (groupTemplate != null)
			{
				groupTemplate.Merge(ds);
			}
			else
			{
				groupTemplate = ds;
			}
			ds.Dispose();
			return groupTemplate;
		}

		public DataSet GetExportDataByImportTemplate(Context ctx, BusinessInfo businessInfo, DynamicObject[] collection, bool isControl)
		{
			return this.GetExportDataByImportTemplate(ctx, businessInfo, collection, isControl, null);
		}
		/// <summary>
		/// 获取导入模板的基础数据(只有标题行)
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="businessInfo"></param>
		/// <returns></returns>
		public DataSet GetImportTemplateData(Context ctx, BusinessInfo businessInfo)
		{
            bool isExportGroupField = GetIsExportGroupField(ctx, businessInfo);
			// Called unconditionally; GetGroupImportTemplate returns null when the form has no
			// editable group, and then the plain template is returned.
			DataSet groupTemplate = GetGroupImportTemplate(ctx, businessInfo, null, isExportGroupField, null);
            langs = ctx.UseLanguages;
            currentLang = ctx.UserLocale.LCID;
            isForImport = true;
			DataSet ds = BuildImportDataSetNew(businessInfo, ctx);
			FillFieldNameNew(ref ds, businessInfo);
			if (groupTemplate != null)
			{
				groupTemplate.Merge(ds);
			}
			else
			{
				groupTemplate = ds;
			}
			return groupTemplate;
		}

		/// <summary>
		/// 导出多sheet页数据（导入模板）
		/// </summary>
		/// <param name="ctx">上下文</param>
		/// <param name="businessInfo">元数据信息</param>
		/// <param name="collection">业务数据包</param>
		/// <param name="isControl">是否仅按照控制范围</param>
		/// <returns>数据集</returns>
		public DataSet GetExportDataByMutSheetImportTemplate(Context ctx, BusinessInfo businessInfo, DynamicObject[] collection, bool isControl)
		{
            bool isExportGroupField = GetIsExportGroupField(ctx, businessInfo);

			// The group tables are loaded from the group form's own records, not from the rows
			// passed in collection.
			DataSet groupTemplate = GetGroupImportTemplate(ctx, businessInfo, collection, isExportGroupField, null);

			this.langs = ctx.UseLanguages;
			// Formatting the LCID and parsing it back gives the same integer value.
			this.currentLang = int.Parse(ctx.UserLocale.LCID.ToString());
			this.isForImport = true;
			// Unlike the single-sheet methods above, this uses BuildImportDataSet, FillFieldName
			// and FillImportData, not the New variants.
			DataSet ds = this.BuildImportDataSet(businessInfo, ctx);
			this.FillFieldName(ref ds, businessInfo);
			this.FillImportData(ref ds, businessInfo, collection, ctx, isControl);
			if (groupTemplate != null)
			{
				groupTemplate.Merge(ds);
			}
			else
			{
				groupTemplate = ds;
			}
			ds.Dispose();
			return groupTemplate;
		}

		/// <summary>
		/// 获取多sheet导入模板的基础数据(只有标题行)
		/// </summary>
		/// <param name="ctx">上下文</param>
		/// <param name="businessInfo">元数据信息</param>
		/// <returns>数据集</returns>
		public DataSet GetMutSheetImportTemplateData(Context ctx, BusinessInfo businessInfo)
		{
            bool isExportGroupField = GetIsExportGroupField(ctx, businessInfo);
			DataSet groupTemplate = GetGroupImportTemplate(ctx, businessInfo, null, isExportGroupField, null);
			this.langs = ctx.UseLanguages;
			this.currentLang = int.Parse(ctx.UserLocale.LCID.ToString());
			this.isForImport = true;
			DataSet ds = this.BuildImportDataSet(businessInfo, ctx);
			this.FillFieldName(ref ds, businessInfo);
			if (groupTemplate != null)
			{
				groupTemplate.Merge(ds);
			}
			else
			{
				groupTemplate = ds;
			}
			return groupTemplate;
		}
        /// <summary>
        /// 获取导入模板的版本号
        /// </summary>
        /// <returns></returns>
        public string GetUserConfigDataVersion(Context ctx, string parentFormID)
        {
            string sql = string.Empty;
            string result = string.Empty;
            long userId = ctx.UserId;
            // The creator id is a long, so formatting it into the text yields only digits; the
            // form id goes in as a parameter. TOP 1 has no ORDER BY, so if one user has several
            // template rows for a form, the query does not fix which version is returned.
            sql = "SELECT TOP 1 FVERSION FROM T_BAS_IMPORTTEMPLATESETS WHERE FFORMID = @FFORMID AND FCREATORID = {0}";
            sql = string.Format(sql, userId);
            SqlParam[] paras = new SqlParam[] { new SqlParam("@FFORMID", KDDbType.String, parentFormID) };
            result = DBUtils.ExecuteScalar<string>(ctx, sql, KDTimeZone.MinSystemDateTime.Ticks.ToString(), paras);
            return result;
        }

        /// <summary>
        /// 获取导入模板非组织部分的数据(只有标题行)
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="businessInfo">元数据信息</param>
        /// <returns>数据集</returns>
        public DataSet GetImportTemplateNoGroup(Context ctx, BusinessInfo businessInfo)
        {
            // Only the form's own tables are built here. GetGroupImportTemplate calls this for the
            // group form when no group records are wanted.
            this.langs = ctx.UseLanguages;
            this.currentLang = int.Parse(ctx.UserLocale.LCID.ToString());
            this.isForImport = true;
            DataSet ds = this.BuildImportDataSet(businessInfo, ctx);
            this.FillFieldName(ref ds, businessInfo);
            return ds;
        }

        /// <summary>
        /// 导出数据（导入模板非组织部分）
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="businessInfo">元数据信息</param>
        /// <param name="collection">业务数据包</param>
        /// <param name="isControl">是否仅按照控制范围</param>
        /// <returns></returns>
        public DataSet GetDataByImportTempNoGroup(Context ctx, BusinessInfo businessInfo, DynamicObject[] collection, bool isControl)
        {
            this.langs = ctx.UseLanguages;
            this.currentLang = int.Parse(ctx.UserLocale.LCID.ToString());
            this.isForImport = true;
            // isControl is passed straight to FillImportData. GetGroupImportTemplate always passes
            // true when exporting group records.
            DataSet ds = this.BuildImportDataSet(businessInfo, ctx);
            this.FillFieldName(ref ds, businessInfo);
            this.FillImportData(ref ds, businessInfo, collection, ctx, isControl);
            return ds;
        }

        /// <summary>
        /// 获取指定上下文的列映射数据
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public object GetUserConfigData(Context ctx, string parentFormID)
        {
            return InputOutputHelper.GetUserConfigData(ctx, parentFormID);
        }

		/// <summary>
		/// Returns null unless the form has a group whose AllowEidt is 1 and whose group form is
		/// not one of the fixed base-data forms listed below. Otherwise it returns the group form's
		/// template, with or without records, and every table is renamed to the sheet name of its
		/// table name plus "Group". For example, a table "X" becomes
		/// TableNameToSheetName("XGroup").
		/// </summary>
		private DataSet GetGroupImportTemplate(Context ctx, BusinessInfo businessInfo, DynamicObject[] collection, bool isGetData, ExportQueryDataParameter queryPara)
		{
			DataSet groupTemplate = null;
			List<FormGroup> groups = businessInfo.GetForm().FormGroups;
			if (groups != null && groups.Count > 0)
			{
				// A group whose field is a BaseDataField marked with DefaultGroupCatalog 1 is
				// preferred; otherwise the first group in the list is used.
				FormGroup formGroup = groups.FirstOrDefault(p => (p.GroupField as BaseDataField) != null && (p.GroupField as BaseDataField).DefaultGroupCatalog == 1);
				if (formGroup == null)
				{
					formGroup = groups.FirstOrDefault();
				}

				if (formGroup.AllowEidt == 1)
				{
					// 如果是基础资料类型的基础资料分类，那就忽略这种情况
					string groupFormId = string.Empty;
					if (formGroup.GroupField is GroupField)
					{
						groupFormId = (formGroup.GroupField as GroupField).LookUpObject.FormId;
					}
					else if (formGroup.GroupField is BaseDataField)
					{
						groupFormId = (formGroup.GroupField as BaseDataField).LookUpObject.FormId;

						// The comparison ignores case, so any casing of these form ids also
						// suppresses the group tables.
						string[] fixFormIdList = new[] { "BD_MATERIAL", "BD_Customer", "BD_Supplier", "BD_Empinfo", "BD_Department" };
						if (fixFormIdList.Contains(groupFormId, StringComparer.OrdinalIgnoreCase))
						{
							return null;
						}
					}

					MetaDataService dataService = new MetaDataService();
					FormMetadata groupFormMetaData = dataService.Load(ctx, groupFormId, true) as FormMetadata;
					// The metadata is copied because the code below changes the entity table name
					// and the dynamic type; those changes land on the copy and not on the loaded
					// metadata object.
					BusinessInfo groupBusinessInfo = ObjectUtils.CreateCopy(groupFormMetaData.BusinessInfo) as BusinessInfo;
					if (!isGetData)
					{
						groupTemplate = GetImportTemplateNoGroup(ctx, groupBusinessInfo);
					}
					else
					{
						DynamicObject[] groupData = null;
						if (formGroup.GroupField is GroupField)
						{
							//如果组织是引用分类字段
							groupBusinessInfo.GetEntity(0).TableName = formGroup.GroupTableName;
							// Passing true rebuilds the dynamic type so it reflects the changed
							// table name before properties are checked or registered.
							groupBusinessInfo.GetDynamicObjectType(true);//加载元数据,重置构造器
							string numberPropertyName = "ParentNumber";

							// ParentNumber is registered when missing, because TransformGroupData
							// writes each node's parent number into that property.
							if (!groupBusinessInfo.GetDynamicObjectType().Properties.ContainsKey(numberPropertyName))
							{
								//如果分类的动态类型没有编码属性，为分类的动态类型注册编码属性
								groupBusinessInfo.GetDynamicObjectType().RegisterProperty(numberPropertyName, typeof(string), null,false);
							}
							// Cached query information is cleared because the table name and
							// property set have just changed.
							groupBusinessInfo.ClearQueryInfo();
							GroupField field = (GroupField)formGroup.GroupField;
							string parentFormId = businessInfo.GetForm().Id;
							GroupTreeQueryParameter parameter = new GroupTreeQueryParameter(businessInfo, field)
							{
								Tag = string.Empty,
								IsLookUp = true,
								ParentFormId = parentFormId,
								IsFilterGroupID = field.IsFilterGroupId
							};
							IPermissionService permissionService = ServiceFactory.GetPermissionService(ctx);

							// The tree nodes come from the permission service, so only the group
							// nodes that service returns for this parent form are exported.
							List<GroupTreeNodeInfo> groupNodes = permissionService.GetGroupTreeNodes(ctx,parameter);
							//将GroupTreeNodeInfo形式的数据转为DynamicObject
							groupData = this.TransformGroupData(ctx, groupBusinessInfo, groupNodes);
						}
						else
						{
							//组织是基础资料
							QueryBuilderParemeter groupQueryParemeter = new QueryBuilderParemeter()
							{
								FormId = groupBusinessInfo.GetForm().Id,
								ParentFormId = businessInfo.GetForm().Id
							};

							BusinessDataReader groupReader = new BusinessDataReader(ctx);
							IPermissionParameteService permissionService = ServiceFactory.GetService<IPermissionParameteService>(ctx);
							PermissionDataRuleSetting ruleSetting = permissionService.GetPermissionDataRuleSetting(ctx);
							// Data permission on group records is applied only as the rule setting
							// says; with no setting, the parameter keeps its default.
							if (ruleSetting != null)
							{
								groupQueryParemeter.RequiresDataPermission = ruleSetting.DataBaseGroupDRIsEnabled;
							}
                            // Isolation organizations are applied only when a query parameter is
                            // given, the group field filters by organization, and the looked-up
                            // form uses the enabled-organization or multi-organization policy.
                            // ToString("D") gives the enum's numeric text, which is what the
                            // policy type string is compared against.
                            if (queryPara != null && formGroup.GroupField is BaseDataField &&
                                (formGroup.GroupField as BaseDataField).FilterByOrg)
                            {
                                var service = new BaseDataService();
                                string policyType = service.GetBaseDataPolicyType(ctx, (formGroup.GroupField as BaseDataField).LookUpObject.FormId);
                                if (policyType == BOSEnums.Enu_BaseDataPolicyType.EnabledOrgPolicy.ToString("D") ||
                                    policyType == BOSEnums.Enu_BaseDataPolicyType.MutilOrgPolicy.ToString("D"))
                                {
                                    groupQueryParemeter.IsolationOrgList = queryPara.IsolationOrgList;
                                }
                            }

							// The final true argument is passed to the reader together with the
							// query parameter above.
							groupData = groupReader.Load(groupBusinessInfo.GetDynamicObjectType(), groupQueryParemeter, true);
						}
						groupTemplate = GetDataByImportTempNoGroup(ctx, groupBusinessInfo, groupData, true);
					}
				}
			}

			// A group form with no exportable entity yields an empty DataSet, which is also
			// treated as no group template.
			if (groupTemplate != null && groupTemplate.Tables.Count > 0)
			{
				foreach (DataTable item in groupTemplate.Tables)
				{
					item.TableName = this.TableNameToSheetName(item.TableName + "Group");
				}
				return groupTemplate;
			}
			return null;
		}

        /// <summary>
        /// Loads full group objects by node id so that every language's text comes from the
        /// database. It then indexes them by primary key as a string and copies each parent's
        /// Number into the child's ParentNumber.
        /// </summary>
        private DynamicObject[] GetGroupDataByMulLang(Context ctx, BusinessInfo groupBusinessInfo, List<GroupTreeNodeInfo> groupNodes){
			var rdr = new BusinessDataReader(ctx);
			object[] primaryKeyArray = groupNodes.Select(s => (object)s.Id).ToArray();
			var rdata = rdr.Load(primaryKeyArray, groupBusinessInfo.GetDynamicObjectType(), false);
			var rdataDic = new Dictionary<string, DynamicObject>();
			foreach (var it in rdata)
			{
				// Keys are strings so they can be matched against Convert.ToString of each
				// object's ParentId below.
				rdataDic[(OrmUtils.GetPrimaryKeyValue(it, true)).ToString()] = it;
			}
			DynamicObject rItPdata;
			foreach (var it in rdata)
			{
				// A parent that is not among the loaded nodes, or that has no Number value, leaves
				// ParentNumber unset, so top-level categories carry no parent number.
				if (rdataDic.TryGetValue(Convert.ToString(it["ParentId"]), out rItPdata)
					&& rItPdata.DynamicObjectType.Properties.Contains("Number") && rItPdata["Number"] != null)
				{
					OrmUtil.SetDynamicObjectItemValue(it, "ParentNumber", rItPdata["Number"]);
				}
			}
			return rdata;
		}
		
        /// <summary>
        /// Builds one new dynamic object per tree node, using only the node's Id, Number, Name and
        /// ParentId, without another database read. Output order matches groupNodes.
        /// </summary>
        private DynamicObject[] GetGroupDataBySingleLang(BusinessInfo groupBusinessInfo, List<GroupTreeNodeInfo> groupNodes){
				DynamicObject[] groupData;
				Dictionary<long, GroupTreeNodeInfo> nodesDict = new Dictionary<long, GroupTreeNodeInfo>();
				foreach (var node in groupNodes)
				{
					// If two nodes share an Id, the later one wins in the lookup, but both still
					// produce objects below.
					nodesDict[node.Id] = node;
				}
				groupData = new DynamicObject[groupNodes.Count];
				for (int i = 0; i < groupNodes.Count; i++)
				{
					var newGroupObj = new DynamicObject(groupBusinessInfo.GetDynamicObjectType());
					var node = groupNodes[i];
					newGroupObj["Id"] = node.Id;
					string numberFieldKey = groupBusinessInfo.GetForm().NumberFieldKey;
					string nameFieldKey = groupBusinessInfo.GetForm().NameFieldKey;

					// Number and name are copied only when the form declares the key and that
					// field exists with a property name; otherwise the property stays at its
					// default.
					if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(numberFieldKey)
						&& groupBusinessInfo.GetField(numberFieldKey) != null)
					{
						string numberPropertyName = groupBusinessInfo.GetField(numberFieldKey).PropertyName;
						if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(numberPropertyName))
						{
							newGroupObj[numberPropertyName] = node.Number;
						}
					}

					if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(nameFieldKey)
						&& groupBusinessInfo.GetField(nameFieldKey) != null)
					{
						string namePropertyName = groupBusinessInfo.GetField(nameFieldKey).PropertyName;
						if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(namePropertyName))
						{
							newGroupObj[namePropertyName] = node.Name;
						}
					}

					// ParentNumber is set only for a non-zero parent that is itself in the node
					// list. For example, a node with ParentId 5 gets node 5's Number only if node
					// 5 was returned as well.
					if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(node.ParentId) && //上级分类 != null
						node.ParentId != 0 && //上级分类 != 0
						nodesDict.ContainsKey(node.ParentId)
						) //父分类在列表中
					{
						OrmUtil.SetDynamicObjectItemValue(newGroupObj, "ParentNumber", nodesDict[node.ParentId].Number);
					}
					groupData[i] = newGroupObj;
				}
				return groupData;
		}
		private DynamicObject[] TransformGroupData(Context ctx, BusinessInfo groupBusinessInfo, List<GroupTreeNodeInfo> groupNodes)
		{
			// With more than one language in use, the objects are read from the database by node
			// id, not built from the node's single Number and Name values.
			if (ctx.UseLanguageIds.Count > 1)
			{
				return GetGroupDataByMulLang(ctx, groupBusinessInfo, groupNodes);
			}
			return GetGroupDataBySingleLang(groupBusinessInfo, groupNodes);
		}


		/// <summary>
		/// Builds empty DataTables, one per entity that has exportable fields, and stores the
		/// form's first layout in _layOutInfo. The leading columns link rows to their owner: the
		/// head table gets the head column, entry tables get their own key plus the head column,
		/// and sub-entry tables get their own key plus their parent entity's column. Field columns
		/// follow, ordered by Tabindex.
		/// </summary>
		private DataSet BuildDataSet(BusinessInfo businessInfo, Context ctx)
		{


			DataSet result = new DataSet();
			IMetaDataService service = ServiceHelper.GetService<IMetaDataService>();
			string fid = businessInfo.GetForm().Id;
			FormMetadata formMeta = service.Load(ctx, fid, true) as FormMetadata;
			LayoutInfo layout = formMeta.LayoutInfos[0];
			this._layOutInfo = layout;
			// The head column name is taken from the first entity, which the head branch below
			// also uses for its only link column.
			string entityColName = InputOutputHelper.GetEntityColName(fid, businessInfo.Entrys[0]);
			foreach (var entity in businessInfo.Entrys)
			{
				// Entities with EntityType 2 get no table at all.
				if (entity.EntityType == 2)
					continue;
				List<Field> fields = (from p in entity.Fields
							  where p.IsExportFieldTemplateControl()
									&& !InputOutputHelper.NotExportField(p)
							  orderby p.Tabindex
							  select p).ToList<Field>();
				// An entity with no field passing both filters gets no table.
				if (fields.Count() != 0)
				{
					DataTable table = new DataTable();
					table.TableName = InputOutputHelper.GetTableName(entity);
					if (entity.ElementType == MetaDataType.Head)
						table.Columns.Add(entityColName);
					else if (entity.ElementType == 38)
					{
						table.Columns.Add(entity.Key);
						table.Columns.Add(entityColName);
					}
					else if (entity.ElementType == MetaDataType.EntryEntity)
					{
						table.Columns.Add(entity.Key);
						table.Columns.Add(entityColName);
					}
					else if (entity.ElementType == 48)
					{
						table.Columns.Add(entity.Key);
						table.Columns.Add(entityColName);
					}
					else if (entity.ElementType == 80)
					{
						table.Columns.Add(entity.Key);
						table.Columns.Add(entityColName);
					}
					// 税行表
					else if (entity.ElementType == 60528)
					{
						table.Columns.Add(entity.Key);
						TaxDetailSubEntryEntity taxDetailEntity = entity as TaxDetailSubEntryEntity;
						table.Columns.Add(InputOutputHelper.GetEntityColName(fid, taxDetailEntity.ParentEntity));
					}
					else if (entity.ElementType == 60531)
					{
						table.Columns.Add(entity.Key);
						SNSubEntryEntity snEntity = entity as SNSubEntryEntity;
						table.Columns.Add(InputOutputHelper.GetEntityColName(fid, snEntity.ParentEntity));
					}
					else if (entity.ElementType == MetaDataType.SubEntryEntity)
					{
						table.Columns.Add(entity.Key);
						SubEntryEntity subEntity = entity as SubEntryEntity;
						table.Columns.Add(InputOutputHelper.GetEntityColName(fid, subEntity.ParentEntity));
					}

					// Fields that CanExportField rejects add no column, even though they passed
					// the filters above.
					foreach (var field in fields)
					{
						if (this.CanExportField(businessInfo, field))
						{
							// Lot and base-data text fields get two columns. For a field with key
							// K, those are "K" and "K#Text".
							if (field is LotField || field is BaseDataTextField)
							{
								table.Columns.Add(field.Key);
								table.Columns.Add(string.Format("{0}#{1}", field.Key, ContentFieldType.Text.ToString()));
							}
							else if (field is BaseDataField || field is BillTypeField)
							{
								table.Columns.Add(field.Key);
								table.Columns.Add(string.Format("{0}#{1}", field.Key, ContentFieldType.Name.ToString()));
							}
							else if (field is RelatedFlexGroupField)
							{
								// Related flex group fields lay out their own columns through
								// AddFlexFildColumn and do not get a plain key column here.
								this.AddFlexFildColumn(table, field);
							}
							else
							{
								table.Columns.Add(field.Key);
							}
						}
					}
					result.Tables.Add(table);
				}
			}
			return result;
		}
	}
}
