/*
 * Moves business records into the system during data migration. ImportData runs a named form
 * operation over one entity set in one step. The temp-table path has two phases.
 * ImportDataToTempTable rewrites a form's metadata onto D_-prefixed tables and saves copies of the
 * incoming records there. ImportDataFromTempTable later reads one page of those rows, copies them
 * into packages of the real form, saves them singly or as one batch, and then replays submit,
 * audit and forbid for records whose source status asked for it; counts and per-record errors go
 * into a DataMigrationOperationResult. Base-data references are resolved by number through the
 * static TempCacheBaseDataPools, which both phases reset on page index 0, so page 0 has to come
 * first.
 */
using Kingdee.BOS;
using Kingdee.BOS.App.Core.InputOutput;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DependencyRules;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.InputOutput;
using Kingdee.BOS.Core.Log;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.PreInsertData;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;


namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 移动数据服务，负责引入等服务
    /// </summary>
    public class InOutDataService : OperationService
    {
        /// <summary>
        /// Property name of the forbid status; code tests a type's Properties for it before reading
        /// or writing it, because not every form has one.
        /// </summary>
        private string ForbidStatus = "ForbidStatus";

        /// <summary>
        /// Forbid status value that marks a record to be forbidden: it triggers the
        /// forbidder/forbid-date stamping in CopyEntityProperties and is written back just before
        /// the Forbid operation runs.
        /// </summary>
        private string ForbidStatus_B = "B";
        /// <summary>
        /// Forbid status value a record is saved with before any forbid is replayed, and the
        /// default when the real type has no forbid status.
        /// </summary>
        private string ForbidStatus_A = "A";

        /// <summary>
        /// Property name of the forbidder field; IsForbiderId also accepts an "F" prefix and the
        /// spelling "ForbidderId".
        /// </summary>
        private string ForbiderId = "ForbiderId";
        /// <summary>
        /// Property name of the forbid date; IsForbiderId tries it first and then its "F"-prefixed
        /// form.
        /// </summary>
        private string ForbidDate = "ForbidDate";

        /// <summary>
        /// Document status every record is saved with; a record whose source status is
        /// AuditStatus_C is also saved with this value and only reaches AuditStatus_C through
        /// SubmitBill afterwards.
        /// </summary>
        private string AuditStatus_A = "A";
        /// <summary>
        /// Target document status that makes SubmitBill run Submit and then Audit.
        /// </summary>
        private string AuditStatus_C = "C";

        private string AuditStatus_B = "B";

        /// <summary>
        /// Registry table of temporary table names, keyed by its ftablename column; the
        /// registration and clearing code deletes rows here by name.
        /// </summary>
        private const string stemporarytablename = "t_bas_temporarytablename";

        /// <summary>
        /// Property name of the document status; status replay only happens when the real type has
        /// it.
        /// </summary>
        private const string DocumentStatus = "DocumentStatus";

        /// <summary>
        /// 数据迁移临时表前缀
        /// </summary>
        private const string PreFix = "D_";

        /// <summary>
        /// Operation numbers looked up on the form and passed to SetBillStatus; the batch save also
        /// passes OperatorNumber_Save as the save operation.
        /// </summary>
        private const string OperatorNumber_Save = "Save";
        private const string OperatorNumber_Submit = "Submit";
        private const string OperatorNumber_Audit = "Audit";
        /// <summary>
        /// The disable step is the form operation numbered "Forbid", so a form without that
        /// operation never has forbid replayed.
        /// </summary>
        private const string OperatorNumber_Disable = "Forbid";

        /// <summary>
        /// Result of GetCwZJObj, loaded at most once per service instance; null means not loaded
        /// yet, an empty array means loaded but nothing matched.
        /// </summary>
        private DynamicObject[] cwZJObjs;
        /// <summary>
        /// Use-organization id taken from the last source record copied in import mode;
        /// GetDynmaicFromCachePool filters look-ups by it and adds it to the pool key, and an empty
        /// value turns that filtering off.
        /// </summary>
        private string userOrgId = "";

        #region acquireinterface

        /// <summary>
        /// 保存/提交/审核第三方同步数据
        /// </summary>
        /// <param name="dataEntitySet"></param>
        /// <param name="businessInfo"></param>
        /// <param name="ctx"></param>
        /// <param name="operationNumber"></param>
        /// <param name="option"></param>
        /// <returns></returns>
        public virtual IOperationResult ImportData(ExtendedDataEntitySet dataEntitySet, BusinessInfo businessInfo, Context ctx, string operationNumber, OperateOption option)
        {
            // Runs one form operation over the head-entity rows of the set: arguments are checked,
            // the operation is found by number, and the ImportData service does the work; null is
            // returned only when the metadata check is skipped.
            if (businessInfo == null)
            {
                throw new KDBusinessException("ImportData", ResManager.LoadKDString("业务对象元数据不能为空！", "002002030002122", SubSystemType.BASE));
            }
            if (dataEntitySet == null)
            {
                throw new KDBusinessException("ImportData", ResManager.LoadKDString("引入的数据不能为空！", "002002030002125", SubSystemType.BASE));
            }
            // Only rows of the first entry in Entrys are taken, and each row's DataEntity becomes
            // one package for the operation.
            var rows = dataEntitySet.FindByEntityKey(businessInfo.Entrys[0].Key);
            // A set without rows for that entry is rejected with the same message as a null set.
            if (rows == null)
            {
                throw new KDBusinessException("ImportData", ResManager.LoadKDString("引入的数据不能为空！", "002002030002125", SubSystemType.BASE));
            }
            DynamicObject[] ndy = rows.Select(p => { return p.DataEntity; }).ToArray();

            IOperationResult result = null;
            // An empty or whitespace operation number falls back to Save.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(operationNumber))
            {
                operationNumber = FormOperationEnum.Save.ToString();
            }
            if (businessInfo != null)
            {
                // The head entity must be mapped to a table; otherwise the form cannot be saved
                // and the call stops before any data is touched.
                Entity headEntity = businessInfo.GetEntity(0);
                if (string.IsNullOrEmpty(headEntity.TableName))
                {
                    throw new KDBusinessException("ImportData", string.Format(ResManager.LoadKDString("表单{0}未定义单据头对应的表，不能保存。请尝试在BOS设计器中定义表名称。", "002002030008005", SubSystemType.BASE), businessInfo.GetForm().Name));
                }
                // The operation is found by its number on the form, so the number must be one the
                // form defines.
                FormOperation operation = businessInfo.GetForm().GetOperation(operationNumber);

                // The service gets the context, is initialized with the metadata, the operation
                // and the caller's option, and then runs over the packages; its result is returned
                // unchanged.
                ImportData service = new ImportData(ctx);
                service.Initialize(businessInfo, operation.Operation, option);
                result = service.Excute(ndy);
            }
            return result;
        }

        #region Old Implement
        /// <summary>
        /// 数据引入临时表，有需要时统一调用提交审核
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="entityDatas"></param>
        /// <param name="meta">动态表单元数据</param>
        /// <returns></returns>
        public FormMetadata ImportDataToTempTable(Context ctx, DynamicObject[] entityDatas, FormMetadata meta, int pageCount = 1, int pageIndex = 0)
        {
            // Rewrites the form onto temporary tables (on page 0 only) and saves each incoming
            // record there as a full package built by the form's model; the same metadata object,
            // now pointing at the temporary tables, is returned.
            IDBService dbSerice = ServiceHelper.GetService<IDBService>();

            BusinessInfo realBusinessInfo = meta.BusinessInfo;
            // CreateTempTablWithMeta changes meta in place (table names and form id), so later
            // pages must pass the same metadata object that page 0 rewrote.
            if (pageIndex == 0)
            {
                CreateTempTablWithMeta(ctx, meta, dbSerice);
                // A new migration run starts with an empty base-data pool; the property getter
                // creates a fresh dictionary on next access.
                tempCacheBaseDatas = null; //从新初始化
            }

            var tableArrayLists = new List<DynamicObject>();
            // The model service comes from the form's own service provider and is bound to the
            // context and business info before use as a model.
            IResourceServiceProvider provider = realBusinessInfo.GetForm().GetFormServiceProvider();
            IDynamicFormModelService modelServie = provider.GetService(typeof(IDynamicFormModelService)) as IDynamicFormModelService;
            modelServie.SetContext(ctx, realBusinessInfo, provider);
            IDynamicFormModel model = modelServie as IDynamicFormModel;

            // One model object is reused; CreateNewData gives it a new DataObject each time, so
            // every record starts from a fresh package with the form's defaults.
            foreach (DynamicObject d in entityDatas)
            {
                // 调用模型服务，创建完整数据包
                model.CreateNewData();
                DynamicObject ndy = model.DataObject;
                #region 构造解析数据
                // With isImportData false the use-organization field is not recorded, and the
                // entry row types come from the same (rewritten) business info.
                ndy = CopyEntityData(ctx, realBusinessInfo, d, ndy, model, false, false);
                #endregion 构造解析数据
                tableArrayLists.Add(ndy);
                
            }

            // Empty input saves nothing; otherwise all packages go to the temporary tables in one
            // Save call whose result is not examined.
            if (tableArrayLists.Count > 0)
            {
                SaveService service = new SaveService();
                service.Save(ctx, tableArrayLists.ToArray());
            }

            return meta;
        }


        /// <summary>
        /// 从数据临时表中导入数据
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        public IOperationResult ImportDataFromTempTable(Context ctx, Kingdee.BOS.Core.InputOutput.ImportDataFromTempTableEventArg e)
        {
            // Reads one page of temp-table rows, rebuilds them as packages of the real form, lets
            // an optional plug-in adjust them, saves them singly or as one batch, and replays
            // document and forbid status; the result is a failure whenever any record failed.
            DynamicObjectType realType = e.Meta.GetDynamicObjectType();
            BusinessDataReader dataReader = new BusinessDataReader(ctx);
            // Counters start at zero and are raised by the single or batch import path.
            DataMigrationOperationResult result = new DataMigrationOperationResult(0, 0, 0);

            // Warnings are ignored on every save in this call, so only errors make a record fail.
            OperateOption option = OperateOption.Create();
            OperateOptionUtils.SetIgnoreWarning(option, true);

            var service = new SaveService();
            var ss = new SetStatusService { };
            string number = e.Meta.GetForm().Name.ToString();

            #region 构造模型对象
            // The model is bound to the real form (e.Meta), so the new packages have the real type
            // while the temp rows are read with e.TempMeta.
            IResourceServiceProvider provider = e.Meta.GetForm().GetFormServiceProvider();
            IDynamicFormModelService modelServie = provider.GetService(typeof(IDynamicFormModelService)) as IDynamicFormModelService;
            modelServie.SetContext(ctx, e.Meta, provider);
            IDynamicFormModel model = modelServie as IDynamicFormModel;
            #endregion

            string targetDocStatus = string.Empty;
            string targetForbidStatus = string.Empty;

            // Any of these is null when the form lacks that operation; without Submit or Audit no
            // status replay happens, and without Forbid no record is forbidden.
            var formSubmit = e.Meta.GetForm().GetOperation(OperatorNumber_Submit);
            var formAudit = e.Meta.GetForm().GetOperation(OperatorNumber_Audit);
            var formForbid = e.Meta.GetForm().GetOperation(OperatorNumber_Disable);

            // The bill number field and a name field are used only to label error records and to
            // key saved records in the pool.
            Field billField = e.Meta.GetBillNoField();
            Field nameField = null;
            var fw = e.Meta.RootTable.Fields.Where(o => o.Field.PropertyName.EqualsIgnoreCase("Name"));
            nameField = fw.Select(p => p.Field).FirstOrDefault();
            // Forms without a Name property get the DataValue field instead, but only for the form
            // BOS_ASSISTANTDATA_DETAIL.
            if (nameField == null && StringUtils.EqualsIgnoreCase(e.Meta.GetForm().Id, "BOS_ASSISTANTDATA_DETAIL"))
            {
                fw = e.Meta.RootTable.Fields.Where(o => o.Field.PropertyName.EqualsIgnoreCase("DataValue"));
                nameField = fw.Select(p => p.Field).FirstOrDefault();
            }

            #region 读取临时表
            // The page is chosen by ranking temp rows by entry primary key; for PageIndex 2 and
            // PageSize 100 the rows ranked 201 to 300 are loaded.
            var oqlFilter = new OQLFilter();
            var item = new OQLFilterHeadEntityItem
            {
                EntityKey = e.TempMeta.RootTable.Entity.Name,
                //按分录内码分页
                FilterString = string.Format(@"{0} in(select {0} from (select {0}, Row_Number() OVER(ORDER BY {0})  as [RowNum] from    {1} ) as t where [RowNum]>{2} and [RowNum]<={3})",
                e.TempMeta.RootTable.Entity.EntryPkFieldName, e.TempMeta.RootTable.Entity.TableName, e.PageIndex * e.PageSize, (e.PageIndex + 1) * e.PageSize)
            };
            oqlFilter.Add(item);
            // Pooled look-ups and records saved by earlier pages stay available until the next
            // page 0 resets the pool.
            if (e.PageIndex == 0)
            {
                tempCacheBaseDatas = null; //从新初始化
            }
            DynamicObject[] tempList = null;
            try
            {
                // A failed read ends the call with IsSuccess false and a logged message; no record
                // is counted.
                tempList = dataReader.Load(e.TempMeta, null, oqlFilter);
            }
            catch (Exception ex)
            {
                result.IsSuccess = false;
                result.Description = ResManager.LoadKDString("从临时表中读取数据失败：", "002002030008035", SubSystemType.BASE) + ex.Message;
                ServiceFactory.GetService<ILogService>(ctx).WriteLog(ctx, new LogObject { Description = ex.Message + ex.StackTrace, Environment = OperatingEnvironment.Service, ObjectTypeId = e.Meta.GetForm().Id, OperateName = "DataMigration_Error" });
                return result;
            } 
            #endregion

            try
            {
                int baseRecordIndex = 0;
                IList<DynamicObject> arrayLists = new List<DynamicObject>();
                IDictionary<DynamicObject, string> dyTargetDocStatus = new Dictionary<DynamicObject, string>();
                IDictionary<DynamicObject, string> dyTargetForbidStatus = new Dictionary<DynamicObject, string>();
                // Packages are added in the order of tempList, so arrayLists[t] always belongs to
                // tempList[t]; the single import path relies on this pairing.
                foreach (DynamicObject nc in tempList)
                {
                    model.CreateNewData();
                    DynamicObject ndy = model.DataObject;
                    //copy实体数据
                    ndy = CopyEntityData(ctx, e.TempMeta, nc, ndy, model, true, false, e.Meta);

                    #region 准确的状态
                    // Records are saved with AuditStatus_A unless the status rules below decide
                    // otherwise.
                    targetDocStatus = AuditStatus_A;//默认暂存
                    targetForbidStatus = realType.Properties.ContainsKey(ForbidStatus) ? nc[ForbidStatus] as string : ForbidStatus_A;
                    //目标数据的 单据状态 触发源数据的 相应动作
                    if (realType.Properties.ContainsKey(DocumentStatus) && formSubmit != null && formAudit != null)
                    {
                        // The status copied from the temp row decides the follow-up; any value
                        // other than AuditStatus_C is saved unchanged.
                        targetDocStatus = ndy[DocumentStatus].ToString();//有单据状态，按目标单据状态操作数据迁移
                        // An audited source record is saved with AuditStatus_A and queued, so
                        // Submit and Audit can run on it after the save.
                        if (AuditStatus_C == targetDocStatus)//源数据已审核
                        {
                            //保存仍然为暂存
                            ndy[DocumentStatus] = AuditStatus_A;
                            dyTargetDocStatus.Add(ndy, targetDocStatus);

                            // A forbidden source record is saved unforbidden; it is queued for
                            // Forbid only when the form has that operation, else it stays
                            // unforbidden. Example: source C and B, with all operations present,
                            // gives save as A/A, then Submit, Audit, Forbid.
                            if (realType.Properties.ContainsKey(ForbidStatus) && StringUtils.EqualsIgnoreCase(ForbidStatus_B, ndy[ForbidStatus] as string))
                            {
                                ndy[ForbidStatus] = ForbidStatus_A;
                                if (formForbid != null)
                                {
                                    //提交审核，禁用
                                    dyTargetForbidStatus.Add(ndy, targetForbidStatus);
                                }
                            }
                        }
                    }
                    #endregion
                    
                    // Each package is a new object, so using it as a key in both dictionaries
                    // never adds a duplicate.
                    arrayLists.Add(ndy);
                    baseRecordIndex += 1;

                }

                #region 插件
                // The plug-in type name is resolved with Type.GetType; an unknown name or a type
                // not implementing IBeforeImportDataPlugIn is skipped without error.
                if (!string.IsNullOrWhiteSpace(e.BeforeImportPlugIn))
                {
                    Type cls = System.Type.GetType(e.BeforeImportPlugIn);
                    if (cls != null)
                    {
                        IBeforeImportDataPlugIn dataPlugin = Activator.CreateInstance(cls) as IBeforeImportDataPlugIn;
                        if (dataPlugin != null)
                        {
                            // DataArray is a new array holding the same package objects that are
                            // saved next, so field changes the plug-in makes are saved, while
                            // reordering the array has no effect.
                            dataPlugin.BeforeImport(ctx, new BeforeImportDataServiceEventArg { DataArray = arrayLists.ToArray(), TempDataArray = tempList });
                        }
                    }
                } 
                #endregion

                // Batch mode saves the whole page in one call; single mode saves and reports
                // record by record.
                if (e.IsBatch)
                {
                    BatchImportFromTempTable(ctx, e.Meta, result, option, service, ss, billField, nameField, tempList, arrayLists, dyTargetDocStatus, dyTargetForbidStatus, null);
                }
                else
                {
                    SingleImportFromTempTable(ctx, e.Meta, result, option, service, ss, billField, nameField, tempList, arrayLists, dyTargetDocStatus, dyTargetForbidStatus, null);
                }

                // The overall flag depends only on the failure count, which also overrides an
                // IsSuccess false set for a single record earlier.
                if (result.FailRecord == 0)
                {
                    result.IsSuccess = true;
                }
                else
                {
                    result.IsSuccess = false;
                }
            }
            catch (Exception ex)
            {
                // An exception during copying, the plug-in or either import path stops the page;
                // counts keep the values reached so far and the error is logged.
                result.IsSuccess = false;
                result.Description = ex.Message;
                ServiceFactory.GetService<ILogService>(ctx).WriteLog(ctx, new LogObject { Description = ex.Message + ex.StackTrace, Environment = OperatingEnvironment.Service, ObjectTypeId = e.Meta.GetForm().Id, OperateName = "DataMigration_Error" });
            }
            return result;
        }


        /// <summary>
        /// Saves each package on its own, feeds each saved record back into the base-data pool,
        /// replays submit, audit and forbid where queued, and adds one success or one failure per
        /// record.
        /// </summary>
        private void SingleImportFromTempTable(Context ctx, BusinessInfo realBusinessInfo, DataMigrationOperationResult result, OperateOption option, SaveService service, SetStatusService ss, Field billField, Field nameField,
            DynamicObject[] tempList, IList<DynamicObject> arrayLists, IDictionary<DynamicObject, string> dyTargetDocStatus, IDictionary<DynamicObject, string> dyTargetForbidStatus, MyTimer timer = null)
        {
            int baseRecordIndex = 0;

            // arrayLists and tempList are walked by the same index, so both must keep their order
            // and length.
            for (int t = 0; t < arrayLists.Count; t++)
            {
                DynamicObject ndy = arrayLists[t];
                DynamicObject tempData = tempList[t];
                DynamicObject[] ndys = new DynamicObject[] { ndy };
                // The record index defaults to position + 1 and is replaced by the temp primary
                // key; TryParse leaves 0 when the key is not numeric, e.g. key "1005" gives 1005
                // and "A7" gives 0.
                int recordIndex = baseRecordIndex + 1;
                string pk = tempData.GetPrimaryKeyValue() != null ? tempData.GetPrimaryKeyValue().ToString() : recordIndex.ToString();
                int.TryParse(pk, out recordIndex);
                // Number and name are read before the try, so an exception here leaves the loop
                // and is handled by the caller.
                string number = billField == null ? recordIndex.ToString() : billField.DynamicProperty.GetValue(ndy).ToString();
                string name = nameField == null ? "" : nameField.DynamicProperty.GetValue(ndy).ToString();
                try
                {
                    // Each record is saved alone, so one failure does not affect the others.
                    IOperationResult r = service.Save(ctx, realBusinessInfo, ndys, option, "");
                    //表临时（基础资料）批量插入时可能出问题，半成功半成功、新基础资料不会被插入
                    string poolKey = GetSavedDataPoolKey(ndy);
                    if (TempCacheBaseDataPools.ContainsKey(poolKey) && billField != null)
                    {
                        // Only a type that some root field refers to (a self-reference) is pooled;
                        // the saved record is added under its bill number even when the save
                        // failed.
                        var fw = realBusinessInfo.RootTable.Entity.Fields.Where(o => o is BaseDataField && ((o as BaseDataField).RefFormDynamicObjectType.Name).Equals(ndy.DynamicObjectType.Name));
                        BaseDataField baseDataField = fw.FirstOrDefault(p => p is BaseDataField) as BaseDataField;
                        if (baseDataField != null && !TempCacheBaseDataPools[poolKey].ContainsKey(billField.DynamicProperty.GetValue(ndy).ToString()))
                        {
                            TempCacheBaseDataPools[poolKey].Add(billField.DynamicProperty.GetValue(ndy).ToString(), ndy);
                            // Every later record in the page re-resolves its self-referencing
                            // fields from its temp row, so a reference to a record saved just now
                            // gets its id. Example: B refers to A by number; after A is saved, B's
                            // field is set from the pool.
                            for (int i = t + 1; i < arrayLists.Count; i++)
                            {
                                //临时表（标准产品）需要分录设置上下间接的相关联基础资料值
                                var refFields = realBusinessInfo.RootTable.Entity.Fields.Where(o => o is BaseDataField && ((o as BaseDataField).RefFormDynamicObjectType.Name).Equals(ndy.DynamicObjectType.Name));
                                foreach (BaseDataField bf in refFields)
                                {
                                    CopyBaseDataField(ctx, realBusinessInfo.RootTable.Entity, tempList[i], arrayLists[i], bf);
                                }
                            }
                        }
                    }

                    //保存、提交审核、审核
                    if (r.IsSuccess && dyTargetDocStatus.Where(p => p.Key.Equals(ndy)).Count() > 0)
                    {
                        //先判断是否要审核再决定禁用
                        if (ndy.DynamicObjectType.Properties.ContainsKey(ForbidStatus))
                        {
                            // For records marked to be disabled, submit and audit run first, and
                            // the Forbid operation follows once they succeed.
                            if (dyTargetForbidStatus.Where(p => p.Key.Equals(ndy)).Count() > 0)
                            {
                                // SubmitBill with AuditStatus_C runs Submit, then Audit only if
                                // Submit succeeded; the result replaces the save result.
                                r = SubmitBill(ctx, realBusinessInfo, ss, ndys.ToArray(), AuditStatus_C);//提交，审核
                                if (r.IsSuccess)
                                {
                                    // The forbid status is set back on the package before the
                                    // Forbid operation runs on it.
                                    ndy[ForbidStatus] = ForbidStatus_B;
                                    r = SubmitBill(ctx, realBusinessInfo, ss, ndys.ToArray(), ForbidStatus_B);//禁用
                                }
                            }
                            else
                            {
                                // The record has a forbid status but was not queued for Forbid, so
                                // only Submit and Audit run.
                                r = SubmitBill(ctx, realBusinessInfo, ss, ndys.ToArray(), AuditStatus_C);//提交，审核
                            }

                        }
                        else
                        {
                            // Types without a forbid status only get Submit and Audit.
                            r = SubmitBill(ctx, realBusinessInfo, ss, ndys.ToArray(), AuditStatus_C);//提交，审核
                        }

                        // A record counts once: success only when save and every replayed step
                        // succeeded.
                        if (r.IsSuccess)
                        {
                            result.SuccessRecord += 1;
                        }
                        else
                        {
                            result.FailRecord += 1;
                            // The message names the bill number, or the temp primary key when
                            // there is no bill field, the temp type name and the merged validation
                            // errors.
                            result.ErrorRecords.Add(BuildOperationResult(pk, number, name, string.Format(ResManager.LoadKDString("保存编号为[{0}]的[{1}]成功，但提交审核失败:{2}", "002002030008044", SubSystemType.BASE)
                                , billField == null ? tempData.DynamicObjectType.PrimaryKey.GetValue(tempData) : billField.DynamicProperty.GetValue(ndy), tempData.DynamicObjectType.Name, MergeErrorInfo(r)), false));
                        }
                    }
                    else if (r.IsSuccess)
                    {
                        // Saved records that needed no status replay count as successes.
                        result.SuccessRecord += 1;
                    }
                    else
                    {
                        // A failed save is reported with all validation errors of that save merged
                        // into one message.
                        result.FailRecord += 1;
                        result.ErrorRecords.Add(BuildOperationResult(pk, number, name, string.Format("{0}", MergeErrorInfo(r)), false));
                    }
                }
                catch (Exception ex)
                {
                    // An exception inside one record counts only that record as failed; the loop
                    // continues with the next one.
                    result.FailRecord += 1;
                    result.IsSuccess = false;
                    result.ErrorRecords.Add(BuildOperationResult(pk, number, name, ex.Message, false));
                }
                finally
                {
                    // Every record adds one to the total whatever the outcome, so TotalRecord
                    // equals the number of records tried.
                    result.TotalRecord += 1;
                }
                baseRecordIndex++;
            }

        }

        /// <summary>
        /// Saves the whole page in one call, then submits and audits the queued records together
        /// and forbids the queued ones together, correcting the counts from each step's returned
        /// rows, and finally writes every package back to the pool.
        /// </summary>
        private void BatchImportFromTempTable(Context ctx, BusinessInfo realBusinessInfo, DataMigrationOperationResult result, OperateOption option, SaveService service, SetStatusService ss, Field billField, Field nameField,
            DynamicObject[] tempList, IList<DynamicObject> arrayLists, IDictionary<DynamicObject, string> dyTargetDocStatus, IDictionary<DynamicObject, string> dyTargetForbidStatus, MyTimer timer = null)
        {
            //某批次，保存批量成功，要么全部成功，要么全部失败
            IOperationResult saveR = null;
            // All records enter the total up front; successes are added only if the batch save
            // works.
            result.TotalRecord += arrayLists.Count;
            // One Save over the whole page with the Save operation: every record is saved or none
            // is.
            saveR = service.Save(ctx, realBusinessInfo, arrayLists.ToArray(), option, OperatorNumber_Save);
            if (saveR.IsSuccess)
            {
                // All records count as successes first; later failing steps subtract from this
                // figure.
                result.SuccessRecord += arrayLists.Count;
                // Queued records are matched to saved rows by primary key, which is filled in
                // during the save.
                DynamicObject[] newList = dyTargetDocStatus.Keys.Where(p => saveR.Rows.Where(t => t.DataEntity.GetPrimaryKeyValue(true).Equals(p.GetPrimaryKeyValue(true))).Count() > 0).Select(s => s).ToArray();
                if (newList.Length > 0)
                {
                    // Submit and Audit run over all matched records in one call.
                    IOperationResult subAuditR = SubmitBill(ctx, realBusinessInfo, ss, newList, AuditStatus_C);
                    if (subAuditR.IsSuccess)
                    {
                        //提交审核成功后，需要判断是否要禁用,然后禁用，禁用失败则只能全部禁用失败
                        IEnumerable<ExtendedDataEntity> newListNew = subAuditR.Rows;
                        // Only rows returned by the audit that are also queued for Forbid are
                        // forbidden, again matched by primary key.
                        IList<DynamicObject> ndyList = newListNew.Where(p => dyTargetForbidStatus.Keys.Where(t => t.GetPrimaryKeyValue(true).Equals(p.DataEntity.GetPrimaryKeyValue(true))).Count() > 0).Select(s => s.DataEntity).ToArray();
                        if (ndyList.Count > 0)
                        {
                            foreach (DynamicObject ndy in ndyList)
                            {
                                // Forbid status is set on the packages returned by the audit
                                // before Forbid runs over them together.
                                ndy[ForbidStatus] = ForbidStatus_B;
                            }
                            IOperationResult submitResult = SubmitBill(ctx, realBusinessInfo, ss, ndyList.ToArray(), ForbidStatus_B);
                            if (!submitResult.IsSuccess)
                            {
                                // Records missing from the Forbid result are taken off the
                                // successes; e.g. 5 to forbid and 3 returned subtracts 2.
                                result.SuccessRecord -= ndyList.Count - submitResult.Rows.Count();
                                AnalysisResult(ndyList.ToArray(), submitResult, result, billField, nameField, 0, ResManager.LoadKDString("保存、审核成功，但禁用失败:", "002002030008056", SubSystemType.BASE));
                            }
                        }
                    }
                    else
                    {
                        // The same correction for Submit or Audit: each queued record missing from
                        // the result is taken off the successes.
                        result.SuccessRecord -= newList.Length - subAuditR.Rows.Count();
                        AnalysisResult(newList, subAuditR, result, billField, nameField, 0, ResManager.LoadKDString("保存成功，但提交审核失败:", "002002030008059", SubSystemType.BASE));
                    }
                }
            }
            else
            {
                // A failed batch save adds no successes; AnalysisResult reports each record,
                // either with its own errors or as failed with the batch.
                AnalysisResult(arrayLists.ToArray(), saveR, result, billField, nameField);
            }
            // Every package goes back to the pool whatever the outcome, but unlike the single
            // path, later records in the page are not re-resolved here.
            foreach (DynamicObject ndy in arrayLists)
            {
                #region 回写数据到已迁移的基础资料缓存
                string poolKey = GetSavedDataPoolKey(ndy);
                if (TempCacheBaseDataPools.ContainsKey(poolKey) && billField != null)
                {
                    var fw = realBusinessInfo.RootTable.Entity.Fields.Where(o => o is BaseDataField && ((o as BaseDataField).RefFormDynamicObjectType.Name).Equals(ndy.DynamicObjectType.Name));
                    BaseDataField baseDataField = fw.FirstOrDefault(p => p is BaseDataField) as BaseDataField;
                    if (baseDataField != null && !TempCacheBaseDataPools[poolKey].ContainsKey(billField.DynamicProperty.GetValue(ndy).ToString()))
                    {
                        TempCacheBaseDataPools[poolKey].Add(billField.DynamicProperty.GetValue(ndy).ToString(), ndy);

                    }
                } 
                #endregion
            }
        }

        /// <summary>
        /// BOS框架自身已经分析了基础资料、而关键字段和名称字段需给单据体添加行号
        /// </summary>
        /// <param name="sources"></param>
        /// <param name="r">操作结果</param>
        /// <param name="result">需要添加到整体结果集里的那部分</param>
        /// <param name="billField"></param>
        /// <param name="nameField"></param>
        /// <param name="baseRecordIndex"></param>
        /// <param name="messagePre"></param>
        /// <param name="isFail"></param>
        private void AnalysisResult(DynamicObject[] sources, IOperationResult r, DataMigrationOperationResult result, Field billField, Field nameField, int baseRecordIndex = 0, string messagePre = "", bool isFail = true)
        {
            //批量的整批失败结果集不过滤、这批已处理过了
            for (int i = 0; i < sources.Length; i++)
            {
                // Turns an operation result into error records for the sources by position. The
                // index is base + position + 1, e.g. 3 for the third source with base 0, and is
                // then replaced by the numeric primary key, or 0 if it is not numeric.
                int recordIndex = baseRecordIndex + i + 1;
                string pk = sources[i].GetPrimaryKeyValue() != null ? sources[i].GetPrimaryKeyValue().ToString() : recordIndex.ToString();
                int.TryParse(pk, out recordIndex);
                // Number and name come from the source package, as in the single import path.
                string number = billField == null ? recordIndex.ToString() : billField.DynamicProperty.GetValue(sources[i]).ToString();
                string name = nameField == null ? "" : nameField.DynamicProperty.GetValue(sources[i]).ToString();
                //从后面加载该分录的错误
                if (r.Rows.Where(p => p.DataEntityIndex == i).Count() == 0)
                {
                    // A source not among the result rows (matched by DataEntityIndex to its
                    // position) failed; its message holds only the validation errors with that
                    // index, so sources must be in the order passed to the operation.
                    result.FailRecord += 1;
                    result.ErrorRecords.Add(new DataMigrationOperate
                    {
                        Message = messagePre + MergeErrorInfo(r, i),
                        SuccessStatus = false,
                        MessageType = MessageType.Normal,
                        Name = name,
                        Number = number,
                        PKValue = pk,
                        RowIndex = recordIndex
                    });
                }
                else if (isFail)
                {
                    // A source that is among the result rows still counts as failed when isFail is
                    // true, with a message saying its batch failed.
                    result.FailRecord += 1;
                    result.ErrorRecords.Add(new DataMigrationOperate
                    {
                        Message = ResManager.LoadKDString("(同批数据失败)", "002002030008062", SubSystemType.BASE),
                        SuccessStatus = false,
                        MessageType = MessageType.Normal,
                        Name = name,
                        Number = number,
                        PKValue = pk,
                        RowIndex = recordIndex
                    });
                }
            }
        }

        #endregion

        #region inner

        /// <summary>
        /// 清除数据迁移临时表处理
        /// </summary>
        /// <param name="ctx"></param>
        public void ClearDataMigrationTempTable(Context ctx)
        {
            // Finds every registered temporary table whose name starts with the migration prefix
            // or with Z_ plus it.
            string querySql = string.Format(@"select ftablename from {0} where ftablename like '{1}%' or ftablename like 'Z_{1}%' ", stemporarytablename, PreFix);
            IDBService service = ServiceHelper.GetService<IDBService>();
            foreach (DynamicObject d in DBUtils.ExecuteDynamicObject(ctx, querySql))
            {
                string tableName = Convert.ToString(d["ftablename"]);
                // An existing table is dropped; the registry row is deleted either way, so stale
                // registrations are cleared too.
                if (service.IsExistTable(ctx, tableName))
                {
                    DBUtils.Execute(ctx, string.Format("drop table {0}", tableName));
                }
                DBUtils.Execute(ctx, string.Format("delete from {0} where ftablename=@TableName", stemporarytablename), new List<SqlParam> { new SqlParam("@TableName", DbType.String, tableName) });
            }
            // The base-data pool is cleared with the tables, so the next run rebuilds it.
            tempCacheBaseDatas = null;
        }

        #region 正是自定义数据升级插件 CustomUpgradeData

        /// <summary>
        /// 自定义升级数据
        /// </summary>
        /// <param name="ctx">目标环境</param>
        /// <param name="source">源环境上下文</param>
        /// <param name="globalVariable">全局变量集</param>
        /// <returns></returns>
        public IOperationResult CustomUpgradeData(Context ctx, Context source, string plugName, Dictionary<string, object> globalVariable)
        {
            // Runs a custom upgrade plug-in by type name; a DataMigrationOperationResult stored
            // under "OperationResult" in globalVariable is reused, so several plug-ins can add to
            // one result.
            IOperationResult result = null;
            if (globalVariable.ContainsKey("OperationResult"))
            {
                result = globalVariable["OperationResult"] as DataMigrationOperationResult;//保持单例
            }
            else
            {
                // Without a shared result a new one is made; it is not stored into globalVariable
                // here.
                result = new DataMigrationOperationResult(0, 0, 0);
            }

            // An unknown type name or a type not implementing ICustomUpgradeServicePlugIn is
            // reported as an invalid plug-in and the result returned at once.
            Type cls = System.Type.GetType(plugName);
            if (cls == null)
            {
                result.IsSuccess = false;
                result.OperateResult.Add(new OperateResult { SuccessStatus = false, Message = ResManager.LoadKDString("无效插件自定义数据升级插件:", "002002030008065", SubSystemType.BASE) + plugName, MessageType = MessageType.Normal, Name = plugName });
                return result;
            }
            ICustomUpgradeServicePlugIn plugin = Activator.CreateInstance(cls) as ICustomUpgradeServicePlugIn;
            if (plugin == null)
            {
                result.IsSuccess = false;
                result.OperateResult.Add(new OperateResult { SuccessStatus = false, Message = ResManager.LoadKDString("无效插件自定义数据升级插件:", "002002030008065", SubSystemType.BASE) + plugName, MessageType = MessageType.Normal, Name = plugName });
                return result;
            }
            #region 记录每步骤，日志入库

            try
            {
                (result as DataMigrationOperationResult).TotalRecord = int.MinValue;
                plugin.Upgrade(ctx, source, globalVariable, ref result);
            }
            catch (Exception ex)
            {
                // An exception from the plug-in marks the result failed and adds its message with
                // stack trace; it is not rethrown.
                result.IsSuccess = false;
                result.OperateResult.Add(new OperateResult { Name = plugName, MessageType = MessageType.Normal, Message = ex.Message + ex.StackTrace });
            }
            #endregion
            return result;
        }
        #endregion


        #region 日志记录类
        /// <summary>
        /// 写日志
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="message"></param>
        /// <param name="objectTypeId"></param>
        /// <param name="operateName"></param>
        /// <param name="pkVal"></param>
        private void WriteLog(Context ctx, string message, string objectTypeId = null, string operateName = null, string pkVal = null)
        {
            // Writes a service-side log entry; missing object type and primary key become empty
            // and a missing operation name becomes "DataMigration".
            ServiceFactory.GetService<ILogService>(ctx).WriteLog(ctx, new LogObject { Description = message, Environment = OperatingEnvironment.Service, ObjectTypeId = objectTypeId == null ? "" : objectTypeId, OperateName = operateName == null ? "DataMigration" : operateName, pkValue = pkVal == null ? "" : pkVal });
        }

        #endregion

        #region 解析数据分录

        /// <summary>
        /// 解析数据
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="businessInfo"></param>
        /// <param name="d">解析数据</param>
        /// <param name="nd">创建的返回数据</param>
        /// <param name="model">模型服务</param>
        /// <param name="applyDefaultValue">是否填充动态表单默认值，不覆盖解析数据</param>
        /// <returns></returns>
        private DynamicObject CopyEntityData(Context ctx, BusinessInfo businessInfo, DynamicObject d, DynamicObject nd, IDynamicFormModel model, bool isImportData = false, bool applyDefaultValue = false, BusinessInfo createEntityBusinessInfo = null)
        {
            // Copies head fields, entry rows and sub-entry rows from d into nd; fields are read
            // with businessInfo, while new entry rows get types from createEntityBusinessInfo,
            // which defaults to businessInfo.
            if (createEntityBusinessInfo == null)
            {
                createEntityBusinessInfo = businessInfo;
            }
            //头部实体拷贝
            CopyEntityProperties(ctx, businessInfo.RootTable.Entity, d, nd, isImportData);

            // Lookup views and the head entity itself are skipped; each other entry is copied only
            // when both packages have its collection.
            foreach (var entity in businessInfo.Entrys.Where(o => o.EntityType != EntityType.Master_Lookup_View && o.Key != businessInfo.RootTable.Entity.Key))
            {
                if (nd.DynamicObjectType.Properties.ContainsKey(entity.EntryName) && d.DynamicObjectType.Properties.ContainsKey(entity.EntryName))
                {
                    DynamicObjectCollection dc = d[entity.EntryName] as DynamicObjectCollection;
                    if (dc != null)
                    {
                        // The first row already in the new collection (e.g. one the model created
                        // with defaults) is kept as a template for every copied row.
                        DynamicObject templateEntityRow = (nd[entity.EntryName] as DynamicObjectCollection).Count > 0 ? (nd[entity.EntryName] as DynamicObjectCollection)[0] : null;
                        // The new collection is cleared unless the entry's element type is 38 and
                        // the source is empty; in that case the rows already there stay.
                        if (entity.ElementType != 38 || dc.Count > 0)//反审核出现空实体，清清空
                        {
                            (nd[entity.EntryName] as DynamicObjectCollection).Clear();//先清空同步过来的数据
                        }
                        // Each source row becomes a new row: template defaults first, then source
                        // values override them, then the sequence is set to position + 1, e.g. 1,
                        // 2, 3.
                        for (int i = 0; i < dc.Count; i++)
                        {
                            //新单据的分录的类型
                            DynamicObject subNdy = createEntityBusinessInfo.GetEntity(entity.Key).DynamicObjectType.CreateInstance() as DynamicObject;
                            if (templateEntityRow != null)
                            {
                                SetDefaultValueWithTemplate(entity, subNdy, templateEntityRow);
                            }
                            CopyEntityProperties(ctx, entity, dc[i], subNdy, isImportData);
                            if (entity.SeqDynamicProperty != null)
                            {
                                entity.SeqDynamicProperty.SetValue(subNdy, i + 1);
                            }
                            (nd[entity.EntryName] as DynamicObjectCollection).Add(subNdy);

                            // Sub-entries of this entry are copied inside each row, with the same
                            // template, override and numbering rules.
                            foreach (var chileEntity in businessInfo.Entrys.Where(o => o.EntityType != EntityType.Master_Lookup_View && o is SubEntryEntity && (o as SubEntryEntity).ParentEntityKey == entity.Key))
                            {
                                if (dc[i].DynamicObjectType.Properties.ContainsKey(chileEntity.EntryName) && subNdy.DynamicObjectType.Properties.ContainsKey(chileEntity.EntryName))
                                {
                                    DynamicObjectCollection subDc = dc[i][chileEntity.EntryName] as DynamicObjectCollection;
                                    if (subDc != null)
                                    {
                                        DynamicObject subTemplateEntityRow = (subNdy[chileEntity.EntryName] as DynamicObjectCollection).Count > 0 ? (subNdy[chileEntity.EntryName] as DynamicObjectCollection)[0] : null;
                                        // A sub-entry collection is cleared only when the source
                                        // has rows, so an empty source leaves the rows already
                                        // there.
                                        if (subDc.Count > 0)//子分录不存在追加[子分录可扩展插件规则是情况]
                                        {
                                            (subNdy[chileEntity.EntryName] as DynamicObjectCollection).Clear();//先清空同步过来的数据
                                        }
                                        DynamicObjectType sudDt = createEntityBusinessInfo.GetEntity(chileEntity.Key).DynamicObjectType;
                                        for (int j = 0; j < subDc.Count; j++)
                                        {
                                            DynamicObject item = sudDt.CreateInstance() as DynamicObject;
                                            if (subTemplateEntityRow != null)
                                            {
                                                SetDefaultValueWithTemplate(chileEntity, item, subTemplateEntityRow);
                                            }
                                            CopyEntityProperties(ctx, chileEntity, subDc[j], item, isImportData);
                                            if (chileEntity.SeqDynamicProperty != null)
                                            {
                                                chileEntity.SeqDynamicProperty.SetValue(item, j + 1);
                                            }
                                            (subNdy[chileEntity.EntryName] as DynamicObjectCollection).Add(item);
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
            }

            return nd;
        }

        /// <summary>
        /// 实体属性解析+固有字段（固有字段优先级高）
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="entity"></param>
        /// <param name="d"></param>
        /// <param name="nd"></param>
        ///<param name="isImportData">是否从临时表引入数据</param>
        private void CopyEntityProperties(Context ctx, Entity entity, DynamicObject d, DynamicObject nd, bool isImportData = false)
        {
            // When the entity has a use-organization field in import mode, its id from the source
            // is kept in userOrgId; it stays set for later fields and records until overwritten.
            if (entity.Fields.Exists((Field x) => x.Key.Equals("FUseOrgId")))
            {
                if (isImportData)
                {
                    this.userOrgId = d["UseOrgId_Id"].ToString();
                }
            }

            // Only writable fields mapped to a column are copied.
            foreach (Field f in entity.Fields.Where(o => (o.DynamicProperty != null && !o.DynamicProperty.IsReadOnly && !string.IsNullOrEmpty(o.FieldName))))
            {
                // Fixed fields are filled by SetFixField and never taken from the source, except
                // the organization handling below.
                if (SetFixField(f, nd, ctx))//固有字段
                {
                    // Organization fields store their id in the property named after the field
                    // plus "_Id".
                    string multiOrgFieldId = f.PropertyName + "_Id";
                    // In multi-org mode a non-empty, non-zero source org id replaces the default;
                    // when it already equals the default the rest of this field is skipped.
                    if (ctx.IsMultiOrg && f is OrgField && !string.IsNullOrEmpty(d[multiOrgFieldId].ToString()) && d[multiOrgFieldId].ToString() != "0")//多组织数据权限
                    {
                        if (d[multiOrgFieldId].ToString().Equals(nd[multiOrgFieldId].ToString()))//先设初始值
                        {
                            //引入的数据的组织等于默认的组织，则不用缓存组织-封装对象
                            continue;//迁移的关系没变化的数据，无需迁移
                        }
                        (f as OrgField).RefIDDynamicProperty.SetValue(nd, d[multiOrgFieldId].ToString());
                    }

                    #region 额外处理
                    //需额外处理，处理数据
                    if (ctx.IsMultiOrg && f is OrgField && !string.IsNullOrEmpty(nd[multiOrgFieldId].ToString()))
                    {
                        //从缓存池中根据关键字获取基础资料
                        //解析引出的ID，匹配引出的Number，根据Key:默认的组织Id 匹配解析数据，进行二次赋值：复杂 
                        string refObjectName = (f as OrgField).RefFormDynamicObjectType.Name;
                        // The organization object is looked up in the pool keyed by its type name;
                        // the first look-up for that type fills the pool.
                        IDictionary<string, DynamicObject> dict = null;
                        if (!TempCacheBaseDataPools.ContainsKey(refObjectName))
                        {
                            GetDynmaicFromCachePool(ctx, (f as OrgField).RefFormDynamicObjectType.Name, f as OrgField, d);
                        }
                        dict = TempCacheBaseDataPools[refObjectName];
                        if (dict != null)
                        {
                            DynamicObject temp = null;
                            // The pooled objects are scanned for one whose id matches the org id;
                            // it is set only when nd has no object yet.
                            foreach (DynamicObject mnd in dict.Values)
                            {
                                if (mnd["id"].ToString() == nd[multiOrgFieldId].ToString())
                                {
                                    temp = mnd;
                                    break;
                                }
                            }
                            if (temp != null && (f as OrgField).DynamicProperty.GetValue(nd) == null)
                            {
                                (f as OrgField).DynamicProperty.SetValue(nd, temp);
                            }
                        }

                    }
                    #endregion
                }
                else if (d.DynamicObjectType.Properties.ContainsKey(f.PropertyName) && !(d[f.PropertyName] is DynamicObjectCollection))
                {
                    //基础字段数据迁移 OR 普通字段、途径字段数据迁移
                    if ((f is BaseDataField || f.GetType().Name == typeof(RelatedFlexGroupField).Name ||
                          !d.DynamicObjectType.Properties.ContainsKey(f.PropertyName) || d.DynamicObjectType.Properties[f.PropertyName].GetValue(d) != null))
                    {
                        // Text longer than the field's edit length is cut on the source before
                        // copying, e.g. 100 characters with length 80 keep the first 80.
                        if (f.GetType().Name == typeof(TextField).Name && f.DynamicProperty.GetValue(d) != null)//固有字段不可能存在短文本、长文本
                        {
                            var textField = f as TextField;
                            var value = f.DynamicProperty.GetValue(d).ToString();
                            if (value.Length > textField.Editlen)
                            {
                                f.DynamicProperty.SetValue(d, value.Substring(0, textField.Editlen));
                            }
                        }

                        //基础数据、字符串、数字等简单数据的数据拷贝
                        if (nd.DynamicObjectType.Properties.ContainsKey(f.PropertyName))
                        {
                            // The raw source value is copied only when nd has the same property;
                            // reference fields are then resolved by the calls below.
                            var od = d.DynamicObjectType.Properties[f.PropertyName] as DynamicProperty;
                            f.DynamicProperty.SetValue(nd, od.GetValue(d));
                        }

                        //禁用固有字段过滤
                        var ss = IsForbiderId(f, nd.DynamicObjectType);
                        // A forbidden source record gets the current user as forbidder and the
                        // server time as forbid date instead of the source values.
                        if (ss != null && d.DynamicObjectType.Properties.ContainsKey(ForbidStatus) && StringUtils.EqualsIgnoreCase(ForbidStatus_B, d.DynamicObjectType.Properties[ForbidStatus].GetValue(d) as string) && f is BaseDataField)
                        {
                            (f as BaseDataField).RefIDDynamicProperty.SetValue(nd, ctx.UserId);
                            ss.SetValue(nd, new TimeService().GetSystemDateTime(ctx));
                        }
                        else if (f is BaseDataField)
                        {
                            // Other base-data fields are resolved by number through the pool.
                            CopyBaseDataField(ctx, entity, d, nd, f);
                        }
                        else if (f is RelatedFlexGroupField)
                        {
                            // Related flex fields and bill type fields have their own resolvers.
                            CopyRelatedFlexField(ctx, entity, d, nd, f as RelatedFlexGroupField);
                        }
                        else if (f is BillTypeField)
                        {
                            CopyBillTypeField(ctx, entity, d, nd, f as BillTypeField);
                        }


                    }


                }
            }

        }



        /// <summary>
        /// 是否字段为禁用ID字段
        /// </summary>
        /// <param name="f"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        private DynamicProperty IsForbiderId(Field f, DynamicObjectType type)
        {
            // Returns the forbid-date property when f is the forbidder field under any of three
            // spellings; null means not a forbidder field or no date property on the type.
            if (StringUtils.EqualsIgnoreCase(f.PropertyName, ForbiderId) || StringUtils.EqualsIgnoreCase(f.PropertyName, "F" + ForbiderId) || StringUtils.EqualsIgnoreCase(f.PropertyName, "ForbidderId"))
            {
                // The unprefixed date name is preferred over the "F"-prefixed one.
                if (type.Properties.ContainsKey(ForbidDate))
                {
                    return type.Properties[ForbidDate];
                }
                else if (type.Properties.ContainsKey("F" + ForbidDate))
                {
                    return type.Properties["F" + ForbidDate];
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// 固有字段的解析数据
        /// </summary>
        /// <param name="f"></param>
        /// <param name="nd"></param>
        /// <param name="ctx"></param>
        private bool SetFixField(Field f, DynamicObject nd, Context ctx)
        {
            // Fills fields the system manages and returns true for them so the caller skips the
            // source value; server time is read on every call, whatever the field.
            DateTime time = new TimeService().GetSystemDateTime(ctx);

            /* 以下是系统自动管理的字段，为了保证数据不丢失，所以都需要设置 */
            if (f is CreaterField) //创建人
            {
                (f as CreaterField).RefIDDynamicProperty.SetValue(nd, ctx.UserId);
                // Creator and modifier become the current user, creation and modification dates
                // the server time.
                return true;
            }
            else if (f is CreateDateField) //创建时间
            {
                (f as CreateDateField).DynamicProperty.SetValue(nd, time);
                return true;
            }
            else if (f is ModifyerField) //最后修改人
            {
                (f as ModifyerField).RefIDDynamicProperty.SetValue(nd, ctx.UserId);
                return true;
            }
            else if (f is ModifyDateField) //最后修改时间
            {
                (f as ModifyDateField).DynamicProperty.SetValue(nd, time);
                return true;
            }
            else if (f is OrgField && f.Key != "FCorrespondOrgId")
            {
                // Organization fields except FCorrespondOrgId count as fixed; in single-org mode
                // they get the current organization, in multi-org mode the caller sets them.
                if (!ctx.IsMultiOrg)
                {
                    (f as OrgField).RefIDDynamicProperty.SetValue(nd, ctx.CurrentOrganizationInfo.ID);
                }

                return true;
            }

            // Any other field is not fixed and is copied from the source.
            return false;
        }

        /// <summary>
        /// 基础数据解析
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="entity"></param>
        /// <param name="d"></param>
        /// <param name="nd"></param>
        /// <param name="f"></param>
        private void CopyBaseDataField(Context ctx, Entity entity, DynamicObject d, DynamicObject nd, Field f)
        {
            // Resolves a base-data reference from the number the source carries under the field
            // key plus "_Number".
            BaseDataField bf = f as BaseDataField;
            string number = bf.Key + "_Number";
            // A missing or null number clears the reference id, so no id from the source system is
            // kept.
            if (!d.DynamicObjectType.Properties.ContainsKey(number) || d[number] == null)//数据库没有存储空字符串，所以会有百年不遇的情形：空字符串Number导致Id出错的奇怪问题
            {
                bf.RefIDDynamicProperty.ResetValue(nd);
                return;
            }

            // The look-up goes through the pool, which queries the database once per pool key.
            var od = GetDynmaicFromCachePool(ctx, bf.RefFormDynamicObjectType.Name, bf, d);
            if (od != null)
            {
                // The id always comes from the pooled record; the object is set only if nd has
                // none.
                bf.RefIDDynamicProperty.SetValue(nd, od["Id"]);
                if (bf.DynamicProperty.GetValue(nd) == null)
                {
                    bf.DynamicProperty.SetValue(nd, od);
                }
            }
            else
            {
                // An unknown number clears the id, so validation decides whether the record may be
                // saved.
                bf.RefIDDynamicProperty.ResetValue(nd);//置空，若数据验证没有通过则属本问题
            }
        }


        /// <summary>
        /// 变换单据类型解析
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="entity"></param>
        /// <param name="d"></param>
        /// <param name="nd"></param>
        /// <param name="f"></param>
        private void CopyBillTypeField(Context ctx, Entity entity, DynamicObject d, DynamicObject nd, BillTypeField f)
        {
            // Resolves a bill type by number against the types the field itself lists.
            string numberField = f.Key + "_Number";
            if (!d.DynamicObjectType.Properties.ContainsKey(numberField) || d[numberField] == null)
            {
                return;
            }
            if (f.BillTypeInfo == null)
            {
                return;
            }
            // Only an exact Number match is used; with no match, nd keeps what was copied.
            DynamicObject type = f.BillTypeInfo.FirstOrDefault(o => o["Number"].Equals(d[numberField]));
            if (type != null)
            {
                f.RefIDDynamicProperty.SetValue(nd, type.GetPrimaryKeyValue());
                f.DynamicProperty.SetValue(nd, type);
            }
        }

        /// <summary>
        /// 途径字段解析
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="entity"></param>
        /// <param name="d"></param>
        /// <param name="nd"></param>
        /// <param name="f"></param>
        private void CopyRelatedFlexField(Context ctx, Entity entity, DynamicObject d, DynamicObject nd, RelatedFlexGroupField f)
        {
            // Resolves a related flex field from its number; only the reference id is set.
            string number = f.Key + "_Number";
            if (!d.DynamicObjectType.Properties.ContainsKey(number) || d[number] == null)
            {
                return;
            }
            // The look-up needs the base-data field that the flex field depends on in the same
            // entity.
            var od = GetDynmaicFromCachePool(ctx, f, d, entity);
            if (od != null)
            {
                f.RefIDDynamicProperty.SetValue(nd, od.DynamicObjectType.PrimaryKey.GetValue(od));
            }

        }

        /// <summary>
        /// 动态表单默认值填充，覆盖解析数据
        /// </summary>
        ///<param name="ndy">新组织数据模型</param>
        ///<param name="template">源对象</param>
        private void SetDefaultValueWithTemplate(Entity entity, DynamicObject ndy, DynamicObject template)
        {
            // Copies default values from a template row into a new row; proxy fields and fields
            // without a column are skipped.
            foreach (Field f in entity.Fields.Where(o => o.DynamicProperty != null && !string.IsNullOrWhiteSpace(o.FieldName) && !(o is ProxyField)))
            {
                // The entry primary key is never copied, so the new row does not take the template
                // row's key.
                if (ndy.DynamicObjectType.Properties.ContainsKey(f.PropertyName) && !entity.EntryPkFieldName.Equals(f.FieldName))
                {
                    if (f is BaseDataField)
                    {
                        // Single-valued base-data fields copy the object and its Id together;
                        // multi-valued ones are left as they are.
                        if (!(f is MulBaseDataField) && f.DynamicProperty.GetValue(template) != null)
                        {
                            object bfValue = (f.DynamicProperty.GetValue(template) as DynamicObject)["Id"];
                            f.DynamicProperty.SetValue(ndy, f.DynamicProperty.GetValue(template));
                            (f as BaseDataField).RefIDDynamicProperty.SetValue(ndy, bfValue);
                        }
                    }
                    else
                    {
                        // All other fields take the template value directly.
                        f.DynamicProperty.SetValue(ndy, f.DynamicProperty.GetValue(template));
                    }
                }
            }
        }

        #endregion

        #region 缓存池（byOTP 参数）

        /// <summary>
        /// 不缓存基础数据的情况。OTP模式
        /// 根据动态表单数据包中提供的基础资料线索，获取相关基础资料
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="entityKey"></param>
        /// <param name="bf">动态表单中基础资料字段</param>
        /// <param name="d">动态表单数据包</param>
        /// <returns></returns>
        private DynamicObject GetDynmaicFromCachePool(Context ctx, string entityKey, BaseDataField bf, DynamicObject d)
        {
            // Builds the look-up query and pool key for one base-data field and returns the record
            // matching the source number, or null; a field without a number property cannot be
            // resolved.
            if (null == bf.NumberProperty) return null;
        
            // Assistant fields pool per lookup object id, and item class fields per value of their
            // control field, so categories do not share a pool.
            if (bf is AssistantField)
            {
                entityKey = entityKey + "_" + (bf as AssistantField).LookUpObject.Id;
            }
            else if (bf is ItemClassField)
            {
                entityKey += string.Format("_{0}", (bf as ItemClassField).ControlField.DynamicProperty.GetValue(d));
            }
            // Only argument {1} is formatted, so the key inside the pool is just the source number
            // text.
            string refDoKey = string.Format("{1}", entityKey, d[bf.Key + "_Number"]);
            // The filter starts with "1=1" so each condition can be added with " And ".
            StringBuilder sb = new StringBuilder("1=1");
            // Records are matched by number, except users by name and the two contact forms by
            // FName.
            string refName = bf.NumberProperty.PropertyName;
            string refFieldName = bf.LookUpObject.NumberFieldName;
            if (bf.LookUpObject.FormId == "SEC_User")
            {
                refName = bf.NameProperty.PropertyName;
                refFieldName = bf.LookUpObject.NameFieldName;
            }
            else if (bf.LookUpObject.FormId == "BD_SupplierContact")
            {
                refName = "Contact";
                refFieldName = "FName";
            }
            else if (bf.LookUpObject.FormId == "BD_CustContact")
            {
                refName = "Name";
                refFieldName = "FName";
            }
            if (bf is AssistantField)
            {
                // Assistant data is limited to its lookup object id, item class data to the
                // control field value.
                sb.Append(" And " + string.Format("FID='{0}'", (bf as AssistantField).LookUpObject.Id));
            }
            else if (bf is ItemClassField)
            {
                // Values placed inside SQL literals go through EscapeSqlLiteral.
                sb.Append(" And " + string.Format("FFormId='{0}'", EscapeSqlLiteral((bf as ItemClassField).ControlField.DynamicProperty.GetValue(d))));
            }
            //多组织需要注意组织过滤策略
            if (ctx.IsMultiOrg && !string.IsNullOrEmpty(bf.LookUpObject.OrgFieldName) && !string.IsNullOrEmpty(this.userOrgId) && bf.LookUpObject.StrategyType != Enu_BaseDataStrategyType.UserAllTimeOrg && bf.LookUpObject.StrategyType != Enu_BaseDataStrategyType.AllTimeOrg)
            {
                // In multi-org mode, look-ups with an org field and an org-bound strategy are
                // limited to the recorded use organization, and the pool key gets that id, so each
                // organization has its own pool.
                sb.Append(" And " + string.Format("{0} ='{1}'", bf.LookUpObject.OrgFieldName, EscapeSqlLiteral(this.userOrgId)));
                entityKey += "_" + this.userOrgId;
            }

            // The query selects the primary key under the type's key property name plus the
            // matching number or name column.
            QueryBuilderParemeter bod = new QueryBuilderParemeter()
            {
                FormId = bf.LookUpObject.FormId,
                FilterClauseWihtKey = sb.ToString(),
                SelectItems = new System.Collections.Generic.List<SelectorItemInfo>()
                {
                    new SelectorItemInfo(bf.LookUpObject.PkFieldName){PropertyName = bf.RefFormDynamicObjectType.PrimaryKey.Name},//Id 关键字在SQLBuilder里有精确匹配 来处理Id这个字段
                    new SelectorItemInfo(refFieldName){PropertyName = refName}//Name/Number
                }
            };
            // Extra referenced properties are also selected, and propertyitems maps each column
            // key to its property name for filling the pooled objects.
            Dictionary<string, string> propertyitems = new Dictionary<string, string>();//其他可能基础资料相关数据
            if (bf.RefPropertyKeys != null && bf.RefPropertyKeys.Count > 0)
            {
                List<RefPropertyElement> r_prs = bf.RefPropertyKeys;
                // Only properties of the referenced type itself that are simple and not the key or
                // match column are added.
                for (int i = 0; i < r_prs.Count; i++)
                {
                    //过滤关键字段属性（NUMBER_FIELDNAME,NAME_FIELDNAME,PK_FIELDNAME）
                    if (bf.RefProperties[i].EntityName == bf.RefFormDynamicObjectType.Name &&
                        !r_prs[i].Key.EqualsIgnoreCase(bf.LookUpObject.PkFieldName) &&
                        !r_prs[i].Key.EqualsIgnoreCase(refFieldName))
                    {
                        string propertyName = bf.RefProperties.GetPropertyName(r_prs[i].Key);
                        if (bf.RefFormDynamicObjectType.Properties.ContainsKey(propertyName) && bf.RefFormDynamicObjectType.Properties[propertyName] as ISimpleProperty != null)
                        {
                            SelectorItemInfo item = new SelectorItemInfo(r_prs[i].Key);
                            propertyitems[r_prs[i].Key] = propertyName;
                            bod.SelectItems.Add(item);
                        }
                    }
                }
            }
            // Item class and group fields read from their own table.
            if (bf is ItemClassField)
            {
                bod.TableName = bf.LookUpObject.TableName;
            }
            if (bf is GroupField)
            {
                bod.TableName = (bf as GroupField).TableName;
            }
            return GetDynmaicFromCachePool(ctx, bf.RefFormDynamicObjectType, bod, entityKey, refDoKey, refName, propertyitems);
        }

        /// <summary>
        /// The pool a saved record goes back to: the one of its use organization when the look-ups
        /// were pooled by organization, else the one of its type.
        /// </summary>
        private string GetSavedDataPoolKey(DynamicObject ndy)
        {
            // Picks the pool a saved record goes back to, e.g. type T with use org 7 gives "T_7"
            // if that pool exists, else "T".
            string poolKey = ndy.DynamicObjectType.Name;
            if (ndy.DynamicObjectType.Properties.ContainsKey("UseOrgId_Id") && TempCacheBaseDataPools.ContainsKey(poolKey + "_" + ndy["UseOrgId_Id"]))
            {
                poolKey += "_" + ndy["UseOrgId_Id"];
            }
            return poolKey;
        }

        /// <summary>
        /// 将值转换为SQL字符串常量内容（单引号转义）
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSqlLiteral(object value)
        {
            // Doubles single quotes, e.g. O'Neil gives O''Neil; null gives an empty string.
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// 根据动态表单数据包中提供的 途径字段线索，获取相关途径数据
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="rf">动态表单中的途径字段</param>
        /// <param name="d">动态表单数据包</param>
        /// <param name="entity"></param>
        /// <returns></returns>
        private DynamicObject GetDynmaicFromCachePool(Context ctx, RelatedFlexGroupField rf, DynamicObject d, Entity entity)
        {
            // Resolves a related flex value only when its base-data field is a stock field; every
            // other form gives null.
            var bf = entity.Fields.Where(p => p.Key.Equals(rf.RelatedBaseDataFlexGroupField)).FirstOrDefault() as BaseDataField;
            if (bf == null)
            {
                return null;
            }
            // The number is read from the field key plus "_Number"; the caller has checked that
            // property exists.
            string number = Convert.ToString(d.DynamicObjectType.Properties[rf.Key + "_Number"].GetValue(d));
            if (number == null)
            {
                return null;
            }
            string refNumber = null;
            string flexName = "";
            switch (bf.LookUpObject.FormId)
            {
                case "BD_STOCK":
                    {
                        //途径字段，根据财务字段，获取Number==CWZJ的组对象，缓存结果
                        DynamicObject CwZJObj = GetCwZJObj(ctx);
                        if (CwZJObj == null)
                        {
                            return null;
                        }

                        // A leading "F" is dropped from the flex number, e.g. "FAbc" gives "Abc";
                        // the result plus "_Id" is the property that keys the flex pool.
                        flexName = Convert.ToString(CwZJObj["FlexNumber"]);
                        if (flexName.StartsWith("F"))
                        {
                            flexName = flexName.Substring(1);
                        }
                        DynamicObjectCollection ds = CwZJObj["FLEXVALUESENTRY"] as DynamicObjectCollection;
                        if (ds == null)
                        {
                            return null;
                        }
                        // The source number is matched case-insensitively against the flex entry
                        // rows and replaced by that row's primary key.
                        DynamicObject nd = ds.Where(o => number.Equals(o["Number"] as string, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                        if (nd != null)
                        {
                            number = nd.GetPrimaryKeyValue(true).ToString();
                            refNumber = nd.GetPrimaryKeyValue(true).ToString();
                        }
                        else
                        {
                            return null;
                        }
                        break;
                    }
                default:
                    return null;
            }

            // No select items and an empty filter make the pool load all records of the flex form
            // in full, keyed under its form id plus "Flex".
            QueryBuilderParemeter bod = new QueryBuilderParemeter()
            {
                FormId = rf.RelateFlexBusinessInfo.GetForm().Id,
                FilterClauseWihtKey = "",
            };
            string entityKey = rf.RelateFlexBusinessInfo.GetForm().Id + "Flex";

            DynamicObject templateData = GetDynmaicFromCachePool(ctx, rf.RelateFlexBusinessInfo.GetDynamicObjectType(), bod, entityKey, number, flexName + "_Id");
            // When no flex record exists for the key, a new one with only that id is saved and
            // pooled, so later records reuse it.
            if (templateData == null)
            {
                if (!string.IsNullOrWhiteSpace(refNumber) && rf.RelateFlexBusinessInfo.GetDynamicObjectType().Properties.ContainsKey(flexName + "_Id"))
                {
                    DynamicObject item = rf.RelateFlexBusinessInfo.GetDynamicObjectType().CreateInstance() as DynamicObject;
                    item[flexName + "_Id"] = number;
                    ISaveService service = ServiceFactory.GetService<ISaveService>(ctx);
                    service.Save(ctx, new DynamicObject[] { item });
                    templateData = item;
                    if (TempCacheBaseDataPools.ContainsKey(entityKey) && !TempCacheBaseDataPools[entityKey].ContainsKey(number))
                    {
                        TempCacheBaseDataPools[entityKey].Add(new KeyValuePair<string, DynamicObject>(number, item));
                    }
                }
            }
            return templateData;
        }

        /// <summary>最多只缓存一个基础资料对象组（若单据只需要使用该类唯一基础资料）
        /// 该方法不支持并发时缓存基础资料的动态表单
        /// 根据基础数据的线索，获取基础资料（缓存结果优先，服务器优化查询结果集唯一处理）
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="type"></param>
        /// <param name="qbparam">查询参数</param>
        /// <param name="entityKey">缓存池键值</param>
        /// <param name="numberKey">基础线索数据-基础资料的Number</param>
        /// <param name="numberPropertyName">获取基础数据Number属性名称</param>
        /// <param name="propertyitems">其他相关属性映射：动态表单-基础资料</param>
        /// <returns></returns>
        private DynamicObject GetDynmaicFromCachePool(Context ctx, DynamicObjectType type, QueryBuilderParemeter qbparam, string entityKey, string numberKey, string numberPropertyName, Dictionary<string, string> propertyitems = null)
        {
            // Returns the record whose numberPropertyName value equals numberKey, querying the
            // database only the first time a pool key is used; the pool then keeps that result for
            // the rest of the run.
            IDictionary<string, DynamicObject> dod = null;
            //缓存池已经缓存该对象
            if (TempCacheBaseDataPools.ContainsKey(entityKey))
            {
                dod = TempCacheBaseDataPools[entityKey];
            }
            //该SELECT对象未被缓存
            else
            {
                // An empty result is pooled as well, so later look-ups under that key return null
                // without a query.
                dod = new Dictionary<string, DynamicObject>();
                IQueryService queryService = ServiceFactory.GetService<IQueryService>(ctx);
                BusinessDataReader dataReader = new BusinessDataReader(ctx);
                IQueryable<DynamicObject> doc = null;
                // Without select items full objects are loaded; with them the query returns flat
                // rows.
                if (qbparam.SelectItems == null || qbparam.SelectItems.Count == 0)
                {
                    doc = dataReader.Load(type, qbparam).AsQueryable();
                }
                else
                {
                    doc = queryService.GetDynamicObjectCollection(ctx, qbparam).AsQueryable();
                }
                DynamicObject templateData = null;
                foreach (var o in doc)//唯一匹配
                {
                    // For flat rows the first row's Id is loaded as a full object, and it serves
                    // as the template for every pooled object.
                    if (templateData == null && qbparam.SelectItems != null && qbparam.SelectItems.Count() > 0)//执行查询时过滤掉属性被动态类型的额外属性
                    {
                        //量少业务序列化成数据对象
                        templateData = dataReader.LoadSingle(o["Id"], type);
                    }
                    // When numbers repeat, the first row wins.
                    if (!dod.ContainsKey(o[numberPropertyName].ToString()))
                    {
                        if (templateData != null)
                        {
                            // Each pooled object is a clone of the template with the selected
                            // columns overwritten, using propertyitems to map extra columns to
                            // property names.
                            DynamicObject newObject = OrmUtils.Clone(templateData, false, true) as DynamicObject;//调用Clone方法丢失了动态类型的额外属性
                            foreach (var item in qbparam.SelectItems)
                            {
                                if (propertyitems != null && propertyitems.Keys.Contains(item.Key))
                                {
                                    newObject[propertyitems[item.Key]] = o[item.PropertyName];
                                }
                                else
                                {
                                    newObject[item.PropertyName] = o[item.PropertyName];
                                }
                            }
                            dod.Add(o[numberPropertyName].ToString(), newObject);
                        }
                        else
                        {
                            dod.Add(o[numberPropertyName].ToString(), o);
                        }
                    }
                }
                // The dictionary is pooled under entityKey; later saves write records into it so
                // they can be found without a new query.
                TempCacheBaseDataPools.Add(entityKey, dod);//默认在某个相同结构的基础资料的迁移过程中使用
            }
            if (dod.ContainsKey(numberKey))
            {
                return dod[numberKey];
            }
            return null;
        }

        /// <summary>
        /// 获取编码为CWZJ的弹性域对象（只读取一次并缓存）
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        private DynamicObject GetCwZJObj(Context ctx)
        {
            // The CWZJ record of the flex-value form is loaded on first use and kept for the life
            // of this instance.
            if (cwZJObjs == null)
            {
                BusinessDataReader dataReader = new BusinessDataReader(ctx);
                //存储基础资料表示域
                BusinessInfo bi = (ServiceFactory.GetService<IMetaDataService>(ctx).Load(ctx, "BD_FLEXVALUES", true) as FormMetadata).BusinessInfo;
                var doc = new OQLFilter();
                var item = new OQLFilterHeadEntityItem
                {
                    EntityKey = bi.RootTable.Entity.Key,
                    FilterString = string.Format("{0}.FNumber='{1}'", bi.RootTable.Entity.TableAlias, "CWZJ") //账户类别
                };
                doc.Add(item);
                cwZJObjs = dataReader.Load(bi, null, doc);
            }
            // With no matching record, null is returned on each call without loading again.
            if (cwZJObjs.Length > 0)
            {
                return cwZJObjs[0];
            }
            return null;
        }

        /// <summary>
        /// 不支持并发使用的临时基础资料池
        /// </summary>
        private static IDictionary<string, IDictionary<string, DynamicObject>> tempCacheBaseDatas;

        /// <summary>
        /// 基础资料数据缓存池
        /// IDictionary(string, IDictionary(string,DynamicObject))
        /// </summary>
        private static IDictionary<string, IDictionary<string, DynamicObject>> TempCacheBaseDataPools
        {
            get
            {
                // The pool is created lazily; setting the field to null resets it, and being
                // static it is shared by every instance of the service.
                if (tempCacheBaseDatas == null)
                {
                    tempCacheBaseDatas = new Dictionary<string, IDictionary<string, DynamicObject>>();
                }
                return tempCacheBaseDatas;
            }
        }

        #endregion

        #region 临时表
        private void CreateTempTablWithMeta(Context ctx, FormMetadata meta, IDBService dbSerice)
        {
            // Registers a temporary table for each entity table, its split tables and its
            // multi-language table, then points the metadata at them and creates the tables from
            // it.
            List<string> splitTableNames = new List<string>();
            foreach (var entity in meta.BusinessInfo.Entrys.Where(o => o.EntityType != EntityType.Master_Lookup_View))
            {
                //遍历实体名或表名中继续遍历表名
                if (!string.IsNullOrWhiteSpace(entity.TableName))
                {
                    // Example: table T_X gives D_T_X, split suffix A gives D_T_X_A, and a
                    // multi-language field adds D_T_X_L; each also registers its Z_ companion.
                    string tempTBName = PreFix + entity.TableName;
                    RegisterTempTable(ctx, dbSerice, tempTBName);
                    splitTableNames = entity.SplitTables.Select(p => p.Suffix).ToList();
                    foreach (string s in splitTableNames)
                    {
                        if (!string.IsNullOrWhiteSpace(s))
                        {
                            string tempSplitTBName = string.Format("{0}_{1}", tempTBName, s);
                            RegisterTempTable(ctx, dbSerice, tempSplitTBName);
                        }
                    }
                    if (entity.Fields.Where(o => o is MultiLangTextField).Count() > 0)
                    {
                        string tempLangTBName = tempTBName + "_L";
                        RegisterTempTable(ctx, dbSerice, tempLangTBName);
                    }

                    // The entity is pointed at the temporary table in place, which is why the
                    // caller reuses this metadata for later pages.
                    entity.TableName = tempTBName;
                }
            }

            //表单的Id赋值
            meta.BusinessInfo.GetForm().Id = PreFix + meta.BusinessInfo.GetForm().Id;
            //关联属性设置
            foreach (var entity in meta.BusinessInfo.Entrys.Where(o => o.EntityType != EntityType.Master_Lookup_View))
            {
                foreach (var f in entity.Fields.Where(o => o is IRelatedFlexGroupField))
                {
                    // Related flex fields get field type 127 before the tables are generated.
                    f.FieldType = 127;//覆盖设置，因为部分为：关联途径引入的不支持
                }
            }
            try
            {
                //自动生成动态表单表
                AlertTableUtil.UpdateFormMetadataTable(ctx, meta);
            }
            catch (Exception ex)
            {
                // A failure to create the tables is logged and rethrown, so the import stops.
                var log = ServiceFactory.GetService<ILogService>(ctx);
                log.WriteLog(ctx, new LogObject { Description = ResManager.LoadKDString("创建临时表失败:", "002002030008068", SubSystemType.BASE) + ex.Message, Environment = OperatingEnvironment.Service, ObjectTypeId = meta.Id, OperateName = ResManager.LoadKDString("数据迁移", "002002030008071", SubSystemType.BASE), pkValue = "", SubSystemId = "0" });
                throw;
            }
        }

        #region 重复逻辑

        /// <summary>
        /// 注册最近一小时内创建但未注册的数据迁移临时表
        /// </summary>
        /// <param name="ctx"></param>
        private void RegisterTempTable(Context ctx)
        {
            // Registers tables named with the prefix, or Z_ plus it, that exist in the database,
            // are not yet registered and were created within the last hour.
            IDBService dbSerice = ServiceFactory.GetService<IDBService>(ctx);
            string querySql = string.Format(@"/*dialect*/select name from sys.objects o left join {0} tb on o.name=tb.ftablename where tb.ftablename is null and o.type='U' and (o.name like @Pre or o.name like 'Z_' + @Pre)", stemporarytablename);
            // The cutoff uses the server's local time, formatted into the SQL text.
            querySql += string.Format(" And o.create_date>=Convert(datetime,'{0}') ", DateTime.Now.AddHours(-1).ToString());//用临时表的模式Schema
            foreach (DynamicObject d in DBUtils.ExecuteDynamicObject(ctx, querySql, null, null, CommandType.Text, new SqlParam("@Pre", System.Data.DbType.String, PreFix + "%")))
            {
                RegisterTempTable(ctx, dbSerice, Convert.ToString(d["name"]));
            }
        }


        /// <summary>
        /// 自定义对象的临时表清理
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="dbSerice"></param>
        /// <param name="tempTBName"></param>
        private void RegisterTempTable(Context ctx, IDBService dbSerice, string tempTBName)
        {
            // Drops an existing table with this name and its registry row, or removes only the
            // row, then registers the name afresh.
            string deleteSql = string.Format("delete from {0} where ftablename=@TableName", stemporarytablename);
            if (dbSerice.IsExistTable(ctx, tempTBName))
            {
                DBUtils.Execute(ctx, deleteSql, new List<SqlParam> { new SqlParam("@TableName", DbType.String, tempTBName) });
                DBUtils.Execute(ctx, string.Format("drop table {0}", tempTBName));
            }
            else
            {
                DBUtils.Execute(ctx, deleteSql, new List<SqlParam> { new SqlParam("@TableName", DbType.String, tempTBName) });
            }
            dbSerice.CreateTemporaryTableName(ctx, new string[] { tempTBName }, true);
            // Each name also registers its Z_ companion once; the companion starts with Z_, so the
            // recursion stops there. Example: D_T also gives Z_D_T.
            if (!tempTBName.StartsWith("Z_"))
            {
                RegisterTempTable(ctx, dbSerice, "Z_" + tempTBName);
            }
        }

        #endregion

        /// <summary>
        /// 包装方法，对象等储存有一次读取数据结果 （在原其他方法有重复构造，这个属业务范畴可行）
        /// </summary>
        /// <param name="pk">数据库主键</param>
        /// <param name="number">编码</param>
        /// <param name="name">名称</param>
        /// <param name="message">消息详细</param>
        /// <param name="successStatus">执行状态</param>
        /// <param name="rowIndex">行索引</param>
        /// <returns></returns>
        private DataMigrationOperate BuildOperationResult(string pk, string number, string name, string message, bool successStatus, int rowIndex = -1)
        {
            // Builds one error record; with the default row index the primary key is parsed as the
            // index, e.g. "1005" gives 1005, and a non-numeric key leaves -1.
            DataMigrationOperate dmo = new DataMigrationOperate { RowIndex = rowIndex, PKValue = pk, Number = number, Name = name, Message = message, SuccessStatus = successStatus };
            if (rowIndex == -1)
            {
                int rowI = 0;
                if (int.TryParse(pk.ToString(), out rowI))
                {
                    dmo.RowIndex = rowI;
                }
            }
            return dmo;
        }

        /// <summary>
        /// 单据提交（控制参数，暂存、审核、禁用等到最终状态）
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="realBusinessInfo"></param>
        /// <param name="ss"></param>
        /// <param name="ndys"></param>
        /// <returns></returns>
        private IOperationResult SubmitBill(Context ctx, BusinessInfo realBusinessInfo, SetStatusService ss, DynamicObject[] ndys, string targetStatus)
        {
            IOperationResult subSubmitR = null;
            // Runs the status steps for targetStatus and returns the last result: AuditStatus_C
            // runs Submit, then Audit only if Submit succeeded; ForbidStatus_B runs Forbid alone.
            OperateOption option = OperateOption.Create();
            var pks = new List<KeyValuePair<object, object>> { };
            foreach (DynamicObject nd in ndys)
            {
                // Each package is passed with its primary key, which the save has filled in.
                pks.Add(new KeyValuePair<object, object>(nd.GetPrimaryKeyValue(true), nd));
            }
            string operateCode = "";
            //策略：提交、审核、禁用
            if (AuditStatus_C.Equals(targetStatus))//提交、审核
            {
                operateCode = OperatorNumber_Submit;//单据提交
                subSubmitR = ss.SetBillStatus(ctx, realBusinessInfo, pks, null, operateCode, option);
            }

            if (subSubmitR != null && subSubmitR.IsSuccess && AuditStatus_C.Equals(targetStatus))
            {
                operateCode = OperatorNumber_Audit;
                subSubmitR = ss.SetBillStatus(ctx, realBusinessInfo, pks, null, operateCode, option);
            }

            // Forbid runs only when no step ran before, which is the case only for target
            // ForbidStatus_B.
            if (subSubmitR == null && ForbidStatus_B.Equals(targetStatus))//禁用
            {
                operateCode = OperatorNumber_Disable;
                subSubmitR = ss.SetBillStatus(ctx, realBusinessInfo, pks, null, operateCode, option);
            }

            // Any other target runs no step and throws.
            if (ObjectUtils.IsNullOrEmpty(operateCode))
            {
                throw new ApplicationException(ResManager.LoadKDString("单据提交操作代码不能为空！", "002002030008074", SubSystemType.BASE));
            }

            return subSubmitR;
        }

        /// <summary>
        /// 合并错误信息
        /// </summary>
        /// <param name="r"></param>
        /// <returns></returns>
        private string MergeErrorInfo(IOperationResult r, int index = -1)
        {
            // Joins validation errors into one message: consecutive errors with the same title
            // (ignoring case) share one line, e.g. "[T]:a,b" then a line break and "[U]:c".
            StringBuilder sb = new StringBuilder();
            string lastTitle = string.Empty;
            IEnumerable<ValidationErrorInfo> src = r.ValidationErrors;
            // An index limits the errors to that data entity index; no errors give an empty
            // string.
            if (index > -1)
            {
                src = r.ValidationErrors.Where(p => p.DataEntityIndex == index);
            }
            foreach (ValidationErrorInfo error in src)
            {
                if (sb.Length > 0 && !error.Title.EqualsIgnoreCase(lastTitle))
                {
                    sb.Append("\r\n");
                }
                if (!error.Title.EqualsIgnoreCase(lastTitle))
                {
                    sb.AppendFormat("[{0}]:{1}", error.Title, error.Message);
                }
                else
                {
                    sb.AppendFormat(",{0}", error.Message);
                }
                lastTitle = error.Title;
            }
            return sb.ToString();
        }
        #endregion



        #endregion
        #endregion
    }
}
