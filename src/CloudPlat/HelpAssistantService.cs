/*
 * Reads help-assistant records from the local tables for a form or subsystem.
 * IsExistHelpAssistInfo reports whether matching content exists and decides whether the red dot
 * should be shown, by comparing the stored red version with the version saved for the current
 * user. GetHelpAssistInfo picks one matching header, preferring non-preset records, and then
 * assembles it with its entries and their details into a nested result. Both methods scope the
 * query by subsystem for the 系统 help type and by object id otherwise. Both catch all exceptions
 * and report them through Successful and Message.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.BusinessEntity.HelpAssistant;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.CloudPlat;
using Kingdee.BOS.Log;
using Kingdee.BOS.Util;
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.SessionState;

namespace Kingdee.BOS.App.Core.CloudPlat
{
    /// <summary>
    /// 智慧助手服务
    /// </summary>
    public class HelpAssistantService : IHelpAssistantService
    {
        /// <summary>
        /// Returns a NewHelpShowInfo with IsExist, the help id (FID), Version and IsShowRed. If
        /// formInfo is null, it returns a failed result that still carries a result with IsExist
        /// set to false.
        /// </summary>
        public ResultInfo<NewHelpShowInfo> IsExistHelpAssistInfo(Context ctx, HelpAssistFormInfo formInfo)
        {
            var result = new ResultInfo<NewHelpShowInfo>();
            NewHelpShowInfo showInfo = new NewHelpShowInfo();
            showInfo.IsExist = false;
            if (formInfo == null)
            {
                result.Successful = false;
                result.Message = "params is null !";
                result.Result = showInfo;
                return result;
            }
            try
            {
                long helpId = -1;
                string whereSql = string.Empty;
                List<SqlParam> paraList = new List<SqlParam>();
                // The 系统 help type is matched on the subsystem id, and every other type is matched
                // on the object id. The help type always filters FHELPTYPE as well.
                if (formInfo.HelpType == HelpType.系统)
                {
                    whereSql = string.Format(" and FSUBSYSID=@FSUBSYSID and FHELPTYPE=@FHELPTYPE  ", whereSql);
                    paraList.Add(new SqlParam("@FSUBSYSID", KDDbType.String, formInfo.subsystemId));
                }
                else
                {
                    whereSql = string.Format(" and FOBJECTID=@FOBJECTID and FHELPTYPE=@FHELPTYPE  ", whereSql);
                    paraList.Add(new SqlParam("@FOBJECTID", KDDbType.String, formInfo.objectId));
                }
                // FHELPTYPE is compared with the enum member's name, not its numeric value, so
                // renaming a HelpType member changes which rows match.
                paraList.Add(new SqlParam("@FHELPTYPE", KDDbType.String, Enum.GetName(typeof(HelpType), formInfo.HelpType)));
                bool isExist = false;
                // The inner joins require at least one entry and one detail row, so a header
                // without content counts as not existing. Only the first row read is used.
                string sql = $@"  SELECT DISTINCT INFO.FYYID,INFO.FID FROM T_BAS_HELPASSISTANTINFO INFO INNER JOIN T_BAS_HELPASSISTANTENTRY ENTY ON INFO.FID=ENTY.FID
                           INNER JOIN T_BAS_HELPASSISTANTDETAIL DETAIL ON ENTY.FENTRYID=DETAIL.FENTRYID  Where 1=1  and FFORBIDSTATUS='A' AND FDOCUMENTSTATUS='C'  {whereSql} ";
                using (var reader = DBUtils.ExecuteReader(ctx, sql, paraList))
                {
                    if (reader.Read())
                    {
                        isExist = true;
                        // When the first row has FYYID, that value becomes the help id. Otherwise
                        // the row's own FID is used. The same id is then used to look up the
                        // red-dot version.
                        if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(DBReaderUtils.GetString(reader, "FYYID")) )
                        {
                            helpId = (int.Parse(DBReaderUtils.GetString(reader, "FID")) );
                        }
                        else
                        {
                            helpId = (int.Parse(DBReaderUtils.GetString(reader, "FYYID")) );
                        }
                    }
                }
                showInfo.IsExist = isExist;
                showInfo.FID = helpId;
                if (isExist)
                {
                    showInfo.IsShowRed = false;
                    int version = -1;
                    // A missing row in the red table leaves version at -1. That skips the user
                    // comparison, so IsShowRed stays false.
                    string sqlgetRed = $"select FVERSION,FVALIDDATE from T_BAS_HELPASSISTANTRED where FID={helpId} ";
                    using (var reader = DBUtils.ExecuteReader(ctx, sqlgetRed))
                    {
                        if (reader.Read())
                        {
                            version = reader.GetInt32(0);
                            showInfo.Version = version;
                        }
                    }
                    if (version != -1)
                    {
                        // The user-parameter key prefers the object id and falls back to the
                        // subsystem id. For the 系统 type, a non-empty object id still wins.
                        var loginTypeValue = ObjectUtils.IsNullOrEmptyOrWhiteSpace( formInfo.objectId) ? formInfo.subsystemId : formInfo.objectId;
                        IUserParameterService userService = ServiceFactory.GetService<IUserParameterService>(ctx);
                        if (userService != null && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(loginTypeValue))
                        {
                            string userVer = userService.Load(ctx, " ", ctx.UserId, loginTypeValue + "_HelpAssistantActiveVersion");
                            // For example, with FVERSION 4, a stored "3" or an empty stored value
                            // shows the red dot, while a stored "4" (after trimming) does not.
                            if ((ObjectUtils.IsNullOrEmptyOrWhiteSpace(userVer)) || userVer != null && !userVer.Trim().Equals(ObjectUtils.GetString(showInfo.Version), StringComparison.InvariantCultureIgnoreCase))
                            {
                                showInfo.IsShowRed = true;//获取到的版本与用户版本不一致或者无记录，则显示红点
                            }
                        }
                    }
                }
                result.Result = showInfo;
                result.Successful = true;
            }
            catch (Exception e)
            {
                result.Successful = false;
                result.Message = e.Message;
                Logger.Error("BOS GetHelpAssistInfo", e.Message, e);
            }
            return result;
        }
        /// <summary>
        /// If formInfo is null, the method returns a failed result without setting Result.
        /// </summary>
        public ResultInfo<HelpAssistantantInfo> GetHelpAssistInfo(Context ctx, HelpAssistFormInfo formInfo)
        {
            var result = new ResultInfo<HelpAssistantantInfo>();
            var newHelpInfo = new HelpAssistantantInfo();
            newHelpInfo.Contents = new List<ContentInfo>();
            if (formInfo == null)
            {
                result.Successful = false;
                result.Message = "params is null !";
                return result;
            }

            try
            {
                string whereSql = string.Empty;
                List<SqlParam> paraList = new List<SqlParam>();
                if (formInfo.HelpType==HelpType.系统)
                {
                    whereSql = string.Format(" and FSUBSYSID=@FSUBSYSID and FHELPTYPE=@FHELPTYPE  ", whereSql);
                    paraList.Add(new SqlParam("@FSUBSYSID", KDDbType.String, formInfo.subsystemId));
                }
                else
                {
                    whereSql = string.Format(" and FOBJECTID=@FOBJECTID and FHELPTYPE=@FHELPTYPE  ", whereSql);
                    paraList.Add(new SqlParam("@FOBJECTID", KDDbType.String, formInfo.objectId));
                }
                // With a specific help id, preset rows (FISSYSPRESET '1') are matched on FYYID and
                // others on FID, so the same id works for both kinds. A non-numeric id makes
                // Convert.ToInt64 throw, which ends in the catch.
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(formInfo.helpAssistId))
                {
                    whereSql += " and (( FISSYSPRESET='1' and  FYYID=@FHELPYYID) or ( FISSYSPRESET='0' and  FID=@FHELPFID))";
                    var helpAssistId = Convert.ToInt64(formInfo.helpAssistId);
                    paraList.Add(new SqlParam("@FHELPYYID", KDDbType.Int64, helpAssistId));
                    paraList.Add(new SqlParam("@FHELPFID", KDDbType.Int64, helpAssistId));
                }
                paraList.Add(new SqlParam("@FHELPTYPE", KDDbType.String, Enum.GetName(typeof(HelpType), formInfo.HelpType)));

                //优先取非系统预置的数据
                var helpId = -1L;
                Dictionary<long, string> helpIds = new Dictionary<long, string>();
                // Rows come back newest-modified first, and the dictionary records them in that
                // order with each FID's preset flag.
                string sqlid = $@"SELECT FID,FISSYSPRESET FROM T_BAS_HELPASSISTANTINFO  WHERE 1=1 {whereSql} AND FFORBIDSTATUS='A' AND FDOCUMENTSTATUS='C'   ORDER BY FMODIFYDATE DESC ";
                using (var reader = DBUtils.ExecuteReader(ctx, sqlid, paraList))
                {
                    while (reader.Read())
                    {
                        var fid = long.Parse(DBReaderUtils.GetString(reader, "FID"));
                        var systemSet = DBReaderUtils.GetString(reader, "FISSYSPRESET");
                        if (!helpIds.ContainsKey(fid))
                        {
                            helpIds.Add(fid, systemSet);
                        }
                    }
                }
                // No matching header is not an error. The result is successful, with an empty
                // Contents list.
                if (helpIds.Count() == 0)
                {
                    result.Successful = true;
                    result.Result = newHelpInfo;
                    return result;
                }
                // A non-preset record (flag "0") is preferred over preset ones. For example, rows
                // (10,"1"), (12,"0"), (9,"0") added in that order give helpId 12. With no "0"
                // flag, the first id enumerated is used.
                if (helpIds.ContainsValue("0"))
                {
                    helpId = helpIds.FirstOrDefault(a => a.Value == "0").Key;
                }
                else
                {
                    helpId = helpIds.FirstOrDefault().Key;
                }

                // The left joins return one row per detail. A header with no entries gives null
                // entry ids, and such a row only fills the header.
                string sql = $@"SELECT INFO.FID,FNAME,FNUMBER,FSUBSYSID,FOBJECTID,FVALIDDATE,FTITLE,FTYPE,FLINKTYPE,FHELPBOOK,FURL,FTEXTTITLE,FTAG,FPIC,ENTY.FENTRYID,INFO.FISSYSPRESET FROM T_BAS_HELPASSISTANTINFO INFO
                           LEFT JOIN T_BAS_HELPASSISTANTENTRY ENTY ON INFO.FID=ENTY.FID
                           LEFT JOIN T_BAS_HELPASSISTANTDETAIL DETAIL ON ENTY.FENTRYID=DETAIL.FENTRYID Where INFO.FID={helpId} ";
                using (var reader = DBUtils.ExecuteReader(ctx, sql))
                {
                    while (reader.Read())
                    {
                        var fid = long.Parse(DBReaderUtils.GetString(reader, "FID"));
                        string name = DBReaderUtils.GetString(reader, "FNAME");
                        string number = DBReaderUtils.GetString(reader, "FNUMBER");
                        string subSysId = DBReaderUtils.GetString(reader, "FSUBSYSID");
                        string objectId = DBReaderUtils.GetString(reader, "FOBJECTID");
                        DateTime validDate = DateTime.Now.AddDays(1);
                        DateTime.TryParse(DBReaderUtils.GetString(reader, "FVALIDDATE"), out validDate);
                        string title = DBReaderUtils.GetString(reader, "FTITLE");
                        string type = DBReaderUtils.GetString(reader, "FTYPE");
                        var linkType = DBReaderUtils.GetString(reader, "FLINKTYPE");
                        var helpBook = DBReaderUtils.GetString(reader, "FHELPBOOK");
                        var url = DBReaderUtils.GetString(reader, "FURL");
                        var textTitle = DBReaderUtils.GetString(reader, "FTEXTTITLE");
                        var tag = DBReaderUtils.GetString(reader, "FTAG");
                        var pic = "";
                        var entryIdText = DBReaderUtils.GetString(reader, "FENTRYID");
                        // A row with no entry has an empty FENTRYID and maps to 0. Such rows are
                        // skipped further down anyway.
                        var entryId = ObjectUtils.IsNullOrEmptyOrWhiteSpace(entryIdText) ? 0L : long.Parse(entryIdText);
                        // A binary FPIC is returned as Base64, and one of 0 or 1 byte becomes an
                        // empty string. A non-binary value is passed through as text.
                        if (reader["FPIC"] is byte[])
                        {
                            var buff = reader["FPIC"] as byte[];
                            if (buff.Length > 1)
                            {
                                pic = buff.ToBase64();
                            }
                            buff = null;
                        }
                        else
                        {
                            pic = DBReaderUtils.GetString(reader, "FPIC");
                        }
                        // Every row belongs to the same helpId, so the header fields are copied
                        // from the first row whose fid differs from the current FID.
                        if (fid != newHelpInfo.FID)
                        {
                            newHelpInfo.FID = fid;
                            newHelpInfo.Name = name;
                            newHelpInfo.Number = number;
                            newHelpInfo.SubSysId = subSysId;
                            newHelpInfo.ObjectId = objectId;
                            newHelpInfo.validDate = validDate;
                            newHelpInfo.IsSysSet = ObjectUtils.GetString(reader["FISSYSPRESET"]) == "1" ? true : false;
                        }
                        if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(entryIdText))
                        {
                            continue;
                        }
                        // The joins repeat entry columns once per detail. Grouping by EntryId
                        // keeps one ContentInfo per entry, whose type and title come from its
                        // first row.
                        var contentInfo = newHelpInfo.Contents.FirstOrDefault(a => a.EntryId == entryId);
                        //98632 智慧助手数据会多条
                        if (contentInfo == null)
                        {
                            contentInfo = new ContentInfo();
                            contentInfo.CType = type;
                            contentInfo.CTitle = title;
                            contentInfo.EntryId = entryId;
                            newHelpInfo.Contents.Add(contentInfo);
                        }

                        var detail = new DetailInfo();
                        detail.LinkType = linkType;
                        detail.HelpBook = helpBook;
                        detail.Url = url;
                        detail.TextTitle = textTitle;
                        detail.Tag = tag;
                        detail.Pic = pic;
                        // The details list is created for the entry's first detail. Later details
                        // are added unless Contains already reports them.
                        if (contentInfo.Details == null)
                        {
                            contentInfo.Details = new List<DetailInfo>();
                            contentInfo.Details.Add(detail);
                        }
                        else
                        {
                            if (!contentInfo.Details.Contains(detail))
                                contentInfo.Details.Add(detail);
                        }
                    }
                }
                result.Successful = true;
                result.Result = newHelpInfo;
            }
            catch (Exception e)
            {
                // Any failure, including parse errors on FID or FENTRYID, produces an unsuccessful
                // result with the exception message, and the exception is logged.
                result.Successful = false;
                result.Message = e.Message;
                Logger.Error("BOS GetHelpAssistInfo", e.Message, e);
            }
            return result;
        }
    }
}
