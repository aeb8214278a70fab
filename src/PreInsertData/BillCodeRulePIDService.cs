/*
 * Exports bill code rules that belong to a form as pre-insert data and writes them back into
 * another database. Generate loads every BOS_BillCodeRule record whose bill form matches the form.
 * It builds either locale rows (name and description) or full rules with their entry rows, and
 * wraps them with CreateListPreDataStruct. ExecuteUpdate reads that data back. Locale rows go
 * straight into the _L table by SQL. Full rules are saved through SaveService, but only when their
 * rule id is not yet in T_BAS_BILLCODERULE. The DynamicObjectType used for saving is cached per
 * database and metadata version.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.PreInsertData;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util; 
using SqlParam = Kingdee.BOS.SqlParam; 
using DBUtils = Kingdee.BOS.App.Data.DBUtils;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using System.Collections.Generic; 
 
using System.Collections.Concurrent; 
 
using System; 

namespace Kingdee.BOS.App.Core.PreInsertData
{
    public class BillCodeRulePIDService : AbstractInsertDataService
    {
        /// <summary>
        /// Shared across all instances and threads. It maps a key of database id, form id and
        /// metadata version to the runtime type built from the BOS_BillCodeRule metadata, so a
        /// version change leads to a fresh load.
        /// </summary>
        private static ConcurrentDictionary<string, DynamicObjectType> dctDynamicObjectType = new ConcurrentDictionary<string, DynamicObjectType>();

        public override IEnumerable<IPreInsertData> Generate(Context ctx, FormMetadata metaData, int iLocaleId)
        {
			// Returns null in three cases: when export is disabled by configuration, when the form
			// has no id, and when no rule matches the form.
			if (KDConfiguration.Current.IsDisablePreInsertExport)
			{
				return null;
			}
            Form form = metaData.BusinessInfo.GetForm();
            if (StringUtils.IsEmpty(form.Id))
            {
                return null;
            }
			
            DynamicObject[] data = GetBillCodeRuleObjectData(ctx, form.Id);
            if (!ListUtils.IsEmpty(data))
            {
                // For a locale export, each rule becomes one _L object tagged with iLocaleId, and
                // its entry rows are not copied.
                if (IsGenerateMultiLanguageObject(iLocaleId))
                {
                    BillCodeRuleObjects_L objects = new BillCodeRuleObjects_L();
                    BillCodeRuleObject_L billCodeRuleObject = null;
                    foreach (var dataItem in data) //数据条数
                    {
                        billCodeRuleObject = new BillCodeRuleObject_L();
                        billCodeRuleObject.LocaleId = iLocaleId;
                        billCodeRuleObject.SetValue(dataItem);

                        objects.Add(billCodeRuleObject);
                    }
                    return CreateListPreDataStruct(objects);
                }
                else
                {
                    BillCodeRuleCollection objects = new BillCodeRuleCollection();
                    {
                        BillCodeRuleObject billCodeRuleData = null;
                        foreach (var dataItem in data) //数据条数
                        {
                            billCodeRuleData = new BillCodeRuleObject();
                            billCodeRuleData.SetValue(dataItem);

                            CodeRuleEntry entryData = null;
                            // Each rule's BillCodeRuleEntry rows are copied into RuleEntryList,
                            // because ExecuteUpdate deletes and saves them together with the
                            // header.
                            DynamicObjectCollection entrys = (DynamicObjectCollection)dataItem["BillCodeRuleEntry"];
                            foreach (DynamicObject entryDataItem in entrys)
                            {
                                {
                                    entryData = new CodeRuleEntry();
                                    entryData.SetValue(entryDataItem);
                                    if (entryData != null)
                                    {
                                        billCodeRuleData.RuleEntryList.Add(entryData);
                                    }
                                }
                            }

                            if (billCodeRuleData != null)
                            {
                                objects.Add(billCodeRuleData);
                            }
                        }

                        return CreateListPreDataStruct(objects);
                    }
                }
            }
            return null;
        }

        public override List<ExecuteResult> ExecuteUpdate(Context ctx, IPreInsertData data, bool bAddNotExistsData)
        {
            if (data == null)
            {
                // With no data nothing is written, and the shared _results list is returned as it
                // is.
                return _results;
            }
            DynamicObjectType dynamicObjectType;
            MetaDataService service = new MetaDataService();
            // A key example: database id "DB1" with metadata version "V2" gives
            // "DB1BOS_BillCodeRuleV2".
            string cacheKey = ctx.DBId + "BOS_BillCodeRule"
                + service.GetFormMetaDataVerion(ctx, "BOS_BillCodeRule");
            if (!dctDynamicObjectType.TryGetValue(cacheKey, out dynamicObjectType))
            {
                FormMetadata meta = (FormMetadata)service.Load(ctx, "BOS_BillCodeRule", true);
                dynamicObjectType = meta.BusinessInfo.GetDynamicObjectType();
                dctDynamicObjectType[cacheKey] = dynamicObjectType;
            }
            if (IsMultiLanguageObject(data))
            {
                BillCodeRuleObjects_L billCodeRuleObjects = data as BillCodeRuleObjects_L;
                List<SqlObject> sqlObjectList = new List<SqlObject>();

                // The IF NOT EXISTS guard keys on locale and rule id, so a translation already
                // stored for that pair is left untouched.
                string insertMainLangSql = "IF NOT EXISTS(SELECT 1 FROM {0}_L WHERE FLOCALEID=@FLOCALEID AND FRULEID=@FRULEID) INSERT INTO {0}_L(FPKID,FRULEID,FLOCALEID,FNAME,FDESCRIPTION)VALUES(@FPKID,@FRULEID,@FLOCALEID,@FNAME,@FDESCRIPTION)";
                foreach (var item in billCodeRuleObjects.Items)
                {
                    //插入多语言表
                    if (!StringUtils.IsEmpty(item.PkId))
                    {
                        {
                            List<SqlParam> sqlParams = new List<SqlParam>();
                            sqlParams.Add(new SqlParam("@FLOCALEID", System.Data.DbType.Int32, item.LocaleId));
                            sqlParams.Add(new SqlParam("@FRULEID", System.Data.DbType.AnsiString, item.RuleID ?? string.Empty));
                            sqlParams.Add(new SqlParam("@FPKID", System.Data.DbType.AnsiString, item.PkId));
                            // Blank or whitespace-only names and descriptions are stored as a
                            // single space rather than as empty text.
                            sqlParams.Add(new SqlParam("@FNAME", System.Data.DbType.String
                                , (string.IsNullOrWhiteSpace(((AbstractPreInsertData_L)item).Name) ? " " : ((AbstractPreInsertData_L)item).Name)));
                            sqlParams.Add(new SqlParam("@FDESCRIPTION", System.Data.DbType.String
                                , (string.IsNullOrWhiteSpace(item.Description) ? " " : item.Description)));
                            sqlObjectList.Add(new SqlObject(string.Format(insertMainLangSql, "T_BAS_BILLCODERULE"), sqlParams));
                        }
                    }
                }
                if (sqlObjectList.Count > 0)
                {
                    DBUtils.ExecuteBatch(ctx, sqlObjectList);
                }
                return _results;
            }

            BillCodeRuleCollection collection = data as BillCodeRuleCollection;
            // If the collection is empty, or its first rule has no entries, no rule is written at
            // all.
            if (IsExisted(collection))
            {
                string sql;
                foreach (var billCodeRule in collection.BillCodeRules)
                {
                    sql = string.Format("SELECT 1 FROM {0} WHERE FRULEID=@FRULEID", "T_BAS_BILLCODERULE");
                    short existRes = DBUtils.ExecuteScalar<short>(ctx, sql, 0, new SqlParam[] { new SqlParam("@FRULEID", System.Data.DbType.AnsiString, billCodeRule.Id) });
                    // An existRes of zero or less counts as the rule being absent. Only then are
                    // stale entry rows with the same entry ids removed, and the rule is saved.
                    // Rules that already exist are left as they are.
                    if (existRes <= 0)
                    {
                        List<SqlObject> sqlObjectList = new List<SqlObject>();
                        string templatedeleteSql = "IF EXISTS(SELECT 1 FROM {0} WHERE FENTRYID=@FENTRYID) DELETE FROM {0} WHERE FENTRYID=@FENTRYID";
                        foreach (var ruleItem in billCodeRule.RuleEntryList)
                        {
                            if (!string.IsNullOrEmpty(ruleItem.Id))
                            {
                                List<SqlParam> deleteParams = new List<SqlParam>();
                                deleteParams.Add(new SqlParam("@FENTRYID", System.Data.DbType.AnsiString, ruleItem.Id));
                                sqlObjectList.Add(new SqlObject(string.Format(templatedeleteSql, "T_BAS_BILLCODERULEENTRY"), deleteParams));
                            }
                        }
                        // Entry deletes run as one batch before the save, so re-adding entries
                        // with the same ids does not collide with leftover rows.
                        if (sqlObjectList.Count > 0)
                        {
                            DBUtils.ExecuteBatch(ctx, sqlObjectList);
                        }
                        AddBillCodeRule(ctx, billCodeRule, dynamicObjectType);
                    }
                }
            }

            return _results;

        }

        //规则默认样式是否已经存在
        private bool IsHaveDefaultRule(Context ctx, BillCodeRuleObject codeRule)
        {
            // Counts the rules flagged FISDEFAULT='1' for the rule's bill form. Any count above
            // zero means a default rule is already there.
            string sqlStr = "SELECT COUNT(1) FROM T_BAS_BILLCODERULE WHERE FISDEFAULT ='1' AND FBILLFORMID =@FBILLFORMID";
            SqlParam param = new SqlParam("@FBILLFORMID", Kingdee.BOS.KDDbType.AnsiString, codeRule.BillFormID);
            int result = DBUtils.ExecuteScalar<int>(ctx, sqlStr, 0, new SqlParam[] { param });
            return result > 0;
        }

        private void AddBillCodeRule(Context ctx, BillCodeRuleObject codeRule, DynamicObjectType dObjectType)
        {
            // Clears IsDefault on the incoming rule when the target form already has a default
            // rule, before the rule is turned into a DynamicObject.
            if (IsHaveDefaultRule(ctx, codeRule))
            {
                codeRule.IsDefault = false;
            }
            SaveService service = new SaveService();
            // Builds the object with the cached BOS_BillCodeRule type passed in from ExecuteUpdate
            // and saves it on its own.
            DynamicObject obj = codeRule.BuildDynamicObject(dObjectType);
            service.Save(ctx, new[] { obj });
        }

        /// <summary>
        /// 检查规则集合中是否有规则，且第一个规则是否有规则明细
        /// </summary>
        /// <param name="collection"></param>
        /// <returns></returns>
        private bool IsExisted(BillCodeRuleCollection collection)
        {
            // Only the first rule's entry count is checked. For example, with two rules where the
            // first has 0 entries and the second has 3, the result is false.
            bool bExisted = !(collection.BillCodeRules.Count == 0);
            if (bExisted && collection.BillCodeRules[0].RuleEntryList.Count == 0)
            {
                bExisted = false;
            }
            return bExisted;
        }

        private DynamicObject[] GetBillCodeRuleObjectData(Context ctx, string pkValue)
        {
            // Builds a header-entity OQL filter on FBILLFORMID equal to the form id.
            OQLFilter filter = OQLFilter.CreateHeadEntityFilter(string.Format("FBILLFORMID ='{0}'", pkValue));
            DynamicObject[] data = LoadDynamicObjectData(ctx, "BOS_BillCodeRule", null, filter);
            return data;
        }

        private DynamicObject[] LoadDynamicObjectData(Context ctx, string strFormId, List<SelectorItemInfo> selectorInfos, OQLFilter filter)
        {
            // Reads the form metadata through MetadataXmlReader, then loads matching records with
            // ViewService. The selector list is passed through unchanged, and
            // GetBillCodeRuleObjectData passes null.
            ViewService service = new ViewService();
            MetadataXmlReader metadataXmlReader = new MetadataXmlReader(ctx);
            FormMetadata metaData = (FormMetadata)metadataXmlReader.Load(strFormId, true, true, false);
            DynamicObject[] data = service.Load(ctx, metaData.BusinessInfo, selectorInfos, filter);
            return data;
        }
    }
}
