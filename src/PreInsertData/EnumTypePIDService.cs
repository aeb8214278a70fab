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
	public class EnumTypePIDService : AbstractInsertDataService
	{
		public override IEnumerable<IPreInsertData> Generate(Context ctx, FormMetadata metaData, int iLocaleId)
		{
			bool isDisablePreInsertExport = KDConfiguration.Current.IsDisablePreInsertExport;
			IEnumerable<IPreInsertData> result;
			// When the configuration disables pre-insert export, nothing is generated.
			if (isDisablePreInsertExport)
			{
				result = null;
			}
			else
			{
				IEnumerable<ComboField> enumerable = from p in metaData.BusinessInfo.GetFieldList()
				where p is ComboField
				select (ComboField)p;
				IEnumerable<FilterGridAppearance> enumerable2 = from p in metaData.GetLayoutInfo().Appearances
				where p is FilterGridAppearance
				select (FilterGridAppearance)p;
				// Filter grid columns can be bound to combo fields too; those are added after the
				// form's own fields, so a form field wins when both share an enum.
				IEnumerable<ComboField> enumerable3 = from a in (from p in enumerable2
				from p1 in p.FieldList
				select new
				{
					p,
					p1
				}).Where(a => a.p1.Field != null && a.p1.Field is ComboField)
				select (ComboField)a.p1.Field;
				List<ComboField> list = new List<ComboField>();
				list.AddRange(enumerable);
				list.AddRange(enumerable3);
				result = this.Generate(ctx, list, iLocaleId);
			}
			return result;
		}

		private IEnumerable<IPreInsertData> Generate(Context ctx, List<ComboField> fields, int iLocaleId)
		{
			bool flag = ListUtils.IsEmpty<ComboField>(fields);
			IEnumerable<IPreInsertData> result;
			if (flag)
			{
				result = null;
			}
			else
			{
				bool flag2 = base.IsGenerateMultiLanguageObject(iLocaleId);
				if (flag2)
				{
					EnumTypes_L enumTypes_L = new EnumTypes_L();
					EnumType_L enumType_L = null;
					foreach (ComboField comboField in fields)
					{
						// Fields with no enum object or no enum type name are skipped; they have
						// nothing to seed.
						bool flag3 = comboField.EnumObject == null || StringUtils.IsEmpty(comboField.EnumType);
						if (!flag3)
						{
							enumType_L = new EnumType_L();
							enumType_L.LocaleId = iLocaleId;
							enumType_L.CDT = DateTime.Now.ToString();
							enumType_L.SetValue(comboField.EnumObject);
							// The same enum can be bound to several fields or grids; only its
							// first occurrence is kept.
							bool flag4 = enumTypes_L.ContainType(enumType_L);
							if (!flag4)
							{
								// A localized type is kept if it has either a name or at least one
								// item, so a name-only entry is still written.
								bool flag5 = !StringUtils.IsEmpty(enumType_L.Name) || !ListUtils.IsEmpty<EnumDetail_L>(enumType_L.items);
								if (flag5)
								{
									enumTypes_L.items.Add(enumType_L);
								}
							}
						}
					}
					// Returns null rather than an empty list when no type qualified.
					bool flag6 = ListUtils.IsEmpty<IPreInsertData>(enumTypes_L.items);
					if (flag6)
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
						bool flag7 = comboField.EnumObject == null || StringUtils.IsEmpty(comboField.EnumType);
						if (!flag7)
						{
							enumType = new EnumType();
							enumType.SetValue(comboField.EnumObject);
							enumType.CDT = DateTime.Now.ToString();
							// A neutral type with no items is dropped, unlike the localized branch
							// which keeps name-only entries.
							bool flag8 = !ListUtils.IsEmpty<EnumDetail>(enumType.items) && !enumTypes.ContainType(enumType);
							if (flag8)
							{
								enumTypes.items.Add(enumType);
							}
						}
					}
					bool flag9 = ListUtils.IsEmpty<IPreInsertData>(enumTypes.items);
					if (flag9)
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

		public override List<ExecuteResult> ExecuteUpdate(Context ctx, IPreInsertData data, bool bAddNotExistsData)
		{
			bool flag = data == null;
			List<ExecuteResult> result;
			if (flag)
			{
				result = base._results;
			}
			else
			{
				new BusinessDataReader(ctx);
				new SaveService();
				List<SqlObject> list = new List<SqlObject>();
				List<IPreInsertData> list2 = null;
				string format = "DELETE FROM {0} WHERE FID=@FID AND FLOCALEID=@FLOCALEID";
				string format2 = "INSERT INTO {0}(FPKID,FID,FLOCALEID,FNAME) VALUES (@FPKID,@FID,@FLOCALEID,@FNAME) ";
				string format3 = "DELETE FROM {0} WHERE FENUMID=@FENUMID AND FLOCALEID=@FLOCALEID";
				string format4 = "INSERT INTO {0}(FPKID,FENUMID,FLOCALEID,FCAPTION) VALUES (@FPKID,@FENUMID,@FLOCALEID,@FCAPTION) ";
				bool flag2 = base.IsMultiLanguageObject(data);
				if (flag2)
				{
					EnumTypes_L enumTypes_L = data as EnumTypes_L;
					// Data that is not already a type collection is converted to a list of entries
					// first.
					if (enumTypes_L == null)
					{
						list2 = base.CreateListPreDataStruct(data);
					}
					else
					{
						list2 = enumTypes_L.items;
					}
					foreach (EnumType_L enumType_L in list2)
					{
						// Loads the stored enum once per type; the result is reused for every item
						// check below. A null result means the type is not yet in the database.
						EnumObject enumTypeObj = this.GetEnumTypeObj(ctx, enumType_L.Id);
						// A PkId that is empty or "0" means no localized header row is written,
						// though the item captions below are still processed.
						bool flag3 = !StringUtils.IsEmpty(enumType_L.PkId) && !StringUtils.EqualsIgnoreCase(enumType_L.PkId, "0");
						if (flag3)
						{
							// The localized name is replaced when the type is unknown, has no name
							// in this locale, or is not system preset. Existing preset names are
							// kept.
							bool flag4 = enumTypeObj == null || ObjectUtils.IsNullOrEmptyOrWhiteSpace(enumTypeObj.Name[enumType_L.LocaleId]) || enumTypeObj.IsSysPreset == "0";
							if (flag4)
							{
								// The delete before each insert keeps one row per id and locale,
								// so running the seed twice does not duplicate rows.
								list.Add(new SqlObject(string.Format(format, "T_META_FORMENUM_L"), new List<SqlParam>
								{
									new SqlParam("@FID", DbType.String, enumType_L.Id),
									new SqlParam("@FLOCALEID", DbType.Int32, enumType_L.LocaleId)
								}));
								List<SqlObject> list3 = list;
								string sql = string.Format(format2, "T_META_FORMENUM_L");
								list3.Add(new SqlObject(sql, new List<SqlParam>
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
							bool flag5 = StringUtils.IsEmpty(enumDetail_L.PkId);
							if (!flag5)
							{
								EnumItem enumItem = null;
								bool flag6 = enumTypeObj != null;
								if (flag6)
								{
									DynamicObjectViewCollection<EnumItem> items = enumTypeObj.Items;
									Func<EnumItem, bool> predicate = (EnumItem a) => StringUtils.EqualsIgnoreCase(a.EnumId, enumDetail_L.Id);
									enumItem = items.FirstOrDefault(predicate);
								}
								// An item caption is replaced when the item is unknown, has no
								// caption in this locale, or is not system preset; a preset item
								// with a caption is left untouched.
								bool flag7 = enumItem == null || ObjectUtils.IsNullOrEmptyOrWhiteSpace(enumItem.Caption[enumDetail_L.LocaleId]) || !enumItem.IsSysPreSet;
								if (flag7)
								{
									list.Add(new SqlObject(string.Format(format3, "T_META_FORMENUMITEM_L"), new List<SqlParam>
									{
										new SqlParam("@FENUMID", DbType.String, enumDetail_L.Id),
										new SqlParam("@FLOCALEID", DbType.Int32, enumDetail_L.LocaleId)
									}));
									List<SqlObject> list4 = list;
									string sql = string.Format(format4, "T_META_FORMENUMITEM_L");
									list4.Add(new SqlObject(sql, new List<SqlParam>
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
					bool flag8 = !ListUtils.IsEmpty<SqlObject>(list);
					if (flag8)
					{
						// All deletes and inserts for every type go in one batch, after all the
						// lookups; nothing is written when no statement was queued.
						DBUtils.ExecuteBatch(ctx, list);
					}
					result = base._results;
				}
				else
				{
					EnumTypes enumTypes = data as EnumTypes;
					bool flag9 = enumTypes == null;
					if (flag9)
					{
						list2 = base.CreateListPreDataStruct(data);
					}
					else
					{
						list2 = enumTypes.items;
					}
					string format5 = "DELETE FROM {0} WHERE FID=@FID";
					// FISSYSPRESET is always written as '1', so a type inserted here is treated as
					// preset on the next run and will not be overwritten again.
					string format6 = "INSERT INTO {0}(FID,FCATEGORY,FISSYSPRESET) VALUES (@FID,@FCATEGORY,'1')";
					string format7 = "DELETE FROM {0} WHERE FID=@FID AND FENUMID=@FENUMID";
					string format8 = "INSERT INTO {0}(FID,FENUMID,FVALUE,FSEQ,FINVALID) VALUES (@FID,@FENUMID,@FVALUE,@FSEQ,@FINVALID)";
					foreach (EnumType enumType in list2)
					{
						EnumObject enumTypeObj = this.GetEnumTypeObj(ctx, enumType.Id);
						// A type row is rewritten only when it is missing, has an empty id, or is
						// explicitly marked not system preset ("0"); system preset types keep
						// their stored row.
						bool flag10 = enumTypeObj == null || ObjectUtils.IsNullOrEmptyOrWhiteSpace(enumTypeObj.Id) || enumTypeObj.IsSysPreset == "0";
						if (flag10)
						{
							list.Add(new SqlObject(string.Format(format5, "T_META_FORMENUM"), new List<SqlParam>
							{
								new SqlParam("@FID", DbType.String, enumType.Id)
							}));
							list.Add(new SqlObject(string.Format(format6, "T_META_FORMENUM"), new List<SqlParam>
							{
								new SqlParam("@FID", DbType.String, enumType.Id),
								new SqlParam("@FCATEGORY", DbType.String, enumType.Category)
							}));
						}
						foreach (EnumDetail enumDetail in enumType.items)
						{
							EnumItem enumItem = null;
							bool flag11 = enumTypeObj != null;
							if (flag11)
							{
								DynamicObjectViewCollection<EnumItem> items2 = enumTypeObj.Items;
								Func<EnumItem, bool> predicate2 = (EnumItem a) => StringUtils.EqualsIgnoreCase(a.EnumId, enumDetail.DetailId);
								enumItem = items2.FirstOrDefault(predicate2);
							}
							// Items that are system preset keep their stored value, order and
							// invalid flag; every other detail is deleted and reinserted, so
							// repeated runs leave one row per item.
							bool flag12 = enumItem == null || !enumItem.IsSysPreSet;
							if (flag12)
							{
								list.Add(new SqlObject(string.Format(format7, "T_META_FORMENUMITEM"), new List<SqlParam>
								{
									new SqlParam("@FID", DbType.String, enumDetail.Id),
									new SqlParam("@FENUMID", DbType.String, enumDetail.DetailId)
								}));
								list.Add(new SqlObject(string.Format(format8, "T_META_FORMENUMITEM"), new List<SqlParam>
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
					bool flag13 = !ListUtils.IsEmpty<SqlObject>(list);
					if (flag13)
					{
						DBUtils.ExecuteBatch(ctx, list);
					}
					result = base._results;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns null instead of throwing when the id is not found, because a missing enum is the
		/// normal case for new seed data.
		/// </summary>
		private EnumObject GetEnumTypeObj(Context ctx, string fid)
		{
			BusinessDataReader businessDataReader = new BusinessDataReader(ctx);
			OperateOption operateOption = OperateOption.Create();
			OperateOptionUtils.SetThrowExceptionWhenNotFind(operateOption, false);
			return (EnumObject)businessDataReader.LoadSingle(fid, EnumObject.EnumObjectType, false, operateOption);
		}

		public override List<ExecuteResult> Clear(Context ctx)
		{
			return base.Clear(ctx);
		}
	}
}
