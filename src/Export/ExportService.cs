/*
 * Tracks export-center progress on a filter scheme row in T_BAS_BPFILTERSCHEME and registers the
 * files it produces. RelateRecordId links the scheme to an export record, and SetProgressRateValue
 * updates its progress and exported count. GetExportCenterStatus reads both back by joining on
 * that link, so a status is found only after a record id has been related.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.Export;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.Export
{
	public class ExportService : IExportService
	{
		public void RelateRecordId(Context ctx, string schemeId, long recordId)
		{
			var sql = "UPDATE T_BAS_BPFILTERSCHEME SET FRECORDID = @FRECORDID WHERE FSCHEMEID = @FSCHEMEID;";

			var parameters = new List<SqlParam>
			{
				new SqlParam("@FRECORDID", KDDbType.Int64, recordId),
				new SqlParam("@FSCHEMEID", KDDbType.String, schemeId)
			};

			DBUtils.Execute(ctx, sql, parameters);
		}

		public void SetProgressRateValue(Context ctx, string schemeId, int progress, int exportedCount)
		{
			// Parameters are bound by name, so their list order need not match their order in the
			// statement.
			var sql = "UPDATE T_BAS_BPFILTERSCHEME SET FPROGRESS = @FPROGRESS, FEXPORTEDCOUNT = @FEXPORTEDCOUNT WHERE FSCHEMEID = @FSCHEMEID";

			var parameters = new List<SqlParam>
			{
				new SqlParam("@FSCHEMEID", KDDbType.String, schemeId),
				new SqlParam("@FPROGRESS", KDDbType.Int32, progress),
				new SqlParam("@FEXPORTEDCOUNT", KDDbType.Int32, exportedCount)
			};

			DBUtils.Execute(ctx, sql, parameters);
		}

		public Tuple<long, string, int, int, string> GetExportCenterStatus(Context ctx, string schemeId)
		{
			Tuple<long, string, int, int, string> exportCenterInfo;
			var sql = new StringBuilder();
			sql.Append("SELECT ");
			sql.Append("ER.FID,ER.FOPERATIONSTATUS,FS.FPROGRESS,FS.FEXPORTEDCOUNT,ER.FMESSAGE ");
			// The inner join drops a scheme whose FRECORDID matches no export record, and that
			// scheme then gets the default tuple below.
			sql.Append("FROM T_BAS_BPFILTERSCHEME FS JOIN T_BAS_EXPORTRECORD ER ON FS.FRECORDID=ER.FID ");
			sql.Append("WHERE FS.FSCHEMEID = @FSCHEMEID");

			using (var reader = DBUtils.ExecuteReader(ctx, sql.ToString(), new SqlParam("@FSCHEMEID", KDDbType.String, schemeId)))
			{
				// Only the first row is read; any further match for the same scheme id is ignored.
				if (reader.Read())
				{
					exportCenterInfo = new Tuple<long, string, int, int, string>(
						DBReaderUtils.GetValue<long>(reader, "FID"),
						DBReaderUtils.GetString(reader, "FOPERATIONSTATUS"),
						DBReaderUtils.GetValue<int>(reader, "FPROGRESS"),
						DBReaderUtils.GetValue<int>(reader, "FEXPORTEDCOUNT"),
						DBReaderUtils.GetString(reader, "FMESSAGE")
						);
				}
				else
				{
					// With no match, the method returns id 0, an empty status and message, and
					// zero progress and count, not null.
					exportCenterInfo = new Tuple<long, string, int, int, string>(0, "", 0, 0, "");
				}
			}

			return exportCenterInfo;
		}

		public void AddExportFile(Context ctx, string schemeId, string fileName)
		{
			var meta = ServiceHelper.GetService<IMetaDataService>().Load(ctx, "BOS_ExportFile", true) as FormMetadata;
			if (meta == null)
			{
				throw new KDException("BOS ExportCenter", $"{"BOS_ExportFile"} metadata not exist");
			}

			bool isStorageK3Cloud = false;
			if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(KDConfiguration.Current.BPSiteUrl))
			{
				var bpSiteUri = new Uri(KDConfiguration.Current.BPSiteUrl);
				isStorageK3Cloud = bpSiteUri.IsLoopback;
			}

			var datatyp = meta.BusinessInfo.GetDynamicObjectType();
			var obj = new DynamicObject(datatyp)
			{
				["FileName"] = fileName,
				["SchemeId"] = schemeId,
				["IsStorageK3Cloud"] = isStorageK3Cloud,
				["FCreateDate"] = new TimeService().GetUserDateTime(ctx),
			};
			// One new export-file record is saved, with the user's current date-time as its
			// creation date.
			ServiceHelper.GetService<ISaveService>().Save(ctx, new[] { obj });
		}
	}
}
