/*
 * Reads form and layout metadata, metadata versions, enum types and console menu data from the
 * database, and keeps loaded metadata in caches. Each version lookup tries MetaVersionAsyncCache
 * first and falls back to a table query that writes the value back. LoadFromCache reuses cached
 * metadata only when its MainVersion matches that lookup. Load either loads fresh through
 * MetaDataLoadService or goes through the cache, then loads embedded referenced objects once per
 * metadata instance under a lock. Enum types move between live and history tables inside one
 * transaction, and CreateFormTemplate assembles a new form skeleton from a domain model.
 */
using Kingdee.BOS.App.Core.MetadataProvider;
using Kingdee.BOS.App.Core.PlugInProxy;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.AppServer;
using Kingdee.BOS.Cache;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.BarElement;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.ElementMetadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.ServicePlugIn.Args;
using Kingdee.BOS.Core.Metadata.SystemElement;
using Kingdee.BOS.Core.Metadata.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Serialization;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Transactions;

namespace Kingdee.BOS.App.Core
{
	public class MetadataXmlReader : AppServerObject
	{
		/// <summary>
		/// Ids whose loaded metadata is also kept in the static _systemMetaDataCache. Only the keys
		/// are consulted, through ContainsKey; the values play no part.
		/// </summary>
		private static Dictionary<string, int> _systemMetaData;

		/// <summary>
		/// Process-wide store of loaded metadata, keyed by form id or by layout view id. Writes
		/// happen under lk, and nothing in this class removes an entry once it is stored.
		/// </summary>
		private static Dictionary<string, AbstractBusinessMetadata> _systemMetaDataCache;

		/// <summary>
		/// Shared lock used for writes to _systemMetaDataCache and for embedded-object loading in
		/// the layout-view overload of Load.
		/// </summary>
		private static object lk;

		/// <summary>
		/// Registers the three ids that LoadFromCache keeps in the static dictionary in addition to
		/// the shared cache manager.
		/// </summary>
		static MetadataXmlReader()
		{
			lk = new object();
			MetadataXmlReader._systemMetaData = new Dictionary<string, int>();
			MetadataXmlReader._systemMetaData.Add("BOS_FormBusinessServiceType", 1);
			MetadataXmlReader._systemMetaData.Add("BOS_FormOperationType", 1);
			MetadataXmlReader._systemMetaData.Add("BOS_FormValidationType", 1);
			MetadataXmlReader._systemMetaDataCache = new Dictionary<string, AbstractBusinessMetadata>();
		}

		public MetadataXmlReader(Context ctx) : base(ctx)
		{
		}

		/// <summary>
		/// A form served by a registered metadata provider gets its version from that provider. Any
		/// other form is looked up in MetaVersionAsyncCache under the pair (formId, modelTypeId).
		/// On a miss the version is read from the database and written back. The result stays an
		/// empty string when no row is found.
		/// </summary>
		public string GetFormMetaDataVerion(string formId, int modelTypeId = 0)
		{
			string metaVersion = "";
			if (MetadataProviderFactory.FromProvider(formId))
			{
				IMetadataProvider _providerById = MetadataProviderFactory.Instance.GetProviderById(formId);
				metaVersion = _providerById.GetFormMetaDataVerion(base.Context, formId);
			}
			else
			{
				// Each call creates its own MetaVersionAsyncCache instance, so any state this
				// lookup shares between calls lives behind that class rather than in this object.
				MetaVersionAsyncCache metaVersionAsyncCache = new MetaVersionAsyncCache();
				metaVersion = metaVersionAsyncCache.GetMetaVersion(base.Context, formId, modelTypeId);
				if (ObjectUtils.IsNullOrEmpty(metaVersion))
				{
					// The default table can be replaced by a domain-model plug-in, but only when a
					// non-zero model type is given.
					string tableName = "T_META_OBJECTTYPE";
					if (modelTypeId != 0)
					{
						DomainModelReader domainModelReader = new DomainModelReader(base.Context);
						DomainModel domainModel = null;
						// A negative model type is turned into its absolute value to find the
						// domain model; for example -400 looks up 400. The cache key below still
						// uses the original -400.
						int domainModelTypeId = (modelTypeId < 0) ? (-modelTypeId) : modelTypeId;
						domainModel = domainModelReader.GetDomainModel(domainModelTypeId);
						MetadtaServicePlugInProxy metadtaServicePlugInProxy = new MetadtaServicePlugInProxy(base.Context, domainModel);
						GetTableNameArgs getTableNameArgs = metadtaServicePlugInProxy.FireOnGetTableName();
						// A plug-in that leaves TableName null keeps the default table.
						if (getTableNameArgs.TableName != null)
						{
							tableName = getTableNameArgs.TableName;
						}
					}
					IDataReader formTypeVersion = FormDBUtils.GetFormTypeVersion(formId, base.Context, tableName);
					try
					{
						if (formTypeVersion.Read())
						{
							metaVersion = DBReaderUtils.GetString(formTypeVersion, "fmainversion");
							// The cache is written only when a row was found. A form with no
							// version row therefore queries the database again on every call.
							metaVersionAsyncCache.UpdateMetaVersion(base.Context, formId, modelTypeId, metaVersion);
						}
					}
					finally
					{
						// Closing in finally releases the reader even if reading the column
						// throws.
						formTypeVersion.Close();
					}
				}
			}
			return metaVersion;
		}

		/// <summary>
		/// Public form of the layout-view version lookup. It always uses model type 0 as the cache
		/// slot.
		/// </summary>
		public string GetLayoutViewVison(string layoutViewID)
		{
			MetaVersionAsyncCache metaVersionAsyncCache = new MetaVersionAsyncCache();
			string metaVersion = metaVersionAsyncCache.GetMetaVersion(base.Context, layoutViewID, 0);
			if (ObjectUtils.IsNullOrEmpty(metaVersion))
			{
				IDataReader layoutViewByID = FormDBUtils.GetLayoutViewByID(layoutViewID, base.Context);
				try
				{
					if (layoutViewByID.Read())
					{
						metaVersion = DBReaderUtils.GetString(layoutViewByID, "fmainversion");
						metaVersionAsyncCache.UpdateMetaVersion(base.Context, layoutViewID, 0, metaVersion);
					}
				}
				finally
				{
					layoutViewByID.Close();
				}
			}
			return metaVersion;
		}

		/// <summary>
		/// Variant used by the layout-view LoadFromCache. It keys the cached version by the
		/// caller's model type, so the same layout view can hold different versions per model type.
		/// </summary>
		private string GetLayoutViewVison(string layoutViewID, int modelTypeId)
		{
			MetaVersionAsyncCache metaVersionAsyncCache = new MetaVersionAsyncCache();
			string metaVersion = metaVersionAsyncCache.GetMetaVersion(base.Context, layoutViewID, modelTypeId);
			if (ObjectUtils.IsNullOrEmpty(metaVersion))
			{
				IDataReader layoutViewByID = FormDBUtils.GetLayoutViewByID(layoutViewID, base.Context);
				try
				{
					if (layoutViewByID.Read())
					{
						metaVersion = DBReaderUtils.GetString(layoutViewByID, "fmainversion");
						metaVersionAsyncCache.UpdateMetaVersion(base.Context, layoutViewID, modelTypeId, metaVersion);
					}
				}
				finally
				{
					layoutViewByID.Close();
				}
			}
			return metaVersion;
		}

		/// <summary>
		/// Returns every enum type with its name in the current user's locale. The left join keeps
		/// enum types that have no name row for that locale. Each row is wrapped as an EnumObject
		/// over a new DynamicObject, and FCategory is read as a string and then converted to int.
		/// </summary>
		public List<DynamicObject> GetEnumObjectList()
		{
			List<DynamicObject> list = new List<DynamicObject>();
			string sql = "Select t1.*,t2.FName From T_META_FORMENUM t1 ";
			// The locale id is appended to the SQL as an integer literal, so the parameter list
			// passed below stays empty.
			sql = sql + " Left join T_META_FORMENUM_L t2 on t1.FID = t2.FID and t2.FLocaleID = " + base.Context.UserLocale.LCID;
			List<SqlParam> sqlParams = new List<SqlParam>();
			IDataReader dataReader = DBUtils.ExecuteReader(base.Context, sql, sqlParams);
			try
			{
				while (dataReader.Read())
				{
					EnumObject enumObject = new EnumObject(new DynamicObject(EnumObject.EnumObjectType));
					enumObject.Id =  DBReaderUtils.GetString(dataReader, "FID");
					enumObject.Category = Convert.ToInt32(DBReaderUtils.GetString(dataReader, "FCategory"));
					LocaleValue localeValue = new LocaleValue( DBReaderUtils.GetString(dataReader, "FName").ToString(), base.Context.UserLocale.LCID);
					enumObject.Name = localeValue;
					list.Add((DynamicObject)enumObject);
				}
			}
			finally
			{
				dataReader.Close();
			}
			return list;
		}

		/// <summary>
		/// Same shape as GetEnumObjectList, but it reads the history tables. It also joins the user
		/// table to give the name of the user who deleted each enum type.
		/// </summary>
		public List<EnumObjectHIS> GetRecycleEnumObjectList()
		{
			List<EnumObjectHIS> list = new List<EnumObjectHIS>();
			string sql = "SELECT t1.*,t2.FName,t3.FName DeleteUserName FROM T_META_FORMENUMHIS t1 ";
			sql = sql + " LEFT JOIN T_META_FORMENUMHIS_L t2 ON t1.FID = t2.FID AND t2.FLocaleID = " + base.Context.UserLocale.LCID;
			sql += " LEFT JOIN T_SEC_USER t3 ON t1.FDeleteUser = t3.FUserId";
			IDataReader dataReader = DBUtils.ExecuteReader(base.Context, sql);
			try
			{
				while (dataReader.Read())
				{
					EnumObjectHIS enumObjectHIS = new EnumObjectHIS(new DynamicObject(EnumObjectHIS.EnumObjectType));
					enumObjectHIS.Id = DBReaderUtils.GetString(dataReader, "FID");
					enumObjectHIS.Category = Convert.ToInt32(DBReaderUtils.GetString(dataReader, "FCategory"));
					LocaleValue localeValue = new LocaleValue(DBReaderUtils.GetString(dataReader, "FName").ToString(), base.Context.UserLocale.LCID);
					enumObjectHIS.Name = localeValue;
					// FDeleteUser is read as a string and then converted to long; Convert.ToInt64
					// throws if that string is not numeric.
					enumObjectHIS.DeleteUser = Convert.ToInt64(DBReaderUtils.GetString(dataReader, "FDeleteUser"));
					enumObjectHIS.DeleteTime = DBReaderUtils.GetDateTime(dataReader, "FDeleteTime");
					enumObjectHIS.DeleteUserName = DBReaderUtils.GetString(dataReader, "DeleteUserName");
					list.Add(enumObjectHIS);
				}
			}
			finally
			{
				dataReader.Close();
			}
			return list;
		}

		/// <summary>
		/// Copies an enum type's header, localized names, items and item captions into the history
		/// tables, stamping the current user id and now(). It then deletes the live object through
		/// DeleteService. Everything runs in a Required transaction scope, so if any step throws,
		/// Complete is never reached and the work is rolled back. The method returns true or
		/// throws; it never returns false.
		/// </summary>
		public bool AddEnumObjectToRecycle(string enumTypeId)
		{
			bool result;
			using (KDTransactionScope kDTransactionScope = new KDTransactionScope(TransactionScopeOption.Required))
			{
				List<SqlObject> list = new List<SqlObject>();
				// The user id is formatted into the SQL text, and the enum id goes in as the @FID
				// parameter.
				list.Add(new SqlObject(string.Format("INSERT INTO {0}(FID,FCATEGORY,FISSYSPRESET,FDELETEUSER,FDELETETIME) SELECT FID,FCATEGORY,FISSYSPRESET,{1},now() FROM {2} WHERE FID=@FID", "T_META_FORMENUMHIS", base.Context.UserId, "T_META_FORMENUM"), new SqlParam("@FID", KDDbType.String, enumTypeId)));
				list.Add(new SqlObject(string.Format("INSERT INTO {0}(FID,FLOCALEID,FNAME,FPKID) SELECT FID,FLOCALEID,FNAME,FPKID FROM {1} WHERE FID=@FID", "T_META_FORMENUMHIS_L", "T_META_FORMENUM_L"), new SqlParam("@FID", KDDbType.String, enumTypeId)));
				list.Add(new SqlObject(string.Format("INSERT INTO {0}(FID,FENUMID,FVALUE,FSEQ,FINVALID) SELECT FID,FENUMID,FVALUE,FSEQ,FINVALID FROM {1} WHERE FID=@FID", "T_META_FORMENUMITEMHIS", "T_META_FORMENUMITEM"), new SqlParam("@FID", KDDbType.String, enumTypeId)));
				// Item caption rows carry no FID, so they are chosen by joining to the item table
				// on FENUMID.
				list.Add(new SqlObject(string.Format("INSERT INTO {0}(FENUMID,FLOCALEID,FCAPTION,FPKID) SELECT t1.FENUMID,t1.FLOCALEID,t1.FCAPTION,t1.FPKID FROM {1} t1 INNER JOIN {2} t2 ON t1.FENUMID=t2.FENUMID WHERE t2.FID=@FID", "T_META_FORMENUMITEMHIS_L", "T_META_FORMENUMITEM_L", "T_META_FORMENUMITEM"), new SqlParam("@FID", KDDbType.String, enumTypeId)));
				// The copies must run before the delete, because each INSERT ... SELECT reads the
				// live rows that DeleteService removes.
				DBUtils.ExecuteBatch(base.Context, list);
				new DeleteService().Delete(base.Context, new object[]
				{
					enumTypeId
				}, EnumObject.EnumObjectType);
				((CommonTransactionScope)kDTransactionScope).Complete();
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Reverse of AddEnumObjectToRecycle: copies the history rows back into the live tables and
		/// then deletes the history object, all in one transaction. The delete user and delete time
		/// columns are not copied back, since the live header table has no such columns.
		/// </summary>
		public bool RecoverEnumObject(string enumTypeId)
		{
			bool result;
			using (KDTransactionScope kDTransactionScope = new KDTransactionScope(TransactionScopeOption.Required))
			{
				List<SqlObject> list = new List<SqlObject>();
				list.Add(new SqlObject(string.Format("INSERT INTO {0}(FID,FCATEGORY,FISSYSPRESET) SELECT FID,FCATEGORY,FISSYSPRESET FROM {1} WHERE FID=@FID", "T_META_FORMENUM", "T_META_FORMENUMHIS"), new SqlParam("@FID", KDDbType.String, enumTypeId)));
				list.Add(new SqlObject(string.Format("INSERT INTO {0}(FID,FLOCALEID,FNAME,FPKID) SELECT FID,FLOCALEID,FNAME,FPKID FROM {1} WHERE FID=@FID", "T_META_FORMENUM_L", "T_META_FORMENUMHIS_L"), new SqlParam("@FID", KDDbType.String, enumTypeId)));
				list.Add(new SqlObject(string.Format("INSERT INTO {0}(FID,FENUMID,FVALUE,FSEQ,FINVALID) SELECT FID,FENUMID,FVALUE,FSEQ,FINVALID FROM {1} WHERE FID=@FID", "T_META_FORMENUMITEM", "T_META_FORMENUMITEMHIS"), new SqlParam("@FID", KDDbType.String, enumTypeId)));
				list.Add(new SqlObject(string.Format("INSERT INTO {0}(FENUMID,FLOCALEID,FCAPTION,FPKID) SELECT t1.FENUMID,t1.FLOCALEID,t1.FCAPTION,t1.FPKID FROM {1} t1 INNER JOIN {2} t2 ON t1.FENUMID=t2.FENUMID WHERE t2.FID=@FID", "T_META_FORMENUMITEM_L", "T_META_FORMENUMITEMHIS_L", "T_META_FORMENUMITEMHIS"), new SqlParam("@FID", KDDbType.String, enumTypeId)));
				DBUtils.ExecuteBatch(base.Context, list);
				// The delete uses EnumObjectHIS.EnumObjectType, so it removes the history rows,
				// not the rows just restored.
				new DeleteService().Delete(base.Context, new object[]
				{
					enumTypeId
				}, EnumObjectHIS.EnumObjectType);
				((CommonTransactionScope)kDTransactionScope).Complete();
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Hands the filter straight to FormDBUtils and adds no logic of its own.
		/// </summary>
		public List<LookUpObject> GetLookupObjects(LookUpObjectFilter oFilter)
		{
			return FormDBUtils.GetLookupObjects(base.Context, oFilter);
		}

		/// <summary>
		/// Lists the forms published under one console sub-function, in Fnumber order. The inner
		/// joins leave out detail rows that have no menu function or no function detail.
		/// </summary>
		internal List<MenuPublishInfo> GetMenuPublishList(string subFuncID)
		{
			List<MenuPublishInfo> list = new List<MenuPublishInfo>();
			List<SqlParam> sqlParams = new List<SqlParam>();
			string cmdText = "Select  t1.FDetailFuncID,t1.FSubFuncID, \r\n                    t3.FID,t3.FName,t3.Fobjectid,t3.Ftype\r\n                    From T_META_CONSOLEDETAIL  t1\r\n                    Inner Join T_META_MENUFUNC t2 On t1.Fdetailfuncid = t2.Fmenuid\r\n                    Inner Join T_META_FUNCDETAIL t3 On t3.Fid = t2.Ffuncid\r\n                    Where t1.FSubFuncID=@FSubFuncID\r\n                    Order By t1.Fnumber\r\n                    ";
			sqlParams.Add(new SqlParam("@FSubFuncID", DbType.AnsiString, subFuncID));
			IDataReader dataReader = DBUtils.ExecuteReader(base.Context, cmdText, sqlParams);
			try
			{
				while (dataReader.Read())
				{
					MenuPublishInfo menuPublishInfo = new MenuPublishInfo();
					menuPublishInfo.DetailFuncID = DBReaderUtils.GetString(dataReader, "FDetailFuncID");
					menuPublishInfo.SubFuncID = DBReaderUtils.GetString(dataReader, "FSubFuncID");
					menuPublishInfo.FormName = DBReaderUtils.GetString(dataReader, "FName");
					menuPublishInfo.FormID = DBReaderUtils.GetString(dataReader, "Fobjectid");
					menuPublishInfo.PublishType = DBReaderUtils.GetInt(dataReader, "Ftype");
					list.Add(menuPublishInfo);
				}
			}
			finally
			{
				dataReader.Close();
			}
			return list;
		}

		/// <summary>
		/// An empty strSubFuncID returns the details of every sub-function, ordered by sub-function
		/// and then by sequence. Otherwise only that sub-function's rows are returned, ordered by
		/// sequence. Each Name holds only the current user's locale.
		/// </summary>
		internal List<ConsoleDetailFunc> GetConsoleDetailFunc(string strSubFuncID)
		{
			List<ConsoleDetailFunc> list = new List<ConsoleDetailFunc>();
			List<SqlParam> sqlParams = new List<SqlParam>();
			string sql = string.Format(" Select t1.*,t2.FName From {0} t1 left join {1} t2 on t1.FDETAILFUNCID=t2.FDETAILFUNCID AND FLocaleId=@FLocaleId", "T_META_CONSOLEDETAIL", "T_META_CONSOLEDETAIL_L");
			sqlParams.Add(new SqlParam("@FLocaleId", DbType.Int32, base.Context.UserLocale.LCID));
			if (!StringUtils.IsEmpty(strSubFuncID))
			{
				sqlParams.Add(new SqlParam("@FSubFuncID", DbType.AnsiString, strSubFuncID));
				// The filter value goes in through the @FSubFuncID parameter added just above.
				sql += string.Format(" where t1.FSubFuncID=@FSubFuncID Order By fseq", strSubFuncID);
			}
			else
			{
				sql += " Order By FSubFuncID,fseq ";
			}
			IDataReader dataReader = DBUtils.ExecuteReader(base.Context, sql, sqlParams);
			try
			{
				while (dataReader.Read())
				{
					ConsoleDetailFunc consoleDetailFunc = new ConsoleDetailFunc();
					consoleDetailFunc.SubFuncID = DBReaderUtils.GetString(dataReader, "FSubFuncID");
					consoleDetailFunc.Number = DBReaderUtils.GetString(dataReader, "FNumber");
					consoleDetailFunc.DetailFuncID = DBReaderUtils.GetString(dataReader, "FDETAILFUNCID");
					consoleDetailFunc.Name = new LocaleValue();
					consoleDetailFunc.Name[base.Context.UserLocale.LCID] = DBReaderUtils.GetString(dataReader, "FName");
					consoleDetailFunc.ObjectTypeId = DBReaderUtils.GetString(dataReader, "FObjectId");
					consoleDetailFunc.PermissionItemId = DBReaderUtils.GetString(dataReader, "FPermissionItemId");
					consoleDetailFunc.Seq = DBReaderUtils.GetInt(dataReader, "FSeq");
					consoleDetailFunc.Type = DBReaderUtils.GetString(dataReader, "FType");
					consoleDetailFunc.Status = DBReaderUtils.GetString(dataReader, "FStatus");
					list.Add(consoleDetailFunc);
				}
				// Closes the reader after the loop; Dispose in finally still runs if reading
				// throws.
				dataReader.Close();
			}
			finally
			{
				dataReader.Dispose();
			}
			return list;
		}

		/// <summary>
		/// Reads sub-function names for every locale in one query. GetSubFuncList uses it to fill
		/// each LocaleValue.
		/// </summary>
		private DataSet GetSubFuncLang()
		{
			string cmdText = "Select FSubFuncID,FName,FLocaleID From T_META_CONSOLESUBFUNC_L";
			return DBUtils.ExecuteDataSet(base.Context, cmdText);
		}

		/// <summary>
		/// Returns true as soon as one row shows the form linked to a menu function; the loop stops
		/// at the first row.
		/// </summary>
		internal bool GetFormPublishStatus(string formID)
		{
			bool result = false;
			string cmdText = "\r\n                    select FObjectID from T_META_FUNCDETAIL t1\r\n                    Inner Join T_META_MENUFUNC t2 ON t1.FID = t2.FFUNCID\r\n                    Where FObjectID=@FObjectID\r\n                    ";
			List<SqlParam> list = new List<SqlParam>();
			list.Add(new SqlParam("@FObjectID", DbType.AnsiString, formID));
			IDataReader dataReader = DBUtils.ExecuteReader(base.Context, cmdText, list);
			try
			{
				while (dataReader.Read())
				{
					result = true;
					break;
				}
			}
			finally
			{
				dataReader.Close();
			}
			return result;
		}

		/// <summary>
		/// Returns console sub-functions in FSeq order with names in every available locale.
		/// </summary>
		internal List<ConsoleSubFunc> GetSubFuncList()
		{
			List<ConsoleSubFunc> list = new List<ConsoleSubFunc>();
			List<SqlParam> sqlParams = new List<SqlParam>();
			string sql = " Select *\r\n                    From T_META_CONSOLESUBFUNC";
			// Users other than the administrator do not receive the three organization-related
			// sub-functions listed here.
			if (base.Context.UserId != FormConst.AdministratorID)
			{
				sql += string.Format(" where FSubFuncID not in ('{0}','{1}','{2}') ", FormConst.SubFunc_Organization, FormConst.SubFunc_OrgRelation, FormConst.SubFunc_OrgFastOpen);
			}
			sql += " Order By FSeq ";
			DataTable dataTable = GetSubFuncLang().Tables[0];
			// Groups the language rows by sub-function id, so each sub-function fills its
			// LocaleValue without scanning the whole table again.
			Dictionary<string, List<DataRow>> langRowsBySubFunc = new Dictionary<string, List<DataRow>>();
			foreach (DataRow dataRow in dataTable.Rows)
			{
				string subFuncId = ObjectUtils.Object2String(dataRow["FSubFuncID"]);
				if (langRowsBySubFunc.ContainsKey(subFuncId))
				{
					langRowsBySubFunc[subFuncId].Add(dataRow);
				}
				else
				{
					langRowsBySubFunc.Add(subFuncId, new List<DataRow>
					{
						dataRow
					});
				}
			}
			using (IDataReader dataReader = DBUtils.ExecuteReader(base.Context, sql, sqlParams))
			{
				try
				{
					while (dataReader.Read())
					{
						ConsoleSubFunc consoleSubFunc = new ConsoleSubFunc();
						consoleSubFunc.SubFuncID = DBReaderUtils.GetString(dataReader, "FSubFuncID");
						consoleSubFunc.SubSystemID = DBReaderUtils.GetString(dataReader, "FSubSystemID");
						consoleSubFunc.Number = DBReaderUtils.GetString(dataReader, "FNumber");
						consoleSubFunc.Seq = DBReaderUtils.GetInt(dataReader, "FSeq");
						// Sub-functions that have no language rows are left out of the result
						// entirely.
						if (langRowsBySubFunc.ContainsKey(consoleSubFunc.SubFuncID))
						{
							List<DataRow> langRows = langRowsBySubFunc[consoleSubFunc.SubFuncID];
							consoleSubFunc.Name = new LocaleValue();
							foreach (DataRow langRow in langRows)
							{
								int localeId = Convert.ToInt32(langRow["FLocaleId"]);
								// Each locale row sets one entry. For example, rows for locales
								// 2052 and 1033 give a Name with two entries.
								consoleSubFunc.Name[localeId] = Convert.ToString(langRow["FName"]);
							}
							list.Add(consoleSubFunc);
						}
					}
				}
				finally
				{
					dataReader.Dispose();
				}
				dataTable = null;
				return list;
			}
		}

		/// <summary>
		/// Same as the two-argument overload with no ISV, so no developer code prefix is applied.
		/// </summary>
		public FormMetadata CreateFormTemplate(int modelTypeID)
		{
			return this.CreateFormTemplate(modelTypeID, null);
		}

		/// <summary>
		/// Returns null when modelTypeID has no domain model. Otherwise it builds a design-time
		/// FormMetadata with a "_Bill" form element and an "FBillHead" entity. It also builds a
		/// layout holding the form appearance and an entity appearance bound to that entity.
		/// </summary>
		public FormMetadata CreateFormTemplate(int modelTypeID, ISV isv)
		{
			DomainModelReader domainModelReader = new DomainModelReader(base.Context);
			DomainModel domainModel = domainModelReader.GetDomainModel(modelTypeID);
			if (domainModel == null)
			{
				return null;
			}
			FormMetadata formMetadata = new FormMetadata();
			BusinessInfo businessInfo = formMetadata.BusinessInfo;
			businessInfo.IsRuntime = false;
			ElementType elementType = domainModel.GetElementType(modelTypeID);
			// The form element takes its view and model classes, event proxies and controller from
			// the domain model, and takes the model type as its element type.
			Kingdee.BOS.Core.Metadata.FormElement.Form form = (Kingdee.BOS.Core.Metadata.FormElement.Form)elementType.CreateElement("_Bill");
			PropertyUtil.SetBusinessDefaultValue(form, elementType, base.Context.UserLocale.LCID);
			form.ViewClass = domainModel.ViewClass;
			form.ViewEventProxy = domainModel.ViewEventProxy;
			form.ModelClass = domainModel.ModelClass;
			form.ModelEventProxy = domainModel.ModelEventProxy;
			form.Controller = domainModel.Controller;
			((AbstractElement)form).ElementType = modelTypeID;
			businessInfo.Add(form);
			// Element type 34 of the domain model is used to create the head entity.
			ElementType entityType = domainModel.GetElementType(34);
			Kingdee.BOS.Core.Metadata.EntityElement.Entity entity = (Kingdee.BOS.Core.Metadata.EntityElement.Entity)entityType.CreateElement("FBillHead");
			// For element types 100 and 400 the entity gets a generated physical table name and
			// entry name. Other types get only a random entry name.
			if (elementType.Id == 100 || elementType.Id == 400)
			{
				SequenceReader sequenceReader = new SequenceReader(base.Context);
				// The starting number comes from the "t_BOS_CustTable" sequence. The loop below
				// can move past it if that table name already exists.
				int seq = sequenceReader.GetSequence("t_BOS_CustTable", 1).First<int>();
				string devCodePrefix = "";
				// A non-null ISV whose id differs from the built-in value checked here adds its
				// DevCode as a prefix. For example, DevCode "ABC" with seq 17 gives "ABC_t_Cust17"
				// and "ABC_Cust17".
				if (isv != null && !"Kingdee".Equals(isv.Id))
				{
					devCodePrefix = string.Format("{0}_", isv.DevCode);
				}
				string tableName = string.Empty;
				string entryName = string.Empty;
				bool tableExists = true;
				// Tries increasing numbers until no table with that name exists. For example, if
				// t_Cust17 exists and t_Cust18 does not, t_Cust18 is used. seq is incremented
				// after the check, so the chosen names are the ones built in the last pass.
				while (tableExists)
				{
					tableName = string.Format("{0}t_Cust{1}", devCodePrefix, seq);
					entryName = string.Format("{0}Cust{1}", devCodePrefix, seq);
					tableExists = DBUtils.IsExistTable(base.Context, tableName);
					seq++;
				}
				entity.TableName = tableName;
				entity.EntryName = entryName;
			}
			else
			{
				// The entry name is "K" followed by the hex string from GuidTo16String.
				entity.EntryName = "K" + MetadataXmlReader.GuidTo16String();
			}
			PropertyUtil.SetBusinessDefaultValue(entity, entityType, base.Context.UserLocale.LCID);
			businessInfo.Add(entity);
			ElementProperty elementProperty = elementType.GetProperty("LayoutKey");
			// If the element type has no LayoutKey property, "_Default" is used as the layout key.
			string layoutKey = (elementProperty == null) ? "_Default" : elementProperty.DefaultValue;
			LayoutInfo layoutInfo = new LayoutInfo(layoutKey);
			layoutInfo.IsRuntime = false;
			Appearance appearance = elementType.CreateAppearance("_Bill");
			PropertyUtil.SetAppearenceDefaultValue(appearance, elementType, base.Context.UserLocale.LCID);
			((AbstractElement)appearance).ElementType = modelTypeID;
			layoutInfo.Caption = (string)appearance.Caption;
			layoutInfo.Add(appearance);
			// Copies the width and height set for the user's locale to every other language in
			// use, so the layout has a size in each language.
			foreach (int current in base.Context.UseLanguageIds)
			{
				if (current != base.Context.UserLocale.LCID)
				{
					appearance.Width[current] = appearance.Width[base.Context.UserLocale.LCID];
					appearance.Height[current] = appearance.Height[base.Context.UserLocale.LCID];
				}
			}
			formMetadata.AddLayoutInfo(layoutInfo);
			Appearance entityAppearance = entityType.CreateAppearance("FBillHead");
			PropertyUtil.SetAppearenceDefaultValue(entityAppearance, entityType, base.Context.UserLocale.LCID);
			((EntityAppearance)entityAppearance).Entity = (Kingdee.BOS.Core.Metadata.EntityElement.Entity)businessInfo.GetElement("FBillHead");
			layoutInfo.Add(entityAppearance);
			return formMetadata;
		}

		/// <summary>
		/// Multiplies (byte + 1) over the 16 bytes of a new GUID as a long, which wraps on overflow
		/// in C#'s default unchecked context. It subtracts the current tick count and formats the
		/// result as lowercase hex. A negative difference prints as its 16-digit two's-complement
		/// form.
		/// </summary>
		public static string GuidTo16String()
		{
			long product = 1L;
			Guid guid = Guid.NewGuid();
			byte[] bytes = guid.ToByteArray();
			for (int i = 0; i < bytes.Length; i++)
			{
				product *= (long)(bytes[i] + 1);
			}
			return string.Format("{0:x}", product - DateTime.Now.Ticks);
		}

		/// <summary>
		/// Returns an empty BarDataManager when no template row exists. Otherwise it deserializes
		/// the template XML with a binder for the element type's domain model. It then applies each
		/// locale's resource XML to the bar items' localizable properties.
		/// </summary>
		internal BarDataManager GetMenuTemplates(int elementTypeID)
		{
			string xml = string.Empty;
			IDataReader barItemTemplates = BarUtils.GetBarItemTemplates(elementTypeID, base.Context);
			try
			{
				if (barItemTemplates.Read())
				{
					xml = DBReaderUtils.GetString(barItemTemplates, "FXml");
				}
				else
				{
					// Returning inside try still runs the finally block, which disposes the
					// reader.
					return new BarDataManager();
				}
				barItemTemplates.Close();
			}
			finally
			{
				barItemTemplates.Dispose();
			}
			DomainModelReader domainModelReader = new DomainModelReader(base.Context);
			DomainModel domainModel = domainModelReader.GetDomainModel(elementTypeID);
			DcxmlSerializer dcxmlSerializer = new DcxmlSerializer(new DomainModleDcxmlBinder(domainModel));
			BarDataManager barDataManager = (BarDataManager)dcxmlSerializer.DeserializeFromString(xml, null);
			IDataReader barItemTemplatesLang = BarUtils.GetBarItemTemplatesLang(elementTypeID, base.Context);
			IDataReader dataReader = barItemTemplatesLang;
			BarDataManager result;
			try
			{
				while (dataReader.Read())
				{
					int localeId = DBReaderUtils.GetInt(dataReader, "FLocaleId");
					xml = DBReaderUtils.GetString(dataReader, "FXml");
					// Locale rows with empty XML are skipped, so that locale keeps whatever text
					// the template XML gave.
					if (!StringUtils.IsEmpty(xml))
					{
						Resource.ResourceData resourceData = (Resource.ResourceData)dcxmlSerializer.DeserializeFromString(xml, null);
						Convert.ToString(dataReader["FMenuID"]);
						MetadataXmlReader.LoadBarResource(barDataManager, resourceData, domainModel, localeId);
					}
				}
			}
			finally
			{
				dataReader.Dispose();
			}
			result = barDataManager;
			return result;
		}

		/// <summary>
		/// Applies one locale's resources to every bar item, using the bar's Id as the first part
		/// of each resource key.
		/// </summary>
		public static void LoadBarResource(BarDataManager bar, Resource.ResourceData resource, DomainModel domainModel, int localeId)
		{
			List<BarItem> list = bar.BarItems;
			using (List<BarItem>.Enumerator enumerator = list.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					AbstractElement el = enumerator.Current;
					MetadataXmlReader.LoadResItem(bar.Id, resource, el, domainModel, localeId);
				}
			}
		}

		/// <summary>
		/// Uses appearance properties for Appearance elements and business properties for all other
		/// elements. It then sets the given locale's entry of each localizable property from the
		/// resource value stored under the key built by GetResKey.
		/// </summary>
		private static void LoadResItem(string typeId, Resource.ResourceData resource, AbstractElement el, DomainModel domainModel, int localeId)
		{
			ElementType elementType = domainModel.GetElementType(el.ElementType);
			List<ElementProperty> list = null;
			if (el is Appearance)
			{
				list = elementType.GetAppearancePropertys();
			}
			else
			{
				list = elementType.GetBusinessPropertys();
			}
			foreach (ElementProperty current in list)
			{
				if (current.IsLocalizable)
				{
					LocaleValue localeValue = (LocaleValue)PropertyUtil.GetPropertyValue(el, current.PropertyName);
					string resKey = MetadataXmlReader.GetResKey(typeId, el, current.PropertyName);
					localeValue[localeId] = resource.GetResourceValue(resKey);
				}
			}
		}

		/// <summary>
		/// Builds the resource key "typeId.elementKey.propertyName"; for example "tb1", "save" and
		/// "Caption" give "tb1.save.Caption".
		/// </summary>
		private static string GetResKey(string typeId, AbstractElement el, string propertyName)
		{
			return string.Format("{0}.{1}.{2}", typeId, el.Key, propertyName);
		}

		/// <summary>
		/// Inverse of LoadResItem. It walks the same properties and adds one ResItem per
		/// localizable property, holding that locale's value under the same key.
		/// </summary>
		private static void AddResItem(string typeId, Resource.ResourceData resource, AbstractElement el, DomainModel domainModel, int localeId)
		{
			ElementType elementType = domainModel.GetElementType(el.ElementType);
			List<ElementProperty> list = null;
			if (el is Appearance)
			{
				list = elementType.GetAppearancePropertys();
			}
			else
			{
				list = elementType.GetBusinessPropertys();
			}
			foreach (ElementProperty current in list)
			{
				if (current.IsLocalizable)
				{
					LocaleValue localeValue = (LocaleValue)PropertyUtil.GetPropertyValue(el, current.PropertyName);
					Resource.ResItem resItem = new Resource.ResItem();
					resItem.Name = MetadataXmlReader.GetResKey(typeId, el, current.PropertyName);
					resItem.Value = localeValue[localeId];
					resource.AddItem(resItem);
				}
			}
		}

		/// <summary>
		/// With the cache switched off, or when runtime is false, metadata is loaded fresh on every
		/// call and is not cached. Otherwise it comes from LoadFromCache, and embedded referenced
		/// objects are loaded on that shared instance only once.
		/// </summary>
		internal AbstractBusinessMetadata Load(string id, bool runtime = true, bool loadEmbedRefObject = true, bool getBaseObject = false, int modeltypeId = 0, bool isLoadSubObject = false)
		{
			AbstractBusinessMetadata abstractBusinessMetadata = null;
			MetaDataLoadService metaDataLoadService = null;
			AbstractBusinessMetadata result;
			if (Switches.DisableCache.Enabled || !runtime)
			{
				metaDataLoadService = new MetaDataLoadService(base.Context, id, false, getBaseObject, modeltypeId, null, isLoadSubObject);
				// The empty string passed to Load here means no layout view, matching the null
				// layout argument given to the service.
				abstractBusinessMetadata = metaDataLoadService.Load("");
				if (loadEmbedRefObject)
				{
					this.LoadEmbedRefObject(id, null, runtime, getBaseObject, modeltypeId, isLoadSubObject, abstractBusinessMetadata, metaDataLoadService);
				}
				result = abstractBusinessMetadata;
			}
			else
			{
				abstractBusinessMetadata = this.LoadFromCache(id, getBaseObject, modeltypeId);
				// Returns at once when embedded objects were not requested or are already loaded
				// on this instance.
				if (!loadEmbedRefObject || abstractBusinessMetadata.EmbedRefObjectLoaded)
				{
					result = abstractBusinessMetadata;
				}
				else
				{
					abstractBusinessMetadata.GetHashCode();
					// For this id, embedded objects are not loaded; the code only asks for the
					// dynamic object type before returning.
					if (id == "BOS_BillGlobalParameter")
					{
						FormMetadata formMetadata = abstractBusinessMetadata as FormMetadata;
						formMetadata.BusinessInfo.GetDynamicObjectType();
						result = abstractBusinessMetadata;
					}
					else if (MetadataProviderFactory.FromProvider(id))
					{
						// Provider-supplied metadata is locked on its own instance.
						// LoadEmbedRefObject checks the loaded flag again inside the lock.
						lock (abstractBusinessMetadata)
						{
							this.LoadEmbedRefObject(id, null, runtime, getBaseObject, modeltypeId, isLoadSubObject, abstractBusinessMetadata, metaDataLoadService);
						}
						result = abstractBusinessMetadata;
					}
					else
					{
						AbstractBusinessMetadata abstractBusinessMetadata2 = abstractBusinessMetadata;
						// Double-checked: test the flag, lock the shared instance, then test
						// again. Concurrent callers holding the same cached object therefore load
						// its embedded objects once.
						if (!abstractBusinessMetadata.EmbedRefObjectLoaded)
						{
							bool lockTaken = false;
							try
							{
								Monitor.Enter(abstractBusinessMetadata2, ref lockTaken);
								if (!abstractBusinessMetadata.EmbedRefObjectLoaded)
								{
									this.LoadEmbedRefObject(id, null, runtime, getBaseObject, modeltypeId, isLoadSubObject, abstractBusinessMetadata, metaDataLoadService);
								}
							}
							finally
							{
								if (lockTaken)
								{
									Monitor.Exit(abstractBusinessMetadata2);
								}
							}
						}
						if (abstractBusinessMetadata is FormMetadata)
						{
							FormMetadata formMetadata2 = abstractBusinessMetadata as FormMetadata;
							// For forms of model type 400 or 100, the sequence table for the
							// form's dynamic object type is auto-created on each call that reaches
							// this point.
							if (((AbstractBusinessMetadata)formMetadata2).ModelTypeId == 400 || ((AbstractBusinessMetadata)formMetadata2).ModelTypeId == 100)
							{
								SequenceReader sequenceReader = new SequenceReader(base.Context);
								sequenceReader.AutoCreateSequenceTable(formMetadata2.BusinessInfo.GetDynamicObjectType());
							}
						}
						result = abstractBusinessMetadata;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Builds metadata from the XML passed in rather than from stored data. Embedded objects
		/// are loaded with runtime false, and nothing is cached.
		/// </summary>
		internal AbstractBusinessMetadata PreLoad(string id, string xml, bool loadEmbedRefObject = true, bool getBaseObject = false, int modeltypeId = 0, bool isLoadSubObject = false)
		{
			MetaDataLoadService metaDataLoadService = new MetaDataLoadService(base.Context, id, false, getBaseObject, modeltypeId, null, isLoadSubObject);
			AbstractBusinessMetadata abstractBusinessMetadata = metaDataLoadService.PreLoad(xml);
			if (loadEmbedRefObject)
			{
				this.LoadEmbedRefObject(id, null, false, getBaseObject, modeltypeId, isLoadSubObject, abstractBusinessMetadata, metaDataLoadService);
			}
			return abstractBusinessMetadata;
		}

		/// <summary>
		/// Falls back to the single-id Load when the layout view does not exist. Otherwise it
		/// follows the same fresh-or-cached split, with the layout view id as the load and cache
		/// key.
		/// </summary>
		internal AbstractBusinessMetadata Load(string id, string layoutViewId, bool runtime = true, bool loadEmbedRefObject = true, bool getBaseObject = false, int modeltypeId = 0, bool isLoadSubObject = false)
		{
			AbstractBusinessMetadata result;
			if (!FormDBUtils.IsExistLayoutView(base.Context, layoutViewId))
			{
				result = this.Load(id, runtime, loadEmbedRefObject, getBaseObject, modeltypeId, isLoadSubObject);
			}
			else
			{
				AbstractBusinessMetadata abstractBusinessMetadata = null;
				MetaDataLoadService metaDataLoadService = null;
				if (Switches.DisableCache.Enabled || !runtime)
				{
					metaDataLoadService = new MetaDataLoadService(base.Context, id, false, getBaseObject, modeltypeId, layoutViewId, isLoadSubObject);
					abstractBusinessMetadata = metaDataLoadService.Load(layoutViewId);
					if (loadEmbedRefObject)
					{
						metaDataLoadService = this.LoadEmbedRefObject(id, layoutViewId, runtime, getBaseObject, modeltypeId, isLoadSubObject, abstractBusinessMetadata, metaDataLoadService);
					}
					result = abstractBusinessMetadata;
				}
				else
				{
					abstractBusinessMetadata = this.LoadFromCache(id, layoutViewId, getBaseObject, modeltypeId);
					if (!loadEmbedRefObject || abstractBusinessMetadata.EmbedRefObjectLoaded)
					{
						result = abstractBusinessMetadata;
					}
					else
					{
						abstractBusinessMetadata.GetHashCode();
						if (StringUtils.EqualsIgnoreCase(id, "BOS_BillGlobalParameter"))
						{
							FormMetadata formMetadata = abstractBusinessMetadata as FormMetadata;
							formMetadata.BusinessInfo.GetDynamicObjectType();
							result = abstractBusinessMetadata;
						}
						else
						{
							// This path locks on the static lk, not on the metadata instance.
							// Embedded loads for layout views therefore run one at a time across
							// all forms.
							if (!abstractBusinessMetadata.EmbedRefObjectLoaded)
							{
								bool lockTaken = false;
								object syncRoot = MetadataXmlReader.lk;
								try
								{
									Monitor.Enter(syncRoot, ref lockTaken);
									if (!abstractBusinessMetadata.EmbedRefObjectLoaded)
									{
										metaDataLoadService = this.LoadEmbedRefObject(id, layoutViewId, runtime, getBaseObject, modeltypeId, isLoadSubObject, abstractBusinessMetadata, metaDataLoadService);
									}
								}
								finally
								{
									if (lockTaken)
									{
										Monitor.Exit(syncRoot);
									}
								}
							}
							result = abstractBusinessMetadata;
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Does nothing if the flag is already set. It reuses the caller's service or creates one
		/// with the runtime flag. The flag is set only after LoadEmbedRefObject returns, so a load
		/// that throws leaves it false and the next call retries.
		/// </summary>
		private MetaDataLoadService LoadEmbedRefObject(string id, string layoutViewId, bool runtime, bool getBaseObject, int modeltypeId, bool isLoadSubObject, AbstractBusinessMetadata meta, MetaDataLoadService loadService)
		{
			if (!meta.EmbedRefObjectLoaded)
			{
				if (loadService == null)
				{
					loadService = new MetaDataLoadService(base.Context, id, runtime, getBaseObject, modeltypeId, layoutViewId, isLoadSubObject);
				}
				loadService.LoadEmbedRefObject(meta);
				meta.EmbedRefObjectLoaded = true;
			}
			return loadService;
		}

		/// <summary>
		/// System ids are served first from the static dictionary. Otherwise the current version is
		/// looked up, and a cache-manager entry under the model-type cache key is reused only if
		/// its MainVersion matches that version, ignoring case. On a miss, the metadata is loaded
		/// from its provider or from MetaDataLoadService, then stored in the caches.
		/// </summary>
		private AbstractBusinessMetadata LoadFromCache(string id, bool bGetBaseObject = false, int modelTypeId = 0)
		{
			string modelTypeCacheKey = FormDBUtils.GetModelTypeCacheKey(id, modelTypeId);
			AbstractBusinessMetadata result;
			if (MetadataXmlReader._systemMetaData.ContainsKey(id) && MetadataXmlReader._systemMetaDataCache.TryGetValue(id, out result))
			{
				return result;
			}
			else
			{
				AbstractBusinessMetadata abstractBusinessMetadata = null;
				IKCacheManager metadataCacheManager = KCacheManagerFactory.Instance.GetMetadataCacheManager(base.Context);
				// The version is fetched before the cache lookup and is reused after a reload for
				// the comparison at the end.
				string formMetaDataVerion = this.GetFormMetaDataVerion(id, modelTypeId);
				if (metadataCacheManager != null)
				{
					try
					{
						// Any exception while reading the cache is treated as a miss.
						abstractBusinessMetadata = (metadataCacheManager.Get(modelTypeCacheKey) as AbstractBusinessMetadata);
					}
					catch
					{
						abstractBusinessMetadata = null;
					}
					if (abstractBusinessMetadata != null && !StringUtils.EqualsIgnoreCase(abstractBusinessMetadata.MainVersion, formMetaDataVerion))
					{
						abstractBusinessMetadata = null;
					}
				}
				if (abstractBusinessMetadata == null)
				{
					if (MetadataProviderFactory.FromProvider(id))
					{
						IMetadataProvider providerById = MetadataProviderFactory.Instance.GetProviderById(id);
						abstractBusinessMetadata = providerById.GetFormMetadata(base.Context, id, bGetBaseObject);
					}
					else
					{
						MetaDataLoadService metaDataLoadService = new MetaDataLoadService(base.Context, id, true, bGetBaseObject, modelTypeId, null, false);
						abstractBusinessMetadata = metaDataLoadService.Load("");
					}
					// System ids are also stored in the static dictionary, under lk, so later
					// calls return before any version lookup.
					if (MetadataXmlReader._systemMetaData.ContainsKey(id))
					{
						bool lockTaken = false;
						object syncRoot = MetadataXmlReader.lk;
						try
						{
							Monitor.Enter(syncRoot, ref lockTaken);
							MetadataXmlReader._systemMetaDataCache[id] = abstractBusinessMetadata;
						}
						finally
						{
							if (lockTaken)
							{
								Monitor.Exit(syncRoot);
							}
						}
					}
					if (metadataCacheManager != null)
					{
						// Model types 100 and 500 expire after 20 minutes; every other type
						// expires after one hour.
						if (abstractBusinessMetadata.ModelTypeId == 100 || abstractBusinessMetadata.ModelTypeId == 500)
						{
							metadataCacheManager.Put(modelTypeCacheKey, abstractBusinessMetadata, TimeSpan.FromMinutes(20.0), null);
						}
						else
						{
							metadataCacheManager.Put(modelTypeCacheKey, abstractBusinessMetadata, TimeSpan.FromHours(1.0), null);
						}
						// If the freshly loaded MainVersion differs, compared case-sensitively,
						// the version cache is updated to it, so the next lookup matches the entry
						// just cached.
						if (!string.Equals(abstractBusinessMetadata.MainVersion, formMetaDataVerion))
						{
							MetaVersionAsyncCache metaVersionAsyncCache = new MetaVersionAsyncCache();
							metaVersionAsyncCache.UpdateMetaVersion(base.Context, id, modelTypeId, abstractBusinessMetadata.MainVersion);
						}
					}
				}
				result = abstractBusinessMetadata;
			}
			return result;
		}

		/// <summary>
		/// Cache entries here are keyed by layoutViewId alone. A cached entry is kept only if its
		/// MainVersion equals both the form's version and the layout view's version. On a miss, the
		/// metadata is reloaded with the layout view, cached for 20 minutes, and its version
		/// recorded under (layoutViewId, modelTypeId).
		/// </summary>
		private AbstractBusinessMetadata LoadFromCache(string id, string layoutViewId, bool bGetBaseObject = false, int modelTypeId = 0)
		{
			AbstractBusinessMetadata result;
			if (MetadataXmlReader._systemMetaData.ContainsKey(layoutViewId) && MetadataXmlReader._systemMetaDataCache.TryGetValue(layoutViewId, out result))
			{
				return result;
			}
			else
			{
				AbstractBusinessMetadata abstractBusinessMetadata = null;
				IKCacheManager metadataCacheManager = KCacheManagerFactory.Instance.GetMetadataCacheManager(base.Context);
				if (metadataCacheManager != null)
				{
					try
					{
						abstractBusinessMetadata = (metadataCacheManager.Get(layoutViewId) as AbstractBusinessMetadata);
					}
					catch
					{
						abstractBusinessMetadata = null;
					}
					if (abstractBusinessMetadata != null)
					{
						// The versions are checked only when an entry was found. For example, a
						// cached "A" with form version "A" and layout version "B" is discarded and
						// reloaded.
						string formMetaDataVerion = this.GetFormMetaDataVerion(id, modelTypeId);
						string layoutViewVison = this.GetLayoutViewVison(layoutViewId, modelTypeId);
						if (!StringUtils.EqualsIgnoreCase(abstractBusinessMetadata.MainVersion, formMetaDataVerion) || !StringUtils.EqualsIgnoreCase(abstractBusinessMetadata.MainVersion, layoutViewVison))
						{
							abstractBusinessMetadata = null;
						}
					}
				}
				if (abstractBusinessMetadata == null)
				{
					MetaDataLoadService metaDataLoadService = new MetaDataLoadService(base.Context, id, true, bGetBaseObject, modelTypeId, layoutViewId, false);
					AbstractBusinessMetadata abstractBusinessMetadata2 = metaDataLoadService.Load(layoutViewId);
					if (MetadataXmlReader._systemMetaData.ContainsKey(layoutViewId))
					{
						bool lockTaken = false;
						object syncRoot = MetadataXmlReader.lk;
						try
						{
							Monitor.Enter(syncRoot, ref lockTaken);
							MetadataXmlReader._systemMetaDataCache[layoutViewId] = abstractBusinessMetadata2;
						}
						finally
						{
							if (lockTaken)
							{
								Monitor.Exit(syncRoot);
							}
						}
					}
					if (metadataCacheManager != null)
					{
						metadataCacheManager.Put(layoutViewId, abstractBusinessMetadata2, new TimeSpan(0, 20, 0), null);
						MetaVersionAsyncCache metaVersionAsyncCache = new MetaVersionAsyncCache();
						// Unlike the form overload, the version cache is written on every reload,
						// whether or not the version changed.
						metaVersionAsyncCache.UpdateMetaVersion(base.Context, layoutViewId, modelTypeId, abstractBusinessMetadata2.MainVersion);
					}
					result = abstractBusinessMetadata2;
				}
				else
				{
					result = abstractBusinessMetadata;
				}
			}
			return result;
		}
	}
}
