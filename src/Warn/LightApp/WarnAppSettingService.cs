/*
 * Reads and writes the light-app settings of a warning solution, spread over a head table keyed by
 * solution id, its per-locale title and content table, a placeholder field table with localized
 * names, a detail table and a display-style table. Reads resolve a solution id to the head FID,
 * then GetWarnLightAppSetting loads the placeholder fields once and passes that same list to the
 * summary, group, summary-field and display-field lookups, which match on upper-cased field codes.
 * Writes start with AddGetWarnAppSetting, which upserts the head row by solution id and returns
 * the model carrying its FID. That FID is then passed as fid to an AddGetWarnAppTitle overload,
 * which upserts one language row per locale. Wherever the context has no user locale, 2052 is used
 * as the LCID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS.App.Core.Warn.LightApp;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Contracts.Warn;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.LlightApp;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
namespace Kingdee.BOS.App.Core.Warn.LightApp
{
    /// <summary>
    /// Holds no fields, so calls share no state beyond the database; each method builds its own
    /// parameters and opens and disposes its own reader through DBUtils using the caller's context.
    /// </summary>
    public class WarnAppSettingService : IWarnAppSettingService
    {
        /// <summary>
        /// 根据方案Id获取APP配置项
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="warnSoluctionId"></param>
        /// <returns></returns>
        public WarnLightAppSetting GetWarnLightAppSettingBySoluctionId(Context ctx, string warnSoluctionId)
        {
            //类型 : T_BAS_WARNSOLUTION
            string strSql = "SELECT FID,FWARNSOLUTIONID FROM T_BAS_WARNAPPSETTING WHERE FWARNSOLUTIONID=@FWARNSOLUTIONID ";
            int languageId = ctx.UserLocale == null ? 2052 : ctx.UserLocale.LCID;
            int fId = 0;
            List<SqlParam> sqlParams = new List<SqlParam>() { new SqlParam("@FWARNSOLUTIONID", KDDbType.String, warnSoluctionId) };
            var dataReader = DBUtils.ExecuteReader(ctx, strSql, sqlParams);
            using (dataReader)
            {
                // Every matching row overwrites fId, so if several head rows share one solution
                // id, the last one read wins; with no rows fId stays 0.
                while (dataReader.Read())
                {
                    // int.Parse on the text form of FID throws if the column is null or not
                    // numeric, so the head row is expected to carry a numeric id.
                    fId = int.Parse(dataReader["FID"].ToString());
                }
            }
            // Zero is the "not configured" marker here, so a solution without a head row yields
            // null instead of an empty setting object.
            if (fId == 0)
            {
                return null;
            }
            // Only after an id is found is the full setting assembled: fields, head texts, summary
            // fields and detail.
            return this.GetWarnLightAppSetting(ctx, fId);

        }

        /// <summary>
        /// 根据方案Id获取APP配置项Id
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="warnSoluctionId"></param>
        /// <returns></returns>
        public int GetLightAppFidBySoluctionId(Context ctx, string warnSoluctionId)
        {
            //类型 : T_BAS_WARNSOLUTION
            string strSql = "SELECT FID,FWARNSOLUTIONID FROM T_BAS_WARNAPPSETTING WHERE FWARNSOLUTIONID=@FWARNSOLUTIONID ";
            int languageId = ctx.UserLocale == null ? 2052 : ctx.UserLocale.LCID;
            int fId = 0;
            List<SqlParam> sqlParams = new List<SqlParam>() { new SqlParam("@FWARNSOLUTIONID", KDDbType.String, warnSoluctionId) };
            var dataReader = DBUtils.ExecuteReader(ctx, strSql, sqlParams);
            using (dataReader)
            {
                // As above, the last row read decides the id when the solution id is duplicated.
                while (dataReader.Read())
                {
                    fId = int.Parse(dataReader["FID"].ToString());
                }
            }
            // Returns 0 when the solution has no head row, so callers must treat 0 as absent
            // rather than as a valid FID.
            return fId;
        }

        /// <summary>
        /// 根据Id获取APP配置信息
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="lightAppSettingId"></param>
        /// <returns></returns>
        public WarnLightAppSetting GetWarnLightAppSetting(Context ctx, int lightAppSettingId)
        {
            // 占位符列表
            List<WarnNameVariableField> allVariableFields = new List<WarnNameVariableField>();
            // Locale used both for the field-name join below and, in the head read, for picking
            // the current title and content.
            int lcid = 2052;
            if (ctx.UserLocale != null)
            {
                lcid = ctx.UserLocale.LCID;
            }
            // 参数列表
            List<SqlParam> parameters = new List<SqlParam>
            {
                 new SqlParam("@FLAPPSETID", KDDbType.Int32, lightAppSettingId),
                 new SqlParam("@FLOCALEID", KDDbType.Int32, lcid)
            };
            // The LEFT JOIN keeps fields that have no name row in the current locale; for those,
            // FNAME is DBNull and ToString yields an empty name instead of the field being
            // dropped.
            string sqlStr = "SELECT T.FID,T.FLAPPSETID,T.FKEY,T.FFIELD,T.FBUTYPE,T.FAPPTYPE,S.FNAME FROM T_BAS_WARNAPPSETTINGFIELD T LEFT JOIN T_BAS_WARNAPPSETTINGFIELD_L S on S.FID=T.FID and S.FLOCALEID=@FLOCALEID WHERE T.FLAPPSETID=@FLAPPSETID";
            using (IDataReader data = DBUtils.ExecuteReader(ctx, sqlStr, parameters))
            {
                while (data.Read())
                {
                    var fid = data["FID"].ToString();
                    var field = data["FFIELD"].ToString();
                    // Only the exact text "1" marks a base field; 0, null (empty text) or any
                    // other value gives false.
                    var isBaseField = data["FBUTYPE"].ToString() == "1" ? true : false;
                    var sname = data["FNAME"].ToString();
                    var sKey = data["FKEY"].ToString();
                    // FAPPTYPE has to be non-null, because Convert.ToInt32 of DBNull throws an
                    // InvalidCastException.
                    int sappType = Convert.ToInt32(data["FAPPTYPE"]);
                    allVariableFields.Add(new WarnNameVariableField(fid, field, sKey, sname)
                    {
                        IsBaseFiled = isBaseField,
                        Apptype = sappType
                    });
                }
            }
            // The head read always returns an object, even when no head row exists, so these
            // assignments cannot hit a null result.
            WarnLightAppSetting result = this.GetWarnLightAppSettingHead(ctx, lightAppSettingId);
            result.AllVariableFields = allVariableFields;
            result.Id = lightAppSettingId;
            // ContentFormat starts as the current-locale content; its placeholders are extracted,
            // and Distinct keeps a placeholder used twice in the text from being counted twice.
            result.ContentFormat = result.Content;
            var resultFields = WarnVeriableHelper.GetVeriableFiledsFromString(result.ContentFormat).Distinct().ToList();
            // SummaryFields keeps the field-table order, so it lists the placeholder fields the
            // content mentions in stored order, not in order of appearance in the text.
            result.SummaryFields = this.GetContianFieldList(allVariableFields, resultFields);
            // The same placeholder list is reused so that the group, summary and display fields of
            // the detail point to the same field objects as AllVariableFields.
            result.WarnLightAppDetialSetting = this.GetWarnLightAppDetialSetting(ctx, lightAppSettingId, allVariableFields);
            return result;
        }

        /// <summary>
        /// 转换标题
        /// </summary>
        /// <param name="conent"></param>
        /// <param name="warnVariableFields"></param>
        /// <returns></returns>
        private string ReplaceFieldName(string conent, List<WarnNameVariableField> warnVariableFields)
        {
            string result = conent;
            foreach (var field in warnVariableFields)
            {
                result = result.Replace(field.Name, field.Field);
            }
            return result;
        }
        /// <summary>
        /// 获取APP配置头信息
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="lightAppSettingId"></param>
        /// <returns></returns>
        public WarnLightAppSetting GetWarnLightAppSettingHead(Context ctx, int lightAppSettingId)
        {
            WarnLightAppSetting resultLightSetting = new WarnLightAppSetting();
            // The LEFT JOIN returns one row per stored language row; a head row with no language
            // rows still gives one row whose language columns are all DBNull.
            var strSql = @"SELECT L.FTITLE,L.FCONTENFORMAT,FLOCALEID,T.FWARNSOLUTIONID FROM T_BAS_WARNAPPSETTING  T
LEFT JOIN T_BAS_WARNAPPSETTING_L L ON T.FID = L.FID 
WHERE T.FID=@FID";

            // The current locale decides which language entry becomes Title and Content below;
            // rows without a locale are also filed under it.
            int LCID = 2052;
            if (ctx.UserLocale != null)
            {
                LCID = ctx.UserLocale.LCID;
            }

            var parameters = new List<SqlParam>()
            {
                new SqlParam("@FID", KDDbType.Int32,lightAppSettingId)
            };
            LocaleValue contentLocaleValue = new LocaleValue();
            LocaleValue titleLocaleValue = new LocaleValue();
            using (IDataReader data = DBUtils.ExecuteReader(ctx, strSql, parameters))
            {
                while (data.Read())
                {
                    string title = data["FTITLE"].ToString();
                    string contentFormat = data["FCONTENFORMAT"].ToString();
                    // A DBNull FLOCALEID, as from the LEFT JOIN with no language row, becomes 0
                    // and is filed under the current LCID, for example 2052, with empty title and
                    // content texts.
                    int locale = data["FLOCALEID"] is DBNull ? 0 : int.Parse(data["FLOCALEID"].ToString());
                    if (locale == 0)
                    {
                        contentLocaleValue[LCID] = contentFormat;
                        titleLocaleValue[LCID] = title;
                    }
                    else
                    {
                        contentLocaleValue[locale] = contentFormat;
                        titleLocaleValue[locale] = title;
                    }
                    // Every row comes from the same head row, so repeated assignment sets the same
                    // solution id each time.
                    resultLightSetting.WarnSoluctionId = data["FWARNSOLUTIONID"].ToString();
                }
            }

            resultLightSetting.TitleLocaleValue = titleLocaleValue;
            resultLightSetting.ContentLocaleValue = contentLocaleValue;
            // Title and Content are read from the current-locale entries, while the full
            // per-locale maps are kept for editing.
            resultLightSetting.Content = contentLocaleValue[LCID];
            resultLightSetting.Title = titleLocaleValue[LCID];
            resultLightSetting.Id = lightAppSettingId;

            return resultLightSetting;
        }

        /// <summary>
        /// 获取配置详情
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="lightAppSettingId"></param>
        /// <param name="warnVariableFields"></param>
        /// <returns></returns>
        public WarnLightAppDetialSetting GetWarnLightAppDetialSetting(Context ctx, int lightAppSettingId, List<WarnNameVariableField> warnVariableFields)
        {
            var parameters = new List<SqlParam>() { new SqlParam("@FLAPPSETID", KDDbType.Int32, lightAppSettingId) };
            var warnLightAppDetialSetting = new WarnLightAppDetialSetting();
            // Only one detail object is built: with several detail rows the last one read wins,
            // and with none the object keeps its default values.
            var sqlStr = @"  SELECT FDETIALID,FLAPPSETID,FGROUPFIELD,FSUMFIELD,FCOLOR from T_BAS_WARNAPPSETTINGDETIAL where FLAPPSETID=@FLAPPSETID ";
            // 表头数据
            using (IDataReader data = DBUtils.ExecuteReader(ctx, sqlStr, parameters))
            {
                while (data.Read())
                {
                    warnLightAppDetialSetting.Id = int.Parse(data["FDETIALID"].ToString());
                    // The detail's solution id is always cleared; the head object carries the
                    // solution id instead.
                    warnLightAppDetialSetting.WarnSoluctionId = string.Empty;
                    warnLightAppDetialSetting.GroupFieldName = data["FGROUPFIELD"].ToString();
                    warnLightAppDetialSetting.SummaryFieldName = data["FSUMFIELD"].ToString();
                    warnLightAppDetialSetting.TitleColor = data["FCOLOR"].ToString();
                }
            }
            // The group field is resolved only when a name is stored; otherwise GroupField stays
            // unset.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(warnLightAppDetialSetting.GroupFieldName) == false)
            {
                // The stored name is upper-cased but the placeholder Field is compared as stored,
                // so a placeholder whose Field has lower-case letters never matches; with no match
                // GroupField becomes null.
                var groupFieldName = warnVariableFields.FirstOrDefault(c => c.Field == warnLightAppDetialSetting.GroupFieldName.ToUpperInvariant());
                warnLightAppDetialSetting.GroupField = groupFieldName;
            }
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(warnLightAppDetialSetting.SummaryFieldName) == false)
            {
                // Same matching rule as the group field: an exact comparison with the upper-cased
                // stored name, giving null when nothing matches.
                var summaryFieldName = warnVariableFields.FirstOrDefault(c => c.Field == warnLightAppDetialSetting.SummaryFieldName.ToUpperInvariant());
                warnLightAppDetialSetting.SummaryField = summaryFieldName;
            }
            warnLightAppDetialSetting.DisplayFields = GetWarnLightAppDisplayFields(ctx, lightAppSettingId, warnVariableFields);
            return warnLightAppDetialSetting;
        }


        /// <summary>
        /// 获取配置详情展示字段
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="lightAppSettingId"></param>
        /// <returns></returns>
        public List<LightAppDisplayField> GetWarnLightAppDisplayFields(Context ctx, int lightAppSettingId, List<WarnNameVariableField> warnVariableFields)
        {
            var parameters = new List<SqlParam>() { new SqlParam("@FLAPPSETID", KDDbType.Int32, lightAppSettingId) };
            List<LightAppDisplayField> displayFields = new List<LightAppDisplayField>();

            WarnLightAppDetialSetting warnLightAppDetialSetting = new WarnLightAppDetialSetting();
            string sqlStr = @"  SELECT FLAPPSETID,FFIELD,FNUMBERDISPLAY,FFIELDTYPE,FCOLOR,FVARIABLETYPE FROM T_BAS_WRAPPSETDETIALSTYLE WHERE FLAPPSETID=@FLAPPSETID ";
            //表格数据
            using (IDataReader data = DBUtils.ExecuteReader(ctx, sqlStr, parameters))
            {
                while (data.Read())
                {
                    // The field code is upper-cased before matching, for example "famount" becomes
                    // "FAMOUNT", which only matches a placeholder whose Field is exactly
                    // "FAMOUNT".
                    var field = data["FFIELD"].ToString().ToUpperInvariant();
                    string numberDisplay = data["FNUMBERDISPLAY"].ToString();
                    // FFIELDTYPE must hold an integer; a null column gives an empty string, and
                    // int.Parse throws on it.
                    int fieldType = int.Parse(data["FFIELDTYPE"].ToString());
                    string color = data["FCOLOR"].ToString();
                    string type = data["FVARIABLETYPE"].ToString();
                    // Style rows whose field is not among the setting's placeholders are skipped,
                    // so the result can be shorter than the style table.
                    var ct = warnVariableFields.FirstOrDefault(c => c.Field == field);
                    if (ct != null)
                    {
                        // Identity, code, name and key come from the matched placeholder, while
                        // color, number display, field type and variable type come from the style
                        // row.
                        LightAppDisplayField lightDisplay = new LightAppDisplayField(ct.Id, ct.Field, ct.Name);
                        lightDisplay.Color = color;
                        lightDisplay.NumberDisplay = numberDisplay;
                        lightDisplay.FieldType = fieldType;
                        lightDisplay.Key = ct.Key;
                        lightDisplay.StringVariableType = type;
                        displayFields.Add(lightDisplay);
                    }
                }
            }
            return displayFields;
        }
        /// <summary>
        /// 调取出表达式中含有的值
        /// </summary>
        /// <param name="fields"></param>
        /// <param name="strFields"></param>
        /// <returns></returns>
        public List<WarnNameVariableField> GetContianFieldList(List<WarnNameVariableField> fields, List<string> strFields)
        {
            List<WarnNameVariableField> list = new List<WarnNameVariableField>();
            foreach (var field in fields)
            {
                // Each content placeholder is upper-cased but field.Field is not. For example, a
                // placeholder "famount" matches Field "FAMOUNT" but not "FAmount". Each field is
                // added at most once, in the order of the fields list.
                if (strFields.Any(c => c.ToUpperInvariant() == field.Field))
                {
                    list.Add(field);
                }
            }
            return list;
        }

        /// <summary>
        /// 增加配置实体
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public WarnAppSetting AddGetWarnAppSetting(Context ctx, WarnAppSetting model)
        {
            string sqlStr = string.Empty;
            var sqlParams = new List<SqlParam>()
            {
                new SqlParam("@FWARNSOLUTIONID", KDDbType.String, model.WarnSolutionId),
                new SqlParam("@FCREATETIME", KDDbType.DateTime, model.CreateTime),
                new SqlParam("@FMODIFYTIME", KDDbType.DateTime, model.ModifyTime)
            };
            // An existing head row for the solution means an update that keeps its FID; otherwise
            // a new FID is taken from the table's sequence.
            if (this.CheckModel(ctx, model.WarnSolutionId) > 0)
            {
                // The second lookup returns the same FID as the check, so the returned model
                // carries the id of the row being updated.
                model.Id = this.CheckModel(ctx, model.WarnSolutionId);
                // The update rewrites both timestamps, including FCREATETIME, from the model.
                sqlStr = "update T_BAS_WARNAPPSETTING set FCREATETIME=@FCREATETIME,FMODIFYTIME=@FMODIFYTIME where FWARNSOLUTIONID=@FWARNSOLUTIONID";
            }
            else
            {
                sqlStr = "insert into T_BAS_WARNAPPSETTING(FID,FWARNSOLUTIONID,FCREATETIME,FMODIFYTIME) values(@FID,@FWARNSOLUTIONID,@FCREATETIME,@FMODIFYTIME) ";
                // One id is requested from the T_BAS_WARNAPPSETTING sequence, and the first
                // element of the returned array becomes the new FID.
                model.Id = new DBService().GetSequenceInt32(ctx, "T_BAS_WARNAPPSETTING", 1)[0];
                // @FID is added only on the insert path, because the update matches by solution id
                // and does not use it.
                sqlParams.Add(new SqlParam("@FID", KDDbType.Int32, model.Id));
            }
            DBUtils.Execute(ctx, sqlStr, sqlParams);
            // The returned model has Id set on both paths, so callers can pass it as fid to
            // AddGetWarnAppTitle for the language rows.
            return model;
        }


        /// <summary>
        /// 根据预警ID删除预警App数据
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="warnSoluctionId"></param>
        /// <returns></returns>
        public ResultInfo DeleteWarnAppSettingByWarnId(Context ctx, string warnSoluctionId)
        {
            ResultInfo resultInfo = new ResultInfo();
            string sqlStr = string.Empty;
            var sqlParams = new List<SqlParam>()
            {
                new SqlParam("@FWARNSOLUTIONID", KDDbType.String, warnSoluctionId)
            };
            // This statement removes only the head rows of the solution; the language, field,
            // detail and style rows are keyed by FID and are not touched here.
            sqlStr = "DELETE FROM T_BAS_WARNAPPSETTING WHERE FWARNSOLUTIONID=@FWARNSOLUTIONID";
            var result = DBUtils.Execute(ctx, sqlStr, sqlParams);
            // Success means exactly one row was deleted; zero rows (nothing stored) and several
            // rows both report false.
            resultInfo.Successful = result == 1;
            return resultInfo;
        }
        /// <summary>
        /// 判断数据是否存在
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="solutionid"></param>
        /// <returns></returns>
        private int CheckModel(Context ctx, string solutionid)
        {
            var sqlStr = "select FID from T_BAS_WARNAPPSETTING where FWARNSOLUTIONID=@FWARNSOLUTIONID";

            var sqlParams = new List<SqlParam>()
            {
                new SqlParam("@FWARNSOLUTIONID", KDDbType.String, solutionid)
            };
            using (var reader = DBUtils.ExecuteReader(ctx, sqlStr, sqlParams))
            {
                // Only the first row is read; its FID is returned, and 0 means no head row, which
                // assumes 0 is never used as a real FID.
                if (reader.Read())
                {
                    return Convert.ToInt32(reader[0]);
                }
            }
            return 0;
        }
        /// <summary>
        /// 增加多语言数据
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="title"></param>
        /// <returns></returns>
        public void AddGetWarnAppTitle(Context ctx, string title, int fid)
        {
            string sqlStr = string.Empty;
            var sqlParams = new List<SqlParam>()
            {
                new SqlParam("@FID", KDDbType.Int32, fid),
                new SqlParam("@FTITLE", KDDbType.String, title),
                new SqlParam("@FLOCALEID", KDDbType.Int32,  2052)
            };
            // The update path matches on FID and locale 2052, so only the 2052 language row of the
            // setting is touched.
            if (this.CheckLange(ctx, fid, 2052) > 0)
            {
                sqlStr = "update T_BAS_WARNAPPSETTING_L set FTITLE=@FTITLE where FID=@FID and FLOCALEID=@FLOCALEID";
            }
            else
            {
                // This insert writes only the title and locale, so the new language row gets no
                // content format from this overload.
                sqlStr = @" INSERT INTO  T_BAS_WARNAPPSETTING_L 
                ( FPKID,
                   FID,
                   FTITLE,
                   FLOCALEID)
                   VALUES(   
                   @FPKID,
                   @FID,
                   @FTITLE,
                   @FLOCALEID
                   ); ";
                // FPKID for the new language row comes from the T_BAS_WARNAPPSETTING_L sequence;
                // the update path matches on FID and locale and needs no key.
                var fid1 = new DBService().GetSequenceInt32(ctx, "T_BAS_WARNAPPSETTING_L", 1)[0];
                sqlParams.Add(new SqlParam("@FPKID", KDDbType.Int32, fid1));

            }
            DBUtils.Execute(ctx, sqlStr, sqlParams);
        }
        /// <summary>
        /// 增加多语言后台数据
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="contentformartLocaleValue"></param>
        /// <param name="titleLocaleValue"></param>
        /// <returns></returns>

        public void AddGetWarnAppTitle(Context ctx, LocaleValue contentformartLocaleValue, LocaleValue titleLocaleValue, int fid)
        {
            string sqlStr = string.Empty;
            // Locales come from the title map only, so a locale present in the content map but
            // missing from the titles is never written.
            foreach (var item in titleLocaleValue)
            {
                var lang = item.Key;
                var title = item.Value;
                // The content is looked up by the same locale key as the title, so each language
                // row pairs that locale's title with its own content.
                var contentformart = contentformartLocaleValue[lang];
                var sqlParams = new List<SqlParam>()
                    {
                        new SqlParam("@FID", KDDbType.Int32, fid),
                        new SqlParam("@FTITLE", KDDbType.String, title),
                        new SqlParam("@FLOCALEID", KDDbType.Int32,  lang),
                        new SqlParam("@FCONTENFORMAT", KDDbType.String, contentformart)
                    };
                // Each locale costs one lookup plus one insert or update statement, so a row is
                // created the first time a locale is saved and overwritten afterwards.
                if (this.CheckLange(ctx, fid, lang) > 0)
                {
                    sqlStr = "update T_BAS_WARNAPPSETTING_L set FTITLE=@FTITLE,FCONTENFORMAT=@FCONTENFORMAT where FID=@FID and FLOCALEID=@FLOCALEID";
                }
                else
                {
                    sqlStr = @" INSERT INTO  T_BAS_WARNAPPSETTING_L 
                ( FPKID,
                   FID,
                   FTITLE,
                   FLOCALEID,
                   FCONTENFORMAT)
                   VALUES(   
                   @FPKID,
                   @FID,
                   @FTITLE,
                   @FLOCALEID,
                   @FCONTENFORMAT
                   ); ";
                    // A new FPKID is drawn for each inserted locale, so two new locales take two
                    // separate sequence calls.
                    var fid1 = new DBService().GetSequenceInt32(ctx, "T_BAS_WARNAPPSETTING_L", 1)[0];
                    sqlParams.Add(new SqlParam("@FPKID", KDDbType.Int32, fid1));
                }
                DBUtils.Execute(ctx, sqlStr, sqlParams);
            }
        }
        public void AddGetWarnAppTitle(Context ctx, string contentformartLocaleValue, LocaleValue titleLocaleValue, int fid)
        {
            string sqlStr = string.Empty;
            foreach (var item in titleLocaleValue)
            {
                var lang = item.Key;
                var title = item.Value;
                // Unlike the previous overload, one content string is written to every locale row,
                // and only the titles differ per language.
                var contentformart = contentformartLocaleValue;
                var sqlParams = new List<SqlParam>()
                    {
                        new SqlParam("@FID", KDDbType.Int32, fid),
                        new SqlParam("@FTITLE", KDDbType.String, title),
                        new SqlParam("@FLOCALEID", KDDbType.Int32,  lang),
                        new SqlParam("@FCONTENFORMAT", KDDbType.String, contentformart)
                    };
                // The upsert runs per locale, matching on FID and locale, exactly as in the
                // overload above.
                if (this.CheckLange(ctx, fid, lang) > 0)
                {
                    sqlStr = "update T_BAS_WARNAPPSETTING_L set FTITLE=@FTITLE,FCONTENFORMAT=@FCONTENFORMAT where FID=@FID and FLOCALEID=@FLOCALEID";
                }
                else
                {
                    sqlStr = @" INSERT INTO  T_BAS_WARNAPPSETTING_L 
                ( FPKID,
                   FID,
                   FTITLE,
                   FLOCALEID,
                   FCONTENFORMAT)
                   VALUES(   
                   @FPKID,
                   @FID,
                   @FTITLE,
                   @FLOCALEID,
                   @FCONTENFORMAT
                   ); ";
                    var fid1 = new DBService().GetSequenceInt32(ctx, "T_BAS_WARNAPPSETTING_L", 1)[0];
                    sqlParams.Add(new SqlParam("@FPKID", KDDbType.Int32, fid1));
                }
                DBUtils.Execute(ctx, sqlStr, sqlParams);
            }
        }
        /// <summary>
        /// 判断数据是否存在
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="FID"></param>
        /// <returns></returns>
        private int CheckLange(Context ctx, int FID)
        {
            var sqlStr = "select FPKID from T_BAS_WARNAPPSETTING_L where FID=@FID";

            var sqlParams = new List<SqlParam>()
            {
                new SqlParam("@FID", KDDbType.Int32, FID)
            };
            using (var reader = DBUtils.ExecuteReader(ctx, sqlStr, sqlParams))
            {
                if (reader.Read())
                {
                    return Convert.ToInt32(reader[0]);
                }
            }
            return 0;
        }
        private int CheckLange(Context ctx, int FID, int lcid)
        {
            // Matches on both setting id and locale, so the caller decides between update and
            // insert for one language row.
            var sqlStr = "select FPKID from T_BAS_WARNAPPSETTING_L where FID=@FID and FLOCALEID=@FLOCALEID";

            var sqlParams = new List<SqlParam>()
            {
                new SqlParam("@FID", KDDbType.Int32, FID),
                 new SqlParam("@FLOCALEID", KDDbType.Int32, lcid)
            };
            using (var reader = DBUtils.ExecuteReader(ctx, sqlStr, sqlParams))
            {
                if (reader.Read())
                {
                    // Returns the first FPKID found, or 0 below when that locale has no row yet.
                    return Convert.ToInt32(reader[0]);
                }
            }
            return 0;
        }
        /// <summary>
        /// 获取基础表单中引入的字段
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="lightAppSettingId"></param>
        /// <returns></returns>
        public List<WarnNameVariableField> GetLightAppSettingVariableFields(Context ctx, int lightAppSettingId)
        {
            // 占位符列表
            List<WarnNameVariableField> allVariableFields = new List<WarnNameVariableField>();
            int lcid = 2052;
            if (ctx.UserLocale != null)
            {
                lcid = ctx.UserLocale.LCID;
            }
            // 参数列表
            List<SqlParam> parameters = new List<SqlParam>
            {
                 new SqlParam("@FLAPPSETID", KDDbType.Int32, lightAppSettingId),
                 new SqlParam("@FLOCALEID", KDDbType.Int32, lcid)
            };
            // The INNER JOIN drops fields that have no name row in the current locale, unlike the
            // LEFT JOIN in GetWarnLightAppSetting, so this list can be shorter than that one.
            string sqlStr = @"SELECT T.FID,T.FLAPPSETID,T.FKEY,T.FFIELD,T.FBUTYPE,T.FAPPTYPE,S.FNAME FROM T_BAS_WARNAPPSETTINGFIELD T INNER JOIN T_BAS_WARNAPPSETTINGFIELD_L S on S.FID=T.FID and S.FLOCALEID=@FLOCALEID WHERE T.FLAPPSETID=@FLAPPSETID";
            using (IDataReader data = DBUtils.ExecuteReader(ctx, sqlStr, parameters))
            {
                while (data.Read())
                {
                    var fid = data["FID"].ToString();
                    var field = data["FFIELD"].ToString();
                    var isBaseField = data["FBUTYPE"].ToString() == "1" ? true : false;
                    var sname = data["FNAME"].ToString();
                    // This uses the three-argument constructor, so only id, field code, name and
                    // the base-field flag are set; key and app type are not read into the result.
                    allVariableFields.Add(new WarnNameVariableField(fid, field, sname)
                    {
                        IsBaseFiled = isBaseField
                    });
                }
            }
            return allVariableFields;
        }
    }
}
