using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;

using Kingdee.BOS;
using Kingdee.BOS.App.Core.Utils;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity.BillType;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Serialization;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core
{
	internal class TreeModelSavePlugIn : AbstractOperationServicePlugIn
	{
		public override void EndOperationTransaction(EndOperationTransactionArgs e)
		{
			// Only forms that use the tree model keep a "_TVRelation" table of left/right numbers,
			// so other forms skip all of this.
			if (base.BusinessInfo.GetForm().UseTreeModel)
			{
				// Records not yet loaded from the database are new and get fresh numbers. Loaded
				// records may have changed parent and are renumbered.
				IEnumerable<DynamicObject> source = from p in e.DataEntitys
				where !p.DataEntityState.FromDatabase
				select p;

				if (!source.IsEmpty<DynamicObject>())
				{
					foreach (DynamicObject dataEntity in source.ToArray<DynamicObject>())
					{
						this.InsertTVRelationTable(new DynamicObject[] { dataEntity });
					}
				}

				IEnumerable<DynamicObject> source2 = from p in e.DataEntitys
				where p.DataEntityState.FromDatabase
				select p;

				if (!source2.IsEmpty<DynamicObject>())
				{
					foreach (DynamicObject dataEntity in source2.ToArray<DynamicObject>())
					{
						this.MoveTVRelation(new DynamicObject[] { dataEntity });
					}
				}
			}
		}

		/// <summary>
		/// Moves the subtree of the first record under its new parent in the left/right table. Only
		/// dataEntities[0] is looked at. The rest of the array plays no part.
		/// </summary>
		protected void MoveTVRelation(DynamicObject[] dataEntities)
		{
			if (dataEntities.Length < 1)
			{
				return;
			}
			string parentKey = base.BusinessInfo.GetField("FParentID").PropertyName;

			// If the parent property is not dirty, the parent was not edited and the numbering
			// stays as it is.
			IDataEntityProperty dataEntityProperty = (from p in dataEntities[0].DataEntityState.GetDirtyProperties()
			where p.Name.Equals(parentKey, StringComparison.OrdinalIgnoreCase)
			select p).FirstOrDefault<IDataEntityProperty>();

			if (dataEntityProperty == null)
			{
				return;
			}
			string pkFieldName = base.BusinessInfo.GetForm().PkFieldName;
			DynamicProperty primaryKey = dataEntities[0].DynamicObjectType.PrimaryKey;
			string text = primaryKey.GetValue(dataEntities[0]).ToString();
			string text2 = base.BusinessInfo.Entrys[0].TableName + "_TVRelation";
			string text3 = "";
			DataTable dataTable = null;
			string text4 = "";
			string text5 = "";
			// This reads the parent id as it is still stored in the main table, which is compared
			// with the parent now held in memory.
			text3 = string.Format("SELECT FPARENTID FROM {1} WHERE {2}='{3}'", new object[]
			{
				parentKey,
				base.BusinessInfo.Entrys[0].TableName,
				pkFieldName,
				EscapeLiteral(text)
			});
			dataTable = DBUtils.ExecuteDataSet(base.Context, text3).Tables[0];
			if (dataTable != null && dataTable.Rows.Count == 1)
			{
				text5 = dataTable.Rows[0][0].ToString();
			}
			if (dataEntities[0][parentKey] != null)
			{
				text4 = ((DynamicObject)dataEntities[0][parentKey])["Id"].ToString();
			}
			// If the parent is unchanged, the numbers stay as they are. An empty value on both
			// sides also counts as unchanged.
			if (text4.Equals(text5))
			{
				return;
			}
			long num = 0L;
			long num2 = 0L;
			long num3 = 0L;
			long num4 = 0L;
			long num5 = 0L;
			// One query fetches the old parent, the new parent and the moved record. Rows that are
			// not found leave their numbers at 0.
			text3 = string.Format("select {0}, FLEFT, FRIGHT From {1} where {0} IN ('{2}','{3}', '{4}')", new object[]
			{
				pkFieldName,
				text2,
				EscapeLiteral(text5),
				EscapeLiteral(text4),
				EscapeLiteral(text)
			});
			dataTable = DBUtils.ExecuteDataSet(base.Context, text3).Tables[0];
			if (dataTable == null)
			{
				return;
			}
			DataRow[] array = null;
			array = dataTable.Select(string.Format(" {0} = '{1}'", pkFieldName, EscapeLiteral(text5)));
			if (array.Length > 0)
			{
				Convert.ToInt64(array[0]["FLEFT"]);
				// num3 is the old parent's right value.
				num3 = Convert.ToInt64(array[0]["FRIGHT"]);
			}
			array = dataTable.Select(string.Format(" {0} = '{1}'", pkFieldName, EscapeLiteral(text)));
			if (array.Length > 0)
			{
				num4 = Convert.ToInt64(array[0]["FLEFT"]);
				num5 = Convert.ToInt64(array[0]["FRIGHT"]);
			}
			array = dataTable.Select(string.Format(" {0} = '{1}'", pkFieldName, EscapeLiteral(text4)));
			if (array.Length > 0)
			{
				num = Convert.ToInt64(array[0]["FLEFT"]);
				num2 = Convert.ToInt64(array[0]["FRIGHT"]);
			}
			else
			{
				num = 0L;
				text3 = string.Format("SELECT ISNULL(MAX(FRIGHT),0) + 1 FROM {0}", text2);
				dataTable = DBUtils.ExecuteDataSet(base.Context, text3).Tables[0];
				if (dataTable != null && dataTable.Rows.Count > 0)
				{
					num2 = Convert.ToInt64(dataTable.Rows[0][0]);
				}
				else
				{
					num2 = 1L;
				}
			}
			// If the new parent's right value is below the subtree's left value, the subtree moves to
			// lower numbers and starts just after the new parent's left value. Otherwise it moves to
			// higher numbers and ends just below the new parent's right value.
			long num6 = (num2 < num4) ? (num + 1L - num4) : (num2 - num5 - 1L);
			long num7 = num4 + num6;
			long num8 = num5 + num6;
			// num9 is the subtree width. For example, left 4 and right 9 give a width of 6, which
			// is how far the nodes in between shift the other way.
			long num9 = num5 - num4 + 1L;
			List<SqlObject> list = new List<SqlObject>();
			// The subtree's values are negated first, so the range shifts below cannot touch them.
			// They are restored at the end. This relies on every stored value being positive.
			text3 = string.Format("UPDATE {0} SET FLEFT = 0 - FLEFT WHERE FLEFT >= {1} AND FLEFT <= {2}", text2, num4, num5);
			list.Add(new SqlObject(text3, new List<SqlParam>()));
			text3 = string.Format("UPDATE {0} SET FRIGHT = 0 - FRIGHT WHERE FRIGHT >= {1} AND FRIGHT <= {2}", text2, num4, num5);
			list.Add(new SqlObject(text3, new List<SqlParam>()));
			if (num2 < num4)
			{
				// On a leftward move, the nodes from the subtree's new start up to its old start
				// move right by the subtree width.
				text3 = string.Format("UPDATE {0} SET FLEFT = FLEFT + {1} WHERE FLEFT >= {2} AND FLEFT < {3}", new object[]
				{
					text2,
					num9,
					num7,
					num4
				});
				list.Add(new SqlObject(text3, new List<SqlParam>()));
				text3 = string.Format("UPDATE {0} SET FRIGHT = FRIGHT + {1} WHERE FRIGHT >= {2} AND FRIGHT < {3}", new object[]
				{
					text2,
					num9,
					num7,
					num4
				});
				list.Add(new SqlObject(text3, new List<SqlParam>()));
			}
			else
			{
				// On a rightward move, the nodes after the subtree up to its new end move left by
				// the subtree width.
				text3 = string.Format("UPDATE {0} SET FLEFT = FLEFT - {1} WHERE FLEFT > {2} AND FLEFT <= {3}", new object[]
				{
					text2,
					num9,
					num5,
					num8
				});
				list.Add(new SqlObject(text3, new List<SqlParam>()));
				text3 = string.Format("UPDATE {0} SET FRIGHT = FRIGHT - {1} WHERE  FRIGHT > {2} AND FRIGHT <= {3}", new object[]
				{
					text2,
					num9,
					num5,
					num8
				});
				list.Add(new SqlObject(text3, new List<SqlParam>()));
			}
			// The parked negative values are restored, and the move offset is added: -v becomes v
			// + num6.
			text3 = string.Format("UPDATE {0} SET FLEFT = 0 - FLEFT + {1} WHERE FLEFT >= {2} AND FLEFT <= {3}", new object[]
			{
				text2,
				num6,
				-num5,
				-num4
			});
			list.Add(new SqlObject(text3, new List<SqlParam>()));
			text3 = string.Format("UPDATE {0} SET FRIGHT = 0 - FRIGHT + {1} WHERE FRIGHT >= {2} AND FRIGHT <= {3}", new object[]
			{
				text2,
				num6,
				-num5,
				-num4
			});
			list.Add(new SqlObject(text3, new List<SqlParam>()));
			// The statements are order-dependent and run in one batch: park, shift, then restore.
			// Reordering them would corrupt the numbering.
			DBUtils.ExecuteBatch(base.Context, list);
		}

		/// <summary>
		/// Gives the first new record the slot just before its parent's right value. Only
		/// dataEntities[0] is numbered.
		/// </summary>
		protected void InsertTVRelationTable(DynamicObject[] dataEntities)
		{
			if (dataEntities.Length < 1)
			{
				return;
			}
			string pkFieldName = base.BusinessInfo.GetForm().PkFieldName;
			DynamicProperty primaryKey = dataEntities[0].DynamicObjectType.PrimaryKey;
			string text = primaryKey.GetValue(dataEntities[0]).ToString();
			string text2 = base.BusinessInfo.Entrys[0].TableName + "_TVRelation";
			string text3 = "";
			long num = 1L;
			string parentKey = base.BusinessInfo.GetField("FParentID").PropertyName;
			string text4 = "";
			if (dataEntities[0][parentKey] != null)
			{
				text4 = ((DynamicObject)dataEntities[0][parentKey])["Id"].ToString();
			}
			// A parent id that is empty or "0" means a root node. It goes after the current
			// maximum, so an empty table gives 1 and 2.
			if (text4.Trim() != "" && text4.Trim() != "0")
			{
				text3 = string.Format("select FRight From {0} where {1} = '{2}'", text2, pkFieldName, EscapeLiteral(text4));
			}
			else
			{
				text3 = string.Format("select isnull( Max(FRight),0) + 1 as FRight From {0} ", text2);
			}
			DataTable dataTable = DBUtils.ExecuteDataSet(base.Context, text3).Tables[0];
			if (dataTable != null && dataTable.Rows.Count > 0)
			{
				// If the lookup returns nothing or the value does not parse, TryParse leaves num
				// at 0 rather than the initial 1.
				long.TryParse(dataTable.Rows[0][0].ToString(), out num);
			}
			List<SqlObject> list = new List<SqlObject>();
			// Every value at or after the insert point moves up by 2, which makes room. For
			// example, if the parent's right value is 5, the new node gets 5 and 6 and the parent
			// becomes 7.
			text3 = string.Format("update {0} set FRight=FRight+2 where FRight>={1}", text2, num);
			SqlObject item = new SqlObject(text3, new List<SqlParam>());
			list.Add(item);
			text3 = string.Format("update {0} set FLeft=FLeft+2 where FLeft>={1}", text2, num);
			item = new SqlObject(text3, new List<SqlParam>());
			list.Add(item);
			text3 = string.Format("Insert Into {0}({1},FLeft,FRight) Values(@FId,{2},{3})", new object[]
			{
				text2,
				pkFieldName,
				num,
				num + 1L
			});
			List<SqlParam> insertParams = new List<SqlParam>();
			insertParams.Add(new SqlParam("@FId", DbType.String, text));
			item = new SqlObject(text3, insertParams);
			list.Add(item);
			DBUtils.ExecuteBatch(base.Context, list);
		}

		/// <summary>
		/// Doubles single quotes for values placed inside quoted SQL literals. Null is passed
		/// through unchanged.
		/// </summary>
		private static string EscapeLiteral(string value)
		{
			return value == null ? value : value.Replace("'", "''");
		}
	}
}
namespace Kingdee.BOS.App.Core
{
	/// <summary>
	/// Saves one user's parameter object as XML. An empty Id inserts a new row. Any other value
	/// updates that row by FID.
	/// </summary>
	internal class UserParaByIdSave : AbstractSave
	{
		public string ParameterObjId { get; set; }

		public long UserId { get; set; }

		public string Id { get; set; }

		public string ReturnId { get; set; }

		public UserParaByIdSave(Context ctx) : base(ctx)
		{
		}

		protected override void ExecuteOperatinTransaction(DynamicObject[] objs)
		{
			string cachekey = UserParameterUtils.ReturnUserParameterCacheKey(this.UserId, this.BusinessInfo.GetForm().Id, this.ParameterObjId, "");
			string text = "";
			DcxmlBinder dcxmlBinder = new DynamicObjectDcxmlBinder(this.BusinessInfo);
			dcxmlBinder.OnlyDbProperty = false;
			DcxmlSerializer dcxmlSerializer = new DcxmlSerializer(dcxmlBinder);
			// Culture 2052 is fixed, so the XML does not depend on the caller's culture.
			CultureInfo cultureInfo = new CultureInfo(2052);
			dcxmlBinder.Culture = cultureInfo;
			string xml = dcxmlSerializer.SerializeToString(objs[0], null);
			StringBuilder stringBuilder = new StringBuilder();
			List<SqlParam> list = new List<SqlParam>();
			// Only the empty string inserts. A null Id falls through to the update branch.
			if (objs[0] != null && this.Id == "")
			{
				text = SequentialGuid.NewGuid().ToString();
				stringBuilder.Append(string.Format("INSERT INTO {0} (FId, FParameterObjId, FUserId,FParameters) ", "T_BAS_UserParameter"));
				stringBuilder.Append("  VALUES (@FId, @FParameterObjId, @FUserId,  @FParameters)");
				list.Add(new SqlParam("@FId", DbType.String, text));
				list.Add(new SqlParam("@FParameterObjId", DbType.String, this.ParameterObjId));
				list.Add(new SqlParam("@FUserId", DbType.Int64, this.UserId));
				list.Add(new SqlParam("@FParameters", DbType.Xml, xml));
			}
			else
			{
				text = this.Id;
				stringBuilder.Append(string.Format("UPDATE {0} SET FPARAMETERS = @FParameters", "T_BAS_UserParameter"));
				stringBuilder.Append(" WHERE FID = @FId");
				list.Add(new SqlParam("@FParameters", DbType.Xml, xml));
				list.Add(new SqlParam("@FId", DbType.String, text));
			}
			DBUtils.Execute(this.Ctx, stringBuilder.ToString(), list);
			// ReturnId holds the row id, either newly made or given, so the caller can update the
			// same row next time.
			this.ReturnId = text;
			CacheUtil.ClearCache(this.Ctx.GetDBCacheKey(), UserParameterUtils.RuturnUserParameterRegion(), cachekey);
		}

		protected override void AddValidators(List<AbstractValidator> validators)
		{
			List<Field> fieldList = this.BusinessInfo.GetFieldList();
			foreach (Field field in fieldList)
			{
				if (field.DynamicProperty != null)
				{
					List<AbstractValidator> collection = base.BuildFieldValidation(field, new Dictionary<string, BillTypeFieldControl>(StringComparer.InvariantCultureIgnoreCase));
					validators.AddRange(collection);
				}
			}
			int entryCount = this.BusinessInfo.GetEntryCount();
			for (int i = 0; i < entryCount; i++)
			{
				Entity entity = this.BusinessInfo.GetEntity(i);
				if (entity != null && entity.EntityType == EntityType.EntityType_Main)
				{
					validators.AddRange(entity.GetValidators());
				}
			}
			base.AddValidators(validators);
		}
	}
}
namespace Kingdee.BOS.App.Core
{
	/// <summary>
	/// Saves parameters per user, object and key by deleting the matching rows and inserting one
	/// new row. This leaves at most one row for each combination.
	/// </summary>
	public class UserParaByKeySave : AbstractSave
	{
		public string ParameterObjId { get; set; }

		public long UserId { get; set; }

		public string Key { get; set; }

		public string UserParamterTable { get; set; }

		public UserParaByKeySave(Context ctx) : base(ctx)
		{
			this.UserParamterTable = "T_BAS_UserParameter";
		}

		protected override void ExecuteOperatinTransaction(DynamicObject[] objs)
		{
			string cachekey = UserParameterUtils.ReturnUserParameterCacheKey(this.UserId, this.BusinessInfo.GetForm().Id, this.ParameterObjId, this.Key);
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendFormat("DELETE FROM {0}", this.UserParamterTable);
			stringBuilder.Append(" WHERE FParameterObjId = @FParameterObjId  AND FUserId = @FUserId");
			// A blank key matches rows whose key is null, empty or a single space. This mirrors
			// the DBNull that is written below.
			if (!string.IsNullOrWhiteSpace(this.Key))
			{
				stringBuilder.Append(" AND FKey = @FKEY");
			}
			else
			{
				stringBuilder.Append(" AND (FKey is null or FKey ='' or FKey =' ')");
			}
			List<SqlParam> list = new List<SqlParam>();
			list.Add(new SqlParam("@FParameterObjId", KDDbType.String, this.ParameterObjId));
			list.Add(new SqlParam("@FUserId", KDDbType.Int64, this.UserId));
			// IsNullOrEmpty is used here, but the SQL check above uses IsNullOrWhiteSpace. A
			// whitespace-only key therefore adds a parameter that the statement does not use.
			if (!string.IsNullOrEmpty(this.Key))
			{
				list.Add(new SqlParam("@FKEY", KDDbType.String, this.Key));
			}
			DBUtils.Execute(this.Ctx, stringBuilder.ToString(), list);
			DcxmlBinder dcxmlBinder = new DynamicObjectDcxmlBinder(this.BusinessInfo);
			dcxmlBinder.OnlyDbProperty = false;
			DcxmlSerializer dcxmlSerializer = new DcxmlSerializer(dcxmlBinder);
			CultureInfo cultureInfo = new CultureInfo(2052);
			dcxmlBinder.Culture = cultureInfo;
			string xml = dcxmlSerializer.SerializeToString(objs[0], null);
			stringBuilder.Clear();
			stringBuilder.Append(string.Format("INSERT INTO {0} (FId, FParameterObjId, FUserId,FParameters,FKEY) ", this.UserParamterTable));
			stringBuilder.Append("  VALUES (@FId, @FParameterObjId, @FUserId,  @FParameters,@FKEY)");
			List<SqlParam> list2 = new List<SqlParam>();
			list2.Add(new SqlParam("@FId", DbType.String, SequentialGuid.NewGuid().ToString()));
			list2.Add(new SqlParam("@FParameterObjId", DbType.String, this.ParameterObjId));
			list2.Add(new SqlParam("@FUserId", DbType.Int64, this.UserId));
			list2.Add(new SqlParam("@FParameters", DbType.Xml, xml));
			list2.Add(new SqlParam("@FKEY", DbType.String, string.IsNullOrWhiteSpace(this.Key) ? (object)DBNull.Value : this.Key));
			DBUtils.Execute(this.Ctx, stringBuilder.ToString(), list2);
			bool clearFormParameter = false;
			if (objs[0] != null && objs[0].DynamicObjectType.Properties.ContainsKey("FAutoSaveLayout"))
			{
				// Turning off automatic layout saving also removes the saved form parameters for
				// this object. That delete uses Ctx.UserId, not the UserId property.
				clearFormParameter = !(bool)objs[0]["FAutoSaveLayout"];
			}
			if (clearFormParameter)
			{
				string sql = string.Format("DELETE FROM {0} WHERE FParaObjId = @FParaObjId  AND FUserId = @FUserId", "T_BAS_FormParameter");
				List<SqlParam> formParams = new List<SqlParam>();
				formParams.Add(new SqlParam("@FParaObjId", KDDbType.String, this.ParameterObjId));
				formParams.Add(new SqlParam("@FUserId", KDDbType.Int64, this.Ctx.UserId));
				DBUtils.Execute(this.Ctx, sql, formParams);
			}
			List<string> list3 = new List<string>();
			list3.Add(cachekey);
			// Both the cache key and its "_EMPTY" variant are cleared, so a cached "no value"
			// entry is not served after the save.
			list3.Add(cachekey + "_EMPTY");
			new BusinessDataService().ClearCache(UserParameterUtils.RuturnUserParameterRegion(), this.Ctx.GetDBCacheKey(), list3);
		}

		protected override void AddValidators(List<AbstractValidator> validators)
		{
			List<Field> fieldList = this.BusinessInfo.GetFieldList();
			foreach (Field field in fieldList)
			{
				if (field.DynamicProperty != null)
				{
					List<AbstractValidator> collection = base.BuildFieldValidation(field, new Dictionary<string, BillTypeFieldControl>(StringComparer.InvariantCultureIgnoreCase));
					validators.AddRange(collection);
				}
			}
			int entryCount = this.BusinessInfo.GetEntryCount();
			for (int i = 0; i < entryCount; i++)
			{
				Entity entity = this.BusinessInfo.GetEntity(i);
				if (entity != null && entity.EntityType == EntityType.EntityType_Main)
				{
					validators.AddRange(entity.GetValidators());
				}
			}
			base.AddValidators(validators);
		}
	}
}
namespace Kingdee.BOS.App.Core
{
	public class OrgRefFieldConfig
	{
		public string FieldKey { get; set; }

		public short ControlTypeId { get; set; }

		public string DefaultValue { get; set; }
	}
}
namespace Kingdee.BOS.App.Core
{
	public class BillInfo
	{
		public BusinessInfo BusinessInfo { get; set; }

		public Context CTX { get; set; }

		public DynamicObject DObj { get; set; }
	}
}
