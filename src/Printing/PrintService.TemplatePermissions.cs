/*
 * Builds a report of which user may use which print template of one form, for either note
 * templates or Excel print templates. AbstractPrintTemplatePermissionService loads the form
 * metadata, asks its subclass for the template list, loads the inner users and the stored
 * template-setting object, and then works out one PrintTemplateSetting per user through the
 * subclass. Each template object turns that setting into the final Enable flag for one row.
 * NoteTemplateObject also applies disabled and locale rules through a shared LcidContext, while
 * ExcelTemplateObject always grants access to the template's creator. GetPermissionRptResult fills
 * PermissionMetadata as a side effect, and the subclasses read it afterwards.
 */
using Kingdee.BOS.App.Core.BaseService;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.NotePrint;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS.App.Data;

namespace Kingdee.BOS.App.Core.Printing
{
    public partial class PrintService
    {
        /// <summary>
        /// Common view of one template row, so the report loop can treat note and Excel templates
        /// alike; CheckPermission receives the permission derived from the stored settings and may
        /// narrow or widen it for the given user.
        /// </summary>
        interface ITemplate
        {
            string TemplateId { get; }
            string TemplateName { get; }
            bool CheckPermission(bool srcPermission, long userId);
        }

        /// <summary>
        /// 打印模板权限服务
        /// </summary>
        abstract class AbstractPrintTemplatePermissionService
        {
            /// <summary>
            /// 查询上下文
            /// </summary>
            public readonly Context QueryContext;

            /// <summary>
            /// 单据标识
            /// </summary>
            public readonly string FormId;

            /// <summary>
            /// 打印服务
            /// </summary>
            public readonly PrintService PrintService;

            /// <summary>
            /// 用于显示的单据元数据信息
            /// </summary>
            public FormMetadata BillMetadata;

            /// <summary>
            /// 用于解析权限控制的单据元数据信息
            /// </summary>
            public FormMetadata PermissionMetadata;

            /// <summary>
            /// 构造函数
            /// </summary>
            /// <param name="ctx">用户上下文</param>
            /// <param name="formId">单据标识</param>
            /// <param name="printService">打印服务</param>
            public AbstractPrintTemplatePermissionService(Context ctx, string formId, PrintService printService)
            {
                // The constructor only stores its arguments; no database work happens until
                // GetPermissionRptResult runs.
                this.QueryContext = ctx;
                this.FormId = formId;
                this.PrintService = printService;
            }

            /// <summary>
            /// 获取当前单据下各用户对各模板的权限结果
            /// </summary>
            /// <returns>当前单据下权限管理结果</returns>
            public DynamicObjectCollection GetPermissionRptResult()
            {
                // ------------- 准备基本数据 -------------//
                BillMetadata = new MetaDataService().Load(QueryContext, FormId, true) as FormMetadata;
                // A form whose metadata cannot be loaded yields null rather than an empty
                // collection, so callers have to handle both.
                if (BillMetadata == null)
                {
                    return null;
                }

                // 获取当前单据下的所有模板及所有用户
                var templateObjs = GetAllTemplateObj();
                // Users come from GetAllUsers as an id-to-name dictionary, and each user gets one
                // row per non-null template, e.g. 20 users and 5 templates give 100 rows, grouped
                // by user.
                var userInfos = GetAllUsers();

                // ------------- 获取权限 -------------//
                DynamicObject permissionObj = this.PrintService.GetPrintTemplateSettingBase(QueryContext, this.FormId, out PermissionMetadata);

                // ------------- 创建集合 -------------//
                DynamicObjectType biObj = CreateObjectType();
                // The collection and every row share the schema from CreateObjectType, so the
                // property names written below must match the ones it registers.
                var rptListResult = new DynamicObjectCollection(biObj, null);

                // permissionObj and PermissionMetadata were loaded once above and are shared by
                // every user's GetPrintTemplateSetting call; both may be null when the form has no
                // template-setting record.
                foreach (var user in userInfos)
                {
                    // The subclass turns the shared setting object into this user's
                    // PrintTemplateSetting; a null return is treated below as no restriction.
                    var printSetting = GetPrintTemplateSetting(permissionObj, user.Key);

                    foreach (var tmplObj in templateObjs)
                    {
                        // Null entries in the subclass list are skipped and produce no row.
                        if (tmplObj == null)
                        {
                            continue;
                        }

                        // releatEnable is the permission from stored settings: true when there is
                        // no setting for the user, otherwise whatever NoteTemplateEnable reports
                        // for this template id; the template object then applies its own rules on
                        // top.
                        var releatEnable = printSetting == null || printSetting.NoteTemplateEnable(tmplObj.TemplateId);
                        var enable = tmplObj.CheckPermission(releatEnable, user.Key);
                        var row = new DynamicObject(biObj);
                        row["ObjectName"] = (string)BillMetadata.Name;
                        row["TemplateId"] = tmplObj.TemplateId;
                        row["TemplateName"] = tmplObj.TemplateName;
                        row["UserId"] = user.Key;
                        row["UserName"] = user.Value;
                        row["Enable"] = enable;
                        rptListResult.Add(row);
                    }
                }

                return rptListResult;
            }

            /// <summary>
            /// 获取当前单据下所有模板信息
            /// </summary>
            /// <returns></returns>
            protected abstract List<ITemplate> GetAllTemplateObj();
            /// <summary>
            /// Turns the shared template-setting object into the given user's setting;
            /// implementations read PermissionMetadata, which is only set once
            /// GetPermissionRptResult has loaded permissionObj.
            /// </summary>
            protected abstract PrintTemplateSetting GetPrintTemplateSetting(DynamicObject permissionObj, long userId);

            /// <summary>
            /// 获取所有有效用户
            /// </summary>
            /// <returns></returns>
            private Dictionary<long, string> GetAllUsers()
            {
                // GetInnerUsers supplies every user in the report; ToDictionary would throw if two
                // entries shared a UserID.
                var userList = new UserService().GetInnerUsers(this.QueryContext);
                var userDict = userList.ToDictionary(x => x.UserID, x => x.UserName);
                return userDict;
            }

            /// <summary>
            /// Defines the row schema of the report: six simple properties whose names and types
            /// match the values written in GetPermissionRptResult.
            /// </summary>
            private DynamicObjectType CreateObjectType()
            {
                var typeObj = new DynamicObjectType("TemplatePermission");
                typeObj.RegisterSimpleProperty("ObjectName", typeof(string));
                typeObj.RegisterSimpleProperty("TemplateId", typeof(string));
                typeObj.RegisterSimpleProperty("TemplateName", typeof(string));
                typeObj.RegisterSimpleProperty("UserId", typeof(long));
                typeObj.RegisterSimpleProperty("UserName", typeof(string));
                typeObj.RegisterSimpleProperty("Enable", typeof(bool));

                return typeObj;
            }
        }

        /// <summary>
        /// Read-only wrapper over one row of the note-template query, reading the FID, FNAME,
        /// FDISABLED and FLOCALEID columns that query selects.
        /// </summary>
        class NoteTemplateObject : DynamicObjectView, ITemplate
        {
            private readonly LcidContext LcidContext;

            /// <summary>
            /// One LcidContext is shared by all rows of a query, so the system language set is
            /// built only once.
            /// </summary>
            public NoteTemplateObject(DynamicObject obj, LcidContext lcidCtx) : base(obj)
            {
                this.LcidContext = lcidCtx;
            }

            public string TemplateId
            {
                get
                {
                    return ObjectUtils.Object2String(this.DataEntity["FID"]);
                }
            }

            public string TemplateName
            {
                get
                {
                    return ObjectUtils.Object2String(this.DataEntity["FNAME"]);
                }
            }

            public bool Disable
            {
                get
                {
                    // A missing or unconvertible value reads as not disabled.
                    return ObjectUtils.Object2Bool(this.DataEntity["FDISABLED"], false);
                }
            }

            public int UseLocale
            {
                get
                {
                    // A null or non-integer locale reads as 0.
                    return ObjectUtils.Object2Int(this.DataEntity["FLOCALEID"], 0);
                }
            }

            /// <summary>
            /// Narrows the inherited permission: a false srcPermission stays false, a disabled
            /// template is denied, and a template whose locale is one of the system languages is
            /// allowed only when it equals the user's LCID; any other locale id passes. E.g. system
            /// languages {2052, 1033} and user 2052: locale 1033 is denied, 2052 and 0 are allowed.
            /// userId is not used.
            /// </summary>
            public bool CheckPermission(bool srcPermission, long userId)
            {
                if (!srcPermission)
                {
                    return srcPermission;
                }

                if (this.Disable)
                {
                    return false;
                }

                var lcid = this.UseLocale;
                return !this.LcidContext.SysLanguages.Contains(lcid) || lcid == this.LcidContext.UserLcid;
            }
        }

        /// <summary>
        /// Caches the system language ids of a context and exposes the user's LCID for the locale
        /// check in NoteTemplateObject.
        /// </summary>
        class LcidContext
        {
            public LcidContext(Context ctx)
            {
                this.CultureContext = ctx;
            }

            public HashSet<int> SysLanguages
            {
                get
                {
                    // The set is built on first access and reused afterwards; null entries in the
                    // context's language list are skipped.
                    if (sysLanguages == null)
                    {
                        sysLanguages = new HashSet<int>();
                        var lanInfos = this.CultureContext.SysLanguages;
                        foreach (var lanInfo in lanInfos)
                        {
                            if (lanInfo != null)
                            {
                                sysLanguages.Add(lanInfo.LocaleId);
                            }
                        }
                    }
                    return sysLanguages;
                }
            }

            public int UserLcid
            {
                get
                {
                    // Read on every call rather than cached.
                    return this.CultureContext.UserLocale.LCID;
                }
            }

            readonly Context CultureContext;
            HashSet<int> sysLanguages;
        }

        /// <summary>
        /// 套打模板权限服务
        /// </summary>
        class NoteTemplatePermissionService : AbstractPrintTemplatePermissionService
        {
            public NoteTemplatePermissionService(Context ctx, string formId, PrintService printService) : base(ctx, formId, printService)
            {

            }

            /// <summary>
            /// Lists the form's note templates with names in the user's locale, ordered by name,
            /// each wrapped with the same LcidContext.
            /// </summary>
            protected override List<ITemplate> GetAllTemplateObj()
            {
                var lcidContext = new LcidContext(this.QueryContext);

                // Rows are limited to objects based on this form with model type 600, and the name
                // join is filtered to the user's LCID, so a template without a name in that locale
                // is not listed.
                var sql = @"SELECT OBJ.FID,OBJL.FNAME,ext.FLOCALEID,ext.FDISABLED FROM T_META_OBJECTTYPE OBJ
LEFT JOIN T_META_OBJECTTYPE_L OBJL ON OBJ.FID = OBJL.FID
LEFT JOIN T_META_NOTEPRINTEXTEND EXT ON EXT.FID = OBJL.FID
WHERE OBJ.FBASEOBJECTID = @FBASEOBJECTID AND OBJ.FMODELTYPEID = 600 AND OBJL.FLOCALEID = @FLOCALEID ORDER BY OBJL.FNAME";

                var param1 = new SqlParam("@FBASEOBJECTID", KDDbType.AnsiString, FormId);
                var param2 = new SqlParam("@FLOCALEID", KDDbType.Int64, QueryContext.UserLocale.LCID);
                var infos = new[] { param1, param2 };
                // OfType<ITemplate> only upcasts here; every NoteTemplateObject passes.
                var templateList = DBUtils.ExecuteDynamicObject(this.QueryContext, sql, null, null, CommandType.Text, infos)
                    .Select(x => new NoteTemplateObject(x, lcidContext))
                    .OfType<ITemplate>().ToList();

                return templateList;
            }

            /// <summary>
            /// Template id to name map; a repeated template id in the query result would make
            /// ToDictionary throw.
            /// </summary>
            internal Dictionary<string, string> GetAllTemplate()
            {
                return this.GetAllTemplateObj().ToDictionary(x => x.TemplateId, x => x.TemplateName);
            }

            protected override PrintTemplateSetting GetPrintTemplateSetting(DynamicObject permissionObj, long userId)
            {
                // Delegates to the note branch of PrintService, passing the PermissionMetadata
                // loaded earlier in GetPermissionRptResult.
                return this.PrintService.GetNotePrintTemplateSettingInner(this.QueryContext, PermissionMetadata, permissionObj, userId);
            }
        }

        /// <summary>
        /// Excel打印模板
        /// </summary>
        class ExcelTemplateObject : DynamicObjectView, ITemplate
        {
            /// <summary>
            /// Wraps one row of T_BOS_EXCELPRINT with its FID, FNAME and FCREATEID columns.
            /// </summary>
            public ExcelTemplateObject(DynamicObject obj) : base(obj)
            {
            }

            public string TemplateId
            {
                get
                {
                    return ObjectUtils.Object2String(this.DataEntity["FID"]);
                }
            }

            public string TemplateName
            {
                get
                {
                    return ObjectUtils.Object2String(this.DataEntity["FNAME"]);
                }
            }

            /// <summary>
            /// Widens the inherited permission: the template's creator always gets access, e.g.
            /// FCREATEID 100 and userId 100 give true even when srcPermission is false; everyone
            /// else keeps srcPermission. A missing creator reads as 0.
            /// </summary>
            public bool CheckPermission(bool srcPermission, long userId)
            {
                long createUserId = ObjectUtils.Object2Int64(this.DataEntity["FCREATEID"], 0);
                if (createUserId == userId)
                {
                    srcPermission = true;
                }

                return srcPermission;
            }
        }

        /// <summary>
        /// Excel variant: templates come straight from T_BOS_EXCELPRINT for the form, and per-user
        /// settings come from the Excel branch of PrintService.
        /// </summary>
        class ExcelTemplatePermissionService : AbstractPrintTemplatePermissionService
        {
            public ExcelTemplatePermissionService(Context ctx, string formId, PrintService printService) : base(ctx, formId, printService)
            {
            }

            protected override List<ITemplate> GetAllTemplateObj()
            {
                // Unlike the note query there is no locale or disabled filter here, so every Excel
                // template of the form is listed, ordered by name.
                var sql = @"select FID,FNAME,FCREATEID from T_BOS_EXCELPRINT WHERE FBILLFORMID=@FBILLFORMID order by FNAME asc";
                var sqlParam = new SqlParam("@FBILLFORMID", KDDbType.String, FormId);
                var objs = DBUtils.ExecuteDynamicObject(this.QueryContext, sql, null, null, CommandType.Text, sqlParam);
                var templateList = objs.Select(x => new ExcelTemplateObject(x)).OfType<ITemplate>().ToList();
                return templateList;
            }

            protected override PrintTemplateSetting GetPrintTemplateSetting(DynamicObject permissionObj, long userId)
            {
                return this.PrintService.GetExcelPrintTemplateSettingInner(this.QueryContext, PermissionMetadata, permissionObj, userId);
            }
        }
    }
}
