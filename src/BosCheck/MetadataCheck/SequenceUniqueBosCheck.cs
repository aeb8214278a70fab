/*
 * Checks the five listed basic-data forms for two kinds of problem and can repair one of them.
 * Check first compares each form's largest primary key with the value read from the Bas_Item
 * sequence, then runs CheckEntitysSequence on child and multi-language tables, then looks for
 * primary key values that occur more than once across the forms' main tables. Findings that
 * support repair carry their numbers in RepairParameters as a comma-separated string. Repair
 * splits that string again and picks a SQL Server or Oracle routine, so the field order written in
 * Check must match the indexes Repair reads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.BosCheck;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.BosCheck.MetadataCheck
{
	/// <summary>
	/// 基础资料主键完整性
	/// </summary>
	public class SequenceUniqueBosCheck : AbstractMetadataBosCheck
	{
		/// <summary>
		/// 修复时，需要调整值得种子表名称（旧机制项目）
		/// </summary>
		private const string Bas_Item = "Bas_Item";
		/// <summary>
		/// 修复时，需要调整值得种子表名称（新机制元数据平台）
		/// </summary>
		private const string Z_Bas_Item = "Z_Bas_Item";
		/// <summary>
		/// 检查点是否低于这个系统用到的最大值
		/// </summary>
		private const int SYSTEM_MAX_VALUE = 100000;

		/// <summary>
		/// 涉及到的基础资料单据
		/// </summary>
		private static readonly string[] BaseDataFormIds = { "BD_MATERIAL", "BD_Customer", "BD_Supplier", "BD_Empinfo", "BD_Department" };

		/// <summary>
		/// 构造函数
		/// </summary>
		public SequenceUniqueBosCheck()
		{
			CheckItem = new BosCheckInfo
			{
				Name = "基础资料主键完整性检查",
				Desc = "基础资料主键唯一性以及种子表是否正常"
			};
		}

		/// <summary>
		/// 检查实现
		/// </summary>
		public override void Check()
		{
			base.Check();
			// Both base.Check and cancellation run before any metadata is loaded or SQL is issued,
			// so a cancelled run costs no queries.
			if (IsCancellationRequested())
			{
				return;
			}
			// 没有涉及的基础资料 无需检查
			if (!CheckedObjects.Any(obj => BaseDataFormIds.Contains(obj.FirstNonExtendObjectID, StringComparer.OrdinalIgnoreCase) || BaseDataFormIds.Contains(obj.Id, StringComparer.OrdinalIgnoreCase)))
			{
				return;
			}
			// GetCheckSql fills both strings, but only sqlUnique is used below; GetMaxPKValue
			// builds its own copy of the MAX query.
			string tableNames = string.Empty;
			string sqlUnique = string.Empty;
			// 取得基础资料的表名
			GetCheckSql(ref tableNames, ref sqlUnique);
			SequenceReader sReader = new SequenceReader(CheckContext.Context);
			long seqID = sReader.GetSequence<long>(Bas_Item, 1).First();
			StringBuilder sbCheckResult = new StringBuilder("");
			// GetMaxPKValue returns 0 unless at least one table's maximum key is greater than or
			// equal to seqID, so a positive value is itself the signal to report.
			long maxPKValue = GetMaxPKValue(seqID, sbCheckResult);
			if (maxPKValue > 0)
			{
				BosCheckResult result = new BosCheckResult
				{
					CheckObject = "BD_MATERIAL",
					CheckSubItemCode = "CheckSequenceMax",
					SupportRepair = true,
					RepairParameters = maxPKValue + "," + seqID,
					CheckSubItemName = ResManager.LoadKDString("检测基础资料主键值是否超出种子表最大值", "00215132030032324", SubSystemType.BOS)
				};
				result.CheckResultType = BosCheckInfo.BosCheckResultType.Suggest;
				sbCheckResult.AppendLine(ResManager.LoadKDString("检测基础资料主键值已经超出种子表最大值，可能会导致数据保存失败，请及时修复！", "00215132030032507", SubSystemType.BOS));
				result.CheckResult = sbCheckResult.ToString();
				AddCheckResult(result);
			}
			CheckEntitysSequence();
			// sqlUnique joins the tables with UNION ALL, so a key found in two tables yields two
			// rows and passes COUNT(FID) > 1.
			string sqlDuplicate = string.Format("SELECT FID FROM ({0}) T GROUP BY FID HAVING COUNT(FID) > 1", sqlUnique);
			// 编码重复的记录
			StringBuilder sbDuplicate = new StringBuilder("");
			{
				List<long> fids = new List<long>();
				using (IDataReader reader = DBUtils.ExecuteReader(CheckContext.Context, sqlDuplicate))
				{
					while (reader.Read())
					{
						fids.Add(Convert.ToInt64(reader[0].ToString()));
					}
				}
				if (fids.Count > 0)
				{
					// The ids are numbers taken from the database, so they are joined straight
					// into the IN list without quoting.
					string sql = string.Format("SELECT * FROM ({0}) T WHERE FID IN ({1})", sqlUnique, string.Join(",", fids));
					List<Tuple<long, string, string>> detailList = new List<Tuple<long, string, string>>();
					using (IDataReader reader = DBUtils.ExecuteReader(CheckContext.Context, sql))
					{
						while (reader.Read())
						{
							// Column 0 is FID, 1 is TableName and 2 is PKField, matching the
							// SELECT built by GetCheckSql.
							detailList.Add(new Tuple<long, string, string>(Convert.ToInt64(reader[0].ToString()), reader.GetString(1), reader.GetString(2)));
						}
					}
					if (detailList.Count == 0)
					{
						return;
					}

					// Groups the rows so that each duplicated key gives one message line listing
					// every table:field pair where it appears.
					var detailGroupbyFID = detailList.GroupBy(detail => detail.Item1).Select(g => new { FID = g.Key, Details = g.ToList() });
					foreach (var group in detailGroupbyFID)
					{
						sbDuplicate.AppendLine(string.Format(ResManager.LoadKDString("主键值[{0}]在以下表中的主键中存在：{1}；", "00215132030032767", SubSystemType.BOS), group.FID, string.Join(",", group.Details.Select(a => a.Item2 + ":" + a.Item3))));
					}
					BosCheckResult Distinctresult = new BosCheckResult
					{
						CheckObject = "BD_MATERIAL",
						CheckSubItemName = ResManager.LoadKDString("检测五大基础资料主键值是否有重复", "00215132030032328", SubSystemType.BOS)
					};
					Distinctresult.CheckResultType = BosCheckInfo.BosCheckResultType.Suggest;
					sbDuplicate.AppendLine(ResManager.LoadKDString("可能会导致多类别基础资料引用基础资料出现异常,请及时进行修复：修改重复的主键或删除无效的数据（风险提示：如果有关联的其它表数据引用了此主键ID,则需要一并修改），保证主键是唯一的!", "00215132030032769", SubSystemType.BOS));
					Distinctresult.CheckResult = sbDuplicate.ToString();
					AddCheckResult(Distinctresult);
				}
			}
		}

		/// <summary>
		/// 执行修复
		/// </summary>
		public override void Repair()
		{
			base.Repair();
			foreach (var result in ToBeRepairedCheckResults)
			{
				if (result.CheckSubItemCode == "CheckSequenceMax")
				{
					// Results whose parameters do not split into exactly two parts are skipped
					// without an error; long.Parse throws on non-numeric text.
					var repairParametersStr = result.RepairParameters.Split(',');
					if (repairParametersStr.Length == 2)
					{
						long tableValue = long.Parse(repairParametersStr[0]);
						long seqValue = long.Parse(repairParametersStr[1]);
						// On SQL Server the numbers are read again from the database rather than
						// taken from the parameters; the Oracle path uses them.
						if (DbQueryUtils.IsSqlServerDb(CheckContext.Context))
						{
							// Sqlserver 
							RepairSqlMaxValue();
						}
						else
						{
							// Oracle
							RepairOracleMaxValue(seqValue, tableValue, Z_Bas_Item);
						}
					}
				}
				else if (result.CheckSubItemCode == "CheckSequenceMaxForNoHeadEntity")
				{
					var repairParametersStr = result.RepairParameters.Split(',');
					// The five parts are pkField, tableName, sequence name, table maximum and
					// sequence value, in the order CheckEntitySequenceMax writes them. A comma
					// inside any name would shift the count and the result would be skipped.
					if (repairParametersStr.Length == 5)
					{
						string pkfieldName = repairParametersStr[0];
						string tablename = repairParametersStr[1];
						string seqName = repairParametersStr[2];
						long tableValue = long.Parse(repairParametersStr[3]);
						long seqValue = long.Parse(repairParametersStr[4]);

						if (DbQueryUtils.IsSqlServerDb(CheckContext.Context))
						{
							// Sqlserver 
							RepairSqlMaxValueForNoHeadEntity(tablename, pkfieldName, seqName);
						}
						else
						{
							// Oracle
							RepairOracleMaxValue(seqValue, tableValue, seqName);
						}
					}
				}
			}
		}

		#region 检查非主实体的主键是否超
		/// <summary>
		/// 根据账套检测 非主实体主键是否超限
		/// </summary>
		private void CheckEntitysSequence()
		{
			MetaDataService metaService = new MetaDataService();
			foreach (string formId in BaseDataFormIds)
			{
				var formMeta = metaService.Load(CheckContext.Context, formId, true) as FormMetadata;
				foreach (var entry in formMeta.BusinessInfo.Entrys)
				{
					// Only entities with a table and SqlServer schema type and an int or long key
					// are checked. A head entity's own table is skipped here because the Bas_Item
					// comparison in Check covers it, but its _L table is still checked.
					if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(entry.TableName) && entry.SchemaType == SchemaType.SqlServer) //  Sql数据表或视图
					{
						if (entry.PkFieldType == typeof(long) || entry.PkFieldType == typeof(int))
						{
							if (!(entry is HeadEntity))
							{
								CheckEntitySequenceMax(formId, entry, false);
							}
							if (entry.Fields.Any(a => a is MultiLangTextField))
							{
								CheckEntitySequenceMax(formId, entry, true);
							}
						}
					}
				}
			}
		}

		#region 检测获取主键值是否超
		/// <summary>
		/// 检测实体表的主键是否符合预期规则
		/// </summary>
		/// <param name="formId">单据标示</param>
		/// <param name="entry">实体基本信息</param>
		/// <param name="isMultiLang">是否是多语言实体</param>
		private void CheckEntitySequenceMax(string formId, Entity entry, bool isMultiLang)
		{
			// 查询种子表实体最大值
			SequenceReader sReader = new SequenceReader(CheckContext.Context);
			// 实体主键字段
			string pkField = isMultiLang ? "FPKID" : entry.EntryPkFieldName;
			// 实体的表名
			string tableName = isMultiLang ? entry.TableName + "_L" : entry.TableName;

			string seqName = string.Empty;
			// For a head entity, the multi-language sequence is named from its table plus "_L".
			// Every other entity derives the name from its data entity type attributes, with "_L"
			// appended for the multi-language table.
			if (entry is HeadEntity && isMultiLang == true)
			{
				seqName = entry.TableName + "_L";
			}
			else
			{
				seqName = GetSequenceName(entry.DynamicObjectType);
				seqName = isMultiLang ? seqName + "_L" : seqName;
			}
			sReader.GetSequenceNameByKey(seqName);
			// Entities that have no sequence registered under this key are not reported.
			if (!sReader.HasSequenceByKey(seqName))
			{
				return;
			}
			long seqMax = sReader.GetSequence<long>(seqName, 1).First();

			string sqlMaxPK = string.Format("SELECT MAX({0}) FID FROM {1}", pkField, tableName);
			// 获取实际单据的最大值
			long fidMax = DBUtils.ExecuteScalar(CheckContext.Context, sqlMaxPK, 0L);
			// The comparison is strict here, so equal values pass, while GetMaxPKValue also flags
			// equality. An empty table gives the default 0 and is never reported.
			if (seqMax < fidMax)
			{
				BosCheckResult result = new BosCheckResult
				{
					CheckObject = formId,
					CheckResultType = BosCheckInfo.BosCheckResultType.Suggest,
					CheckSubItemName = ResManager.LoadKDString("检测实体主键值是否超出种子表最大值", "00215132030032768", SubSystemType.BOS),
					CheckSubItemCode = "CheckSequenceMaxForNoHeadEntity",
					SupportRepair = true,
					RepairParameters = pkField + "," + tableName + "," + sReader.GetSequenceNameByKey(seqName) + "," + fidMax + "," + seqMax,
					CheckResult = string.Format(ResManager.LoadKDString("实体[{0}]主键值[{1}]已超过种子表最大值[{2}]，可能会导致数据保存失败，请及时进行修复!", "00215132030032508", SubSystemType.BOS), GetEntityDisplayName(entry) + (isMultiLang ? ResManager.LoadKDString("多语言表", "00215132030032770", SubSystemType.BOS) : ""), fidMax, seqMax)
				};
				AddCheckResult(result);
			}
		}
		#endregion
		/// <summary>
		/// 获取序列的标识名
		/// </summary>
		/// <param name="dt"></param>
		/// <returns></returns>
		private string GetSequenceName(IDataEntityType dt)
		{
			// Precedence: a SequenceAttribute key wins, then a non-empty DataEntityTypeAttribute
			// alias, then the type name.
			object[] objArray = dt.GetCustomAttributes(typeof(SequenceAttribute), true);
			if (objArray != null && objArray.Length > 0)
			{
				return ((SequenceAttribute)objArray[0]).Key;
			}
			objArray = dt.GetCustomAttributes(typeof(DataEntityTypeAttribute), true);
			if (objArray != null && objArray.Length > 0)
			{
				string alias = ((DataEntityTypeAttribute)objArray[0]).Alias;
				if (!string.IsNullOrEmpty(alias))
				{
					return alias;
				}
			}
			return dt.Name;
		}
		#endregion

		#region 检测获取主键值是否超
		/// <summary>
		/// 获取基础资料表主键值语句
		/// </summary>
		/// <param name="sql"></param>
		/// <param name="sqlUnique"></param>
		private void GetCheckSql(ref string sql, ref string sqlUnique)
		{
			MetaDataService srv = new MetaDataService();
			foreach (string element in BaseDataFormIds)
			{
				var formMeta = srv.Load(CheckContext.Context, element, true) as FormMetadata;
				if (sql != string.Empty)
				{
					sql += " UNION ";
				}
				if (sqlUnique != string.Empty)
				{
					sqlUnique += " UNION ALL ";
				}
				// The UNION query gives one row per form with columns FID, FormId, TableName,
				// FieldName and FormName at indexes 0 to 4. Names are inserted as literals, so a
				// quote inside a form name would break the SQL.
				sql += string.Format("SELECT MAX({0}) FID,'{2}' FormId,'{1}' TableName,'{0}' FieldName,'{3}' FormName FROM {1}", formMeta.BusinessInfo.GetForm().PkFieldName, formMeta.BusinessInfo.GetEntity(0).TableName, element, formMeta.Name);
				// The forms are joined with UNION ALL so duplicate keys survive for the GROUP BY
				// in Check.
				sqlUnique += string.Format("SELECT {0} FID,'{1}' TableName,'{0}' PKField FROM {1}", formMeta.BusinessInfo.GetForm().PkFieldName, formMeta.BusinessInfo.GetEntity(0).TableName);
			}
		}
		/// <summary>
		/// 获取排序值得最大值
		/// </summary>
		/// <param name="seqID"></param>
		/// <param name="sbCheckResult"></param>
		/// <returns></returns>
		private long GetMaxPKValue(long seqID, StringBuilder sbCheckResult = null)
		{
			string tableNames = string.Empty;
			string sqlUnique = string.Empty;
			// 取得基础资料的表名
			GetCheckSql(ref tableNames, ref sqlUnique);
			// 取得基础资料主键的最大值
			using (IDataReader reader = DBUtils.ExecuteReader(CheckContext.Context, tableNames))
			{
				long maxFID = 0;
				while (reader.Read())
				{
					// A form with an empty table yields a NULL maximum, which is read as 0 and so
					// never reaches seqID.
					long fid = reader.IsDBNull(0) ? 0L : Convert.ToInt64(reader[0].ToString());
					var tableName = reader.GetString(1);
					var pKName = reader.GetString(2);
					var formName = reader.GetString(4);
					// Only maxima at or above seqID count. For example, with seqID 200000 and
					// table maxima 150000 and 250000, only 250000 is reported and returned.
					if (fid >= seqID)
					{
						if (sbCheckResult != null)
						{
							sbCheckResult.AppendLine(string.Format(ResManager.LoadKDString("表单[{0}]中的数据表[{1}]主键值[{2}]大于等于种子表[{3}]的主键值[{4}],请及时修复！", "00215132030032475", SubSystemType.BOS), formName + ":" + tableName, pKName, fid, Z_Bas_Item, seqID));
						}
						if (maxFID < fid)
						{
							maxFID = fid;
						}
					}
					
				}
				return maxFID;
			}
		}
		#endregion
		#region 修复
		/// <summary>
		/// Oracle修复
		/// 修改Oracle中种子表的序列值
		/// </summary>
		private void RepairOracleMaxValue(long seqValue, long tableValue, string seq = "Z_Bas_Item")
		{
			// Nothing is done when the sequence is already ahead. Example: seqValue 500 and
			// tableValue 800 give step 301, so a sequence that last issued 500 jumps to 801 with
			// one nextval. The increment is then set back to 1.
			if (seqValue <= tableValue)
			{
				long step = tableValue - seqValue + 1;
				string sql = string.Format("/*dialect*/ alter sequence {0} increment by {1}", seq, step);
				DBUtils.Execute(CheckContext.Context, sql);
				sql = string.Format("/*dialect*/ select {0}.nextval from dual", seq);
				DBUtils.Execute(CheckContext.Context, sql);
				// Without resetting the increment, every later nextval would advance by step.
				sql = string.Format("/*dialect*/ alter sequence {0} increment by 1", seq);
				DBUtils.Execute(CheckContext.Context, sql);
			}
		}
		/// <summary>
		/// SQL修复
		/// 修改Sql中种子表的序列值
		/// </summary>
		private void RepairSqlMaxValue()
		{
			SequenceReader sReader = new SequenceReader(CheckContext.Context);
			long seqID = sReader.GetSequence<long>(Bas_Item, 1).First();
			// Called without a StringBuilder, so no message text is built during repair.
			long maxPKValue = GetMaxPKValue(seqID);
			// When no table reached the sequence, GetMaxPKValue returns 0 and this raises it to
			// 100001.
			if (maxPKValue <= SYSTEM_MAX_VALUE)
			{
				maxPKValue = SYSTEM_MAX_VALUE + 1;
			}
			if (seqID <= maxPKValue)
			{
				//重置种子值
				long resetMaxValue = maxPKValue + 10  ;
				string sql = string.Format("/*dialect*/ DBCC CHECKIDENT ({0}, RESEED, {1})", Z_Bas_Item, resetMaxValue);
				DBUtils.Execute(CheckContext.Context, sql);
			}
		}

		/// <summary>
		/// SQL修复
		/// 修改Sql中种子表的序列值
		/// </summary>
		private void RepairSqlMaxValueForNoHeadEntity(string tableName, string pkField, string seqName)
		{
			string sql = string.Format("SELECT MAX({0}) FID FROM {1}", pkField, tableName);
			// 获取实际单据的最大值
			long maxPKValue = DBUtils.ExecuteScalar<long>(CheckContext.Context, sql, SYSTEM_MAX_VALUE);
			//重置种子值
			sql = string.Format("/*dialect*/ DBCC CHECKIDENT ({0}, RESEED, {1})", seqName, maxPKValue + 100);
			// The reseed is unconditional. For example, a maximum of 5000 reseeds the identity
			// table named in the parameters to 5100.
			DBUtils.Execute(CheckContext.Context, sql);
		}
		#endregion
	}
}
