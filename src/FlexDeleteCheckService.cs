/*
 * Decides whether base data records used as flex items already appear in general-ledger data,
 * which would block their deletion. The constructor loads one form's flex setting.
 * CheckIsBaseDataUsedByFlex then maps master IDs and use organizations to flex detail IDs and
 * fills a temporary table of books and organizations. It then runs the voucher, balance and
 * amortization/accrual lookups, which all write into one shared result collection. Each failed
 * result carries a (master ID, organization ID) tuple so the caller can find the entity again.
 * With no flex setting or empty input, the result is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Util;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using System.Data;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.App.Core
{
    //基础资料检查服务
    [HotUpdate]
    internal class FlexDeleteCheckService
    {
        /// <summary>
        /// Context used for every database call and temporary table in this service.
        /// </summary>
        private Context ctx;

        /// 辅助资料信息
        private FlexInfo flexInfo;

        /// 辅助资料信息
        public FlexInfo AllocateFlexInfo
        {
            get { return flexInfo; }
        }

        /// 构造
        /// <param name="ctx">上下文</param>
        /// <param name="strFormID">当前单据表单ID</param>
        public FlexDeleteCheckService(Context ctx, string strFormID)
        {
            this.ctx = ctx;
            // Null when no flex property of the required kind has this form as its value source;
            // AllocateFlexInfo then returns null.
            flexInfo = GetFlexInfo(strFormID);
        }

        /// 检查辅助资料是否已被引用业务使用
        /// <param name="lOrgId">使用组织内码</param>
        /// <param name="lstMasterIds">基础资料内码集合</param>
        /// <returns>检查结果</returns>
        public OperateResultCollection CheckIsBaseDataUsedByFlex(long lOrgId, List<long> lstMasterIds)
        {
            // Wraps the single organization in a list and uses the multi-organization overload.
            return CheckIsBaseDataUsedByFlex(new List<long> { lOrgId }, lstMasterIds);
        }
        /// 检查辅助资料是否已被引用业务使用
        /// <param name="lstOrgs">使用组织内码</param>
        /// <param name="lstMasterIds">基础资料内码集合</param>
        /// <returns>检查结果</returns>
        public OperateResultCollection CheckIsBaseDataUsedByFlex(List<long> lstOrgs, List<long> lstMasterIds)
        {
            // One collection is passed to all three checks, so a record already reported by an
            // earlier check is not added again by a later one (see SetCheckResult).
            OperateResultCollection orc = new OperateResultCollection();

            //数据为空时不进行检查
            if (flexInfo == null || ObjectUtils.IsNullOrEmptyOrWhiteSpace(flexInfo.TableName) || lstOrgs == null || lstOrgs.Count == 0 || lstMasterIds == null || lstMasterIds.Count == 0)
            {
                // Nothing is checked when there is no flex setting, when the table name is blank
                // (GetFlexInfo turns a missing name into a single space), or when either list is
                // null or empty. The empty collection then reads as no use found.
                return orc;
            }
            // Duplicates are removed first so IN lists and table parameters hold each ID once.
            // Item1 of the result holds flex detail IDs (FX.FID) and Item2 the organizations that
            // had rows; after de-duplication the two lists are not paired by position.
            Tuple<List<long>, List<long>> tplDetailIdOrgId = GetFlexUsedIds(flexInfo, lstOrgs.Distinct().ToList(), lstMasterIds.Distinct().ToList());
            // A null tuple means no flex detail rows exist for these records, so no GL data can
            // reference them and no temporary table is created.
            if (tplDetailIdOrgId != null)
            {
                //创建临时表
                IDBService dbService = ServiceFactory.GetService<IDBService>(ctx);
                string strTempTable = dbService.CreateTemporaryTableName(ctx);
                // Filled only with books whose accounting system entries include the organizations
                // found, so each check joins a small set of book IDs instead of repeating this
                // join three times.
                CreateAcctOrgTempTable(strTempTable, tplDetailIdOrgId.Item2);
                //检查凭证
                CheckIsBaseDataUsedByVoucher(strTempTable, tplDetailIdOrgId, flexInfo, orc);
                //检查余额表
                CheckIsBaseDataUsedByBalance(strTempTable, tplDetailIdOrgId, flexInfo, orc);
                //检查摊销预提
                CheckIsBaseDataUsedByPA(strTempTable, tplDetailIdOrgId, flexInfo, orc);
                //删除临时表
                dbService.DeleteTemporaryTableName(ctx, new[] { strTempTable });
            }

            // Holds at most one failed result per base data number and book pair.
            return orc;
        }

        /// 创建账簿与账簿核算组织的组合临时表，用于提升后面检查的性能
        /// <param name="tableName">临时表名</param>
        /// <param name="lstOrg">组织ID列表</param>
        private void CreateAcctOrgTempTable(string tableName, List<long> lstOrg)
        {
            // lstOrg is never empty here because GetFlexUsedIds returns null when it finds no
            // rows.
            List<SqlParam> lstParams = new List<SqlParam>();
            //查询所有账簿的核算组织和关联的业务组织
            StringBuilder sbSelectAcctOrgSql = new StringBuilder();
            // Each row links a book to one sub-organization of its accounting system entry,
            // matched where the entry's main organization is the book's accounting organization.
            sbSelectAcctOrgSql.AppendFormat(
                @" INSERT INTO {0}(FBOOKID,FBOOKNUMBER,FSUBORGID) 
				SELECT AB.FBOOKID,AB.FNUMBER,AD.FSUBORGID FROM T_ORG_ACCTSYSENTRY ASY
                	JOIN T_ORG_ACCTSYSDETAIL AD ON ASY.FENTRYID=AD.FENTRYID
                	JOIN T_BD_ACCOUNTBOOK AB ON AB.FACCTSYSTEMID=ASY.FACCTSYSTEMID AND ASY.FMAINORGID=AB.FACCOUNTORGID ",
                tableName).AppendLine();
            // Above 50 IDs the list goes as one table-valued parameter, split by fn_StrSplit and
            // joined, with the count fed to the cardinality hint. At 50 or fewer the IDs are
            // written into an IN list, e.g. 3, 7 and 9 give IN (3,7,9). The JOIN has to come
            // before WHERE, hence the two branches around it.
            if (lstOrg.Count > 50)
            {
                sbSelectAcctOrgSql.AppendFormat(@" JOIN (SELECT /*+ cardinality(B {0})*/FID FROM TABLE(fn_StrSplit(@FORGID, ',',1)) B) TP2 ON TP2.FID=AD.FSUBORGID ", lstOrg.Count).AppendLine();
                lstParams.Add(new SqlParam("@FORGID", KDDbType.udt_inttable, lstOrg.ToArray()));
            }
            sbSelectAcctOrgSql.AppendLine(" WHERE 1=1 ");
            if (lstOrg.Count <= 50)
            {
                sbSelectAcctOrgSql.AppendFormat(" AND AD.FSUBORGID IN ({0}) ", string.Join(",", lstOrg.ToArray()))
                                  .AppendLine();
            }
            // Check queries join on FBOOKID and read FBOOKNUMBER for messages and FSUBORGID for
            // the organization match.
            string strCreate = string.Format(@"CREATE TABLE {0}(FBOOKID INT,FBOOKNUMBER NVARCHAR(50),FSUBORGID INT)",
                                             tableName);
            // On SQL Server the create and insert run as one batch. On other databases the table
            // is created through a separate connection first and the insert runs afterwards
            // against the existing table.
            if (ctx.DatabaseType == DatabaseType.MS_SQL_Server)
            {
                List<SqlObject> lstSql = new List<SqlObject>();
                lstSql.Add(new SqlObject(strCreate, new List<SqlParam>()));
                lstSql.Add(new SqlObject(sbSelectAcctOrgSql.ToString(), lstParams));
                DBUtils.ExecuteBatch(ctx, lstSql);
            }
            else
            {
                DBUtils.ExecuteWithNewCn(ctx, strCreate, true);
                DBUtils.Execute(ctx, sbSelectAcctOrgSql.ToString(), lstParams);
            }
        }

        /// 检查辅助资料是否被摊销预提使用
        /// <param name="strTable">账簿与组织组合临时表</param>
        /// <param name="tplDetailIdOrgId">当前单据分录:辅助资料ID，使用组织内码列表集合</param>
        /// <param name="flexInfo">辅助资料信息</param>
        /// <param name="orc">返回被引用的辅助资料</param>
        private void CheckIsBaseDataUsedByPA(string strTable, Tuple<List<long>, List<long>> tplDetailIdOrgId,
                                             FlexInfo flexInfo, OperateResultCollection orc)
        {
            // UNION ALL merges pending amortization and pending accrual rows that have a detail ID
            // above zero. There is no DISTINCT here, so repeated rows are only filtered by the
            // number check in SetCheckResult.
            string strSql = @"SELECT TM.{4} FBASEDATANUMBER,T0.FBOOKNUMBER FBOOKNUMBER,FX.{2} FMASTERID,T0.FSUBORGID FORGID 
                FROM (SELECT FSCHEMEID,FDETAILID FROM T_GL_PENDDINGAMORTACCT WHERE FDETAILID>0 
                        UNION ALL 
                        SELECT FSCHEMEID,FDETAILID FROM T_GL_PENDDINGINACCT WHERE FDETAILID>0) PA 
                JOIN T_GL_AMORTIZATIONSCHEME A ON PA.FSCHEMEID=A.FSCHEMEID
                JOIN {5} T0 ON T0.FBOOKID=A.FACCOUNTBOOKID
                JOIN T_BD_FLEXITEMDETAILV FX ON FX.FID=PA.FDETAILID
                JOIN {0} TM ON TM.{1}=FX.{2} AND TM.{3}=T0.FSUBORGID ";
            SetCheckResult(strSql, tplDetailIdOrgId, flexInfo, strTable, orc,
                           ResManager.LoadKDString("摊销预提", "00215132030037413", SubSystemType.GL));
        }
        /// 检查辅助资料是否被余额表使用
        /// <param name="strTable">账簿与组织组合临时表</param>
        /// <param name="tplDetailIdOrgId">当前单据分录:辅助资料ID，使用组织内码列表集合</param>
        /// <param name="flexInfo">辅助资料信息</param>
        /// <param name="orc">返回被引用的辅助资料</param>
        private void CheckIsBaseDataUsedByBalance(string strTable, Tuple<List<long>, List<long>> tplDetailIdOrgId,
                                                  FlexInfo flexInfo, OperateResultCollection orc)
        {
            // A balance row counts as use when its book is in the temporary table and its detail
            // row's flex column equals the base data master ID for that organization.
            string strSql =
                @"SELECT DISTINCT TM.{4} FBASEDATANUMBER,T0.FBOOKNUMBER FBOOKNUMBER,FX.{2} FMASTERID,T0.FSUBORGID FORGID 
                FROM T_GL_BALANCE B
                JOIN {5} T0 ON T0.FBOOKID=B.FACCOUNTBOOKID
                JOIN T_BD_FLEXITEMDETAILV FX ON FX.FID=B.FDETAILID
                JOIN {0} TM ON TM.{1}=FX.{2} AND TM.{3}=T0.FSUBORGID";
            SetCheckResult(strSql, tplDetailIdOrgId, flexInfo, strTable, orc,
                           ResManager.LoadKDString("科目余额表", "00215132030037414", SubSystemType.GL));
        }
        /// 检查辅助资料是否被凭证使用
        /// <param name="strTable">账簿与组织组合临时表</param>
        /// <param name="tplDetailIdOrgId">当前单据分录:辅助资料ID，使用组织内码列表集合</param>
        /// <param name="flexInfo">辅助资料信息</param>
        /// <param name="orc">返回被引用的辅助资料</param>
        private void CheckIsBaseDataUsedByVoucher(string strTable, Tuple<List<long>, List<long>> tplDetailIdOrgId,
                                                  FlexInfo flexInfo, OperateResultCollection orc)
        {
            // Voucher entries reach their book through the voucher header. This check runs first,
            // so its message is the one kept when the same record and book also appear in balance
            // or amortization data.
            string strSql =
                @"SELECT DISTINCT TM.{4} FBASEDATANUMBER,T0.FBOOKNUMBER FBOOKNUMBER,FX.{2} FMASTERID,T0.FSUBORGID FORGID 
                FROM T_GL_VOUCHERENTRY VE
                JOIN T_GL_VOUCHER V ON V.FVOUCHERID=VE.FVOUCHERID
                JOIN {5} T0 ON T0.FBOOKID=V.FACCOUNTBOOKID
                JOIN T_BD_FLEXITEMDETAILV FX ON FX.FID=VE.FDETAILID
                JOIN {0} TM ON TM.{1}=FX.{2} AND TM.{3}=T0.FSUBORGID ";
            SetCheckResult(strSql, tplDetailIdOrgId, flexInfo, strTable, orc,
                           ResManager.LoadKDString("凭证", "00215132030037415", SubSystemType.GL));
        }

        /// 设置校验结果
        /// <param name="strSql">校验SQL</param>
        /// <param name="tplDetailIdOrgId">当前单据分录:辅助资料ID，使用组织内码列表集合</param>
        /// <param name="flexInfo">辅助资料信息</param>
        /// <param name="strTable">账簿与组织组合临时表</param>
        /// <param name="orc">返回被引用的辅助资料</param>
        /// <param name="strCheckObject">校验对象名称</param>
        private void SetCheckResult(string strSql, Tuple<List<long>, List<long>> tplDetailIdOrgId, FlexInfo flexInfo,
                                    string strTable, OperateResultCollection orc, string strCheckObject)
        {
            // With either list empty there is nothing to match, and an IN list below would
            // otherwise be written as IN ().
            if (tplDetailIdOrgId.Item1.Count == 0 || tplDetailIdOrgId.Item2.Count == 0)
            {
                return;
            }
            List<SqlParam> lstParams = new List<SqlParam>();
            StringBuilder sbSelectAcctOrgSql = new StringBuilder();
            // Fills the caller's placeholders in order: {0} base data table, {1} master field, {2}
            // flex column of T_BD_FLEXITEMDETAILV, {3} organization field, {4} number field, {5}
            // temporary table.
            sbSelectAcctOrgSql.AppendFormat(strSql, flexInfo.TableName, flexInfo.MasterFieldName,
                                            flexInfo.FlexNumber, flexInfo.OrgFieldName, flexInfo.NumberFieldName,
                                            strTable);
            // Detail IDs switch at 10: more are joined through the table-valued parameter, and 10
            // or fewer are written into an IN list. The JOIN is appended after the query's last
            // join and before WHERE.
            if (tplDetailIdOrgId.Item1.Count > 10)
            {
                sbSelectAcctOrgSql.AppendFormat(
                    @" JOIN (SELECT /*+ cardinality(A {0})*/FID FROM TABLE(fn_StrSplit(@FDETAILID, ',',1)) A) TP1 ON TP1.FID=FX.FID ",
                    tplDetailIdOrgId.Item1.Count).AppendLine();
                lstParams.Add(new SqlParam("@FDETAILID", KDDbType.udt_inttable, tplDetailIdOrgId.Item1.ToArray()));
            }
            sbSelectAcctOrgSql.AppendLine(" WHERE 1=1 ");
            if (tplDetailIdOrgId.Item1.Count <= 10)
            {
                sbSelectAcctOrgSql.AppendFormat(" AND FX.FID IN ({0}) ",
                                                string.Join(",", tplDetailIdOrgId.Item1.ToArray())).AppendLine();
            }
            using (IDataReader dr = DBUtils.ExecuteReader(ctx, sbSelectAcctOrgSql.ToString(), lstParams))
            {
                while (dr.Read())
                {
                    string sBaseDataNumber = Convert.ToString(dr["FBASEDATANUMBER"]);
                    string sAcctNumber = Convert.ToString(dr["FBOOKNUMBER"]);
                    // Message gives base data number, flex name, book number and which check found
                    // it.
                    string sMessage = string.Format(
                        ResManager.LoadKDString("编码为【{0}】的【{1}】在账簿【{2}】已被【{3}】使用，请检查。", "00215132030037549",
                                                SubSystemType.GL), sBaseDataNumber, flexInfo.FlexName, sAcctNumber, strCheckObject);
                    long lMasterId = Convert.ToInt64(dr["FMASTERID"]);
                    long ltUseOrgId = Convert.ToInt64(dr["FORGID"]);
                    // PKValue lets the validator locate the entity being deleted by master ID and
                    // organization.
                    var tplPKValue = new Tuple<long, long>(lMasterId, ltUseOrgId);
                    
                    //构建一个可拼接的编号值，后面方便查找dataEntity对象
                    string strNumber = string.Format("{0}.{1}", sBaseDataNumber, sAcctNumber);
                    // Number joins base data number and book number, e.g. "A001" in book "B01"
                    // gives "A001.B01". A pair already present from this or an earlier check is
                    // skipped, so each record is reported once per book.
                    if (!orc.Any(@or => @or.Number.Equals(strNumber)))
                    {
                        orc.Add(new OperateResult()
                                    {
                                        SuccessStatus = false,
                                        Message = sMessage,
                                        Number = strNumber,
                                        PKValue = tplPKValue
                                    });
                    }
                }
            }
        }

        /// 获取辅助资料使用组织ID
        /// <param name="flexInfo">辅助资料信息</param>
        /// <param name="lstOrgs">使用组织内码</param>
        /// <param name="lstMasterIds">基础资料内码</param>
        /// <returns>item2:被引用的组织ID列表，item1:被引用的基础资料内码</returns>
        private Tuple<List<long>, List<long>> GetFlexUsedIds(FlexInfo flexInfo, List<long> lstOrgs,
                                                             List<long> lstMasterIds)
        {
            // Filled row by row and de-duplicated separately before returning.
            List<long> lstOrg = new List<long>();
            List<long> lstFid = new List<long>();
            List<SqlParam> lstParams = new List<SqlParam>();
            StringBuilder sbSql = new StringBuilder();

            // Joins the base data table to flex detail rows whose flex column holds the master ID.
            // Selecting the organization column by its own name lets the reader take it by
            // OrgFieldName.
            sbSql.AppendFormat(
                @" SELECT FX.FID,{3} FROM {0} TM INNER JOIN T_BD_FLEXITEMDETAILV FX ON TM.{1}=FX.{2} ",
                flexInfo.TableName, flexInfo.MasterFieldName, flexInfo.FlexNumber, flexInfo.OrgFieldName).AppendLine();
            // Master IDs and organizations each switch at 10 items between a table-valued
            // parameter join and an inline IN list, independently of each other.
            if (lstMasterIds.Count > 10)
            {
                sbSql.AppendFormat(
                    @" INNER JOIN (SELECT /*+ cardinality(A {0})*/FID FROM TABLE(fn_StrSplit(@FPKID, ',',1)) A) TP1 ON TP1.FID=TM.{1} ",
                    lstMasterIds.Count, flexInfo.MasterFieldName).AppendLine();
                lstParams.Add(new SqlParam("@FPKID", KDDbType.udt_inttable, lstMasterIds.ToArray()));
            }
            if (lstOrgs.Count > 10)
            {
                // Here {1} is OrgFieldName, so TP2 restricts the organization column.
                sbSql.AppendFormat(
                    @" INNER JOIN (SELECT /*+ cardinality(B {0})*/FID FROM TABLE(fn_StrSplit(@FORGID, ',',1)) B) TP2 ON TP2.FID=TM.{1} ",
                    lstOrgs.Count(), flexInfo.OrgFieldName).AppendLine();
                lstParams.Add(new SqlParam("@FORGID", KDDbType.udt_inttable, lstOrgs.ToArray()));
            }
            sbSql.AppendLine(" WHERE 1=1 ");
            if (lstMasterIds.Count <= 10)
            {
                sbSql.AppendFormat(" AND TM.{0} IN ({1}) ", flexInfo.MasterFieldName,
                                   string.Join(",", lstMasterIds.ToArray())).AppendLine();
            }
            if (lstOrgs.Count <= 10)
            {
                sbSql.AppendFormat(" AND TM.{0} IN ({1}) ", flexInfo.OrgFieldName,
                                   string.Join(",", lstOrgs.ToArray())).AppendLine();
            }
            using (IDataReader dr = DBUtils.ExecuteReader(ctx, sbSql.ToString(), lstParams))
            {
                while (dr.Read())
                {
                    lstOrg.Add(Convert.ToInt64(dr[flexInfo.OrgFieldName]));
                    lstFid.Add(Convert.ToInt64(dr["FID"]));
                }
            }
            // Null rather than empty lists tells the caller to skip the temporary table and all
            // three checks.
            if (lstOrg.Count == 0)
            {
                return null;
            }

            return new Tuple<List<long>, List<long>>(lstFid.Distinct().ToList(), lstOrg.Distinct().ToList());
        }

        /// 获取辅助资料信息
        /// <param name="strFormId">表单Id</param>
        /// <returns>辅助资料信息</returns>
        private FlexInfo GetFlexInfo(string strFormId)
        {
            // Selects a flex property whose value source is this form, with status 'C', value type
            // '0' and strategy type 2; a missing strategy defaults to 1 and so does not match.
            // When the master ID field name is missing or one character long, the PK field name is
            // used instead. The flex name is taken in the user's locale.
            string strSql = @"SELECT C.FID,C.FFLEXNUMBER,A.FFORMID,
                    ISNULL(A.FTABLENAME,' ') FTABLENAME,
                    ISNULL(BT.FSTRATEGYTYPE,1) FSTRATEGYTYPE,
                    CASE WHEN LEN(ISNULL(A.FMASTERIDFIELDNAME,' ')) <= 1 THEN A.FPKFIELDNAME ELSE A.FMASTERIDFIELDNAME END FMASTERIDFIELDNAME,
                    A.FNUMBERFIELDNAME,
                    A.FNAMEFIELDNAME,A.FORGFIELDNAME,
                    A.FPKFIELDTYPE,
                    A.FPKFIELDNAME,CL.FNAME FFLEXNAME
                FROM T_BD_FLEXITEMPROPERTY C          
                    LEFT JOIN T_META_LOOKUPCLASS A ON A.FFORMID=C.FVALUESOURCE
                    LEFT JOIN T_BD_FLEXITEMPROPERTY_L CL ON CL.FID=C.FID AND CL.FLOCALEID=@FLOCALEID    
                    LEFT JOIN T_META_BASEDATATYPE BT ON BT.FBASEDATATYPEID=C.FVALUESOURCE   
                WHERE C.FVALUETYPE='0' AND C.FDOCUMENTSTATUS='C' AND FSTRATEGYTYPE=2 AND A.FFORMID=@FFORMID";
            FlexInfo info = null;
            List<SqlParam> lstSqlParams = new List<SqlParam>();
            lstSqlParams.Add(new SqlParam("@FLOCALEID", KDDbType.Int64, this.ctx.UserLocale.LCID));
            lstSqlParams.Add(new SqlParam("@FFORMID", KDDbType.AnsiString, strFormId));
            using (IDataReader dataReader = DBUtils.ExecuteReader(this.ctx, strSql, lstSqlParams))
            {
                // Only the first matching row is read; with no row the method returns null.
                if (dataReader.Read())
                {
                    info = new FlexInfo();
                    info.FlexNumber = Convert.ToString(dataReader["FFLEXNUMBER"]);
                    info.FormId = Convert.ToString(dataReader["FFORMID"]);
                    info.TableName = Convert.ToString(dataReader["FTABLENAME"]);
                    info.MasterFieldName = Convert.ToString(dataReader["FMASTERIDFIELDNAME"]);
                    info.OrgFieldName = Convert.ToString(dataReader["FORGFIELDNAME"]);
                    info.NumberFieldName = Convert.ToString(dataReader["FNUMBERFIELDNAME"]);
                    info.PKFieldName = Convert.ToString(dataReader["FPKFIELDNAME"]);
                    info.FlexName = Convert.ToString(dataReader["FFLEXNAME"]);
                    info.PKFieldType = Convert.ToInt32(dataReader["FPKFIELDTYPE"]);
                }
            }
            return info;
        }

        /// 核算项目结构
        public class FlexInfo
        {
            /// <summary>
            /// Used as a column name of T_BD_FLEXITEMDETAILV (FX.{2}) that holds this flex item's
            /// master ID.
            /// </summary>
            public string FlexNumber { get; set; }

            public string FormId { get; set; }

            /// <summary>
            /// Base data table queried as TM; a single space when the lookup class has none.
            /// </summary>
            public string TableName { get; set; }

            /// <summary>
            /// Master ID column, or the PK column when no master ID field name is set.
            /// </summary>
            public string MasterFieldName { get; set; }

            public string OrgFieldName { get; set; }

            public string NumberFieldName { get; set; }

            public string PKFieldName { get; set; }

            public string FlexName { get; set; }

            public int PKFieldType { get; set; }
        }
    }
}
