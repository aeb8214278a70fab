/*
 * Implements IPrintService for the print subsystem: it picks which template prints which bills,
 * checks print-count and approval rules before printing, records prints afterwards, looks up
 * attachments to print, stores each user's note-print settings and filters templates by user, role
 * and organization permissions. Most public methods either delegate to a repository or chain
 * private helpers of this class. GetPrintOperationResult, for example, loads the user's stored
 * settings, parses them with JSONArray2SettingInfo, gathers bill facts and then builds one
 * PrintOperationItem per matching template. Print counts are kept both in a count field on the
 * bill and per bill type in T_BAS_BILLPrintControl, and CheckPrintCountControlType chooses which
 * one governs.
 */
using Kingdee.BOS.App.Core.Query;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Cache;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Attachment;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.NotePrint;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Scripting;
using Kingdee.BOS.Util;
using Kingdee.BOS.VerificationHelper;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Transactions;
using Kingdee.BOS.App.Core.PlugInProxy;
using FieldElement = Kingdee.BOS.Core.Metadata.FieldElement;
using FormElement = Kingdee.BOS.Core.Metadata.FormElement;
using StatusElement = Kingdee.BOS.Core.Metadata.StatusElement;
using BillGlobalParam = Kingdee.BOS.BusinessEntity.BillGlobalParam;

namespace Kingdee.BOS.App.Core.Printing
{
    public partial class PrintService : IPrintService
    {
        /// <summary>
        /// Parameter key for saved note-print settings; the legacy key used for older settings
        /// appends the hash code of the upper-cased form id to it.
        /// </summary>
        private static readonly string NotePrintParaKey = "NotePrintSetup";
        #region 套打完成证扩展方法

        /// <summary>
        /// The print-book record methods only create a repository for the context and return its
        /// result.
        /// </summary>
        public ResultInfo<DynamicObject> CreateMoveRptPrintBookRecord(Context ctx, MoveRptPrintParam param)
        {
            var repository = new MoveRptPrintBookRepository(ctx);
            return repository.CreateRecord(param);
        }
        public ResultInfo<DynamicObject> UpdateMoveRptPrintBookRecord(Context ctx, DynamicObject recordObj)
        {
            var repository = new MoveRptPrintBookRepository(ctx);
            return repository.UpdateRecord(recordObj);
        }
        public ResultInfo<string> SaveMoveRptPrintBookData(Context ctx, MoveRptPrintData moveRptPrintData)
        {
            var repository = new MoveRptPrintBookRepository(ctx);
            return repository.SavePrintData(moveRptPrintData);
        }
        #endregion

        #region 新套打服务端(非跨账套)
        /// <summary>
        /// Delegates to NotePagePersistentRepository for the given task ids.
        /// </summary>
        public ResultInfo<DynamicObjectCollection> GetTaskPageTotalCount(Context ctx, List<string> taskIdList)
        {
            return new NotePagePersistentRepository(ctx).GetTaskPageTotalCount(taskIdList);
        }
        #endregion

        #region 通用套打设置

        /// <summary>
        /// Loads the note-print setting string for the current user, for which LoadNotePrintPara
        /// falls back to the shared default and legacy keys, and parses it as a JSON array; an
        /// empty string or the bare "&lt;Root /&gt;" text means no setting and yields null.
        /// </summary>
        private JSONArray GetPrintSetting(Context ctx, string formId)
        {
            JSONArray jsonarray = null;
            string para = this.LoadNotePrintPara(ctx, formId, ctx.UserId);
            para = StringUtils.FixedOrcalXMLString(para);
            if (!string.IsNullOrWhiteSpace(para) && para != "<Root />")
            {
                jsonarray = new JSONArray(para);
            }

            return jsonarray;
        }

        /// <summary>
        /// Converts the stored setting array into a NotePrintSettingInfo. Each element is a
        /// dictionary whose "key" entry decides how the rest of it is read; elements without "key"
        /// are skipped. A null array gives an info object whose lists stay null.
        /// </summary>
        private NotePrintSettingInfo JSONArray2SettingInfo(JSONArray jsonArray)
        {
            NotePrintSettingInfo resultSetting = new NotePrintSettingInfo();
            if (jsonArray == null)
            {
                return resultSetting;
            }

            string KeyName = "key";
            string ValName = "value";

            {
                // Each element has to be a dictionary; the typed foreach casts it and throws
                // otherwise.
                foreach (Dictionary<string, object> d in jsonArray)
                {
                    if (!d.Keys.Contains(KeyName))
                    {
                        continue;
                    }

                    // Keys are matched case-sensitively against the boxed value.
                    if ("printtype".Equals(d[KeyName]))
                    {
                        // Non-numeric values read as 0 before the enum conversion, and
                        // Enum.ToObject accepts values outside the defined members.
                        object printTypeObj = ObjectUtils.Object2Int(d[ValName], 0);
                        resultSetting.PrintType = (PrintType)Enum.ToObject(typeof(PrintType), printTypeObj);
                    }
                    else if ("isnotshowdefault".Equals(d[KeyName]))
                    {
                        object isDefaultObj = d.Keys.Contains(ValName) ? d[ValName] : null;
                        // Only the string "true", in any case, enables this flag; a missing value
                        // reads as false.
                        resultSetting.IsNotShowDefault = (ObjectUtils.Object2String(isDefaultObj).Equals("true", StringComparison.OrdinalIgnoreCase)) ? true : false;
                    }
                    else if ("advantageSetting".Equals(d[KeyName]))
                    {
                        // An advanced entry is kept only when enableadvantage is "true" and it
                        // names a template, so disabled entries are dropped here and the numbering
                        // in GetPrintOperationResult's messages counts enabled entries only.
                        if (d.ContainsKey("enableadvantage") && d["enableadvantage"].ToString().EqualsIgnoreCase("true")
                            && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(d["templateValue"]))
                        {
                            // Optional keys are copied when present; missing ones leave the
                            // AdvantageSetting defaults.
                            AdvantageSetting itemSetting = new AdvantageSetting();

                            if (d.ContainsKey("sortsqlString"))
                            {
                                itemSetting.EtySortSql = Convert.ToString(d["sortsqlString"]);
                            }

                            if (d.ContainsKey("filter"))
                            {
                                itemSetting.FilterString = Convert.ToString(d["filter"]);
                            }

                            if (d.ContainsKey("printerFID"))
                            {
                                itemSetting.Printer = Convert.ToString(d["printerFID"]);
                            }

                            if (d.ContainsKey("templateValue"))
                            {
                                itemSetting.TemplateId = Convert.ToString(d["templateValue"]);
                            }

                            if (d.ContainsKey("economizePaper"))
                            {
                                // Convert.ToBoolean throws when the stored value is not
                                // boolean-compatible.
                                itemSetting.IsEconomizePaper = Convert.ToBoolean(d["economizePaper"]);
                            }

                            if (d.ContainsKey("usePaperInfo"))
                            {
                                itemSetting.UsePaperInfo = Convert.ToBoolean(d["usePaperInfo"]);
                            }

                            // The list is created on first use, so it stays null when no advanced
                            // entry is enabled, which is how GetPrintOperationResult chooses
                            // default mode.
                            if (resultSetting.NotePrintAdvancedSetting == null)
                            {
                                resultSetting.NotePrintAdvancedSetting = new List<AdvantageSetting>();
                            }

                            resultSetting.NotePrintAdvancedSetting.Add(itemSetting);
                        }
                    }
                    else if ("notePrintParameterSetting".Equals(d[KeyName]))
                    {
                        // valueBoolean carries the two flags that are set only on a successful
                        // parse; the other flags are passed straight as out arguments, so a failed
                        // parse writes false or 0 into them.
                        bool valueBoolean = false;
                        ParameterSetting valueParam = new ParameterSetting();
                        if (d.ContainsKey("listSetPrintNumber") && bool.TryParse(d["listSetPrintNumber"].ToString(), out valueBoolean))
                        {
                            valueParam.ListSetPrintNumber = valueBoolean;
                        }
                        if (d.ContainsKey("singleBillPrint") && d["singleBillPrint"] != null)
                        {
                            bool.TryParse(d["singleBillPrint"].ToString(), out valueParam.IsSingleBillPrint);
                        }
                        if (d.ContainsKey("multTemplatePrintByBill") && d["multTemplatePrintByBill"] != null)
                        {
                            bool.TryParse(d["multTemplatePrintByBill"].ToString(), out valueParam.MultTemplatePrintByBill);
                        }
                        if (d.ContainsKey("printFirstFilter") && d["printFirstFilter"] != null)
                        {
                            bool.TryParse(d["printFirstFilter"].ToString(), out valueParam.PrintFirstFilter);
                        }
                        if (d.ContainsKey("showSelectTemplate") && bool.TryParse(d["showSelectTemplate"].ToString(), out valueBoolean))
                        {
                            valueParam.ShowSelectTemplate = valueBoolean;
                        }
                        // Page count, margins and paper size are parsed as integers, and a failed
                        // parse stores 0.
                        if (d.ContainsKey("batchPrintPageCount"))
                        {
                            int.TryParse(d["batchPrintPageCount"].ToString(), out valueParam.BatchPrintPageCount);
                        }
                        if (d.ContainsKey("marginTop"))
                        {
                            int.TryParse(d["marginTop"].ToString(), out valueParam.MarginTop);
                        }
                        if (d.ContainsKey("marginBottom"))
                        {
                            int.TryParse(d["marginBottom"].ToString(), out valueParam.MarginBottom);
                        }
                        if (d.ContainsKey("MarginLeft"))
                        {
                            int.TryParse(d["MarginLeft"].ToString(), out valueParam.MarginLeft);
                        }
                        if (d.ContainsKey("MarginRight"))
                        {
                            int.TryParse(d["MarginRight"].ToString(), out valueParam.MarginRight);
                        }
                        if (d.ContainsKey("paperOrientation"))
                        {
                            valueParam.PaperOrientation = d["paperOrientation"].ToString();
                        }
                        if (d.ContainsKey("paperType"))
                        {
                            valueParam.PaperType = d["paperType"].ToString();
                        }
                        if (d.ContainsKey("paperWidth"))
                        {
                            int.TryParse(d["paperWidth"].ToString(), out valueParam.PaperWidth);
                        }
                        if (d.ContainsKey("paperHeight"))
                        {
                            int.TryParse(d["paperHeight"].ToString(), out valueParam.PaperHeight);
                        }
                        // Only the first parameter-setting element is kept; later ones are parsed
                        // and discarded.
                        if (resultSetting.NotePrintParameterSetting == null)
                        {
                            resultSetting.NotePrintParameterSetting = valueParam;
                        }
                    }
                    else if ("key".Equals(KeyName))
                    {
                        // Every keyed element not matched above is read as a per-bill-type
                        // default: the key is the bill type id, "value" the note template id and
                        // "rptvalue" a report template id. An element whose key is blank acts as
                        // the fallback that GetTmplateIdByBillType uses for bills without their
                        // own entry.
                        BillTypeSetting billTypeSetting = new BillTypeSetting();
                        billTypeSetting.BillTypeId = Convert.ToString(d[KeyName]);

                        if (d.ContainsKey("value"))
                        {
                            billTypeSetting.NotePrintTemplateId = Convert.ToString(d[ValName]);
                        }

                        if (d.ContainsKey("rptvalue"))
                        {
                            billTypeSetting.WNReportTemplateId = Convert.ToString(d["rptvalue"]);
                        }

                        if (resultSetting.DefaultSetting == null)
                        {
                            resultSetting.DefaultSetting = new List<BillTypeSetting>();
                        }

                        resultSetting.DefaultSetting.Add(billTypeSetting);
                    }
                }
            }

            return resultSetting;
        }

        /// <summary>
        /// Produces one ValidationResult per requested bill id with the bill type, status and
        /// number read in one query; Message stays null, so these results only describe the bills.
        /// Bills not found keep empty strings, and a repeated id in BillIds maps to a single entry.
        /// </summary>
        private Dictionary<string, ValidationResult> GetDefaultValidation(Context ctx, PrintRequest printRequest)
        {
            // 获取单据类型字段、单据状态字段、单据编号字段
            var billTypeField = printRequest.BillBusinessInfo.GetBillTypeField();
            var billStatusField = printRequest.BillBusinessInfo.GetBillStatusField();
            var billNoField = printRequest.BillBusinessInfo.GetBillNoField();

            // 获取基本信息
            var printApprovedDynamic = printRequest.BillBusinessInfo;
            var form = printApprovedDynamic.GetForm();

            // 获取单据主键
            string billPkField = form.PkFieldName;

            // 根据期望的字段信息，得到基本查询信息
            DynamicObjectCollection dycResult = GetStatusBillTypeObjs(ctx, printRequest, billTypeField, billStatusField, billNoField);

            // 构建结果集合
            Dictionary<string, ValidationResult> dictResult = new Dictionary<string, ValidationResult>();

            // 依序遍历，获取信息
            foreach (var billId in printRequest.BillIds)
            {
                // Matching compares the primary key's string form with the requested id, e.g. a
                // long key 1001 matches "1001"; the null-conditional covers a form without a
                // primary key name, where the query returns null.
                var dycObj = dycResult?.FirstOrDefault(p => p[billPkField].ToString().Equals(billId));

                var billType = string.Empty;
                var docStatus = string.Empty;
                var billNo = string.Empty;
                if (dycObj != null && billTypeField != null)
                {
                    billType = GetSimplePropertyValueFormObj(dycObj, billTypeField.Key);
                }

                if (dycObj != null && billStatusField != null)
                {
                    docStatus = GetSimplePropertyValueFormObj(dycObj, billStatusField.Key);
                }

                if (dycObj != null && billNoField != null)
                {
                    billNo = GetSimplePropertyValueFormObj(dycObj, billNoField.Key);
                }

                var validRet = new ValidationResult
                {
                    BillId = billId,
                    BillTypeId = billType,
                    DocStatus = docStatus,
                    BillNo = billNo,
                    Message = null
                };
                dictResult[billId] = validRet;
            }

            return dictResult;
        }

        /// <summary>
        /// Returns the property's string value, or an empty string when the object is null, lacks
        /// the property or holds null.
        /// </summary>
        private string GetSimplePropertyValueFormObj(DynamicObject currentObj, string propertyName)
        {
            string result = string.Empty;

            if (currentObj == null)
            {
                return result;
            }

            if (currentObj.DynamicObjectType.Properties.ContainsKey(propertyName) && currentObj[propertyName] != null)
            {
                result = currentObj[propertyName].ToString();
            }

            return result;
        }

        /// <summary>
        /// Queries the primary key plus whichever of the bill type, status and number fields map to
        /// a column, limited to the requested ids by an inner join on a table-valued parameter.
        /// Returns null when the form has no primary key name.
        /// </summary>
        private DynamicObjectCollection GetStatusBillTypeObjs(Context ctx, PrintRequest printRequest, FieldElement.BillTypeField billTypeField, FieldElement.BillStatusField billStatusField, FieldElement.Field billNoField)
        {
            // 获取基本信息
            var printApprovedDynamic = printRequest.BillBusinessInfo;
            var form = printApprovedDynamic.GetForm();

            // 获取单据主键
            string billPkField = form.PkFieldName;

            if (ObjectUtils.IsNullOrEmpty(billPkField))
            {
                return null;
            }

            //　构建查询参数
            var qbuilderParam = new QueryBuilderParemeter();
            // Selecting by form id lets QueryService build the base query; optional fields are
            // added only when they have a column name.
            qbuilderParam.FormId = form.Id;
            qbuilderParam.SelectItems.Add(new SelectorItemInfo(billPkField));

            if (billTypeField != null && !ObjectUtils.IsNullOrEmpty(billTypeField.FieldName))
            {
                qbuilderParam.SelectItems.Add(new SelectorItemInfo(billTypeField.Key));
            }

            if (billStatusField != null && !ObjectUtils.IsNullOrEmpty(billStatusField.FieldName))
            {
                qbuilderParam.SelectItems.Add(new SelectorItemInfo(billStatusField.Key));
            }

            if (billNoField != null && !ObjectUtils.IsNullOrEmpty(billNoField.FieldName))
            {
                qbuilderParam.SelectItems.Add(new SelectorItemInfo(billNoField.Key));
            }

            // 构建参数
            SqlParam tmpFIdsParam = null;
            int eType = 1;
            // String keys go through a varchar table parameter and numeric keys through an integer
            // one; eType tells GetSqlWithCardinality which of the two it selects from.
            if (form.PkFieldType == EnumPkFieldType.String)
            {
                tmpFIdsParam = new SqlParam("@FID", KDDbType.udt_varchartable, printRequest.BillIds.ToArray());
                eType = 2;
            }
            else
            {
                tmpFIdsParam = new SqlParam("@FID", KDDbType.udt_inttable, printRequest.BillIds.ToArray());
                eType = 1;
            }

            // The generated SELECT over @FID becomes a derived table aliased TmpBillPk,
            // inner-joined on its FID column to the bill's primary key, so only the requested
            // bills come back.
            var sql = StringUtils.GetSqlWithCardinality(printRequest.BillIds.Count, "@FID", eType, true);
            ExtJoinTableDescription exTable = new ExtJoinTableDescription();
            exTable.FieldName = "FID";
            exTable.JoinOption = QueryBuilderParemeter.JoinOption.Inner;
            exTable.ScourceKey = billPkField;
            exTable.TableName = sql;
            exTable.TableNameAs = "TmpBillPk";

            qbuilderParam.ExtJoinTables.Add(exTable);
            qbuilderParam.SqlParams.Add(tmpFIdsParam);

            DynamicObjectCollection dycResult = new QueryService().GetDynamicObjectCollection(ctx, qbuilderParam);
            return dycResult;
        }

        /// <summary>
        /// Decides which template prints which bills. Returns null for a missing context, empty
        /// BillIds, or when neither FormId nor business info lead to metadata. With advanced
        /// settings each enabled entry is tried in order against the candidate bills; otherwise
        /// each bill is handled alone with a template from the default chain. When no item results,
        /// Success is false and the collected messages are returned.
        /// </summary>
        public PrintOperationResult GetPrintOperationResult(Context ctx, PrintRequest printRequest)
        {
            if (ctx == null || printRequest == null || printRequest.BillIds == null || printRequest.BillIds.Count < 1)
            {
                return null;
            }

            if (printRequest.FormId == null && printRequest.BillBusinessInfo == null)
            {
                return null;
            }

            if (printRequest.BillBusinessInfo == null)
            {
                // When only the form id is given, the loaded business info is written back into
                // the request, so later steps and the caller see it.
                var metadata = new MetaDataService().Load(ctx, printRequest.FormId, true) as FormMetadata;
                printRequest.BillBusinessInfo = metadata?.BusinessInfo;
            }

            if (printRequest.BillBusinessInfo == null)
            {
                return null;
            }

            // 获取打印配置
            var printParaJSON = this.GetPrintSetting(ctx, printRequest.BillBusinessInfo.GetForm().Id);

            // 将配置信息转化为对象
            NotePrintSettingInfo settingInfo = this.JSONArray2SettingInfo(printParaJSON);

            // 初始化结果
            PrintOperationResult result = new PrintOperationResult();
            // SuccessResult holds the bill facts from GetDefaultValidation and
            // CurFormTemplateIdSet the enabled templates named in the user's locale; a null set
            // becomes empty, so every template check below fails instead of throwing.
            var runtimeInfo = new PrintOperationRuntimeInfo
            {
                OnlyPrintOnceByFilter = settingInfo.PrintFirstFilter,
                SuccessResult = this.GetDefaultValidation(ctx, printRequest),
                CurFormTemplateIdSet = GetTemplatesByFormId(ctx, printRequest.BillBusinessInfo.GetForm().Id) ?? new Dictionary<string, string>(),
                ErrMessageBuilder = new StringBuilder()
            };
            if (settingInfo.NotePrintAdvancedSetting != null && settingInfo.NotePrintAdvancedSetting.Count > 0)
            {
                // All bills start as candidates; with OnlyPrintOnceByFilter, GenerateOperationItem
                // removes each setting's matches before the next setting runs.
                runtimeInfo.BillIds = printRequest.BillIds;
                for (var idx = 0; idx < settingInfo.NotePrintAdvancedSetting.Count; idx++)
                {
                    var setting = settingInfo.NotePrintAdvancedSetting[idx];
                    // An entry whose template is not in CurFormTemplateIdSet, for example one that
                    // GetTemplatesByFormId filters out as disabled, only adds a message numbered
                    // from 1.
                    if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(setting.TemplateId) || !runtimeInfo.CurFormTemplateIdSet.ContainsKey(setting.TemplateId))
                    {
                        runtimeInfo.ErrMessageBuilder.AppendLine($"套打高级设置中启用的第{idx + 1}项使用的模板无效,请调整单据相关的套打模板设置");
                        continue;
                    }
                    PrintOperationItem item = GenerateOperationItem(ctx, printRequest, runtimeInfo, setting, $"高级设置中启用的第{idx + 1}项");
                    if (item != null)
                    {
                        result.PrintItems.Add(item);
                    }
                }
            }
            else
            {
                // Default mode picks a template per bill in this order: the stored per-bill-type
                // default, the bill type's DefPrintTemplate, then the form's Note; each candidate
                // must be in CurFormTemplateIdSet or the next one is tried.
                var billTypeField = printRequest.BillBusinessInfo.GetBillTypeField();

                foreach (var kvp in runtimeInfo.SuccessResult)
                {
                    string billTypeId = kvp.Value.BillTypeId;
                    // signalCase is the bill type's entry in the field's BillTypeInfo, matched on
                    // "Id"; whether it exists tells GetTmplateIdByBillType if the type is known to
                    // the form.
                    var signalCase = (billTypeField == null || billTypeField.BillTypeInfo == null) ? null : billTypeField.BillTypeInfo.Find(p => p["Id"].ToString().Equals(billTypeId));
                    var templateId = GetTmplateIdByBillType(billTypeId, settingInfo, signalCase != null);

                    if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(templateId) || !runtimeInfo.CurFormTemplateIdSet.ContainsKey(templateId))
                    {
                        if (signalCase != null)
                        {
                            templateId = signalCase["DefPrintTemplate"] == null ? string.Empty : signalCase["DefPrintTemplate"]?.ToString();
                        }
                    }

                    if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(templateId) || !runtimeInfo.CurFormTemplateIdSet.ContainsKey(templateId))
                    {
                        // Example: no stored default, the bill type's DefPrintTemplate "T1" not
                        // visible to this user, form Note "T2" visible: the bill prints with T2.
                        templateId = printRequest.BillBusinessInfo.GetForm().Note;
                    }

                    if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(templateId) || !runtimeInfo.CurFormTemplateIdSet.ContainsKey(templateId))
                    {
                        // A bill with no usable template is skipped with a message naming its
                        // number and id, and the remaining bills go on.
                        runtimeInfo.ErrMessageBuilder.AppendLine($"编码为{kvp.Value.BillNo}({kvp.Value.BillId})依照默认参数无法匹配使用的模板,请调整单据相关的套打模板设置");
                        continue;
                    }

                    var setting = new AdvantageSetting()
                    {
                        EnableAdvantege = true,
                        TemplateId = templateId
                    };

                    // Each bill gets its own item, so N bills in default mode can give up to N
                    // items even when they share a template.
                    runtimeInfo.BillIds = new List<string> { kvp.Value.BillId };
                    PrintOperationItem item = GenerateOperationItem(ctx, printRequest, runtimeInfo, setting);
                    if (item != null)
                    {
                        result.PrintItems.Add(item);
                    }
                }
            }

            // Success depends only on whether at least one item exists; messages from skipped
            // entries are not returned once any item succeeds.
            if (result.PrintItems.Count <= 0)
            {
                result.Success = false;
                result.ErrMessage = runtimeInfo.ErrMessageBuilder.ToString();
                return result;
            }

            result.Success = true;
            return result;
        }

        /// <summary>
        /// Finds the stored default template for a bill type. An exact match is returned as is,
        /// even with an empty template id. When the type is unknown or blank, the first entry with
        /// a blank bill type and a non-blank template other than the literal "empty" is used.
        /// Example with {"BT1"→"T1", ""→"T0"}: BT1 gives T1, an unknown BT9 gives T0, a known BT2
        /// without its own entry gives empty.
        /// </summary>
        private string GetTmplateIdByBillType(string billTypeId, NotePrintSettingInfo settingInfo, bool existBillType)
        {
            if (settingInfo == null || settingInfo.DefaultSetting == null || settingInfo.DefaultSetting.Count == 0)
            {
                return string.Empty;
            }

            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(billTypeId))
            {
                foreach (var item in settingInfo.DefaultSetting)
                {
                    if (item != null && item.BillTypeId.Equals(billTypeId))
                    {
                        return item.NotePrintTemplateId ?? string.Empty;
                    }
                }
            }
            if (!existBillType || ObjectUtils.IsNullOrEmptyOrWhiteSpace(billTypeId))
            {
                foreach (var item in settingInfo.DefaultSetting)
                {
                    if (item != null && ObjectUtils.IsNullOrEmptyOrWhiteSpace(item.BillTypeId) && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(item.NotePrintTemplateId) && !item.NotePrintTemplateId.Equals("empty"))
                    {
                        return item.NotePrintTemplateId ?? string.Empty;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the ids of billIds that match filterString, in their original order; a blank
        /// filter returns the same list instance, and no match returns null rather than an empty
        /// list.
        /// </summary>
        private List<string> ValidateByFilter(Context ctx, BusinessInfo billBusinessInfo, List<string> billIds, string filterString)
        {
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(filterString))
            {
                return billIds;
            }

            var printApprovedDynamic = billBusinessInfo;
            var form = printApprovedDynamic.GetForm();

            string billPkField = form.PkFieldName;

            //　构建查询参数
            var qbuilderParam = new QueryBuilderParemeter();
            qbuilderParam.FormId = form.Id;
            qbuilderParam.SelectItems.Add(new SelectorItemInfo(billPkField));
            qbuilderParam.FilterClauseWihtKey = filterString;

            // The ids are joined into one comma string for GetPrintDataByTemporaryTable, which
            // splits them again and picks the inline, table-parameter or temp-table path by count.
            DynamicObjectCollection dycResult = new PrintService().GetPrintDataByTemporaryTable(ctx, qbuilderParam, string.Join(",", billIds.ToArray()), billPkField, form.PkFieldType);
            if (dycResult == null || dycResult.Count <= 0)
            {
                return null;
            }
            // ToLookup followed by First keeps one row per key, so repeated rows for a bill do not
            // make the dictionary throw.
            Dictionary<string, DynamicObject> dctObjs = dycResult.ToLookup(p => p[billPkField].ToString()).ToDictionary(p => p.Key, p => p.First());
            List<string> result = new List<string>();
            for (int idx = 0; idx < billIds.Count; idx++)
            {
                if (dctObjs.ContainsKey(billIds[idx]))
                {
                    result.Add(billIds[idx]);
                }
            }
            return result;
        }

        /// <summary>
        /// Builds one print item for a template: filters the candidate bills and, for anything
        /// other than View, drops bills whose print count is used up, counting items already
        /// assigned earlier in this call. The description only appears in the no-match message.
        /// </summary>
        private PrintOperationItem GenerateOperationItem(Context ctx, PrintRequest printRequest, PrintOperationRuntimeInfo runtimeInfo, AdvantageSetting setting, string description = null)
        {
            var filterBill = ValidateByFilter(ctx, printRequest.BillBusinessInfo, runtimeInfo.BillIds, setting.FilterString);
            // Removal happens before the empty check; when filterBill is the same list as BillIds
            // (blank filter), Where builds a new list, and later settings then see no bills.
            if (runtimeInfo.OnlyPrintOnceByFilter && filterBill != null && filterBill.Count > 0)
            {
                runtimeInfo.BillIds = runtimeInfo.BillIds.Where(x => !filterBill.Contains(x)).ToList();
            }

            // No matching bill gives a message naming the setting; in default mode description is
            // null and the text reads without it.
            if (filterBill == null || filterBill.Count <= 0)
            {
                runtimeInfo.ErrMessageBuilder.AppendLine($"没有单据满足{description}的过滤条件");
                return null;
            }

            if (printRequest.PrintOperation != PrintOperation.View)
            {
                var controlVaifiedBill = new List<string>();
                foreach (var billId in filterBill)
                {
                    if (runtimeInfo.SuccessResult != null)
                    {
                        if (!runtimeInfo.SuccessResult.ContainsKey(billId))
                        {
                            continue;
                        }

                        var ret = runtimeInfo.SuccessResult[billId];
                        // A bill is kept while MaxPrintCount - PrintedCount - items already given
                        // to it in this call stays above zero, and each kept bill raises its local
                        // count. Example: max 3 and printed 2: the first item keeps the bill
                        // (3-2-0=1), a second item drops it (3-2-1=0). Bills missing from
                        // SuccessResult are skipped.
                        if (ret.IsControlPrintCount)
                        {
                            int localRuntimePrint = runtimeInfo.RuntimePrintCnt.ContainsKey(billId) ? runtimeInfo.RuntimePrintCnt[billId] : 0;
                            if (ret.MaxPrintCount - ret.PrintedCount - localRuntimePrint <= 0)
                            {
                                continue;
                            }

                            runtimeInfo.RuntimePrintCnt[billId] = localRuntimePrint + 1;
                        }
                    }
                    controlVaifiedBill.Add(billId);
                }
                filterBill = controlVaifiedBill;
            }
            // The name falls back to the template id when that id is not in the visible set.
            var curTemplateName = runtimeInfo.CurFormTemplateIdSet.ContainsKey(setting.TemplateId) ? runtimeInfo.CurFormTemplateIdSet[setting.TemplateId] : setting.TemplateId;
            var resultItem = new PrintOperationItem()
            {
                BillIds = filterBill,
                TemplateId = setting.TemplateId,
                TemplateName = curTemplateName
            };
            return resultItem;
        }

        /// <summary>
        /// Template id to name map built with the same query and locale rule as the permission
        /// report.
        /// </summary>
        internal Dictionary<string, string> GetAllNoteTemplateObj(Context ctx, string formId)
        {
            return new NoteTemplatePermissionService(ctx, formId, this).GetAllTemplate();
        }

        /// <summary>
        /// 套打转PDF
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <param name="param">转换参数</param>
        /// <returns>转换结果信息</returns>
        public ResultInfo<List<JSONObject>> GenerateNotePrintPage(Context ctx, PageGenerateParam param)
        {
            // Failures come back as results carrying a message rather than as exceptions.
            if (ctx == null)
            {
                return new ResultInfo<List<JSONObject>>("Context is Null", null, false);
            }

            if (param == null)
            {
                return new ResultInfo<List<JSONObject>>("PageGenerateParam is Null", null, false);
            }

            NotePrintRepository repository = new NotePrintRepository(ctx);
            var generateResult = repository.GetPrintPageXaml(param);
            return generateResult;
        }

        /// <summary>
        /// Cache key for GetXamlTransformConfig and the shape of the session temp table used for
        /// attachment lookup; _printAttachmentFields lists the same five columns, in the same
        /// order, as the DataTable in InsertAttachmentTempTable.
        /// </summary>
        const string _xamlTransformConfigCacheKey = "XamlTransformConfig";
        const string _printAttachmentFields = @"(FBILLTYPE NVARCHAR(50),FINTERID NVARCHAR(50),FENTRYKEY NVARCHAR(50),FENTRYINTERID NVARCHAR(50),FFILTERMODE INT)";
        /// <summary>
        /// Base name for the session temp table; CreateSessionTemplateTable returns the actual name
        /// used.
        /// </summary>
        const string _printAttachmentTempTableName = @"TM_BOS_PRINTATTACHMEN";
        const string _printAttachmentTempIndex = @"IDX_TM_BOS_PRINTATTACH_QR";
        /// <summary>
        /// 获取转换配置
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <returns>转换配置</returns>
        public DynamicObjectCollection GetXamlTransformConfig(Context ctx)
        {
            // Reads the transform config from a cache scoped to this type's full name and the
            // database id, and a failed cache read counts as a miss. On a miss the repository
            // result is stored back, so later calls for the same database skip the query.
            DynamicObjectCollection result = null;

            // 先从缓存中获取
            var threadCacheManager = KCacheManagerFactory.Instance.GetCacheManager(this.GetType().FullName, ctx.DBId);
            if (threadCacheManager != null)
            {
                try
                {
                    result = threadCacheManager.Get(_xamlTransformConfigCacheKey) as DynamicObjectCollection;
                }
                catch
                {
                    result = null;
                }
            }
            if (result != null)
            {
                return result;
            }

            // 缓存中无该值再从数据库中获取
            XamlTransformRepository repository = new XamlTransformRepository(ctx);
            result = repository.GetXamlTransformConfig();
            if (threadCacheManager != null)
            {
                threadCacheManager.Put(_xamlTransformConfigCacheKey, result);
            }

            return result;
        }

        /// <summary>
        /// 打印附件查询
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <param name="info">业务元数据</param>
        /// <param name="attachementKeys">附件查询关键字</param>
        /// <param name="queryParam">基本查询参数</param>
        /// <returns>查询结果</returns>
        public DynamicObjectCollection LoadAttachment(Context ctx, BusinessInfo info, List<AttachmentKey> attachementKeys, QueryBuilderParemeter queryParam)
        {
            // With one key the attachment filter is merged into queryParam and queried directly.
            // With several keys the attachment ids are collected first, through a session temp
            // table above 10 keys or one UNION ALL query otherwise, and then loaded by the
            // BOS_Attachment primary key. queryParam is changed on both paths. Returns null when
            // no ids are found.
            if (queryParam == null || info == null || attachementKeys == null || attachementKeys.Count == 0)
            {
                return null;
            }

            DynamicObjectCollection dycResult = null;
            if (attachementKeys.Count == 1)
            {
                // GetAttachmentListFilter supplies the filter for the single key, which is ANDed
                // with any filter already present.
                var filterWithKey = new BusinessDataService().GetAttachmentListFilter(ctx, attachementKeys[0], info);

                queryParam.FilterClauseWihtKey = StringUtils.JoinFilterString(queryParam.FilterClauseWihtKey, filterWithKey, "AND");
                dycResult = new QueryService().GetMemberwiseDynamicObject(ctx, queryParam);
            }
            else
            {
                // 获取元数据(附件)
                var attachmentMetaData = new MetaDataService().Load(ctx, "BOS_Attachment", true) as FormMetadata;
                if (attachmentMetaData == null || attachmentMetaData.BusinessInfo == null)
                {
                    return null;
                }

                FormElement.Form attachmentMetadataForm = attachmentMetaData.BusinessInfo.GetForm();
                string[] pkids = null;

                if (attachementKeys.Count() > 10)
                {
                    pkids = this.GetAttachmentPkIdsByTempTable(ctx, info, attachementKeys);
                }
                else
                {
                    pkids = this.GetAttachmentPkIds(ctx, info, attachementKeys);
                }

                if (!ListUtils.IsEmpty(pkids))
                {
                    // Attachment rows are then read by primary key through GetPrintData, which
                    // picks a path by the number of ids.
                    dycResult = this.GetPrintData(ctx, queryParam, pkids, attachmentMetadataForm.PkFieldName, attachmentMetadataForm.PkFieldType);
                }
            }

            return dycResult;
        }

        private string AttachmentSearchDirectly(AttachmentKey attachment, List<SqlParam> sqlParams, int idx)
        {
            string fieldBillType = $"@FBILLTYPE{idx}";
            string fieldInterId = $"@FINTERID{idx}";
            string fieldEntryKey = $"@FENTRYKEY{idx}";
            string fieldEntryInterId = $"@EntryInterID{idx}";
            sqlParams.Add(new SqlParam(fieldBillType, KDDbType.AnsiString, attachment.BillType));
            sqlParams.Add(new SqlParam(fieldInterId, KDDbType.AnsiString, attachment.BillInterID));
            sqlParams.Add(new SqlParam(fieldEntryKey, KDDbType.AnsiString, attachment.EntryKey));
            sqlParams.Add(new SqlParam(fieldEntryInterId, KDDbType.AnsiString, attachment.EntryInterID));
            return $"SELECT FID FROM T_BAS_ATTACHMENT WHERE FBILLTYPE = {fieldBillType} AND FINTERID = {fieldInterId} AND FENTRYKEY = {fieldEntryKey} AND FENTRYINTERID = {fieldEntryInterId}";
        }

        /// <summary>
        /// For base-data forms, finds head-level attachments stored on another row of the same head
        /// table: M2 is the requested row and M the row whose key equals M2's master id, counted
        /// only when M's create org equals its use org. Entry key ' ' and entry id '-1' limit it to
        /// head attachments. Returns empty, adding no parameters, when the form has no head entity
        /// or lacks either org field.
        /// </summary>
        private string AttachmentSerchBillHeadByMasterId(AttachmentKey attachment, BusinessInfo info, List<SqlParam> sqlParams, int idx)
        {
            FormElement.Form form = info.GetForm();
            var headEntity = info.Entrys.FirstOrDefault(x => x is HeadEntity) as HeadEntity;
            if (headEntity == null)
            {
                return string.Empty;
            }

            Field createOrgField = info.GetField(form.CreateOrgFieldKey);
            Field useOrgField = info.GetField(form.UseOrgFieldKey);
            if (createOrgField == null || useOrgField == null)
            {
                return string.Empty;
            }

            string interIdFieldName = info.GetForm().PkFieldName;
            // The master id column links each row to the row whose primary key it holds.
            string masterIdFieldName = info.GetForm().MasterPKFieldName;

            // The id parameter type follows the primary key type: integer keys bind as Int64,
            // anything else as AnsiString.
            KDDbType typInterId = KDDbType.AnsiString;
            if (info.GetForm().PkFieldType == EnumPkFieldType.Int32 || info.GetForm().PkFieldType == EnumPkFieldType.Int64)
            {
                typInterId = KDDbType.Int64;
            }

            string fieldInterId = $"@FINTERID{idx}";
            string fieldBillType = $"@FBILLTYPE{idx}";
            sqlParams.Add(new SqlParam(fieldInterId, typInterId, attachment.BillInterID));
            // The bill type parameter is the form id, not the key's BillType.
            sqlParams.Add(new SqlParam(fieldBillType, KDDbType.AnsiString, form.Id));

            return $@"SELECT A.FID FROM {headEntity.TableName} M 
INNER JOIN {headEntity.TableName} M2 ON M2.{masterIdFieldName} = M.{interIdFieldName}
LEFT JOIN T_BAS_ATTACHMENT A ON A.FINTERID = M.{interIdFieldName}
WHERE M2.{interIdFieldName} = {fieldInterId} AND M.{createOrgField.FieldName} = M.{useOrgField.FieldName} AND A.FBILLTYPE = {fieldBillType} AND FENTRYKEY = ' ' AND FENTRYINTERID = '-1'";
        }

        /// <summary>
        /// Builds one UNION ALL query from the keys and returns the distinct attachment ids, or
        /// null when no SELECT was produced, i.e. all keys were null or, on base-data forms, no key
        /// had Entry filter mode.
        /// </summary>
        private string[] GetAttachmentPkIds(Context ctx, BusinessInfo info, List<AttachmentKey> attachmentKeys)
        {
            FormElement.Form form = info.GetForm();

            StringBuilder sbSql = new StringBuilder();
            bool requireJoinStr = false;
            string unionStr = "UNION ALL";
            List<SqlParam> sqlParams = new List<SqlParam>();
            int idx = 0;
            if (!form.IsBaseDataTypeControl)
            {
                // Plain forms: one direct SELECT per non-null key.
                foreach(var attachment in attachmentKeys)
                {
                    if(attachment == null)
                    {
                        continue;
                    }

                    if(requireJoinStr)
                    {
                        sbSql.AppendLine(unionStr);
                    }

                    sbSql.AppendLine(AttachmentSearchDirectly(attachment, sqlParams, idx));
                    idx++;
                    requireJoinStr = true;
                }
            }
            else
            {
                // Base-data forms: only Entry-mode keys contribute, each with a direct SELECT plus
                // the master-id SELECT when that one is available; idx advances twice per key so
                // their parameters never share a name.
                foreach(var attachment in attachmentKeys)
                {
                    if(attachment == null)
                    {
                        continue;
                    }

                    if(attachment.FilterMode == AttachFilterMode.Entry)
                    {
                        if(requireJoinStr)
                        {
                            sbSql.AppendLine(unionStr);
                        }

                        sbSql.AppendLine(AttachmentSearchDirectly(attachment, sqlParams, idx));
                        idx++;
                        var billHeadSql = AttachmentSerchBillHeadByMasterId(attachment, info, sqlParams, idx);
                        idx++;
                        if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(billHeadSql))
                        {
                            sbSql.AppendLine(unionStr);
                            sbSql.AppendLine(billHeadSql);
                        }
                        requireJoinStr = true;
                    }
                }
            }

            if(sbSql.Length <= 0)
            {
                return null;
            }

            // The HashSet drops ids reached through more than one branch.
            var attachementPkIds = new HashSet<string>();
            using (var dr = DBUtils.ExecuteReader(ctx, sbSql.ToString(), sqlParams))
            {
                while (dr.Read())
                {
                    attachementPkIds.Add(dr.GetValue<string>(0, x => ObjectUtils.Object2String(x)));
                }
            }

            return attachementPkIds.ToArray();
        }

        /// <summary>
        /// Chooses the temp-table query by form kind, mirroring the two branches of
        /// GetAttachmentPkIds.
        /// </summary>
        private string[] GetAttachmentPkIdsByTempTable(Context ctx, BusinessInfo info, List<AttachmentKey> attachmentKeys)
        {
            FormElement.Form form = info.GetForm();

            if (!form.IsBaseDataTypeControl)
            {
                return GetBillAttachmentPkIds(ctx, attachmentKeys);
            }

            return GetBaseDataTypeControlAttachmentPkIds(ctx, info, attachmentKeys);
        }

        /// <summary>
        /// Bulk-loads the keys into a session temp table and joins it to T_BAS_ATTACHMENT on all
        /// four key columns. The transaction and session scope keep the session table usable across
        /// the insert, the query and the drop, and the table is dropped in finally even when the
        /// query fails. Returns distinct ids, or null when none match.
        /// </summary>
        private string[] GetBillAttachmentPkIds(Context ctx, List<AttachmentKey> attachmentKeys)
        {
            string[] attachementPkIds = null;

            // 构建临时表脚本，并插入数据（这里需要使用事物将临时表可操作范围扩置到当前事物内）
            using (var ts = new KDTransactionScope(TransactionScopeOption.Required))
            using (new SessionScope())
            {
                string tempTableName = this.CreateAttachmentTempTable(ctx);
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(tempTableName))
                {
                    // Returning here leaves the transaction scope without Complete, so it does not
                    // commit.
                    return null;
                }

                // 插入临时表
                try
                {
                    this.InsertAttachmentTempTable(ctx, attachmentKeys, tempTableName);

                    // 附件 == attachment，附件临时表 == tempTableName
                    string searchAttachmentSql = $@"SELECT  A.FID FROM T_BAS_ATTACHMENT A  INNER JOIN {tempTableName} B ON A.FBILLTYPE=B.FBILLTYPE AND A.FINTERID=B.FINTERID AND A.FENTRYKEY=B.FENTRYKEY AND A.FENTRYINTERID=B.FENTRYINTERID";

                    DynamicObjectCollection attachmentIds = DBUtils.ExecuteDynamicObject(ctx, searchAttachmentSql);
                    if (!ListUtils.IsEmpty(attachmentIds))
                    {
                        // Distinct removes ids matched by more than one key row.
                        attachementPkIds = attachmentIds.Select(p => Convert.ToString(p["FID"])).Distinct().ToArray();
                    }
                }
                finally
                {
                    // 删除临时表
                    DBUtils.DropSessionTemplateTable(ctx, tempTableName);
                }

                ts.Complete();
            }

            // 返回
            return attachementPkIds;
        }

        /// <summary>
        /// Creates the session temp table with the fixed column list plus an index on the four join
        /// columns, and returns the generated table name.
        /// </summary>
        private string CreateAttachmentTempTable(Context ctx)
        {
            // 添加临时表
            var tableName = DBUtils.CreateSessionTemplateTable(ctx, _printAttachmentTempTableName, _printAttachmentFields);
            DBUtils.CreateSessionTemplateTableIndex(ctx, string.Format("CREATE INDEX {0} ON {1} (FBILLTYPE,FINTERID,FENTRYKEY,FENTRYINTERID) ", _printAttachmentTempIndex, tableName));
            return tableName;
        }

        /// <summary>
        /// Column order and types mirror _printAttachmentFields, and FilterMode is stored as its
        /// integer value; rows are loaded between BeginLoadData and EndLoadData and then
        /// bulk-inserted.
        /// </summary>
        private void InsertAttachmentTempTable(Context ctx, List<AttachmentKey> attachmentKeys, string tableName)
        {
            DataTable dt = new DataTable();
            dt.TableName = tableName;
            var col = dt.Columns.Add("FBILLTYPE");
            col.DataType = typeof(string);

            col = dt.Columns.Add("FINTERID");
            col.DataType = typeof(string);

            col = dt.Columns.Add("FENTRYKEY");
            col.DataType = typeof(string);

            col = dt.Columns.Add("FENTRYINTERID");
            col.DataType = typeof(string);

            col = dt.Columns.Add("FFILTERMODE");
            col.DataType = typeof(int);

            dt.BeginLoadData();

            if (!ListUtils.IsEmpty(attachmentKeys))
            {
                foreach (var item in attachmentKeys)
                {
                    object[] args = new object[] { item.BillType, item.BillInterID, item.EntryKey, item.EntryInterID, (int)item.FilterMode };
                    dt.LoadDataRow(args, true);
                }
            }

            dt.EndLoadData();

            DBUtils.BulkInserts(ctx, dt);
        }

        /// <summary>
        /// Same temp-table flow as GetBillAttachmentPkIds, but only rows stored with filter mode 0
        /// are matched directly, and head attachments from GetMasterAttachmentSQL are added with
        /// UNION, which also removes duplicates.
        /// </summary>
        private string[] GetBaseDataTypeControlAttachmentPkIds(Context ctx, BusinessInfo info, List<AttachmentKey> attachmentKeys)
        {
            string[] attachementPkIds = null;

            // 构建临时表脚本，并插入数据（这里需要使用事物将临时表可操作范围扩置到当前事物内）
            using (var ts = new KDTransactionScope(TransactionScopeOption.Required))
            using (new SessionScope())
            {
                string tempTableName = this.CreateAttachmentTempTable(ctx);
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(tempTableName))
                {
                    return null;
                }

                // 插入临时表
                try
                {
                    this.InsertAttachmentTempTable(ctx, attachmentKeys, tempTableName);

                    // 附件 == attachment，附件临时表 == tempTableName
                    StringBuilder sbSql = new StringBuilder();
                    // Rows with filter mode 0 are matched on all four columns, as in the
                    // plain-form query.
                    sbSql.AppendLine($@"SELECT  A.FID FROM T_BAS_ATTACHMENT A  INNER JOIN {tempTableName} B ON A.FBILLTYPE=B.FBILLTYPE AND A.FINTERID=B.FINTERID AND A.FENTRYKEY=B.FENTRYKEY AND A.FENTRYINTERID=B.FENTRYINTERID
                                                   WHERE B.FFILTERMODE = 0");

                    // 表头附件（基础资料形态数据特有）
                    var sqlMasterAttachment = this.GetMasterAttachmentSQL(info, tempTableName);
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(sqlMasterAttachment))
                    {
                        sbSql.AppendLine(" UNION ");
                        sbSql.AppendLine(sqlMasterAttachment);
                    }

                    // 获取结果
                    DynamicObjectCollection attachmentIds = DBUtils.ExecuteDynamicObject(ctx, sbSql.ToString());
                    if (!ListUtils.IsEmpty(attachmentIds))
                    {
                        attachementPkIds = attachmentIds.Select(p => Convert.ToString(p["FID"])).Distinct().ToArray();
                    }
                }
                finally
                {
                    // 删除临时表
                    DBUtils.DropSessionTemplateTable(ctx, tempTableName);
                }

                ts.Complete();
            }

            // 返回
            return attachementPkIds;
        }

        /// <summary>
        /// Temp-table form of AttachmentSerchBillHeadByMasterId: each key row supplies the
        /// requested id and bill type, and the same org and head-attachment conditions apply.
        /// </summary>
        private string GetMasterAttachmentSQL(BusinessInfo info, string tableName)
        {
            FormElement.Form form = info.GetForm();
            var headEntity = info.Entrys.FirstOrDefault(x => x is HeadEntity) as HeadEntity;
            if (headEntity == null)
            {
                return string.Empty;
            }

            Field createOrgField = info.GetField(form.CreateOrgFieldKey);
            Field useOrgField = info.GetField(form.UseOrgFieldKey);
            if (createOrgField == null || useOrgField == null)
            {
                return string.Empty;
            }

            string interIdFieldName = info.GetForm().PkFieldName;
            string masterIdFieldName = info.GetForm().MasterPKFieldName;

            string strResult = $@"SELECT A.FID FROM {headEntity.TableName} M 
                                       INNER JOIN {headEntity.TableName} M2 ON M2.{masterIdFieldName} = M.{interIdFieldName}
                                       LEFT JOIN T_BAS_ATTACHMENT A ON A.FINTERID = M.{interIdFieldName}
                                       INNER JOIN {tableName} T ON M2.{interIdFieldName} = T.FINTERID AND A.FBILLTYPE= T.FBILLTYPE
                                       WHERE T.FFILTERMODE = 0 AND M.{createOrgField.FieldName} = M.{useOrgField.FieldName}  AND A.FENTRYKEY = ' ' AND A.FENTRYINTERID = '-1'";
            return strResult;
        }

        /// <summary>
        /// 获取当前单据打印基础对象设置
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <param name="formId">单据标识</param>
        /// <param name="metadata">打印控制单据元数据信息</param>
        /// <returns>打印控制相关配置信息</returns>
        private DynamicObject GetPrintTemplateSettingBase(Context ctx, string formId, out FormMetadata metadata)
        {
            // metadata is cleared first so it is null on every early return; callers pass it on to
            // the Inner methods, which treat null as no control.
            metadata = null;
            if (ctx == null || ObjectUtils.IsNullOrEmptyOrWhiteSpace(formId))
            {
                return null;
            }

            // 获取配置单据主键
            object object_id = null;
            // Only the first T_BOS_TemplateSetting row for the form is used.
            var filterStr = string.Format("SELECT FID FROM {0} WHERE FOBJECTID = @FOBJECTID", "T_BOS_TemplateSetting");
            var param = new SqlParam("@FOBJECTID", KDDbType.AnsiString, formId);
            using (IDataReader dataReader = DBUtils.ExecuteReader(ctx, filterStr, param))
            {
                if (dataReader.Read())
                {
                    object_id = dataReader["FID"];
                }
            }
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(object_id))
            {
                return null;
            }

            // 获取打印控制配置
            metadata = new MetaDataService().Load(ctx, "BOS_TemplateSetting", true) as FormMetadata;
            if (metadata == null)
            {
                return null;
            }

            // The setting object is loaded from cache with the BOS_TemplateSetting dynamic type,
            // so the entity and field keys read later come from that metadata.
            DynamicObject[] dynamicObjs = new ViewService().LoadFromCache(ctx, new object[] { object_id }, metadata.BusinessInfo.GetDynamicObjectType());
            if (dynamicObjs == null || dynamicObjs.Length <= 0)
            {
                return null;
            }

            var dyObj = dynamicObjs[0];
            return dyObj;
        }

        /// <summary>
        /// 获取当前用户下打印模板权限配置
        /// </summary>
        /// <param name="formId">单据标识</param>
        /// <param name="ctx">用户上下文</param>
        /// <returns>打印模板权限配置</returns>
        public PrintTemplateSetting GetPrintTemplateSetting(Context ctx, string formId, long userId)
        {
            // Note-template permissions for one user: the shared setting lookup followed by the
            // note branch.
            FormMetadata metadata = null;
            var dyObj = this.GetPrintTemplateSettingBase(ctx, formId, out metadata);

            // 根据配置去获取未解析的值
            return this.GetNotePrintTemplateSettingInner(ctx, metadata, dyObj, userId);
        }

        private PrintTemplateSetting GetNotePrintTemplateSettingInner(Context ctx, FormMetadata permissionMetaData, DynamicObject permissionObj, long userId)
        {
            // Without a setting record or metadata, or when FNoteControl is off, the result is
            // PrintTemplateSetting(false, null).
            if (permissionObj == null || permissionMetaData == null)
            {
                return new PrintTemplateSetting(false, null);
            }

            // 检测控制开关
            Field noteControl = permissionMetaData.BusinessInfo.GetField("FNoteControl");
            // The switch is read through the field's DynamicProperty; a missing or non-boolean
            // value counts as off.
            if (!ObjectUtils.Object2Bool(noteControl.DynamicProperty.GetValue(permissionObj), false))
            {
                return new PrintTemplateSetting(false, null);
            }

            // Otherwise the value-type rows that apply to the user decide which note templates are
            // enabled.
            var result = GetPermissionTemplateIds(ctx, permissionMetaData.BusinessInfo, permissionObj, userId, GetNotePermissionTemplateAct(permissionMetaData.BusinessInfo));

            return result;
        }

        /// <summary>
        /// Returns a callback that adds, from one value-type row, the ids of its
        /// FSubEntityNoteTemplate rows whose FEnable is true; the entity and fields are resolved
        /// once here and reused for every row.
        /// </summary>
        private Action<HashSet<string>, DynamicObject> GetNotePermissionTemplateAct(BusinessInfo permissionBusinessInfo)
        {
            var noteTemplateEntity = permissionBusinessInfo.GetEntity("FSubEntityNoteTemplate");
            var templateField = permissionBusinessInfo.GetField("FTemplateId");
            var enableField = permissionBusinessInfo.GetField("FEnable");

            return (result, valueTypeObj) =>
            {
                DynamicObjectCollection noteTemplate = noteTemplateEntity.DynamicProperty.GetValue(valueTypeObj) as DynamicObjectCollection;
                if (noteTemplate == null)
                {
                    return;
                }

                foreach (var templateObj in noteTemplate)
                {
                    var enable = ObjectUtils.Object2Bool(enableField.DynamicProperty.GetValue(templateObj), false);
                    if (enable)
                    {
                        // 获取模板编码
                        var templateId = ObjectUtils.Object2String(templateField.DynamicProperty.GetValue(templateObj));
                        result.Add(templateId);
                    }
                }
            };
        }

        /// <summary>
        /// Collects the user's role and organization ids, then walks the FEntityValueType rows:
        /// type 1 applies when FValuePk equals the user id, 2 when it is one of the user's
        /// organizations, 3 when it is one of the user's roles, and any other type always applies.
        /// Every applying row adds its enabled templates, so the result is their union; achieved
        /// tells whether any row applied. A setting without value rows gives (false, empty set).
        /// </summary>
        private PrintTemplateSetting GetPermissionTemplateIds(Context ctx, BusinessInfo permissionBusinessInfo, DynamicObject permissionObj, long userId, Action<HashSet<string>, DynamicObject> templateObjAct)
        {
            HashSet<string> result = new HashSet<string>();
            // Role and organization lists come from IPermissionService, and null entries are
            // ignored.
            var permissionSvr = ServiceHelper.GetService<IPermissionService>();
            List<Role> roleList = permissionSvr.GetUserRoles(ctx, userId);
            HashSet<long> roleIdSet = new HashSet<long>();
            roleList.ForEach(x =>
            {
                if (x != null)
                {
                    roleIdSet.Add(x.Id);
                }
            });
            List<Organization> orgList = permissionSvr.GetUserOrg(ctx, userId);
            HashSet<long> orgIdSet = new HashSet<long>();
            orgList.ForEach(x =>
            {
                if (x != null)
                {
                    orgIdSet.Add(x.Id);
                }
            });

            var valueTypesEntity = permissionBusinessInfo.GetEntity("FEntityValueType");

            DynamicObjectCollection valueTypes = valueTypesEntity.DynamicProperty.GetValue(permissionObj) as DynamicObjectCollection;
            if (valueTypes == null)
            {
                return new PrintTemplateSetting(false, result);
            }

            var valueTypeField = permissionBusinessInfo.GetField("FValueType");
            var valuePkField = permissionBusinessInfo.GetField("FValuePk");

            bool achieved = false;

            foreach (var valueTypeObj in valueTypes)
            {
                // Both values are read with Object2Int and default to 0 when missing.
                var typeVal = ObjectUtils.Object2Int(valueTypeField.DynamicProperty.GetValue(valueTypeObj), 0);
                var pkVal = ObjectUtils.Object2Int(valuePkField.DynamicProperty.GetValue(valueTypeObj), 0);

                // continue inside a case skips to the next row of the foreach, so non-matching
                // rows add nothing.
                switch (typeVal)
                {
                    case 2:
                        {
                            if (!orgIdSet.Contains(pkVal))
                            {
                                continue;
                            }

                            break;
                        }
                    case 3:
                        {
                            if (!roleIdSet.Contains(pkVal))
                            {
                                continue;
                            }

                            break;
                        }
                    case 1:
                        {
                            if (userId != pkVal)
                            {
                                continue;
                            }

                            break;
                        }
                }

                // Reaching here means the row applies to this user.
                achieved = true;
                templateObjAct(result, valueTypeObj);
            }

            return new PrintTemplateSetting(achieved, result);
        }

        /// <summary>
        /// Excel counterpart of GetPrintTemplateSetting.
        /// </summary>
        public PrintTemplateSetting GetExcelPrintTemplateSetting(Context ctx, string formId, long userId)
        {
            FormMetadata metadata = null;
            var dyObj = this.GetPrintTemplateSettingBase(ctx, formId, out metadata);

            // 根据配置去获取未解析的值
            return this.GetExcelPrintTemplateSettingInner(ctx, metadata, dyObj, userId);
        }

        /// <summary>
        /// Same flow as the note version, switched by FExcelControl and reading
        /// FSubEntityExcelTemplate rows.
        /// </summary>
        private PrintTemplateSetting GetExcelPrintTemplateSettingInner(Context ctx, FormMetadata permissionMetaData, DynamicObject permissionObj, long userId)
        {
            if (permissionObj == null || permissionMetaData == null)
            {
                return new PrintTemplateSetting(false, null);
            }

            // 检测控制开关
            Field noteControl = permissionMetaData.BusinessInfo.GetField("FExcelControl");
            if (!ObjectUtils.Object2Bool(noteControl.DynamicProperty.GetValue(permissionObj), false))
            {
                return new PrintTemplateSetting(false, null);
            }

            var result = GetPermissionTemplateIds(ctx, permissionMetaData.BusinessInfo, permissionObj, userId, GetExcelPermissionTemplateAct(permissionMetaData.BusinessInfo));

            return result;
        }

        /// <summary>
        /// FExcelTemplateId and FExcelEnable play the roles that FTemplateId and FEnable play for
        /// note templates.
        /// </summary>
        private Action<HashSet<string>, DynamicObject> GetExcelPermissionTemplateAct(BusinessInfo permissionBusinessInfo)
        {
            var noteTemplateEntity = permissionBusinessInfo.GetEntity("FSubEntityExcelTemplate");
            var templateField = permissionBusinessInfo.GetField("FExcelTemplateId");
            var enableField = permissionBusinessInfo.GetField("FExcelEnable");

            return (result, valueTypeObj) =>
            {
                DynamicObjectCollection noteTemplate = noteTemplateEntity.DynamicProperty.GetValue(valueTypeObj) as DynamicObjectCollection;
                if (noteTemplate == null)
                {
                    return;
                }

                foreach (var templateObj in noteTemplate)
                {
                    var enable = ObjectUtils.Object2Bool(enableField.DynamicProperty.GetValue(templateObj), false);
                    if (enable)
                    {
                        // 获取模板编码
                        var templateId = ObjectUtils.Object2String(templateField.DynamicProperty.GetValue(templateObj));
                        result.Add(templateId);
                    }
                }
            };
        }

        /// <summary>
        /// 根据打印依据当前用户权限进行过滤
        /// </summary>
        public DynamicObjectCollection GetPermissionRptResult(Context ctx, string formId, PrintType printType)
        {
            // A blank form id returns null, as do LocalCtrl and any other print type; only Excel
            // and note types build a report.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(formId))
            {
                return null;
            }

            switch (printType)
            {
                case PrintType.FileExcel:
                    return new ExcelTemplatePermissionService(ctx, formId, this).GetPermissionRptResult();
                case PrintType.Note:
                    return new NoteTemplatePermissionService(ctx, formId, this).GetPermissionRptResult();
                case PrintType.LocalCtrl:
                default:
                    return null;
            }
        }

        /// <summary>
        /// 获取套打服务权限
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public PrintLic GetPrintLicense(Context ctx)
        {
            // License type is public cloud first; otherwise demo edition, then an official license
            // split by subscription policy, and anything else is non-high-end non-subscription.
            var result = new PrintLic();

            // 该模式为公有云
            bool isPublicCloud = ServiceFactory.GetService<IDCNewService>(ctx).IsPublicCloud();
            if (isPublicCloud)
            {
                result.LicType = PrintLicType.PublicCloud;
            }
            else
            {
                var containner = ProductModelContainerFactory.TryGetCurrent(ctx);
                var productModel = containner.KDProduct;
                if (productModel.BOS.IsDemoVersion)
                {
                    result.LicType = PrintLicType.DemoEdition;
                }
                else if (containner.KDProduct.BOS.IsOfficialLic)
                {
                    result.LicType = productModel.IsSubscriptionRegControlPolicy ? PrintLicType.HighEndSubscription : PrintLicType.HighEndNonSubscription;
                }
                else
                {
                    result.LicType = PrintLicType.NonHighEndNonSubscription;
                }
            }

            return result;
        }

        #endregion

        #region 新套打

        #region 检查与更新

        /// <summary>
        /// 单据可打印性批量检查（接口）
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <param name="info">业务元数据</param>
        /// <param name="validateInfoList">待验证单据信息</param>
        /// <returns>验证结果</returns>
        public List<ValidationResult> BatchValidatePrintControl(Context ctx, BusinessInfo info, List<PrintValidateInfo> validateInfoList)
        {
            // Validates many bills with batched queries instead of per-bill lookups: bill facts,
            // bill-type print counts and, when global print control is on, the print-count field
            // are each loaded once for the distinct non-blank ids. Each input then yields one
            // result in input order; a blank id gets a result with only ValidateIgnoreType and
            // empty fields.
            if (validateInfoList == null || validateInfoList.Count == 0)
            {
                return new List<ValidationResult>();
            }

            List<ValidationResult> ret = new List<ValidationResult>();

            Dictionary<string, DynamicObject> dctBillInfo = null;
            Dictionary<string, DynamicObject> dctBillPrintCount = null;
            Dictionary<string, DynamicObject> dctBillPrintTimesFieldValue = null;
            FieldElement.BillTypeField billTypeField = null;
            FieldElement.BillStatusField billStatusField = null;
            BillGlobalParam.BillGlobalParameter billGlobalParameter = null;
            Field billNoField = null;
            Field printTimesField = null;  // 单据打印次数字段
            string sBillPk = ObjectUtils.Object2String(info.GetForm().PkFieldName);
            var validIds = validateInfoList.Where(p => !ObjectUtils.IsNullOrEmptyOrWhiteSpace(p.ID));
            if (validIds != null && validIds.Count() > 0)
            {
                // Distinct ids feed the batch queries, while repeated inputs still each get their
                // own result.
                var printIds = validIds.Select(x => x.ID).Distinct().ToArray();
                var formid = info.GetForm().Id;
                // The global parameter is loaded only when at least one id is non-blank, so it
                // stays null otherwise.
                billGlobalParameter = GetBillGlobalParameter(ctx, formid);

                // 如果有单据参数控制才查询单据控制次数字段
                if (billGlobalParameter != null && billGlobalParameter.PrintControl)
                {
                    // The print-count field is the first field with ElementType 82469, and it is
                    // looked up only when global print control is on.
                    printTimesField = info.GetFieldList().Where(o => ((Element)o).ElementType == 82469).FirstOrDefault();
                    // 获取批量单据打印次数字段值
                    dctBillPrintTimesFieldValue = GetBatchPrintTimesFieldValue(ctx, info, printIds, sBillPk, printTimesField);
                }

                billTypeField = info.GetBillTypeField();
                billNoField = info.GetBillNoField();
                billStatusField = info.GetBillStatusField();

                dctBillInfo = GetBillInfo(ctx, info, printIds, sBillPk, billTypeField, billStatusField, billNoField);

                // Bill-type print counts are loaded only when the form has a bill type field with
                // a key.
                if (billTypeField != null && !string.IsNullOrWhiteSpace(billTypeField.Key))
                {
                    dctBillPrintCount = GetBillPrintCount(ctx, info, printIds);
                }
            }

            foreach (PrintValidateInfo currValidateInfo in validateInfoList)
            {
                ValidationResult validRet = new ValidationResult();
                string billTypeId = string.Empty;
                string docStatus = string.Empty;
                string billNo = string.Empty;

                PrintControl pc = null;
                if (!string.IsNullOrWhiteSpace(currValidateInfo.ID))
                {
                    if (dctBillInfo != null)
                    {
                        DynamicObject dynamicBilInfo = dctBillInfo.ContainsKey(currValidateInfo.ID) ? dctBillInfo[currValidateInfo.ID] : null;
                        if (dynamicBilInfo != null)
                        {
                            // Each value is read only when the loaded object has that property,
                            // otherwise it stays empty.
                            billTypeId = billTypeField == null ? string.Empty : dynamicBilInfo.DynamicObjectType.Properties.ContainsKey(billTypeField.Key) ? dynamicBilInfo[billTypeField.Key].ToString() : string.Empty;
                            docStatus = billStatusField == null ? string.Empty : dynamicBilInfo.DynamicObjectType.Properties.ContainsKey(billStatusField.Key) ? dynamicBilInfo[billStatusField.Key].ToString() : string.Empty;
                            billNo = billNoField == null ? string.Empty : dynamicBilInfo.DynamicObjectType.Properties.ContainsKey(billNoField.Key) ? dynamicBilInfo[billNoField.Key].ToString() : string.Empty;

                            // A bill type found in the field's BillTypeInfo, matched on "ID",
                            // supplies the PrintControl pc; an unknown type leaves pc null.
                            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(billTypeId))
                            {
                                var billTypes = info.GetBillTypeField().BillTypeInfo;
                                var signalCase = billTypes.Find(p => p["ID"].ToString().Equals(billTypeId));
                                if (signalCase != null)
                                {
                                    pc = this.GetBillTypePrintPara(billTypeId, signalCase);
                                }
                            }
                        }
                    }

                    // 打印次数检查
                    if (!currValidateInfo.IsIgnorePrintCount)
                    {
                        // With a bill type, CheckPrintCountControlType picks header or bill-type
                        // counting; the bill-type limit only applies when a T_BAS_BILLPrintControl
                        // row with FPrintedCount exists, so a bill never counted is not checked.
                        // Without a bill type only the global setting can apply.
                        if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(billTypeId))
                        {
                            var cst = this.CheckPrintCountControlType(billGlobalParameter, pc);
                            if (cst == PrintCountControlType.BillHead)
                            {
                                CheckMaxPrintsByGlobalPara(ctx, validRet, info, currValidateInfo.ID, billGlobalParameter, dctBillPrintTimesFieldValue, printTimesField);
                            }
                            else if (pc != null && pc.IsControlPrintCount)
                            {
                                // 从批量单据打印次数字段集合里获取响应单据的打印次数
                                DynamicObject valuesDynamicObject = null;
                                if (dctBillPrintCount != null && dctBillPrintCount.ContainsKey(currValidateInfo.ID))
                                {
                                    valuesDynamicObject = dctBillPrintCount[currValidateInfo.ID];
                                }
                                if (valuesDynamicObject != null && valuesDynamicObject.DynamicObjectType.Properties.ContainsKey("FPrintedCount"))
                                {
                                    // Example: pc.MaxPrintCounts 2 and FPrintedCount 2 set the
                                    // bill-type limit message.
                                    CheckMaxPrintsByBillTypePara(validRet, currValidateInfo.ID, pc, ObjectUtils.Object2Int(valuesDynamicObject["FPrintedCount"], 0));
                                }
                            }
                        }
                        else if (billGlobalParameter != null && billGlobalParameter.PrintControl)
                        {
                            CheckMaxPrintsByGlobalPara(ctx, validRet, info, currValidateInfo.ID, billGlobalParameter, dctBillPrintTimesFieldValue, printTimesField);
                        }
                    }

                    // Approval is checked only when the count check left the result successful, so
                    // a bill over its limit reports only the count message.
                    if (validRet.IsSuccess && !currValidateInfo.IsIgnoreCheckApproved)
                    {
                        // 检查审核标准
                        CheckApproved(validRet, billGlobalParameter, pc, info, docStatus);
                    }
                }
                // These fields are set for every input, including blank ids that skipped all
                // checks.
                validRet.ValidateIgnoreType = currValidateInfo.ValidateIgnoreType;
                validRet.BillId = currValidateInfo.ID;
                validRet.BillTypeId = billTypeId;
                validRet.DocStatus = docStatus;
                validRet.BillNo = billNo;
                ret.Add(validRet);
            }

            return ret;
        }

        /// <summary>
        /// 单据打印次数检查
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <param name="info">业务元素</param>
        /// <param name="billIDs">单据内码列表</param>
        /// <returns>验证结果</returns>
        public List<ValidationResult> BatchValidatePrintCount(Context ctx, BusinessInfo info, string[] billIDs)
        {
            // Wraps each id in a default PrintValidateInfo, so no check is ignored.
            if (billIDs == null || billIDs.Length == 0)
            {
                return new List<ValidationResult>();
            }

            List<PrintValidateInfo> validateInfoList = new List<PrintValidateInfo>();
            foreach (var ID in billIDs)
            {
                validateInfoList.Add(new PrintValidateInfo(ID));
            }

            return this.BatchValidatePrintControl(ctx, info, validateInfoList);
        }

        /// <summary>
        /// 单据可打印性检查（接口）
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <param name="info">业务元数据</param>
        /// <param name="billTypeID">打印单据类型标识</param>
        /// <param name="docStatus">单据状态</param>
        /// <param name="validateInfo">验证参数</param>
        /// <returns>验证结果</returns>
        public ValidationResult ValidatePrintControl(Context ctx, BusinessInfo info, string billTypeID, string docStatus, PrintValidateInfo validateInfo)
        {
            // Single-bill check: it loads the global and bill-type parameters itself, reads the
            // print count with its own query, and leaves DocStatus and BillNo unset on the result.
            ValidationResult ret = new ValidationResult();
            string formid = info.GetForm().Id;
            BillGlobalParam.BillGlobalParameter billGlobalParameter = this.GetBillGlobalParameter(ctx, formid);
            // GetBillTypePrintPara returns null for a blank or unknown bill type, which leaves
            // only the global setting.
            PrintControl pc = this.GetBillTypePrintPara(ctx, billTypeID);

            if (!validateInfo.IsIgnorePrintCount)
            {
                this.CheckMaxPrints(ret, ctx, info, validateInfo.ID, billTypeID, billGlobalParameter, pc);
            }
            if (ret.IsSuccess && !validateInfo.IsIgnoreCheckApproved)
            {
                this.CheckApproved(ret, billGlobalParameter, pc, info, docStatus);
            }

            ret.ValidateIgnoreType = validateInfo.ValidateIgnoreType;
            ret.BillId = validateInfo.ID;
            ret.BillTypeId = billTypeID;

            return ret;
        }

        /// <summary>
        /// 单据可打印性检查（接口）
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <param name="info">业务元数据</param>
        /// <param name="billID">单据标识</param>
        /// <param name="billTypeID">打印单据类型标识</param>
        /// <param name="docStatus">单据状态</param>
        /// <returns>验证结果</returns>
        public ValidationResult ValidatePrintCount(Context ctx, BusinessInfo info, string billID, string billTypeID, string docStatus)
        {
            // 这里先简单进行添加基本信息，如是否忽略检查等信息仍然默认为正常
            PrintValidateInfo validateInfo = new PrintValidateInfo(billID);

            // 执行检查逻辑
            return this.ValidatePrintControl(ctx, info, billTypeID, docStatus, validateInfo);
        }

        /// <summary>
        /// 更新当前单据打印次数（根据单据打印次数控制模式，调整对应的单据控制打印次数）（接口）
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <param name="info">业务元数据</param>
        /// <param name="billIDs">单据标识集合</param>
        public void UpdatePrintCount(Context ctx, BusinessInfo info, string[] billIDs)
        {
            // Ids are trimmed and de-duplicated, bill types are read in one query, and each bill
            // found is updated separately; ids without a matching bill are skipped, and nothing
            // happens when none is found.
            string billPk = ObjectUtils.Object2String(info.GetForm().PkFieldName);
            var billTypeField = info.GetBillTypeField();
            var billStatusField = info.GetBillStatusField();
            var billNoField = info.GetBillNoField();
            string[] billids = billIDs.Select(s => s.Trim()).Distinct().ToArray();
            var dctBillInfo = this.GetBillInfo(ctx, info, billids, billPk, billTypeField, billStatusField, billNoField);
            if (dctBillInfo == null)
            {
                return;
            }
            foreach (var kvp in dctBillInfo)
            {
                var dynamicBilInfo = kvp.Value;
                string billTypeId = billTypeField == null ? string.Empty : dynamicBilInfo.DynamicObjectType.Properties.ContainsKey(billTypeField.Key) ? dynamicBilInfo[billTypeField.Key].ToString() : string.Empty;
                this.UpdatePrintCount(ctx, info, kvp.Key, billTypeId);
            }
        }

        /// <summary>
        /// 更新当前单据打印次数（根据单据打印次数控制模式，调整对应的单据控制打印次数）（接口）
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <param name="info">业务元数据</param>
        /// <param name="billId">单据标识</param>
        /// <param name="billTypeId">单据类型</param>
        public void UpdatePrintCount(Context ctx, BusinessInfo info, string billId, string billTypeId)
        {
            // Blank ids do nothing; otherwise the bill's own print fields are updated first, then
            // the bill-type counter.
            if (string.IsNullOrWhiteSpace(billId))
            {
                return;
            }

            // 更新单据信息中的打印次数
            this.UpdatePrintFieldAction(ctx, info, billId);

            // 根据当前控制模式，更新单独单据类型的打印信息
            this.UpdateBillTypePrintCount(ctx, info, billId, billTypeId);
        }

        /// <summary>
        /// 更新当前单据打印信息（根据单据打印次数控制模式，调整对应的单据控制打印次数），且返回更新后的单据信息（接口）
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <param name="info">业务元数据</param>
        /// <param name="billId">单据标识</param>
        /// <param name="billTypeId">单据类型</param>
        public PrintUpdateInfo UpdatePrintInfo(Context ctx, BusinessInfo info, string billId, string billTypeId)
        {
            // Like UpdatePrintCount but returns the print time and printer written to the bill, or
            // null for a blank id or a form without those fields.
            PrintUpdateInfo updatedTime = null;
            if (string.IsNullOrWhiteSpace(billId))
            {
                return updatedTime;
            }

            // 更新单据信息中的打印次数
            updatedTime = this.UpdatePrintFieldAction(ctx, info, billId);

            // 根据当前控制模式，更新单独单据类型的打印信息
            this.UpdateBillTypePrintCount(ctx, info, billId, billTypeId);

            return updatedTime;
        }

        public Dictionary<string, DynamicObject> GetPrintBillInfoByBillID(Context ctx, BusinessInfo info, string[] billIDs)
        {
            // An empty id list gives an empty dictionary, while GetBillInfo returns null when no
            // bill is found.
            if (billIDs == null || billIDs.Count() == 0)
            {
                return new Dictionary<string, DynamicObject>();
            }

            string billPK = ObjectUtils.Object2String(info.GetForm().PkFieldName);
            return this.GetBillInfo(ctx, info, billIDs, billPK, info.GetBillTypeField(), info.GetBillStatusField(), info.GetBillNoField());
        }

        private void UpdateBillTypePrintCount(Context ctx, BusinessInfo info, string billId, string billTypeId)
        {
            // Only bills whose type has count control turned on are counted here.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(billTypeId))
            {
                return;
            }

            // 单据预设打印控制
            var formId = info.GetForm().Id;
            var pc = this.GetBillTypePrintPara(ctx, billTypeId);

            // 更新
            if (pc != null && pc.IsControlPrintCount)
            {
                // Upsert: increments FPrintedCount for the (bill type, bill) pair, treating null
                // as 0, or inserts a new row starting at 1.
                string updateCmdSql = @" if Exists(select 1 from T_BAS_BILLPrintControl  where    FBillTypeId = @FBillTypeId AND FBillID = @FBillID )
                                update T_BAS_BILLPrintControl set FPrintedCount =isnull(FPrintedCount,0)+1 where FBillTypeID =@FBillTypeId AND FBillID =@FBillID
                            else 
                                insert into T_BAS_BILLPrintControl(FID,FBillTypeID,FBillID,FFormID,FPrintedCount)
	                                   values(newid(),@FBillTypeId,@FBillID,@FFormID,'1')";
                List<SqlParam> paramList = new List<SqlParam>
                {
                    new SqlParam("@FBillTypeId", KDDbType.String, billTypeId),
                    new SqlParam("@FBillID", KDDbType.String, billId),
                    new SqlParam("@FFormID", KDDbType.String, formId)
                };

                // RequiresNew commits the counter in its own transaction, independent of any
                // transaction the caller has open.
                using (var ts = new KDTransactionScope(System.Transactions.TransactionScopeOption.RequiresNew))
                {
                    DBUtils.Execute(ctx, updateCmdSql, paramList);
                    ts.Complete();
                }
            }
        }

        #region 私有方法

        /// <summary>
        /// 统一进行打印类单据类型进行主表级别矫正打印信息，如果存在则进行返回
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="info"></param>
        /// <param name="billId"></param>
        private PrintUpdateInfo UpdatePrintFieldAction(Context ctx, BusinessInfo info, string billId)
        {
            // Writes the bill's print fields: the first fields with ElementType 82469, 82472 and
            // 84571 get the print count plus one (null read as 0), the time from
            // TimeService.GetSystemDateTime and ctx.UserId. Fields without a table or column name
            // are skipped, and all updates run as one batch. Returns null when the form has none
            // of the three fields.
            string sql = "";
            string pk = info.GetForm().PkFieldName;
            Field printCountField = info.GetFieldList().Where(o => ((Element)o).ElementType == 82469).FirstOrDefault();
            Field lastPrintTimeField = info.GetFieldList().Where(o => ((Element)o).ElementType == 82472).FirstOrDefault();
            Field printerField = info.GetFieldList().Where(o => ((Element)o).ElementType == 84571).FirstOrDefault();
            if (printCountField == null && lastPrintTimeField == null && printerField == null)
            {
                return null;
            }
            PrintUpdateInfo updateInfo = new PrintUpdateInfo();
            KDDbType type = KDDbType.String;
            // The key parameter type follows the primary key type and defaults to String.
            switch (info.GetForm().PkFieldType)
            {
                case EnumPkFieldType.Int32: type = KDDbType.Int32; break;
                case EnumPkFieldType.Int64: type = KDDbType.Int64; break;
                case EnumPkFieldType.String: type = KDDbType.String; break;
            }
            List<SqlObject> list = new List<SqlObject>();
            if (printCountField != null && !StringUtils.IsEmpty(printCountField.FieldName) && !StringUtils.IsEmpty(printCountField.TableName))
            {
                sql = $"update {printCountField.TableName} set {printCountField.FieldName} = isnull({printCountField.FieldName},0) + 1 where {pk} = @FID ";
                List<SqlParam> paramList = new List<SqlParam>() { new SqlParam("@FID", type, billId) };
                SqlObject sqlObj = new SqlObject(sql, paramList);
                list.Add(sqlObj);
            }
            if (lastPrintTimeField != null && !StringUtils.IsEmpty(lastPrintTimeField.FieldName) && !StringUtils.IsEmpty(lastPrintTimeField.TableName))
            {
                // The print time is taken once, written to the field and returned in updateInfo.
                DateTime printTime = new TimeService().GetSystemDateTime(ctx);
                sql = $"update {lastPrintTimeField.TableName} set {lastPrintTimeField.FieldName} = @PrintTime  where {pk} = @FID ";
                List<SqlParam> paramList = new List<SqlParam>();
                paramList.Add(new SqlParam("@PrintTime", KDDbType.DateTime, printTime));
                paramList.Add(new SqlParam("@FID", type, billId));
                SqlObject sqlObj = new SqlObject(sql, paramList);
                list.Add(sqlObj);
                updateInfo.PrintDateTime = printTime;
            }
            if (printerField != null && !StringUtils.IsEmpty(printerField.FieldName) && !StringUtils.IsEmpty(printerField.TableName))
            {
                sql = $"update {printerField.TableName} set {printerField.FieldName} = @PrinterId  where {pk} = @FID ";
                List<SqlParam> paramList = new List<SqlParam>();
                // The printer column receives the current user id, which is also returned.
                paramList.Add(new SqlParam("@PrinterId", KDDbType.Int64, ctx.UserId));
                paramList.Add(new SqlParam("@FID", type, billId));
                SqlObject sqlObj = new SqlObject(sql, paramList);
                list.Add(sqlObj);
                updateInfo.Printer = ctx.UserId;
            }
            DBUtils.ExecuteBatch(ctx, list);
            return updateInfo;
        }

        /// <summary>
        /// 检查单据是否已审核标准
        /// </summary>
        /// <param name="ret">验证结果</param>
        /// <param name="billGlobalParameter">单据默认参数设置</param>
        /// <param name="pc">单据特殊打印控制</param>
        /// <param name="info">业务元数据</param>
        /// <param name="docStatus">单据状态</param>
        private void CheckApproved(ValidationResult ret, BillGlobalParam.BillGlobalParameter billGlobalParameter, PrintControl pc, BusinessInfo info, string docStatus)
        {
            // Applies the approve-before-print rule: skipped when neither parameter exists, the
            // status is blank, or both exist and both are off. The global setting is checked first
            // and its message wins; the bill-type setting is used only when the global one is off
            // or missing.
            if (ret == null)
            {
                return;
            }

            // 如果缺少默认参数和特殊参数设置则跳过该检查
            if (billGlobalParameter == null && pc == null)
            {
                return;
            }

            // 如果单据状态为空，按道理应该单据源问题所致，这里不予处理
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(docStatus))
            {
                return;
            }

            // 默认设置和特殊设置均未开启才执行检查
            if (billGlobalParameter != null && !billGlobalParameter.PrintAfterApprove && pc != null && !pc.IsAfterAudit)
            {
                return;
            }

            // 优先检查默认设置
            if (billGlobalParameter != null && billGlobalParameter.PrintAfterApprove)
            {
                this.CheckApprovedExt(ret, info, docStatus, true);
                return;
            }

            if (pc != null && pc.IsAfterAudit)
            {
                this.CheckApprovedExt(ret, info, docStatus, false);
            }
        }

        /// <summary>
        /// Runs the count check unless neither parameter exists or both exist with control off; the
        /// chosen control type decides whether the bill's count field or the bill-type counter is
        /// read.
        /// </summary>
        private void CheckMaxPrints(ValidationResult ret, Context ctx, BusinessInfo info, string billID, string billTypeID, BillGlobalParam.BillGlobalParameter billGlobalParameter, PrintControl pc)
        {
            if (ret == null)
            {
                return;
            }

            // 如果缺少默认参数和特殊参数设置则跳过该检查
            if (billGlobalParameter == null && pc == null)
            {
                return;
            }

            // 默认设置和特殊设置均未开启才执行检查
            if ((billGlobalParameter != null && !billGlobalParameter.PrintControl) && (pc != null && !pc.IsControlPrintCount))
            {
                return;
            }

            var cst = this.CheckPrintCountControlType(billGlobalParameter, pc);
            this.CheckMaxPrintsExt(ret, cst, ctx, info, billID, billGlobalParameter, pc);
        }

        /// <summary>
        /// Header control reads the bill's count field; otherwise the bill-type counter is read
        /// only when pc has count control on.
        /// </summary>
        private void CheckMaxPrintsExt(ValidationResult ret, PrintCountControlType controlType, Context ctx, BusinessInfo info, string billID, BillGlobalParam.BillGlobalParameter billGlobalParameter, PrintControl pc)
        {
            if (ret == null)
            {
                return;
            }

            // 单据头控制
            if (controlType == PrintCountControlType.BillHead)
            {
                this.CheckMaxPrintsByGlobalPara(ctx, ret, info, billID, billGlobalParameter);
            }
            else if (pc != null && pc.IsControlPrintCount)
            {
                this.CheckMaxPrintsByBillTypePara(ctx, ret, info.GetForm().Id, billID, pc);
            }
        }

        /// <summary>
        /// Picks which limit governs. With both on, the smaller limit wins: global 5 and type 3
        /// give BillTypeHead, global 3 with type 5 or 3 give BillHead. With only global on the
        /// result is BillHead; every other case gives BillTypeHead, and callers then check pc
        /// themselves.
        /// </summary>
        private PrintCountControlType CheckPrintCountControlType(BillGlobalParam.BillGlobalParameter billGlobalParameter, PrintControl pc)
        {
            if (billGlobalParameter != null && billGlobalParameter.PrintControl && pc != null && pc.IsControlPrintCount)
            {
                if (billGlobalParameter.MaxPrints > pc.MaxPrintCounts)
                {
                    return PrintCountControlType.BillTypeHead;
                }
                return PrintCountControlType.BillHead;
            }

            if (billGlobalParameter != null && billGlobalParameter.PrintControl)
            {
                return PrintCountControlType.BillHead;
            }

            return PrintCountControlType.BillTypeHead;
        }

        /// <summary>
        /// 获取单据打印预留参数
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <param name="billTypeId">单据类型</param>
        /// <returns>打印控制</returns>
        private PrintControl GetBillTypePrintPara(Context ctx, string billTypeId)
        {
            // Loads FPRINTAFTERAUDIT, FCONTROLPRINTCOUNT and FMAXPRINTCOUNT of the bill type from
            // cached BOS_BillType data, doubling single quotes in the id before it goes into the
            // filter text. Null for a blank id or no match.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(billTypeId))
            {
                return null;
            }

            IViewService serviceViewService = ServiceFactory.GetViewService(ctx);
            List<SelectorItemInfo> selectinfo = new List<SelectorItemInfo>();
            selectinfo.Add(new SelectorItemInfo("FPRINTAFTERAUDIT"));
            selectinfo.Add(new SelectorItemInfo("FCONTROLPRINTCOUNT"));
            selectinfo.Add(new SelectorItemInfo("FMAXPRINTCOUNT"));
            var filter_billtype = $"FBillTypeId='{billTypeId.Replace("'", "''")}'";
            OQLFilter oqlFilter_billtype = OQLFilter.CreateHeadEntityFilter(filter_billtype);
            var billTypes = serviceViewService.LoadFromCache(ctx, "BOS_BillType", selectinfo, oqlFilter_billtype);
            if (billTypes != null && billTypes.Count() > 0)
            {
                return this.GetBillTypePrintPara(billTypeId, billTypes[0]);
            }

            return null;
        }

        /// <summary>
        /// The three properties are cast directly, so the object must carry non-null
        /// ControlPrintCount, PrintAfterAudit and MaxPrintCount values.
        /// </summary>
        private PrintControl GetBillTypePrintPara(string billTypeId, DynamicObject billTypeObject)
        {
            PrintControl pc = new PrintControl()
            {
                BillTypeId = billTypeId,
                IsControlPrintCount = (bool)billTypeObject["ControlPrintCount"],
                IsAfterAudit = (bool)billTypeObject["PrintAfterAudit"],
                MaxPrintCounts = Convert.ToInt32(billTypeObject["MaxPrintCount"])
            };
            return pc;
        }

        /// <summary>
        /// 获取默认打印控制
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <param name="formid">单据标识</param>
        /// <returns>打印控制</returns>
        private BillGlobalParam.BillGlobalParameter GetBillGlobalParameter(Context ctx, string formid)
        {
            // Only the first loaded parameter object is wrapped; the result is null when the form
            // has none.
            BillGlobalParam.BillGlobalParameter result = null;

            ISystemParameterService serviceSystemPara = ServiceFactory.GetSystemParameterService(ctx);
            var billGlobals = serviceSystemPara.LoadBillGlobalParameterWithCache(ctx, new string[] { formid });

            if (billGlobals != null && billGlobals.Any())
            {
                result = new BillGlobalParam.BillGlobalParameter(billGlobals[0]);
            }

            return result;
        }

        /// <summary>
        /// 根据默认打印参数检查单据打印次数
        /// </summary>
        /// <param name="ret">检查结果</param>
        /// <param name="ctx">上下文</param>
        /// <param name="info">业务元素</param>
        /// <param name="pkid">当前验证单据标识</param>
        /// <param name="billGlobalParameter">默认打印参数配置</param>
        private void CheckMaxPrintsByGlobalPara(Context ctx, ValidationResult ret, BusinessInfo info, string pkid, BillGlobalParam.BillGlobalParameter billGlobalParameter)
        {
            // Reads one bill's print count through the view service and compares it with the
            // global maximum. Returns without marking the result when the form has no count field
            // or the bill is not found. The count is parsed with int.Parse, so the stored value
            // must be an integer. Example: MaxPrints 2 and count 2 set the message; count 1 leaves
            // Message unset with IsControlPrintCount true.
            if (ret == null)
            {
                return;
            }

            ret.BillId = pkid;

            //支持获取单据头打印次数字段
            var wherelist = info.GetFieldList().Where(o => ((Element)o).ElementType == 82469);
            var printCountField = wherelist.FirstOrDefault();
            if (printCountField == null)
            {
                return;
            }

            OQLFilter oqlFilter_billNo = new OQLFilter();
            var fieldPrintCount = info.GetFieldList().Where(o => ((Element)o).ElementType == 82469).FirstOrDefault();
            if (fieldPrintCount == null)
            {
                return;
            }
            List<SelectorItemInfo> selectinfo = SelectorItemInfo.CreateItems(fieldPrintCount.Key);

            OQLFilter oqlFilter = oqlFilter_billNo;
            OQLFilterHeadEntityItem objItem = new OQLFilterHeadEntityItem();
            // Single quotes in the key are doubled before it is placed in the filter string.
            objItem.FilterString = string.Format(" {0} = '{1}' ", info.GetForm().PkFieldName, (pkid ?? string.Empty).Replace("'", "''"));
            oqlFilter.Add(objItem);

            IViewService viewService = Kingdee.BOS.Contracts.ServiceFactory.GetViewService(ctx);
            var objs = viewService.Load(ctx, info, selectinfo, oqlFilter); // 有的话就查出来
            if (objs != null && objs.Count() > 0)
            {
                var printCountStr = objs.First()[fieldPrintCount.PropertyName];
                int printCount = int.Parse(printCountStr.ToString());
                ret.MaxPrintCount = billGlobalParameter.MaxPrints;
                ret.PrintedCount = printCount;
                ret.IsControlPrintCount = true;
                if (printCount >= billGlobalParameter.MaxPrints)
                {
                    ret.Message = ResManager.LoadKDString("该单据打印次数控制逻辑取决于【单据参数配置】中的设置，并且已经达到最大打印次数.", "002002030028171", SubSystemType.Base);
                }
            }
        }

        /// <summary>
        /// Batch form: takes the count from the preloaded dictionary, where a missing bill or
        /// property counts as 0, so the result is always marked as controlled and gets the message
        /// once the count reaches MaxPrints.
        /// </summary>
        private void CheckMaxPrintsByGlobalPara(Context ctx, ValidationResult ret, BusinessInfo info, string pkid, BillGlobalParam.BillGlobalParameter billGlobalParameter, Dictionary<string, DynamicObject> dictBillPrintTimesFieldValue, Field printTimesField)
        {
            if (ret == null)
            {
                return;
            }

            ret.BillId = pkid;

            if (printTimesField == null)
            {
                return;
            }

            int printTimes = 0;
            var printTimeDynamicObj = dictBillPrintTimesFieldValue != null && dictBillPrintTimesFieldValue.ContainsKey(pkid) ? dictBillPrintTimesFieldValue[pkid] : null;
            if (printTimeDynamicObj != null)
            {
                printTimes = printTimeDynamicObj.DynamicObjectType.Properties.ContainsKey(printTimesField.Key) ? ObjectUtils.Object2Int(printTimeDynamicObj[printTimesField.Key], 0) : 0;
            }
            ret.MaxPrintCount = billGlobalParameter.MaxPrints;
            ret.PrintedCount = printTimes;
            ret.IsControlPrintCount = true;
            if (printTimes >= billGlobalParameter.MaxPrints)
            {
                ret.Message = ResManager.LoadKDString("该单据打印次数控制逻辑取决于【单据参数配置】中的设置，并且已经达到最大打印次数.", "002002030028171", SubSystemType.Base);
            }
        }

        /// <summary>
        /// Loads the key and print-count field of many bills in one query, with an EXISTS against a
        /// table-valued parameter. Integer keys are parsed first and blank or unparseable ids
        /// dropped; string keys pass as given. The result is keyed by the key's string form with
        /// one row per key, or null when nothing is found.
        /// </summary>
        private Dictionary<string, DynamicObject> GetBatchPrintTimesFieldValue(Context ctx, BusinessInfo info, string[] billIDs, string pkFieldName, Field printTimesField)
        {
            Dictionary<string, DynamicObject> dictResult = null;
            if (printTimesField == null)
            {
                return null;
            }

            if (!string.IsNullOrWhiteSpace(pkFieldName))
            {
                List<SelectorItemInfo> seleltorItems = new List<SelectorItemInfo>();
                seleltorItems.Add(new SelectorItemInfo(pkFieldName));
                seleltorItems.Add(new SelectorItemInfo(printTimesField.Key));

                QueryService queryService = new QueryService();
                QueryBuilderParemeter p = new QueryBuilderParemeter();
                p.BusinessInfo = info;
                p.SelectItems = seleltorItems;

                List<SqlParam> sqlParams = new List<SqlParam>();

                SqlParam tmpFIdsParam = null;
                var fidType = info.GetForm().GetPkFieldType();
                // Int and long keys bind through an integer table; every other key type through a
                // varchar table.
                if (fidType == typeof(int) || fidType == typeof(long))
                {
                    List<long> intBillIdList = new List<long>();
                    if (billIDs != null && billIDs.Length > 0)
                    {
                        foreach (string item in billIDs)
                        {
                            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(item))
                            {
                                long intval = 0;
                                if (long.TryParse(item, out intval))
                                {
                                    intBillIdList.Add(intval);
                                }
                            }
                        }
                    }
                    // The cardinality hint uses the distinct count while the parameter carries
                    // every parsed id.
                    var sql = StringUtils.GetSqlWithCardinality(intBillIdList.Distinct().Count(), "@FID", 1, false);
                    p.FilterClauseWihtKey = string.Format("exists ( " + sql + " where b.FID = t0.{0})", pkFieldName);
                    tmpFIdsParam = new SqlParam("@FID", KDDbType.udt_inttable, intBillIdList.ToArray());
                }
                else
                {
                    var sql = StringUtils.GetSqlWithCardinality(billIDs.Distinct().Count(), "@FID", 2, false);
                    p.FilterClauseWihtKey = string.Format("exists ( " + sql + " where b.FID = t0.{0})", pkFieldName);
                    tmpFIdsParam = new SqlParam("@FID", KDDbType.udt_varchartable, billIDs);
                }
                sqlParams.Add(tmpFIdsParam);

                var objs = queryService.GetDynamicObjectCollection(ctx, p, sqlParams);
                if (objs != null && objs.Count > 0)
                {
                    dictResult = objs.ToLookup(x => x[pkFieldName].ToString()).ToDictionary(x => x.Key, x => x.First());
                }
            }

            return dictResult;
        }

        /// <summary>
        /// 根据单据打印控制参数检查单据打印次数
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="ret">检查结果</param>
        /// <param name="formId">单据标识（重要数据源）</param>
        /// <param name="billID">当前验证单据标识</param>
        /// <param name="pc">默认打印参数配置</param>
        private void CheckMaxPrintsByBillTypePara(Context ctx, ValidationResult ret, string formId, string billID, PrintControl pc)
        {
            // A missing row for the bill type and bill reads as 0 through the scalar default.
            string sqlstr = @"select FPrintedCount from T_BAS_BILLPrintControl where FFormID =@FormId  AND FBillTypeID =@BillTypeID  AND FBillID =@BillID";
            var values = new SqlParam[] { new SqlParam("@FormId", KDDbType.String, formId), new SqlParam("@BillTypeID", KDDbType.String, pc.BillTypeId), new SqlParam("@BillID", KDDbType.String, billID) };
            int currentPrintTime = DBUtils.ExecuteScalar<int>(ctx, sqlstr, 0, values);
            this.CheckMaxPrintsByBillTypePara(ret, billID, pc, currentPrintTime);
        }

        /// <summary>
        /// 根据单据打印控制参数检查单据打印次数
        /// </summary>
        /// <param name="ret">检查结果</param>
        /// <param name="billID">当前验证单据标识</param>
        /// <param name="pc">默认打印参数配置</param>
        /// <param name="currentPrintTime">当前打印次数</param>
        private void CheckMaxPrintsByBillTypePara(ValidationResult ret, string billID, PrintControl pc, int currentPrintTime)
        {
            // Copies the limit, the count and pc's flag onto the result; reaching the limit, e.g.
            // MaxPrintCounts 1 with count 1, sets the bill-type message.
            if (ret == null)
            {
                return;
            }

            ret.BillId = billID;
            ret.MaxPrintCount = pc.MaxPrintCounts;
            ret.PrintedCount = currentPrintTime;
            ret.IsControlPrintCount = pc.IsControlPrintCount;

            if (ret.PrintedCount >= ret.MaxPrintCount)
            {
                ret.Message = ResManager.LoadKDString("该单据打印次数控制逻辑取决于【单据类型——打印控制】中的配置，并且已经达到最大打印次数.", "002002030028172", SubSystemType.Base);
            }
        }

        /// <summary>
        /// Compares the status with the pass status of the form's Audit operation; any other status
        /// sets a message naming the form and the setting that enabled the rule. Without an Audit
        /// operation the expected status is empty, so every non-blank status gets the message.
        /// </summary>
        private void CheckApprovedExt(ValidationResult ret, BusinessInfo info, string docStatus, bool bCheckByGlobalParam)
        {
            if (ret == null)
            {
                return;
            }

            //name取元数据的名称，保证其准确性
            var name = ObjectUtils.Object2String(info.GetForm().Name);
            var currentApprovedstr = string.Empty;
            var operation = info.GetForm().GetOperation("Audit");
            if (operation != null)
            {
                currentApprovedstr = (operation.Parmeter as StatusElement.StatusConvertItem).PassStatusValue;
            }

            if (docStatus != currentApprovedstr)
            {
                if (bCheckByGlobalParam)
                {
                    ret.Message = string.Format(ResManager.LoadKDString("【{0}】在单据参数配置中已启用【审核后才允许打印】，本单据未审核，请审核后再打印.", "002130030024741", SubSystemType.Base), name.ToString());
                }
                else
                {
                    ret.Message = string.Format(ResManager.LoadKDString("【{0}】在单据类型打印控制中已启用【审核后才允许打印】，本单据未审核，请审核后再打印.", "002002030028174", SubSystemType.Base), name.ToString());
                }
            }
        }

        /// <summary>
        /// Loads key, bill type, status and number for the given ids in one query, filtered by
        /// EXISTS on a table-valued parameter. For integer keys each id goes through long.Parse, so
        /// every id must be numeric. Returns a dictionary keyed by the key's string form with the
        /// first row per key, or null when the key name is blank or nothing matches.
        /// </summary>
        private Dictionary<string, DynamicObject> GetBillInfo(Context ctx, BusinessInfo info, string[] billIDs, string pkFieldName, FieldElement.BillTypeField billTypeField, FieldElement.BillStatusField billStatusField, Field billNoField)
        {
            Dictionary<string, DynamicObject> billInfos = null;
            DynamicObjectCollection objs = null;

            var queryService = new QueryService();
            QueryBuilderParemeter p = new QueryBuilderParemeter();
            p.BusinessInfo = info;
            List<SelectorItemInfo> seleltorItems = new List<SelectorItemInfo>();
            if (!string.IsNullOrWhiteSpace(pkFieldName))
            {
                seleltorItems.Add(new SelectorItemInfo(pkFieldName));
                if (billTypeField != null && !ObjectUtils.IsNullOrEmpty(billTypeField.FieldName))
                {
                    seleltorItems.Add(new SelectorItemInfo(billTypeField.Key));
                }

                if (billStatusField != null && !ObjectUtils.IsNullOrEmpty(billStatusField.FieldName))
                {
                    seleltorItems.Add(new SelectorItemInfo(billStatusField.Key));
                }

                if (billNoField != null && !ObjectUtils.IsNullOrEmpty(billNoField.FieldName))
                {
                    seleltorItems.Add(new SelectorItemInfo(billNoField.Key));
                }
                p.SelectItems = seleltorItems;

                List<SqlParam> sqlParams = new List<SqlParam>();
                SqlParam tmpFIdsParam = null;

                var fidType = info.GetForm().GetPkFieldType();
                if (fidType == typeof(int) || fidType == typeof(long))
                {
                    var tempIDs = Array.ConvertAll(billIDs, s => long.Parse(s));
                    var sql = StringUtils.GetSqlWithCardinality(tempIDs.Distinct().Count(), "@FID", 1, false);
                    p.FilterClauseWihtKey = string.Format("exists ( " + sql + " where b.FID = t0.{0})", pkFieldName);
                    tmpFIdsParam = new SqlParam("@FID", KDDbType.udt_inttable, tempIDs.ToArray());
                }
                else
                {
                    var sql = StringUtils.GetSqlWithCardinality(billIDs.Distinct().Count(), "@FID", 2, false);
                    p.FilterClauseWihtKey = string.Format("exists ( " + sql + " where b.FID = t0.{0})", pkFieldName);
                    tmpFIdsParam = new SqlParam("@FID", KDDbType.udt_varchartable, billIDs);
                }
                sqlParams.Add(tmpFIdsParam);

                objs = queryService.GetDynamicObjectCollection(ctx, p, sqlParams);
            }

            if (objs != null && objs.Count > 0)
            {
                billInfos = objs.ToLookup(x => x[pkFieldName].ToString()).ToDictionary(x => x.Key, x => x.First());
            }

            return billInfos;
        }

        /// <summary>
        /// Reads this form's T_BAS_BILLPrintControl rows for the ids through an nvarchar table
        /// parameter; the dictionary keeps the first row per FBILLID regardless of bill type and is
        /// null when there are none.
        /// </summary>
        private Dictionary<string, DynamicObject> GetBillPrintCount(Context ctx, BusinessInfo info, string[] billIDs)
        {
            var strIDs = StringUtils.GetSqlWithCardinality(billIDs.Distinct().Count(), "@FID", 3, true);
            Dictionary<string, DynamicObject> billInfos = null;
            DynamicObjectCollection objs = null;

            var sql = @"select a.FBILLID, FBillTypeID, FPrintedCount from T_BAS_BILLPrintControl a join " + strIDs + " b on a.FBILLID = b.FID where a.FFormID =@FormId";
            List<SqlParam> sqlParams = new List<SqlParam>();

            var tmpFIdsParam = new SqlParam("@FID", KDDbType.udt_nvarchartable, billIDs);
            var tmpFormIdParam = new SqlParam("@FormId", KDDbType.String, info.GetForm().Id);

            sqlParams.Add(tmpFIdsParam);
            sqlParams.Add(tmpFormIdParam);
            objs = DBUtils.ExecuteDynamicObject(ctx, sql, null, null, CommandType.Text, sqlParams.ToArray());

            if (objs != null && objs.Count > 0)
            {
                billInfos = objs.ToLookup(p => p["FBILLID"].ToString()).ToDictionary(p => p.Key, p => p.First());
            }

            return billInfos;
        }

        /// <summary>
        /// 获取临时表打印准备数据
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <param name="parameter">基本查询参数</param>
        /// <param name="pkids">pk列表</param>
        /// <param name="pkName">表示列名</param>
        /// <param name="pkFieldType">ID类型</param>
        /// <returns>用户查询集合</returns>
        public DynamicObjectCollection GetPrintDataByTemporaryTable(Context ctx, QueryBuilderParemeter parameter, string pkids, string pkName, EnumPkFieldType pkFieldType)
        {
            // Splits the comma list and drops blank parts before GetPrintData chooses a query
            // path.
            string[] splitIds = pkids.Split(',');

            var validIds = splitIds.Where(o => !ObjectUtils.IsNullOrEmptyOrWhiteSpace(o)).ToArray();
            return this.GetPrintData(ctx, parameter, validIds, pkName, pkFieldType);
        }

        /// <summary>
        /// 获取打印预览单据数据集合
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <param name="parameter">基本查询条件</param>
        /// <param name="pkIds">打印预览单据</param>
        /// <param name="pkName">单据主键名称</param>
        /// <param name="pkFieldType">主键类型（字符串或者整型）</param>
        /// <returns>打印数据集合</returns>
        private DynamicObjectCollection GetPrintData(Context ctx, QueryBuilderParemeter parameter, string[] pkIds, string pkName, EnumPkFieldType pkFieldType)
        {
            // Three paths by count: no ids give null; one id becomes an inline equality filter;
            // under 500 ids use a table-valued parameter joined as a derived table; 500 or more
            // are bulk-inserted into a physical temporary table that is joined and released
            // afterwards. Each path adds a filter or join to the caller's parameter object, so
            // reusing that object for another call carries those additions along.
            if (pkIds.Length == 0)
            {
                return null;
            }

            QueryService queryService = new QueryService();
            bool isInt32 = pkFieldType == EnumPkFieldType.Int64 || pkFieldType == EnumPkFieldType.Int32;
            if (pkIds.Length == 1)
            {
                // Integer keys are rendered with Object2Int64, so a non-numeric id becomes 0;
                // string keys are quoted with single quotes doubled.
                var isIntPkVal = isInt32 ? Convert.ToString(ObjectUtils.Object2Int64(pkIds[0], 0)) : $"'{pkIds[0].Replace("'", "''")}'";
                parameter.FilterClauseWihtKey = StringUtils.JoinFilterString(parameter.FilterClauseWihtKey, $"{pkName}={isIntPkVal}", "AND");
                var dyResult = queryService.GetMemberwiseDynamicObject(ctx, parameter);
                return dyResult;
            }

            // Random suffixes keep the alias and parameter names unique per call.
            string tempTableName = $"TEPFIDS_{StringUtils.GetRandomString()}";
            if (pkIds.Length < 500)
            {
                string pkIDFieldVar = $"@KDFIDS_{StringUtils.GetRandomString()}";

                var tempTableStr = StringUtils.GetSqlWithCardinality(pkIds.Length, pkIDFieldVar, isInt32 ? 1 : 2, true);

                ExtJoinTableDescription exTable = new ExtJoinTableDescription();
                exTable.TableName = tempTableStr;
                exTable.JoinOption = QueryBuilderParemeter.JoinOption.Inner;
                exTable.TableNameAs = tempTableName;
                exTable.FieldName = "FID";
                exTable.ScourceKey = pkName;

                parameter.ExtJoinTables.Add(exTable);
                var dyResult = queryService.GetMemberwiseDynamicObject(ctx, parameter, new List<SqlParam> { new SqlParam(pkIDFieldVar, isInt32 ? KDDbType.udt_inttable : KDDbType.udt_varchartable, pkIds) });
                return dyResult;
            }

            string physicalTableName = TemporaryTableUtil.CreateTemporaryTableName(ctx);
            DataTable tab = new DataTable();
            tab.TableName = physicalTableName;
            // The column type follows the key type and matches the table built by
            // BuildCreateTempTableSql.
            tab.Columns.Add("FID", isInt32 ? typeof(long) : typeof(string));
            foreach (string s in pkIds)
            {
                var r = tab.NewRow();
                r.BeginEdit();
                // The DataTable converts each id to the column type, so integer keys must be
                // numeric here.
                r["FID"] = s;
                r.EndEdit();
                tab.Rows.Add(r);
            }

            string sql = this.BuildCreateTempTableSql(physicalTableName, pkFieldType);
            using (new SessionScope())
            {
                // BulkInserts receives the create-table SQL along with the rows, inside a session
                // scope.
                DBUtils.BulkInserts(ctx, string.Empty, sql, tab);
            }

            ExtJoinTableDescription exJoinTable = new ExtJoinTableDescription();
            exJoinTable.TableName = physicalTableName;
            exJoinTable.JoinOption = QueryBuilderParemeter.JoinOption.Inner;
            exJoinTable.TableNameAs = tempTableName;
            exJoinTable.FieldName = "FID";
            exJoinTable.ScourceKey = pkName;

            parameter.ExtJoinTables.Add(exJoinTable);
            var dynamicObjects = queryService.GetMemberwiseDynamicObject(ctx, parameter);
            // The temporary table name is released once the query has read its rows.
            TemporaryTableUtil.DeleteTemporaryTableName(ctx, new string[] { physicalTableName });
            return dynamicObjects;
        }

        /// <summary>
        /// Create-table text for the id table: BIGINT for Int32 and Int64 keys, varchar(50) for
        /// string keys, and an empty string for any other key type.
        /// </summary>
        private string BuildCreateTempTableSql(string tableName, EnumPkFieldType PkFieldType)
        {
            string strSql = string.Empty;

            // 添加创建临时表语法
            switch (PkFieldType)
            {
                case EnumPkFieldType.Int32:
                case EnumPkFieldType.Int64:
                    strSql = $"create table {tableName} (FID BIGINT DEFAULT(0) NOT NULL)";
                    break;
                case EnumPkFieldType.String:
                    strSql = $"create table {tableName} (FID varchar(50) DEFAULT('') NOT NULL)";
                    break;
            }

            return strSql;
        }
        #endregion

        /// <summary>
        /// 获取单据模板名称集合
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <param name="templateIds">模板编码集合</param>
        /// <returns>模板名称集合</returns>
        public Dictionary<string, string> GetTemplateNames(Context ctx, string[] templateIds)
        {
            // Returns id-to-name for the given template ids of model type 600, named in the user's
            // locale, whose extension row is missing or in that locale; null when nothing matches.
            Dictionary<string, string> objNames = null;
            StringBuilder sb = new StringBuilder();
            sb.Append(" select distinct");
            sb.Append(" a.fid, lang.fname from t_meta_objecttype a ");
            sb.Append(" left join t_meta_objecttype_l lang on a.fid = lang.fid");
            sb.Append(" left join T_META_NOTEPRINTEXTEND ext on a.fid = ext.fid");
            sb.Append(" where a.fmodeltypeid = @FMODELTYPEID");
            sb.Append(" and exists(select 1 from table(fn_StrSplit(@FID, ',', 2)) tobj where tobj.FID=a.fid)");
            sb.Append(" and  (ext.flocaleid is null or ext.flocaleid = @FLOCALEID1)");
            sb.Append(" and lang.flocaleid = @FLOCALEID2");

            List<SqlParam> sqlParams = new List<SqlParam>();
            sqlParams.Add(new SqlParam("@FMODELTYPEID", KDDbType.Int32, 600));
            sqlParams.Add(new SqlParam("@FID", KDDbType.udt_varchartable, templateIds.ToArray()));
            sqlParams.Add(new SqlParam("@FLOCALEID1", KDDbType.Int32, ctx.UserLocale.LCID));
            sqlParams.Add(new SqlParam("@FLOCALEID2", KDDbType.Int32, ctx.UserLocale.LCID));
            var dynamicObjs = DBUtils.ExecuteEnumerable(ctx, sb.ToString(), CommandType.Text, sqlParams.ToArray());

            if (dynamicObjs != null && dynamicObjs.Count() > 0)
            {
                objNames = dynamicObjs.ToDictionary(p => p["fid"].ToString(), p => p["fname"].ToString());
            }

            return objNames;
        }

        /// <summary>
        /// 获取FormID下所有的打印模板
        /// </summary>
        /// <param name="ctx">上下文信息</param>
        /// <param name="formId">单据标识</param>
        /// <returns>打印模板集合(key：打印模板di， value 打印模板名称)</returns>
        public Dictionary<string, string> GetTemplatesByFormId(Context ctx, string formId)
        {
            // Lists the form's enabled note templates (no extension row, or FDISABLED 0) whose
            // extension locale is missing or the user's, named in the user's locale. A later row
            // with the same id overwrites an earlier one. Returns null rather than an empty
            // dictionary when none exist, so callers guard with ?? or a null check.
            Dictionary<string, string> result = null;
            StringBuilder sb = new StringBuilder();
            sb.Append(" select distinct");
            sb.Append(" a.fid, lang.fname from t_meta_objecttype a ");
            sb.Append(" left join t_meta_objecttype_l lang on a.fid = lang.fid");
            sb.Append(" left join T_META_NOTEPRINTEXTEND ext on a.fid = ext.fid");
            sb.Append(" where a.fmodeltypeid = @FMODELTYPEID");
            sb.Append(" and (ext.fdisabled is null or ext.fdisabled=0 )");
            sb.Append(" and a.FBaseObjectID = @FBaseObjectID");
            sb.Append(" and  (ext.flocaleid is null or ext.flocaleid = @FLOCALEID1)");
            sb.Append(" and lang.flocaleid = @FLOCALEID2");

            List<SqlParam> sqlParams = new List<SqlParam>();
            sqlParams.Add(new SqlParam("@FMODELTYPEID", KDDbType.Int32, 600));
            sqlParams.Add(new SqlParam("@FBaseObjectID", KDDbType.String, formId));
            sqlParams.Add(new SqlParam("@FLOCALEID1", KDDbType.Int32, ctx.UserLocale.LCID));
            sqlParams.Add(new SqlParam("@FLOCALEID2", KDDbType.Int32, ctx.UserLocale.LCID));
            var dicResult = new Dictionary<string, string>();
            using (var dr = DBUtils.ExecuteReader(ctx, sb.ToString(), sqlParams))
            {
                while (dr.Read())
                {
                    string key = DBReaderUtils.GetString(dr, "fid");
                    string value = DBReaderUtils.GetString(dr, "fname");
                    dicResult[key] = value;
                }
            }

            if (dicResult.Count > 0)
            {
                result = dicResult;
            }

            return result;
        }

        /// <summary>
        /// 执行动态文本项目
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <param name="itemList">动态文本列表</param>
        public void RunDynamicItem(Context ctx, List<PrintDynamicItem> itemList)
        {
            // One model proxy is created per BusinessInfo group and reused for each of its items
            // by swapping DataObject; it is disposed in finally even when parsing throws.
            foreach (var keyVal in itemList.GroupBy(x => x.BusinessInfo))
            {
                // 创建动态模型
                var businessInfo = keyVal.Key;
                DynamicFormModelProxy model = DynamicFormModelHelper.CreateModelProxy(ctx, businessInfo);
                try
                {
                    foreach (var item in keyVal)
                    {
                        model.DataObject = item.DataEntity;
                        PrintDynamicContext runtimeObj = new PrintDynamicContext(ctx, item, model);
                        // PrintDynamicContext gives the parser the context, the item and the model
                        // that now holds the item's data, and the parsed text lands in
                        // DynamicResult.
                        item.DynamicResult = new DynamicText(item.DynamicText).Parse(runtimeObj);
                    }
                }
                finally
                {
                    if (model != null)
                    {
                        ((IDisposable)model).Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// 保存单据打印参数
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="formId"></param>
        /// <param name="userId"></param>
        /// <param name="paraInfo"></param>
        /// <returns></returns>
        public bool SaveNotePrintPara(Context ctx, string formId, long userId, string paraInfo)
        {
            // Saves under the new key (upper-cased form id with NotePrintParaKey) and also under
            // the legacy key built from the hash code of the upper-cased id; the return value
            // reflects only the new-key save.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(formId))
            {
                return false;
            }

            UserParameterService service = new UserParameterService();
            formId = formId.ToUpperInvariant();
            var result = service.Save(ctx, formId, userId, paraInfo, NotePrintParaKey);

            // 兼容原有,保存单据启用的配置
            string sOldKey = NotePrintParaKey + formId.GetHashCode();
            service.Save(ctx, sOldKey, userId, paraInfo);

            return result;
        }

        /// <summary>
        /// In one new transaction, clears every user's settings under both keys, then saves for the
        /// current user and for user -1, the default that LoadNotePrintPara falls back to. Any
        /// exception is logged and gives false; user caches are cleared only after a successful
        /// commit.
        /// </summary>
        public bool SaveNotePrintParaForAllUser(Context ctx, string formId, string paraInfo)
        {
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(formId))
            {
                return false;
            }

            UserParameterService service = new UserParameterService();
            formId = formId.ToUpperInvariant();
            string sOldKey = NotePrintParaKey + formId.GetHashCode();
            try
            {
                using (KDTransactionScope ts = new KDTransactionScope(TransactionScopeOption.RequiresNew))
                {
                    // 清空所有用户配置
                    service.ClearThrowable(ctx, formId, NotePrintParaKey);
                    service.ClearThrowable(ctx, sOldKey);
                    // The current user's own setting is written again after the clear, and user -1
                    // receives the same text as the default.
                    this.SaveNotePrintPara(ctx, formId, ctx.UserId, paraInfo);
                    // 保存默认用户配置
                    this.SaveNotePrintPara(ctx, formId, -1L, paraInfo);
                    ts.Complete();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("PrintService.SaveNotePrintParaForAllUser", $"Error,formId:{formId}", ex);
                return false;
            }

            // 清空缓存
            List<UserParameterService.ParameterObj> paraList = new List<UserParameterService.ParameterObj>
            {
                new UserParameterService.ParameterObj(formId, NotePrintParaKey),
                new UserParameterService.ParameterObj(sOldKey)
            };
            // Caches are cleared for all users, since every stored value under both keys was
            // replaced.
            service.ClearAllUserCache(ctx, paraList);
            return true;
        }

        public ResultInfo SaveNotePrintParaToUserList(Context ctx, string formId, List<long> userIdList, string paraInfo)
        {
            // A blank form id fails; an empty user list succeeds with a message and saves nothing.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(formId))
            {
                return new ResultInfo("Args: formId, formId is null or empty or whilepace", false);
            }

            if (userIdList == null || !userIdList.Any())
            {
                return new ResultInfo("Args: userIdList, userIdList is null or empty", true);
            }

            userIdList = userIdList.Distinct().ToList();

            // 同时按新旧两种key保存，旧key仅用于兼容升级前的配置
            formId = formId.ToUpperInvariant();
            string sOldKey = NotePrintParaKey + formId.GetHashCode();
            var service = new UserParameterService();
            var sqlObjList = new List<SqlObject>();
            try
            {
                // Save statements for both keys are collected for every distinct user and run as
                // one batch in a new transaction, so either all users are written or none;
                // afterwards only those users' caches are cleared.
                foreach (var tmpUserId in userIdList)
                {
                    sqlObjList.AddRange(service.GetSaveSqlObject(formId, tmpUserId, paraInfo, NotePrintParaKey));
                    // 兼容原有,保存单据启用的配置
                    sqlObjList.AddRange(service.GetSaveSqlObject(sOldKey, tmpUserId, paraInfo));
                }

                using (var ts = new KDTransactionScope(TransactionScopeOption.RequiresNew))
                {
                    DBUtils.ExecuteBatch(ctx, sqlObjList);
                    ts.Complete();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("PrintService.SaveNotePrintParaToTargetUserList", $"Error,formId:{formId}", ex);
                return new ResultInfo($"Msg:{ex.Message};Stk:{ex.StackTrace}", false);
            }

            // 清空缓存
            List<UserParameterService.ParameterObj> paraList = new List<UserParameterService.ParameterObj>
            {
                new UserParameterService.ParameterObj(formId, NotePrintParaKey),
                new UserParameterService.ParameterObj(sOldKey)
            };
            service.ClearUserCache(ctx, userIdList, paraList);

            return new ResultInfo(null, true);
        }

        /// <summary>
        /// Returns the first non-blank setting in this order: new key for the user, new key for
        /// user -1, legacy key for the user, legacy key for user -1, and finally the legacy key
        /// hashed from the form id as given, not upper-cased, for the user. That last value is
        /// returned even when blank. Example: a user with no own setting gets the default saved by
        /// SaveNotePrintParaForAllUser.
        /// </summary>
        public string LoadNotePrintPara(Context ctx, string formId, long userId)
        {
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(formId))
            {
                return null;
            }

            UserParameterService service = new UserParameterService();
            string upperFormId = formId.ToUpperInvariant();
            string paraInfo = service.Load(ctx, upperFormId, userId, NotePrintParaKey);
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(paraInfo))
            {
                return paraInfo;
            }

            paraInfo = service.Load(ctx, upperFormId, -1L, NotePrintParaKey);
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(paraInfo))
            {
                return paraInfo;
            }

            // 兼容原有,单据启用的打印参数
            string sOldKey = NotePrintParaKey + upperFormId.GetHashCode();
            paraInfo = service.Load(ctx, sOldKey, userId);
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(paraInfo))
            {
                return paraInfo;
            }

            paraInfo = service.Load(ctx, sOldKey, -1L);
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(paraInfo))
            {
                return paraInfo;
            }

            sOldKey = NotePrintParaKey + formId.GetHashCode();
            paraInfo = service.Load(ctx, sOldKey, userId);
            return paraInfo;
        }

        /// <summary>
        /// 获取当前用户下打印模板权限配置
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <param name="formId">单据标识</param>
        /// <param name="userId">用户标识</param>
        /// <returns>打印模板权限配置</returns>
        public Dictionary<string, string> GetPermissionTemplates(Context ctx, string formId, long userId)
        {
            // 获取打印模板列表
            var templates = this.GetTemplatesByFormId(ctx, formId);
            // A null or empty template list is returned as is; no setting or
            // ValidateNotePermission false returns all templates; otherwise only those
            // NoteTemplateEnable accepts are kept.
            if (templates == null || templates.Count <= 0)
            {
                return templates;
            }

            // GetPrintTemplateSetting uses the note branch, so Excel permissions do not affect
            // this list.
            var ptmplSetting = this.GetPrintTemplateSetting(ctx, formId, userId);

            if (ptmplSetting == null || !ptmplSetting.ValidateNotePermission)
            {
                return templates;
            }

            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (var kvp in templates)
            {
                if (ptmplSetting.NoteTemplateEnable(kvp.Key))
                {
                    result[kvp.Key] = kvp.Value;
                }
            }

            return result;
        }

        #endregion
        #endregion

        #region 分页持久化

        /// <summary>
        /// 保存页级数据
        /// </summary>
        /// <param name="ctx">用户上下文信息</param>
        /// <param name="pagePersistentInfo">页级数据</param>
        /// <returns>保存结果</returns>
        public ResultInfo SavePageData(Context ctx, NotePagePersistentInfo pagePersistentInfo)
        {
            // Page data methods only delegate to NotePagePersistentRepository.
            return new NotePagePersistentRepository(ctx).SavePageData(pagePersistentInfo);
        }

        /// <summary>
        /// 删除页级数据
        /// </summary>
        /// <param name="ctx">用户上下文信息</param>
        /// <param name="pagePersistentInfoList">页级数据列表</param>
        /// <returns>删除结果</returns>
        public ResultInfo DeletePageData(Context ctx, List<NotePagePersistentInfo> pagePersistentInfoList)
        {
            return new NotePagePersistentRepository(ctx).DeletePageData(pagePersistentInfoList);
        }
        #endregion

        #region 直接套打服务端（支持跨账套）

        /// <summary>
        /// 加载方案配置
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <param name="paraInfo">参数信息</param>
        /// <returns></returns>
        public ResultInfo<string> LoadDirectPrintPageSetting(Context ctx, UserParaInfo paraInfo)
        {
            // Direct-print page settings are read and saved by DirectPrintReposoitory.
            return new DirectPrintReposoitory(ctx).LoadPageSetting(paraInfo);
        }

        /// <summary>
        /// 保存方案配置
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <param name="paraSaveInfo">参数信息</param>
        /// <returns></returns>
        public ResultInfo SaveDirectPrintPageSetting(Context ctx, UserParaSaveInfo paraSaveInfo)
        {
            return new DirectPrintReposoitory(ctx).SavePageSetting(paraSaveInfo);
        }
        #endregion
        #region 导出pdf 导出次数控制 
        /// <summary>
        /// 当有配置打印次数字段是使用此接口传入单据id列表自动更新打印次数(View界面的导出PDF，一扫多查编辑界面的导出PDF)
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <param name="info">业务对象</param>
        /// <param name="billIds">单据ID列表</param>
        public void UpdatePrintExportTimes(Context ctx, BusinessInfo info, List<string> billIds)
        {
            // Increments the first field with ElementType 84865 by one for each bill, treating
            // null as 0, with one statement per id. String keys bind as AnsiString; any other key
            // type goes through Object2Int, so a non-numeric id becomes 0. Nothing happens without
            // the field or ids.
            if (info == null || ListUtils.IsEmpty(billIds))
            {
                return;
            }

            var field = info.GetFieldList().Where(o => ((Element)o).ElementType == 84865).FirstOrDefault();
            if (field == null)
            {
                return;
            }
            var sql = "";
            string pk = info.GetForm().PkFieldName;
            EnumPkFieldType pkFieldType = info.GetForm().PkFieldType;
            SqlParam param = null;
            foreach (var billid in billIds)
            {
                // The statement text is the same for every id; only the parameter changes.
                sql = $"update {field.TableName} set {field.FieldName} = isnull({field.FieldName},0) + 1 where {pk} = @FID ";
                if (pkFieldType == EnumPkFieldType.String)
                {
                    param = new SqlParam("@FID", KDDbType.AnsiString, billid);
                }
                else
                {
                    param = new SqlParam("@FID", KDDbType.Int32, ObjectUtils.Object2Int(billid, 0));
                }
                DBUtils.Execute(ctx, sql, param);
            }
        }
        #endregion
        #region 跨账套服务器方法
        /// <summary>
        /// The cross-account task methods below each create a NotePagePersistentRepository for the
        /// context and forward the call.
        /// </summary>
        public DynamicObjectCollection GetCrossPrintDataFileByTaskIds(Context ctx, string[] taskIds)
        {
            return new NotePagePersistentRepository(ctx).GetCrossPrintDataFileByTaskIds(taskIds);
        }

        public string CreatePrintCrossTask(Context ctx, PrintCrossParameter parameter)
        {
            return new NotePagePersistentRepository(ctx).CreatePrintCrossTask(parameter);
        }

        public void UpdatePrintCrossTaskStatus(Context ctx, PrintCrossParameter parameter)
        {
            new NotePagePersistentRepository(ctx).UpdatePrintCrossTaskStatus(parameter);
        }

        public string GetPrintCrossTaskStatus(Context ctx, string printCrossID)
        {
            return new NotePagePersistentRepository(ctx).GetPrintTaskEntryStatus(printCrossID);
        }

        public string CreatePrintCrossTaskEntry(Context ctx, PrintCrossEntry printCrossEntry)
        {
            return new NotePagePersistentRepository(ctx).CreatePrintCrossTaskEntry(printCrossEntry);
        }

        public ResultInfo SaveCrossTaskPageData(Context ctx, PrintCrossDetail printCrossDetail)
        {
            return new NotePagePersistentRepository(ctx).SaveCrossTaskPageData(printCrossDetail);
        }

        public ResultInfo<DynamicObjectCollection> GetCrossTaskPageTotalCount(Context ctx, List<string> taskIdList)
        {
            return new NotePagePersistentRepository(ctx).GetCrossTaskPageTotalCount(taskIdList);
        }

        public DynamicObjectCollection GetCrossTaskPrintDataByPage(Context ctx, string subTaskId, int pageIdx, int pageCount)
        {
            return new NotePagePersistentRepository(ctx).GetCrossTaskPrintDataByPage(subTaskId, pageIdx, pageCount);
        }

        public DynamicObjectCollection GetPrintCrossTaskIds(Context ctx, string[] taskIds)
        {
            return new NotePagePersistentRepository(ctx).GetPrintCrossTaskIds(taskIds);
        }
        public void UpdatePrintCrossTaskProcess(Context ctx, string printCrossID, int itemCount)
        {
            new NotePagePersistentRepository(ctx).UpdatePrintCrossTaskProcess(printCrossID, itemCount);
        }

        public PrintCrossParameter GetPrintCrossTask(Context ctx, string printCrossID)
        {
            return new NotePagePersistentRepository(ctx).GetPrintCrossTask(printCrossID);
        }

        public string GetNotePrintFilesByFileId(Context ctx, string fileId)
        {
            return new NotePagePersistentRepository(ctx).GetNotePrintFilesByFileId(fileId);
        }
        /// <summary>
        /// Deletes the data files recorded for the given detail ids; rows without
        /// FPRINTDATAFILENAME or with an empty name are skipped.
        /// </summary>
        public void DeleteNotePrintFile(Context ctx, string[] detailIds)
        {
            var fileNameCol = GetCrossPrintDataFileByTaskIds(ctx, detailIds);
            foreach (var row in fileNameCol)
            {
                if (row != null && row.DynamicObjectType.Properties.ContainsKey("FPRINTDATAFILENAME"))
                {
                    var fileName = ObjectUtils.Object2String(row["FPRINTDATAFILENAME"]);
                    if (!StringUtils.IsEmpty(fileName))
                    {
                        // Each file name is resolved under the physical temp file folder before
                        // FileUtil.DeleteFile removes it.
                        var folder = PathUtils.GetPhysicalPath(KeyConst.TEMPFILEPATH);
                        var fullPath = Path.Combine(folder, fileName);
                        FileUtil.DeleteFile(fullPath);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// 打印操作运行时信息
        /// </summary>
        private class PrintOperationRuntimeInfo
        {
            /// <summary>
            /// Candidate bills for the current setting; reassigned per bill in default mode and
            /// shrunk by GenerateOperationItem in print-once mode.
            /// </summary>
            public List<string> BillIds;
            /// <summary>
            /// When true, a bill matched by one advanced setting is not offered to later ones.
            /// </summary>
            public bool OnlyPrintOnceByFilter;
            /// <summary>
            /// Bill facts from GetDefaultValidation keyed by bill id, consulted for print-count
            /// limits.
            /// </summary>
            public Dictionary<string, ValidationResult> SuccessResult;
            /// <summary>
            /// Items already assigned to each bill during this call, added to PrintedCount when
            /// checking limits.
            /// </summary>
            public Dictionary<string, int> RuntimePrintCnt;
            /// <summary>
            /// Visible template ids and names for the form; templates outside it are rejected.
            /// </summary>
            public Dictionary<string, string> CurFormTemplateIdSet;
            /// <summary>
            /// Collects one line per skipped setting or bill; returned only when no item is
            /// produced.
            /// </summary>
            public StringBuilder ErrMessageBuilder;
        }
    }
}
