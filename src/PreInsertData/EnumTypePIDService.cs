/*
 * Gathers the enumeration behind every combo field of a form, both on the form itself and in its
 * filter grids, and turns them into pre-insert data; it also writes such data back into the enum
 * tables. Generate builds either locale-specific entries (EnumType_L) or base entries (EnumType),
 * depending on the locale check of the base class. ExecuteUpdate takes one such data object and
 * loads the stored enum for each type through GetEnumTypeObj. For each type and each item it
 * queues a delete followed by an insert, except where the stored row is a system preset that is
 * already filled in. All queued statements then run in a single batch.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.PreInsertData;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.App.Core.PreInsertData
{
	/// <summary>
	/// Pre-insert service for enumeration metadata; it plugs into AbstractInsertDataService and
	/// relies on its locale checks and shared result list.
	/// </summary>
	public class EnumTypePIDService : AbstractInsertDataService
	{
		public override IEnumerable<IPreInsertData> Generate(Context ctx, FormMetadata metaData, int iLocaleId)
		{
			// When the configuration disables pre-insert export, the method returns null rather
			// than an empty list.
			bool isDisablePreInsertExport = KDConfiguration.Current.IsDisablePreInsertExport;
			IEnumerable<IPreInsertData> result;
			if (isDisablePreInsertExport)
			{
				result = null;
			}
			else
			{
				IEnumerable<ComboField> formComboFields = from p in metaData.BusinessInfo.GetFieldList()
				where p is ComboField
				select (ComboField)p;
				IEnumerable<FilterGridAppearance> filterGrids = from p in metaData.GetLayoutInfo().Appearances
				where p is FilterGridAppearance
				select (FilterGridAppearance)p;
				// Flattens every filter grid's columns and keeps those bound to a combo field;
				// columns with no field are dropped before the cast.
				IEnumerable<ComboField> gridComboFields = from a in (from grid in filterGrids
				from column in grid.FieldList
				select new
				{
					grid,
					column
				}).Where(a => a.column.Field != null && a.column.Field is ComboField)
				select (ComboField)a.column.Field;
				// Form fields go in first, so when the same enum also appears in a grid, the
				// form's copy is the one ContainType later sees as already present.
				List<ComboField> comboFields = new List<ComboField>();
				comboFields.AddRange(formComboFields);
				comboFields.AddRange(gridComboFields);
				result = this.Generate(ctx, comboFields, iLocaleId);
			}
			return result;
		}

		/// <summary>
		/// Builds one entry per distinct enum. Fields with no enum object or no enum type name are
		/// ignored. It returns null, not an empty list, when the input is empty or nothing survives
		/// the filters.
		/// </summary>
		private IEnumerable<IPreInsertData> Generate(Context ctx, List<ComboField> fields, int iLocaleId)
		{
			IEnumerable<IPreInsertData> result;
			if (ListUtils.IsEmpty<ComboField>(fields))
			{
				result = null;
			}
			else
			{
				// The locale-specific branch carries names and captions for iLocaleId; the other
				// branch carries category, values, sequence and invalid flags.
				if (base.IsGenerateMultiLanguageObject(iLocaleId))
				{
					EnumTypes_L enumTypes_L = new EnumTypes_L();
					EnumType_L enumType_L = null;
					foreach (ComboField comboField in fields)
					{
						if (!(comboField.EnumObject == null || StringUtils.IsEmpty(comboField.EnumType)))
						{
							enumType_L = new EnumType_L();
							enumType_L.LocaleId = iLocaleId;
							// CDT is stamped with the current local time as a string, so each
							// entry gets its own generation time.
							enumType_L.CDT = DateTime.Now.ToString();
							enumType_L.SetValue(comboField.EnumObject);
							if (!enumTypes_L.ContainType(enumType_L))
							{
								// A localized entry is kept if it has either a name or at least
								// one item. In the base branch, by contrast, at least one item is
								// required.
								if (!StringUtils.IsEmpty(enumType_L.Name) || !ListUtils.IsEmpty<EnumDetail_L>(enumType_L.items))
								{
									enumTypes_L.items.Add(enumType_L);
								}
							}
						}
					}
					if (ListUtils.IsEmpty<IPreInsertData>(enumTypes_L.items))
					{
						result = null;
					}
					else
					{
						result = enumTypes_L.items;
					}
				}
				else
				{
					EnumTypes enumTypes = new EnumTypes();
					EnumType enumType = null;
					foreach (ComboField comboField in fields)
					{
						if (!(comboField.EnumObject == null || StringUtils.IsEmpty(comboField.EnumType)))
						{
							enumType = new EnumType();
							enumType.SetValue(comboField.EnumObject);
							enumType.CDT = DateTime.Now.ToString();
							// An enum with no items is dropped even when it is not yet in the
							// collection.
							if (!ListUtils.IsEmpty<EnumDetail>(enumType.items) && !enumTypes.ContainType(enumType))
							{
								enumTypes.items.Add(enumType);
							}
						}
					}
					if (ListUtils.IsEmpty<IPreInsertData>(enumTypes.items))
					{
						result = null;
					}
					else
					{
						result = enumTypes.items;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Applies one pre-insert data object to the database. For null data, the base result list
		/// is returned unchanged and nothing is executed.
		/// </summary>
		public override List<ExecuteResult> ExecuteUpdate(Context ctx, IPreInsertData data, bool bAddNotExistsData)
		{
			List<ExecuteResult> result;
			if (data == null)
			{
				result = base._results;
			}
			else
			{
				new BusinessDataReader(ctx);
				new SaveService();
				List<SqlObject> sqlObjects = new List<SqlObject>();
				List<IPreInsertData> dataItems = null;
				// The {0} slot only receives fixed table names through string.Format; every value
				// goes through SQL parameters.
				string deleteLocaleTypeSql = "DELETE FROM {0} WHERE FID=@FID AND FLOCALEID=@FLOCALEID";
				string insertLocaleTypeSql = "INSERT INTO {0}(FPKID,FID,FLOCALEID,FNAME) VALUES (@FPKID,@FID,@FLOCALEID,@FNAME) ";
				string deleteLocaleItemSql = "DELETE FROM {0} WHERE FENUMID=@FENUMID AND FLOCALEID=@FLOCALEID";
				string insertLocaleItemSql = "INSERT INTO {0}(FPKID,FENUMID,FLOCALEID,FCAPTION) VALUES (@FPKID,@FENUMID,@FLOCALEID,@FCAPTION) ";
				if (base.IsMultiLanguageObject(data))
				{
					EnumTypes_L enumTypes_L = data as EnumTypes_L;
					if (enumTypes_L == null)
					{
						// A data object of another type is turned into a list by the base class's
						// CreateListPreDataStruct, and each element is then cast to EnumType_L.
						dataItems = base.CreateListPreDataStruct(data);
					}
					else
					{
						dataItems = enumTypes_L.items;
					}
					foreach (EnumType_L enumType_L in dataItems)
					{
						EnumObject enumTypeObj = this.GetEnumTypeObj(ctx, enumType_L.Id);
						// The type name row is written only when PkId is present and not "0".
						// Items are still processed when the type row is skipped.
						if (!StringUtils.IsEmpty(enumType_L.PkId) && !StringUtils.EqualsIgnoreCase(enumType_L.PkId, "0"))
						{
							// The stored name is replaced when the enum is missing, when its name
							// for this locale is blank, or when it is not preset. For example, a
							// preset enum that already has a name in locale L keeps that name,
							// while one with a blank name in L is rewritten.
							if (enumTypeObj == null || ObjectUtils.IsNullOrEmptyOrWhiteSpace(enumTypeObj.Name[enumType_L.LocaleId]) || enumTypeObj.IsSysPreset == "0")
							{
								// Deleting by id and locale before inserting means a second run
								// replaces the row instead of adding a duplicate.
								sqlObjects.Add(new SqlObject(string.Format(deleteLocaleTypeSql, "T_META_FORMENUM_L"), new List<SqlParam>
								{
									new SqlParam("@FID", DbType.String, enumType_L.Id),
									new SqlParam("@FLOCALEID", DbType.Int32, enumType_L.LocaleId)
								}));
								sqlObjects.Add(new SqlObject(string.Format(insertLocaleTypeSql, "T_META_FORMENUM_L"), new List<SqlParam>
								{
									new SqlParam("@FPKID", DbType.String, enumType_L.PkId),
									new SqlParam("@FID", DbType.String, enumType_L.Id),
									new SqlParam("@FLOCALEID", DbType.Int32, enumType_L.LocaleId),
									new SqlParam("@FNAME", DbType.String, enumType_L.Name)
								}));
							}
						}
						foreach (EnumDetail_L enumDetail_L in enumType_L.items)
						{
							// Items without a PkId are skipped entirely.
							if (!StringUtils.IsEmpty(enumDetail_L.PkId))
							{
								EnumItem enumItem = null;
								if (enumTypeObj != null)
								{
									// Stored items are matched to incoming ones by EnumId,
									// ignoring case.
									enumItem = enumTypeObj.Items.FirstOrDefault((EnumItem item) => StringUtils.EqualsIgnoreCase(item.EnumId, enumDetail_L.Id));
								}
								if (enumItem == null || ObjectUtils.IsNullOrEmptyOrWhiteSpace(enumItem.Caption[enumDetail_L.LocaleId]) || !enumItem.IsSysPreSet)
								{
									sqlObjects.Add(new SqlObject(string.Format(deleteLocaleItemSql, "T_META_FORMENUMITEM_L"), new List<SqlParam>
									{
										new SqlParam("@FENUMID", DbType.String, enumDetail_L.Id),
										new SqlParam("@FLOCALEID", DbType.Int32, enumDetail_L.LocaleId)
									}));
									sqlObjects.Add(new SqlObject(string.Format(insertLocaleItemSql, "T_META_FORMENUMITEM_L"), new List<SqlParam>
									{
										new SqlParam("@FPKID", DbType.String, enumDetail_L.PkId),
										new SqlParam("@FENUMID", DbType.String, enumDetail_L.Id),
										new SqlParam("@FLOCALEID", DbType.Int32, enumDetail_L.LocaleId),
										new SqlParam("@FCAPTION", DbType.String, enumDetail_L.Name)
									}));
								}
							}
						}
					}
					// Nothing reaches the database until every statement is queued; an empty queue
					// means no call at all.
					if (!ListUtils.IsEmpty<SqlObject>(sqlObjects))
					{
						DBUtils.ExecuteBatch(ctx, sqlObjects);
					}
					result = base._results;
				}
				else
				{
					EnumTypes enumTypes = data as EnumTypes;
					if (enumTypes == null)
					{
						dataItems = base.CreateListPreDataStruct(data);
					}
					else
					{
						dataItems = enumTypes.items;
					}
					string deleteTypeSql = "DELETE FROM {0} WHERE FID=@FID";
					// Rows inserted here always get FISSYSPRESET '1'. On a later run the check
					// below then leaves such a type alone, because its Id is set and it is no
					// longer "0".
					string insertTypeSql = "INSERT INTO {0}(FID,FCATEGORY,FISSYSPRESET) VALUES (@FID,@FCATEGORY,'1')";
					string deleteItemSql = "DELETE FROM {0} WHERE FID=@FID AND FENUMID=@FENUMID";
					string insertItemSql = "INSERT INTO {0}(FID,FENUMID,FVALUE,FSEQ,FINVALID) VALUES (@FID,@FENUMID,@FVALUE,@FSEQ,@FINVALID)";
					foreach (EnumType enumType in dataItems)
					{
						EnumObject enumTypeObj = this.GetEnumTypeObj(ctx, enumType.Id);
						// Unlike the localized branch, this one checks the stored Id instead of a
						// localized name.
						if (enumTypeObj == null || ObjectUtils.IsNullOrEmptyOrWhiteSpace(enumTypeObj.Id) || enumTypeObj.IsSysPreset == "0")
						{
							sqlObjects.Add(new SqlObject(string.Format(deleteTypeSql, "T_META_FORMENUM"), new List<SqlParam>
							{
								new SqlParam("@FID", DbType.String, enumType.Id)
							}));
							sqlObjects.Add(new SqlObject(string.Format(insertTypeSql, "T_META_FORMENUM"), new List<SqlParam>
							{
								new SqlParam("@FID", DbType.String, enumType.Id),
								new SqlParam("@FCATEGORY", DbType.String, enumType.Category)
							}));
						}
						foreach (EnumDetail enumDetail in enumType.items)
						{
							EnumItem enumItem = null;
							if (enumTypeObj != null)
							{
								enumItem = enumTypeObj.Items.FirstOrDefault((EnumItem item) => StringUtils.EqualsIgnoreCase(item.EnumId, enumDetail.DetailId));
							}
							// A stored item is protected only by its preset flag; its value is
							// overwritten whenever that flag is off or the item is new.
							if (enumItem == null || !enumItem.IsSysPreSet)
							{
								sqlObjects.Add(new SqlObject(string.Format(deleteItemSql, "T_META_FORMENUMITEM"), new List<SqlParam>
								{
									new SqlParam("@FID", DbType.String, enumDetail.Id),
									new SqlParam("@FENUMID", DbType.String, enumDetail.DetailId)
								}));
								sqlObjects.Add(new SqlObject(string.Format(insertItemSql, "T_META_FORMENUMITEM"), new List<SqlParam>
								{
									new SqlParam("@FID", DbType.String, enumDetail.Id),
									new SqlParam("@FENUMID", DbType.String, enumDetail.DetailId),
									new SqlParam("@FVALUE", DbType.String, enumDetail.Value),
									new SqlParam("@FSEQ", DbType.Int32, enumDetail.Seq),
									new SqlParam("@FINVALID", DbType.String, enumDetail.Invalid ? "1" : "0")
								}));
							}
						}
					}
					if (!ListUtils.IsEmpty<SqlObject>(sqlObjects))
					{
						DBUtils.ExecuteBatch(ctx, sqlObjects);
					}
					result = base._results;
				}
			}
			return result;
		}

		/// <summary>
		/// Loads the stored enum with a fresh reader and with not-found exceptions turned off, so a
		/// missing id gives null, which every caller checks. It runs once per enum type.
		/// </summary>
		private EnumObject GetEnumTypeObj(Context ctx, string fid)
		{
			BusinessDataReader businessDataReader = new BusinessDataReader(ctx);
			OperateOption operateOption = OperateOption.Create();
			OperateOptionUtils.SetThrowExceptionWhenNotFind(operateOption, false);
			return (EnumObject)businessDataReader.LoadSingle(fid, EnumObject.EnumObjectType, false, operateOption);
		}

		/// <summary>
		/// Adds nothing beyond the base class's clearing.
		/// </summary>
		public override List<ExecuteResult> Clear(Context ctx)
		{
			return base.Clear(ctx);
		}
	}
}
