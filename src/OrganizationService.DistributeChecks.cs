/*
 * Holds the checks and helpers that run before base data is distributed or auto-allocated from a
 * creating organization to user organizations. GetCheckFields reads the check-field list from the
 * control policy tables. CheckDistrateBDs passes that list, with two new temporary table names, to
 * the allocate service and copies the first conflicting result into the caller's array.
 * VerifyOrgRefInfo checks the policy dictionary and reads each organization's audit and forbid
 * status. Every failed check adds a row to the auto-allocation log through GenLogDetail.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

using Kingdee.BOS;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.Operation;
using Kingdee.BOS.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.BusinessEntity.BillGlobalParam;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Resource;

using Kingdee.BOS.Log;

using Kingdee.BOS.Computing;

#endregion Using Directives
namespace Kingdee.BOS.App.Core
{
    public partial class OrganizationService : IOrganizationService, IComputeTaskExecutor, IScheduleService
    {
        #region 下发校验方法

        /// <summary>
        /// 获取指定组织控制策略下的下发数据关键字段
        /// </summary>
        /// <param name="cxt"></param>
        /// <param name="dbService"></param>
        /// <param name="CreateOrgId"></param>
        /// <param name="businessInfo"></param>
        /// <returns></returns>
        private string GetCheckFields(Context cxt, IDBService dbService, long CreateOrgId, BusinessInfo businessInfo)
        {
            // Stays empty when no policy row matches, and CheckDistrateBDs reads an empty value as
            // having nothing to check.
            String strCheckFields = "";
            StringBuilder selStr = new StringBuilder();
            // TOP 1 means that when several policies match, only one row's FCheckFields is used.
            selStr.AppendLine("SELECT top 1 t1.FCheckFields FROM T_ORG_BDCtrlPolicy t1 ");
            selStr.AppendLine("JOIN T_ORG_BDCTRLTORGENTRY t2 on t1.FPolicyID=t2.FPolicyID");
            selStr.AppendLine("JOIN T_META_BASEDATATYPE t3 on t1.FBaseDataTypeID=t3.FBaseDataTypeID");
            // Single quotes are doubled so the form id can sit inside the SQL string literal.
            // CreateOrgId is a long, so it is formatted into the query directly.
            string formId = (businessInfo.GetForm().Id ?? string.Empty).Replace("'", "''");
            selStr.AppendLine(string.Format("WHERE t3.FNUMBER= '{0}' and t1.FCreateOrgID={1} and t3.FDATATYPE in (1,2) ", formId, CreateOrgId));
            using (IDataReader dr = dbService.ExecuteReader(cxt, selStr.ToString()))
            {
                while (dr.Read())
                {
                    // The "as" cast gives null for a DBNull column, so this method can return null
                    // as well as an empty string. The caller's null/empty/whitespace test covers
                    // both.
                    strCheckFields = dr["FCheckFields"] as String;
                    // Only the first row is read; the break makes the while act as a single if.
                    break;
                }
                dr.Close();
            }
            return strCheckFields;
        }
        /// <summary>
        /// 校验基础资料下发
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="createOrgId">创建组织id</param>
        /// <param name="destOrgIds">使用组织</param>
        /// <param name="businessInfo">基础资料业务对象</param>
        /// <param name="sourceIds">可下发的数据</param>
        private bool CheckDistrateBDs(Context ctx, long createOrgId, List<long> destOrgIds, BusinessInfo businessInfo, List<object> sourceIds, ref string[] checkLines)
        {
            IDBService DBService = ServiceHelper.GetService<IDBService>();
            string strCheckFields = GetCheckFields(ctx, DBService, createOrgId, businessInfo);
            // No configured check fields means no conflicts are reported, and checkLines is left
            // untouched.
            if (strCheckFields.IsNullOrEmptyOrWhiteSpace())
            {
                return false;
            }
            AllocateCheckParameter cudSaveSrvParam = new AllocateCheckParameter();
            Type pkType = businessInfo.GetForm().GetPkFieldType();
            cudSaveSrvParam.CreateOrgId = createOrgId;
            cudSaveSrvParam.CurBusinessInfo = businessInfo;
            cudSaveSrvParam.DestOrgIds = destOrgIds;
            cudSaveSrvParam.SourceIds = sourceIds;
            //临时表就要单独各保存一个表，不然会有问题。
            cudSaveSrvParam.CheckFields = strCheckFields;
            cudSaveSrvParam.TempIntTable = DBService.CreateTemporaryTableName(ctx);
            cudSaveSrvParam.TempStrTable = DBService.CreateTemporaryTableName(ctx);
            IAllocateService allocateService = ServiceHelper.GetService<IAllocateService>();
            // The service receives the creating org, target orgs, source ids and check fields, and
            // returns result items that each carry a count, a form name and primary key ids.
            var checkResult = allocateService.CheckDistriBDFieldsForAutoAllocate(ctx, cudSaveSrvParam);
            foreach (var item in checkResult)
            {
                // The first item with a positive count fills checkLines and ends the method, so
                // later items are never reported. The caller's array needs at least three
                // elements, or index 2 throws.
                if (item.FCount > 0)
                {
                    checkLines[0] = item.FCount.ToString(); //第1行 数量
                    checkLines[1] = item.FormName;//第2行 单据名称
                    var lstPKIds = item.PKIDS;
                    // For PKIDS [101, 102] this gives "101,102".
                    string strPKIds = ConvertListToString(lstPKIds);
                    checkLines[2] = strPKIds;//第3行 单据内码IDS
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Appends each id followed by a comma, then cuts off the last character, e.g. [5, 7] →
        /// "5,7," → "5,7". A null list throws when the foreach starts.
        /// </summary>
        private string ConvertListToString(List<object> lstPKIds)
        {
            StringBuilder sbIds = new StringBuilder();
            foreach (var it in lstPKIds)
            {
                sbIds.Append(it);
                sbIds.Append(",");
            }
            string strPKIds = sbIds.ToString();
            return StringUtils.SubStr(strPKIds, 0, strPKIds.Length - 1);
        }
        #endregion

        #region 工具方法

        /// <summary>
        /// Uses only the first object the cached load returns for the single form id, wrapped in a
        /// BillGlobalParameter.
        /// </summary>
        public BillGlobalParameter LoadGlobalParameter(string fromId, Context ctx)
        {
            BillGlobalParameter globalParam = null;
            string[] formIds = new string[] { fromId };
            SystemParameterService sysParamService = new SystemParameterService();
            DynamicObject[] gloablObjs = sysParamService.LoadBillGlobalParameterWithCache(ctx, formIds);
            // With a null or empty load result the method returns null, so callers must handle a
            // missing parameter.
            if (gloablObjs != null && gloablObjs.Count() > 0)
            {
                //转换成BillGlobalParameter对象
                globalParam = new BillGlobalParameter(gloablObjs[0]);
            }
            return globalParam;
        }

        /// <summary>
        /// Builds a new row from the collection's own item type, so the property names set below
        /// must exist on the log detail entity. The message is stored as both title and remark, and
        /// status is set to "F".
        /// </summary>
        private void GenLogDetail(DynamicObjectCollection autoAllocLogDetail, string message, long createOrgId, long allocateOrgID)
        {
            var autoAllocLogDetailItem = autoAllocLogDetail.DynamicCollectionItemPropertyType.CreateInstance() as DynamicObject;
            autoAllocLogDetailItem["DetailTitle"] = message;
            autoAllocLogDetailItem["DetailRemark"] = message;
            autoAllocLogDetailItem["DetailStatus"] = "F";
            autoAllocLogDetailItem["CreateOrgID_Id"] = createOrgId;
            autoAllocLogDetailItem["AllocateOrgID_Id"] = allocateOrgID;
            autoAllocLogDetail.Add(autoAllocLogDetailItem);
        }

        #endregion


        #region 检查组织控制策略的合法性
        /// <summary>
        /// 检查组织控制策略的合法性
        /// </summary>
        /// <param name="bdControlPolicyOrgDic"></param>
        /// <param name="autoALLOCATINFO"></param>
        /// <param name="bosCtx"></param>
        /// <param name="createOrgId"></param>
        /// <param name="allocateOrgID"></param>
        /// <param name="baseDataForm"></param>
        /// <param name="autoAllocLogDetail"></param>
        /// <returns></returns>
        private bool VerifyOrgRefInfo(Dictionary<long, HashSet<long>> bdControlPolicyOrgDic, DynamicObject autoALLOCATINFO, Context bosCtx,
            long createOrgId, long allocateOrgID, Form baseDataForm, DynamicObjectCollection autoAllocLogDetail)
        {
            // Flattens the dictionary: keys are treated as creating orgs and the values as use
            // orgs, so all of them can be looked up in one query.
            List<long> createOrgIds = new List<long>();
            List<long> useOrgIds = new List<long>();

            foreach (var key in bdControlPolicyOrgDic.Keys)
            {
                createOrgIds.Add(key);
                foreach (var item in bdControlPolicyOrgDic[key])
                {
                    useOrgIds.Add(item);
                }
            }
            bool isPermit = true;
            // Distinct id arrays are passed as integer table parameters, which the SQL expands
            // with fn_StrSplit.
            List<SqlParam> param = new List<SqlParam>()
            {
                { new SqlParam("@CREATEORGIDS", KDDbType.udt_inttable, createOrgIds.Distinct().ToArray()) },
                { new SqlParam("@USEORGIDS", KDDbType.udt_inttable, useOrgIds.Distinct().ToArray()) }
            };
            HashSet<long> noCreateAudits = new HashSet<long>();//未审核的组织集合
            HashSet<long> disableOrgIds = new HashSet<long>();//已禁用的组织集合
            // Reads the status of every org in either list. An id with no row in
            // T_ORG_Organizations goes into neither set, so it passes the audit and forbid checks
            // below.
            using (IDataReader dr = DBUtils.ExecuteReader(bosCtx, "select FORGID, FDOCUMENTSTATUS, FFORBIDSTATUS from T_ORG_Organizations where " +
                "EXISTS (SELECT 1 FROM TABLE(fn_StrSplit(@CREATEORGIDS,',',1)) B WHERE B.FID=T_ORG_Organizations.FORGID) or " +
                "EXISTS (SELECT 1 FROM TABLE(fn_StrSplit(@USEORGIDS,',',1)) B WHERE B.FID=T_ORG_Organizations.FORGID)", param))
            {
                while (dr.Read())
                {
                    var orgId = Convert.ToInt64(dr["FORGID"]);
                    // Any document status other than "C", compared without regard to case, counts
                    // as not audited.
                    if (!StringUtils.EqualsIgnoreCase("C", dr["FDOCUMENTSTATUS"].ToString()))
                    {
                        noCreateAudits.Add(orgId);
                    }
                    if (StringUtils.EqualsIgnoreCase("B", dr["FFORBIDSTATUS"].ToString()))
                    {
                        disableOrgIds.Add(orgId);
                    }
                }
            }

            // Starts as an empty set, but TryGetValue sets it to null when the key is missing.
            // With Count > 0 and createOrgId missing, notInUseOrgs is therefore false, and the
            // use-org message is not logged on top of the missing-policy message. With Count == 0,
            // TryGetValue never runs, and the Count > 0 guard blocks the use-org check instead.
            HashSet<long> useOrgInfo = new HashSet<long>();
            // Both the CreateOrgID and AllocateOrgID references must be loaded DynamicObjects with
            // a Name, or these lines throw.
            var createOrgName = ((autoALLOCATINFO["CreateOrgID"] as DynamicObject)["Name"]).ToString();
            var allocateOrgName = ((autoALLOCATINFO["AllocateOrgID"] as DynamicObject)["Name"]).ToString();

            // No check returns early. Each failing condition logs its own row, so one call can add
            // several rows, and isPermit only ever changes from true to false.
            if (bdControlPolicyOrgDic.Count == 0)
            {
                isPermit = false;
                GenLogDetail(autoAllocLogDetail, String.Format(ResManager.LoadKDString("基础资料【{0}】的控制策略不存在，不能进行自动分配。", "002002030037353", SubSystemType.BOS), baseDataForm.Name), createOrgId, allocateOrgID);
            }

            if (bdControlPolicyOrgDic.Count > 0 && !bdControlPolicyOrgDic.TryGetValue(createOrgId, out useOrgInfo))
            {
                isPermit = false;
                GenLogDetail(autoAllocLogDetail, String.Format(ResManager.LoadKDString("创建组织“{0}”下未设置“{1}”的控制策略，不能进行自动分配。", "002002030037354", SubSystemType.BOS), createOrgName, baseDataForm.Name), createOrgId, allocateOrgID);
            }

            var notInUseOrgs = useOrgInfo != null && !useOrgInfo.Contains(allocateOrgID);
            if (bdControlPolicyOrgDic.Count > 0 && notInUseOrgs)
            {
                isPermit = false;
                GenLogDetail(autoAllocLogDetail, String.Format(ResManager.LoadKDString("创建组织“{0}”未在使用组织“{2}”下设置“{1}”的控制策略，不能进行自动分配。", "002002030037355", SubSystemType.BOS), createOrgName,
                    baseDataForm.Name, allocateOrgName), createOrgId, allocateOrgID);
            }

            // Uses the status sets built above. The creating org and the allocate org are each
            // checked separately for not audited and for disabled.
            if (noCreateAudits.Contains(createOrgId))
            {
                isPermit = false;
                GenLogDetail(autoAllocLogDetail, String.Format(ResManager.LoadKDString("创建组织“{0}”未审核，不能进行自动分配。", "002002030037356", SubSystemType.BOS), createOrgName), createOrgId, allocateOrgID);
            }
            if (disableOrgIds.Contains(createOrgId))
            {
                isPermit = false;
                GenLogDetail(autoAllocLogDetail, String.Format(ResManager.LoadKDString("创建组织“{0}”已被禁用，不能进行自动分配。", "002002030037357", SubSystemType.BOS), createOrgName), createOrgId, allocateOrgID);
            }
            if (noCreateAudits.Contains(allocateOrgID))
            {
                isPermit = false;
                GenLogDetail(autoAllocLogDetail, String.Format(ResManager.LoadKDString("使用组织“{0}”未审核，不能进行自动分配。", "002002030037358", SubSystemType.BOS), allocateOrgName), createOrgId, allocateOrgID);
            }
            if (disableOrgIds.Contains(allocateOrgID))
            {
                isPermit = false;
                GenLogDetail(autoAllocLogDetail, String.Format(ResManager.LoadKDString("使用组织“{0}”已被禁用，不能进行自动分配。", "002002030037359", SubSystemType.BOS), allocateOrgName), createOrgId, allocateOrgID);
            }
            // Returns true only when the policy exists, covers the allocate org, and neither org
            // is unaudited or disabled.
            return isPermit;
        }

        #endregion
    }
}
