/*
 * Reads and writes the initialization-guide state of an organization. That state has four parts: a
 * guide row in T_BAS_INITGUIDE, its step rows in T_BAS_INITGUIDESTEP, its basic-data rows in
 * T_BAS_INITGUIDEBASICDATA, and their per-locale texts in T_BAS_INITGUIDEBASICDATA_L.
 * GetGuideStatus creates the guide row and its step rows the first time an organization has none,
 * and takes the step IDs from GetGuideSteps. UpdateBasicDataDataSituation reads organization 1's
 * basic-data rows as a template. In a multi-organization context it clones them for an
 * organization that has none; otherwise it passes them to UpdateBasicData, which counts each
 * form's records and writes the data situation and descriptions in one batch. The remaining
 * methods set statuses, check completion and log a one-time usage record.
 */
using Kingdee.BOS.BusinessEntity.InitImplementation;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.InitImplementation;
using Kingdee.BOS.Log;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using Microsoft.JScript.Vsa;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.App.Core.Query;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.Core.InitImplementation
{
    /// <summary>
    /// Each method opens its own reader or statement through DBUtils with the caller's Context, and
    /// the class keeps no state between calls. Rows of the guide, step and basic-data tables are
    /// tied together by FGUIDEFORMID plus FGUIDEID, which points at the guide row's FID.
    /// </summary>
    public class InitGuideService : IInitGuideService
    {
        /// <summary>
        /// Lists the guide rows of every organization, because the query has no filter. It builds
        /// one InitGuideStatus per row, in the order the database returns them.
        /// </summary>
        public List<InitGuideStatus> GetGuides(Context ctx)
        {
            List<InitGuideStatus> list = new List<InitGuideStatus>();
            string sql = "SELECT FGUIDEFORMID,FSTATUS,FORGID FROM T_BAS_INITGUIDE";
            using (IDataReader reader = DBUtils.ExecuteReader(ctx,sql))
            {
                while (reader.Read())
                {
                    InitGuideStatus guideStatus = new InitGuideStatus()
                    {
                        GuideFormId = reader["FGUIDEFORMID"] == null ? string.Empty : reader["FGUIDEFORMID"].ToString(),
                        Status = reader["FSTATUS"] == null ? string.Empty : reader["FSTATUS"].ToString(),
                        OrgID= reader["FORGID"] == null ? 0: int.Parse(reader["FORGID"].ToString())
                    };
                    list.Add(guideStatus);
                }
            }
            return list;
        }

        /// <summary>
        /// Reads the guide status for one organization. If the guide row is missing, the guide and
        /// its steps are created, and "0" is returned. A blank status also returns "0".
        /// </summary>
        public string GetGuideStatus(Context ctx, string guideFormId,int orgID=1)
        {
            // The guide is looked up by form ID and organization, so each organization has its own
            // guide row and status.
            string sql = "SELECT FSTATUS FROM T_BAS_INITGUIDE WHERE FGUIDEFORMID=@FGUIDEFORMID AND FORGID=@FORGID";
            SqlParam[] param = new SqlParam[]
                {
                    new SqlParam("@FGUIDEFORMID",KDDbType.AnsiString,guideFormId),
                    new SqlParam("@FORGID",KDDbType.Int64,orgID)
                };
            // string.Empty is passed as the default result, so a blank status and an absent row
            // both reach the branch below.
            string value = DBUtils.ExecuteScalar<string>(ctx,sql,string.Empty,param);

            // A blank status returns "0". The insert runs only when the guide row is missing.
            if (string.IsNullOrWhiteSpace(value))
            {
                sql = "SELECT COUNT(*) FROM T_BAS_INITGUIDE WHERE FGUIDEFORMID=@FGUIDEFORMID AND FORGID=@FORGID";
                // The count tells a blank status, which returns "0" without writing anything,
                // apart from a missing row, which creates the guide below.
                if (DBUtils.ExecuteScalar<int>(ctx, sql, 0, param) > 0)
                {
                    return "0";
                }
                List<string> sqls = new List<string>();
                string innerSql=string.Empty;
                // GetGuideSteps runs with its default organization 1, so a new organization's
                // guide gets the same step IDs as organization 1's guide. When organization 1
                // itself has no guide row, the join finds nothing and no step rows are written.
                List<InitGuideStepStatus> steps = this.GetGuideSteps(ctx, guideFormId);//初始化步骤
                // One FID is reserved from the table's sequence. It becomes the guide row's key
                // and the FGUIDEID of every step row inserted below.
                long fid = ServiceFactory.GetDBService(ctx).GetSequenceInt64(ctx, "T_BAS_INITGUIDE", 1).First();
                sql = "INSERT INTO T_BAS_INITGUIDE(FID,FGUIDEFORMID,FSTATUS,FORGID,FMODIFIERID,FMODIFYDATE) VALUES (@FID,@FGUIDEFORMID,'0',@FORGID,null,null);";
                param = new SqlParam[]
                    {
                        new SqlParam("@FID", KDDbType.Int64, fid),
                        new SqlParam("@FGUIDEFORMID", KDDbType.AnsiString, guideFormId),
                        new SqlParam("@FORGID", KDDbType.AnsiString,orgID)
                    };
                int result = DBUtils.Execute(ctx, sql, param);

                // IDs are reserved in one call, one for each step, and fids[i++] consumes them in
                // loop order. The array length therefore always equals the number of inserts. With
                // no steps, zero IDs are requested.
                long[] fids= ServiceFactory.GetDBService(ctx).GetSequenceInt64(ctx, "T_BAS_INITGUIDESTEP", steps.Count).ToArray();
                int i = 0;
                foreach (var item in steps)
                {
                    // Values are placed in the SQL text with string.Format. EscapeSqlValue doubles
                    // the quotes in the two text values, so a step ID O'K is written as 'O''K'.
                    // The numeric IDs are formatted as they are.
                    innerSql = string.Format("INSERT INTO T_BAS_INITGUIDESTEP(FID,FGUIDEFORMID,FSTEPID,FSTATUS,FMODIFIERID,FMODIFYDATE,FGUIDEID) VALUES ({0},'{1}','{2}','0',null,null,{3});", new object[]
                    {
                       fids[i++],EscapeSqlValue(guideFormId),EscapeSqlValue(item.StepId),fid
                    });
                    sqls.Add(innerSql);
                }
                // The batch call is skipped when there were no steps to insert.
                if (sqls.Count > 0)
                {
                    DBUtils.ExecuteBatch(ctx, sqls, sqls.Count);
                }
                return "0";
            }
            return value;
        }

        /// <summary>
        /// Updates one step of the organization's guide and stamps it with the current user and the
        /// database time from getdate(). The subquery selects this organization's guide FID, so the
        /// same step ID in other organizations' guides is left alone. If the guide row is missing,
        /// no row matches and nothing is created.
        /// </summary>
        public void SetGuideStepStatus(Context ctx, string guideFormId, string stepId, string status,int orgID=1)
        {
            int guideId=GetGuideId(ctx, guideFormId);
            string sql = @"UPDATE T_BAS_INITGUIDESTEP SET FSTATUS=@FSTATUS,FMODIFIERID=@FMODIFIERID,FMODIFYDATE=getdate() WHERE FGUIDEFORMID=@FGUIDEFORMID AND FSTEPID=@FSTEPID AND 
                            FGUIDEID=(SELECT FID FROM T_BAS_INITGUIDE WHERE FGUIDEFORMID=@FGUIDEFORMID AND FORGID=@FORGID);";
            List<SqlParam> param = new List<SqlParam>
            {
                new SqlParam("@FSTATUS",KDDbType.AnsiString,status),
                new SqlParam("@FMODIFIERID",KDDbType.Int64,ctx.UserId),
                new SqlParam("@FGUIDEFORMID",KDDbType.AnsiString,guideFormId),
                new SqlParam("@FSTEPID",KDDbType.AnsiString,stepId),
                new SqlParam("@FORGID",KDDbType.Int64,orgID)
            };
            int result = DBUtils.Execute(ctx, sql, param);
        }

        /// <summary>
        /// Returns the step ID and status of every step of the guide belonging to the given
        /// organization. The inner join on FGUIDEID limits the steps to that organization's guide,
        /// and the list is empty when the guide row does not exist yet.
        /// </summary>
        public List<InitGuideStepStatus> GetGuideSteps(Context ctx, string guideFormId,int orgID=1)
        {
            List<InitGuideStepStatus> statuses = new List<InitGuideStepStatus>();
            string sql = "SELECT S.FSTEPID,S.FSTATUS FROM T_BAS_INITGUIDESTEP S INNER JOIN T_BAS_INITGUIDE T ON S.FGUIDEID=T.FID WHERE S.FGUIDEFORMID=@FGUIDEFORMID AND T.FORGID=@FORGID";
            List<SqlParam> param = new List<SqlParam>()
            {
                new SqlParam("@FGUIDEFORMID",KDDbType.AnsiString,guideFormId),
                new SqlParam("@FORGID",KDDbType.Int64,orgID)
            };
            using (IDataReader reader = DBUtils.ExecuteReader(ctx,sql, param))
            {
                while (reader.Read())
                {
                    InitGuideStepStatus owner = new InitGuideStepStatus();
                    owner.StepId = reader["FSTEPID"].ToString();
                    owner.Status = reader["FSTATUS"].ToString();
                    statuses.Add(owner);
                }
            }
            return statuses;
        }

        /// <summary>
        /// Sets the guide's status, modifier and modify time. If no guide row exists for the form
        /// and organization, nothing is updated; GetGuideStatus is what creates the row.
        /// </summary>
        public void SetGuideStatus(Context ctx, string guideFormId, string status, int orgID = 1)
        {
            string sql = "UPDATE T_BAS_INITGUIDE SET FSTATUS=@FSTATUS,FMODIFIERID=@FMODIFIERID,FMODIFYDATE=getdate() WHERE FGUIDEFORMID=@FGUIDEFORMID AND FORGID=@FORGID";
            List<SqlParam> param = new List<SqlParam>
            {
                new SqlParam("@FSTATUS",KDDbType.AnsiString,status),
                new SqlParam("@FMODIFIERID",KDDbType.Int64,ctx.UserId),
                new SqlParam("@FGUIDEFORMID",KDDbType.AnsiString,guideFormId),
                new SqlParam("@FORGID",KDDbType.Int64,orgID)
            };
            int result = DBUtils.Execute(ctx, sql, param);
        }

        /// <summary>
        /// Refreshes the basic-data rows of a guide for one organization, using organization 1's
        /// rows as the template. Each template row carries a form ID, an elastic-domain flag, a
        /// control strategy type and one locale text.
        /// </summary>
        public void UpdateBasicDataDataSituation(Context ctx, string guideFormId, int orgID=1)
        {
            // The filter I.FORGID=1 reads the template from organization 1 whatever orgID is. The
            // join to the _L table yields one result row per locale text, so a form with texts in
            // two locales appears twice in forms. The strategy type comes from
            // T_META_BASEDATATYPE.
            string sql = @"SELECT G.FBSICDATAFORMID,G.FISELASTICDOMAIN,T.FSTRATEGYTYPE,D.FID,D.FLocaleID,D.FBSICDATAFORMNAME,D.FDESCRIPTION FROM T_BAS_INITGUIDEBASICDATA G 
                                    LEFT JOIN T_BAS_INITGUIDE I ON G.FGUIDEID=I.FID 
                                    LEFT JOIN T_META_BASEDATATYPE T ON G.FBSICDATAFORMID=T.FBASEDATATYPEID 
									RIGHT JOIN T_BAS_INITGUIDEBASICDATA_L D ON G.FID=D.FID
                                    WHERE G.FGUIDEFORMID=@FGUIDEFORMID AND I.FORGID=1";
            List<SqlParam> foramParams = new List<SqlParam>
            {
                new SqlParam("@FGUIDEFORMID",KDDbType.AnsiString,guideFormId)
            };
            List<InitGuideBasicData> forms = new List<InitGuideBasicData>();
            using (IDataReader reader = DBUtils.ExecuteReader(ctx,sql, foramParams))
            {
                while (reader.Read())
                {
                    // A blank FSTRATEGYTYPE or FLocaleID becomes 0 instead of being parsed.
                    InitGuideBasicData guideBasicData = new InitGuideBasicData
                    {
                        BasicDataFormId = reader["FBSICDATAFORMID"] == null ? string.Empty : reader["FBSICDATAFORMID"].ToString(),
                        IsElasticDomain= reader["FISELASTICDOMAIN"] == null ? string.Empty : reader["FISELASTICDOMAIN"].ToString(),
                        StrategyType= string.IsNullOrWhiteSpace(reader["FSTRATEGYTYPE"].ToString())? 0:int.Parse(reader["FSTRATEGYTYPE"].ToString()),
                        BasicDataFID = reader["FID"] == null ? 0 : int.Parse(reader["FID"].ToString()),
                        LocaleID = string.IsNullOrWhiteSpace(reader["FLocaleID"].ToString()) ? 0 : int.Parse(reader["FLocaleID"].ToString()),
                        BasicDataFormName = reader["FBSICDATAFORMNAME"] == null ? string.Empty : reader["FBSICDATAFORMNAME"].ToString(),
                        Description = reader["FDESCRIPTION"] == null ? string.Empty : reader["FDESCRIPTION"].ToString()
                    };
                    forms.Add(guideBasicData);
                }
            }

            // Without template rows there is nothing to clone or refresh.
            if (forms.Count == 0)
            {
                return;
            }
            // In a single-organization context the template rows are themselves the organization's
            // rows, so they are refreshed directly in the else branch.
            if (ctx.IsMultiOrg)
            {
                List<string> sqls = new List<string>();
                sql = @"SELECT COUNT(*) FROM T_BAS_INITGUIDEBASICDATA D INNER JOIN T_BAS_INITGUIDE G ON G.FID=D.FGUIDEID WHERE FORGID=@FORGID AND G.FGUIDEFORMID=@FGUIDEFORMID";
                SqlParam[] param = new SqlParam[]
                {
                    new SqlParam("@FORGID",KDDbType.Int64,orgID),
                    new SqlParam("@FGUIDEFORMID",KDDbType.AnsiString,guideFormId)
                };
                int initGuideBasicDataCount=DBUtils.ExecuteScalar<int>(ctx, sql, 0,param);
                // The count covers only this guideFormId for the organization. If any basic data
                // rows exist for it, the code refreshes the existing rows and does not clone the
                // template.
                if (initGuideBasicDataCount > 0)
                {
                    this.UpdateBasicData(ctx, forms, guideFormId,orgID);
                    return;
                }
                string innerSql = string.Empty;

                Dictionary<string, Int64> fids = new Dictionary<string, Int64>();

                List<InitGuideBasicData> dt = forms;
                // Keeps the first template row of each form ID. A row at index i survives only
                // when FindIndex of its form ID returns i. Example: [A(en), A(zh), B(en)] gives
                // indexes 0, 0 and 2 from FindIndex, so only positions 0 and 2 survive, giving [A,
                // B].
                List<InitGuideBasicData> newForms = dt.Where((x, i) => forms.FindIndex(z => z.BasicDataFormId == x.BasicDataFormId) == i).ToList();

                // One main-table ID is reserved for each distinct form, and one locale-table ID
                // for each template row, because every locale text is copied.
                long[] baisc_fids = ServiceFactory.GetDBService(ctx).GetSequenceInt64(ctx, "T_BAS_INITGUIDEBASICDATA", newForms.Count).ToArray();
                //插入多语言表
                long[] basic_fids_l = ServiceFactory.GetDBService(ctx).GetSequenceInt64(ctx, "T_BAS_INITGUIDEBASICDATA_L", forms.Count).ToArray();

                for (int i = 0; i < newForms.Count; i++)
                {
                    string basicDataFormid = newForms[i].BasicDataFormId;
                    string isElastic = newForms[i].IsElasticDomain;
                    int strategyType=newForms[i].StrategyType;
                    // Each new row starts with status 0, data situation 0, the current user as
                    // modifier and a null modify date. FGUIDEID is looked up by subquery from this
                    // organization's guide row, which yields NULL if that row has not been created
                    // yet.
                    innerSql=string.Format(@"INSERT INTO T_BAS_INITGUIDEBASICDATA(FID,FGUIDEFORMID,FBSICDATAFORMID,FSTATUS,FDATASITUATION,FMODIFIERID,FMODIFYDATE,FISELASTICDOMAIN,FGUIDEID,FSTRATEGYTYPE) 
                                        VALUES ({0},'{1}','{2}',0,{3},{4},null,{5},(SELECT FID FROM T_BAS_INITGUIDE WHERE FGUIDEFORMID='{1}' AND FORGID={6}),{7});", new object[]
                    {
                        baisc_fids[i],EscapeSqlValue(guideFormId),EscapeSqlValue(basicDataFormid),0,ctx.UserId,isElastic,orgID,strategyType
                    });

                    // Maps each form ID to its new FID for the locale inserts below. Add would
                    // throw on a duplicate key, but newForms holds each form ID once.
                    fids.Add(basicDataFormid,baisc_fids[i]);

                    sqls.Add(innerSql);
                }

                // Every template row j gets a locale row keyed basic_fids_l[j] under its form's
                // new FID, copying the locale and form name. The description is written empty. A
                // later call finds the rows present and refreshes them through UpdateBasicData.
                for (int j = 0; j < forms.Count; j++)
                {
                    foreach (var item in fids)
                    {
                        if (item.Key == forms[j].BasicDataFormId)
                        {
                            innerSql = string.Format(@"INSERT INTO T_BAS_INITGUIDEBASICDATA_L(FPKID,FID,FLocaleID,FBSICDATAFORMNAME,FDESCRIPTION) VALUES ({0},{1},{2},'{3}','{4}');", new object[]
                            {
                                basic_fids_l[j],item.Value,forms[j].LocaleID,EscapeSqlValue(forms[j].BasicDataFormName),string.Empty
                            });
                            sqls.Add(innerSql);
                        }
                    }
                }
                //批量插入
                if (sqls.Count > 0)
                {
                    // Main rows were added to the list before locale rows, so the batch runs them
                    // first.
                    DBUtils.ExecuteBatch(ctx, sqls, sqls.Count);
                }
            }
            else
            {
                // The single-organization context refreshes organization 1's rows, which are the
                // template rows themselves.
                this.UpdateBasicData(ctx, forms, guideFormId, orgID);
            }
        }

        /// <summary>
        /// For each template row, this method counts the records of the basic-data form according
        /// to its kind and strategy type. It then turns the count into FDATASITUATION "1" or "0",
        /// chooses a description to write, and sends every statement in one batch. The formId list
        /// makes the main-table update run once per form even when a form has several locale rows.
        /// </summary>
        private void UpdateBasicData(Context ctx, List<InitGuideBasicData> forms, string guideFormId, int orgID)
        {
            List<string> sqls = new List<string>();
            List<string> formId = new List<string>();
            foreach (var item in forms)
            {
                string innerSql = string.Empty;
                string description = item.Description;
                // A description from the template is rewritten only when it is non-blank, unless a
                // branch below sets a new one.
                bool isWritedDesc = string.IsNullOrWhiteSpace(item.Description) ? false : true;
                string bdFormId = item.BasicDataFormId;
                string isElastic = item.IsElasticDomain;
                int strategyType = item.StrategyType;
                int localeId = item.LocaleID;
                long totalCount = 0;

                // Elastic-domain forms are counted through a query of their property records, in
                // either organization mode.
                if (isElastic == "1")//基础资料属性，是否弹性域基础资料->是
                {
                    //获取弹性域基础资料的属性数据
                    totalCount = GetTotalPropCount(ctx, bdFormId);
                }
                else if (ctx.IsMultiOrg)
                {
                    // Strategy 1 counts all records of the form. When there are none, the
                    // description depends on the organization: an organization among the form's
                    // creator organizations gets the localized allocation advice, and any other
                    // organization gets an empty description. With records present, the template
                    // description is kept.
                    if (item.StrategyType == 1)
                    {
                        OrganizationService service = new OrganizationService();
                        List<long> creatorOrgIds = service.GetBDPolicyCreateOrg(ctx, bdFormId);
                        totalCount = ServiceFactory.GetBusinessDataService(ctx).GetFormRecordsCount(ctx, bdFormId);
                        if (totalCount==0)
                        {
                            if (!creatorOrgIds.Contains(orgID))
                            {
                                isWritedDesc = true;
                                description = string.Empty;
                            }
                            else
                            {
                                isWritedDesc = true;
                                description = ResManager.LoadKDString("建议根据控制策略进行分配操作。", "002002030037305", SubSystemType.BASE, new object[0]);
                            }
                        }
                    }//创建组织
                    else if (item.StrategyType == 2)
                    {
                        // Under strategy 2 the organization counts as usable if it is a key of the
                        // control-policy map or appears in any value set. Example: a map {10: {20,
                        // 30}} makes 10, 20 and 30 usable and 40 not.
                        bool usable = false;
                        OrganizationService service = new OrganizationService();
                        //只要满足一个以上的即可
                        Dictionary<long, HashSet<long>> orgIds= service.GetBaseDataControlPolicyOrgs(ctx, bdFormId);
                        if (orgIds.ContainsKey(orgID))
                        {
                            usable = true;
                        }
                        foreach (var orgIdDict in orgIds)
                        {
                            if (orgIdDict.Value.Contains(orgID))
                            {
                                usable = true;
                            }
                        }
                        // Only records whose use-organization column equals orgID are counted.
                        totalCount = getCountForPrivateAndAllocationBasicData(ctx, bdFormId, orgID);
                        // Three outcomes: with no policy the description asks for a control policy
                        // to be created first, with no records it advises allocation, and
                        // otherwise it is cleared.
                        if (!usable)
                        {
                            isWritedDesc = true;
                            description = ResManager.LoadKDString("未设置控制策略。建议administrator用户创建控制策略后再维护。", "002002030037306", SubSystemType.BASE, new object[0]);
                        }
                        else if (totalCount == 0)
                        {
                            isWritedDesc = true;
                            description = ResManager.LoadKDString("建议根据控制策略进行分配操作。", "002002030037305", SubSystemType.BASE, new object[0]);
                        }
                        else
                        {
                            isWritedDesc = true;
                            description = string.Empty;
                        }
                    }//按组织分配/授权使用控制/指定创建组织
                    else if (item.StrategyType == 3)
                    {
                        // Strategy 3 also counts only this organization's records. A blank
                        // template description is written as empty, while a non-blank one is
                        // written back as read.
                        totalCount = getCountForPrivateAndAllocationBasicData(ctx, bdFormId, orgID);
                        if (string.IsNullOrWhiteSpace(description))
                        {
                            isWritedDesc = true;
                            description = string.Empty;
                        }
                    }//独有
                    else if (item.BasicDataFormId == "Org_AccountSystem")
                    {
                        //判断当前组织是否加入了核算体系
                        string sqlAcctSys = string.Format("SELECT COUNT(*) FROM T_ORG_ACCTSYSENTRY where FMAINORGID=@FORGID");
                        // This branch handles the accounting-system form only when its strategy
                        // type is not 1, 2 or 3. The count is the number of accounting-system
                        // entries that have this organization as main organization.
                        totalCount = DBUtils.ExecuteScalar<int>(ctx, sqlAcctSys, 0, new SqlParam("@FORGID", KDDbType.Int64, orgID));
                        //判断是组织已经加入到核算体系
                        if (totalCount > 0)
                        {
                            isWritedDesc = true;
                            description = string.Empty;
                        }
                        else
                        {
                            isWritedDesc = true;
                            sqlAcctSys = string.Format("SELECT FNAME FROM T_ORG_ORGANIZATIONS_L WHERE FORGID=@FORGID");
                            // The name query has no locale filter, so the scalar is the name from
                            // the first row returned. That name fills the localized text saying
                            // the organization has not joined an accounting system.
                            string orgName = DBUtils.ExecuteScalar<string>(ctx, sqlAcctSys, string.Empty, new SqlParam("@FORGID", KDDbType.Int64, orgID));
                            description = string.Format(ResManager.LoadKDString("当前组织【{0}】尚未加入到会计核算体系。", "002002030037307", SubSystemType.BASE),orgName);
                        }
                    }//单独处理核算体系
                    else
                    {
                        // Any other strategy type counts all records of the form, with no
                        // organization filter.
                        totalCount = ServiceFactory.GetBusinessDataService(ctx).GetFormRecordsCount(ctx, bdFormId);
                    }
                }
                else
                {
                    totalCount = ServiceFactory.GetBusinessDataService(ctx).GetFormRecordsCount(ctx, bdFormId);
                }
                // Any count above zero marks the form as having data, and zero marks it as having
                // none.
                string dataSituation = totalCount > 0 ? "1" : "0";
                // Single-organization updates write only the data situation and modifier. They
                // neither touch FSTRATEGYTYPE nor write a description.
                if (!ctx.IsMultiOrg)
                {
                    innerSql = string.Format("UPDATE T_BAS_INITGUIDEBASICDATA SET FDATASITUATION='{0}',FMODIFIERID={1},FMODIFYDATE=getdate() WHERE FGUIDEFORMID='{2}' AND FBSICDATAFORMID='{3}' AND FGUIDEID=(SELECT FID FROM T_BAS_INITGUIDE WHERE FGUIDEFORMID='{2}' AND FORGID={4});", new object[]
                    {
                        dataSituation,ctx.UserId,EscapeSqlValue(guideFormId),EscapeSqlValue(bdFormId),orgID
                    });
                }
                else
                {
                    // The first row seen for a form builds the main-table update, including
                    // FSTRATEGYTYPE. Later locale rows of the same form leave innerSql empty.
                    // Example: for [A(en), A(zh)] only the A(en) pass builds the update.
                    if (formId.Count == 0)
                    {
                        formId.Add(bdFormId);
                        innerSql = string.Format(@"UPDATE T_BAS_INITGUIDEBASICDATA SET FDATASITUATION='{0}',FMODIFIERID={1},FSTRATEGYTYPE={5},FMODIFYDATE=getdate() 
                                WHERE FGUIDEFORMID='{2}' AND FBSICDATAFORMID='{3}' AND FGUIDEID=(SELECT FID FROM T_BAS_INITGUIDE WHERE FGUIDEFORMID='{2}' AND FORGID={4});", new object[]
                        {
                        dataSituation,ctx.UserId,EscapeSqlValue(guideFormId),EscapeSqlValue(bdFormId),orgID,strategyType
                        });
                    }
                    else if (!formId.Contains(bdFormId))
                    {
                        formId.Add(bdFormId);
                        innerSql = string.Format(@"UPDATE T_BAS_INITGUIDEBASICDATA SET FDATASITUATION='{0}',FMODIFIERID={1},FSTRATEGYTYPE={5},FMODIFYDATE=getdate() 
                                    WHERE FGUIDEFORMID='{2}' AND FBSICDATAFORMID='{3}' AND FGUIDEID=(SELECT FID FROM T_BAS_INITGUIDE WHERE FGUIDEFORMID='{2}' AND FORGID={4});", new object[]
                        {
                        dataSituation,ctx.UserId,EscapeSqlValue(guideFormId),EscapeSqlValue(bdFormId),orgID,strategyType
                        });
                    }
                    // A description is written only for the locale row matching the user's locale,
                    // and is appended to innerSql so both statements run as one batch entry. Rows
                    // for other locales keep their stored text.
                    if (isWritedDesc && localeId == ctx.UserLocale.LCID)
                    {
                        innerSql += string.Format(@"UPDATE T_BAS_INITGUIDEBASICDATA_L SET FDESCRIPTION='{0}' WHERE FLOCALEID={1} AND 
                                            FID=(SELECT FID FROM T_BAS_INITGUIDEBASICDATA WHERE FGUIDEFORMID='{2}' AND FBSICDATAFORMID='{3}' AND FGUIDEID=(SELECT FID FROM T_BAS_INITGUIDE WHERE FGUIDEFORMID='{2}' AND FORGID='{4}'));", new object[]
                        {
                        EscapeSqlValue(description),localeId,EscapeSqlValue(guideFormId),EscapeSqlValue(bdFormId),orgID
                        });
                    }
                }
                // A row that produced no statement, such as a repeated form outside the user's
                // locale, adds nothing to the batch.
                if (!string.IsNullOrWhiteSpace(innerSql))
                {
                    sqls.Add(innerSql);
                }
            }
            if (sqls.Count > 0)
            {
                DBUtils.ExecuteBatch(ctx, sqls, sqls.Count);
            }
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal, for example
        /// Bob's becomes Bob''s. A null value stays null, which string.Format writes as nothing.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Counts the rows of a form's root table whose use-organization column equals orgID. The
        /// column and table names come from the form's metadata. The organization ID is passed as a
        /// string parameter, and the count is returned as 0 when either name is blank.
        /// </summary>
        private int getCountForPrivateAndAllocationBasicData(Context ctx, string formId, int orgID)
        {
            int totalCount = 0;
            IMetaDataService service = ServiceHelper.GetService<IMetaDataService>();
            FormMetadata form = service.Load(ctx, formId, true) as FormMetadata;
            string useOrgFieldKey = form.BusinessInfo.GetForm().UseOrgFieldKey;
            string fieldName = form.BusinessInfo.GetField(useOrgFieldKey).FieldName;
            string tableName = form.BusinessInfo.RootTable.Entity.TableName;
            string innerSql = string.Format(@"select count(1) from {0} where {1} = @FUserOrgId", tableName,fieldName);
            SqlParam[] param1 = new SqlParam[] { new SqlParam("@FUserOrgId", KDDbType.AnsiString, orgID.ToString()) };
            if (!string.IsNullOrWhiteSpace(fieldName) && !string.IsNullOrWhiteSpace(tableName))
            {
                totalCount = DBUtils.ExecuteScalar<int>(ctx, innerSql, 0, param1);
            }
            return totalCount;
        }

        /// <summary>
        /// Sets the status of one basic-data row chosen by its FID, not by guide or organization.
        /// </summary>
        public void UpdateBasicDataStatus(Context ctx, int pkId, string status)
        {
            string sql = "UPDATE T_BAS_INITGUIDEBASICDATA SET FSTATUS=@FSTATUS WHERE FID=@FID";
            List<SqlParam> param = new List<SqlParam>
            {
                new SqlParam("@FSTATUS",KDDbType.AnsiString,status),
                new SqlParam("@FID",KDDbType.Int64,pkId)
            };
            int result = DBUtils.Execute(ctx, sql, param);
        }

        /// <summary>
        /// 是否完成初始化数据的设置。0-->未完成，1-->完成
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="guideFormId"></param>
        /// <param name="orgID"></param>
        /// <returns></returns>
        public bool IsFinishBasicDataStatus(Context ctx, string guideFormId,int orgID=1)
        {
            // Returns false at the first row whose status is exactly "0". Any other value, and an
            // organization with no basic-data rows at all, counts as finished.
            string sql = "SELECT A.FSTATUS FROM T_BAS_INITGUIDEBASICDATA A INNER JOIN T_BAS_INITGUIDE T ON A.FGUIDEID=T.FID WHERE A.FGUIDEFORMID=@FGUIDEFORMID AND T.FORGID=@FORGID";
            List<SqlParam> param = new List<SqlParam>
            {
                new SqlParam("@FGUIDEFORMID",KDDbType.AnsiString,guideFormId),
                new SqlParam("@FORGID",KDDbType.Int64, orgID)
            };
            using (IDataReader reader = DBUtils.ExecuteReader(ctx,sql, param))
            {
                while (reader.Read())
                {
                    if (reader["FSTATUS"].ToString() == "0")
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public string GetPermissionItemId(Context ctx, string basicDataFormid)
        {
            // TOP 1 takes one permission item when several console entries share the object ID.
            // The empty default is returned when there is none.
            string sql = "SELECT TOP 1 FPERMISSIONITEMID FROM T_META_CONSOLEDETAIL WHERE FOBJECTID=@FOBJECTID";
            SqlParam[] param = new SqlParam[]
            {
                new SqlParam("@FOBJECTID",KDDbType.AnsiString,basicDataFormid)
            };
            return DBUtils.ExecuteScalar<string>(ctx, sql, string.Empty, param);
        }


        #region 高效建模
        /// <summary>
        /// 获取弹性域属性数量
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="strFormId"></param>
        /// <returns></returns>
        private int GetTotalPropCount(Context ctx, string strFormId)
        {
            // Asks the query service for the constant "1" once per record of the form, with no
            // filter. The method then counts the returned objects, and a null collection counts as
            // 0.
            QueryBuilderParemeter param = new QueryBuilderParemeter
            {
                FormId = strFormId,
                SelectItems = SelectorItemInfo.CreateItems("1"),
            };
            QueryService queryServ = new QueryService();
            DynamicObjectCollection objs = queryServ.GetDynamicObjectCollection(ctx, param, null);
            if (objs != null)
            {
                return objs.Count();
            }
            return 0;
        }

        #endregion

        /// <summary>
        /// 采集数据
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="initName"></param>
        /// <param name="orgID"></param>
        public void InsertBigDataCollection(Context ctx, string initName,int orgID=1,string orgName="")
        {
            // Stores at most one usage record per user, init name and organization: when a
            // matching record exists the method returns early. Any exception is logged with the
            // init and organization names and not rethrown, so a failure here never reaches the
            // caller.
            try
            {
                string sql = "SELECT COUNT(*) FROM T_BAS_INITIMPLSTASTICS WHERE FUSERID=@FUSERID AND FINITNAME=@FINITNAME AND FORGID=@FORGID";
                SqlParam[] param = new SqlParam[]
                {
                    new SqlParam("@FUSERID",KDDbType.Int64,ctx.UserId),
                    new SqlParam("@FINITNAME",KDDbType.AnsiString,initName),
                    new SqlParam("@FORGID",KDDbType.Int32,orgID)
                };
                int count = DBUtils.ExecuteScalar<int>(ctx, sql, 0, param);
                if (count > 0)
                {
                    return;
                }
                // A fresh FID comes from the table's own sequence. GETDATE() in the insert stamps
                // the record with the database time.
                long fid = ServiceFactory.GetDBService(ctx).GetSequenceInt64(ctx, "T_BAS_INITIMPLSTASTICS", 1).First();
                sql = "INSERT INTO T_BAS_INITIMPLSTASTICS(FID,FINITNAME,FUSERID,FPASSPORTID,FCLIENTTYPE,FCREATEDATE,FORGID,FORGNAME) VALUES (@FID,@FINITNAME,@FUSERID,@FPASSPORTID,@FCLIENTTYPE,GETDATE(),@FORGID,@FORGNAME);";
                List<SqlParam> paramList = new List<SqlParam>
                {
                    new SqlParam("@FID",KDDbType.Int64,fid),
                    new SqlParam("@FINITNAME",KDDbType.AnsiString,initName),
                    new SqlParam("@FUSERID",KDDbType.Int64, ctx.UserId),
                    new SqlParam("@FPASSPORTID",KDDbType.AnsiString,ctx.KDPassportId),
                    new SqlParam("@FCLIENTTYPE",KDDbType.AnsiString,ctx.ClientType.ToString()),
                    new SqlParam("@FORGID",KDDbType.Int64,orgID),
                    new SqlParam("@FORGNAME",KDDbType.String,orgName)
                };
                DBUtils.Execute(ctx, sql, paramList);
            }catch(Exception ex)
            {
                Logger.Error("InitGuideService.InsertBigDataCollection ex",string.Format("initName:{0},orgName:{1},error：{2}",initName,orgName,ex.Message), ex);
            }
        }

        /// <summary>
        /// Returns the FID of the organization's guide row, or the default 0 when no such row
        /// exists.
        /// </summary>
        public int GetGuideId(Context ctx, string guideFormId,int orgID=1)
        {
            string sql = "SELECT FID FROM T_BAS_INITGUIDE WHERE FGUIDEFORMID=@FGUIDEFORMID AND FORGID=@FORGID";
            SqlParam[] param = new SqlParam[]
                {
                    new SqlParam("@FGUIDEFORMID",KDDbType.AnsiString,guideFormId),
                    new SqlParam("@FORGID",KDDbType.Int64,orgID)
                };
            return DBUtils.ExecuteScalar<int>(ctx, sql, 0, param);
        }
    }
}
