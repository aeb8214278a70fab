/*
 * Compares the edit length of text, multi-language text and combo fields with the column lengths
 * stored in the database. For each bill or basic-data form, each qualifying entity's main table,
 * its _L table and its split tables are read from KSQL_USERCOLUMNS. Their columns go into a
 * dictionary keyed "TABLE.COLUMN" that ignores case. Field keys are built the same way, and fields
 * whose Editlen exceeds the normalised column length go into one Critical result per entity. A
 * form with no overflow gets a single result with the default type instead. Exceptions are logged
 * per form.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.BosCheck;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Util;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.App.Core.BosCheck.MetadataCheck
{
	public class FieldLengthBosCheck : AbstractMetadataBosCheck
	{
		public FieldLengthBosCheck()
		{
			CheckItem = new BosCheckInfo
			{
				Name = "字段长度检测",
				Desc = "检查字段的编辑长度属性设置是否超过数据库对应字段的长度限制"
			};
		}

		public override void Check()
		{
			base.Check();
			foreach (var metadata in CheckedObjects)
			{
				if (IsCancellationRequested()) return;
				if (metadata.ModelTypeId != ModelType.ModelType_Bill && metadata.ModelTypeId != ModelType.ModelType_BasicData) continue;
				try
				{
					// This flag turns false once any entity reports an overflow. It decides
					// whether the pass result at the end is added.
					var isChecked = true;
					var cNumber = metadata.BusinessInfo.GetForm().Id;
					foreach (var entity in metadata.BusinessInfo.Entrys)
					{
						// Entities with EntityType 2, a blank table name or a non-zero SchemaType
						// are skipped without any result.
						if (entity.EntityType == 2) continue;
						if (entity.TableName.IsNullOrEmptyOrWhiteSpace()) continue;
						if (entity.SchemaType != 0) continue;
						// Ignoring case lets field keys built from the unconverted entity
						// TableName match table names as the database returns them.
						var dic = new Dictionary<string, Tuple<string, string, int>>(StringComparer.OrdinalIgnoreCase);
						var tableNames = new List<string>();
						var mainTableName = entity.TableName.ToUpperInvariant();
						tableNames.Add(mainTableName);
						// For example, table T_X with split suffix a gives T_X, T_X_L, T_X_A and
						// T_X_A_L. The list always holds at least two names.
						tableNames.Add(mainTableName + "_L");
						if (!entity.SplitTables.IsEmpty())
						{
							tableNames.AddRange(entity.SplitTables.Select(o => mainTableName + "_" + o.Suffix.ToUpperInvariant()));
							tableNames.AddRange(entity.SplitTables.Select(o => mainTableName + "_" + o.Suffix.ToUpperInvariant() + "_L"));
						}
						// Each name is quoted, with embedded single quotes doubled, and joined
						// into the IN list.
						var sql = string.Format("SELECT COLUMN_NAME,DATA_TYPE,DATA_LENGTH,TABLE_NAME FROM KSQL_USERCOLUMNS WHERE KSQL_COL_TABNAME IN ({0})",
							string.Join(",", tableNames.Select(o => "'" + o.Replace("'", "''") + "'")));
						using (var reader = DBUtils.ExecuteReader(this.CheckContext.Context, sql))
						{
							while (reader.Read())
							{
								// Key is TABLE_NAME.COLUMN_NAME. Item3 holds the length after
								// GetFieldDbLen, and a repeated key overwrites the earlier row.
								var key = string.Format("{0}.{1}", reader.GetValue<string>(3), reader.GetValue<string>(0));
								dic[key] = new Tuple<string, string, int>(
									reader.GetValue<string>(0),
									reader.GetValue<string>(1),
									GetFieldDbLen(reader.GetValue<string>(1), reader.GetValue<int>(2)));
							}
						}
						var resultText = new StringBuilder();
						// Multi-language text fields are compared separately against the _L table.
						// Fields with Editlen of zero or less are never compared.
						var fields = entity.Fields.OfType<TextField>()
							.Where(o => !o.FieldName.IsNullOrEmptyOrWhiteSpace() && o.Editlen > 0 && !(o is MultiLangTextField) && !(o is RelatedFlexGroupField)).ToArray();
						foreach (var field in fields)
						{
							// Table T_X, Suffix A and FieldName F give "T_X_A.F"; with no suffix
							// the key is "T_X.F". A field whose column is not found is skipped
							// silently.
							var key = string.Format("{0}{1}.{2}", field.Entity.TableName, field.Suffix.IsNullOrEmptyOrWhiteSpace() ? "" : "_" + field.Suffix, field.FieldName);
							if (dic.ContainsKey(key))
							{
								if (field.Editlen > dic[key].Item3)
								{
									resultText.AppendLine().Append(string.Format(ResManager.LoadKDString("{0}.编辑长度：{1}，数据库长度：{2}", "00215132030032334", SubSystemType.ANALYSIS), GetFieldDisplayName(field), field.Editlen, dic[key].Item3));
								}
							}
						}
						fields = entity.Fields.OfType<MultiLangTextField>().Where(o => !o.FieldName.IsNullOrEmptyOrWhiteSpace() && o.Editlen > 0).ToArray();
						foreach (var field in fields)
						{
							// The same key with _L before the column, e.g. "T_X_A_L.F", because
							// these columns live in the language table.
							var key = string.Format("{0}{1}_L.{2}", field.Entity.TableName, field.Suffix.IsNullOrEmptyOrWhiteSpace() ? "" : "_" + field.Suffix, field.FieldName);
							if (dic.ContainsKey(key))
							{
								if (field.Editlen > dic[key].Item3)
								{
									resultText.AppendLine().Append(string.Format(ResManager.LoadKDString("{0}.编辑长度：{1}，数据库长度：{2}", "00215132030032334", SubSystemType.ANALYSIS), GetFieldDisplayName(field), field.Editlen, dic[key].Item3));
								}
							}
						}
						// Combo fields are matched against the main or split table like plain text
						// fields.
						var comboFields = entity.Fields.OfType<ComboField>().Where(o => !o.FieldName.IsNullOrEmptyOrWhiteSpace() && o.Editlen > 0).ToArray();
						foreach (var field in comboFields)
						{
							var key = string.Format("{0}{1}.{2}", field.Entity.TableName, field.Suffix.IsNullOrEmptyOrWhiteSpace() ? "" : "_" + field.Suffix, field.FieldName);
							if (dic.ContainsKey(key))
							{
								if (field.Editlen > dic[key].Item3)
								{
									resultText.AppendLine().Append(string.Format(ResManager.LoadKDString("{0}.编辑长度：{1}，数据库长度：{2}", "00215132030032334", SubSystemType.ANALYSIS), GetFieldDisplayName(field), field.Editlen, dic[key].Item3));
								}
							}
						}
						// All overflowing fields of one entity are listed in a single Critical
						// result, one field per line.
						if (resultText.Length > 0)
						{
							isChecked = false;
							var result = new BosCheckResult
							{
								CheckObject = cNumber,
								CheckSubItemName = ResManager.LoadKDString("检查字段的【编辑长度】属性设置是否超过数据库对应字段的长度限制", "00215132030032335", SubSystemType.ANALYSIS),
								CheckResultType = BosCheckInfo.BosCheckResultType.Critical,
								CheckResult = string.Format(ResManager.LoadKDString("以下字段的编辑长度超过了数据库对应字段的长度，为避免保存数据时发生溢出中断，建议将数据库对应字段的长度调整为等于或者大于编辑长度：{0}。", "00215132030032411", SubSystemType.ANALYSIS), resultText)
							};
							this.AddCheckResult(result);
						}
					}
					// A form therefore gets either its Critical results or this one pass result,
					// never both.
					if (isChecked)
					{
						var result = new BosCheckResult
						{
							CheckObject = cNumber,
							CheckSubItemName = ResManager.LoadKDString("检查字段的【编辑长度】属性设置是否超过数据库对应字段的长度限制", "00215132030032335", SubSystemType.ANALYSIS)
						};
						this.AddCheckResult(result);
					}
				}
				catch (Exception ex)
				{
					this.AddLog(ex);
				}
			}
		}

		/// <summary>
		/// Converts a reported DATA_LENGTH into a character count. NVARCHAR and NCHAR lengths are
		/// halved, so 200 becomes 100. Any type containing TEXT or CLOB, including NTEXT after
		/// halving, becomes int.MaxValue, so no edit length can exceed it.
		/// </summary>
		private int GetFieldDbLen(string dataType, int len)
		{
			dataType = dataType.ToUpperInvariant();
			if (dataType.StartsWith("NVARCHAR") || dataType.StartsWith("NCHAR"))//unicode 
			{
				len = len / 2;
			}
			if (dataType.Contains("TEXT") || dataType.Contains("CLOB"))
			{
				len = int.MaxValue;
			}
			return len;
		}
	}
}
