/*
 * Gives report data one access path whether it is held in a plain DataSet or in a DevReportResult,
 * and serves bill reports at run time. DataSetExt and DevResultExt each bind the three delegate
 * fields of AbstractDevData to their own store, so code that is given an AbstractDevData can test
 * for, read and add tables without knowing which store it holds. GetBillData and
 * GetBillReportResult each create an empty container, hand it to GetDevReportDataSource to fill,
 * and return it. GetBillReportTemplate lists the report templates bound to a form.
 */
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.WNReport;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Kingdee.BOS.Core.Metadata;

namespace Kingdee.BOS.App.Core.Report
{
    /// <summary>
    /// 报表数据集合的统一访问方式
    /// </summary>
    internal class AbstractDevData
    {
        /// <summary>
        /// Returns whether a table with the given name is already in the wrapped store; set by each
        /// subclass constructor.
        /// </summary>
        public Func<string, bool> ContainTable;
        /// <summary>
        /// Adds a table to the wrapped store; the DevResultTableInfo is passed along only where the
        /// store can keep it.
        /// </summary>
        public Action<DataTable, DevResultTableInfo> AddTable;
        /// <summary>
        /// Looks a table up by name in the wrapped store.
        /// </summary>
        public Func<string, DataTable> GetTable;
    }

    /// <summary>
    /// 以DataSet承载的报表数据
    /// </summary>
    internal class DataSetExt : AbstractDevData
    {
        private DataSet dataSet;

        /// <summary>
        /// Binds the three delegates to this instance's methods, so all of them act on the DataSet
        /// passed here.
        /// </summary>
        public DataSetExt(DataSet ds)
        {
            dataSet = ds;
            ContainTable = TableExist;
            GetTable = GetTableByTblName;
            AddTable = AddTableIntoSet;
        }

        private bool TableExist(string tblName)
        {
            return dataSet.Tables.Contains(tblName);
        }

        private DataTable GetTableByTblName(string tblName)
        {
            return dataSet.Tables[tblName];
        }

        private void AddTableIntoSet(DataTable dataTable, DevResultTableInfo info)
        {
            // The info argument is dropped, because a DataSet keeps only the table itself.
            dataSet.Tables.Add(dataTable);
        }
    }

    /// <summary>
    /// 以DevReportResult承载的报表数据
    /// </summary>
    internal class DevResultExt : AbstractDevData
    {
        private DevReportResult result;

        /// <summary>
        /// Binds the delegates so reads go to result.ResultData while adds go through
        /// DevReportResult.AddTable, which also receives the table info.
        /// </summary>
        public DevResultExt(DevReportResult devResult)
        {
            result = devResult;
            ContainTable = TableExist;
            GetTable = GetTableByTblName;
            AddTable = AddTableIntoSet;
        }

        private bool TableExist(string tblName)
        {
            return result.ResultData.Tables.Contains(tblName);
        }

        private DataTable GetTableByTblName(string tblName)
        {
            return result.ResultData.Tables[tblName];
        }

        private void AddTableIntoSet(DataTable dataTable, DevResultTableInfo info)
        {
            result.AddTable(dataTable, info);
        }
    }

    /// <summary>
    /// 云报表运行时服务
    /// </summary>
    public class DevReportRuntimeService: AbstractDevReportService, Kingdee.BOS.Contracts.Report.IDevReportRuntimeService
    {
        /// <summary>
        /// Fills a new DataSet through GetDevReportDataSource with no display-name dictionary and
        /// control fields included; reportId is not passed on, so no report binding columns are
        /// looked up.
        /// </summary>
        public DataSet GetBillData(Context ctx, string formId, string reportId, object[] pkArray)
        {
            var ds = new DataSet();
            GetDevReportDataSource(ctx, formId, pkArray, ds,null,true);
            return ds;
        }

        public DynamicObjectCollection GetBillReportTemplate(Context ctx, string formId)
        {
            List<SqlParam> paras = new List<SqlParam>();
            StringBuilder strSql = new StringBuilder();
            strSql.Append("SELECT r1.FReportId,l1.FName FROM t_BOS_DevReport r1 ");
            // Only rows with report type 1 that are bound to formId are returned; the name comes
            // from a LEFT JOIN on the user's locale, so FName is null when a report has no name in
            // that locale.
            strSql.AppendFormat(" LEFT JOIN t_BOS_DevReport_L l1 ON l1.FReportId = r1.FReportId and l1.FLocaleId=@FLocaleId WHERE r1.FBillFormId=@FBillFormId and r1.FREPORTTYPE={0}", 1);
            paras.Add(new SqlParam("@FLocaleId", System.Data.DbType.Int32, ctx.UserLocale.LCID));
            paras.Add(new SqlParam("@FBillFormId", System.Data.DbType.AnsiString, formId));

            return Kingdee.BOS.App.Data.DBUtils.ExecuteDynamicObject(ctx, strSql.ToString(), null, null, CommandType.Text, paras.ToArray());
        }

        public DevReportResult GetBillReportResult(Context ctx, string formId, string reportId, object[] pkArray)
        {
            DevReportResult reportResult = new DevReportResult();
            // Unlike GetBillData, reportId is passed, so the report's binding columns can narrow
            // the fields that are read.
            GetDevReportDataSource(ctx, formId, pkArray, reportResult, null, true, reportId);
            return reportResult;
        }

        /// <summary>
        /// 获取单据的报表运行时数据
        /// </summary>
        /// <param name="ctx">上下文环境</param>
        /// <param name="formId">单据ID</param>
        /// <param name="pkArray">单据内码</param>
        /// <param name="result">结果集</param>
        /// <param name="dispNameDicts">ID对应的字段显示名称字典，可以为空；为空时直接用ID本身替代</param>
        /// <param name="includeControlField">是否包含控制字段数据</param>
        /// <param name="reportId">报表ID:如果为空则按照表单查询所有报表显示数据集，不为空则查询报表绑定的通用列表显示字段</param>
        private void GetDevReportDataSource(Context ctx, string formId, object[] pkArray, DevReportResult result, Dictionary<string, string> dispNameDicts,
            bool includeControlField = true, string reportId = "")
        {
            BusinessDataReader dataReader = new BusinessDataReader(ctx);
            MetadataXmlReader metadataLoader = new MetadataXmlReader(ctx);
            // 载入表单数据
            FormMetadata formMetadata = metadataLoader.Load(formId, true, true) as FormMetadata;

            // A missing form or form without business info leaves the result empty instead of
            // raising an error.
            BusinessInfo businessInfo = formMetadata == null ? null : formMetadata.BusinessInfo;
            if (businessInfo == null)
            {
                return;
            }
            DevResultExt ext = new DevResultExt(result);

            // With keys, each bill is loaded and handled in turn; without keys, Do_Bill runs once
            // with a null data object.
            if (pkArray != null && pkArray.Length > 0)
            {
                List<string> reportColumnKeys = null;
                // A blank reportId leaves reportColumnKeys null; otherwise the report's binding
                // columns are read only when its form is a WNReportForm.
                if (!string.IsNullOrWhiteSpace(reportId))
                {
                    FormMetadata form = (FormMetadata)metadataLoader.Load(reportId, true, true);
                    WNReportForm rptForm = form.BusinessInfo.GetForm() as WNReportForm;
                    if (rptForm != null)
                    {
                        reportColumnKeys = rptForm.BillDesignInfo.BindingColumns;
                    }
                }
                DynamicObject[] dataObjs = dataReader.Load(pkArray, businessInfo.GetDynamicObjectType());
                // Images are set once for all loaded bills before any bill is handled by Do_Bill.
                SetImage(ctx, businessInfo, dataObjs.ToList(), reportColumnKeys);
                foreach (DynamicObject dataObject in dataObjs)
                {
                    Do_Bill(ctx, ext, dispNameDicts, formMetadata, metadataLoader, dataReader, dataObject, includeControlField, reportId);
                }
            }
            else
            {
                Do_Bill(ctx, ext, dispNameDicts, formMetadata, metadataLoader, dataReader, null, includeControlField, reportId);
            }
        }
    }
}
