/*
 * Exports system parameters to a DCXML string and imports them again. Generate takes organization
 * numbers, selects the parameter rows of those organizations plus the rows with FORGID 0, adds the
 * accounting policy number, and serializes each row. Execute goes the other way: for each item it
 * resolves the form's BusinessInfo, deserializes the parameter object, runs it through a form
 * model proxy, and maps the organization and policy numbers back to local ids. It saves through
 * ISystemParameterService only if no row exists for the same parameter object, organization,
 * account book and policy. Each saved or existing item gets one result message; skipped items get
 * none.
 */
using Kingdee.BOS.App.Core.PreInsertDataInXML;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.PreInsertData;
using Kingdee.BOS.Core.Metadata.PreInsertDataInXML;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Serialization;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Kingdee.BOS.App.Core.Utils;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.App.Core.PlugInProxy;
using Kingdee.BOS.App.Data;

namespace Kingdee.BOS.App.Core.PreInsertDataInXML
{
    public class SystemParameterPreData : IPreInsertDataServiceInXML
    {
        public string Generate(Context ctx, object para)
        {
            StringBuilder dcxmlBuilder = new StringBuilder();

            // para must be a List<string> of organization numbers; anything else leaves keys null
            // and the next line throws.
            List<string> keys = para as List<string>;

            string inParam = StringUtils.GetSqlWithCardinality(keys.Distinct().Count(), "@FID", 3, false);
            // The first branch keeps parameters of the listed organizations, and the UNION ALL
            // branch adds every FORGID 0 row with a null FOrgNumber. The left join keeps rows
            // without a policy, and ISNULL turns their missing policy number into 0.
            string sql = @"SELECT T0.FOrgNumber, T0.FParameters, T0.FACCTBOOKID, T0.FPARAMETEROBJID , ISNULL(T1.FNumber, 0) as FAcctPolicyNumber FROM 
                          (SELECT T1.FNumber as FOrgNumber, T0.FParameters, T0.FACCTBOOKID, T0.FPARAMETEROBJID, T0.FACCTPOLICYID 
                          from {0} T0 , {1} T1  where T0.FORGID = T1.FORGID 
                          and exists (" + inParam + @" where b.FId=T1.FNumber) 
                          UNION ALL SELECT  null as FOrgNumber, FParameters, FACCTBOOKID, FPARAMETEROBJID, FACCTPOLICYID from {0} 
                          where FORGID = 0) T0 left JOIN {2} T1  on T0.FACCTPOLICYID = T1.FACCTPOLICYID";
            sql = string.Format(sql, "T_BAS_SysParameter", "T_ORG_ORGANIZATIONS", "T_FA_ACCTPOLICY");



            List<SqlParam> listParam = new List<SqlParam>();
            listParam.Add(new SqlParam("@FID", KDDbType.udt_nvarchartable, keys.ToArray()));
            ISystemParameterService systemParamaterService = ServiceHelper.GetService<ISystemParameterService>();
            var rows = DBUtils.ExecuteDynamicObject(ctx, sql, null, null, CommandType.Text, listParam.ToArray());

            PreDataInXMLCollection permissionPreDataInXMLCollection = new PreDataInXMLCollection();
            foreach (var row in rows)
            {
                SystemParameterPreDataInXML systemParamaterPreDataInXml = new SystemParameterPreDataInXML();
                // Each result row becomes one SystemParameterPreDataInXML item in the
                // BAS_SYSPARAMETER collection.
                systemParamaterPreDataInXml.SetValue(row);
                permissionPreDataInXMLCollection.BAS_SYSPARAMETER.Add(systemParamaterPreDataInXml);
            }

            DcxmlSerializer dcxmlSerializer = new DcxmlSerializer(new PreInsertDataDcxmlBinderInXML());
            // The whole collection is serialized once into a single DCXML text, with
            // PreInsertDataDcxmlBinderInXML as the binder.
            dcxmlBuilder.AppendLine(dcxmlSerializer.SerializeToString(permissionPreDataInXMLCollection));
            return dcxmlBuilder.ToString();
        }

        public List<ExecuteResult> Execute(Context ctx, object para)
        {
            List<ExecuteResult> results = new List<ExecuteResult>();
            // para must be a List<SystemParameterPreDataInXML>.
            List<SystemParameterPreDataInXML> systemParametersInXML = para as List<SystemParameterPreDataInXML>;
            foreach (SystemParameterPreDataInXML systemParameterPreDataInXml in systemParametersInXML)
            {
                BusinessInfo businessInfo;
                try
                {
                    // Any failure to resolve the form skips the item silently, with no entry in
                    // results.
                    businessInfo = OrmUtil.GetBusinessInfo(ctx, systemParameterPreDataInXml.ParameterObjID);
                }
                catch
                {
                    continue;
                }

                // Items without serialized parameters are skipped and get no result entry.
                if (systemParameterPreDataInXml.Parameters != null)
                {

                    DynamicObject sysParam = OrmUtil.DeserializeFromString(businessInfo, systemParameterPreDataInXml.Parameters);
                    // The deserialized object goes through CreateNewData between BeginIniti and
                    // EndIniti before it is saved; the proxy is disposed at the end of the using
                    // block.
                    using (DynamicFormModelProxy reportModel = DynamicFormModelHelper.CreateModelProxy(ctx, businessInfo, null))
                    {
                        reportModel.BeginIniti();
                        reportModel.CreateNewData(sysParam);
                        reportModel.EndIniti();
                    }

                    // 初始化SystemParamaterService需要的参数
                    ISystemParameterService systemParamaterService = ServiceHelper.GetService<ISystemParameterService>();
                    // Items without an organization number are saved for organization 0 and shown
                    // under the resource label loaded below.
                    long curOrgId = 0;
                    string curOrgNumber = ResManager.LoadKDString("数据中心", "002002030026436", SubSystemType.MEMBEROP);
                    if (!string.IsNullOrWhiteSpace(systemParameterPreDataInXml.OrgNumber))
                    {
                        var orgs = DBUtils.ExecuteDynamicObject(ctx, "select FORGId from T_ORG_Organizations where FNumber = @FNumber", null, null, CommandType.Text, new SqlParam("@FNumber", DbType.String, systemParameterPreDataInXml.OrgNumber));
                        // If the organization number is not found in this database, the item is
                        // skipped without a result entry.
                        if (orgs.Count == 0)
                            continue;
                        curOrgId = Convert.ToInt64(orgs[0]["FORGId"]);
                        curOrgNumber = systemParameterPreDataInXml.OrgNumber;
                    }
                    // An unknown policy number, including the 0 exported for rows without a
                    // policy, leaves the policy id at 0.
                    SqlParam[] sqlParams = new SqlParam[] { new SqlParam("@FNumber", DbType.String, systemParameterPreDataInXml.AcctPolicyNumber) };
                    var acctPolicys = DBUtils.ExecuteDynamicObject(ctx, "select FACCTPOLICYID from T_FA_ACCTPOLICY where FNumber = @FNumber", null, null, CommandType.Text, sqlParams);
                    long curAcctPolicyId = 0;
                    if (acctPolicys.Count > 0)
                    {
                        curAcctPolicyId = Convert.ToInt64(acctPolicys[0]["FACCTPOLICYID"]);
                    }


                    bool isExist;
                    // AcctBookID is used exactly as read from the XML. Only the organization and
                    // the policy are mapped from numbers.
                    isExist = CheckExist(ctx, systemParameterPreDataInXml.ParameterObjID, curOrgId, systemParameterPreDataInXml.AcctBookID, curAcctPolicyId);

                    ExecuteResult executeResult = new ExecuteResult();
                    string strfmm = ResManager.LoadKDString("组织结构-{0}-中 系统参数 {1}", "002002030026399", SubSystemType.MEMBEROP);
                    if (!isExist)
                    {
                        // Save runs only when no row matches; an existing parameter set is never
                        // overwritten.
                        var result = systemParamaterService.Save(ctx, businessInfo, sysParam, curOrgId, systemParameterPreDataInXml.AcctBookID, true, curAcctPolicyId);
                        if (result.IsSuccess)
                            executeResult.Message = ResManager.LoadKDString("成功:", "002002030026400", SubSystemType.MEMBEROP) + string.Format(strfmm, curOrgNumber, systemParameterPreDataInXml.ParameterObjID);
                        else
                        {
                            executeResult.Message = ResManager.LoadKDString("失败：", "002002030026401", SubSystemType.MEMBEROP) + string.Format(strfmm, curOrgNumber, systemParameterPreDataInXml.ParameterObjID);
                            // On failure, every validation error message is appended, each
                            // followed by two spaces.
                            foreach (var item in result.ValidationErrors)
                                executeResult.Message += item.Message + "  ";
                        }

                    }
                    else
                        executeResult.Message = ResManager.LoadKDString("已经存在:", "002002030026402", SubSystemType.MEMBEROP) + string.Format(strfmm, curOrgNumber, systemParameterPreDataInXml.ParameterObjID);
                    executeResult.IsError = true;
                    results.Add(executeResult);
                }
            }
            return results;
        }

        /// <summary>
        /// Returns true when at least one T_BAS_SYSPARAMETER row matches all four keys; TOP 1
        /// limits the read to a single row.
        /// </summary>
        private bool CheckExist(Context ctx, string parameterObjId, long orgId, long acctBookId, long acctPolicyId)
        {
            bool result = false;
            List<SqlParam> parameters = new List<SqlParam>(4);
            parameters.Add(new SqlParam("@FPARAMETEROBJID", DbType.AnsiString, parameterObjId));
            parameters.Add(new SqlParam("@FORGID", DbType.Int32, orgId));
            parameters.Add(new SqlParam("@FACCTBOOKID", DbType.Int32, acctBookId));
            parameters.Add(new SqlParam("@FACCTPOLICYID", DbType.Int32, acctPolicyId));

            string sql = @"select top 1  FORGID  from T_BAS_SYSPARAMETER where FPARAMETEROBJID=@FPARAMETEROBJID
                                         and FORGID=@FORGID and  FACCTBOOKID=@FACCTBOOKID 
                                         and FACCTPOLICYID=@FACCTPOLICYID";
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, parameters))
            {
                result = reader.Read();
                reader.Close();
            }
            return result;
        }
    }
}
