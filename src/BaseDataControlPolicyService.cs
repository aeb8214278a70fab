/*
 * Writes the per-organization scope entries of a base-data control policy in bulk. ExtendBatchSave
 * walks the target organizations and keeps only those whose ID appears in updateTargetOrgIds. For
 * each one it builds one organization row, plus one property row per property entry under it, and
 * links each property row to its parent through a freshly generated entry ID. The rows collect in
 * two in-memory DataTables shaped by the two helper methods and are then sent in two bulk inserts,
 * organizations first.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Orm.DataEntity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 按目标组织控制基础资料的使用范围服务
    /// </summary>
    [Kingdee.BOS.Util.HotUpdate]
    public class BaseDataControlPolicyService : IBaseDataControlPolicyService
    {
        public void ExtendBatchSave(Context ctx, DynamicObjectCollection targetOrgItems, List<string> updateTargetOrgIds, string policyId)
        {
            if (targetOrgItems.Count <= 0)
                return;
            var orgDt = CreateBDCtrlOrgTable();
            var propdt = CreateBDCtrlPropTable();
            string strInsertOrg = @"insert into T_ORG_BDCtrlTOrgEntry(FTARGETORGENTRYID,FPOLICYID,FTARGETORGID,FISFORBIDDEN) 
values(@FTARGETORGENTRYID,@FPOLICYID,@FTARGETORGID,@FISFORBIDDEN)";
            string strInsertProp = @"insert into T_ORG_BDCtrlPropEntry(FPROPENTRYID,FTARGETORGENTRYID,FKEY,FCONTROLTYPEID,FDEFAULTVALUE,FLOCKED) 
values(@FPROPENTRYID,@FTARGETORGENTRYID,@FKEY,@FCONTROLTYPEID,@FDEFAULTVALUE,@FLOCKED)";
            foreach (var targetOrg in targetOrgItems)
            {
                string targetOrgId = Convert.ToString(targetOrg["TargetOrg_Id"]);
                // Uses plain string equality: an item whose TargetOrg_Id is not in
                // updateTargetOrgIds gets null here and is skipped, so nothing is written for it.
                var targetOrgOid = updateTargetOrgIds.FirstOrDefault(a => a.Equals(targetOrgId));  //原目标组织OID
                if (!string.IsNullOrEmpty(targetOrgOid))
                {
                    Guid guid = Guid.NewGuid();
                    // Removing the dashes leaves a 32-character hex ID. The same value goes into
                    // FTARGETORGENTRYID here and into every property row below, which is how each
                    // property is tied to this organization entry.
                    string targetOrgEntryId = guid.ToString().Replace("-", "");
                    var IsForbidden = Convert.ToBoolean(targetOrg["IsForbidden"]);
                    DataRow drOrg = orgDt.NewRow();
                    drOrg["FTARGETORGENTRYID"] = targetOrgEntryId;
                    drOrg["FPOLICYID"] = policyId;
                    drOrg["FTARGETORGID"] = targetOrgId;
                    // The boolean is stored as the character '1' or '0' to fit the char column
                    // defined in CreateBDCtrlOrgTable.
                    drOrg["FISFORBIDDEN"] = IsForbidden ? '1' : '0';
                    orgDt.Rows.Add(drOrg);
                    var bdCtrlPropEntrys = (DynamicObjectCollection)targetOrg["PropertyEntrys"];
                    if (bdCtrlPropEntrys.Count > 0)
                    {
                        foreach (var bdCtrlPropEntry in bdCtrlPropEntrys)
                        {
                            string propEntryId = Guid.NewGuid().ToString().Replace("-", "");//分录,新建
                            var key = bdCtrlPropEntry["Key"].ToString();
                            var ControlTypeId = bdCtrlPropEntry["ControlTypeId"].ToString();
                            string DefaultValue = Convert.ToString(bdCtrlPropEntry["DefaultValue"]);
                            // The value is turned into a string first, so it must read "True" or
                            // "False" in any letter case; any other text makes Convert.ToBoolean
                            // throw a FormatException.
                            var Locked = Convert.ToBoolean(bdCtrlPropEntry["Locked"].ToString());
                    
                            DataRow drProp = propdt.NewRow();
                            drProp["FPROPENTRYID"] = propEntryId;
                            drProp["FTARGETORGENTRYID"] = targetOrgEntryId;
                            drProp["FKEY"] = key;
                            drProp["FCONTROLTYPEID"] = ControlTypeId;
                            drProp["FDEFAULTVALUE"] = string.IsNullOrEmpty(DefaultValue) ? " " : DefaultValue;//接受null或者""赋" "
                            drProp["FLOCKED"] = Locked ? '1' : '0';
                            propdt.Rows.Add(drProp);
                        }
                    }
                }
            }
            // Organization rows are inserted before the property rows that refer to them, and a
            // table with no rows is not sent.
            if (orgDt.Rows.Count > 0)
                DBUtils.BulkInserts(ctx, strInsertOrg, "", orgDt);
            if (propdt.Rows.Count > 0)
                DBUtils.BulkInserts(ctx, strInsertProp, "", propdt);
        }

        /// <summary>
        /// Column names equal the parameter names in strInsertOrg without the @ prefix.
        /// FTARGETORGID is typed int, so the string ID assigned in ExtendBatchSave must hold an
        /// integer, or assigning it to the row throws.
        /// </summary>
        private DataTable CreateBDCtrlOrgTable()
        {
            DataTable dt = new DataTable("T_ORG_BDCtrlTOrgEntry");
            IDictionary<string, System.Type> dataTypes = new Dictionary<string, System.Type>();
            dataTypes.Add("FTARGETORGENTRYID", typeof(string));
            dataTypes.Add("FPOLICYID", typeof(string));
            dataTypes.Add("FTARGETORGID", typeof(int));
            dataTypes.Add("FISFORBIDDEN", typeof(char));
            foreach (var pair in dataTypes)
            {
                dt.Columns.Add(new DataColumn() { ColumnName = pair.Key, DataType = pair.Value });
            }
            return dt;
        }

        private DataTable CreateBDCtrlPropTable()
        {
            DataTable dt = new DataTable("T_ORG_BDCtrlPropEntry");

            IDictionary<string, System.Type> dataTypes = new Dictionary<string, System.Type>();
            dataTypes.Add("FPROPENTRYID", typeof(string));
            dataTypes.Add("FTARGETORGENTRYID", typeof(string));
            dataTypes.Add("FKEY", typeof(string));
            // This column is also int, so each ControlTypeId string must hold an integer for the
            // row assignment to succeed.
            dataTypes.Add("FCONTROLTYPEID", typeof(int));
            dataTypes.Add("FDEFAULTVALUE", typeof(string));
            dataTypes.Add("FLOCKED", typeof(char));

            foreach (var pair in dataTypes)
            {
                dt.Columns.Add(new DataColumn() { ColumnName = pair.Key, DataType = pair.Value });
            }

            return dt;
        }
    }
}
