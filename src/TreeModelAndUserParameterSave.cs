/*
 * Keeps a nested-set numbering table in step with tree-model records and stores per-user parameter
 * objects as serialized XML. After a save, the tree plug-in gives each new record a leaf slot (a
 * pair of left and right numbers) in the main table's companion "_TVRelation" table. For each
 * existing record whose parent changed, it moves the record's whole subtree to a new slot. The two
 * save operations serialize the first data object, write it into a user parameter table and clear
 * the matching cache entries afterwards. Two small classes only group related values.
 */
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
		/// <summary>
		/// Each record is handled in its own call with its own query and batch, so each later
		/// insert or move reads numbers that already include the earlier shifts.
		/// </summary>
		public override void EndOperationTransaction(EndOperationTransactionArgs e)
		{
			if (base.BusinessInfo.GetForm().UseTreeModel)
			{
				// Entities not loaded from the database count as created by this save and get a
				// fresh slot; loaded ones may need moving.
				IEnumerable<DynamicObject> newEntities = from p in e.DataEntitys
				where !p.DataEntityState.FromDatabase
				select p;

				if (!newEntities.IsEmpty<DynamicObject>())
				{
					foreach (DynamicObject dataEntity in newEntities.ToArray<DynamicObject>())
					{
						this.InsertTVRelationTable(new DynamicObject[] { dataEntity });
					}
				}

				IEnumerable<DynamicObject> loadedEntities = from p in e.DataEntitys
				where p.DataEntityState.FromDatabase
				select p;

				if (!loadedEntities.IsEmpty<DynamicObject>())
				{
					foreach (DynamicObject dataEntity in loadedEntities.ToArray<DynamicObject>())
					{
						this.MoveTVRelation(new DynamicObject[] { dataEntity });
					}
				}
			}
		}

		/// <summary>
		/// Moves one record's subtree under its new parent by rewriting FLEFT and FRIGHT for every
		/// affected row in one batch; only the first element of the array is used.
		/// </summary>
		protected void MoveTVRelation(DynamicObject[] dataEntities)
		{
			if (dataEntities.Length < 1)
			{
				return;
			}
			string parentKey = base.BusinessInfo.GetField("FParentID").PropertyName;

			// The subtree is renumbered only when the parent property is dirty in this save; any
			// other edit returns here.
			IDataEntityProperty dataEntityProperty = (from p in dataEntities[0].DataEntityState.GetDirtyProperties()
			where p.Name.Equals(parentKey, StringComparison.OrdinalIgnoreCase)
			select p).FirstOrDefault<IDataEntityProperty>();

			if (dataEntityProperty == null)
			{
				return;
			}
			string pkFieldName = base.BusinessInfo.GetForm().PkFieldName;
			DynamicProperty primaryKey = dataEntities[0].DynamicObjectType.PrimaryKey;
			string recordId = primaryKey.GetValue(dataEntities[0]).ToString();
			// The relation table takes its name from the first entry's table plus "_TVRelation"
			// and holds the key, FLEFT and FRIGHT of each record.
			string relationTable = base.BusinessInfo.Entrys[0].TableName + "_TVRelation";
			string sql = "";
			DataTable dataTable = null;
			string newParentId = "";
			string oldParentId = "";
			// Reads FPARENTID as stored in the main table; unless exactly one row comes back, the
			// old parent stays empty.
			sql = string.Format("SELECT FPARENTID FROM {1} WHERE {2}='{3}'", new object[]
			{
				parentKey,
				base.BusinessInfo.Entrys[0].TableName,
				pkFieldName,
				EscapeLiteral(recordId)
			});
			dataTable = DBUtils.ExecuteDataSet(base.Context, sql).Tables[0];
			if (dataTable != null && dataTable.Rows.Count == 1)
			{
				oldParentId = dataTable.Rows[0][0].ToString();
			}
			// A null parent reference leaves the new parent empty, so the record is treated as
			// having no parent.
			if (dataEntities[0][parentKey] != null)
			{
				newParentId = ((DynamicObject)dataEntities[0][parentKey])["Id"].ToString();
			}
			// Same parent before and after means the numbering is already right.
			if (newParentId.Equals(oldParentId))
			{
				return;
			}
			long newParentLeft = 0L;
			long newParentRight = 0L;
			long oldParentRight = 0L;
			long nodeLeft = 0L;
			long nodeRight = 0L;
			// One query fetches the rows of the old parent, the new parent and the node itself;
			// DataTable.Select then picks each one out by key.
			sql = string.Format("select {0}, FLEFT, FRIGHT From {1} where {0} IN ('{2}','{3}', '{4}')", new object[]
			{
				pkFieldName,
				relationTable,
				EscapeLiteral(oldParentId),
				EscapeLiteral(newParentId),
				EscapeLiteral(recordId)
			});
			dataTable = DBUtils.ExecuteDataSet(base.Context, sql).Tables[0];
			if (dataTable == null)
			{
				return;
			}
			DataRow[] rows = null;
			rows = dataTable.Select(string.Format(" {0} = '{1}'", pkFieldName, EscapeLiteral(oldParentId)));
			if (rows.Length > 0)
			{
				Convert.ToInt64(rows[0]["FLEFT"]);
				// oldParentRight is the old parent's right value.
				oldParentRight = Convert.ToInt64(rows[0]["FRIGHT"]);
			}
			rows = dataTable.Select(string.Format(" {0} = '{1}'", pkFieldName, EscapeLiteral(recordId)));
			if (rows.Length > 0)
			{
				nodeLeft = Convert.ToInt64(rows[0]["FLEFT"]);
				nodeRight = Convert.ToInt64(rows[0]["FRIGHT"]);
			}
			rows = dataTable.Select(string.Format(" {0} = '{1}'", pkFieldName, EscapeLiteral(newParentId)));
			if (rows.Length > 0)
			{
				newParentLeft = Convert.ToInt64(rows[0]["FLEFT"]);
				newParentRight = Convert.ToInt64(rows[0]["FRIGHT"]);
			}
			else
			{
				// Without a relation row for the new parent, the node goes under a virtual root
				// that spans the whole table: left 0, right one past the largest FRIGHT. For
				// example, with a largest value of 20 and a node at 4..9, the offset is 11 and the
				// subtree lands at 15..20.
				newParentLeft = 0L;
				sql = string.Format("SELECT ISNULL(MAX(FRIGHT),0) + 1 FROM {0}", relationTable);
				dataTable = DBUtils.ExecuteDataSet(base.Context, sql).Tables[0];
				if (dataTable != null && dataTable.Rows.Count > 0)
				{
					newParentRight = Convert.ToInt64(dataTable.Rows[0][0]);
				}
				else
				{
					newParentRight = 1L;
				}
			}
			// If the new parent's right value is below the subtree's left value, the subtree moves to
			// lower numbers and starts just after the new parent's left value. Otherwise it moves to
			// higher numbers and ends just below the new parent's right value.
			long offset = (newParentRight < nodeLeft) ? (newParentLeft + 1L - nodeLeft) : (newParentRight - nodeRight - 1L);
			long newLeft = nodeLeft + offset;
			long newRight = nodeRight + offset;
			// width is the subtree width. For example, left 4 and right 9 give a width of 6, which
			// is how far the nodes in between shift the other way.
			long width = nodeRight - nodeLeft + 1L;
			List<SqlObject> sqlObjects = new List<SqlObject>();
			// The subtree's values are made negative so the shift updates below, which only touch
			// positive ranges, leave them alone. This relies on all stored values being positive,
			// which holds because slots start at 1.
			sql = string.Format("UPDATE {0} SET FLEFT = 0 - FLEFT WHERE FLEFT >= {1} AND FLEFT <= {2}", relationTable, nodeLeft, nodeRight);
			sqlObjects.Add(new SqlObject(sql, new List<SqlParam>()));
			sql = string.Format("UPDATE {0} SET FRIGHT = 0 - FRIGHT WHERE FRIGHT >= {1} AND FRIGHT <= {2}", relationTable, nodeLeft, nodeRight);
			sqlObjects.Add(new SqlObject(sql, new List<SqlParam>()));
			// Moving to lower numbers. For example, node 10..13 under new parent 2..5 gives an
			// offset of -7 and a width of 4. Values from 3 to 9 rise by 4, so the parent's right
			// becomes 9, and the subtree ends up at 3..6.
			if (newParentRight < nodeLeft)
			{
				sql = string.Format("UPDATE {0} SET FLEFT = FLEFT + {1} WHERE FLEFT >= {2} AND FLEFT < {3}", new object[]
				{
					relationTable,
					width,
					newLeft,
					nodeLeft
				});
				sqlObjects.Add(new SqlObject(sql, new List<SqlParam>()));
				sql = string.Format("UPDATE {0} SET FRIGHT = FRIGHT + {1} WHERE FRIGHT >= {2} AND FRIGHT < {3}", new object[]
				{
					relationTable,
					width,
					newLeft,
					nodeLeft
				});
				sqlObjects.Add(new SqlObject(sql, new List<SqlParam>()));
			}
			else
			{
				// Moving to higher numbers. For example, node 4..9 under new parent 12..15 gives
				// an offset of 5 and a width of 6. Values from 10 to 14 drop by 6, so the parent
				// becomes 6..15, and the subtree ends up at 9..14 inside it.
				sql = string.Format("UPDATE {0} SET FLEFT = FLEFT - {1} WHERE FLEFT > {2} AND FLEFT <= {3}", new object[]
				{
					relationTable,
					width,
					nodeRight,
					newRight
				});
				sqlObjects.Add(new SqlObject(sql, new List<SqlParam>()));
				sql = string.Format("UPDATE {0} SET FRIGHT = FRIGHT - {1} WHERE  FRIGHT > {2} AND FRIGHT <= {3}", new object[]
				{
					relationTable,
					width,
					nodeRight,
					newRight
				});
				sqlObjects.Add(new SqlObject(sql, new List<SqlParam>()));
			}
			// The parked negative values are restored, and the move offset is added: -v becomes v
			// + offset.
			sql = string.Format("UPDATE {0} SET FLEFT = 0 - FLEFT + {1} WHERE FLEFT >= {2} AND FLEFT <= {3}", new object[]
			{
				relationTable,
				offset,
				-nodeRight,
				-nodeLeft
			});
			sqlObjects.Add(new SqlObject(sql, new List<SqlParam>()));
			sql = string.Format("UPDATE {0} SET FRIGHT = 0 - FRIGHT + {1} WHERE FRIGHT >= {2} AND FRIGHT <= {3}", new object[]
			{
				relationTable,
				offset,
				-nodeRight,
				-nodeLeft
			});
			sqlObjects.Add(new SqlObject(sql, new List<SqlParam>()));
			// The batch keeps list order, so the park, shift and restore steps must stay in this
			// sequence.
			DBUtils.ExecuteBatch(base.Context, sqlObjects);
		}

		/// <summary>
		/// Gives one new record a leaf slot: it opens a gap of two numbers and inserts the record's
		/// left and right values into that gap.
		/// </summary>
		protected void InsertTVRelationTable(DynamicObject[] dataEntities)
		{
			if (dataEntities.Length < 1)
			{
				return;
			}
			string pkFieldName = base.BusinessInfo.GetForm().PkFieldName;
			DynamicProperty primaryKey = dataEntities[0].DynamicObjectType.PrimaryKey;
			string recordId = primaryKey.GetValue(dataEntities[0]).ToString();
			string relationTable = base.BusinessInfo.Entrys[0].TableName + "_TVRelation";
			string sql = "";
			long insertPoint = 1L;
			string parentKey = base.BusinessInfo.GetField("FParentID").PropertyName;
			string parentId = "";
			if (dataEntities[0][parentKey] != null)
			{
				parentId = ((DynamicObject)dataEntities[0][parentKey])["Id"].ToString();
			}
			// An empty parent or "0" marks a root record, which goes after the current largest
			// FRight. On an empty table this is 1, so the node gets 1..2.
			if (parentId.Trim() != "" && parentId.Trim() != "0")
			{
				// Under a parent, the insert point is the parent's FRight, so the record becomes
				// its last child.
				sql = string.Format("select FRight From {0} where {1} = '{2}'", relationTable, pkFieldName, EscapeLiteral(parentId));
			}
			else
			{
				sql = string.Format("select isnull( Max(FRight),0) + 1 as FRight From {0} ", relationTable);
			}
			DataTable dataTable = DBUtils.ExecuteDataSet(base.Context, sql).Tables[0];
			if (dataTable != null && dataTable.Rows.Count > 0)
			{
				// If the lookup returns nothing or the value does not parse, TryParse leaves insertPoint
				// at 0 rather than the initial 1.
				long.TryParse(dataTable.Rows[0][0].ToString(), out insertPoint);
			}
			List<SqlObject> sqlObjects = new List<SqlObject>();
			// Every value at or above the insert point moves up by 2. For example, a parent at
			// 3..8 becomes 3..10 and the new node takes 8..9.
			sql = string.Format("update {0} set FRight=FRight+2 where FRight>={1}", relationTable, insertPoint);
			SqlObject item = new SqlObject(sql, new List<SqlParam>());
			sqlObjects.Add(item);
			sql = string.Format("update {0} set FLeft=FLeft+2 where FLeft>={1}", relationTable, insertPoint);
			item = new SqlObject(sql, new List<SqlParam>());
			sqlObjects.Add(item);
			sql = string.Format("Insert Into {0}({1},FLeft,FRight) Values(@FId,{2},{3})", new object[]
			{
				relationTable,
				pkFieldName,
				insertPoint,
				insertPoint + 1L
			});
			List<SqlParam> insertParams = new List<SqlParam>();
			// The record key goes in as a parameter; only the table and column names and the
			// numbers are formatted into the SQL text.
			insertParams.Add(new SqlParam("@FId", DbType.String, recordId));
			item = new SqlObject(sql, insertParams);
			sqlObjects.Add(item);
			DBUtils.ExecuteBatch(base.Context, sqlObjects);
		}

		/// <summary>
		/// Doubles single quotes so a value can sit inside a quoted SQL literal; null comes back
		/// unchanged.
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
	/// Saves one user parameter object as a row addressed by its row id, inserting a new row or
	/// updating an existing one.
	/// </summary>
	internal class UserParaByIdSave : AbstractSave
	{
		public string ParameterObjId { get; set; }

		public long UserId { get; set; }

		public string Id { get; set; }

		/// <summary>
		/// Set after the statement runs to the id of the row written, whether newly generated or
		/// the given Id.
		/// </summary>
		public string ReturnId { get; set; }

		public UserParaByIdSave(Context ctx) : base(ctx)
		{
		}

		protected override void ExecuteOperatinTransaction(DynamicObject[] objs)
		{
			// The cache key is built with an empty key part, which differs from the keyed save
			// below.
			string cachekey = UserParameterUtils.ReturnUserParameterCacheKey(this.UserId, this.BusinessInfo.GetForm().Id, this.ParameterObjId, "");
			string rowId = "";
			DcxmlBinder dcxmlBinder = new DynamicObjectDcxmlBinder(this.BusinessInfo);
			// With OnlyDbProperty off, the binder writes non-database properties into the XML as
			// well, using the fixed culture set below.
			dcxmlBinder.OnlyDbProperty = false;
			DcxmlSerializer dcxmlSerializer = new DcxmlSerializer(dcxmlBinder);
			dcxmlBinder.Culture = new CultureInfo(2052);
			string xml = dcxmlSerializer.SerializeToString(objs[0], null);
			StringBuilder sqlBuilder = new StringBuilder();
			List<SqlParam> parameters = new List<SqlParam>();
			// Only an empty Id together with a non-null object inserts a new row with a new
			// sequential GUID. Any other Id, null included, updates the row whose FID equals it.
			if (objs[0] != null && this.Id == "")
			{
				rowId = SequentialGuid.NewGuid().ToString();
				sqlBuilder.Append(string.Format("INSERT INTO {0} (FId, FParameterObjId, FUserId,FParameters) ", "T_BAS_UserParameter"));
				sqlBuilder.Append("  VALUES (@FId, @FParameterObjId, @FUserId,  @FParameters)");
				parameters.Add(new SqlParam("@FId", DbType.String, rowId));
				parameters.Add(new SqlParam("@FParameterObjId", DbType.String, this.ParameterObjId));
				parameters.Add(new SqlParam("@FUserId", DbType.Int64, this.UserId));
				parameters.Add(new SqlParam("@FParameters", DbType.Xml, xml));
			}
			else
			{
				rowId = this.Id;
				sqlBuilder.Append(string.Format("UPDATE {0} SET FPARAMETERS = @FParameters", "T_BAS_UserParameter"));
				sqlBuilder.Append(" WHERE FID = @FId");
				parameters.Add(new SqlParam("@FParameters", DbType.Xml, xml));
				parameters.Add(new SqlParam("@FId", DbType.String, rowId));
			}
			DBUtils.Execute(this.Ctx, sqlBuilder.ToString(), parameters);
			this.ReturnId = rowId;
			// The cache is cleared after the database write, so the next read loads the new XML.
			CacheUtil.ClearCache(this.Ctx.GetDBCacheKey(), UserParameterUtils.RuturnUserParameterRegion(), cachekey);
		}

		/// <summary>
		/// Adds a field validator for each field backed by a dynamic property, then the validators
		/// of the main entities, then those of the base class.
		/// </summary>
		protected override void AddValidators(List<AbstractValidator> validators)
		{
			List<Field> fieldList = this.BusinessInfo.GetFieldList();
			foreach (Field field in fieldList)
			{
				if (field.DynamicProperty != null)
				{
					// An empty, case-insensitive map of bill-type field controls is passed for
					// each field.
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
	/// Saves one user parameter object for a parameter object id, a user and an optional key,
	/// replacing whatever rows matched before.
	/// </summary>
	public class UserParaByKeySave : AbstractSave
	{
		public string ParameterObjId { get; set; }

		public long UserId { get; set; }

		public string Key { get; set; }

		/// <summary>
		/// Defaults to T_BAS_UserParameter; both the delete and the insert use it, while the form
		/// parameter cleanup always uses T_BAS_FormParameter.
		/// </summary>
		public string UserParamterTable { get; set; }

		public UserParaByKeySave(Context ctx) : base(ctx)
		{
			this.UserParamterTable = "T_BAS_UserParameter";
		}

		protected override void ExecuteOperatinTransaction(DynamicObject[] objs)
		{
			string cachekey = UserParameterUtils.ReturnUserParameterCacheKey(this.UserId, this.BusinessInfo.GetForm().Id, this.ParameterObjId, this.Key);
			StringBuilder sqlBuilder = new StringBuilder();
			// The old rows are deleted and a fresh row is inserted, so this save leaves one row
			// for its id, user and key.
			sqlBuilder.AppendFormat("DELETE FROM {0}", this.UserParamterTable);
			sqlBuilder.Append(" WHERE FParameterObjId = @FParameterObjId  AND FUserId = @FUserId");
			if (!string.IsNullOrWhiteSpace(this.Key))
			{
				sqlBuilder.Append(" AND FKey = @FKEY");
			}
			else
			{
				// A blank key matches stored keys that are NULL, empty or a single space.
				sqlBuilder.Append(" AND (FKey is null or FKey ='' or FKey =' ')");
			}
			List<SqlParam> deleteParams = new List<SqlParam>();
			deleteParams.Add(new SqlParam("@FParameterObjId", KDDbType.String, this.ParameterObjId));
			deleteParams.Add(new SqlParam("@FUserId", KDDbType.Int64, this.UserId));
			if (!string.IsNullOrEmpty(this.Key))
			{
				deleteParams.Add(new SqlParam("@FKEY", KDDbType.String, this.Key));
			}
			DBUtils.Execute(this.Ctx, sqlBuilder.ToString(), deleteParams);
			DcxmlBinder dcxmlBinder = new DynamicObjectDcxmlBinder(this.BusinessInfo);
			dcxmlBinder.OnlyDbProperty = false;
			DcxmlSerializer dcxmlSerializer = new DcxmlSerializer(dcxmlBinder);
			dcxmlBinder.Culture = new CultureInfo(2052);
			string xml = dcxmlSerializer.SerializeToString(objs[0], null);
			sqlBuilder.Clear();
			sqlBuilder.Append(string.Format("INSERT INTO {0} (FId, FParameterObjId, FUserId,FParameters,FKEY) ", this.UserParamterTable));
			sqlBuilder.Append("  VALUES (@FId, @FParameterObjId, @FUserId,  @FParameters,@FKEY)");
			List<SqlParam> insertParams = new List<SqlParam>();
			insertParams.Add(new SqlParam("@FId", DbType.String, SequentialGuid.NewGuid().ToString()));
			insertParams.Add(new SqlParam("@FParameterObjId", DbType.String, this.ParameterObjId));
			insertParams.Add(new SqlParam("@FUserId", DbType.Int64, this.UserId));
			insertParams.Add(new SqlParam("@FParameters", DbType.Xml, xml));
			// A blank key is stored as NULL, which the blank-key delete condition matches on the
			// next save.
			insertParams.Add(new SqlParam("@FKEY", DbType.String, string.IsNullOrWhiteSpace(this.Key) ? (object)DBNull.Value : this.Key));
			DBUtils.Execute(this.Ctx, sqlBuilder.ToString(), insertParams);
			bool clearFormParameter = false;
			// When the object has FAutoSaveLayout set to false, saved form parameters for this
			// object are deleted. That delete uses the context's user, not the UserId property.
			if (objs[0] != null && objs[0].DynamicObjectType.Properties.ContainsKey("FAutoSaveLayout"))
			{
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
			// Both the key itself and its "_EMPTY" variant are cleared so neither cached form
			// outlives the new row.
			List<string> cacheKeys = new List<string>();
			cacheKeys.Add(cachekey);
			cacheKeys.Add(cachekey + "_EMPTY");
			new BusinessDataService().ClearCache(UserParameterUtils.RuturnUserParameterRegion(), this.Ctx.GetDBCacheKey(), cacheKeys);
		}

		/// <summary>
		/// Builds the same validator set as the by-id save: field validators, then main entity
		/// validators, then the base class's.
		/// </summary>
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
	/// Holds a field key, a control type id and a default value; it has no behaviour of its own.
	/// </summary>
	public class OrgRefFieldConfig
	{
		public string FieldKey { get; set; }

		public short ControlTypeId { get; set; }

		public string DefaultValue { get; set; }
	}
}
namespace Kingdee.BOS.App.Core
{
	/// <summary>
	/// Bundles a form's business metadata, a context and one data object so they can be passed
	/// around as a single value.
	/// </summary>
	public class BillInfo
	{
		public BusinessInfo BusinessInfo { get; set; }

		public Context CTX { get; set; }

		public DynamicObject DObj { get; set; }
	}
}
