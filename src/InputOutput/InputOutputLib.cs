/*
 * Implements IInOutDataService for data migration and export. Migration import, temp-table
 * loading, custom upgrade and temp-table cleanup are each handed to a new InOutDataService; three
 * of them log any exception as DataMigration_Error and then rethrow it. Each export job is a row
 * in T_BAS_EXPORTRECORD that moves through one-letter status codes. JoinToExportQueue saves the
 * row as Waiting and registers its id in the ExcelUtils queue. WaitToExport polls until the
 * parallel limit and the job's queue position let it run, then marks it Running.
 * UpdateExportSuccess, UpdateExportError and UpdateExportBreak remove the job from the queue and
 * write its final status. The template and import-data methods set the instance fields
 * isForImport, langs and currentLang before building and filling a DataSet.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Net;
using System.Threading;
using Kingdee.BOS.App;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Util;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Objects;
using Kingdee.BOS.Core.InputOutput;
using Kingdee.BOS.Core.Log;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Core.Permission.Objects;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Core.Interaction;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Core.BusinessFlow;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.Const;
using Kingdee.BOS.Core.Objects.Export;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Core.Cvp.Mk;
using Kingdee.BOS.Core.Attachment;
using Kingdee.BOS.KDThread;

namespace Kingdee.BOS.App.Core.InputOutput
{
	public partial class InputOutputLib : IInOutDataService
	{
		/// <summary>
		/// Status codes stored in FOPERATIONSTATUS. Rows in Waiting ("A") or Running ("B") count as
		/// live jobs in the sweep at the start of WaitToExport.
		/// </summary>
		private const string Waiting = "A";
		private const string Running = "B";
		private const string Completed = "C";
		/// <summary>
		/// Written both by the stale-row sweep in WaitToExport and by UpdateExportBreak.
		/// </summary>
		private const string Break = "D";
		private const string Error = "E";
		private const string splitCol = "Split";

		private Dictionary<string, List<string>> _noViewFieldList;
		private LayoutInfo _layOutInfo;
		/// <summary>
		/// langs, currentLang and isForImport are set by the public export and import entry points
		/// before they call the DataSet builders.
		/// </summary>
		private List<LanguageInfo> langs;
		private int currentLang;
		private bool isForImport;
		private BusinessInfo _businessInfo;
		private List<CvpMkSchemeInfo> _mkScheme;
		private Context _cxt;
		private bool _isUploadLog;
		private OrgField _mainOrgField;
		private NumberAndIDMap _orgMap;
		private DynamicObject[] _allowDefineOrgList;

		#region 与数据迁移工具交互所需要的接口函数
		/// <summary>
		/// Unlike the sibling migration methods, this one delegates without catching or logging.
		/// </summary>
		public IOperationResult ImportData(ExtendedDataEntitySet dataEntitySet, BusinessInfo businessInfo, Context ctx, string operationNumber, OperateOption option)
		{
			InOutDataService inOutDataService = new InOutDataService();
			return inOutDataService.ImportData(dataEntitySet, businessInfo, ctx, operationNumber, option);
		}

		public FormMetadata BuildTempTable(Context ctx, DynamicObject[] entityDatas, FormMetadata meta, int pageCount = 1, int pageIndex = 0)
		{
			// A failed page is logged with the form's Name as the object type and the page index
			// as pkValue, so a failure can be traced to one page of the migration.
			try
			{
				InOutDataService inOutDataService = new InOutDataService();
				return inOutDataService.ImportDataToTempTable(ctx, entityDatas, meta, pageCount, pageIndex);
			}
			catch (Exception e)
			{
				//记录日志，主要是报错信息,以便查问题
				ILogService lservice = ServiceFactory.GetService<ILogService>(ctx);
				LogObject logObject = new LogObject();
				// Message and stack trace are joined with no separator, so the whole exception
				// detail fits in the single Description field.
				logObject.Description = e.Message + e.StackTrace;
				logObject.Environment = OperatingEnvironment.Service;
				logObject.ObjectTypeId = meta.Name;
				logObject.OperateName = "DataMigration_Error";
				logObject.pkValue = pageIndex.ToString();
				lservice.WriteLog(ctx, logObject);
				// A bare throw rethrows the original exception with its stack trace unchanged, so
				// the caller still sees the failure after it is logged.
				throw;
			}
		}

		public IOperationResult ImportDataFromTempTable(Context ctx, ImportDataFromTempTableEventArg e)
		{
			try
			{
				InOutDataService inOutDataService = new InOutDataService();
				return inOutDataService.ImportDataFromTempTable(ctx, e);
			}
			catch (Exception ex)
			{
				//记录日志，主要是报错信息,以便查问题
				ILogService lservice = ServiceFactory.GetService<ILogService>(ctx);
				LogObject logObject = new LogObject();
				logObject.Description = ex.Message + ex.StackTrace;
				logObject.Environment = OperatingEnvironment.Service;
				// The object type here comes from the form Id in the event argument's metadata,
				// not from the form Name as in BuildTempTable.
				logObject.ObjectTypeId = e.Meta.GetForm().Id;
				logObject.OperateName = "DataMigration_Error";
				logObject.pkValue = e.PageIndex.ToString();
				lservice.WriteLog(ctx, logObject);
				throw;
			}
		}

		public IOperationResult CustomUpgradeData(Context ctx, Context source, string plugName, Dictionary<string, object> globalVariable)
		{
			try
			{
				InOutDataService inOutDataService = new InOutDataService();
				return inOutDataService.CustomUpgradeData(ctx, source, plugName, globalVariable);
			}
			catch (Exception e)
			{
				//记录日志，主要是报错信息,以便查问题
				ILogService lservice = ServiceFactory.GetService<ILogService>(ctx);
				LogObject logObject = new LogObject();
				logObject.Description = e.Message + e.StackTrace;
				logObject.Environment = OperatingEnvironment.Service;
				// No page index applies to an upgrade plug-in, so only the plug-in name identifies
				// the entry and pkValue is left unset.
				logObject.ObjectTypeId = plugName;
				logObject.OperateName = "DataMigration_Error";
				lservice.WriteLog(ctx, logObject);
				throw;
			}
		}

		/// <summary>
		/// 使用K3Cloud4.2引擎读取返 回一个DataSet数据集
		/// </summary>
		/// <param name="ctx">控制上下文</param>
		/// <param name="commandText">SQL语句</param>
		/// <param name="param">SQL参数</param>
		/// <returns>查询结果数据集</returns>
		public DataSet LoadDataSet(Context ctx, string commandText, IDictionary<string, Object> param)
		{
			// Each dictionary entry becomes a SqlParam whose type GetDBType infers from the
			// runtime value. For example, {"@Id": 5} gives an Int32 parameter, and a null value
			// gives a String parameter.
			List<SqlParam> tParam = new List<SqlParam>();
			if (param != null)
				foreach (var item in param)
				{
					tParam.Add(new SqlParam(item.Key, GetDBType(item.Value), item.Value));
				}
			
			// A null dictionary runs the command with no parameters. An empty dictionary takes the
			// other branch and passes an empty list.
			if (param == null)
				return DBUtils.ExecuteDataSet(ctx, commandText);
			else
				return DBUtils.ExecuteDataSet(ctx, commandText, tParam);
		}

		/// <summary>
		/// 获取一个基础资料分录最大顺序号
		/// </summary>
		/// <param name="ctx">控制上下文</param>
		/// <param name="categoryNumber">基础资料分类编码</param>
		/// <returns>分录最大顺序号</returns>
		public int GetMaxASSISTANTDATASeq(Context ctx, string categoryNumber)
		{
			// Descending order with top 1 returns the largest FSEQ among the entry rows of the
			// category whose FNumber matches.
			string sql = @"select top 1 t1.FSEQ from T_BAS_ASSISTANTDATAENTRY t1
inner join T_BAS_ASSISTANTDATA t2 on t1.FID=t2.FID 
where t2.FNumber=@FNumber order by t1.FSEQ DESC";

			List<SqlParam> tParam = new List<SqlParam>();
			tParam.Add(new SqlParam("@FNumber", KDDbType.String, categoryNumber));

			return DBUtils.ExecuteScalar<int>(ctx, sql, 0, tParam.ToArray());
		}

		/// <summary>
		/// 加载带默认值的单据模板
		/// </summary>
		/// <param name="ctx">上下文</param>
		/// <param name="formId">表单ID</param>
		/// <returns>单据模板</returns>
		public DynamicObject LoadTemplateWithDefault(Context ctx, string formId)
		{
			var metaService = ServiceFactory.GetService<IMetaDataService>(ctx);
			// Returns null when nothing loads or the result is not FormMetadata, so callers must
			// check for null.
			var metadata = metaService.Load(ctx, formId, true) as FormMetadata;
			if (metadata == null)
			{
				return null;
			}

			IResourceServiceProvider provider = metadata.BusinessInfo.GetForm().GetFormServiceProvider(false);
			IDynamicFormModelService service = provider.GetService(typeof(IDynamicFormModelService)) as IDynamicFormModelService;
			// The model service must receive the context, business info and provider before
			// CreateNewData is called. The same object is then used through its IDynamicFormModel
			// interface.
			service.SetContext(ctx, metadata.BusinessInfo, provider);
			IDynamicFormModel model = service as IDynamicFormModel;
			// CreateNewData fills DataObject with a new data package built by the form's model.
			model.CreateNewData();

			return model.DataObject;
		}

		#region 数据迁移临时表清理(过期垃圾数据清理)
		/// <summary>
		/// IInOutDataService的实现
		/// 清理数据迁移临时表
		/// </summary>
		/// <param name="ctx">控制上下文</param>
		public void ClearDataMigrationTempTable(Context ctx)
		{
			InOutDataService inoutDataService = new InOutDataService();
			inoutDataService.ClearDataMigrationTempTable(ctx);
		}

		#endregion


		/// <summary>
		/// Matches on the short runtime type name, so a boxed Nullable&lt;int&gt; reports "Int32".
		/// Any name not listed, such as Single, Byte or Byte[], falls back to DbType.String, as
		/// does null. Example: 3.5m has type name "Decimal" and maps to DbType.Decimal.
		/// </summary>
		private DbType GetDBType(Object val)
		{
			if (val == null)
				return DbType.String;
			switch (val.GetType().Name)
			{
				case "String":
					return DbType.String;
				case "DateTime":
					return DbType.DateTime;
				case "Boolean":
					return DbType.Boolean;
				case "Decimal":
					return DbType.Decimal;
				case "Double":
					return DbType.Double;
				case "Int16":
					return DbType.Int16;
				case "Int32":
					return DbType.Int32;
				case "Int64":
					return DbType.Int64;
				case "Guid":
					return DbType.Guid;
				case "Time":
					return DbType.Time;
				case "Binary":
					return DbType.Binary;
				default:
					return DbType.String;
			}
		}

		#endregion

		#region 单据编码规则算法实现

		/// <summary>
		/// 当流水号为当前日期时，需要更新流水号的值为导入时的值
		/// </summary>
		/// <param name="ctx">控制上下文</param>
		/// <param name="businessInfo">业务模型</param>
		/// <param name="dataEntities">要导入的单据数据包</param>
		public void UpdateMaxSerialNo(Context ctx, BusinessInfo businessInfo, List<DynamicObject> dataEntities)
		{
			BillCodeRuleService billCodeRuleService = new BillCodeRuleService(ctx, businessInfo);

			var billNoField = businessInfo.GetBillNoField();

			// Serial numbers are updated only when the form has a bill number field. Otherwise the
			// call does nothing.
			if (billNoField != null)
			{
				billCodeRuleService.UpdateMaxSerialNo(dataEntities);
			}
		}

		#endregion

		#region 异步导出

		/// <summary>
		/// 排队等待导出
		/// </summary>
		/// <param name="ctx">控制上下文</param>
		/// <param name="recId">引出作业记录中的记录序号</param>
		/// <returns>是否能导出</returns>
		public bool WaitToExport(Context ctx, Int64 recId, Func<bool> funCheckExportIsBreak, Action<string> notice)
		{
			// Before waiting, every Waiting or Running record that the in-memory export queue no
			// longer holds is collected here and marked Break, so it does not count toward the
			// load.
			HashSet<long> exportBreakedRecIds = new HashSet<long>();

			String strSql = string.Format("SELECT FID FROM T_BAS_EXPORTRECORD WHERE FOPERATIONSTATUS IN('{0}','{1}')",
					InputOutputLib.Running, InputOutputLib.Waiting);
			using (IDataReader dr = DBUtils.ExecuteReader(ctx, strSql))
			{
				while (dr.Read())
				{
					long id = dr.GetInt64(0);
					// A record id the queue does not know about is treated as abandoned.
					if (ExcelUtils.IsInExportQueue(ctx, id) == false)
					{
						exportBreakedRecIds.Add(id);
					}
				}
				dr.Close();
			}

			if (exportBreakedRecIds.Count > 0)
			{
				// 非导出队列，等待时经常取消等待，或前面的等待中取消，这些引出作业记录没有实时及时的地方做相应清理(对于程序过程取消，会被最终的清理守护程序清理)
				DBUtils.Execute(ctx, string.Format("UPDATE T_BAS_EXPORTRECORD SET FOPERATIONSTATUS='{0}' WHERE FID IN({1})",
					InputOutputLib.Break,
					string.Join(",", exportBreakedRecIds)));
			}

			// 如果无限制，最快处理，不用排队
			if (KDConfiguration.Current.ExportParalleNumber == 0)
			{
				// With a limit of zero the job is marked running in the queue and in the table at
				// once, with no polling.
				ExcelUtils.SetExportRunning(ctx, recId);

				//使用流水写，以解决超时问题。
				DBUtils.Execute(ctx, string.Format("UPDATE T_BAS_EXPORTRECORD SET FOPERATIONSTATUS='{0}', FBeginTime=GETDATE() WHERE FID ={1}",
							InputOutputLib.Running, recId));
				if (notice != null)
				{
					notice(ResManager.LoadKDString("正在引出文件", "002012030023639", SubSystemType.BOS) + "，" +
							   ResManager.LoadKDString("请耐心等待...", "002420030026389", SubSystemType.BOS));
				}
				return true;
			}
			int exportParalleNumber = KDConfiguration.Current.ExportParalleNumber;
			// 循环轮询，是否允许导出
			for (bool waitting = true; waitting; )
			{
				// 用户取消等待，程序会退出失败
				if (funCheckExportIsBreak != null && funCheckExportIsBreak())
				{
					UpdateExportBreak(ctx, recId);
					return false;
				}
				// The flag is reset on each pass and set again only when a condition below still
				// requires waiting.
				waitting = false;
				int exportingNumber = ExcelUtils.GetRunningExportCount(ctx);
				int exportWaitingPosition = ExcelUtils.GetExportWaitingPosition(ctx, recId);
				// 正在引出的数量大于限制值, 必须等待
				if (exportingNumber >= exportParalleNumber || exportWaitingPosition > 0)
				{
					waitting = true;
				}
				// 循环轮询时，还需要提示用户有多少导出正在执行
				if (waitting && (exportingNumber + exportWaitingPosition) > 0)
				{
					if (notice != null)
					{
						notice(string.Format(ResManager.LoadKDString("您前面有{0}个用户正在执行引出操作，请耐心等待...", "00215177030032578", SubSystemType.BOS), exportingNumber + exportWaitingPosition));
					}
				}
				if (waitting)
				{
					System.Threading.Thread.Sleep(1000);
				}
			}
			// The queue is marked running before FBeginTime is written. FBeginTime is the start
			// point for the FCOSTTIME calculation done when the job ends.
			ExcelUtils.SetExportRunning(ctx, recId);

			//使用流水写，以解决超时问题。
			DBUtils.Execute(ctx, string.Format("UPDATE T_BAS_EXPORTRECORD SET FOPERATIONSTATUS='{0}', FBeginTime=GETDATE() WHERE FID ={1}",
						InputOutputLib.Running, recId));
			if (notice != null)
			{
				notice(ResManager.LoadKDString("正在引出文件", "002012030023639", SubSystemType.BOS) + "，" +
						   ResManager.LoadKDString("请耐心等待...", "002420030026389", SubSystemType.BOS));
			}
			return true;
		}

		/// <summary>
		/// 按业务对象加入引出等待队列
		/// </summary>
		/// <param name="ctx">控制上下文</param>
		/// <param name="para">引出参数</param>
		/// <returns>在引出作业记录中的记录序号</returns>
		public Int64 JoinToExportQueue(Context ctx, ExportRecordParameter para)
		{
			// Returns -1 when the export record metadata cannot be loaded, and 0 when the save
			// returns no object. Otherwise it returns the saved record's first property value as
			// the record id.
			FormMetadata metadata = new MetaDataService().Load(ctx, "BOS_ExportRecord", true) as FormMetadata;
			if (metadata == null)
			{
				return -1;
			}
			DynamicObject obj = new DynamicObject(metadata.BusinessInfo.GetDynamicObjectType());
			obj["FUserId_Id"] = ctx.UserId;
			obj["ObjectType_Id"] = para.FormId;
			obj["FTotalRowCount"] = para.TotalRows;
			obj["FTotalBillCount"] = para.TotalBills;
			obj["FCreateDate"] = new TimeService().GetUserDateTime(ctx);
			obj["FOperationStatus"] = InputOutputLib.Waiting;
			// The host name is stored with the record, so the row shows which machine the export
			// came from.
			obj["MACHINENAME"] = Dns.GetHostName();
			var objs = new SaveService().Save(ctx, new DynamicObject[] { obj }).FirstOrDefault();
			if (objs != null)
			{
				Int64 recId = Convert.ToInt64(objs[0]);
				// The id is registered in the in-memory queue only after the row is saved, so
				// WaitToExport can find its position and the stale-row sweep does not break it.
				ExcelUtils.JoinToExportQueue(ctx, recId);
				return recId;
			}
			return 0;
		}

		/// <summary>
		/// 加入引出作业队列
		/// </summary>
		/// <param name="ctx">控制上下文</param>
		/// <param name="totalRows">需要引出总表数</param>
		/// <returns>在引出作业记录中的记录序号</returns>
		public Int64 JoinToExportQueue(Context ctx, int totalRows)
		{
			ExportRecordParameter para = new ExportRecordParameter();
			// This overload has no business object, so FormId is empty and only the row count is
			// recorded.
			para.FormId = string.Empty;
			para.TotalRows = totalRows;
			return JoinToExportQueue(ctx, para);
		}

		/// <summary>
		/// 更新引出作业状态为成功
		/// </summary>
		/// <param name="ctx">控制上下文</param>
		/// <param name="recId">引出作业记录中的记录序号</param>
		[Obsolete]
		public void UpdateExportSuccess(Context ctx, Int64 recId)
		{
			ExportRecordParameter para = new ExportRecordParameter();
			para.RecordId = recId;
			para.MessageData = string.Empty;
			// This overload also writes 0 to FTotalRowCount and an empty message, because the
			// shared update sets both columns.
			para.TotalRows = 0;
			UpdateExportSuccess(ctx, para);
		}

		public void UpdateExportSuccess(Context ctx, ExportRecordParameter para)
		{
			// 移除，当前一直还有备份下载表在占队列的
			ExcelUtils.RemoveExport(ctx, para.RecordId);
			List<SqlObject> batchBuilder = new List<SqlObject>();
			string sql = @"UPDATE T_BAS_EXPORTRECORD 
                    SET FOPERATIONSTATUS=@FOPERATIONSTATUS,FMESSAGE=@FMESSAGE,FTotalRowCount=@FTotalRowCount, FENDTIME=GETDATE() WHERE FID =@FID";
			// 避免报错信息失效
			string message = para.MessageData;
			// 字段不够长
			if (message != null && message.Length > 2000)
			{
				message = message.Substring(0, 1950);
			}
			var sqlObject = new SqlObject(sql, new List<SqlParam>()
            {
                new SqlParam("@FOPERATIONSTATUS", KDDbType.AnsiString, InputOutputLib.Completed),
				new SqlParam("@FMESSAGE", KDDbType.String, message),
                new SqlParam("@FID", KDDbType.Int64, para.RecordId),
                new SqlParam("@FTotalRowCount", KDDbType.Int64, para.TotalRows)
            });
			batchBuilder.Add(sqlObject);
			// The second statement runs after the first in the same batch, because it needs the
			// FENDTIME that the first one sets. It stores the elapsed time in seconds.
			string stmt = null;
			if (DbQueryUtils.IsOracleDb(ctx))
			{
				// On Oracle, subtracting two dates gives days, so the result is multiplied by
				// 24*60*60. Half a day, for example, becomes 43200 seconds.
				stmt = string.Format("/*dialect*/ UPDATE T_BAS_EXPORTRECORD SET FCOSTTIME= (( FENDTIME - FBEGINTIME ) * 24 * 60 * 60) WHERE FID ={0}", para.RecordId);
			}
			else
			{
				// On other databases DATEDIFF(SECOND, ...) gives the seconds between start and end
				// directly.
				stmt = string.Format("/*dialect*/ UPDATE T_BAS_EXPORTRECORD SET FCOSTTIME=DATEDIFF(SECOND,FBEGINTIME,FENDTIME) WHERE FID ={0}", para.RecordId);
			}
			batchBuilder.Add(new SqlObject(stmt, new List<SqlParam>()));
			DBUtils.ExecuteBatch(ctx, batchBuilder);
		}

		/// <summary>
		/// 更新引出作业状态为失败
		/// </summary>
		/// <param name="ctx">控制上下文</param>
		/// <param name="recId">recId引出作业记录中的记录序号</param>
		public void UpdateExportError(Context ctx, Int64 recId, string error)
		{
			// 字段不够长
			if (error != null && error.Length > 2000)
			{
				error = error.Substring(0, 1950);
			}
			// 移除，当前一直还有备份下载表在占队列的
			ExcelUtils.RemoveExport(ctx, recId);
			List<SqlObject> stmts = new List<SqlObject>();
			// Writes status E with the error text and an end time. Unlike the success path, it
			// leaves FTotalRowCount unchanged.
			stmts.Add(new SqlObject("UPDATE T_BAS_EXPORTRECORD SET FOPERATIONSTATUS=@FOPERATIONSTATUS, FMESSAGE=@FMESSAGE, FENDTIME=GETDATE() WHERE FID =@FID", new List<SqlParam>()
			{
				new SqlParam("@FOPERATIONSTATUS", KDDbType.AnsiString, InputOutputLib.Error),
				new SqlParam("@FMESSAGE", KDDbType.String, error),
				new SqlParam("@FID", KDDbType.Int64, recId)
			}));
			if (DbQueryUtils.IsOracleDb(ctx))
			{
				stmts.Add(new SqlObject(string.Format("/*dialect*/ UPDATE T_BAS_EXPORTRECORD SET FCOSTTIME= (( FENDTIME - FBEGINTIME ) * 24 * 60 * 60) WHERE FID ={0}", recId), new List<SqlParam>()));
			}
			else
			{
				stmts.Add(new SqlObject(string.Format("/*dialect*/ UPDATE T_BAS_EXPORTRECORD SET FCOSTTIME=DATEDIFF(SECOND,FBEGINTIME,FENDTIME) WHERE FID ={0}", recId), new List<SqlParam>()));
			}

			DBUtils.ExecuteBatch(ctx, stmts);
		}

		/// <summary>
		/// 更新引出作业为用户终止
		/// </summary>
		/// <param name="ctx">控制上下文</param>
		/// <param name="recId">引出作业记录中的记录序号</param>
		public void UpdateExportBreak(Context ctx, Int64 recId)
		{
			// 移除，当前一直还有备份下载表在占队列的
			ExcelUtils.RemoveExport(ctx, recId);
			// 避免数据报错时循环出，而看上去把已经保存的数据覆盖掉
			DBUtils.Execute(ctx, string.Format("UPDATE T_BAS_EXPORTRECORD SET FOPERATIONSTATUS='{0}' WHERE FID ={1}",
					 InputOutputLib.Break, recId));
		}

		#endregion



		#region 跨数据库引出引入的实现

		#region 模板

		/// <summary>
		/// K3Cloud4.2引擎获取导出的数据
		/// </summary>
		public DataSet GetExportData(Context ctx, BusinessInfo businessInfo, DynamicObject[] collection, bool isControl)
		{
			// Builds the export DataSet, then writes the field-name rows, then fills it with the
			// given data objects.
			isForImport = false;
			DataSet dataSet = BuildDataSet(businessInfo, ctx, true);
			FillFieldNameNew(ref dataSet, businessInfo);
			FillImportDataNew(ref dataSet, businessInfo, collection, ctx, isControl);
			return dataSet;
		}

		/// <summary>
		/// 获取模板表头
		/// </summary>
		public DataSet GetExportOutTemplateHeader(Context ctx, BusinessInfo businessInfo, bool isControl, ExportQueryDataParameter parameter)
		{
			// Returns only the DataSet structure and field names, with no data rows.
			isForImport = false;
			DataSet dataSet = BuildDataSet(businessInfo, ctx, true);
			FillFieldNameNew(ref dataSet, businessInfo);
			return dataSet;
		}

		/// <summary>
		/// 获取模板+数据
		/// </summary>
		public DataSet GetExportOutTemplate(Context ctx, BusinessInfo businessInfo, DynamicObject[] collection, bool isControl, ExportQueryDataParameter exportPara)
		{
			// Fills data into the built DataSet without calling FillFieldNameNew, unlike
			// GetExportData.
			isForImport = false;
			DataSet dataSet = BuildDataSet(businessInfo, ctx, true);
			FillImportDataNew(ref dataSet, businessInfo, collection, ctx, isControl);
			return dataSet;
		}

		#endregion

		#region 引入

		/// <summary>
		/// K3Cloud4.2引擎引入表头
		/// </summary>
		public DataSet GetExportBillDataHeaderByImport(Context ctx, BusinessInfo info, bool isControl)
		{
			// The languages and current locale are taken from the context before the import
			// DataSet is built.
			this.langs = ctx.UseLanguages;
			this.currentLang = ctx.UserLocale.LCID;
			this.isForImport = true;
			DataSet dataSet = BuildImportDataSetNew(info, ctx);
			FillFieldNameNew(ref dataSet, info);
			return dataSet;
		}

		/// <summary>
		/// K3Cloud4.2引擎引入单据数据
		/// </summary>
		public DataSet GetExportBillDataByImport(Context ctx, BusinessInfo info, DynamicObject[] collection, bool isControl)
		{
			// Builds the import-shaped DataSet with BuildImportDataSetNew and fills the given data
			// into it, without the field-name step used by the header method.
			this.langs = ctx.UseLanguages;
			this.currentLang = ctx.UserLocale.LCID;
			this.isForImport = true;
			DataSet dataSet = BuildImportDataSetNew(info, ctx);
			FillImportDataNew(ref dataSet, info, collection, ctx, isControl);
			return dataSet;
		}

		#endregion

		#endregion
	}
}
