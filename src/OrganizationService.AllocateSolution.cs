/*
 * Runs one automatic allocation solution for a single business object. For each filter row in the
 * supplied list, it finds records whose creating and using organization is the row's source
 * organization, checks them, allocates them to the row's target organization in batches, and
 * records the outcome. Metadata, the filter object, the log header and the counters are set up
 * once and shared by all rows. Each row replaces the filter setting before its SQL is built.
 * Per-record errors and operation results become detail rows of one log entry, which is saved at
 * the end before a message is sent with the saved log id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Kingdee.BOS;
using Kingdee.BOS.App;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity.BillGlobalParam;
using Kingdee.BOS.Computing;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.Operation;
using Kingdee.BOS.Core.Metadata.PreInsertData;
using Kingdee.BOS.Core.Metadata.QueryElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Serialization;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core
{   
    /// <summary>
    /// 组织服务
    /// </summary>
    public partial class OrganizationService: IOrganizationService,IComputeTaskExecutor,IScheduleService
	{
        /// <summary>
        /// 根据自动分配方案对单据进行分配
        /// </summary>
        /// <param name="ctx">上下文上下文</param>
        /// <param name="baseId">分配的业务对象标识</param>
        /// <param name="planDObj">分配计划的动态对象</param>
        /// <param name="solutionDObj">分配方案的动态对象</param>
        /// <param name="autoALLOCATINFOList">符合自动分配方案的动态对象</param>
        /// <param name="isAutoRuning">是否自动分配</param>
        private void AllocateSolution(ComputeContext ctx, string baseId, DynamicObject planDObj, DynamicObject solutionDObj, DynamicObjectCollection autoALLOCATINFOList, Context bosCtx, bool isAutoRuning)
        {
            ICommonFilterService filterService = new CommonFilterService();
            IMetaDataService metaService = new MetaDataService();

            // The object's form metadata drives everything below: the root table, the
            // organization, number and name field keys, the query used to select records and the
            // parameters passed to allocation.
            FormMetadata srcBillMetadata = metaService.Load(bosCtx, baseId, true) as FormMetadata;

            IAllocateService allocateService = ServiceHelper.GetService<IAllocateService>();
            Entity entity = srcBillMetadata.BusinessInfo.RootTable.Entity;
            BusinessInfo businessInfo = srcBillMetadata.BusinessInfo;
            Form formInfo = businessInfo.GetForm();
            string createOrgKey = formInfo.CreateOrgFieldKey;
            string useOrgKey = formInfo.UseOrgFieldKey;
            string numberKey = formInfo.NumberFieldKey;
            string nameKey = formInfo.NameFieldKey;
            string tableName = entity.TableName;
            // Stays empty unless the name field is multi-language. When set, it is appended to
            // every filter's WHERE clause and keeps rows in the context's default locale or rows
            // with no locale match.
            string multiLangCondition = string.Empty;
            if (!string.IsNullOrWhiteSpace(nameKey))
            {
                Field nameField = businessInfo.GetField(nameKey);

                if (nameField is MultiLangTextField)
                {
                    // Joins the root table to its _L table on the entry primary key so the
                    // localized name can be read.
                    tableName = string.Format(" {0} left join {0}_L on {0}.{1} = {0}_L.{1} ", entity.TableName, entity.EntryPkFieldName);
                    multiLangCondition = string.Format(" (T0_L.FLocaleId = {0} or T0_L.FLocaleId is NULL ) ", bosCtx.DefaultLocale.LCID);
                }
            }

            BillGlobalParameter globalFilter = this.LoadGlobalParameter(baseId, bosCtx);
            // Batch size for the allocation calls. It is 500 unless the object's global parameter
            // exists, in which case that parameter's batch setting is used as is.
            int recordCountInOnce = 500;
             if (globalFilter != null)
             {
                 recordCountInOnce = globalFilter.BatDistributeTimes;
             }
            IViewService viewService = new ViewService();
            int executeCount = 0;
            // Total number of filter rows, used as the denominator for progress. Skipped rows
            // still count here, so progress may stay below 100 until the final update after the
            // loop.
            int allCount = autoALLOCATINFOList.Count;

            // The filter metadata is loaded once and kept on the service instance, so later runs
            // reuse it.
            if (filterMetaData == null)
            {
                filterMetaData = filterService.GetFilterMetaData(bosCtx, string.Empty);
            }

            // 得到过滤方案元数据信息
            FormMetadata schemeMetadata = (metaService.Load(bosCtx, "BOS_FilterScheme", true) as FormMetadata);


            // 得到过滤方案的动态对象类型
            DynamicObjectType schemeObjectType = schemeMetadata.BusinessInfo.GetDynamicObjectType();
            // One filter object is shared by every filter row. Its fields are added once here and
            // only its Setting is swapped per row, so the field list must be complete before the
            // loop starts.
            FilterObject filterObject = new FilterObject();
            filterObject.FilterMetaData = filterMetaData;

            //将元数据信息加入到对象中
            QueryInfo queryInfo = srcBillMetadata.BusinessInfo.GetQueryInfo();
            LayoutInfo layoutInfo = srcBillMetadata.LayoutInfos[0];//取默认布局

            // Only query fields that have an appearance in the default layout become filter
            // fields.
            foreach (SelectField f in queryInfo.SelectFields)
            {
                string key = f.RealKey;
                FieldAppearance fa = layoutInfo.GetFieldAppearance(key);
                if (fa != null)
                {
                    FilterField ff = CreateFilterField(bosCtx, f, fa, null);
                    filterObject.AddField(ff);
                }
            }

            // Turns each loaded filter scheme's stored text back into a SchemeEntity.
            DcxmlSerializer dcSerializer = new DcxmlSerializer(new PreInsertDataDcxmlBinder());
            // 构造分配日志
            FormMetadata logMetadata = metaService.Load(bosCtx, "ORG_AutoAllocateLogInfo", true) as FormMetadata;
            // Log header for this run. Every detail row added to detailCol below belongs to it,
            // and it is saved once after all filter rows.
            DynamicObject logData = logMetadata.BusinessInfo.GetDynamicObjectType().CreateInstance() as DynamicObject;
            logData["ObjectTypeID_Id"] = baseId;
            logData["SchemeNumber"] = solutionDObj["Number"];
            logData["SchemeName"] = solutionDObj["LName"];
            // The solution's creator is passed to every allocation call as the allocating user.
            long allocateUserId = Convert.ToInt64(solutionDObj["CreaterId_Id"]);
            if (planDObj != null)
            {
                logData["PlanNumber"] = planDObj["FNumber"];
                logData["PlanName"] = planDObj["Name"];
            }
            // "A" marks an automatic run and "M" a manual one.
            logData["RunWay"] = isAutoRuning ? "A" : "M";
            logData["StartTime"] = DateTime.Now;
            logData["ExcuteType"] = "1";
            DynamicObjectCollection detailCol = logData["AutoAllocLogDetail"] as DynamicObjectCollection;
            DateTime startTime = DateTime.Now;
            IOperationResult result = null;
            ISaveService saveService = ServiceHelper.GetService<ISaveService>();
            // Run status starts as failure and becomes "S" or "P" only after the counters are
            // checked at the end.
            string status = "F";
            int successCount = 0;
            int failCount = 0;
            // Collects text about filter schemes that could not be loaded; it is appended to the
            // log remark.
            string logInfo = "";
            //缓存控制策略的组织情况
            Dictionary<long, HashSet<long>> controlOrgs = GetBaseDataControlPolicyOrgs(bosCtx, baseId);
            string formName = formInfo.Name;
            Logger.Info(ResManager.LoadKDString("执行自动分配方案", "002002030032425", SubSystemType.BOS, new object[0]),
                ResManager.LoadKDString("单据：", "002002030032426", SubSystemType.BOS, new object[0]) + formName
                + ResManager.LoadKDString(";方案：", "002002030032427", SubSystemType.BOS, new object[0]) + solutionDObj["Number"]
                + ResManager.LoadKDString(";过滤条数：", "002002030032428", SubSystemType.BOS, new object[0]) + autoALLOCATINFOList.Count);

            foreach (DynamicObject schemeData in autoALLOCATINFOList)
            {
                // A row without a filter scheme id is passed over without changing the counters or
                // the progress.
                string schemeID = schemeData["AutoFilterID"] as string;
                Logger.Info(ResManager.LoadKDString("执行自动分配方案", "002002030032425", SubSystemType.BOS, new object[0]), "AutoFilterID：" + schemeID);
                if (schemeID != null)
                {
                    // 得到作用组织和分配目标组织
                    long createOrgId = Convert.ToInt64(schemeData["CreateOrgID_Id"]);
                    Logger.Info(ResManager.LoadKDString("执行自动分配方案", "002002030032425", SubSystemType.BOS, new object[0]), "createOrgId：" + createOrgId);
                    long allocateOrgID = Convert.ToInt64(schemeData["AllocateOrgID_Id"]);
                    Logger.Info(ResManager.LoadKDString("执行自动分配方案", "002002030032425", SubSystemType.BOS, new object[0]), "allocateOrgID：" + allocateOrgID);
                    // The target organization's name is read from the nested organization object
                    // and passed both to allocation and to the error text.
                    string allocateName = (schemeData["AllocateOrgID"] as DynamicObject)["Name"].ToString();

                    // 作用组织与分配目标组织都有值时才分配
                    if (createOrgId != 0 && allocateOrgID != 0)
                    {
                        DynamicObject schemeInfo;
                        // If the scheme cannot be loaded or deserialized, the error is added to
                        // logInfo and the row is skipped without counting any failures.
                        try
                        {
                            schemeInfo = viewService.LoadSingle(bosCtx, schemeID, schemeObjectType);
                            FilterScheme filterScheme = new FilterScheme(schemeInfo);
                            SchemeEntity schemeEnt = dcSerializer.DeserializeFromString(filterScheme.Scheme, null) as SchemeEntity;
                            filterObject.Setting = schemeEnt.FilterSetting;
                        }
                        catch (Exception ex)
                        {
                            logInfo += string.Format("filter id :{0} not exits and allocate name is {1}", schemeID, allocateName);
                            Logger.Error("Multi-Org", logInfo, ex);
                            logInfo += "  error:" + ex.ToString() + "\r\n";
                            continue;

                        }
                        List<object> pks = new List<object>();
                        // Both placeholders bind to the same @CreateOrgId parameter, so only
                        // records whose use organization and creation organization are both the
                        // source organization are selected.
                        string filterSql = string.Format(" where T0.{0} = @CreateOrgId and T0.{1} = @CreateOrgId ", useOrgKey, createOrgKey);//过滤出在作用组织情况下使用组织和创建组织为该组织的数据
                        Field fieldForbidStatus = businessInfo.GetField("FForbidStatus");
                        // Forbid status 'A' and document status 'C' are required only when the
                        // object defines these fields as columns of its root table. Objects
                        // without them are filtered by organization alone.
                        if (fieldForbidStatus != null && StringUtils.EqualsIgnoreCase(fieldForbidStatus.FieldName, "FForbidStatus")
                            && StringUtils.EqualsIgnoreCase(fieldForbidStatus.TableName, entity.TableName))
                        { filterSql += " and T0.FForbidStatus = 'A' "; }
                        Field fieldDocStatus = businessInfo.GetField("FDocumentStatus");
                        if (fieldDocStatus != null && StringUtils.EqualsIgnoreCase(fieldDocStatus.FieldName, "FDocumentStatus")
                            && StringUtils.EqualsIgnoreCase(fieldDocStatus.TableName, entity.TableName))
                        { filterSql += " and T0.FDocumentStatus = 'C' "; }
                        // Builds the filter clause from the current scheme setting, so it must
                        // come after filterObject.Setting is assigned for this row.
                        string filterSqlStr = filterObject.GetFilterSQLString(bosCtx, DateTime.Now).Trim();

                        //************20151106 计算满足条件的单据内码--处理使用了单据列表取数据的情况***************
                        IQueryService queryService = ServiceHelper.GetService<IQueryService>();
                        QueryBuilderParemeter parameter = new QueryBuilderParemeter();
                        parameter.BusinessInfo = srcBillMetadata.BusinessInfo;
                        parameter.FormId = srcBillMetadata.BusinessInfo.GetForm().Id;
                        parameter.FilterClauseWihtKey = filterSqlStr;
                        //排除flex字段的影响：只查询主键、编码和名称
                        List<SelectorItemInfo> fields = new List<SelectorItemInfo>();
                        fields.Add(new SelectorItemInfo(srcBillMetadata.BusinessInfo.RootTable.Entity.EntryPkFieldName));
                        if (!string.IsNullOrWhiteSpace(numberKey))
                        {
                            fields.Add(new SelectorItemInfo(numberKey));
                        }
                        if (!string.IsNullOrWhiteSpace(nameKey))
                        {
                            fields.Add(new SelectorItemInfo(nameKey));
                        }
                        parameter.SelectItems = fields;
                        QueryObject queryObject = queryService.GetQueryObject(bosCtx, parameter);
                        // The query builder's FROM clause replaces tableName here and its WHERE is
                        // appended below. The final statement therefore uses the builder's joins
                        // while keeping the organization, status and locale conditions built in
                        // this method.
                        tableName = queryObject.SQLFrom;
                        if (queryObject.SQLWhere != "")
                        {
                            filterSql += " and  " + queryObject.SQLWhere;
                        }
                        if (!string.IsNullOrWhiteSpace(multiLangCondition))
                        {
                            filterSql += string.Format(" and {0}", multiLangCondition);
                        }

                        //***********20151106 end
                        Dictionary<string, string> pkDic = new Dictionary<string, string>();
                        Dictionary<string, string> nameDic = new Dictionary<string, string>();
                        // The primary key is the first selected column, and the reader loop reads
                        // it by position. For example, with number key FNumber and name key FName,
                        // the select lists the primary key, FNumber and FName, and filterSql
                        // supplies the WHERE clause.
                        string sql = string.Format("select {0} from {1} {2}", queryObject.SQLSelect, tableName, filterSql);
                        Logger.Info(ResManager.LoadKDString("执行自动分配方案", "002002030032425", SubSystemType.BOS, new object[0]), "SQL：" + sql);
                        using (IDataReader reader = DBUtils.ExecuteReader(bosCtx, sql, new SqlParam("@CreateOrgId", KDDbType.Int64, createOrgId)))
                        {
                            while (reader.Read())
                            {
                                // Number and name are stored under the primary key's text so that
                                // log rows can later be labeled from an error's BillPKID or a
                                // result's PKValue. A primary key that appears twice in the reader
                                // makes Dictionary.Add throw.
                                pks.Add(reader[0]);
                                if (string.IsNullOrWhiteSpace(numberKey))
                                {
                                    pkDic.Add(reader[0].ToString(), "");
                                }
                                else
                                {
                                    pkDic.Add(reader[0].ToString(), reader[numberKey].ToString());
                                }
                                if (string.IsNullOrWhiteSpace(nameKey))
                                {
                                    nameDic.Add(reader[0].ToString(), "");
                                }
                                else
                                {
                                    nameDic.Add(reader[0].ToString(), reader[nameKey].ToString());
                                }
                            }
                        }
                        Logger.Info(ResManager.LoadKDString("执行自动分配方案", "002002030032425", SubSystemType.BOS, new object[0]), "DBID：" + bosCtx.DBId + "DataCenterName：" + bosCtx.DataCenterName + "pksCount：" + pks.Count);

                        // pks is handed to FilterOutAllocatedDatas, and its count is tested again
                        // afterwards. A list emptied by that call skips this row without counting
                        // a success or a failure.
                        if (pks.Count > 0)
                        {
                            //多组织引用过滤：20150926
                            FilterOutAllocatedDatas(bosCtx, entity, businessInfo, formInfo, useOrgKey, createOrgId, allocateOrgID, pks);
                        }

                        if (pks.Count == 0)
                        { continue; }

                        // When the organization reference check fails, every selected record of
                        // this row counts as a failure and nothing is allocated.
                        if (!this.VerifyOrgRefInfo(controlOrgs, schemeData, bosCtx, createOrgId, allocateOrgID, formInfo, detailCol))
                        {
                            failCount += pks.Count;
                            continue;
                        }
                        int curIndex = 0;

                        // Splits the keys into consecutive batches of recordCountInOnce. For
                        // example, 1200 keys with a batch size of 500 give ranges 0–499, 500–999
                        // and 1000–1199, and curIndex ends at 1200.
                        while (curIndex < pks.Count)
                        {
                            List<object> subpks;
                            if (pks.Count - curIndex > recordCountInOnce)
                            {
                                subpks = pks.GetRange(curIndex, recordCountInOnce);
                                curIndex += recordCountInOnce;
                            }
                            else
                            {
                                subpks = pks.GetRange(curIndex, pks.Count - curIndex);
                                curIndex = pks.Count;
                            }
                            Logger.Info(ResManager.LoadKDString("执行自动分配方案", "002002030032425", SubSystemType.BOS, new object[0]), "pks.Count：" + pks.Count + ", curIndex:" + curIndex + ", recordCountInOnce:" + recordCountInOnce);
                            // 选中可分配的单据
                            List<object> canAllocatePks = new List<object>();
                            List<ValidationErrorInfo> validationErrors = new List<ValidationErrorInfo>();
                            // Each record is checked on its own against the target organization.
                            // Records whose referenced data is missing there get an error and are
                            // left out of the batch call.
                            foreach (object id in subpks)
                            {
                                AllocateParameter parameter1 = new AllocateParameter(srcBillMetadata.BusinessInfo, srcBillMetadata.InheritPath, createOrgId, BOSEnums.Enu_AllocateType.Allocate, "Allocate")
                                {
                                    PkId = new List<object>()
                                      {
                                        id
                                    }
                                };
                                parameter1.DestOrgId = allocateOrgID;
                                parameter1.DestOrgName = allocateName;
                                parameter1.IsLogResult = false;
                                parameter1.AutoSubmitAndAudit = Convert.ToBoolean(schemeData["FAutoSubmit"]);
                                parameter1.AllocateUserId = allocateUserId;
                                string[] promptInfos = new string[3];
                                // promptInfos is filled by the check and supplies the count, the
                                // referenced object name and the detail text for the error message
                                // below.
                                if (this.CheckDistrateBDs(bosCtx, createOrgId, new List<long>() { allocateOrgID }, parameter1.BusinessInfo, (List<object>)parameter1.PkId, ref promptInfos))
                                {
                                    result = new SaveOperationResult();
                                    string _title = ResManager.LoadKDString("分配关联检查不通过", "002002030029610", SubSystemType.BOS, new object[0]);
                                    string _message = string.Format(ResManager.LoadKDString("有{0}条【{1}】所在引用的【{2}】在分配目标组织中不存在：{3}", "002002030029611", SubSystemType.BOS, new object[0]),
                                        promptInfos[0], srcBillMetadata.Name, promptInfos[1], promptInfos[2]);
                                    // The record's key becomes the error's BillPKID, so its detail
                                    // row can find the number and name in pkDic and nameDic.
                                    ValidationErrorInfo errInfo = new ValidationErrorInfo(Convert.ToString(id), Convert.ToString(id), 0, 0, "id", _message, _title, ErrorLevel.Error);
                                    validationErrors.Add(errInfo);
                                    continue;
                                }

                                canAllocatePks.Add(id);
                            }

                            if (canAllocatePks.Count > 0)
                            {
                                // All records that passed the check go to one allocation call,
                                // with IsLogResult set to false. The detail rows are written by
                                // this method from the returned result.
                                AllocateParameter allocateParameter = new AllocateParameter(srcBillMetadata.BusinessInfo, srcBillMetadata.InheritPath, createOrgId, BOSEnums.Enu_AllocateType.Allocate, "Allocate")
                                {
                                    PkId = canAllocatePks,
                                    DestOrgId = allocateOrgID,
                                    DestOrgName = allocateName,
                                    IsLogResult= false,
                                    AutoSubmitAndAudit = Convert.ToBoolean(schemeData["FAutoSubmit"]),
                                    AllocateUserId = allocateUserId
                                };
                                result = allocateService.Allocate(bosCtx, allocateParameter);
                            }

                            // The check errors are merged into the allocation result so they are
                            // logged and counted together with the service's own errors.
                            foreach (Kingdee.BOS.Core.Validation.ValidationErrorInfo errInfo in validationErrors)
                            {
                                result.ValidationErrors.Add(errInfo);
                            }

                            Logger.Info(ResManager.LoadKDString("执行自动分配方案", "002002030032425", SubSystemType.BOS, new object[0]), "result.ValidationErrors：" + (result.ValidationErrors == null ? 0 : result.ValidationErrors.Count));
                            // Each validation error becomes a failed detail row, with its title
                            // cut to 500 characters and its message to 2000.
                            foreach (Kingdee.BOS.Core.Validation.ValidationErrorInfo info in result.ValidationErrors)
                            {
                                
                                    DynamicObject errorDetailRow = detailCol.DynamicCollectionItemPropertyType.CreateInstance() as DynamicObject;
                                    string objTypeId;
                                    if (pkDic.TryGetValue(info.BillPKID, out objTypeId))
                                    {
                                        errorDetailRow["DetailObjectTypeId"] = objTypeId;
                                    }
                                    string objTypeName;
                                    if (nameDic.TryGetValue(info.BillPKID, out objTypeName))
                                    {
                                        errorDetailRow["DetailObjectTypeName"] = objTypeName;
                                    }
                                    string title = "";
                                    if (info.Title != null)
                                    {
                                        title = info.Title.Length > 500 ? info.Title.Substring(0, 500) : info.Title;
                                    }
                                    string message = "";
                                    if (info.Message != null)
                                    {
                                        message = info.Message.Length > 2000 ? info.Message.Substring(0, 2000) : info.Message;
                                    }
                                    errorDetailRow["DetailTitle"] = title;
                                    errorDetailRow["DetailRemark"] = message;
                                    errorDetailRow["DetailStatus"] = "F";
                                    errorDetailRow["CreateOrgID_Id"] = createOrgId;
                                    errorDetailRow["AllocateOrgID_Id"] = allocateOrgID;

                                    detailCol.Add(errorDetailRow);
                               
                            }

                            Logger.Info(ResManager.LoadKDString("执行自动分配方案", "002002030032425", SubSystemType.BOS, new object[0]), "result.OperateResult：" + (result.OperateResult == null ? 0 : result.OperateResult.Count));
                            // Failed operation results are always logged. Successful ones are
                            // logged only when AllocateLogger.IsRecordSuccessLogDetails returns
                            // true for this context.
                            bool recordSuccessLogDetails = AllocateLogger.IsRecordSuccessLogDetails(bosCtx);
                            foreach (Kingdee.BOS.Core.DynamicForm.OperateResult r in result.OperateResult)
                            {
                                if (!r.SuccessStatus || recordSuccessLogDetails)
                                {
                                    DynamicObject resultDetailRow = detailCol.DynamicCollectionItemPropertyType.CreateInstance() as DynamicObject;
                                    string objTypeId;
                                    // PKValue is matched by its text against the keys read
                                    // earlier. If no key matches, the number and name cells stay
                                    // unset.
                                    if (pkDic.TryGetValue(r.PKValue.ToString(), out objTypeId))
                                    {
                                        resultDetailRow["DetailObjectTypeId"] = objTypeId;
                                    }
                                    string objTypeName;
                                    if (nameDic.TryGetValue(r.PKValue.ToString(), out objTypeName))
                                    {
                                        resultDetailRow["DetailObjectTypeName"] = objTypeName;
                                    }
                                    string title = "";
                                    if (r.Name != null)
                                    {
                                        title = r.Name.Length > 500 ? r.Name.Substring(0, 500) : r.Name;
                                    }
                                    string message = "";
                                    if (r.Message != null)
                                    {
                                        message = r.Message.Length > 2000 ? r.Message.Substring(0, 2000) : r.Message;
                                    }
                                    resultDetailRow["DetailTitle"] = title;
                                    resultDetailRow["DetailRemark"] = message;
                                    resultDetailRow["DetailStatus"] = r.SuccessStatus ? "S" : "F";
                                    resultDetailRow["CreateOrgID_Id"] = createOrgId;
                                    resultDetailRow["AllocateOrgID_Id"] = allocateOrgID;

                                    detailCol.Add(resultDetailRow);
                                }
                            }

                            Logger.Info(ResManager.LoadKDString("执行自动分配方案", "002002030032425", SubSystemType.BOS, new object[0]), "result.SuccessDataEnity：" + (result.SuccessDataEnity == null ? 0 : result.SuccessDataEnity.Count()));

                            // Failures are counted from validation errors and successes from the
                            // saved entities returned. For example, a batch of 500 with 3 check
                            // errors, 2 service errors and 495 saved entities adds 5 to failCount
                            // and 495 to successCount.
                            if (result != null)
                            {
                                failCount += result.ValidationErrors.Count;
                                successCount += result.SuccessDataEnity == null ? 0 : result.SuccessDataEnity.Count();
                            }
                        }

                        // Progress counts only filter rows that reach this point. For example,
                        // with 4 rows, progress after the second completed row is 2 * 100 / 4 =
                        // 50.
                        executeCount++;
                        if (ctx != null)
                        { ctx.UpdateProgress(executeCount * 100 / allCount); }
                    }

                }

            }
            // Progress is set to 100 after the loop, however many rows were skipped.
            if (ctx != null)
            { ctx.UpdateProgress(100); }
            // Status is "S" when nothing failed, including when nothing was allocated. It is "P"
            // when there were both failures and successes, and otherwise stays "F".
            if (failCount == 0)
            {
                status = "S";
            }
            else if (successCount > 0)
            {
                status = "P";
            }

            logData["AllocateId_Id"] = bosCtx.UserId;
            logData["RunStatus"] = status;
            // Elapsed time since startTime, stored by parsing the TimeSpan's text as a DateTime.
            logData["UsedTime"] = DateTime.Parse((DateTime.Now - startTime).ToString());
            StringBuilder msg = new StringBuilder();
            // The remark holds either a "nothing to allocate" note or the total, success and
            // failure counts. The machine name, the context id and any scheme loading errors
            // follow, and the whole remark is cut to 2000 characters.
            if (failCount + successCount == 0)
            { msg.Append(ResManager.LoadKDString("没有可以分配的数据", "002002030029552", SubSystemType.BOS, new object[0])); }
            else
            {
                msg.Append(string.Format(ResManager.LoadKDString("一共分配{0}条，成功{1}条，失败{2}条", "002002030029028", SubSystemType.BOS, new object[0]), failCount + successCount, successCount, failCount));
            }
            msg.Append(string.Format(ResManager.LoadKDString("。执行机器为{0},上下文ID为{1}", "002002030029759", SubSystemType.BOS, new object[0]), bosCtx.ComputerName, bosCtx.ContextId));
            if (logInfo != "")
            {
                msg.Append(logInfo);
            }
            string logMessage = msg.ToString();
            if (logMessage.Length > 2000)
            { logMessage = logMessage.Substring(0, 2000); }
            logData["Remark"] = logMessage;
            // The log header and all its detail rows are saved together. The saved row's Id
            // becomes junID, which stays 0 if nothing comes back.
            DynamicObject[] results = saveService.Save(bosCtx, new DynamicObject[] { logData });
            long junID = 0;
            if (results.Count() > 0)
            {
                junID = ObjectUtils.Object2Int64(results[0]["Id"], 0);
            }
            Logger.Info(ResManager.LoadKDString("执行自动分配方案", "002002030032425", SubSystemType.BOS, new object[0]), logMessage);
            // The message flag is true only when no record failed.
            bool sendMsg = false;
            if (failCount == 0)
                sendMsg = true;
            //发消息
            string operation = "";
            // The solution's localized name is passed as the operation text. It stays empty when
            // the solution or its name is null.
            if ((solutionDObj != null) && (solutionDObj["LName"] != null))
            {
                operation = (solutionDObj["LName"]).ToString();
            }
            this.SendMessage(bosCtx, sendMsg, formName, operation, junID.ToString());
        }
    }
}
