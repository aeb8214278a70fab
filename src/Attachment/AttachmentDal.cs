using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Log;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Drivers;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Kingdee.BOS.Core.Metadata.EntityElement;

namespace Kingdee.BOS.App.Core.Attachment
{
    /// <summary>
    /// Data access for attachments carried from source documents to the documents converted from
    /// them.
    /// </summary>
    class AttachmentDal
    {
        /// <summary>
        /// Returns attachment rows for the given source form and ids. Rows already copied to one of
        /// lstBillId of targetFormId are excluded, so repeated conversions do not carry the same
        /// file twice.
        /// </summary>
        public static DynamicObjectCollection GetAttachment(Context ctx, string srcFromId, AttachmenLevel level,
            string entryKey,List<string> lstSrcIds, string targetFormId, List<string> lstBillId)
        {
            var sql = "select t0.FID,t0.FInterId,t0.FBillType,t0.FEntryInterID from T_BAS_ATTACHMENT t0 ";
            var fil = GetFilter(srcFromId, level, entryKey,lstSrcIds,targetFormId,lstBillId);
            return DBUtils.ExecuteDynamicObject(ctx,sql+fil.Item1,null,null,CommandType.Text,fil.Item2.ToArray());
        }

        /// <summary>
        /// 复制附件
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="attInfos"></param>
        public static void CopyAttachment(Context ctx, List<ConvertAttachmentResultInfo> attInfos)
        {
            // 如果已有携带的附件，则移除
            if (attInfos == null)
            {
                return;
            }
            // Ids returned here are source attachment ids that already have a copy on a target
            // bill. Removing them before loading keeps a second conversion into the same target
            // from duplicating attachments.
            var lstCopyedAttchId = GetCopyedAttachmentIds(ctx, attInfos);
            if (lstCopyedAttchId.Count>0)
            {
                attInfos.RemoveAll(x=>lstCopyedAttchId.Contains(x.AttachmentId));
            }

            // Nothing left after removing copies: return before loading metadata or opening a data
            // manager.
            if (attInfos.Count == 0)
            {
                return;
            }

            var reader = new MetadataXmlReader(ctx);
            //生成表单对象
            var attFormMeta = (FormMetadata)reader.Load("BOS_Attachment", true, true);
            var dyType = attFormMeta.BusinessInfo.GetDynamicObjectType();
            var manager = DataManagerUtils.GetDataManager(dyType, new OLEDbDriver(ctx));
            // The sources are loaded by id in one batch. An id whose row no longer exists is
            // simply absent, and the loop below skips it.
            var attmnts = GetSrcAttachment(ctx, attInfos, manager);
            if (attmnts.Length == 0)
            {
                return;
            }

            var saveData = new List<DynamicObject>();
            int count = 0;
            var fDesPro = attFormMeta.BusinessInfo.GetField("FAttachmentDes");
            foreach (var attInfo in attInfos)
            {
                // The lookup is by id, so several attInfos that share one source attachment each
                // get their own copy, for example one per target bill.
                var attachment = attmnts.FirstOrDefault(x => ObjectUtils.Object2Int(x["Id"],0) == attInfo.AttachmentId);
                if (attachment== null)
                {
                    continue;
                }
                var srcId = ObjectUtils.Object2Int(attachment["Id"],0);
                var desAttachment = new DynamicObject(dyType);
                desAttachment["BillType"] = attInfo.TargetFormId;
                desAttachment["InterID"] = attInfo.TargetBillId;
                desAttachment["EntryInterID"] = attInfo.TargetEntityId;
                // A form-level attachment stores an empty entry key so that it is not tied to any
                // entry of the target.
                desAttachment["EntryKey"] = attInfo.Level == AttachmenLevel.FormLevel ? "" : attInfo.TargetEntityKey;
                desAttachment["BillNo"] = attInfo.TargetBillNo;
                // The copy is stamped with the server time and the current user, not with the
                // source's creation data.
                desAttachment["CreateTime"] = ServiceHelper.GetService<ITimeService>().GetSystemDateTime(ctx);
                desAttachment["AttachmentSize"] = attachment["AttachmentSize"];
                desAttachment["AttachmentName"] = attachment["AttachmentName"];
                desAttachment["AttachmentDes"] = attachment["AttachmentDes"];
                // Every copy starts in status "A" whatever the source's status was.
                desAttachment["FBillStatus"] = "A";
                desAttachment["Attachment"] = attachment["Attachment"];
                desAttachment["CreateMen_Id"] = ctx.UserId;
                desAttachment["FileId"] = attachment["FileId"];
                desAttachment["AliasFileName"] = attachment["AliasFileName"];
                desAttachment["ExtName"] = attachment["ExtName"];
                desAttachment["FileStorage"] = attachment["FileStorage"];
          
                desAttachment["IsAllowDownLoad"] = ObjectUtils.Object2Bool(attachment["IsAllowDownLoad"],false);

                // SourceId links the copy back to its source. GetCopyedAttachmentIds and the
                // not-exists filter in GetFilter both read it to detect copies already made.
                desAttachment["SourceId"]=attInfo.AttachmentId;

                var originBses = attachment["MultiLanguageText"] as LocalDynamicObjectCollection;
                var destBses = desAttachment["MultiLanguageText"] as LocalDynamicObjectCollection;
                // The target's multi-language rows are cleared and rebuilt from the source. Only
                // the locale and the FAttachmentDes text are carried over.
                if (!ListUtils.IsEmpty(originBses) && destBses != null)
                {
                    destBses.Clear();
                    var index = 0;
                    foreach (DynamicObject originBase in originBses)
                    {
                        var obj = new DynamicObject(originBase.DynamicObjectType);
                        obj["LocaleId"] = ObjectUtils.Object2Int(originBase["LocaleId"], 0);
                        obj[fDesPro.PropertyName] = ObjectUtils.Object2String(originBase[fDesPro.PropertyName]);
                        destBses.Add(obj);
                        index++;
                    }
                }
                saveData.Add(desAttachment);
                count++;
            }
            var saveService = new SaveService();
            // All copies are saved in one call. A failed save does not throw; the validation and
            // operation messages are joined and written to the log instead.
            var rst = saveService.Save(ctx, attFormMeta.BusinessInfo, saveData.ToArray());
            if (rst!=null && !rst.IsSuccess)
            {
                var log = ServiceHelper.GetService<ILogService>();
                var lstLog = new List<LogObject>();
                var vldErrors = string.Join(",", rst.ValidationErrors.Select(x => x.Message));
                var operrorTips = string.Join(",", rst.OperateResult.Where(x => !x.SuccessStatus).Select(x => x.Message));
                // The two message lists are concatenated without a separator. If both are
                // non-empty, the last validation message runs straight into the first operation
                // message.
                var msg = vldErrors + operrorTips;
                var lgObj = new LogObject
                {
                    Description = msg,
                    OperateName = "携带的附件保存失败",
                    ObjectTypeId = attFormMeta.BusinessInfo.GetForm().Id,
                    SubSystemId = attFormMeta.BusinessInfo.GetForm().SubsysId,
                    Environment = OperatingEnvironment.Client
                };
                lstLog.Add(lgObj);
                log.BatchWriteLog(ctx,lstLog);
            }
        }

        private static DynamicObject[] GetSrcAttachment(Context ctx, List<ConvertAttachmentResultInfo> attachmentInfos, IDataManager manager)
        {
            var attachmentIds = attachmentInfos.Select(x => x.AttachmentId).ToList().Distinct();
            var option = OperateOption.Create();
            // Metadata caching is turned off for this select.
            option.SetVariableValue("CacheMetadata", false);
            return manager.Select(attachmentIds, option).Cast<DynamicObject>().ToArray();
        }

        private static Tuple<string, List<SqlParam>> GetFilter(string formId, AttachmenLevel level, string entryKey, List<string> lstIds, string targetFormId, List<string> lstBillId)
        {
            var fil = string.Empty;
            var entryFil = string.Empty;
            var ret = new List<SqlParam>();
            ret.Add(new SqlParam("@FBillType", KDDbType.String, formId));
            if (!string.IsNullOrWhiteSpace(entryKey))
            {
                entryFil = " and t0.FEntryKey = @FEntryKey ";
                ret.Add(new SqlParam("@FEntryKey", KDDbType.String, entryKey));
            }
            // Form level matches on the bill id, entry level on the entry id.
            var idProperty = level == AttachmenLevel.FormLevel ? " t0.FInterId " : " t0.FEntryInterId ";
            if (lstIds.Count == 1)
            {
                fil = string.Format(" Where t0.FBillType =@FBillType {0} and {1} = @FEntityId", entryFil, idProperty);
                ret.Add(new SqlParam("@FEntityId", KDDbType.String, lstIds.First()));
            }else if (lstIds.Count <= 20)
            {
                fil = string.Format(" Where t0.FBillType =@FBillType {0} and {1} in ({2})", entryFil, idProperty, AddInParams(ret, "@FEntityId", lstIds));
            }
            else
            {
                // Only the join form removes duplicate ids. In the IN list, duplicates are
                // harmless.
                var ids = lstIds.Distinct().ToArray();
                string paramName = "@FID";
                var parmDefine = StringUtils.GetSqlWithCardinality(ids.Length, paramName);
                fil = string.Format("Inner join {0} t1 on {1} = t1.FID  Where  t0.FBillType =@FBillType {2}", parmDefine, idProperty, entryFil);
                ret.Add(new SqlParam(paramName,KDDbType.Udt, ids));
            }

            if (level == AttachmenLevel.FormLevel)
            {
                // Form-level attachments are those whose entry id is '-1'. Without this test,
                // entry attachments of the same bill would also match.
                fil += " and t0.FEntryInterId = '-1'";
            }

            if (lstBillId.Count > 0)
            {
                var billIds = lstBillId.Distinct().ToArray();
                string billParamName = "@FBILLID";
                var billDefine = StringUtils.GetSqlWithCardinality(billIds.Length, billParamName);
                // Excludes any source row that already has a copy, identified by FSourceId, on one
                // of the given target bills of targetFormId.
                fil+=string.Format(" and not exists(select 1 from T_BAS_ATTACHMENT t2 where t2.FBillType=@FTargetBillType and t2.FInterId in (select t3.FID from {0} t3) and t0.FID=t2.FSourceId)", billDefine);
                ret.Add(new SqlParam("@FTargetBillType", KDDbType.String, targetFormId));
                ret.Add(new SqlParam(billParamName, KDDbType.Udt, billIds));
            }
            return Tuple.Create(fil, ret);
        }

        private static string AddInParams(List<SqlParam> lstPms, string paramPrefix, IList<string> values)
        {
            // An empty list yields "in ('')", which matches no real id rather than producing
            // invalid SQL.
            if (values.Count == 0)
            {
                return "''";
            }
            var names = new List<string>();
            for (var idx = 0; idx < values.Count; idx++)
            {
                var name = paramPrefix + idx;
                names.Add(name);
                lstPms.Add(new SqlParam(name, KDDbType.String, values[idx]));
            }
            return string.Join(",", names);
        }

        /// <summary>
        /// 获取已复制的附件
        /// 领单时，同一张单可能领到不同的目标单，使用时还有规则分组
        /// </summary>
        /// <param name="attInfos"></param>
        /// <returns></returns>
        private static List<int> GetCopyedAttachmentIds(Context ctx, List<ConvertAttachmentResultInfo> attInfos)
        {
            var ret = new List<int>();
            // Grouped by target form, with one query per form, because FBillType must match each
            // group's own form id.
            var attDic = attInfos.ToLookup(x=>x.TargetFormId);
            var stbSql = new StringBuilder("SELECT t0.FSourceId from T_BAS_ATTACHMENT t0  ");
            foreach (var attinfoG in attDic)
            {
                var formId = attinfoG.Key;
                var lstBillId = attinfoG.Select(x=>x.TargetBillId).Distinct().ToList();

                var lstPms = new List<SqlParam>();
                lstPms.Add(new SqlParam("@FBillType", KDDbType.String, formId));

                var fil = string.Empty;
                if (lstBillId.Count == 1)
                {
                    fil+=string.Format(" Where t0.FBillType =@FBillType and t0.FInterId = @FEntityId");
                    lstPms.Add(new SqlParam("@FEntityId", KDDbType.String, lstBillId.First()));
                }
                else if (lstBillId.Count <= 20)
                {
                    fil += string.Format(" Where t0.FBillType =@FBillType and t0.FInterId in ({0})", AddInParams(lstPms, "@FEntityId", lstBillId));
                }
                else
                {
                    string paramName = "@FID";
                    var parmDefine = StringUtils.GetSqlWithCardinality(lstBillId.Count, paramName);
                    fil += string.Format("Inner join {0} t1 on t0.FInterId = t1.FID  Where  t0.FBillType =@FBillType ", parmDefine);
                    lstPms.Add(new SqlParam(paramName, KDDbType.Udt, lstBillId));
                }

                var sqlFnl = stbSql.ToString()+" "+fil;
                using (var rdr = DBUtils.ExecuteReader(ctx,sqlFnl,lstPms))
                {
                    while (rdr.Read())
                    {
                        var srcId = ObjectUtils.Object2Int(rdr["FSourceId"],0);
                        // Rows with no source, where FSourceId reads as 0, are native attachments
                        // rather than copies, so they are ignored.
                        if (srcId!=0)
                        {
                            ret.Add(srcId);
                        }
                    }
                }

            }

            return ret;
        }
    }
}
