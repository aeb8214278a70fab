/*
 * Saves, deletes and re-versions business metadata objects stored as XML in the metadata tables. A
 * save serializes the object into one kernel XML row plus one localized XML row per language in
 * use, all inside one transaction, and then writes a change log. A delete first checks developer
 * ownership and sub-objects, then batch-deletes the object's rows across the dependent tables and
 * bumps cached versions. The shared Proxy is rebuilt from the object's model type by DoSave,
 * SaveLayoutView and Delete before their plug-in events fire. TableName and LangTableName start at
 * the default table pair, and a plug-in may replace them through SetTableName.
 */
using Kingdee.BOS.App.Core.BosCheck.MetadataCheck;
using Kingdee.BOS.App.Core.Meta;
using Kingdee.BOS.App.Core.PlugInProxy;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.AppServer;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.BusinessFlow;
using Kingdee.BOS.Core.Designer;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.BarElement;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.ElementMetadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.ServicePlugIn;
using Kingdee.BOS.Core.Metadata.ServicePlugIn.Args;
using Kingdee.BOS.Core.Metadata.SystemElement;
using Kingdee.BOS.Core.NotePrint;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.JSON;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Log;
using Kingdee.BOS.MessageCenter.Contracts;
using Kingdee.BOS.MessageCenter.Model;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Security;
using Kingdee.BOS.Serialization;
using Kingdee.BOS.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Transactions;
using System.Xml.Linq;

namespace Kingdee.BOS.App.Core
{
	/// <summary>
	/// Every database call here runs against base.Context. An instance keeps Proxy and the two
	/// table names between calls, so once a plug-in has replaced the table names, later calls on
	/// the same instance keep using the replaced names.
	/// </summary>
	public class MetadataXmlWriter : AppServerObject
	{
		/// <summary>
		/// Backing field for Option. It stays null until Initialize sets it or the getter first
		/// creates a default.
		/// </summary>
		private OperateOption _option;

		/// <summary>
		/// Stays null until CreateMetadtaServicePlugInProxy runs. Save and SaveForIDE call
		/// FireAfterSaveTransaction on it and rely on DoSave having set it first.
		/// </summary>
		private MetadtaServicePlugInProxy Proxy { get; set; }

		/// <summary>
		/// Main metadata table name. Save3 writes to this name with "2" appended, and ReSave
		/// renames tables built from it, so the shadow and backup names follow it.
		/// </summary>
		private string TableName { get; set; }

		/// <summary>
		/// Language table paired with TableName, holding one row per object and locale with the
		/// localized XML and name.
		/// </summary>
		private string LangTableName { get; set; }

		/// <summary>
		/// Created lazily, so TryGetVariableValue in DoSave and SaveLayoutView works even when
		/// Initialize was never called. Setting null just makes the next read create a fresh
		/// default.
		/// </summary>
		private OperateOption Option
		{
			get
			{
				if (this._option == null)
				{
					this._option = OperateOption.Create();
				}
				return this._option;
			}
			set
			{
				this._option = value;
			}
		}

		public MetadataXmlWriter(Context ctx) : base(ctx)
		{
			// Default table pair. SetTableName may replace both when a metadata service plug-in
			// supplies its own names.
			this.TableName = "T_META_OBJECTTYPE";
			this.LangTableName = "T_META_OBJECTTYPE_L";
		}

		/// <summary>
		/// Supplies the option that carries variables such as "EditType", which is later copied
		/// into the metadata log.
		/// </summary>
		public void Initialize(OperateOption option)
		{
			this.Option = option;
		}

		/// <summary>
		/// Looks up the domain model for the model type and wraps it in a new proxy, replacing any
		/// earlier one. Callers must set Proxy.Metadata afterwards, because the proxy's events and
		/// serializer binder work on that object.
		/// </summary>
		private void CreateMetadtaServicePlugInProxy(int modelTypeId)
		{
			DomainModelReader domainModelReader = new DomainModelReader(base.Context);
			DomainModel domainModel = domainModelReader.GetDomainModel(modelTypeId);
			this.Proxy = new MetadtaServicePlugInProxy(base.Context, domainModel);
		}

		/// <summary>
		/// Ownership and sub-object checks run first and throw before anything is read or deleted.
		/// The metadata is then loaded before its rows go, so plug-in events and version bumps can
		/// still see it. If it fails to load, the rows are still deleted by id, but no proxy is
		/// built and no after-delete event fires.
		/// </summary>
		public void Delete(string formId, ISV currentIsv)
		{
			this.BeforeDelete(formId, currentIsv);
			AbstractBusinessMetadata metadata = new MetadataXmlReader(base.Context).Load(formId, false, true, false, 0, false);
			if (metadata != null)
			{
				this.CreateMetadtaServicePlugInProxy(metadata.ModelTypeId);
				this.Proxy.Metadata = metadata;
			}
			// A type test on null yields false, so a missing object takes the non-form path and
			// skips the form-only tables.
			bool isForm = metadata is FormMetadata;
			List<string> notExistColumns = new List<string>();
			using (IDataReader formType = FormDBUtils.GetFormType(formId, base.Context, out notExistColumns))
			{
				if (formType.Read())
				{
				}
				formType.Close();
			}
			// Every statement in the batch is paired with this one parameter list, so each
			// statement must refer to the object id only as @FID.
			List<SqlParam> idParams = new List<SqlParam>
			{
				new SqlParam("@FID", KDDbType.AnsiString, formId)
			};
			List<string> deleteSqls = new List<string>();
			// Unlike the save path, this language-table delete has no locale filter, so rows for
			// every locale are removed.
			deleteSqls.Add(string.Format("DELETE FROM {0} WHERE FID = @FID", this.TableName));
			deleteSqls.Add(string.Format("DELETE FROM {0} WHERE FID=@FID", this.LangTableName));
			// Extended-name and extension-table rows are only written for form metadata, so only
			// forms clear them here.
			if (isForm)
			{
				deleteSqls.Add(string.Format("DELETE FROM {0} WHERE FID = @FID", "T_META_OBJECTTYPENAMEEX"));
				deleteSqls.Add(string.Format("DELETE FROM {0} WHERE FENTRYID = @FID", "T_META_OBJECTTYPENAMEEX_L"));
				deleteSqls.Add(string.Format("DELETE FROM {0} WHERE FID = @FID", "T_META_OBJECTTYPE_E"));
			}
			deleteSqls.Add(string.Format("DELETE FROM {0} WHERE FID=@FID", "T_META_ObjectFuncInterface"));
			deleteSqls.Add(string.Format("DELETE FROM {0} WHERE FFormID=@FID", "T_META_LOOKUPCLASS"));
			deleteSqls.Add(string.Format("DELETE FROM {0} WHERE FBaseDataTypeID=@FID", "T_META_BASEDATATYPE"));
			deleteSqls.Add(string.Format("DELETE FROM {0} WHERE FBaseDataTypeID=@FID", "T_META_BASEDATATYPE_L"));
			deleteSqls.Add(string.Format("DELETE FROM {0} WHERE FFLOWID = @FID", "T_META_CONVERTLOOKUP"));
			// The subquery reads T_META_CONSOLEDETAIL. That is why the function language rows, the
			// function rows and the console detail language rows are queued before the console
			// detail rows. Deleting those first would leave the IN subqueries matching nothing.
			string consoleDetailFuncIdsSql = string.Format("SELECT FDETAILFUNCID FROM {0} WHERE FObjectId = @FID", "T_META_CONSOLEDETAIL");
			deleteSqls.Add(string.Format("DELETE FROM {0} WHERE FID IN (SELECT FID FROM {1} WHERE FSUBFUNCID IN ({2}))", "T_BAS_FUNCTION_L", "T_BAS_FUNCTION", consoleDetailFuncIdsSql));
			deleteSqls.Add(string.Format("DELETE FROM {0} WHERE FSUBFUNCID IN ({1})", "T_BAS_FUNCTION", consoleDetailFuncIdsSql));
			deleteSqls.Add(string.Format("DELETE FROM {0} WHERE FDETAILFUNCID IN ({1})", "T_META_CONSOLEDETAIL_L", consoleDetailFuncIdsSql));
			deleteSqls.Add(string.Format("DELETE FROM {0} WHERE FObjectId = @FID", "T_META_CONSOLEDETAIL"));
			// Same ordering rule: the mobile console's language and user-function rows are matched
			// through this subquery, so they are queued before the T_BAS_MOBILECONSOLE rows
			// themselves.
			string mobileConsoleIdsSql = string.Format("SELECT FID FROM {0} WHERE FObjectId = @FID", "T_BAS_MOBILECONSOLE");
			deleteSqls.Add(string.Format("DELETE FROM {0} WHERE FID IN ({1})", "T_BAS_MOBILECONSOLE_L", mobileConsoleIdsSql));
			deleteSqls.Add(string.Format("DELETE FROM {0} WHERE FFUNCTIONID IN ({1})", "T_BAS_MOBILEUSERFUNCTION", mobileConsoleIdsSql));
			deleteSqls.Add(string.Format("DELETE FROM {0} WHERE FObjectId = @FID", "T_BAS_MOBILECONSOLE"));
			deleteSqls.Add(string.Format("DELETE FROM {0} WHERE fobjecttypeid = @FID", "t_SEC_ObjectTypePermission"));
			// View language rows are found through T_META_OBJECTTYPEVIEW by dependency object, so
			// they must go before the view rows on the next line.
			deleteSqls.Add(string.Format("DELETE FROM {0} WHERE FID IN (SELECT FID FROM {1} WHERE FDEPENDENCYOBJECTID = @FID)", "T_META_OBJECTTYPEVIEW_L", "T_META_OBJECTTYPEVIEW"));
			deleteSqls.Add(string.Format("DELETE FROM {0} WHERE FDEPENDENCYOBJECTID=@FID", "T_META_OBJECTTYPEVIEW"));
			deleteSqls.Add(string.Format("DELETE FROM {0} WHERE FID=@FID", "T_META_OBJECTTYPECACHE"));
			// For model type 1300 the warning plug-in and warning object rows are removed too.
			// Language tables come first, again because their subqueries read the parent tables.
			if (metadata != null && metadata.ModelTypeId == 1300)
			{
				deleteSqls.Add("DELETE FROM T_BAS_WARNOBJPLUGIN_L WHERE FID IN (SELECT FID FROM T_BAS_WARNOBJPLUGIN WHERE FWARNOBJECT=@FID)");
				deleteSqls.Add("DELETE FROM T_BAS_WARNOBJPLUGIN WHERE FWARNOBJECT=@FID");
				deleteSqls.Add("DELETE FROM T_BAS_WARNOBJECT_L WHERE FID IN (SELECT FID FROM T_BAS_WARNOBJECT WHERE FNUMBER=@FID)");
				deleteSqls.Add("DELETE FROM T_BAS_WARNOBJECT WHERE FNUMBER=@FID");
			}
			// Each SQL string becomes a SqlObject sharing idParams, and the whole list runs as one
			// batch in the order it was queued.
			DBUtils.ExecuteBatch(base.Context, deleteSqls.Select((string sql) => new SqlObject(sql, idParams)).ToList<SqlObject>());
			// The current tick count becomes the new version. A null metadata makes this call
			// return without touching any version or cache.
			this.UpdateMetaCacheForDelete(metadata, DateTime.Now.Ticks);
			if (metadata != null)
			{
				this.Proxy.FireAfterDelete();
				// Deleting an extension changes the extended names shown for the object it
				// extends, so those name rows are rebuilt from that first non-extended object.
				if (isForm && metadata.DevType == Enu_DevType.Extend)
				{
					this.UpdateObjectTypeExtName(base.Context, metadata.FirstNonExtendObjectID);
				}
			}
		}

		/// <summary>
		/// Throws when the current developer may not edit the object, or when any sub-object row
		/// exists. To name the sub-object in the message, it scans the rows for one whose FLocaleId
		/// equals the user's LCID. If none matches, the generic message without a name is used.
		/// </summary>
		private void BeforeDelete(string formId, ISV currentIsv)
		{
			if (!this.CanEdit(formId, currentIsv))
			{
				throw new KDBusinessException("####", ResManager.LoadKDString("您不是当前业务对象的开发商，不可以删除！", "002002030007933", SubSystemType.BOS, new object[0]));
			}
			bool hasSubClass = false;
			string subClassName = "";
			using (IDataReader subClassInfo = FormDBUtils.GetSubClassInfo(formId, base.Context))
			{
				while (subClassInfo.Read())
				{
					hasSubClass = true;
					int lcid = base.Context.UserLocale.LCID;
					int? intEx = DBReaderUtils.GetIntEx(subClassInfo, "FLocaleId");
					// A null FLocaleId never matches: GetValueOrDefault gives 0, but the null test
					// still fails, even for an LCID of 0.
					if (lcid == intEx.GetValueOrDefault() && intEx != null)
					{
						subClassName = DBReaderUtils.GetString(subClassInfo, "fname");
						break;
					}
				}
			}
			if (hasSubClass)
			{
				// A matching row with an empty name lands here with an empty string, so the
				// message without a name is thrown.
				if (subClassName != null && subClassName.Length > 0)
				{
					throw new KDBusinessException("###", string.Format(ResManager.LoadKDString("本对象存在子对象：{0}；不允许删除。", "002002030001960", SubSystemType.BOS, new object[0]), subClassName));
				}
				throw new KDBusinessException("###", ResManager.LoadKDString("本对象存在子对象，不允许删除。", "002002030001963", SubSystemType.BOS, new object[0]));
			}
		}

		internal void PublishFormMenu(List<MenuPublishInfo> publishFormList)
		{
		}

		/// <summary>
		/// Publish type 0 yields a JSON object with formType "bill" and the form id; type 1 yields
		/// formType "list". Any other type returns the empty string. For example, type 1 with
		/// FormID "F1" gives an object holding formType "list" and FormId "F1".
		/// </summary>
		private string GetFuncDetailParam(MenuPublishInfo publishInfo)
		{
			string result = string.Empty;
			JSONObject jsonobject = new JSONObject();
			switch (publishInfo.PublishType)
			{
			case 0:
				jsonobject.Put("formType", "bill");
				jsonobject.Put("FormId", publishInfo.FormID);
				result = jsonobject.ToJSONString();
				break;
			case 1:
				jsonobject.Put("formType", "list");
				jsonobject.Put("FormId", publishInfo.FormID);
				result = jsonobject.ToJSONString();
				break;
			}
			return result;
		}

		internal void UnPublishFormMenu(List<MenuPublishInfo> unPublishFormList)
		{
		}

		/// <summary>
		/// Returns the FID of the first detail row matching the object id and type, or the empty
		/// string when no row matches.
		/// </summary>
		private string GetFuncDetailID(string objectID, int type)
		{
			string result = string.Empty;
			string sql = string.Format("\r\n\t\t\t\tSelect Top 1 FID From T_META_FUNCDETAIL Where FObjectID=@FObjectID And FType=@FType \r\n\t\t\t\t", new object[0]);
			List<SqlParam> parameters = new List<SqlParam>
			{
				new SqlParam("@FObjectID", DbType.AnsiString, objectID),
				new SqlParam("@FType", DbType.Int32, type)
			};
			using (IDataReader dataReader = DBUtils.ExecuteReader(base.Context, sql, parameters))
			{
				if (dataReader.Read())
				{
					result = DBReaderUtils.GetString(dataReader, "FID");
				}
				dataReader.Close();
			}
			return result;
		}

		/// <summary>
		/// Replaces the custom menu template for one element type and menu id. The whole bar
		/// manager is serialized first, old template rows for the pair are deleted, and one row is
		/// inserted under a new sequential GUID. Then one resource row per language in use is added
		/// under that same GUID. Nothing here opens a transaction.
		/// </summary>
		public void UpdateBarItemTmplate(BarDataManager barDataManager, DomainModel domainModel, int elementTypeID)
		{
			string sql = string.Empty;
			string xml = string.Empty;
			DcxmlSerializer dcxmlSerializer = new DcxmlSerializer(new DomainModleDcxmlBinder(domainModel));
			xml = dcxmlSerializer.SerializeToString(barDataManager, null);
			barDataManager.GetAllBarItems();
			sql = string.Format(" delete {0} WHERE felementtype = @FElementType and fmenuid = @FMenuID ; \n", "T_MDL_FORMMENUTPL");
			List<SqlParam> deleteParams = new List<SqlParam>();
			deleteParams.Add(new SqlParam("@FElementType", DbType.Int64, elementTypeID));
			deleteParams.Add(new SqlParam("@FMenuID", DbType.AnsiString, barDataManager.Id));
			DBUtils.Execute(base.Context, sql, deleteParams);
			sql = string.Format("INSERT INTO {0} (FID, felementtype, fmenuid, fiscustom, FXml)", "T_MDL_FORMMENUTPL") + "  VALUES (@FID, @FElementType, @FMenuID, @FIsCustom, @FXml)";
			// A fresh template id on every call links the language rows below to this newly
			// inserted template row.
			string templateId = SequentialGuid.NewGuid().ToString();
			string menuId = barDataManager.Id;
			// A blank menu id is replaced by a new GUID and written back to the manager, so the
			// inserted row and the resource item names use the same menu id.
			if (string.IsNullOrWhiteSpace(menuId))
			{
				menuId = SequentialGuid.NewGuid().ToString();
				barDataManager.Id = menuId;
			}
			List<SqlParam> parameters = new List<SqlParam>();
			parameters.Add(new SqlParam("@FID", DbType.AnsiString, templateId));
			parameters.Add(new SqlParam("@FElementType", DbType.Int32, elementTypeID));
			parameters.Add(new SqlParam("@FMenuID", DbType.AnsiString, menuId));
			parameters.Add(new SqlParam("@FIsCustom", DbType.Int32, 1));
			parameters.Add(new SqlParam("@FXml", DbType.Xml, xml));
			DBUtils.Execute(base.Context, sql, parameters);
			// For each language in use, one ResourceData is built with an item per bar item, named
			// "{menuId}.{key}.{name}", and stored as its own row for that locale.
			List<int> useLanguageIds = base.Context.UseLanguageIds;
			using (List<int>.Enumerator enumerator = useLanguageIds.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					int sysLanguageId = enumerator.Current;
					ResourceData resourceData = new ResourceData();
					foreach (BarItem barItem in barDataManager.GetAllBarItems().Values)
					{
						// The item name is wrapped under the current language id and read back for
						// that same id, giving the value stored for this language.
						LocaleValue localeValue = new LocaleValue(barItem.Name, sysLanguageId);
						resourceData.AddItem(new ResItem
						{
							Name = string.Format("{0}.{1}.{2}", menuId, barItem.Key, barItem.Name),
							Value = localeValue[sysLanguageId]
						});
					}
					xml = dcxmlSerializer.SerializeToString(resourceData, null);
					sql = string.Format("INSERT INTO {0}(FID, FLocaleID, FXml)", "T_MDL_FORMMENUTPL_L") + " VALUES (@FId, @FLocaleID, @FXml)";
					// Clearing and refilling the list per language works because each insert has
					// already executed before the next iteration starts.
					parameters.Clear();
					parameters.Add(new SqlParam("@FId", DbType.AnsiString, templateId));
					parameters.Add(new SqlParam("@FLocaleID", DbType.Int32, sysLanguageId));
					parameters.Add(new SqlParam("@FXml", DbType.Xml, xml));
					DBUtils.Execute(base.Context, sql, parameters);
				}
			}
			dcxmlSerializer = null;
		}

		/// <summary>
		/// Model type 790 skips every check. For other types, the duplicate-id test only runs for a
		/// new object or a changed id, and the change is judged case-insensitively. For example,
		/// OldId "ABC" with Id "abc" counts as unchanged, so no lookup is made.
		/// </summary>
		private void CheckBeforeSave(AbstractBusinessMetadata metadata)
		{
			if (metadata.ModelTypeId != 790)
			{
				string oldId = metadata.OldId;
				string id = metadata.Id;
				if (string.IsNullOrWhiteSpace(oldId) || !id.Equals(oldId, StringComparison.OrdinalIgnoreCase))
				{
					string sql = string.Empty;
					// On SQL Server, DM and KBaseDB both sides are upper-cased, so "abc" clashes
					// with a stored "ABC". Other databases compare fid as stored.
					if (base.Context.DatabaseType == DatabaseType.MS_SQL_Server || base.Context.DatabaseType == DatabaseType.DM || base.Context.DatabaseType == DatabaseType.KBaseDB)
					{
						sql = string.Format("select count(fid) from {0} where upper(fid)=upper(@FormID)", this.TableName);
					}
					else
					{
						sql = string.Format("select count(fid) from {0} where fid=@FormID", this.TableName);
					}
					if (DBUtils.ExecuteScalar<int>(base.Context, sql, 0, new SqlParam[]
					{
						new SqlParam("@FormID", KDDbType.AnsiString, id)
					}) > 0)
					{
						throw new KDException("###", string.Format(ResManager.LoadKDString("唯一标识为 {0} 的对象已经存在。", "002002030001966", SubSystemType.BOS, new object[0]), id));
					}
				}
				// CheckLinkEntry runs before the other checks and removes link entities from the
				// metadata itself, so neither the later checks nor serialization see them.
				this.CheckLinkEntry(metadata);
				this.CheckDisaField(metadata);
				this.CheckControlFieldEndlessLoop(metadata);
			}
		}

		/// <summary>
		/// Only form metadata is checked. Any non-blank message from the loop check aborts the save
		/// with that message.
		/// </summary>
		private void CheckControlFieldEndlessLoop(AbstractBusinessMetadata metadata)
		{
			if (!(metadata is FormMetadata))
			{
				return;
			}
			string errorMessage = new ControlFieldEndlessLoopBosCheck().CheckForSave((FormMetadata)metadata);
			if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(errorMessage))
			{
				throw new KDException("###", string.Format("{0}", errorMessage));
			}
		}

		/// <summary>
		/// The after-transaction event fires only once DoSave has returned, so it runs after the
		/// commit. If DoSave throws, the event is skipped and the exception reaches the caller.
		/// </summary>
		internal void Save(AbstractBusinessMetadata metadata, bool bUpdateVersion = true)
		{
			this.DoSave(metadata, bUpdateVersion);
			this.Proxy.FireAfterSaveTransaction();
		}

		/// <summary>
		/// Reports failures through the result instead of throwing. IsSuccess is set right after
		/// DoSave returns, which lets the catch tell a failed save apart from a failure in the
		/// later event or name update.
		/// </summary>
		internal IDEOperateResult SaveForIDE(AbstractBusinessMetadata metadata)
		{
			IDEOperateResult ideoperateResult = new IDEOperateResult();
			IDEOperateResult result;
			try
			{
				this.DoSave(metadata, true);
				ideoperateResult.IsSuccess = true;
				ideoperateResult.FuncResult = true;
				this.Proxy.FireAfterSaveTransaction();
				if (metadata is FormMetadata)
				{
					this.UpdateObjectTypeExtName(base.Context, (metadata.DevType == Enu_DevType.Extend) ? metadata.FirstNonExtendObjectID : metadata.Id);
				}
				result = ideoperateResult;
			}
			catch (Exception ex)
			{
				// Here the metadata is already committed. The message is prefixed with the
				// partial-success text ("metadata saved but table structure information failed")
				// and the exception message is appended.
				if (ideoperateResult.IsSuccess)
				{
					ideoperateResult.MessageTitle = ResManager.LoadKDString("元数据保存成功，但是表结构信息保存出错。", "002002000004382", SubSystemType.BOS, new object[0]) + ex.Message;
				}
				else
				{
					ideoperateResult.MessageTitle = ex.Message;
				}
				// Database exceptions are also logged with their code, the form id and the SQL
				// source before the result is filled in.
				KDExceptionDatabase dbException = ex as KDExceptionDatabase;
				if (dbException != null)
				{
					string message = "Code:" + dbException.Code + ",FormId:" + metadata.Id + ",SqlSource:" + dbException.SqlSource;
					Kingdee.BOS.Log.Logger.Error("BOS", message, dbException);
				}
				// Even a partial success ends with IsSuccess false, and the stack trace goes into
				// MessageDetail.
				ideoperateResult.MessageDetail = ex.StackTrace;
				ideoperateResult.IsSuccess = false;
				result = ideoperateResult;
			}
			return result;
		}

		/// <summary>
		/// Several steps run in order. The proxy and table names are set, the checks run, old XML
		/// is captured for the log, and the before-save event may cancel. In one transaction, old
		/// rows are deleted, kernel and language rows are inserted, versions are bumped, supplier
		/// info is written, and the after-save event fires. The change log is written after the
		/// transaction.
		/// </summary>
		private void DoSave(AbstractBusinessMetadata metadata, bool bUpdateVersion)
		{
			string statement = string.Empty;
			string xml = string.Empty;
			string oldKernelXml = string.Empty;
			string newKernelXml = string.Empty;
			this.CreateMetadtaServicePlugInProxy(metadata.ModelTypeId);
			this.Proxy.Metadata = metadata;
			// The table-name event needs Proxy from the lines above, and CheckBeforeSave queries
			// TableName, so this call has to sit between them.
			this.SetTableName();
			this.CheckBeforeSave(metadata);
			string oldId = metadata.OldId;
			string id = metadata.Id;
			// A blank OldId marks a new object. A rename keeps OldId and carries a different Id,
			// so the old rows are deleted by OldId and re-inserted under Id.
			bool isNew = string.IsNullOrWhiteSpace(oldId);
			bool isForm = metadata is FormMetadata;
			bool isConvertRule = metadata is ConvertRuleMetaData;
			Dictionary<int, string> oldLangXmls = new Dictionary<int, string>();
			Dictionary<int, string> newLangXmls = new Dictionary<int, string>();
			// Before any row is deleted, the stored kernel XML and the XML for languages in use
			// are read for updated forms and convert rules, so the log can show old beside new.
			if (!isNew && (isForm || isConvertRule))
			{
				string sql = string.Format("SELECT FKERNELXML FROM {0} WHERE FID=@FID", this.TableName);
				List<SqlParam> parameters = new List<SqlParam>
				{
					new SqlParam("@FID", KDDbType.AnsiString, oldId)
				};
				using (IDataReader dataReader = DBUtils.ExecuteReader(base.Context, sql, parameters))
				{
					if (dataReader.Read())
					{
						oldKernelXml = Convert.ToString(dataReader[0]);
					}
					dataReader.Close();
				}
				// Language ids are joined straight into an IN list. For example, in-use ids 2052
				// and 1033 give "FLOCALEID IN (2052,1033)".
				sql = string.Format("SELECT FLOCALEID,FKERNELXMLLANG FROM {0} WHERE FID=@FID AND FLOCALEID IN ({1})", this.LangTableName, string.Join<int>(",", base.Context.UseLanguageIds));
				parameters = new List<SqlParam>
				{
					new SqlParam("@FID", KDDbType.AnsiString, oldId)
				};
				using (IDataReader dataReader = DBUtils.ExecuteReader(base.Context, sql, parameters))
				{
					while (dataReader.Read())
					{
						oldLangXmls[Convert.ToInt32(dataReader[0])] = Convert.ToString(dataReader[1]);
					}
					dataReader.Close();
				}
			}
			BeforeSaveMetadataArgs beforeSaveMetadataArgs = new BeforeSaveMetadataArgs();
			beforeSaveMetadataArgs.Context = base.Context;
			this.Proxy.FireBeforeSave(beforeSaveMetadataArgs);
			// A plug-in cancels by setting Cancel. The save then aborts with the message of the
			// first error row it reported.
			if (beforeSaveMetadataArgs.Cancel)
			{
				throw new KDException("###", beforeSaveMetadataArgs.CheckResultes.ErrorRows.FirstOrDefault<PropertyCheckResultRow>().Message);
			}
			DcxmlBinder dcxmlBinder = this.Proxy.CreateDcxmlBinder();
			DcxmlSerializer dcxmlSerializer = new DcxmlSerializer(dcxmlBinder);
			// The scope is completed only after the after-save event, so an exception anywhere
			// before Complete leaves the deletes and inserts uncommitted.
			using (KDTransactionScope kdtransactionScope = new KDTransactionScope(TransactionScopeOption.Required))
			{
				// Only language rows for languages in use are deleted, so rows for other locales
				// under the old id stay in place.
				if (!isNew)
				{
					List<SqlObject> deleteSqls = new List<SqlObject>();
					List<SqlParam> oldIdParams = new List<SqlParam>
					{
						new SqlParam("@FID", KDDbType.AnsiString, oldId)
					};
					statement = string.Format("DELETE FROM {0} WHERE FID = @FID", this.TableName);
					deleteSqls.Add(new SqlObject(statement, oldIdParams));
					statement = string.Format("DELETE FROM {0} WHERE FID=@FID AND FLOCALEID IN ({1})", this.LangTableName, string.Join<int>(",", base.Context.UseLanguageIds));
					deleteSqls.Add(new SqlObject(statement, oldIdParams));
					if (isForm)
					{
						statement = "DELETE FROM T_META_OBJECTTYPENAMEEX WHERE FID = @FID";
						deleteSqls.Add(new SqlObject(statement, oldIdParams));
						statement = string.Format("DELETE FROM T_META_OBJECTTYPENAMEEX_L WHERE FENTRYID=@FID AND FLOCALEID IN ({0})", string.Join<int>(",", base.Context.UseLanguageIds));
						deleteSqls.Add(new SqlObject(statement, oldIdParams));
					}
					DBUtils.ExecuteBatch(base.Context, deleteSqls);
				}
				// One tick count serves as the main version and, when bUpdateVersion is set, as
				// the version too. The same value is used for every version bump in this save.
				long ticks = DateTime.Now.Ticks;
				dcxmlSerializer.ResetLoacaleValueBy2052 = true;
				AbstractBusinessMetadata baseMetadata = null;
				// When the object has a base object, that base is loaded so the serializer writes
				// the metadata relative to it. The last loader argument is true when parallel
				// extend loading is off, and otherwise true only for non-extension objects.
				if (!string.IsNullOrWhiteSpace(metadata.BaseObjectId))
				{
					if (!KDConfiguration.Current.IsEnableParallelExtendMetaData)
					{
						MetaDataLoadService metaDataLoadService = new MetaDataLoadService(base.Context, metadata.BaseObjectId, false, false, metadata.ModelTypeId, null, true);
						baseMetadata = metaDataLoadService.Load("");
					}
					else
					{
						MetaDataLoadService metaDataLoadService = new MetaDataLoadService(base.Context, metadata.BaseObjectId, false, false, metadata.ModelTypeId, null, metadata.DevType != Enu_DevType.Extend);
						baseMetadata = metaDataLoadService.Load("");
					}
				}
				// The kernel XML is produced under culture 2052, and the language rows are
				// produced later under each locale.
				dcxmlBinder.Culture = new CultureInfo(2052);
				xml = dcxmlSerializer.SerializeToString(metadata, baseMetadata);
				newKernelXml = xml;
				dcxmlSerializer.OnlyLocaleVale = false;
				string inheritPath = (baseMetadata == null) ? "" : baseMetadata.InheritPath;
				statement = string.Format("INSERT INTO {0} (FId, FModelTypeID, FSubSysId, FModelTypeSubId, FVersion, FMainVersion, FKernelXml,FBaseObjectID,FDevType,FInheritPath,FModifierId,FModifyDate,FComputerInfo,FSUPPLIERNAME,FPASSWORD,FPACKAGEID)", this.TableName) + "  VALUES (@FId, @FModelTypeID, @FSubSysId, @FModelTypeSubId, @FVersion, @FMainVersion, @FKernelXml,@FBaseObjectID,@FDevType,@FInheritPath,@FModifierId,getdate(),@FComputerInfo,@FSUPPLIERNAME,@FPASSWORD,@FPACKAGEID)";
				// FVersion takes the new ticks, or the metadata's existing Version when
				// bUpdateVersion is false. FMainVersion always takes the new ticks. FPASSWORD
				// starts as NULL until UpdateSupplierInfo fills it.
				List<SqlParam> parameters = new List<SqlParam>
				{
					new SqlParam("@FId", KDDbType.AnsiString, id),
					new SqlParam("@FModelTypeID", KDDbType.Int64, metadata.ModelTypeId),
					new SqlParam("@FSubSysId", KDDbType.AnsiString, metadata.SubSystemId),
					new SqlParam("@FModelTypeSubId", KDDbType.Int64, metadata.ModelTypeSubId),
					new SqlParam("@FVersion", KDDbType.Int64, bUpdateVersion ? ticks : Convert.ToInt64(metadata.Version)),
					new SqlParam("@FMainVersion", KDDbType.Int64, ticks),
					new SqlParam("@FKernelXml", KDDbType.Xml, xml),
					new SqlParam("@FBaseObjectID", KDDbType.AnsiString, metadata.BaseObjectId),
					new SqlParam("@FDevType", KDDbType.Int64, (int)metadata.DevType),
					new SqlParam("@FInheritPath", KDDbType.String, inheritPath),
					new SqlParam("@FModifierId", KDDbType.Int64, base.Context.UserId),
					new SqlParam("@FComputerInfo", KDDbType.AnsiString, string.Format("{0};{1}", base.Context.IpAddress, base.Context.ComputerName)),
					new SqlParam("@FSUPPLIERNAME", KDDbType.AnsiString, (metadata.ISV == null) ? "" : metadata.ISV.Name),
					new SqlParam("@FPASSWORD", KDDbType.Binary, DBNull.Value)
				};
				// A blank PackageId is stored as NULL rather than as an empty string.
				parameters.Add(new SqlParam("@FPACKAGEID", KDDbType.AnsiString, string.IsNullOrWhiteSpace(metadata.PackageId) ? ((object)DBNull.Value) : metadata.PackageId));
				DBUtils.Execute(base.Context, statement, parameters);
				// Saving an extension bumps the versions of its base object and first non-extended
				// object and clears the latter's data cache. A base or design object bumps only
				// its own version.
				if (metadata.DevType == Enu_DevType.Extend)
				{
					FormDBUtils.UpdateFormTypeVersion(new string[]
					{
						metadata.BaseObjectId
					}, ticks, base.Context, metadata.ModelTypeId, this.TableName);
					FormDBUtils.UpdateFormTypeVersion(metadata.FirstNonExtendObjectID, ticks, base.Context, metadata.ModelTypeId, this.TableName);
					FormDBUtils.RemoveObjectTypeDataCache(base.Context, metadata.FirstNonExtendObjectID);
				}
				if (metadata.DevType == Enu_DevType.Base || metadata.DevType == Enu_DevType.Design)
				{
					FormDBUtils.UpdateFormTypeVersion(metadata.Id, ticks, base.Context, metadata.ModelTypeId, this.TableName);
				}
				// The version actually stored is kept on the note-print object, and SaveExtend
				// later publishes it to the version cache.
				if (metadata is NotePrintMetadata)
				{
					(metadata as NotePrintMetadata).NewVersionId = (bUpdateVersion ? ticks : Convert.ToInt64(metadata.Version));
				}
				// The XML just written is deserialized onto the base, producing the merged object
				// that serves as the comparison base for the per-language XML below.
				baseMetadata = (AbstractBusinessMetadata)dcxmlSerializer.DeserializeFromString(xml, baseMetadata);
				List<SqlObject> saveSqls = new List<SqlObject>();
				dcxmlSerializer.OnlyLocaleVale = true;
				if (isForm)
				{
					statement = "INSERT INTO T_META_OBJECTTYPENAMEEX (FENTRYID,FID) VALUES (@FID,@FID)";
					parameters = new List<SqlParam>
					{
						new SqlParam("@FID", KDDbType.AnsiString, id)
					};
					saveSqls.Add(new SqlObject(statement, parameters));
				}
				// For each language in use, the binder culture is switched. The thread culture is
				// also swapped, but only when it differs, and it is put back right after
				// serializing.
				using (List<int>.Enumerator enumerator = base.Context.UseLanguageIds.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						int localeId = enumerator.Current;
						dcxmlBinder.Culture = new CultureInfo(localeId);
						CultureInfo savedCulture = null;
						if (CultureInfo.CurrentCulture.LCID != localeId)
						{
							savedCulture = Thread.CurrentThread.CurrentCulture;
							Thread.CurrentThread.CurrentCulture = new CultureInfo(localeId);
						}
						xml = dcxmlSerializer.SerializeToString(metadata, baseMetadata);
						newLangXmls[localeId] = xml;
						if (savedCulture != null)
						{
							Thread.CurrentThread.CurrentCulture = savedCulture;
						}
						// Each locale row stores that language's XML and the object's name for
						// that locale.
						statement = string.Format("INSERT INTO {0} (FID, FLocaleID, FName, FKernelXmlLang) VALUES (@FId, @FLocaleID, @FName, @FKernelXmlLang)", this.LangTableName);
						parameters = new List<SqlParam>
						{
							new SqlParam("@FId", KDDbType.AnsiString, id),
							new SqlParam("@FLocaleID", KDDbType.Int32, localeId),
							new SqlParam("@FName", KDDbType.String, metadata.Name[localeId]),
							new SqlParam("@FKernelXmlLang", KDDbType.Xml, xml)
						};
						saveSqls.Add(new SqlObject(statement, parameters));
						// Forms also get one extended-name row per locale, after the single header
						// row queued above.
						if (isForm)
						{
							statement = "INSERT INTO T_META_OBJECTTYPENAMEEX_L (FENTRYID,FLOCALEID,FNAMEEX) VALUES (@FENTRYID,@FLOCALEID,@FNAMEEX)";
							parameters = new List<SqlParam>
							{
								new SqlParam("@FENTRYID", KDDbType.AnsiString, id),
								new SqlParam("@FLOCALEID", KDDbType.Int32, localeId),
								new SqlParam("@FNAMEEX", KDDbType.String, metadata.Name[localeId])
							};
							saveSqls.Add(new SqlObject(statement, parameters));
						}
					}
				}
				// The extension-table row is inserted with FSEQ 0 for a new form, and re-keyed
				// when a form's id changes. An unchanged id leaves it alone.
				if (isForm)
				{
					if (!isNew)
					{
						// Ids are compared case-insensitively, so a change of case alone does not
						// re-key the row.
						if (!StringUtils.EqualsIgnoreCase(oldId, id))
						{
							statement = "UPDATE T_META_OBJECTTYPE_E SET FID=@NewFId WHERE FID=@OldFID";
							parameters = new List<SqlParam>
							{
								new SqlParam("@NewFId", KDDbType.AnsiString, id),
								new SqlParam("@OldFID", KDDbType.AnsiString, oldId)
							};
							saveSqls.Add(new SqlObject(statement, parameters));
						}
					}
					else
					{
						statement = "INSERT INTO T_META_OBJECTTYPE_E (FID,FSEQ) VALUES (@FId,0)";
						parameters = new List<SqlParam>
						{
							new SqlParam("@FId", KDDbType.AnsiString, id)
						};
						saveSqls.Add(new SqlObject(statement, parameters));
					}
				}
				if (!ListUtils.IsEmpty<SqlObject>(saveSqls))
				{
					DBUtils.ExecuteBatch(base.Context, saveSqls);
				}
				// Must follow the main insert, because it reads the kernel XML just written to
				// compute the password.
				this.UpdateSupplierInfo(id);
				// A new extension receives copies of every layout view of its base object, inside
				// this same transaction.
				if (isNew && metadata.DevType == Enu_DevType.Extend)
				{
					this.CopyLayout(metadata.BaseObjectId, metadata.Id, metadata.ISV.Name, null);
				}
				// The after-save event fires inside the transaction, before Complete, so plug-in
				// database work commits or fails along with the save.
				this.Proxy.FireAfterSave();
				kdtransactionScope.Complete();
			}
			// The log is written after the commit. Forms, note prints, convert rules and
			// write-back rules get types 1, 4, 5 and 6; other metadata types are not logged. The
			// full XML is serialized under 2052 with no base, so it holds the whole object.
			MetadataLogParam metadataLogParam = new MetadataLogParam();
			metadataLogParam.ObjectId = id;
			metadataLogParam.Remark = string.Empty;
			string editType;
			this.Option.TryGetVariableValue<string>("EditType", out editType);
			metadataLogParam.EditType = editType;
			if (isForm)
			{
				metadataLogParam.MetadataType = 1;
				metadataLogParam.SourceXml = oldKernelXml;
				metadataLogParam.VersionXml = newKernelXml;
				dcxmlBinder.Culture = new CultureInfo(2052);
				metadataLogParam.FullVersionXml = dcxmlSerializer.SerializeToString(metadata, null);
				metadataLogParam.SourceLangXmls = oldLangXmls;
				metadataLogParam.VersionLangXmls = newLangXmls;
				FormDBUtils.WriteMetadataLog(base.Context, metadataLogParam);
				return;
			}
			if (metadata is NotePrintMetadata)
			{
				NotePrintMetadata notePrintMetadata = (NotePrintMetadata)metadata;
				metadataLogParam.MetadataType = 4;
				metadataLogParam.SourceXml = string.Empty;
				// The XML declaration is stripped from the note-print XML before it is logged.
				metadataLogParam.VersionXml = notePrintMetadata.Xml.Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>", "");
				metadataLogParam.FullVersionXml = string.Empty;
				FormDBUtils.WriteMetadataLog(base.Context, metadataLogParam);
				return;
			}
			if (metadata is ConvertRuleMetaData)
			{
				metadataLogParam.MetadataType = 5;
				metadataLogParam.SourceXml = oldKernelXml;
				metadataLogParam.VersionXml = newKernelXml;
				dcxmlBinder.Culture = new CultureInfo(2052);
				metadataLogParam.FullVersionXml = dcxmlSerializer.SerializeToString(metadata, null);
				metadataLogParam.SourceLangXmls = oldLangXmls;
				metadataLogParam.VersionLangXmls = newLangXmls;
				FormDBUtils.WriteMetadataLog(base.Context, metadataLogParam);
				return;
			}
			if (metadata is WriteBackRuleMetadata)
			{
				metadataLogParam.MetadataType = 6;
				metadataLogParam.SourceXml = oldKernelXml;
				metadataLogParam.VersionXml = newKernelXml;
				dcxmlBinder.Culture = new CultureInfo(2052);
				metadataLogParam.FullVersionXml = dcxmlSerializer.SerializeToString(metadata, null);
				metadataLogParam.SourceLangXmls = oldLangXmls;
				metadataLogParam.VersionLangXmls = newLangXmls;
				FormDBUtils.WriteMetadataLog(base.Context, metadataLogParam);
				return;
			}
		}

		/// <summary>
		/// Acts only on note-print metadata whose LocaleID is positive or -1. Its extend rows are
		/// cleared, and a row is then added for that locale, or for -1 only when Disabled is 1. For
		/// example, LocaleID -1 with Disabled 0 clears the rows and adds none. The version cache
		/// then receives NewVersionId, which DoSave sets.
		/// </summary>
		internal void SaveExtend(AbstractBusinessMetadata metadata)
		{
			if (metadata is NotePrintMetadata)
			{
				NotePrintMetadata notePrintMetadata = metadata as NotePrintMetadata;
				if (notePrintMetadata.LocaleID > 0 || notePrintMetadata.LocaleID == -1)
				{
					string sql = string.Empty;
					using (KDTransactionScope kdtransactionScope = new KDTransactionScope(TransactionScopeOption.Required))
					{
						sql = string.Format("DELETE FROM {0} WHERE FID = @FID", "T_META_NOTEPRINTEXTEND");
						DBUtils.Execute(base.Context, sql, new List<SqlParam>
						{
							new SqlParam("@FID", KDDbType.AnsiString, metadata.Id)
						});
						if (notePrintMetadata.LocaleID != -1)
						{
							this.AddNotePrintExtend(notePrintMetadata, notePrintMetadata.LocaleID);
						}
						else if (notePrintMetadata.Disabled == 1)
						{
							this.AddNotePrintExtend(notePrintMetadata, -1);
						}
						kdtransactionScope.Complete();
					}
					MetaVersionAsyncCache metaVersionAsyncCache = new MetaVersionAsyncCache();
					string version = ObjectUtils.Object2String(notePrintMetadata.NewVersionId);
					metaVersionAsyncCache.UpdateMetaVersion(base.Context, notePrintMetadata.Id, notePrintMetadata.ModelTypeId, version);
				}
			}
		}

		/// <summary>
		/// Inserts one extend row carrying the note print's status and disabled flag for the given
		/// locale id.
		/// </summary>
		private void AddNotePrintExtend(NotePrintMetadata npMetadata, int localeID)
		{
			string sql = string.Format("INSERT INTO {0} (FId, FLOCALEID, FStatus,FDisabled)", "T_META_NOTEPRINTEXTEND") + "  VALUES (@FId, @FLocaleId, @FStatus,@FDisabled)";
			List<SqlParam> parameters = new List<SqlParam>
			{
				new SqlParam("@FId", KDDbType.AnsiString, npMetadata.Id),
				new SqlParam("@FLocaleID", KDDbType.Int32, localeID),
				new SqlParam("@FStatus", KDDbType.Int32, npMetadata.Status),
				new SqlParam("@FDisabled", KDDbType.Int32, npMetadata.Disabled)
			};
			DBUtils.Execute(base.Context, sql, parameters);
		}

		/// <summary>
		/// Deletes stored form parameters for the object, using the first non-extended object's id
		/// for an extension. In LIKE, "_" matches any single character, so "%id_%" matches any
		/// value containing the id followed by at least one more character.
		/// </summary>
		private void ClearUserFormParameter(AbstractBusinessMetadata metadata, string formId)
		{
			string paraObjectId = formId;
			if (metadata.DevType == Enu_DevType.Extend && !ObjectUtils.IsNullOrEmpty(metadata.FirstNonExtendObjectID))
			{
				paraObjectId = metadata.FirstNonExtendObjectID;
			}
			StringBuilder sqlBuilder = new StringBuilder();
			sqlBuilder.AppendFormat("    DELETE FROM {0} WHERE FPARAOBJID = @FPARAOBJID or FPARAOBJID like @FPARAOBJIDLIKE", "T_BAS_FormParameter");
			string sql = sqlBuilder.ToString();
			DBUtils.Execute(base.Context, sql, new List<SqlParam>
			{
				new SqlParam("@FPARAOBJID", KDDbType.AnsiString, paraObjectId),
				new SqlParam("@FPARAOBJIDLIKE", KDDbType.AnsiString, "%" + paraObjectId + "_%")
			});
		}

		/// <summary>
		/// Plug-in table names are taken only when TableName comes back non-null. LangTableName is
		/// then copied as returned.
		/// </summary>
		private void SetTableName()
		{
			GetTableNameArgs getTableNameArgs = this.Proxy.FireOnGetTableName();
			if (getTableNameArgs.TableName != null)
			{
				this.TableName = getTableNameArgs.TableName;
				this.LangTableName = getTableNameArgs.LangTableName;
			}
		}

		/// <summary>
		/// Stores a layout view of a form in the view tables under LayoutViewId. The metadata's Id
		/// is overwritten with that view id first. A missing dependency object aborts the save, and
		/// so does an empty serialized XML, which the message reports as no changes made.
		/// </summary>
		internal void SaveLayoutView(AbstractBusinessMetadata metadata)
		{
			string statement = string.Empty;
			string xml = string.Empty;
			string oldKernelXml = string.Empty;
			string newKernelXml = string.Empty;
			Dictionary<int, string> oldLangXmls = new Dictionary<int, string>();
			Dictionary<int, string> newLangXmls = new Dictionary<int, string>();
			this.CreateMetadtaServicePlugInProxy(metadata.ModelTypeId);
			this.Proxy.Metadata = metadata;
			metadata.Id = metadata.LayoutViewId;
			string id = metadata.Id;
			this.CheckLinkEntry(metadata);
			if (string.IsNullOrWhiteSpace(metadata.DependencyObjectId))
			{
				throw new KDException("###", ResManager.LoadKDString("单据不存在, 视图无法创建。", "002002030007936", SubSystemType.BOS, new object[0]));
			}
			foreach (int localeId in base.Context.UseLanguageIds)
			{
				// Names longer than 50 characters are truncated in place, so the caller's metadata
				// object is changed too.
				if (metadata.Name[localeId].Length > 50)
				{
					metadata.Name[localeId] = metadata.Name[localeId].Substring(0, 50);
				}
			}
			// When an older view exists, its kernel and language XML are read for the log. A while
			// loop reads the kernel XML, so the last returned row wins.
			if (!string.IsNullOrWhiteSpace(metadata.OldLayoutViewId))
			{
				string sql = string.Format("SELECT FKERNELXML FROM {0} WHERE FID=@FID", "T_META_OBJECTTYPEVIEW");
				List<SqlParam> parameters = new List<SqlParam>
				{
					new SqlParam("@FID", KDDbType.AnsiString, metadata.OldLayoutViewId)
				};
				using (IDataReader dataReader = DBUtils.ExecuteReader(base.Context, sql, parameters))
				{
					while (dataReader.Read())
					{
						oldKernelXml = Convert.ToString(dataReader[0]);
					}
					dataReader.Close();
				}
				sql = string.Format("SELECT FLOCALEID,FKERNELXMLLANG FROM {0} WHERE FID=@FID AND FLOCALEID IN ({1})", "T_META_OBJECTTYPEVIEW_L", string.Join<int>(",", base.Context.UseLanguageIds));
				parameters = new List<SqlParam>
				{
					new SqlParam("@FID", KDDbType.AnsiString, metadata.OldLayoutViewId)
				};
				using (IDataReader dataReader = DBUtils.ExecuteReader(base.Context, sql, parameters))
				{
					while (dataReader.Read())
					{
						oldLangXmls[Convert.ToInt32(dataReader[0])] = Convert.ToString(dataReader[1]);
					}
					dataReader.Close();
				}
			}
			using (KDTransactionScope kdtransactionScope = new KDTransactionScope(TransactionScopeOption.Required))
			{
				// When an older view id is set, the rows under the current view id are removed
				// before re-insert, limited to languages in use for the language table.
				if (!string.IsNullOrWhiteSpace(metadata.OldLayoutViewId))
				{
					List<SqlParam> idParams = new List<SqlParam>
					{
						new SqlParam("@FID", KDDbType.AnsiString, id)
					};
					statement = string.Format("DELETE FROM {0} WHERE FID = @FID", "T_META_OBJECTTYPEVIEW");
					DBUtils.Execute(base.Context, statement, idParams);
					statement = string.Format("DELETE FROM {0} WHERE FID=@FID AND FLOCALEID IN ({1})", "T_META_OBJECTTYPEVIEW_L", string.Join<int>(",", base.Context.UseLanguageIds));
					DBUtils.Execute(base.Context, statement, idParams);
				}
				long ticks = DateTime.Now.Ticks;
				DcxmlBinder dcxmlBinder = this.Proxy.CreateDcxmlBinder();
				DcxmlSerializer dcxmlSerializer = new DcxmlSerializer(dcxmlBinder);
				dcxmlSerializer.ResetLoacaleValueBy2052 = true;
				AbstractBusinessMetadata baseMetadata = null;
				// The dependency object is loaded with BaseObjectId as the load argument, and the
				// view XML is serialized relative to it.
				MetaDataLoadService metaDataLoadService = new MetaDataLoadService(base.Context, metadata.DependencyObjectId, false, false, metadata.ModelTypeId, null, false);
				baseMetadata = metaDataLoadService.Load(metadata.BaseObjectId);
				dcxmlBinder.Culture = new CultureInfo(2052);
				xml = dcxmlSerializer.SerializeToString(metadata, baseMetadata);
				newKernelXml = xml;
				if (string.IsNullOrEmpty(xml))
				{
					throw new KDException("###", ResManager.LoadKDString("由于未做任何修改，不允许创建视图。", "002002030029041", SubSystemType.BOS, new object[0]));
				}
				dcxmlSerializer.OnlyLocaleVale = false;
				statement = string.Format("INSERT INTO {0} (FId, FVersion,FMainVersion, FKernelXml,FBaseObjectID,FDevType,FModifierId,FModifyDate,FComputerInfo,FSUPPLIERNAME,FPASSWORD,FDependencyObjectID,FPACKAGEID)", "T_META_OBJECTTYPEVIEW") + "  VALUES (@FId, @FVersion,@FMainVersion, @FKernelXml,@FBaseObjectID,@FDevType,@FModifierId,getdate(),@FComputerInfo,@FSUPPLIERNAME,@FPASSWORD,@FDependencyObjectID,@FPACKAGEID)";
				List<SqlParam> insertParams = new List<SqlParam>();
				insertParams.Add(new SqlParam("@FId", KDDbType.AnsiString, id));
				insertParams.Add(new SqlParam("@FVersion", KDDbType.Int64, ticks));
				insertParams.Add(new SqlParam("@FMainVersion", KDDbType.Int64, ticks));
				insertParams.Add(new SqlParam("@FKernelXml", KDDbType.Xml, xml));
				// A blank base object id is stored as a single space, and the dev type is stored
				// as 0.
				insertParams.Add(new SqlParam("@FBaseObjectID", KDDbType.AnsiString, ObjectUtils.IsNullOrEmpty(metadata.BaseObjectId) ? " " : metadata.BaseObjectId));
				insertParams.Add(new SqlParam("@FDevType", KDDbType.Int64, 0));
				insertParams.Add(new SqlParam("@FModifierId", KDDbType.Int64, base.Context.UserId));
				insertParams.Add(new SqlParam("@FComputerInfo", KDDbType.AnsiString, string.Format("{0};{1}", base.Context.IpAddress, base.Context.ComputerName)));
				insertParams.Add(new SqlParam("@FSUPPLIERNAME", KDDbType.AnsiString, metadata.ISV.Name));
				insertParams.Add(new SqlParam("@FPASSWORD", KDDbType.Binary, DBNull.Value));
				insertParams.Add(new SqlParam("@FDependencyObjectID", KDDbType.AnsiString, metadata.DependencyObjectId));
				// When the ISV's own check is true a fixed package id is stored; otherwise
				// FPACKAGEID is NULL.
				insertParams.Add(new SqlParam("@FPACKAGEID", KDDbType.AnsiString, metadata.ISV.IsKingdee() ? "K3Cloud_ERP" : ((object)DBNull.Value)));
				DBUtils.Execute(base.Context, statement, insertParams);
				// The first non-extended object's version is bumped in the fixed default table
				// with model type 0, whatever TableName currently holds.
				FormDBUtils.UpdateFormTypeVersion(metadata.FirstNonExtendObjectID, ticks, base.Context, 0, "T_META_OBJECTTYPE");
				baseMetadata = (AbstractBusinessMetadata)dcxmlSerializer.DeserializeFromString(xml, baseMetadata);
				List<SqlObject> langSqls = new List<SqlObject>();
				dcxmlSerializer.OnlyLocaleVale = true;
				foreach (int localeId in base.Context.UseLanguageIds)
				{
					dcxmlBinder.Culture = new CultureInfo(localeId);
					xml = dcxmlSerializer.SerializeToString(metadata, baseMetadata);
					newLangXmls[localeId] = xml;
					statement = string.Format("INSERT INTO {0}(FID, FLocaleID, FName, FKernelXmlLang)", "T_META_OBJECTTYPEVIEW_L") + " VALUES (@FId, @FLocaleID, @FName, @FKernelXmlLang)";
					insertParams = new List<SqlParam>();
					insertParams.Add(new SqlParam("@FId", KDDbType.AnsiString, id));
					insertParams.Add(new SqlParam("@FLocaleID", KDDbType.Int32, localeId));
					insertParams.Add(new SqlParam("@FName", KDDbType.String, metadata.Name[localeId]));
					insertParams.Add(new SqlParam("@FKernelXmlLang", KDDbType.Xml, xml));
					langSqls.Add(new SqlObject(statement, insertParams));
				}
				if (!ListUtils.IsEmpty<SqlObject>(langSqls))
				{
					DBUtils.ExecuteBatch(base.Context, langSqls);
				}
				kdtransactionScope.Complete();
			}
			// After the commit, the cached business data for this view id is cleared using the
			// multi-view object's type, so the next read comes from the database.
			IBusinessDataService service = Kingdee.BOS.Contracts.ServiceFactory.GetService<IBusinessDataService>(base.Context);
			FormMetadata formMetadata = (FormMetadata)Kingdee.BOS.Contracts.ServiceFactory.GetService<IMetaDataService>(base.Context).Load(base.Context, "BOS_BillMultiView", true);
			service.ClearCache(base.Context, formMetadata.BusinessInfo.GetDynamicObjectType(), new List<object>
			{
				id
			});
			// Views are logged as type 3 with no full XML.
			MetadataLogParam metadataLogParam = new MetadataLogParam();
			metadataLogParam.ObjectId = id;
			metadataLogParam.MetadataType = 3;
			metadataLogParam.SourceXml = oldKernelXml;
			metadataLogParam.VersionXml = newKernelXml;
			metadataLogParam.FullVersionXml = string.Empty;
			metadataLogParam.SourceLangXmls = oldLangXmls;
			metadataLogParam.VersionLangXmls = newLangXmls;
			metadataLogParam.Remark = string.Empty;
			string editType;
			this.Option.TryGetVariableValue<string>("EditType", out editType);
			metadataLogParam.EditType = editType;
			FormDBUtils.WriteMetadataLog(base.Context, metadataLogParam);
		}

		/// <summary>
		/// Copies every view of the base object to the extension under new sequential GUIDs,
		/// keeping each version and kernel XML. Each language name gets a counting suffix. For
		/// example, with suffix S, "View" becomes "View"+S+"1", "View"+S+"2" becomes "View"+S+"3",
		/// and "View"+S+"x" becomes "View"+S+"x"+S+"1".
		/// </summary>
		private void CopyLayout(string baseObjectId, string extendObjectId, string ISVName, string password)
		{
			string sql = string.Empty;
			sql = string.Format("select FID, FVersion, FKernelXml from {0} where FDependencyObjectID = @FDependencyObjectID ", "T_META_OBJECTTYPEVIEW");
			List<SqlObject> viewSqls = new List<SqlObject>();
			List<SqlParam> parameters = new List<SqlParam>
			{
				new SqlParam("@FDependencyObjectID", DbType.AnsiString, baseObjectId)
			};
			Dictionary<string, Tuple<string, long, string>> viewCopies = new Dictionary<string, Tuple<string, long, string>>();
			using (IDataReader dataReader = DBUtils.ExecuteReader(base.Context, sql, parameters))
			{
				while (dataReader.Read())
				{
					string viewId = DBReaderUtils.GetValue<string>(dataReader, "FID");
					string newViewId = SequentialGuid.NewGuid().ToString();
					// Keyed by source view id: the new view id, the version and the kernel XML.
					viewCopies[viewId] = new Tuple<string, long, string>(newViewId, DBReaderUtils.GetValue<long>(dataReader, "FVersion"), DBReaderUtils.GetValue<string>(dataReader, "FKernelXml"));
				}
			}
			List<SqlObject> langSqls = new List<SqlObject>();
			Dictionary<string, string> renamedViewNames = new Dictionary<string, string>();
			Dictionary<string, string> viewNames = new Dictionary<string, string>();
			string selectLangSql = string.Format("select FID, FLocaleID, FName, FKernelXmlLang from {0} where fid = @FID ", "T_META_OBJECTTYPEVIEW_L");
			sql = string.Format("INSERT INTO {0}(FID, FLocaleID, FName, FKernelXmlLang)", "T_META_OBJECTTYPEVIEW_L") + " VALUES (@FId, @FLocaleID, @FName, @FKernelXmlLang)";
			foreach (KeyValuePair<string, Tuple<string, long, string>> view in viewCopies)
			{
				parameters = new List<SqlParam>
				{
					new SqlParam("@FID", DbType.AnsiString, view.Key)
				};
				using (IDataReader dataReader = DBUtils.ExecuteReader(base.Context, selectLangSql, parameters))
				{
					while (dataReader.Read())
					{
						parameters = new List<SqlParam>
						{
							new SqlParam("@FId", DbType.AnsiString, view.Value.Item1),
							new SqlParam("@FLocaleID", DbType.Int32, DBReaderUtils.GetValue<int>(dataReader, "FLocaleID"))
						};
						string viewName = DBReaderUtils.GetValue<string>(dataReader, "FName");
						// Keeps the original name from the last language row read for each view.
						// The kernel XML is patched below only when this map and renamedViewNames
						// both hold the view.
						viewNames[view.Key] = viewName;
						string suffix = ResManager.LoadKDString("_扩展", "002002030007939", SubSystemType.BOS, new object[0]);
						int suffixIndex = viewName.LastIndexOf(suffix);
						if (suffixIndex > -1)
						{
							string counterText = viewName.Substring(suffixIndex + suffix.Length);
							int counter = 0;
							if (int.TryParse(counterText, out counter))
							{
								viewName = viewName.Substring(0, suffixIndex) + suffix + (counter + 1);
							}
							else
							{
								viewName = viewName + suffix + "1";
							}
						}
						else
						{
							viewName = viewName + suffix + "1";
						}
						// New names are cut to 50 characters, the same limit applied when a view
						// is saved.
						if (viewName.Length > 50)
						{
							viewName = viewName.Substring(0, 50);
						}
						parameters.Add(new SqlParam("@FName", DbType.String, viewName));
						string langXml = DBReaderUtils.GetValue<string>(dataReader, "FKernelXmlLang");
						// A row with blank language XML holds no name to patch, so the new name is
						// remembered and written into the view's kernel XML instead. Otherwise the
						// text inside the Form element's Name tag is replaced here.
						if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(langXml))
						{
							renamedViewNames[view.Key] = viewName;
						}
						else
						{
							langXml = Regex.Replace(langXml, "(<Form [.\\s\\S]*?<Name>)(.*?)(</Name>[.\\s\\S]*?</Form>)", "${1}" + viewName + "${3}");
						}
						parameters.Add(new SqlParam("@FKernelXmlLang", DbType.Xml, langXml));
						langSqls.Add(new SqlObject(sql, parameters));
					}
				}
			}
			sql = string.Format("INSERT INTO {0} (FId, FVersion, FKernelXml,FBaseObjectID,FDevType,FModifierId,FModifyDate,FComputerInfo,FSUPPLIERNAME,FPASSWORD, FDependencyObjectID)", "T_META_OBJECTTYPEVIEW") + "  VALUES (@FId, @FVersion, @FKernelXml,@FBaseObjectID,@FDevType,@FModifierId,getdate(),@FComputerInfo,@FSUPPLIERNAME,@FPASSWORD, @FDependencyObjectID)";
			foreach (KeyValuePair<string, Tuple<string, long, string>> view in viewCopies)
			{
				parameters = new List<SqlParam>
				{
					new SqlParam("@FId", DbType.AnsiString, view.Value.Item1),
					new SqlParam("@FVersion", DbType.Int64, view.Value.Item2)
				};
				if (renamedViewNames.ContainsKey(view.Key) && viewNames.ContainsKey(view.Key))
				{
					string kernelXml = Regex.Replace(view.Value.Item3, "(<Form [.\\s\\S]*?<Name>)(.*?)(</Name>[.\\s\\S]*?</Form>)", "${1}" + renamedViewNames[view.Key] + "${3}");
					parameters.Add(new SqlParam("@FKernelXml", DbType.Xml, kernelXml));
				}
				else
				{
					parameters.Add(new SqlParam("@FKernelXml", DbType.Xml, view.Value.Item3));
				}
				// A copied view records its source view id as base object, the extension as
				// dependency object, and dev type 0.
				parameters.Add(new SqlParam("@FBaseObjectID", DbType.AnsiString, view.Key));
				parameters.Add(new SqlParam("@FDevType", DbType.Int64, 0));
				parameters.Add(new SqlParam("@FModifierId", DbType.Int64, base.Context.UserId));
				parameters.Add(new SqlParam("@FComputerInfo", DbType.AnsiString, string.Format("{0};{1}", base.Context.IpAddress, base.Context.ComputerName)));
				parameters.Add(new SqlParam("@FSUPPLIERNAME", DbType.AnsiString, ISVName));
				parameters.Add(new SqlParam("@FPASSWORD", DbType.Binary, DBNull.Value));
				parameters.Add(new SqlParam("@FDependencyObjectID", DbType.AnsiString, extendObjectId));
				viewSqls.Add(new SqlObject(sql, parameters));
			}
			// View rows are inserted before their language rows, each set as one batch and only
			// when not empty.
			if (!ListUtils.IsEmpty<SqlObject>(viewSqls))
			{
				DBUtils.ExecuteBatch(base.Context, viewSqls);
			}
			if (!ListUtils.IsEmpty<SqlObject>(langSqls))
			{
				DBUtils.ExecuteBatch(base.Context, langSqls);
			}
		}

		/// <summary>
		/// Without an ISV, or when the object has no row or a blank package id, editing is allowed.
		/// Otherwise the developer code comes from a fixed value for package "K3CLOUD_ERP" (any
		/// case) or from the installed-package table. Model type 1600 is always allowed, and other
		/// types need the code to equal the ISV's Id or DevCode, ignoring case.
		/// </summary>
		internal bool CanEdit(string id, ISV currentIsv)
		{
			bool result;
			if (currentIsv != null)
			{
				string sql = string.Format("SELECT FPackageId FROM {0} WHERE FId = @FId", this.TableName);
				var packages = from dr in DBUtils.ExecuteEnumerable(base.Context, sql, CommandType.Text, new SqlParam[]
				{
					new SqlParam("@FId", DbType.AnsiString, id)
				})
				select new
				{
					PackageId = DBReaderUtils.GetValue<string>(dr, "FPackageId")
				};
				var package = packages.FirstOrDefault();
				if (package == null)
				{
					result = true;
				}
				else if (string.IsNullOrWhiteSpace(package.PackageId))
				{
					result = true;
				}
				else
				{
					string packageId = package.PackageId;
					string devCode = "";
					string modelTypeSql = "select FMODELTYPEID from T_META_OBJECTTYPE where FID=@FID";
					// The model type is read from the fixed default table rather than TableName.
					// Both scalar reads pass the same fixed string as their default argument.
					string modelTypeId = DBUtils.ExecuteScalar<string>(base.Context, modelTypeSql, "Kingdee", new SqlParam[]
					{
						new SqlParam("@FID", DbType.AnsiString, id)
					});
					if (packageId.ToUpperInvariant() == "K3CLOUD_ERP")
					{
						devCode = "Kingdee";
					}
					else
					{
						string devCodeSql = "select FDEVCODE from T_BOS_INSTALLEDPACKAGE where FPKGID=@FPKGID";
						devCode = DBUtils.ExecuteScalar<string>(base.Context, devCodeSql, "Kingdee", new SqlParam[]
						{
							new SqlParam("@FPKGID", DbType.AnsiString, packageId)
						});
					}
					if (Convert.ToInt32(modelTypeId) == 1600)
					{
						result = true;
					}
					else if (devCode.ToUpperInvariant() == currentIsv.Id.ToUpperInvariant() || devCode.ToUpperInvariant() == currentIsv.DevCode.ToUpperInvariant())
					{
						result = true;
					}
					else
					{
						result = false;
					}
				}
			}
			else
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Reads the kernel XML of the row DoSave has just inserted and the first registration row,
		/// derives the password from both, and updates the supplier columns. With no registration
		/// row the method returns, leaving the inserted values as they are.
		/// </summary>
		private void UpdateSupplierInfo(string id)
		{
			string supplierName = string.Empty;
			string sql = string.Empty;
			string kernelXml = string.Empty;
			byte[] password = null;
			List<SqlParam> parameters = new List<SqlParam>();
			sql = string.Format("SELECT FKernelXml FROM {0} WHERE FId = @FId", this.TableName);
			parameters.Clear();
			parameters.Add(new SqlParam("@FId", DbType.AnsiString, id));
			kernelXml = DBUtils.ExecuteScalar(base.Context, sql, parameters).ToString();
			bool hasRegInfo = false;
			sql = string.Format("SELECT TOP 1 FSupplierName,FPassword FROM {0}", "T_META_BOSREGINFO");
			using (IDataReader dataReader = DBUtils.ExecuteReader(base.Context, sql))
			{
				if (dataReader.Read())
				{
					supplierName = DBReaderUtils.GetValue<string>(dataReader, "FSupplierName");
					password = DBReaderUtils.GetValue<byte[]>(dataReader, "FPassword");
					password = FormDBUtils.ComputePassword(kernelXml, password);
					hasRegInfo = true;
				}
			}
			if (!hasRegInfo)
			{
				return;
			}
			sql = string.Format("UPDATE {0} SET FSupplierName=@FSupplierName, FPassword=@FPassword WHERE FId=@FId", this.TableName);
			parameters.Clear();
			parameters.Add(new SqlParam("@FId", DbType.AnsiString, id));
			parameters.Add(new SqlParam("@FSupplierName", DbType.AnsiString, supplierName));
			parameters.Add(new SqlParam("@FPassword", DbType.Binary, password));
			DBUtils.Execute(base.Context, sql, parameters);
		}

		/// <summary>
		/// Writes one object into the shadow tables named with "2" appended, for ReSave. When fid
		/// differs, the metadata's Id is overwritten. Kernel XML is serialized under the invariant
		/// culture, and that culture's LCID is skipped in the language loop. No old rows are
		/// deleted here.
		/// </summary>
		internal void Save3(AbstractBusinessMetadata metadata, string fid)
		{
			string sql = string.Empty;
			string xml = string.Empty;
			DomainModelReader domainModelReader = new DomainModelReader(base.Context);
			DomainModel domainModel = domainModelReader.GetDomainModel(metadata.ModelTypeId);
			string id = metadata.Id;
			if (fid != id)
			{
				metadata.Id = fid;
				id = fid;
			}
			MetadtaServicePlugInProxy metadtaServicePlugInProxy = new MetadtaServicePlugInProxy(base.Context, domainModel);
			metadtaServicePlugInProxy.Metadata = metadata;
			using (KDTransactionScope kdtransactionScope = new KDTransactionScope(TransactionScopeOption.Required))
			{
				long ticks = DateTime.Now.Ticks;
				DcxmlBinder dcxmlBinder = new DomainModleDcxmlBinder(domainModel);
				DcxmlSerializer dcxmlSerializer = new DcxmlSerializer(dcxmlBinder);
				AbstractBusinessMetadata baseMetadata = null;
				if (!string.IsNullOrEmpty(metadata.BaseObjectId))
				{
					MetaDataLoadService metaDataLoadService = new MetaDataLoadService(base.Context, metadata.BaseObjectId, false, false, metadata.ModelTypeId, null, false);
					baseMetadata = metaDataLoadService.Load("");
				}
				CultureInfo cultureInfo = new CultureInfo("");
				dcxmlBinder.Culture = cultureInfo;
				xml = dcxmlSerializer.SerializeToString(metadata, baseMetadata);
				sql = string.Format("INSERT INTO {0} (FId, FModelTypeID, FSubSysId, FModelTypeSubId, FVersion, FKernelXml,FBaseObjectID,FDevType)", this.TableName + "2") + "  VALUES (@FId, @FModelTypeID, @FSubSysId, @FModelTypeSubId, @FVersion, @FKernelXml,@FBaseObjectID,@FDevType)";
				List<SqlParam> parameters = new List<SqlParam>
				{
					new SqlParam("@FId", DbType.AnsiString, id),
					new SqlParam("@FModelTypeID", DbType.Int64, metadata.ModelTypeId),
					new SqlParam("@FSubSysId", DbType.AnsiString, metadata.SubSystemId),
					new SqlParam("@FModelTypeSubId", DbType.Int64, metadata.ModelTypeSubId),
					new SqlParam("@FVersion", DbType.Int64, ticks),
					new SqlParam("@FKernelXml", DbType.Xml, xml),
					new SqlParam("@FBaseObjectID", DbType.AnsiString, metadata.BaseObjectId),
					new SqlParam("@FDevType", DbType.Int64, (int)metadata.DevType)
				};
				DBUtils.Execute(base.Context, sql, parameters);
				baseMetadata = (AbstractBusinessMetadata)dcxmlSerializer.DeserializeFromString(xml, baseMetadata);
				foreach (int localeId in base.Context.UseLanguageIds)
				{
					if (localeId != cultureInfo.LCID)
					{
						dcxmlBinder.Culture = new CultureInfo(localeId);
						xml = dcxmlSerializer.SerializeToString(metadata, baseMetadata);
						sql = string.Format("INSERT INTO {0}(FID, FLocaleID, FName, FKernelXmlLang)", this.LangTableName + "2") + " VALUES (@FId, @FLocaleID, @FName, @FKernelXmlLang)";
						parameters.Clear();
						parameters.Add(new SqlParam("@FId", DbType.AnsiString, id));
						parameters.Add(new SqlParam("@FLocaleID", DbType.Int32, localeId));
						parameters.Add(new SqlParam("@FName", DbType.String, metadata.Name[localeId]));
						parameters.Add(new SqlParam("@FKernelXmlLang", DbType.Xml, xml));
						DBUtils.Execute(base.Context, sql, parameters);
					}
				}
				kdtransactionScope.Complete();
			}
		}

		/// <summary>
		/// Saves into the main tables without the pre-save checks or the before-save event. The
		/// duplicate-id test compares ids case-sensitively, and all locales of the old id are
		/// deleted. The XML is built against the base object when one exists, and by the proxy's
		/// own serializer otherwise. After-save fires inside the transaction and after-transaction
		/// fires after it.
		/// </summary>
		internal void Save2(AbstractBusinessMetadata metadata)
		{
			string sql = string.Empty;
			string xml = string.Empty;
			DomainModelReader domainModelReader = new DomainModelReader(base.Context);
			DomainModel domainModel = domainModelReader.GetDomainModel(metadata.ModelTypeId);
			string oldId = metadata.OldId;
			string id = metadata.Id;
			bool isNew = string.IsNullOrWhiteSpace(oldId);
			if (isNew || !metadata.Id.Equals(metadata.OldId))
			{
				sql = string.Format("select count(fid) from {0} where fid=@FID", this.TableName);
				if (Convert.ToInt32(DBUtils.ExecuteScalar(base.Context, sql, new List<SqlParam>
				{
					new SqlParam("@FID", DbType.AnsiString, metadata.Id)
				})) > 0)
				{
					throw new KDException("###", string.Format(ResManager.LoadKDString("唯一标识为 {0} 的对象已经存在。", "002002030001966", SubSystemType.BOS, new object[0]), metadata.Id));
				}
			}
			MetadtaServicePlugInProxy metadtaServicePlugInProxy = new MetadtaServicePlugInProxy(base.Context, domainModel);
			using (KDTransactionScope kdtransactionScope = new KDTransactionScope(TransactionScopeOption.Required))
			{
				if (!isNew)
				{
					List<SqlParam> oldIdParams = new List<SqlParam>
					{
						new SqlParam("@FID", DbType.AnsiString, oldId)
					};
					sql = string.Format("DELETE FROM {0} WHERE FID = @FID", this.TableName);
					DBUtils.Execute(base.Context, sql, oldIdParams);
					sql = string.Format("DELETE FROM {0} WHERE FID=@FID", this.LangTableName);
					DBUtils.Execute(base.Context, sql, oldIdParams);
				}
				long ticks = DateTime.Now.Ticks;
				DcxmlSerializer dcxmlSerializer = new DcxmlSerializer(new DomainModleDcxmlBinder(domainModel));
				AbstractBusinessMetadata baseMetadata = null;
				bool hasBaseObject = !string.IsNullOrEmpty(metadata.BaseObjectId);
				if (hasBaseObject)
				{
					MetaDataLoadService metaDataLoadService = new MetaDataLoadService(base.Context, metadata.BaseObjectId, false, false, metadata.ModelTypeId, null, false);
					baseMetadata = metaDataLoadService.Load("");
					xml = dcxmlSerializer.SerializeToString(metadata, baseMetadata);
				}
				else
				{
					xml = metadtaServicePlugInProxy.Serialize(metadata);
				}
				sql = string.Format("INSERT INTO {0} (FId, FModelTypeID, FSubSysId, FModelTypeSubId, FVersion, FKernelXml,FBaseObjectID,FDevType)", this.TableName) + "  VALUES (@FId, @FModelTypeID, @FSubSysId, @FModelTypeSubId, @FVersion, @FKernelXml,@FBaseObjectID,@FDevType)";
				List<SqlParam> parameters = new List<SqlParam>
				{
					new SqlParam("@FId", DbType.AnsiString, id),
					new SqlParam("@FModelTypeID", DbType.Int64, metadata.ModelTypeId),
					new SqlParam("@FSubSysId", DbType.AnsiString, metadata.SubSystemId),
					new SqlParam("@FModelTypeSubId", DbType.Int64, metadata.ModelTypeSubId),
					new SqlParam("@FVersion", DbType.Int64, ticks),
					new SqlParam("@FKernelXml", DbType.Xml, xml),
					new SqlParam("@FBaseObjectID", DbType.AnsiString, metadata.BaseObjectId),
					new SqlParam("@FDevType", DbType.Int64, (int)metadata.DevType)
				};
				DBUtils.Execute(base.Context, sql, parameters);
				foreach (int localeId in base.Context.UseLanguageIds)
				{
					if (hasBaseObject)
					{
						// Proxy.Metadata is pointed at the base only long enough to read the base
						// resources, then set back, so both resources for this locale come from
						// the right object.
						metadtaServicePlugInProxy.Metadata = baseMetadata;
						ResourceData baseResource = metadtaServicePlugInProxy.GetMetadataResource(localeId);
						metadtaServicePlugInProxy.Metadata = metadata;
						ResourceData ownResource = metadtaServicePlugInProxy.GetMetadataResource(localeId);
						xml = dcxmlSerializer.SerializeToString(ownResource, baseResource);
					}
					else
					{
						// Without a base object, a null resource is stored as an empty language
						// XML string.
						ResourceData metadataResource = metadtaServicePlugInProxy.GetMetadataResource(localeId);
						xml = "";
						if (metadataResource != null)
						{
							xml = dcxmlSerializer.SerializeToString(metadataResource, null);
						}
					}
					sql = string.Format("INSERT INTO {0}(FID, FLocaleID, FName, FKernelXmlLang)", this.LangTableName) + " VALUES (@FId, @FLocaleID, @FName, @FKernelXmlLang)";
					parameters.Clear();
					parameters.Add(new SqlParam("@FId", DbType.AnsiString, id));
					parameters.Add(new SqlParam("@FLocaleID", DbType.Int32, localeId));
					parameters.Add(new SqlParam("@FName", DbType.String, metadata.Name[localeId]));
					parameters.Add(new SqlParam("@FKernelXmlLang", DbType.Xml, xml));
					DBUtils.Execute(base.Context, sql, parameters);
				}
				metadtaServicePlugInProxy.FireAfterSave();
				kdtransactionScope.Complete();
			}
			metadtaServicePlugInProxy.FireAfterSaveTransaction();
		}

		/// <summary>
		/// Rebuilds every stored object into the shadow tables, then swaps the tables. An object
		/// that fails to load or save is skipped and the rest continue. After the commit, sp_rename
		/// moves the current tables to a "3" suffix and the "2" tables to the current names. For
		/// example, T_META_OBJECTTYPE2 becomes T_META_OBJECTTYPE.
		/// </summary>
		private void ReSave()
		{
			string sql = string.Format("select fid from {0}", this.TableName);
			string[] formIds = (from p in DBUtils.ExecuteEnumerable(base.Context, sql, CommandType.Text, new SqlParam[0])
			select p.GetString(0)).ToArray<string>();
			using (KDTransactionScope kdtransactionScope = new KDTransactionScope(TransactionScopeOption.Required))
			{
				sql = string.Format("Delete From {0}", this.LangTableName + "2");
				DBUtils.Execute(base.Context, sql);
				// The main shadow table is cleared by its fixed name. With the default TableName
				// it is the same table Save3 writes to.
				sql = string.Format("Delete From {0}", "T_META_OBJECTTYPE2");
				DBUtils.Execute(base.Context, sql);
				foreach (string formId in formIds)
				{
					try
					{
						MetaDataLoadService metaDataLoadService = new MetaDataLoadService(base.Context, formId, false, false, 0, null, false);
						AbstractBusinessMetadata metadata = metaDataLoadService.Load("");
						this.Save3(metadata, formId);
					}
					catch (Exception)
					{
					}
				}
				kdtransactionScope.Complete();
			}
			sql = string.Format("EXECUTE sp_rename N'{0}', N'{0}3', 'OBJECT' ", this.TableName);
			DBUtils.Execute(base.Context, sql);
			sql = string.Format("EXECUTE sp_rename N'{0}', N'{0}3', 'OBJECT' ", this.LangTableName);
			DBUtils.Execute(base.Context, sql);
			sql = string.Format("EXECUTE sp_rename N'{0}2', N'{0}', 'OBJECT' ", this.TableName);
			DBUtils.Execute(base.Context, sql);
			sql = string.Format("EXECUTE sp_rename N'{0}2', N'{0}', 'OBJECT' ", this.LangTableName);
			DBUtils.Execute(base.Context, sql);
		}

		/// <summary>
		/// For each non-link entity lacking a split-source entity field key, the save fails if that
		/// entity owns a split-quantity field. ReferenceEquals keeps fields that belong to other
		/// entities from counting.
		/// </summary>
		private void CheckDisaField(AbstractBusinessMetadata metadata)
		{
			if (metadata is FormMetadata)
			{
				FormMetadata formMetadata = metadata as FormMetadata;
				List<Entity> entities = (from p in formMetadata.BusinessInfo.Entrys
				where p.EntityType != 2
				select p).ToList<Entity>();
				using (List<Entity>.Enumerator enumerator = entities.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						Entity entity = enumerator.Current;
						if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(entity.SrcEntityDisaFieldKey))
						{
							List<Field> fields = entity.Fields;
							List<Field> splitQtyFields = fields.Where((Field p) => p.ElementType == MetaDataType.DisassemblyQtyField && object.ReferenceEquals(p.Entity, entity)).ToList<Field>();
							if (splitQtyFields != null && splitQtyFields.Count > 0)
							{
								throw new KDException("###", string.Format(ResManager.LoadKDString("实体【{0}】设计了【拆分数量】字段，但是没有设计【拆分源单实体内码字段】属性，保存失败！", "002002000003405", SubSystemType.BOS, new object[0]), entity.Name.ToString()));
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Removes every link entity (type 2) and its fields from the business info. A snapshot
		/// array and backward loops keep the removals from disturbing the iteration, and fields go
		/// before their entity.
		/// </summary>
		private void CheckLinkEntry(AbstractBusinessMetadata metadata)
		{
			if (metadata is FormMetadata)
			{
				FormMetadata formMetadata = metadata as FormMetadata;
				Entity[] linkEntities = formMetadata.BusinessInfo.Entrys.Where((Entity t) => t.EntityType == 2).ToArray<Entity>();
				for (int i = linkEntities.Length - 1; i >= 0; i--)
				{
					for (int j = linkEntities[i].Fields.Count - 1; j >= 0; j--)
					{
						formMetadata.BusinessInfo.Remove(linkEntities[i].Fields[j]);
					}
					formMetadata.BusinessInfo.Remove(linkEntities[i]);
				}
			}
		}

		/// <summary>
		/// Returns true at the first entry whose key equals the given key exactly.
		/// </summary>
		private bool IsExistsEntryByKey(BusinessInfo info, string key)
		{
			foreach (Entity entity in info.Entrys)
			{
				if (entity.Key == key)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Rebuilds the extended-name rows for an object from freshly loaded metadata. It returns
		/// false for a blank id, a missing object or any exception, which is logged. Every system
		/// language with a non-empty name gets a delete and insert pair; languages with empty names
		/// keep their old rows. A non-form object fails the cast below and yields false.
		/// </summary>
		public bool UpdateObjectTypeExtName(Context ctx, string id)
		{
			bool result;
			try
			{
				if (string.IsNullOrWhiteSpace(id))
				{
					result = false;
				}
				else
				{
					MetaDataLoadService metaDataLoadService = new MetaDataLoadService(ctx, id, true, false, 0, null, false);
					AbstractBusinessMetadata metadata = metaDataLoadService.Load("");
					if (metadata == null)
					{
						result = false;
					}
					else
					{
						List<SqlObject> sqlObjects = new List<SqlObject>();
						// The header delete and insert share one list, since both use only @FID.
						string statement = "DELETE FROM T_META_OBJECTTYPENAMEEX WHERE FID=@FID";
						List<SqlParam> parameters = new List<SqlParam>();
						parameters.Add(new SqlParam("@FID", KDDbType.AnsiString, id));
						sqlObjects.Add(new SqlObject(statement, parameters));
						statement = "INSERT INTO T_META_OBJECTTYPENAMEEX (FENTRYID,FID) VALUES (@FID,@FID)";
						sqlObjects.Add(new SqlObject(statement, parameters));
						string sql = "DELETE FROM T_META_OBJECTTYPENAMEEX_L WHERE FENTRYID=@FENTRYID AND FLOCALEID=@FLOCALEID";
						statement = "INSERT INTO T_META_OBJECTTYPENAMEEX_L (FENTRYID,FLOCALEID,FNAMEEX) VALUES (@FENTRYID,@FLOCALEID,@FNAMEEX)";
						foreach (int localeId in ctx.SysLanguageIds)
						{
							string name = metadata.Name[localeId];
							if (!string.IsNullOrEmpty(name))
							{
								parameters = new List<SqlParam>();
								parameters.Add(new SqlParam("@FENTRYID", KDDbType.AnsiString, id));
								parameters.Add(new SqlParam("@FLOCALEID", KDDbType.Int32, localeId));
								sqlObjects.Add(new SqlObject(sql, parameters));
								parameters = new List<SqlParam>();
								parameters.Add(new SqlParam("@FENTRYID", KDDbType.AnsiString, id));
								parameters.Add(new SqlParam("@FLOCALEID", KDDbType.Int32, localeId));
								parameters.Add(new SqlParam("@FNAMEEX", KDDbType.String, name));
								sqlObjects.Add(new SqlObject(statement, parameters));
							}
						}
						// When the form has a bill-type field, the same header and per-language
						// name rows are mirrored into the need-type bill tables, keyed by
						// FBILLFORMID.
						Element element = ((FormMetadata)metadata).BusinessInfo.Elements.FirstOrDefault((Element o) => o is BillTypeField);
						if (element != null)
						{
							statement = "DELETE FROM T_META_NEEDTYPEBILLNAMEEX WHERE FBILLFORMID=@FBILLFORMID";
							parameters = new List<SqlParam>();
							parameters.Add(new SqlParam("@FBILLFORMID", KDDbType.AnsiString, id));
							sqlObjects.Add(new SqlObject(statement, parameters));
							statement = "INSERT INTO T_META_NEEDTYPEBILLNAMEEX (FENTRYID,FBILLFORMID) VALUES (@FBILLFORMID,@FBILLFORMID)";
							sqlObjects.Add(new SqlObject(statement, parameters));
							sql = "DELETE FROM T_META_NEEDTYPEBILLNAMEEX_L WHERE FENTRYID=@FENTRYID AND FLOCALEID=@FLOCALEID";
							statement = "INSERT INTO T_META_NEEDTYPEBILLNAMEEX_L (FENTRYID,FLOCALEID,FNAMEEX) VALUES (@FENTRYID,@FLOCALEID,@FNAMEEX)";
							foreach (int localeId in ctx.SysLanguageIds)
							{
								string name = metadata.Name[localeId];
								if (!string.IsNullOrEmpty(name))
								{
									parameters = new List<SqlParam>();
									parameters.Add(new SqlParam("@FENTRYID", KDDbType.AnsiString, id));
									parameters.Add(new SqlParam("@FLOCALEID", KDDbType.Int32, localeId));
									sqlObjects.Add(new SqlObject(sql, parameters));
									parameters = new List<SqlParam>();
									parameters.Add(new SqlParam("@FENTRYID", KDDbType.AnsiString, id));
									parameters.Add(new SqlParam("@FLOCALEID", KDDbType.Int32, localeId));
									parameters.Add(new SqlParam("@FNAMEEX", KDDbType.String, name));
									sqlObjects.Add(new SqlObject(statement, parameters));
								}
							}
						}
						DBUtils.ExecuteBatch(ctx, sqlObjects);
						result = true;
					}
				}
			}
			catch (Exception ex)
			{
				Kingdee.BOS.Log.Logger.Error("Meta", "更新扩展名称异常", ex);
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Follows Delete step by step but queues fewer tables: no function-interface,
		/// lookup-class, base-data-type, convert-lookup or mobile console rows, and no
		/// model-type-specific warning rows.
		/// </summary>
		public void DeleteWarnObject(string formId, ISV currentIsv)
		{
			this.BeforeDelete(formId, currentIsv);
			AbstractBusinessMetadata metadata = new MetadataXmlReader(base.Context).Load(formId, false, true, false, 0, false);
			if (metadata != null)
			{
				this.CreateMetadtaServicePlugInProxy(metadata.ModelTypeId);
				this.Proxy.Metadata = metadata;
			}
			bool isForm = metadata is FormMetadata;
			List<string> notExistColumns = new List<string>();
			using (IDataReader formType = FormDBUtils.GetFormType(formId, base.Context, out notExistColumns))
			{
				if (formType.Read())
				{
				}
				formType.Close();
			}
			List<SqlParam> idParams = new List<SqlParam>
			{
				new SqlParam("@FID", KDDbType.AnsiString, formId)
			};
			List<string> deleteSqls = new List<string>();
			deleteSqls.Add(string.Format("DELETE FROM {0} WHERE FID = @FID", this.TableName));
			deleteSqls.Add(string.Format("DELETE FROM {0} WHERE FID=@FID", this.LangTableName));
			if (isForm)
			{
				deleteSqls.Add(string.Format("DELETE FROM {0} WHERE FID = @FID", "T_META_OBJECTTYPENAMEEX"));
				deleteSqls.Add(string.Format("DELETE FROM {0} WHERE FENTRYID = @FID", "T_META_OBJECTTYPENAMEEX_L"));
				deleteSqls.Add(string.Format("DELETE FROM {0} WHERE FID = @FID", "T_META_OBJECTTYPE_E"));
			}
			string consoleDetailFuncIdsSql = string.Format("SELECT FDETAILFUNCID FROM {0} WHERE FObjectId = @FID", "T_META_CONSOLEDETAIL");
			deleteSqls.Add(string.Format("DELETE FROM {0} WHERE FID IN (SELECT FID FROM {1} WHERE FSUBFUNCID IN ({2}))", "T_BAS_FUNCTION_L", "T_BAS_FUNCTION", consoleDetailFuncIdsSql));
			deleteSqls.Add(string.Format("DELETE FROM {0} WHERE FSUBFUNCID IN ({1})", "T_BAS_FUNCTION", consoleDetailFuncIdsSql));
			deleteSqls.Add(string.Format("DELETE FROM {0} WHERE FDETAILFUNCID IN ({1})", "T_META_CONSOLEDETAIL_L", consoleDetailFuncIdsSql));
			deleteSqls.Add(string.Format("DELETE FROM {0} WHERE FObjectId = @FID", "T_META_CONSOLEDETAIL"));
			deleteSqls.Add(string.Format("DELETE FROM {0} WHERE fobjecttypeid = @FID", "t_SEC_ObjectTypePermission"));
			deleteSqls.Add(string.Format("DELETE FROM {0} WHERE FID IN (SELECT FID FROM {1} WHERE FDEPENDENCYOBJECTID = @FID)", "T_META_OBJECTTYPEVIEW_L", "T_META_OBJECTTYPEVIEW"));
			deleteSqls.Add(string.Format("DELETE FROM {0} WHERE FDEPENDENCYOBJECTID=@FID", "T_META_OBJECTTYPEVIEW"));
			deleteSqls.Add(string.Format("DELETE FROM {0} WHERE FID=@FID", "T_META_OBJECTTYPECACHE"));
			DBUtils.ExecuteBatch(base.Context, deleteSqls.Select((string sql) => new SqlObject(sql, idParams)).ToList<SqlObject>());
			this.UpdateMetaCacheForDelete(metadata, DateTime.Now.Ticks);
			if (metadata != null)
			{
				this.Proxy.FireAfterDelete();
				if (isForm && metadata.DevType == Enu_DevType.Extend)
				{
					this.UpdateObjectTypeExtName(base.Context, metadata.FirstNonExtendObjectID);
				}
			}
		}

		/// <summary>
		/// Does nothing for null metadata. An extension bumps its first non-extended object's
		/// version and clears that object's data cache; a base or design object bumps its own
		/// version. Other dev types change nothing.
		/// </summary>
		private void UpdateMetaCacheForDelete(AbstractBusinessMetadata metadata, long version)
		{
			if (metadata == null)
			{
				return;
			}
			if (metadata.DevType == Enu_DevType.Extend)
			{
				FormDBUtils.UpdateFormTypeVersion(metadata.FirstNonExtendObjectID, version, base.Context, metadata.ModelTypeId, this.TableName);
				FormDBUtils.RemoveObjectTypeDataCache(base.Context, metadata.FirstNonExtendObjectID);
			}
			if (metadata.DevType == Enu_DevType.Base || metadata.DevType == Enu_DevType.Design)
			{
				FormDBUtils.UpdateFormTypeVersion(new string[]
				{
					metadata.Id
				}, version, base.Context, metadata.ModelTypeId, this.TableName);
			}
		}
	}
}
