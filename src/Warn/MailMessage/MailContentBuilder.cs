/*
 * Turns the results of a warning scheme into an HTML table for an e-mail body. CreatMailContent
 * loads the scheme's display fields and works out their column titles. It then loads the current
 * user's message rows and joins BuilderHeader's output with BuilderBody's. BuilderHeader opens the
 * table and writes the title row; BuilderBody writes the data rows, an optional summary row, and
 * closes the table. GetOrderDyCollection builds a runtime row type from the message-content
 * metadata, fills it from each row's JSON data, and applies the scheme's sort orders. The
 * field-name dictionary and the two report flags are instance state that the later steps read.
 */
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.GroupElement;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Core.Warn.PlugIn;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Kingdee.BOS.App.Core.Warn.MailMessage
{
    /// <summary>
    /// 预警邮件消息内容构造类
    /// </summary>
    public class MailContentBuilder
    {
        /// <summary>
        /// 报表类预警信息集合
        /// </summary>
        public WarnDisplayFieldCollection WarnDisplayFieldCollection { get; set; }

        /// <summary>
        /// 消息字段值集合
        /// </summary>
        public List<WarnDisplayFieldValueCollection> DisplayFieldValueCollection { get; set; }

        /// <summary>
        /// 预警方案ID
        /// </summary>
        public string WarnId { get; set; }

        /// <summary>
        /// 明细消息ID
        /// </summary>
        public string MessageId { get; set; }

        /// <summary>
        /// 用户ID
        /// </summary>
        public long UserID { get; set; }

        /// <summary>
        /// 是否为简单报表类邮件
        /// </summary>
        private bool _iSSimpleReport = false;

        /// <summary>
        /// 是否为SQL类邮件
        /// </summary>
        private bool _iSSQLReport = false;

        /// <summary>
        /// Key名称对应字典
        /// </summary>
        public Dictionary<string, string> FieldKeyNameDic { get; set; }

        /// <summary>
        /// 存储简单报表类和SQL报表类可变参数
        /// </summary>
        private List<WarnMessageVeriable> WarnMsgVeriable { get; set; }

        /// <summary>
        /// 方案设计关联的插件代理
        /// </summary>
        protected WarnSolutionEditPlugInProxy PlugInProxy { get; set; }

        /// <summary>
        /// 上下文对象
        /// </summary>
        public Context Context { get; set; }

        /// <summary>
        /// 业务对象的元数据实例池
        /// </summary>
        private Dictionary<string, FormMetadata> dctObjectMetaData = new Dictionary<string, FormMetadata>();

        /// <summary>
        /// Stores the identifiers that the loading calls need later. FieldKeyNameDic starts empty;
        /// SetFieldKeyNameDic fills it during CreatMailContent.
        /// </summary>
        public MailContentBuilder(Context ctx, string warnId, string messageId, long userID)
        {
            Context = ctx;
            WarnId = warnId;
            MessageId = messageId;
            UserID = userID;
            FieldKeyNameDic = new Dictionary<string, string>();
        }

        /// <summary>
        /// 创建邮件内容
        /// </summary>
        public string CreatMailContent()
        {
            // An empty string is returned when the scheme has no usable display fields, so the
            // caller gets no table at all.
            string mailContent = string.Empty;

            //业务数据模型
            IWarnService warnService = ServiceFactory.GetService<IWarnService>(Context);
            WarnDisplayFieldCollection = warnService.GetWarnDisplayFieldByWarnID(Context, WarnId);
            IMetaDataService metaService = ServiceFactory.GetMetaDataService(Context);
            // && binds tighter than ||, so this reads "null, or empty, or exactly one field whose
            // Id is 0". A single field with Id 5 passes; two fields where the first has Id 0 also
            // pass.
            if (WarnDisplayFieldCollection == null || WarnDisplayFieldCollection.Count == 0 || WarnDisplayFieldCollection.Count == 1 && WarnDisplayFieldCollection[0].Id == 0)
            {
                return mailContent;
            }
            //设置单据元数据
            BusinessInfo businessInfo = SetWarnMsgVeriable(warnService, metaService);

            //设置对应key的名称
            SetFieldKeyNameDic(Context, businessInfo);

            //获取用户对应的消息记录
            DisplayFieldValueCollection = warnService.GetWarnDisFieldValueListByUserID(Context, WarnId, MessageId, UserID);

            //创建表头
            string header = BuilderHeader();

            //创建表体
            string body = BuilderBody();

            // The header leaves tbody and table open and the body closes them, so the two strings
            // are only valid HTML when joined in this order.
            mailContent = header + body;

            return mailContent;
        }

        /// <summary>
        /// Relies on CreatMailContent having loaded WarnDisplayFieldCollection and
        /// DisplayFieldValueCollection. The column order of each row follows
        /// WarnDisplayFieldCollection, the same loop order BuilderHeader uses, so cells line up
        /// with their titles.
        /// </summary>
        public string BuilderBody()
        {
            string strAllbody = string.Empty;
            if (DisplayFieldValueCollection == null || DisplayFieldValueCollection.Count == 0)
            {
                // With no rows, an empty row is still emitted so the tags that BuilderHeader
                // opened are closed.
                return strAllbody + "<tr></tr></tbody></table>";
            }

            //排序
            List<DynamicObject> orderCollection = GetOrderDyCollection();
            if (orderCollection != null && orderCollection.Count > 0)
            {
                int rowIndex = 1;
                foreach (DynamicObject item in orderCollection)
                {
                    // The first cell is a 1-based running number that matches the sequence column
                    // added in the header. The third row gets 3, whatever its data.
                    string outTr = string.Format("<tr>" + "<td>{0}</td>", rowIndex);
                    foreach (WarnDisplayField disField in WarnDisplayFieldCollection)
                    {
                        string key = string.Empty;
                        // Fields from the warning scheme itself are stored on the row under their
                        // full key with the dots removed. For example, "WS.FTitle" is read as
                        // "WSFTitle"; GetOrderDyCollection registers the field under the same
                        // name.
                        if (disField.FullKey.StartsWith("WS."))
                        {
                            key = disField.FullKey.Replace(".", "");
                        }
                        else
                        {
                            key = disField.Key;
                        }

                        string sValue = ObjectUtils.GetString(item[key]);
                        // Values are HTML-encoded so that text from the data cannot inject markup
                        // into the mail.
                        outTr += string.Format(@"<td>{0}</td>", WebUtility.HtmlEncode(sValue));
                    }
                    outTr += "</tr>";
                    strAllbody += outTr;
                    rowIndex++;
                }
                //处理统计行
                bool exists = WarnDisplayFieldCollection.Exists(x => !ObjectUtils.IsNullOrEmptyOrWhiteSpace(x.TotalSet));
                if (exists)
                {
                    strAllbody += CreateSummaryLine(orderCollection); //头加个序号列
                }
            }
            strAllbody += "</tbody></table>";

            return strAllbody;
        }

        /// <summary>
        /// 创建统计行
        /// </summary>
        /// <returns></returns>
        private string CreateSummaryLine(List<DynamicObject> orderCollection)
        {
            string summaryLine = string.Empty;
            foreach (WarnDisplayField item in WarnDisplayFieldCollection)
            {
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(item.TotalSet))
                {
                    summaryLine += "<td></td>";
                    continue;
                }
                else if (StringUtils.EqualsIgnoreCase(item.TotalSet, "SUM"))
                {
                    var columnvalue = CalculateSum(orderCollection, item);
                    summaryLine += string.Format(@"<td style=""font-weight: bold;"">{0}</td>", columnvalue);
                    continue;
                }
                else if (StringUtils.EqualsIgnoreCase(item.TotalSet, "COUNT"))
                {
                    // COUNT is the number of rows, whatever the column holds; blank or non-numeric
                    // cells are counted too.
                    summaryLine += string.Format(@"<td style=""font-weight: bold;"">{0}</td>", orderCollection.Count);
                    continue;
                }
                else if (StringUtils.EqualsIgnoreCase(item.TotalSet, "MAX"))
                {
                    var columnvalue = CalculateMax(orderCollection, item);
                    summaryLine += string.Format(@"<td style=""font-weight: bold;"">{0}</td>", columnvalue);
                    continue;
                }
                else if (StringUtils.EqualsIgnoreCase(item.TotalSet, "MIN"))
                {
                    var columnvalue = CalculateMin(orderCollection, item);
                    summaryLine += string.Format(@"<td style=""font-weight: bold;"">{0}</td>", columnvalue);
                    continue;
                }
                else if (StringUtils.EqualsIgnoreCase(item.TotalSet, "AVG"))
                {
                    var columnvalue = CalculateAvg(orderCollection, item);
                    summaryLine += string.Format(@"<td style=""font-weight: bold;"">{0}</td>", columnvalue);
                    continue;
                }
            }
            //加个空td在最前面，因为序号列统计行为空
            summaryLine = string.Format(@"<tr><td></td>{0}</tr>", summaryLine);
            return summaryLine;
        }

        /// <summary>
        /// Values that do not parse as double count as 0 but still add to the divisor. For example,
        /// 10, 20 and "abc" give 30 / 3 = 10. A zero sum short-circuits to 0, which also avoids
        /// dividing by a zero count.
        /// </summary>
        private double CalculateAvg(List<DynamicObject> orderCollection, WarnDisplayField disField)
        {
            double sumColumn = 0;
            double resValue = 0;
            foreach (DynamicObject item in orderCollection)
            {
                double columnvalue = 0;
                double.TryParse(ObjectUtils.GetString(item[disField.Key]), out columnvalue);
                sumColumn += columnvalue;
            }

            if (sumColumn != 0)
            {
                resValue = sumColumn / orderCollection.Count;
            }
            return resValue;
        }

        /// <summary>
        /// Seeds the result with the first row, so the caller must pass a non-empty list;
        /// BuilderBody only calls this after checking Count &gt; 0. Unparsable cells become 0 and
        /// take part, so "x" and 5 give a minimum of 0.
        /// </summary>
        private double CalculateMin(List<DynamicObject> orderCollection, WarnDisplayField disField)
        {
            double resValue = 0;
            double.TryParse(ObjectUtils.GetString(orderCollection[0][disField.Key]), out resValue);
            foreach (DynamicObject item in orderCollection)
            {
                double columnvalue = 0;
                double.TryParse(ObjectUtils.GetString(item[disField.Key]), out columnvalue);
                if (columnvalue < resValue)
                {
                    resValue = columnvalue;
                }
            }
            return resValue;
        }

        /// <summary>
        /// Same seeding and parsing rules as CalculateMin. Values 3, 8 and "n/a" give 8; an
        /// all-negative column containing one unparsable cell gives 0.
        /// </summary>
        private double CalculateMax(List<DynamicObject> orderCollection, WarnDisplayField disField)
        {
            double resValue = 0;
            double.TryParse(ObjectUtils.GetString(orderCollection[0][disField.Key]), out resValue);
            foreach (DynamicObject item in orderCollection)
            {
                double columnvalue = 0;
                double.TryParse(ObjectUtils.GetString(item[disField.Key]), out columnvalue);
                if (columnvalue > resValue)
                {
                    resValue = columnvalue;
                }
            }
            return resValue;
        }

        /// <summary>
        /// Reads each row by the display field's Key and treats unparsable or empty values as 0.
        /// For example, 1.5, "", 2 sums to 3.5.
        /// </summary>
        private double CalculateSum(List<DynamicObject> orderCollection, WarnDisplayField disField)
        {
            double sumColumn = 0;
            foreach (DynamicObject item in orderCollection)
            {
                double columnvalue = 0;
                double.TryParse(ObjectUtils.GetString(item[disField.Key]), out columnvalue);
                sumColumn += columnvalue;
            }

            return sumColumn;
        }

        /// <summary>
        /// 获取转换后的列表
        /// </summary>
        /// <returns></returns>
        private List<DynamicObject> GetOrderDyCollection()
        {
            // Returns the value rows turned into DynamicObjects and sorted. Columns come from a
            // runtime copy of the message-content form with one field added per named display
            // field.
            List<DynamicObject> resDyObjectCollection = new List<DynamicObject>();

            IMetaDataService metaService = ServiceFactory.GetMetaDataService(this.Context);
            IWarnService warnService = ServiceFactory.GetService<IWarnService>(Context);
            //取到单据消息体元数据
            FormMetadata metaDataSource = metaService.Load(this.Context, "BAS_WarnMsgContent", true) as FormMetadata;
            BusinessInfo businessInfo = metaDataSource.BusinessInfo;

            //拷贝出来一份新的数据
            BusinessInfo businessInfoNew = (BusinessInfo)ObjectUtils.CreateCopy(businessInfo);

            // The LCID as text, for example "2052", is compared with the "Key" entries of
            // multilingual JSON values in SetUnOrderEntityValue.
            string userLocale = ObjectUtils.GetString(this.Context.UserLocale.LCID);
            //取得元数据实体分录
            Entity dataObjectEntry = businessInfoNew.GetEntity("FEntity");

            foreach (WarnDisplayField item in WarnDisplayFieldCollection)
            {
                string key = string.Empty;
                string fieldName = string.Empty;
                if (item.FullKey.StartsWith("WS."))
                {
                    // Display fields that got no entry in FieldKeyNameDic are skipped, so no
                    // column is created for them.
                    if (!FieldKeyNameDic.TryGetValue(item.FullKey, out fieldName))
                    {
                        continue;
                    }
                    key = item.FullKey.Replace(".", "");
                }
                else
                {
                    if (!FieldKeyNameDic.TryGetValue(item.Key, out fieldName))
                    {
                        continue;
                    }
                    key = item.Key;
                }

                //根据类型创建字段
                Field field = (TextField)ObjectUtils.CreateCopy(businessInfoNew.GetField("FText"));
                //type
                Field disFieldInfo = businessInfoNew.GetField(item.Key);
                if (disFieldInfo != null)
                {
                    if (disFieldInfo.FieldType == 56 || disFieldInfo.FieldType == 106)
                    {
                        if (disFieldInfo.ElementType != 16)
                        {
                            field = (DecimalField)ObjectUtils.CreateCopy(businessInfoNew.GetField("FDecimal"));
                        }
                    }
                }

                // Any column with an aggregate is forced to decimal and registered as a group-sum
                // column on FEntity. The sum type is derived from TotalSet, and Precision is set
                // to -1.
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(item.Key) && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(item.TotalSet))
                {
                    field = (DecimalField)ObjectUtils.CreateCopy(businessInfoNew.GetField("FDecimal")); //汇总必须用decimal
                    //统计哪一列
                    GroupSumColumn groupSumColumn1 = new GroupSumColumn();
                    groupSumColumn1.FieldKey = key;
                    groupSumColumn1.Precision = -1;
                    groupSumColumn1.SumType = WarnUtils.GetSumType(item.TotalSet);
                    dataObjectEntry.GroupColumnInfo.AddGroupSumColumn(groupSumColumn1);
                }

                //拷贝字段信息
                SetFieldProperty(fieldName, key, field, businessInfoNew);
                //添加
                businessInfoNew.Add(field);
            }

            //创建一个空的动态实体
            var newFormType = businessInfoNew.GetDynamicObjectType();
            DynamicObject newDyObject = newFormType.CreateInstance() as DynamicObject;
            DynamicObjectCollection newDyCollection = newDyObject["Entity"] as DynamicObjectCollection;
            foreach (var item in DisplayFieldValueCollection) //遍历出来是每一行的数据
            {
                // Each WarnDisplayFieldValueCollection becomes one DynamicObject. Rows go into
                // resDyObjectCollection, not into the entity collection of newDyObject.
                SetUnOrderEntityValue(newDyCollection, resDyObjectCollection, userLocale, item);
            }
            //获取排序
            WarnDispayFieldOrderCollection orderCollection = warnService.GetWarnDisplayFieldOrderList(this.Context, WarnId);
            // Each order entry re-sorts the whole list. Enumerable.OrderBy is stable, so the last
            // applicable entry becomes the primary key and earlier ones break its ties. Sorting A
            // ascending, then B descending, gives rows by B descending and, within equal B, by A
            // ascending.
            foreach (WarnDispayFieldOrder item in orderCollection)
            {
                // Keys that are not a property of the rows are ignored, and so is the whole loop
                // when there are no rows.
                if (resDyObjectCollection.Count > 0 && DynamicObjectUtils.Contains(resDyObjectCollection[0], item.Key))
                {
                    //需要把约当数据对象进行排序
                    resDyObjectCollection = GetOrderDynamicObject(resDyObjectCollection, item.Key, item.DisplayOrder);
                }
            }
            return resDyObjectCollection;
        }

        /// <summary>
        /// 逐行设置字段值
        /// </summary>
        /// <param name="dataObjectEntry"></param>
        /// <param name="toOrderCollection"></param>
        /// <param name="localeId"></param>
        /// <param name="item"></param>
        private void SetUnOrderEntityValue(DynamicObjectCollection dataObjectEntry, List<DynamicObject> toOrderCollection, string localeId, WarnDisplayFieldValueCollection item)
        {
            DynamicObject newDyRow = dataObjectEntry.DynamicCollectionItemPropertyType.CreateInstance() as DynamicObject;
            //setvalue
            string jsonValue = item.Data;
            Dictionary<string, object> dict = JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonValue);

            foreach (var dictItem in dict) //遍历出来是每一行的数据，拆成单列数据 dictItem.key
            {
                if (DynamicObjectUtils.Contains(newDyRow, dictItem.Key))
                {
                    // An array value is treated as a list of {Key, Value} pairs per locale, and
                    // only the pair whose Key equals localeId is used. With localeId "1033",
                    // [{"Key":"2052","Value":"A"},{"Key":"1033","Value":"B"}] stores "B". If no
                    // pair matches, the property keeps its default value.
                    if (dictItem.Value is JArray)
                    {
                        JArray jsonScrValues = (JArray)dictItem.Value;
                        foreach (JToken jsonItem in jsonScrValues)
                        {
                            if (ObjectUtils.GetString(jsonItem["Key"]) == localeId)
                            {
                                newDyRow[dictItem.Key] = ObjectUtils.GetString(jsonItem["Value"]);
                            }
                        }
                    }
                    else
                    {
                        newDyRow[dictItem.Key] = dictItem.Value;
                    }
                }
            }
            //设置固定的4个key对应的值
            if (DynamicObjectUtils.Contains(newDyRow, "FTitle"))
            {
                newDyRow["FTitle"] = item.Title;
            }
            if (DynamicObjectUtils.Contains(newDyRow, "FContent"))
            {
                newDyRow["FContent"] = item.Content;
            }

            // These two are set without a Contains check, so the message-content form must define
            // FMessageID and FidMsgID.
            newDyRow["FMessageID"] = item.MessageID;
            newDyRow["FidMsgID"] = item.FidMsgID;
            if (DynamicObjectUtils.Contains(newDyRow, "FProcessStatus"))
            {
                // Status codes 0, 1 and 2 become localized text; any other code leaves the
                // property unset.
                switch (item.ProcessStatus)
                {
                    case 0:
                        newDyRow["FProcessStatus"] = ResManager.LoadKDString("未处理", "002014030031738", SubSystemType.BOS);
                        break;
                    case 1:
                        newDyRow["FProcessStatus"] = ResManager.LoadKDString("已处理", "002014030031739", SubSystemType.BOS);
                        break;

                    case 2:
                        newDyRow["FProcessStatus"] = ResManager.LoadKDString("部分处理", "00215181000005674", SubSystemType.BOS);
                        break;
                }
            }

            toOrderCollection.Add(newDyRow);
        }

        /// <summary>
        /// 创建初始的表头
        /// </summary>
        /// <returns></returns>
        public string BuilderHeader()
        {
            string strAllBody = "<table style=\"border-collapse: collapse;\" border=\"2\">";
            strAllBody += "<tbody>" + "<tr>";

            string header = string.Format("<th width={0}>{1}</th>", 50, ResManager.LoadKDString("序号", "002002030026728", SubSystemType.BOS));
            string trEnd = "</tr>";
            foreach (WarnDisplayField item in WarnDisplayFieldCollection)
            {
                string keyName = string.Empty;
                if (item.FullKey.StartsWith("WS."))
                {
                    // TryGetValue leaves keyName null when no title was found; the encode and
                    // format then produce an empty title cell.
                    FieldKeyNameDic.TryGetValue(item.FullKey, out keyName);
                }
                else
                {
                    FieldKeyNameDic.TryGetValue(item.Key, out keyName);
                }
                // Columns without a configured width default to 150. A configured FieldWidth is
                // written into the attribute as it stands.
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(item.FieldWidth))
                {
                    header += string.Format("<th width={0}>{1}</th>", 150, WebUtility.HtmlEncode(keyName));
                }
                else
                {
                    header += string.Format("<th width={0}>{1}</th>", item.FieldWidth, WebUtility.HtmlEncode(keyName));
                }
            }

            return strAllBody + header + trEnd;
        }

        /// <summary>
        /// 根据方案编码获取消息体
        /// </summary>
        /// <param name="service"></param>
        /// <param name="metaService"></param>
        /// <returns></returns>
        private BusinessInfo SetWarnMsgVeriable(IWarnService service, IMetaDataService metaService)
        {
            string warnObj = service.GetWarnObjectByWarnid(this.Context, WarnId);
            string dataSourceId = GetDataSourceID(this.Context, warnObj);
            FormMetadata metadata = metaService.Load(this.Context, dataSourceId, true) as FormMetadata;
            BusinessInfo businessInfo = metadata.BusinessInfo;
            if (metadata.ModelTypeSubId == 900)
            {
                _iSSimpleReport = true;

                // The plug-in proxy is only registered for simple reports. It is set before the
                // report's filter variables are fetched.
                this.RegisterPlugInProxy(this.Context, warnObj);
                WarnMsgVeriable = GetReportFilterField(Context);
            }
            else if (metadata.ModelTypeSubId == 903)
            {
                _iSSQLReport = true;
                Form form = businessInfo.GetForm();
                // For SQL reports, the variables are derived from the data source's form element.
                WarnMsgVeriable = GetSqlRptVeriable(this.Context, form);
            }

            return businessInfo;
        }

        /// <summary>
        /// 获取字段与字段标题的对应关系
        /// </summary>
        private void SetFieldKeyNameDic(Context ctx, BusinessInfo businessInfo)
        {
            //此key为key,即字段的Key值或参数的Key值
            if (WarnDisplayFieldCollection == null || WarnDisplayFieldCollection.Count == 0) return;

            IMetaDataService metaService = ServiceFactory.GetMetaDataService(ctx);
            FormMetadata metaDataSource = metaService.Load(ctx, "BAS_WarnSolution", true) as FormMetadata;

            //从表单元数据获取
            foreach (WarnDisplayField item in WarnDisplayFieldCollection)
            {
                if (item.FullKey.StartsWith("WS."))
                {
                    string keyWsName = GetFieldName(item, metaDataSource.BusinessInfo);
                    if (!FieldKeyNameDic.ContainsKey(item.FullKey))
                        FieldKeyNameDic.Add(item.FullKey, keyWsName);
                }
                else
                {
                    string keyName = GetFieldName(item, businessInfo);
                    SetDisplayFieldLink(item, businessInfo);
                    if (!FieldKeyNameDic.ContainsKey(item.Key))
                        FieldKeyNameDic.Add(item.Key, keyName);
                }
            }
        }

        /// <summary>
        /// 获取字段的名称
        /// </summary>
        /// <param name="displayField"></param>
        /// <param name="businessInfo"></param>
        /// <returns></returns>
        private string GetFieldName(WarnDisplayField displayField, BusinessInfo businessInfo)
        {
            string key = displayField.Key;
            string fieldName = string.Empty;
            if (StringUtils.EqualsIgnoreCase(businessInfo.GetForm().PkFieldName, key))
            {
                return "内码";
            }
            if (businessInfo.GetField(key) != null)
            {
                // A key that matches no field in this metadata leaves the name empty unless a
                // later step sets it.
                fieldName = (string)((Element)businessInfo.GetField(key)).Name;
            }

            switch (key)
            {
                case "FTitle":
                    fieldName = ResManager.LoadKDString("明细标题", "00215132030033840", SubSystemType.BOS);
                    break;
                case "FContent":
                    fieldName = ResManager.LoadKDString("明细正文", "00215132030033841", SubSystemType.BOS);
                    break;
                case "FProcessStatus":
                    fieldName = ResManager.LoadKDString("状态", "002011030004588", SubSystemType.BOS);
                    break;
                case "FSeq":
                    fieldName = ResManager.LoadKDString("序号", "002014030024316", SubSystemType.BOS);
                    break;
            }

            if (_iSSimpleReport || _iSSQLReport) // 如果是明细报表或自定义SQL预警时
            {
                WarnMessageVeriable deskInfo = WarnMsgVeriable.FindLast(x => { return x.Key == displayField.FullKey; });
                if (deskInfo != null)
                {
                    fieldName = deskInfo.Name;
                }
            }
            return fieldName;
        }

        /// <summary>
        /// 获取预警对象的数据源表单标识
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="strFormId"></param>
        private string GetDataSourceID(Context ctx, string strFormId)
        {
            string billformid = string.Empty;

            WarnForm warnForm = null;
            if (!string.IsNullOrWhiteSpace(strFormId))
            {
                FormMetadata businessObject = GetFormMetadata(ctx, strFormId);

                warnForm = (WarnForm)businessObject.BusinessInfo.GetForm();

                billformid = warnForm.DataSourceId;
            }
            return billformid;
        }

        private FormMetadata GetFormMetadata(Context ctx, string formid)
        {
            IMetaDataService metaService = ServiceFactory.GetMetaDataService(ctx);
            FormMetadata businessObject = (FormMetadata)metaService.Load(ctx, formid, true);
            return businessObject;
        }

        /// <summary>
        /// 注册预警方案设计输出管理关联的插件
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="warnobj"></param>
        protected void RegisterPlugInProxy(Context ctx, string warnobj)
        {
            if (warnobj != null && !StringUtils.IsEmpty(warnobj.ToString()))
            {
                FormMetadata metaData = GetBizObjectMetaData(ctx, warnobj.ToString());
                List<AbstractWarnSolutionEditPlugIn> lstPlugIns = WarnPlugInHelper.CreateWarnPlugIns<AbstractWarnSolutionEditPlugIn>((metaData.BusinessInfo.GetForm() as WarnForm).WarnSolutionEditPlugins);
                // 预警信息取源表单默认启用第一个过滤方案和显示方案
                FormMetadata formMetaData = null;

                string dataSouceId = GetDataSourceID(ctx, warnobj);

                if (!StringUtils.IsEmpty(dataSouceId))
                {
                    formMetaData = GetBizObjectMetaData(ctx, dataSouceId);
                }
                Type t = TypesContainer.GetOrRegister("Kingdee.BOS.Web.List.TreeListView,Kingdee.BOS.Web");
                IDynamicFormView view = (IDynamicFormView)Activator.CreateInstance(t);

                foreach (var item in lstPlugIns)
                {
                    item.SetContext(ctx, formMetaData, view);
                }

                this.PlugInProxy = new WarnSolutionEditPlugInProxy(lstPlugIns);
            }
        }

        /// <summary>
        /// 获取简单报表类的可变参数
        /// </summary>
        /// <returns></returns>
        private List<WarnMessageVeriable> GetReportFilterField(Context ctx)
        {
            // The helper type is resolved by name at runtime. If it does not implement
            // IMailHelpPlugIn, an empty list is returned instead of null.
            List<WarnMessageVeriable> warnMsgVeriable = new List<WarnMessageVeriable>();
            Type t = TypesContainer.GetOrRegister("Kingdee.BOS.Business.PlugIn.Warn.WarnMsgDisplayPlugInHelper,Kingdee.BOS.Business.PlugIn");
            IMailHelpPlugIn plugInProxy = Activator.CreateInstance(t) as IMailHelpPlugIn;

            if (plugInProxy != null)
            {
                warnMsgVeriable = plugInProxy.GetReportFilterField(ctx, WarnId);
            }
            return warnMsgVeriable;
        }

        /// <summary>
        /// Caches metadata per id for the life of this builder, so repeated lookups of the same
        /// form load it once. A null load result is cached as well.
        /// </summary>
        protected FormMetadata GetBizObjectMetaData(Context ctx, string strObjectTypeId)
        {
            if (dctObjectMetaData.ContainsKey(strObjectTypeId))
            {
                return dctObjectMetaData[strObjectTypeId];
            }

            IMetaDataService metaService = ServiceFactory.GetMetaDataService(ctx);
            FormMetadata businessObject = (FormMetadata)metaService.Load(ctx, strObjectTypeId, true);
            dctObjectMetaData[strObjectTypeId] = businessObject;
            return businessObject;
        }

        /// <summary>
        /// 得到过滤窗口元数据
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="formMetaData"></param>
        /// <returns></returns>
        protected FormMetadata GetFilterFormMetadata(Context ctx, FormMetadata formMetaData)
        {
            // Forms with no filter object of their own fall back to the common filter form.
            string filterFormId = formMetaData.BusinessInfo.GetForm().FilterObject;
            if (filterFormId == null || filterFormId.Length == 0)
            {
                filterFormId = "BOS_CommonFilter";
            }

            return GetBizObjectMetaData(ctx, filterFormId);
        }

        /// <summary>
        /// 设置字段的属性
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="disFieldKey"></param>
        /// <param name="field"></param>
        /// <param name="businessInfo"></param>
        private void SetFieldProperty(string fieldName, string disFieldKey, Field field, BusinessInfo businessInfo)
        {
            field.Key = disFieldKey;
            field.PropertyName = disFieldKey;
            field.EntityKey = "FEntity";
            field.Entity = businessInfo.GetEntity("FEntity");
            field.Name = new LocaleValue(fieldName, this.Context.UserLocale.LCID);
        }

        /// <summary>
        /// Marks a display field as a link when it is a bill-number field, or when the form has
        /// ElementType 400 and the field is its number field. The flag is only ever set to true
        /// here, never cleared.
        /// </summary>
        public void SetDisplayFieldLink(WarnDisplayField displayField, BusinessInfo businessInfo)
        {
            //判断字段是否是编码字段，如果是则显示为链接
            Form formInfo = businessInfo.GetForm();
            Kingdee.BOS.Core.Metadata.FieldElement.Field fieldValue = businessInfo.GetField(displayField.Key);
            if (fieldValue is Kingdee.BOS.Core.Metadata.FieldElement.BillNoField)
            {
                displayField.isLink = true;
            }
            if (formInfo.ElementType == 400)
            {
                if (fieldValue != null && StringUtils.EqualsIgnoreCase(formInfo.NumberFieldKey, fieldValue.Key))
                {
                    displayField.isLink = true;
                }
            }
            return;
        }

        /// <summary>
        /// Same runtime helper lookup as GetReportFilterField, passing the data source form.
        /// Returns an empty list if the helper cannot be created as IMailHelpPlugIn.
        /// </summary>
        public List<WarnMessageVeriable> GetSqlRptVeriable(Context ctx, Form dataSrouceForm)
        {
            List<WarnMessageVeriable> warnMsgVeriable = new List<WarnMessageVeriable>();
            Type t = TypesContainer.GetOrRegister("Kingdee.BOS.Business.PlugIn.Warn.WarnMsgDisplayPlugInHelper,Kingdee.BOS.Business.PlugIn");
            IMailHelpPlugIn plugInProxy = Activator.CreateInstance(t) as IMailHelpPlugIn;
            if (plugInProxy != null)
            {
                warnMsgVeriable = plugInProxy.GetSqlRptVeriable(ctx, dataSrouceForm);
            }
            return warnMsgVeriable;
        }

        /// <summary>
        /// 对动态对象进行排序
        /// </summary>
        /// <param name="dc"></param>
        /// <param name="orderKey"></param>
        /// <param name="orderMethod"></param>
        /// <returns></returns>
        private List<DynamicObject> GetOrderDynamicObject(List<DynamicObject> dc, string orderKey, string orderMethod)
        {
            List<DynamicObject> resCollection = new List<DynamicObject>();

            DynamicObject[] array;
            if (orderMethod == "ASC")
            {
                array = dc.OrderBy(s => s[orderKey]).ToArray<DynamicObject>();
            }
            else
            {
                array = dc.OrderByDescending(s => s[orderKey]).ToArray<DynamicObject>();
            }

            for (int i = 0; i < array.Length; i++)
            {
                resCollection.Add(array[i]);
            }
            return resCollection;
        }
    }
}
