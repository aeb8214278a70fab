using Kingdee.BOS.App.Core.Query;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Cache;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.Cvp;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Cvp;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.Util;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.Cvp;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Transactions;

namespace Kingdee.BOS.App.Core.CvpManage
{
    /// <summary>
    /// 数据库加密服务实现类
    /// </summary>
    public class CvpService : ICvpService
    {
        /// <summary>
        /// 非法路径字符串
        /// </summary>
        private static readonly string[] IllegalPathChar = new[] { ".", ":", "*", "?", "\"", "<", ">", "|", ";" };


        #region 秘钥管理

        /// <summary>
        /// 保存密钥信息
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="para">密钥信息</param>
        /// <returns>是否成功</returns>
        public bool SaveCvpInfo(Context ctx, CvpCreateSetting para)
        {
            // A RequiresNew scope wraps the default-flag reset and the save, so an early return
            // false below (missing metadata or missing row) leaves the scope without Complete and
            // the FISDEFAULT reset is rolled back together with everything else.
            using (KDTransactionScope tr = new KDTransactionScope(TransactionScopeOption.RequiresNew))
            {
                // Clearing FISDEFAULT on all key rows first, then saving this row with IsDefault
                // true, keeps at most one key marked default after the commit.
                if (para.IsDefault)
                {
                    string sql = "UPDATE T_BOS_CVPMJKI SET FISDEFAULT=0";
                    DBUtils.Execute(ctx, sql);
                }

                // The save service is fetched up front because both the insert and the update
                // branch save through it.
                Contracts.ISaveService ss = ServiceFactory.GetSaveService(ctx);
                // The BOS_CvpInfoSetting form metadata supplies the dynamic object type used to
                // build a new key row or to load an existing one.
                FormMetadata meta = new MetaDataService().Load(ctx, "BOS_CvpInfoSetting", true) as FormMetadata;
                if (meta == null)
                {
                    return false;
                }

                // Only a new setting gets key material; the update branch touches name, remark,
                // modifier and default flag, so updating a key never changes what it encrypts with
                // (RefreshRoot is the method that re-wraps the material).
                if (para.IsNewSetting)
                {
                    // Tuple order is Item1 root info, Item2 data info, Item3 file JSON; for
                    // location type 0 Item3 is empty, and for any other location type Item1 and
                    // Item2 are empty because the pieces live in files.
                    Tuple<string, string, string> tCvpInfo = GenerateCvpInfo(para.LocationType);
                    DynamicObject dynCvpInfo = new DynamicObject(meta.BusinessInfo.GetDynamicObjectType());

                    // The caller chooses the key Id; CreateCvpSetting checks it is not already
                    // used before calling here, and the creator set just below falls back to
                    // FormConst.AdministratorID when ctx.UserId is zero or negative.
                    dynCvpInfo["Id"] = para.Id;
                    dynCvpInfo["FNAME"] = para.Name;
                    dynCvpInfo["FLOCATIONTYPE"] = para.LocationType;
                    dynCvpInfo["FENABLEIV"] = para.EnableIV;
                    dynCvpInfo["FISDEFAULT"] = para.IsDefault;
                    dynCvpInfo["FREMARKS"] = para.Remark;
                    // FCLASSNAME is written empty here; GetCvpInfo and GetAllCvps read it back
                    // into CvpInfo.ClassName.
                    dynCvpInfo["FCLASSNAME"] = "";
                    dynCvpInfo["FDATAINFO"] = tCvpInfo.Item2;
                    dynCvpInfo["FROOTINFO"] = tCvpInfo.Item1;
                    dynCvpInfo["FFILES"] = tCvpInfo.Item3;

                    //创建人
                    dynCvpInfo["FCREATORID_Id"] = (ctx.UserId <= 0) ? FormConst.AdministratorID : ctx.UserId;

                    //创建日期
                    dynCvpInfo["FCREATEDATE"] = DateTime.Now;
                    //是否系统预置
                    dynCvpInfo["FISSYSPRESET"] = para.IsSysPreSet;

                    // FISVISIBLE decides whether GetCvpActivateView lists this key for selection.
                    dynCvpInfo["FISVISIBLE"] = para.IsVisible;

                    //执行保存操作
                    ss.Save(ctx, new DynamicObject[] { dynCvpInfo });
                }
                else //更新密钥选项
                {
                    ViewService vs = new ViewService();
                    // The existing row is loaded by para.Id; a missing row returns false and the
                    // uncompleted scope rolls back the FISDEFAULT reset.
                    DynamicObject dynCvpInfo = vs.LoadSingle(ctx, para.Id, meta.BusinessInfo.GetDynamicObjectType());
                    if (dynCvpInfo == null)
                    {
                        return false;
                    }
                    dynCvpInfo["FNAME"] = para.Name;
                    dynCvpInfo["FREMARKS"] = para.Remark;

                    //修改人
                    dynCvpInfo["FMODIFIERID_Id"] = ctx.UserId;

                    //修改日期
                    dynCvpInfo["FMODIFYDATE"] = DateTime.Now;

                    // Unlike the creator, the modifier id is taken from ctx.UserId with no
                    // administrator fallback.
                    dynCvpInfo["FISDEFAULT"] = para.IsDefault;

                    //执行保存操作
                    ss.Save(ctx, new DynamicObject[] { dynCvpInfo });
                }
                // Complete is reached only after one of the two saves returned, so the
                // default-flag reset and the saved row commit as a unit.
                tr.Complete();
            }
            return true;
        }


        /// <summary>
        /// 通过初始化密钥，获取密钥值
        /// </summary>
        /// <param name="locationType">存储位置类型</param>
        /// <param name="cvpDataInfo"></param>
        /// <returns>Item1 为文件资料， Item2 为数据库资料</returns>
        private Tuple<string, string, string> GenerateCvpInfo(int locationType, string cvpDataInfo = "")
        {
            // Each of the three outputs starts empty so the branch that does not fill it returns
            // an empty string in the tuple.
            string ctrFileInfo = "";
            string ctrDataInfo = "";
            string ctrJson = "";
            // kitsfkey is a fixed wrapping key deserialized from embedded Base64 data; it wraps
            // the root key pieces in both location modes and GetUnCvpInfo deserializes the same
            // data to unwrap them, so the two places must stay identical.
            string kitsfkey = CvpUtils.DeserializeFromBase64<string>("AAEAAAD/////AQAAAAAAAAAGAQAAACAyOTA2MGE0YWY0YzU0NDM0YTE1NDZmNTg0NGVmMTg4Mgs=");

            // Location type 0 keeps all wrapped material in the key row; any other value writes
            // the pieces to files and stores only their names.
            if (locationType == 0)
            {
                // 生成根密钥加密信息       (A)
                string rootKey = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 20); //原始的Key
                // The root key is the first 20 hex characters of a GUID; it is wrapped with
                // kitsfkey and no IV, and that wrapped form becomes FROOTINFO.
                ctrFileInfo = CvpUtils.CvpMode1Wapper(rootKey, kitsfkey, null);

                // 生成  IV(16bit)
                byte[] iv = Encoding.UTF8.GetBytes(Guid.NewGuid().ToString().Replace("-", "").Substring(0, 16));

                // An empty cvpDataInfo means a brand-new key, so a fresh 20-character data key is
                // drawn; RefreshRoot instead passes the existing plaintext data key so data
                // already encrypted with it stays readable.
                if (cvpDataInfo.IsNullOrEmptyOrWhiteSpace())
                {
                    cvpDataInfo = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 20); //原始的Key
                }
                else
                {
                    // Only the first 20 characters of a supplied data key are kept, which drops
                    // anything after a 20-character key such as the constant GetUnCvpInfo appends;
                    // a supplied value shorter than 20 characters makes Substring throw.
                    cvpDataInfo = cvpDataInfo.Substring(0, 20);
                }
                // The key that wraps the data key is the plain root key plus a fixed suffix from
                // embedded data; GetUnCvpInfo appends the same suffix after unwrapping FROOTINFO,
                // so changing it here without changing it there would make stored keys unreadable.
                rootKey = rootKey + CvpUtils.DeserializeFromBase64<string>("AAEAAAD/////AQAAAAAAAAAGAQAAAAw5ZmMzYWZkZGE0ODUL");

                // The data key is wrapped with the extended root key and the random 16-byte IV,
                // and the result becomes FDATAINFO.
                ctrDataInfo = CvpUtils.CvpMode1Wapper(cvpDataInfo, rootKey, iv);
            }
            else
            {
                // In file mode the JSON object collects the names of the part files; it is
                // serialized into FFILES so GetUnCvpInfo and RefreshRoot can find them later.
                JSONObject json = new JSONObject();
                JSONArray jsonArray = new JSONArray();
                // tempRoot accumulates the two 10-character pieces, giving a 20-character root key
                // like mode 0, but here only the pieces' wrapped forms are written, each to its
                // own file.
                string tempRoot = "";
                //20位秘钥信息设置为两分段
                for (int i = 0; i <= 1; i++)
                {
                    // 生成根密钥
                    string strKey = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 10);
                    string shortFileName;
                    // Each piece is wrapped with kitsfkey before it is written; the short file
                    // name returned is what gets recorded, not the physical path.
                    if (!CreateCvpPartFile(CvpUtils.CvpMode1Wapper(strKey, kitsfkey, null), out shortFileName))
                    {
                        // A failed write throws; a part file already written in an earlier loop
                        // pass stays on disk because nothing removes it here.
                        throw new KDException("SaveCvpInfo", "创建分段密钥文件失败");
                    }
                    // Files are appended in order, and GetUnCvpInfo concatenates them in the same
                    // order, so index 0 must remain the first 10 characters of the root.
                    jsonArray.Add(shortFileName);
                    tempRoot += strKey;
                }
                // The suffix appended in file mode is a different embedded constant from the mode
                // 0 suffix; GetUnCvpInfo's file branch appends this same one.
                tempRoot += CvpUtils.DeserializeFromBase64<string>("AAEAAAD/////AQAAAAAAAAAGAQAAAAw5ZmMzYWZmYmE0ODUL");

                // 生成  IV(16bit)
                byte[] iv = Encoding.UTF8.GetBytes(Guid.NewGuid().ToString().Replace("-", "").Substring(0, 16));

                // 生成加密数据信息
                if (cvpDataInfo.IsNullOrEmptyOrWhiteSpace())
                {
                    // A new data key in file mode is 32 characters; unlike mode 0, a supplied key
                    // is passed on uncut.
                    cvpDataInfo = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 32);
                }

                // The data key is wrapped with the extended root and the IV, then written to a
                // third file rather than to FDATAINFO.
                string tempData = CvpUtils.CvpMode1Wapper(cvpDataInfo, tempRoot, iv);
                string tempFileName;
                if (!CreateCvpPartFile(tempData, out tempFileName))
                {
                    throw new KDException("SaveCvpInfo", "创建分段密钥文件失败");
                }
                // Resulting JSON has the shape {"CvpFile": "<dir>/<name>", "Files":
                // ["<dir>/<name>", "<dir>/<name>"]}, with names relative to App_Data and without
                // the .dat extension.
                json["CvpFile"] = tempFileName;
                json["Files"] = jsonArray;
                ctrJson = JsonUtil.Serialize(json, true);
            }
            // Callers rely on the tuple order described above when assigning FROOTINFO, FDATAINFO
            // and FFILES.
            return new Tuple<string, string, string>(ctrFileInfo, ctrDataInfo, ctrJson);
        }

        /// <summary>
        /// 创建分段密钥文件
        /// </summary>
        /// <param name="content">密钥内容</param>
        /// <param name="shortFileName">保存的文件名，不含后缀</param>
        /// <returns></returns>
        private bool CreateCvpPartFile(string content, out string shortFileName)
        {
            try
            {
                string path;
                string dir;
                // The relative name is two independent 10-hex-character GUID fragments joined by
                // the platform separator, e.g. "a1b2c3d4e5/0f1e2d3c4b", so each part file lands in
                // its own new subdirectory of App_Data.
                shortFileName = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 10) + Path.DirectorySeparatorChar +
                                Guid.NewGuid().ToString().Replace("-", "").Substring(0, 10);
                string appDataPath = PathUtils.GetPhysicalPath("App_Data");
                // The physical path is App_Data, the relative name, and ".dat"; ReadFileContent
                // and DeleteCvpPartFile rebuild the same path from the stored relative name.
                path = appDataPath + Path.DirectorySeparatorChar + shortFileName + ".dat";
                // dir is everything before the last separator, i.e. App_Data plus the first
                // fragment, which is created if it does not exist yet.
                dir = path.Substring(0, path.LastIndexOf(Path.DirectorySeparatorChar.ToString(), System.StringComparison.Ordinal));
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                // append false means an existing file at the same path would be overwritten rather
                // than extended.
                using (StreamWriter fileStream = new StreamWriter(path, false))
                {
                    fileStream.Write(content);
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any I/O failure is logged and turned into false with an empty name;
                // GenerateCvpInfo converts that into a KDException.
                Logger.Error("SaveCvpInfo", "创建分段密钥文件失败", ex);
                shortFileName = "";
                return false;
            }
        }

        /// <summary>
        /// 获取密钥信息
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="id">密钥主键</param>
        /// <returns></returns>
        public CvpInfo GetCvpInfo(Context ctx, string id)
        {
            CvpInfo info = null;
            // One key row is read by FID with a bound parameter; when no row matches, info stays
            // null and null is returned.
            string sql = "SELECT * FROM T_BOS_CVPMJKI WHERE FID=@FID";
            SqlParam[] pms = new SqlParam[]
            {
                new SqlParam("@FID", KDDbType.AnsiString, id)
            };
            using (var reader = DBUtils.ExecuteReader(ctx, sql, pms))
            {
                if (reader.Read())
                {
                    info = new CvpInfo();
                    info.ID = id;
                    // LocationType is read as an integer; GenerateCvpInfo and GetUnCvpInfo treat 0
                    // as database storage and any other value as file storage.
                    info.LocationType = Convert.ToInt32(reader["FLOCATIONTYPE"]);
                    // FEnableIV is compared with the integer 1 after conversion, so a NULL or
                    // non-numeric value makes Convert throw.
                    info.IsEnableIV = Convert.ToInt32(reader["FEnableIV"]) == 1;
                    info.DataInfo = ObjectUtils.GetString(reader["FDATAINFO"]);
                    info.RootInfo = ObjectUtils.GetString(reader["FROOTINFO"]);

                    // Name, default, preset and visible flags are not filled here; GetAllCvps and
                    // GetCvpActivateView read those columns.
                    info.ClassName = ObjectUtils.GetString(reader["FCLASSNAME"]);
                    info.Files = ObjectUtils.GetString(reader["FFILES"]);

                }
            }
            return info;
        }

        /// <summary>
        /// 获取数据库加密字段列表
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <returns></returns>
        public CvpWhiteListView GetCvpWhiteListView(Context ctx)
        {
            // Items starts as an empty list so the view can be returned even when the whitelist
            // table has no rows.
            CvpWhiteListView result = new CvpWhiteListView() { Items = new List<CvpWhiteListItem>() };
            // The cached snapshot of enabled field settings is read once and used for every row's
            // IsUsed flag below.
            var allCvpView = GetAllCvpsView(ctx);

            // Rows come back grouped by form id; string.Format with no arguments just returns the
            // literal SQL.
            string sql = string.Format(@"SELECT FID,FOBJECTTYPEID,FFIELDKEY,FISENABLE,FISSYSPRESET FROM T_BOS_CVPWHITELIST ORDER BY FOBJECTTYPEID");
            var ms = new MetaDataService();

            using (var reader = DBUtils.ExecuteReader(ctx, sql))
            {
                while (reader.Read())
                {
                    CvpWhiteListItem item = new CvpWhiteListItem();
                    item.FormId = ObjectUtils.GetString(reader["FOBJECTTYPEID"]);
                    item.Id = ObjectUtils.GetString(reader["FID"]);
                    // Metadata is loaded for each row, including repeated rows of the same form,
                    // through the one MetaDataService instance.
                    FormMetadata meta = ms.Load(ctx, item.FormId, true) as FormMetadata;
                    // Rows whose form metadata cannot be loaded, or whose field key is not in that
                    // form, are left out of the view, which also keeps DeleteCvpWhiteList from
                    // finding them.
                    if (meta == null)
                    {
                        continue;
                    }

                    item.FieldKey = ObjectUtils.GetString(reader["FFIELDKEY"]);
                    Field field = meta.BusinessInfo.GetField(item.FieldKey);
                    if(field==null)
                    {
                        continue;
                    }
                    // Caption format is "[entity name].field name", e.g. "[Header].Phone";
                    // DeleteCvpWhiteList uses it in its failure message.
                    item.FieldCaption = string.Format("[{0}].{1}", field.Entity.Name, field.Name);
                    item.FormName = meta.Name;
                    // Flags are stored as "1"/"0" strings; any value other than "1" reads as
                    // false.
                    item.IsEnable = ObjectUtils.GetString(reader["FISENABLE"]) == "1";
                    item.IsSysPreSet = ObjectUtils.GetString(reader["FISSYSPRESET"]) == "1";
                    // IsUsed is true when an enabled form setting exists for the same form and
                    // field key, compared case-insensitively.
                    item.IsUsed = allCvpView.CvpFieldInfos.Any(a => a.FieldKey.EqualsIgnoreCase(item.FieldKey) &&
                        a.FormId.EqualsIgnoreCase(item.FormId) && a.IsEnable);
                    result.Items.Add(item);
                }
            }
            return result;
        }

        /// <summary>
        /// 保存系统预置密钥项
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="para">预置项数据</param>
        /// <returns>是否保存成功</returns>
        public bool SaveCvpWhiteListView(Context ctx, CvpWhiteListView para)
        {
            // A null view returns true without touching the database.
            if (para == null)
            {
                return true;
            }

            List<SqlObject> sqlObjs = new List<SqlObject>();
            // Only FISENABLE and the modifier columns change; form id and field key of a whitelist
            // row are never edited here.
            string sql = string.Format(@"UPDATE T_BOS_CVPWHITELIST SET FISENABLE=@FISENABLE,FMODIFIERID=@FMODIFIERID,FMODIFYTIME=@FMODIFYTIME WHERE FID=@FID");

            foreach (var item in para.Items)
            {
                List<SqlParam> pms = new List<SqlParam>();
                // Enabled state is written as the string "1" or "0", the same encoding
                // GetCvpWhiteListView reads back.
                pms.Add(new SqlParam("@FISENABLE", KDDbType.AnsiString, item.IsEnable ? "1" : "0"));
                pms.Add(new SqlParam("@FMODIFIERID", KDDbType.Int64, ctx.UserId));
                pms.Add(new SqlParam("@FMODIFYTIME", KDDbType.DateTime, DateTime.Now));
                // Rows are matched by FID; an item whose Id matches no row updates nothing and
                // raises no error.
                pms.Add(new SqlParam("@FID", KDDbType.AnsiString, item.Id));
                sqlObjs.Add(new SqlObject(string.Format(sql), pms));
            }

            // All updates go to the database in one ExecuteBatch call, after the loop has built
            // them.
            DBUtils.ExecuteBatch(ctx, sqlObjs);
            return true;
        }

        /// <summary>
        /// 新创建密钥
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="para"></param>
        /// <returns></returns>
        public CvpActivateResult CreateCvpWhiteList(Context ctx, CvpWhiteListView para)
        {
            var result = new CvpActivateResult();
            StringBuilder stBuilder = new StringBuilder();
            // First() throws on an empty item list, and every inserted row uses this first item's
            // form id, so the view is expected to carry fields of a single form.
            var formId = para.Items.First().FormId;
            // Single quotes are stripped from each key before the keys are joined into the IN
            // list, e.g. keys F1 and F2 give IN ('F1','F2').
            var strFieldKeys = String.Join("','", para.Items.Select(a => a.FieldKey.Replace("'", "")));
            var sql = string.Format(@"SELECT * FROM T_BOS_CVPWHITELIST WHERE FOBJECTTYPEID=@FOBJECTTYPEID AND FFIELDKEY IN ('{0}')", strFieldKeys);
            var pms = new SqlParam("@FOBJECTTYPEID", KDDbType.AnsiString, formId);
            var cexistsFields = new List<string>();
            // The keys already whitelisted for this form are collected so they can be skipped and
            // reported.
            using (var reader = DBUtils.ExecuteReader(ctx, sql, pms))
            {
                while (reader.Read())
                {
                    cexistsFields.Add(DBReaderUtils.GetString(reader, "FFIELDKEY"));
                }
            }

            List<SqlObject> sqs = new List<SqlObject>();
            var tsql = @"INSERT INTO T_BOS_CVPWHITELIST(FID,FOBJECTTYPEID,FFIELDKEY,FISENABLE,FISSYSPRESET,FMODIFIERID,FMODIFYTIME) VALUES(@FID,@FOBJECTTYPEID,@FFIELDKEY,@FISENABLE,@FISSYSPRESET,@FMODIFIERID,@FMODIFYTIME)";
            foreach (var item in para.Items)
            {
                // List.Contains compares keys exactly, so the skip depends on the item key having
                // the same casing as the stored key.
                if (cexistsFields.Contains(item.FieldKey))
                {
                    continue;
                }
                // New rows are never system-preset and are inserted with FISENABLE 0, so a field
                // added here must still be enabled through SaveCvpWhiteListView before
                // GetCvpActivateView lists it.
                var sysfield = "0";
                List<SqlParam> spms = new List<SqlParam>() {
                    new SqlParam("@FID", KDDbType.AnsiString, Guid.NewGuid().ToString()),
                    new SqlParam("@FOBJECTTYPEID", KDDbType.AnsiString, formId),
                    new SqlParam("@FFIELDKEY", KDDbType.AnsiString, item.FieldKey),
                    new SqlParam("@FISENABLE", KDDbType.AnsiString, 0),
                    new SqlParam("@FISSYSPRESET", KDDbType.AnsiString, sysfield),
                    new SqlParam("@FMODIFIERID", KDDbType.Int64, ctx.UserId),
                    new SqlParam("@FMODIFYTIME", KDDbType.DateTime, DateTime.Now)
                };
                sqs.Add(new SqlObject(tsql, spms));
            }
            // ExecuteBatch runs even when every item already existed and the list is empty.
            DBUtils.ExecuteBatch(ctx, sqs);

            // Success is true regardless of skips; duplicates are reported only through Message.
            result.Success = true;
            if (cexistsFields.Count > 0)
            {
                // The message lists the skipped keys joined with commas.
                stBuilder.AppendLine(string.Format(ResManager.LoadKDString("已经存在以下字段，请不要重复添加：{0}", "0151515155404000022092"), string.Join(",", cexistsFields)));
                result.Message = stBuilder.ToString();
            }
            return result;
        }


        /// <summary>
        /// 删除密钥
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="para">删除数据</param>
        /// <returns>是否删除成功</returns>
        public CvpActivateResult DeleteCvpWhiteList(Context ctx, CvpWhiteListView para)
        {
            var result = new CvpActivateResult();
            // The current whitelist view supplies each row's flags and caption; ids not present in
            // it are skipped silently but still count as failures below.
            var whiteListView = GetCvpWhiteListView(ctx);
            List<SqlObject> sqlObjs = new List<SqlObject>();

            StringBuilder stBuilder = new StringBuilder();

            string deleteSql = "DELETE T_BOS_CVPWHITELIST WHERE FID=@FID";
            // Enabled form settings are read straight from the table here rather than from the
            // cached snapshot.
            string sql = @"SELECT FOBJECTTYPEID,FFIELDKEY FROM T_BOS_CVPMJFORMSET WHERE FISENABLE=1";
            var usedFields = new List<CvpFieldInfo>();
            using (var reader = DBUtils.ExecuteReader(ctx, sql))
            {
                while (reader.Read())
                {
                    CvpFieldInfo cvpField = new CvpFieldInfo();
                    cvpField.FormId = ObjectUtils.GetString(reader["FOBJECTTYPEID"]);
                    cvpField.FieldKey = ObjectUtils.GetString(reader["FFIELDKEY"]);
                    usedFields.Add(cvpField);
                }
            }

            //系统预置不能删除
            List<CvpWhiteListItem> tempSysPreFields = new List<CvpWhiteListItem>();

            List<CvpWhiteListItem> tempIsUsedFields = new List<CvpWhiteListItem>();

            // deletedCount drives both the success flag and the failure count in the message.
            int deletedCount = 0;
            foreach (var item in para.Items)
            {
                var oldItem = whiteListView.Items.FirstOrDefault(a => a.Id.EqualsIgnoreCase(item.Id));
                if (oldItem == null)
                {
                    continue;
                }

                // System-preset rows are never deleted; they are collected for the message
                // instead.
                if (oldItem.IsSysPreSet)
                {
                    tempSysPreFields.Add(oldItem);
                    continue;
                }

                // A row is blocked only when it is enabled in the whitelist and an enabled form
                // setting uses the same form and field; a disabled whitelist row is deleted even
                // if a setting still refers to it.
                if (oldItem.IsEnable && usedFields.Any(a => a.FormId.EqualsIgnoreCase(oldItem.FormId) &&
                     a.FieldKey.EqualsIgnoreCase(oldItem.FieldKey)))
                {
                    tempIsUsedFields.Add(oldItem);
                    continue;
                }


                // Deletion uses the id from the request, which matched an existing row
                // case-insensitively above.
                sqlObjs.Add(new SqlObject(deleteSql, new SqlParam("@FID", KDDbType.AnsiString, item.Id)));
                deletedCount++;
            }

            DBUtils.ExecuteBatch(ctx, sqlObjs);
            // Failures are computed as Items.Count minus deletedCount, e.g. 5 requested with 1
            // preset, 1 in use and 1 unknown id gives "deleted 2, failed 3".
            result.Message = string.Format(ResManager.LoadKDString("成功删除{0}条数据,失败{1}条", "0151515155404000022095"), deletedCount, para.Items.Count - deletedCount);
            result.Success = true;
            // Reasons are appended only when something was not deleted; unknown ids add to the
            // count but produce no reason text.
            if(deletedCount!= para.Items.Count)
            {
                result.Message += ResManager.LoadKDString(",失败原因：", "0151515155404000022096");
                if (tempSysPreFields.Count > 0)
                {
                    // The preset list ends with a comma so the in-use list can follow; when
                    // nothing follows, the trim below removes it.
                    result.Message += ResManager.LoadKDString("系统预置不能删除：", "0151515155404000022097") + string.Join(",", tempSysPreFields.Select(a=>a.FieldCaption))+",";
                }
                if (tempIsUsedFields.Count > 0)
                {
                    result.Message += ResManager.LoadKDString("已启用不能删除：", "0151515155404000022098") + string.Join(",", tempIsUsedFields.Select(a => a.FieldCaption));
                }
            }
            // Success is overwritten here: it is true only if at least one row was queued for
            // deletion.
            result.Success = deletedCount > 0;
            result.Message = result.Message.TrimEnd(new char[] { ',' });
            return result;
        }

        /// <summary>
        /// 取得明文信息
        /// </summary>
        /// <param name="locationType">存储位置类型</param>
        /// <param name="root">根密钥信息</param>
        /// <param name="data">数据密钥信息</param>
        /// <param name="files">根密钥文集信息</param>
        /// <returns></returns>
        protected internal Tuple<string, string> GetUnCvpInfo(int locationType, string root, string data, string files)
        {
            // Item1 of the returned tuple is the unwrapped root with its suffix, Item2 the
            // unwrapped data key; RefreshRoot passes Item2 back to GenerateCvpInfo.
            string unCtrlFileInfoText;
            string unCtrlDataInfoText;
            // 拼接明文

            if (locationType == 0)
            {
                // Mode 0 unwraps FROOTINFO with the same embedded kitsfkey GenerateCvpInfo used,
                // then appends the mode 0 suffix, reproducing the exact key that wrapped the data
                // key.
                string kitsfkey = CvpUtils.DeserializeFromBase64<string>("AAEAAAD/////AQAAAAAAAAAGAQAAACAyOTA2MGE0YWY0YzU0NDM0YTE1NDZmNTg0NGVmMTg4Mgs=");
                unCtrlFileInfoText = CvpUtils.CvpModeD1(root, kitsfkey) + CvpUtils.DeserializeFromBase64<string>("AAEAAAD/////AQAAAAAAAAAGAQAAAAw5ZmMzYWZkZGE0ODUL");

                // The data key is unwrapped with that extended root, and a further fixed suffix is
                // appended; GenerateCvpInfo keeps only the first 20 characters when this value is
                // passed back.
                unCtrlDataInfoText = CvpUtils.CvpModeD1(data, unCtrlFileInfoText) + CvpUtils.DeserializeFromBase64<string>("AAEAAAD/////AQAAAAAAAAAGAQAAAAw4ZmQzYWZkZGE1ODYL");
            }
            else
            {
                // File mode reads the names from the FFILES JSON; a null or malformed string makes
                // Parse throw.
                JSONObject json = JSONObject.Parse(files);
                JSONArray jsFiles = (JSONArray)json["Files"];
                unCtrlFileInfoText = "";

                string tempInfo = "";
                // Exactly two part files are read, indexes 0 and 1; a Files array with fewer
                // entries throws.
                for (int i = 0; i <= 1; i++)
                {
                    // ReadFileContent returns an empty string for a missing file, and that empty
                    // string is still passed on to CvpModeD1.
                    ReadFileContent(ObjectUtils.GetString(jsFiles[i]), out tempInfo);
                    tempInfo = CvpUtils.CvpModeD1(tempInfo, CvpUtils.DeserializeFromBase64<string>("AAEAAAD/////AQAAAAAAAAAGAQAAACAyOTA2MGE0YWY0YzU0NDM0YTE1NDZmNTg0NGVmMTg4Mgs="));
                    unCtrlFileInfoText += tempInfo;
                }
                // The suffix appended here is the file-mode constant from GenerateCvpInfo, not the
                // mode 0 one.
                unCtrlFileInfoText += CvpUtils.DeserializeFromBase64<string>("AAEAAAD/////AQAAAAAAAAAGAQAAAAw5ZmMzYWZmYmE0ODUL");
                string tempData;
                ReadFileContent(ObjectUtils.GetString(json["CvpFile"]), out tempData);
                // In file mode Item2 is the unwrapped data key with nothing appended.
                unCtrlDataInfoText = CvpUtils.CvpModeD1(tempData, unCtrlFileInfoText);


            }
            return new Tuple<string, string>(unCtrlFileInfoText, unCtrlDataInfoText);
        }


        /// <summary>
        /// 检查是否文件
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="throwExp">是否抛出异常</param>
        /// <returns></returns>
        private bool CheckValidFileName(string fileName, bool throwExp = true)
        {
            // A name containing any listed character is rejected; path separators are not in the
            // list, so "dir/name" names from CreateCvpPartFile pass, while "." blocks both ".."
            // segments and extensions, which is why ".dat" is appended only after the check.
            if (IllegalPathChar.Any(_ => fileName.Contains(_)))
            {
                if (throwExp)
                {
                    // With throwExp true the caller gets a KDException instead of a false return.
                    throw new KDException("?????", ResManager.LoadKDString("文件名包含非法字符", "0151515155404000021903"));
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// 生成临时文件
        /// </summary>
        /// <param name="shortFileName">相对路径 xxx/xxx/xxx</param>
        /// <param name="result">获取文件内容</param>
        /// <returns></returns>
        private void ReadFileContent(string shortFileName, out string result)
        {
            // result is set first so a missing file yields "" rather than an unassigned out value.
            result = "";
            // The name is checked before any path is built, so a rejected name throws before the
            // file system is touched.
            CheckValidFileName(shortFileName, true);
            string appDataPath = PathUtils.GetPhysicalPath("App_Data");
            // The path is rebuilt exactly as CreateCvpPartFile built it: App_Data, the relative
            // name, then ".dat".
            string path = appDataPath + Path.DirectorySeparatorChar + shortFileName + ".dat";
            if (!File.Exists(path))
            {
                return ;
            }
            using (StreamReader fileStream = new StreamReader(path))
            {
                result = fileStream.ReadToEnd();
            }

        }



        /// <summary>
        /// 刷新根密钥
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="fid"></param>
        /// <returns></returns>
        public bool RefreshRoot(Context ctx, string fid)
        {
            // RefreshRoot re-wraps an existing key with new root material while keeping its data
            // key, so values already encrypted with it can still be decrypted.
            FormMetadata meta = new MetaDataService().Load(ctx, "BOS_CvpInfoSetting", true) as FormMetadata;
            if (meta == null)
            {
                return false;
            }
            // 获取密钥表数据
            ViewService vs = new ViewService();
            // 为密钥构造数据包
            DynamicObject dynCvpInfo = vs.LoadSingle(ctx, fid, meta.BusinessInfo.GetDynamicObjectType());
            // A missing key row throws rather than returning false.
            if (dynCvpInfo == null)
            {
                throw new KDException("RefreshRoot", ResManager.LoadKDString("数据不存在", "0151515155404000021590"));
            }

            // The old FFILES JSON is kept in a local because the row is overwritten below but the
            // old part files are deleted only after the save.
            string oldFiles = ObjectUtils.GetString(dynCvpInfo["FFILES"]);
            // The location type is derived from the string form of FLocationType: "true" in any
            // case gives 1, any other text gives 0.
            int locationType = ObjectUtils.GetString(dynCvpInfo["FLocationType"]).EqualsIgnoreCase("true") ? 1 : 0;
            // The old plaintext root and data key are recovered with the current stored material
            // before any new material is generated.
            Tuple<string, string> tple = GetUnCvpInfo(locationType, ObjectUtils.GetString(dynCvpInfo["FROOTINFO"]), ObjectUtils.GetString(dynCvpInfo["FDATAINFO"]), oldFiles);

            // Passing the recovered data key (Item2) makes GenerateCvpInfo reuse it instead of
            // drawing a new one; only the wrapping changes.
            Tuple<string, string, string> newCvpInfo = GenerateCvpInfo(locationType, tple.Item2);

            // All three columns are replaced; in mode 0 FFILES becomes "", in file mode FROOTINFO
            // and FDATAINFO become "".
            dynCvpInfo["FROOTINFO"] = newCvpInfo.Item1;
            dynCvpInfo["FDATAINFO"] = newCvpInfo.Item2;
            dynCvpInfo["FFILES"] = newCvpInfo.Item3;
            var ss = ServiceFactory.GetSaveService(ctx);
            // The row is saved without a transaction scope, and the old files are deleted only
            // after this save returns.
            ss.Save(ctx, new DynamicObject[] { dynCvpInfo });
            // Only file mode has part files; errors while parsing the old JSON or deleting are
            // swallowed, so the method still returns true and the old files may stay on disk.
            if (locationType == 1)
            {
                try
                {
                    JSONObject json = JSONObject.Parse(oldFiles);
                    JSONArray jsFiles = (JSONArray)json["Files"];
                    for (int i = 0; i < jsFiles.Count; i++)
                    {
                        DeleteCvpPartFile(ObjectUtils.GetString(jsFiles[i]));
                    }
                    DeleteCvpPartFile(ObjectUtils.GetString(json["CvpFile"]));
                }
                catch (Exception)
                {

                }
            }
            return true;
        }

        /// <summary>
        /// 删除分段密钥文件
        /// </summary>
        /// <param name="fileName">不含扩展名的文件名称，是存储的相对路径</param>
        private bool DeleteCvpPartFile(string fileName)
        {
            // The name check runs outside the try, so an invalid name throws to the caller instead
            // of returning false.
            CheckValidFileName(fileName, true);
            try
            {
                string appDataPath = PathUtils.GetPhysicalPath("App_Data");
                fileName = appDataPath + Path.DirectorySeparatorChar + fileName + ".dat";
                // dir is App_Data plus the first fragment, the per-file subdirectory
                // CreateCvpPartFile created.
                var dir = fileName.Substring(0, fileName.LastIndexOf(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal));
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
                if (Directory.Exists(dir))
                {
                    // Directory.Delete without the recursive flag removes only an empty directory;
                    // if it still holds files, the exception is logged and false is returned.
                    Directory.Delete(dir);
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("", "???", ex);
                return false;
            }
        }
        #endregion

        #region  激活管理

        /// <summary>
        /// 获取加密激活视图
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="para">业务参数</param>
        /// <returns></returns>
        public CvpActivateView GetCvpActivateView(Context ctx, CvpActivateViewPara para)
        {
            CvpActivateView view = new CvpActivateView();
            view.CvpInfos = new List<CvpInfo>();
            // Only keys with FIsVisible=1 are offered for selection in the activation view.
            string sql = "SELECT * FROM T_BOS_CVPMJKI WHERE FIsVisible=1";
            using (var reader = DBUtils.ExecuteReader(ctx, sql))
            {
                while (reader.Read())
                {
                    CvpInfo cvpInfo = new CvpInfo();
                    cvpInfo.ID = ObjectUtils.GetString(reader["FID"]);
                    cvpInfo.Name = ObjectUtils.GetString(reader["FName"]);
                    cvpInfo.IsDefault = ObjectUtils.GetString(reader["FIsDefault"]) == "1";
                    cvpInfo.IsSysPreSet = ObjectUtils.GetString(reader["FIsSysPreSet"]) == "1";
                    cvpInfo.IsVisible = ObjectUtils.GetString(reader["FIsVisible"]) == "1";
                    view.CvpInfos.Add(cvpInfo);
                }
            }

            view.Forms = new List<CvpActivateForm>();
            // Enabled whitelist rows are left-joined to form settings, so a field that was never
            // activated appears with NULL FID, CVPKEYID and FISENABLE.
            sql = @"SELECT DISTINCT A.FOBJECTTYPEID,A.FFIELDKEY,B.FID,B.CVPKEYID,B.FISENABLE FROM T_BOS_CVPWHITELIST A 
LEFT JOIN T_BOS_CVPMJFORMSET B ON A.FOBJECTTYPEID=B.FOBJECTTYPEID AND A.FFIELDKEY=B.FFIELDKEY WHERE A.FISENABLE=1
                    ";
            if (para.IsShowOnlyUsed)
            {
                // Adding B.FISENABLE=1 to the WHERE also drops rows with no setting at all,
                // leaving only fields currently activated.
                sql += " AND B.FISENABLE=1 ";
            }
            MetaDataService ms = new MetaDataService();
            using (var reader = DBUtils.ExecuteReader(ctx, sql))
            {
                while (reader.Read())
                {
                    CvpActivateFieldItem fieldItem = new CvpActivateFieldItem();
                    // A NULL setting id becomes "", which ProcessCvpActivate reads as "create a
                    // new setting row" instead of loading one.
                    fieldItem.Id = reader["FID"] != DBNull.Value ? ObjectUtils.GetString(reader["FID"]) : "";
                    fieldItem.FieldKey = ObjectUtils.GetString(reader["FFIELDKEY"]);
                    fieldItem.FCvpKeyId = ObjectUtils.GetString(reader["CVPKEYID"]);
                    // IsActivate is false both for a NULL FISENABLE and for any value other than
                    // "1".
                    fieldItem.IsActivate = reader["FISENABLE"] != DBNull.Value && ObjectUtils.GetString(reader["FISENABLE"]) == "1";
                    string formId = ObjectUtils.GetString(reader["FOBJECTTYPEID"]);
                    // Rows are grouped into one CvpActivateForm per form id, matched with exact
                    // string equality.
                    var activateForm = view.Forms.FirstOrDefault(a => a.FormId == formId);
                    if (activateForm == null)
                    {
                        activateForm = new CvpActivateForm();
                        activateForm.FormId = formId;
                        activateForm.MetaData = ms.Load(ctx, formId, true) as FormMetadata;
                        activateForm.Items = new List<CvpActivateFieldItem>();
                        // When form metadata cannot be loaded, the form is not added and the row
                        // is dropped; a later row of the same form tries loading again.
                        if (activateForm.MetaData == null)
                        {
                            continue;
                        }
                        activateForm.FormName = activateForm.MetaData.Name;
                        view.Forms.Add(activateForm);
                    }

                    // A whitelist field key no longer present in the form's metadata is dropped
                    // from the view.
                    var field = activateForm.MetaData.BusinessInfo.GetField(fieldItem.FieldKey);
                    if (field != null)
                    {
                        fieldItem.EntityName = field.Entity.Name;
                        fieldItem.EntityKey = field.Entity.Key;
                        fieldItem.FieldCaption = field.Name;
                        fieldItem.FormId = activateForm.FormId;
                        fieldItem.FormName = activateForm.FormName;
                        // Multi-language fields live in the entity table plus "_L"; this table
                        // name is what the related-form matching below and GetCvpInfoByField
                        // compare against.
                        if (field is MultiLangTextField)
                        {
                            fieldItem.TableName = field.Entity.TableName + "_L";
                        }
                        else
                        {
                            fieldItem.TableName = field.Entity.TableName;
                        }

                        fieldItem.FieldName = field.FieldName;
                        activateForm.Items.Add(fieldItem);
                    }
                }
            }
            // 处理关联表单字段
            sql = "SELECT * FROM T_BOS_CVPTABLEFORMS";
            //获取所有相关表
            Dictionary<string, List<string>> tableFormIdMaps = new Dictionary<string, List<string>>();
            // T_BOS_CVPTABLEFORMS rows are grouped into physical table name to list of form ids
            // that share that table.
            using (var reader = DBUtils.ExecuteReader(ctx, sql))
            {
                while (reader.Read())
                {
                    string tableName = ObjectUtils.GetString(reader["FTableName"]);
                    string formId = ObjectUtils.GetString(reader["FFormId"]);
                    List<string> relFormIds;
                    if (!tableFormIdMaps.TryGetValue(tableName, out relFormIds))
                    {
                        relFormIds = new List<string>();
                        tableFormIdMaps[tableName] = relFormIds;
                    }
                    relFormIds.Add(formId);
                }
            }

            foreach (var tableForm in tableFormIdMaps)
            {
                // ToList materializes the matching items before new forms are added to view.Forms
                // inside this loop; enumerating the live SelectMany while adding would throw.
                var tableFields = view.Forms.SelectMany(a => a.Items).Where(a => a.TableName == tableForm.Key).ToList();
                if (tableFields.Count == 0)
                {
                    continue;
                }

                foreach (var relFormId in tableForm.Value)
                {
                    // relAForm is looked up case-insensitively; once created below it is reused
                    // for the remaining field items of this related form.
                    var relAForm = view.Forms.FirstOrDefault(a => a.FormId.EqualsIgnoreCase(relFormId));
                    foreach (var fieldItem in tableFields)
                    {
                        // The field's own form is skipped, since it already has its item; only
                        // other forms on the same table get copies.
                        if (!relFormId.EqualsIgnoreCase(fieldItem.FormId))
                        {
                            if (relAForm == null)
                            {
                                // Related forms not yet in the view are loaded and added; if their
                                // metadata is missing the field item is skipped.
                                FormMetadata relBusMeta = ms.Load(ctx, relFormId, true) as FormMetadata;
                                if (relBusMeta == null)
                                {
                                    continue;
                                }
                                relAForm = new CvpActivateForm();
                                relAForm.FormId = relFormId;
                                relAForm.FormName = relBusMeta.Name;
                                relAForm.MetaData = relBusMeta;
                                relAForm.Items = new List<CvpActivateFieldItem>();
                                view.Forms.Add(relAForm);
                            }
                            var fields = relAForm.MetaData.BusinessInfo.GetFieldList();
                            // Fields are matched by physical column name rather than key, because
                            // forms sharing a table can give the same column different keys.
                            var field = fields.FirstOrDefault(a => a.FieldName.EqualsIgnoreCase(fieldItem.FieldName));
                            if (field != null)
                            {
                                var cvpActivateField = new CvpActivateFieldItem();
                                // The copy takes the key id and activation state of the
                                // originating field, so both forms are encrypted with the same
                                // key.
                                cvpActivateField.FCvpKeyId = fieldItem.FCvpKeyId;
                                cvpActivateField.IsActivate = fieldItem.IsActivate;
                                cvpActivateField.TableName = tableForm.Key;
                                cvpActivateField.FieldKey = field.Key;
                                cvpActivateField.FieldName = fieldItem.FieldName;
                                cvpActivateField.FieldCaption = field.Name;
                                cvpActivateField.FormId = relFormId;
                                cvpActivateField.FormName = relAForm.MetaData.Name;
                                cvpActivateField.EntityKey = field.EntityKey;
                                cvpActivateField.EntityName = field.Entity.Name;
                                // IsRelField marks items created from the shared-table mapping;
                                // their Id is left unset, so activating them creates a new setting
                                // row for the related form.
                                cvpActivateField.IsRelField = true;
                                relAForm.Items.Add(cvpActivateField);
                            }
                        }
                    }
                }


            }

            return view;
        }

        /// <summary>
        /// 处理激活或未激活操作
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="para">保存参数</param>
        /// <returns>加密执行的结果</returns>
        public CvpActivateResult ProcessCvpActivate(Context ctx, CvpActivateProcessPara para)
        {
            CvpActivateResult result = new CvpActivateResult();
            StringBuilder resultMsg = new StringBuilder();
            // The platform service is needed both for locking logins on the first call and for
            // unlocking them on the final call.
            var srvice = ServiceHelper.GetService<IBasePlatService>();

            // On the first call every user is kicked off and only the administrator may log in;
            // the lock stays in place across later paged calls until a call with IsFinished
            // releases it.
            if (para.IsFirst)
            {
                resultMsg.AppendLine(ResManager.LoadKDString("非Administrator用户下线处理", "0151515155404000021572"));
                var service = ServiceHelper.GetService<IUserService>();
                service.KickOffALLUser(ctx);
                srvice.SetOnlyAdminLogin(ctx, true);
            }

            try
            {
                // The shared mapping of source table to shadow table, including the derived "_L"
                // entries; CreateOrAlterCvpTable adds new tables to this same dictionary so the
                // data phase below can find them.
                Dictionary<string, string> cvpTables = GetCvpTables(ctx);

                //按表单分组，处理字段 添加 或 删除逻辑
                var fieldsGroupFormId = para.ActivateFieldItems.GroupBy(a => a.FormId).ToList();
                foreach (var t in fieldsGroupFormId)
                {
                    List<SqlObject> batchSql = new List<SqlObject>();
                    // The table SQL for one form is generated and executed before the next form is
                    // handled, so a second form mapped to the same entity table finds the shadow
                    // table already present and alters it instead of creating another.
                    CreateOrAlterCvpTable(ctx, t.Key, t.ToList(), cvpTables, ref  batchSql);
                    if (batchSql.Count > 0)
                    {
                        DBUtils.ExecuteBatch(ctx, batchSql);
                    }
                }

                //读取所有数据库加密信息
                var cvpInfos = GetAllCvps(ctx);

                // 开始处理表单数据
                // 为了防止子单据导致处理了两次的情况，分单据头 与单据体 分别处理
                Dictionary<string, string> processingFields = new Dictionary<string, string>();
                // processingFields records "table_column" pairs already handled in this call; a
                // related form that shares the column with an earlier form is skipped, so the
                // value is not encrypted twice (e.g. forms A and B both listing T_X.F1: A encrypts
                // it, B skips it).
                foreach (var g in fieldsGroupFormId)
                {
                    // 处理待加密的数据
                    var toCvpFields = g.Where(a => a.IsActivate && !processingFields.ContainsKey(a.TableName + "_" + a.FieldName)).ToList();
                    if (toCvpFields.Count > 0)
                    {
                        // Activated fields are copied into the shadow table and encrypted for the
                        // current StartRow/Limit page only; the caller advances StartRow between
                        // calls.
                        InitCvpData(ctx, g.Key, toCvpFields, cvpTables, cvpInfos, para.StartRow, para.Limit, out string initMsg);
                        if (!initMsg.IsNullOrEmptyOrWhiteSpace())
                        {
                            resultMsg.AppendLine(initMsg);
                        }

                    }

                    // 处理待恢复明文数据
                    var toRecoverDateFields = g.Where(a => !a.IsActivate && !processingFields.ContainsKey(a.TableName + "_" + a.FieldName)).ToList();
                    if (toRecoverDateFields.Count > 0)
                    {
                        string recoverFromCvpMsg = "";
                        // Deactivated fields are decrypted back from the shadow table into the
                        // source table for the same page.
                        InitRecoverFromCvpData(ctx, g.Key, toRecoverDateFields, cvpTables, cvpInfos, para.StartRow, para.Limit, out recoverFromCvpMsg);
                        if (!recoverFromCvpMsg.IsNullOrEmptyOrWhiteSpace())
                        {
                            resultMsg.AppendLine(recoverFromCvpMsg);
                        }
                    }
                    List<CvpActivateFieldItem> allFields = g.ToList();
                    // Every field of the group is marked, including ones that were skipped because
                    // an earlier group already handled them.
                    allFields.ForEach(a =>
                    {
                        processingFields[a.TableName + "_" + a.FieldName] = "1";
                    });
                }

                // Setting rows are written only when the caller reports that the current form's
                // data is done, so the stored activation state changes after the last page.
                if (para.IsCurrentFormFinished)
                {
                    // 业务数据中心
                    var ss = ServiceFactory.GetSaveService(ctx);
                    // 获取元数据
                    FormMetadata meta = new MetaDataService().Load(ctx, "BOS_CVPMJFORMSET", true) as FormMetadata;
                    if (meta == null)
                    {
                        // A missing settings form returns at once, before the IsFinished steps
                        // below run.
                        return result;
                    }

                    ViewService vs = new ViewService();
                    // Items carrying a setting id are loaded together in one call; items without
                    // an id get new rows below.
                    var fids = para.ActivateFieldItems.Where(a => !a.Id.IsNullOrEmptyOrWhiteSpace()).Select(a => a.Id).ToArray();
                    DynamicObject[] dynCvpInfo = null;
                    if (fids.Length > 0)
                    {
                        dynCvpInfo = vs.Load(ctx, fids, meta.BusinessInfo.GetDynamicObjectType());
                    }

                    //待添加的密钥信息明细数据
                    var dynItems = new List<DynamicObject>();
                    foreach (var activateFieldItem in para.ActivateFieldItems)
                    {
                        DynamicObject dynItem = null;
                        if (!activateFieldItem.Id.IsNullOrEmptyOrWhiteSpace())
                        {
                            // An item with an id is skipped when nothing was loaded or its row is
                            // not among the loaded ones.
                            if (dynCvpInfo == null)
                            {
                                continue;
                            }
                            dynItem = dynCvpInfo.FirstOrDefault(a => a["Id"].ToString().EqualsIgnoreCase(activateFieldItem.Id));
                            if (dynItem == null)
                            {
                                continue;
                            }
                            dynItem["FModifierId_Id"] = ctx.UserId;
                            dynItem["FMODIFYTIME"] = DateTime.Now;
                            if (!activateFieldItem.IsActivate)
                            {
                                // Deactivation keeps the setting row but clears its key id;
                                // FISENABLE is set false below.
                                dynItem["CVPKEYID"] = "";
                            }
                            else
                            {
                                dynItem["CVPKEYID"] = activateFieldItem.FCvpKeyId;
                            }
                        }
                        else
                        {
                            // A new setting row gets a fresh GUID and records form, field key,
                            // table and column so GetAllCvpsView can map columns to keys.
                            dynItem = meta.BusinessInfo.GetDynamicObjectType().CreateInstance() as DynamicObject;
                            if (dynItem == null)
                            {
                                continue;
                            }
                            dynItem["Id"] = Guid.NewGuid().ToString();
                            dynItem["FCreatorId_Id"] = ctx.UserId;
                            dynItem["FCreateDate"] = DateTime.Now;
                            dynItem["FOBJECTTYPEID"] = activateFieldItem.FormId;
                            dynItem["FFIELDKEY"] = activateFieldItem.FieldKey;
                            dynItem["FTABLENAME"] = activateFieldItem.TableName;
                            dynItem["FFIELDNAME"] = activateFieldItem.FieldName;
                            dynItem["CVPKEYID"] = activateFieldItem.FCvpKeyId;
                            dynItems.Add(dynItem);
                        }
                        // FISENABLE is set on both loaded and new rows from the item's activation
                        // state.
                        dynItem["FISENABLE"] = activateFieldItem.IsActivate;
                    }

                    if (dynCvpInfo != null && dynCvpInfo.Length > 0)
                    {
                        // The loaded rows are saved as a whole array, including rows whose item
                        // was not matched in the loop.
                        ss.Save(ctx, dynCvpInfo);
                    }

                    if (dynItems.Count > 0)
                    {
                        ss.Save(ctx, dynItems.ToArray());
                    }
                }

                result.Success = true;
            }
            catch (Exception ex)
            {
                // Any exception from table or data work is caught here: its message is appended
                // and Success is false, while the IsFinished block below still runs.
                resultMsg.AppendLine(ResManager.LoadKDString("升级发生错误：", "0151515155404000021907") + ex.Message);
                result.Success = false;
            }

            // The final call clears caches so readers rebuild the table and key mappings, then
            // lifts the administrator-only login restriction.
            if (para.IsFinished)
            {
                ClearCache(ctx);
                resultMsg.AppendLine(ResManager.LoadKDString("清除缓存", "0151515155404000021570"));
                srvice.SetOnlyAdminLogin(ctx, false);
                resultMsg.AppendLine(ResManager.LoadKDString("非Administrator用户恢复登录", "0151515155404000023138"));
            }

            result.Message = resultMsg.ToString();
            return result;
        }

        /// <summary>
        /// 获得所有私有化表名
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <returns>源表名和私有化表名的映射</returns>
        private Dictionary<string, string> GetCvpTables(Context ctx)
        {
            string sql = "SELECT FTABLENAME,FCVPTABLENAME FROM T_BOS_CVPPRIVATEFIELDRELATION";
            var cvpTables = new Dictionary<string, string>();
            using (var reader = DBUtils.ExecuteReader(ctx, sql))
            {
                while (reader.Read())
                {
                    // A relation row T_A to T_CVPDATA_abc123 yields both T_A to T_CVPDATA_abc123
                    // and T_A_L to T_CVPDATA_abc123_L; when a source name appears twice, the later
                    // row wins.
                    cvpTables[ObjectUtils.GetString(reader["FTABLENAME"])] = ObjectUtils.GetString(reader["FCVPTABLENAME"]);
                    // The language table of an entity is encrypted into the language table of its shadow table.
                    cvpTables[ObjectUtils.GetString(reader["FTABLENAME"]) + "_L"] = ObjectUtils.GetString(reader["FCVPTABLENAME"]) + "_L";
                }
            }

            return cvpTables;
        }

        /// <summary>
        /// 升级
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="para">保存参数</param>
        /// <returns>升级执行的结果</returns>
        public CvpActivateResult UpgradeCvpActivate(Context ctx, CvpActivateProcessPara para)
        {
            // Upgrade repeats only the encryption page of ProcessCvpActivate: no table creation,
            // no login lock, no recovery of deactivated fields and no setting rows.
            CvpActivateResult result = new CvpActivateResult();
            StringBuilder resultMsg = new StringBuilder();

            // Shadow tables are expected to exist already, since only the recorded mapping is read
            // and nothing is created.
            Dictionary<string, string> cvpTables = GetCvpTables(ctx);
            //读取所有数据库加密信息
            var cvpInfos = GetAllCvps(ctx);

            //按表单分组
            var fieldsGroupFormId = para.ActivateFieldItems.GroupBy(a => a.FormId).ToList();


            // 开始处理表单数据
            // 为了防止子单据导致处理了两次的情况，分单据头 与单据体 分别处理
            Dictionary<string, string> processingFields = new Dictionary<string, string>();
            foreach (var g in fieldsGroupFormId)
            {
                // 处理待加密的数据
                var toCvpFields = g.Where(a => a.IsActivate && !processingFields.ContainsKey(a.TableName + "_" + a.FieldName)).ToList();
                if (toCvpFields.Count > 0)
                {
                    // Same page-by-page encryption as in ProcessCvpActivate, with the same dedupe
                    // across forms sharing a column.
                    InitCvpData(ctx, g.Key, toCvpFields, cvpTables, cvpInfos, para.StartRow, para.Limit, out string initMsg);
                    // A line is appended for each form that had fields, even when the message is
                    // empty after trimming.
                    resultMsg.AppendLine(initMsg.TrimEnd());
                }

                List<CvpActivateFieldItem> allFields = g.ToList();
                allFields.ForEach(a =>
                {
                    processingFields[a.TableName + "_" + a.FieldName] = "1";
                });
            }
            result.Success = true;
            result.Message = resultMsg.ToString();
            return result;
        }

        /// <summary>
        /// 获取表单的数量及耗时预估
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="para"></param>
        /// <returns></returns>
        public List<CvpProcessDataStatics> GetProcessDataCountByForms(Context ctx, CvpActivateProcessPara para)
        {
            List<CvpProcessDataStatics> result = new List<CvpProcessDataStatics>();
            MetaDataService ms = new MetaDataService();
            QueryService qs = new QueryService();
            // Counts are computed per form, one query each, for the fields the caller plans to
            // process.
            var formsGroup = para.ActivateFieldItems.GroupBy(a => a.FormId).ToList();
            foreach (var group in formsGroup)
            {
                //获取总的数据量
                var formId = group.Key;
                var meta = ms.Load(ctx, formId, true) as FormMetadata;
                if (meta == null)
                {
                    continue;
                }
                // The filter of the first item of each form applies to the whole form, matching
                // what InitCvpData uses.
                string filter = group.First().UpgradeFilter;
                var para1 = new QueryBuilderParemeter()
                {
                    FilterClauseWihtKey = filter,
                    FormId = formId,
                    SelectItems = SelectorItemInfo.CreateItems(meta.BusinessInfo.GetForm().PkFieldName)
                };

                // The query service builds the FROM and WHERE clauses for the form, with its key
                // column selected so the query object can be formed.
                var qo = qs.GetQueryObject(ctx, para1);

                // The WHERE clause is added only when a filter was given, e.g. SELECT COUNT(1)
                // FROM <form tables> for an empty filter.
                string sql = string.Format("SELECT COUNT(1) FROM {0} {1}", qo.SQLFrom, filter.IsNullOrEmptyOrWhiteSpace() ? "" : qo.SQLWhere);
                int count = DBUtils.ExecuteScalar<int>(ctx, sql, 0);
                // The estimate is count times 0.0002 times the number of fields, truncated: 100000
                // rows with 3 fields gives 60.
                result.Add(new CvpProcessDataStatics()
                {
                    FormId = formId,
                    TotalDataCount = count,
                    ConsumingTime = (int)(count * 0.0002 * group.Count())
                });
            }

            return result;
        }

        /// <summary>
        /// 清理缓存
        /// </summary>
        /// <param name="ctx"></param>
        private void ClearCache(Context ctx)
        {
            //清楚缓存
            KCacheManagerFactory.Instance.ClearAllCache(ctx);

            //更新映射信息
            var keys = CvpUtils.AllProviders.Keys.ToList();
            // Provider cache keys contain the database id (AddUpdateRow builds ids as DBId_keyId),
            // so keys containing ctx.DBId are removed; the key list is copied first so removal
            // does not disturb enumeration.
            foreach (var key in keys)
            {
                if (key.IndexOf(ctx.DBId) > -1)
                {
                    CvpUtils.AllProviders.TryRemove(key, out _);
                }
            }
        }

        /// <summary>
        /// 创建或修改数据库加密表
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="formId">业务对象ID</param>
        /// <param name="activateFieldItems">需要加密到所有视图</param>
        /// <param name="cvpTables">目标数据库加密表清单</param>
        /// <param name="batchSqls">执行SQL语句</param>
        /// <returns>是否成功</returns>
        private bool CreateOrAlterCvpTable(Context ctx, string formId, List<CvpActivateFieldItem> activateFieldItems,
            Dictionary<string, string> cvpTables, ref List<SqlObject> batchSqls)
        {
            MetaDataService ms = new MetaDataService();

            // Without form metadata nothing is generated and false is returned; ProcessCvpActivate
            // ignores the return value.
            FormMetadata meta = ms.Load(ctx, formId, true) as FormMetadata;
            if (meta == null)
            {
                return false;
            }

            //按数据实体分组
            var entitysitem = activateFieldItems.GroupBy(a => a.EntityKey);
            // Fields are grouped by entity, so each entity gets one shadow table holding all its
            // encrypted columns.
            foreach (var enitiyItem in entitysitem)
            {
                var entity = meta.BusinessInfo.GetEntity(enitiyItem.Key);
                // Entities without a physical table cannot be mirrored and are skipped.
                if (entity == null || entity.TableName.IsNullOrEmptyOrWhiteSpace())
                {
                    continue;
                }

                string tableName = "";
                bool isCreate = true;
                DataTable oldTableSchema = null;
                //如果已经转目标表单,需要升级依然生成的就目标表单
                if (cvpTables.ContainsKey(entity.TableName))
                {
                    // A recorded mapping is reused only if the shadow table physically exists;
                    // otherwise isCreate stays true and the recorded name is kept as the first
                    // name tried.
                    tableName = cvpTables[entity.TableName];
                    oldTableSchema = GetTableSchema(ctx, tableName);
                    if (oldTableSchema != null)
                    {
                        isCreate = false;
                    }
                }

                if (isCreate)
                {
                    // 生成表名
                    int triesLeft = 100;
                    bool firstTime = true;
                    // Up to 100 names are tried; a recorded name from the mapping is tried first,
                    // later tries draw random "T_CVPDATA_" plus 6 hex characters.
                    while (triesLeft-- > 0)
                    {
                        if (!firstTime || tableName.IsNullOrEmptyOrWhiteSpace())
                        {
                            tableName = String.Format("T_CVPDATA_{0}", Guid.NewGuid().ToString().Replace("-", "").Substring(0, 6));
                        }
                        // The first name not found in KSQL_USERTABLES is used; for a recorded but
                        // dropped table this is the recorded name itself.
                        if (!ExitsTable(ctx, tableName))
                        {
                            break;
                        }
                        firstTime = false;
                    }
                    // When all tries are used up, the entity is skipped with no SQL and no
                    // message.
                    if (triesLeft <= 0)
                    {
                        continue;
                    }

                    GenCreateTableSql(ctx, meta.BusinessInfo, entity, tableName, enitiyItem.ToList(), cvpTables, ref batchSqls);
                    // A relation row is inserted only for a name not already mapped, so
                    // re-creating a dropped table under its recorded name adds no duplicate
                    // relation row.
                    if (!cvpTables.ContainsValue(tableName))
                    {
                        List<SqlParam> pms = new List<SqlParam>();
                        pms.Add(new SqlParam("@FID", KDDbType.AnsiString, Guid.NewGuid().ToString()));
                        pms.Add(new SqlParam("@FTABLENAME", KDDbType.AnsiString, entity.TableName));
                        pms.Add(new SqlParam("@FCVPTABLENAME", KDDbType.AnsiString, tableName));
                        batchSqls.Add(new SqlObject("INSERT INTO T_BOS_CVPPRIVATEFIELDRELATION(FID,FTABLENAME,FCVPTABLENAME) VALUES(@FID,@FTABLENAME,@FCVPTABLENAME)", pms));
                    }
                    // The in-memory mapping is updated at once so InitCvpData in the same call
                    // resolves this entity's shadow table.
                    cvpTables[entity.TableName] = tableName;
                }
                else
                {
                    // An existing shadow table only gets columns it lacks; existing column types
                    // are left as they are.
                    GenAlterTableSql(ctx, meta.BusinessInfo, entity, oldTableSchema, tableName, enitiyItem.ToList(), ref batchSqls);
                }
            }
            return true;
        }

        /// <summary>
        /// 生成创建密文表格的SQL语句
        /// </summary>
        /// <param name="info">业务元数据</param>
        /// <param name="entity">业务数据实体</param>
        /// <param name="tableName">表名</param>
        /// <param name="activateFieldItems">所有需要加密的字段</param>
        /// <param name="cvpTables">关联的表集合</param>
        /// <param name="batchSQL">批量执行SQL语句</param>
        private void GenCreateTableSql(Context ctx, BusinessInfo info, Entity entity, string tableName, List<CvpActivateFieldItem> activateFieldItems, Dictionary<string, string> cvpTables, ref List<SqlObject> batchSQL)
        {
            Form formInfo = info.GetForm();
            // Either name empty means there is nothing to create, so no SQL is added.
            if (String.IsNullOrWhiteSpace(entity.TableName) || string.IsNullOrEmpty(tableName))
            {
                return;
            }

            // hasEntryPkId decides whether the primary key is the row key of the entity or the
            // form key.
            bool hasEntryPkId = false;
            // 获取主键类型
            string pkType = formInfo.GetPkFieldDbType();

            // 构造创建表格的 SQL
            StringBuilder strCreateSql = new StringBuilder();
            strCreateSql.AppendLine(String.Format("CREATE TABLE {0} (", tableName));

            // 构造主键

            if (entity is SubEntryEntity)
            {
                Entity parentEntity = info.GetEntity(((SubEntryEntity)entity).ParentEntityKey);
                // For a sub-entry the first key column is the parent entry's row key, so shadow
                // rows can be joined back to their parent rows.
                strCreateSql.AppendLine(parentEntity.EntryPkFieldName + " " + pkType + " NOT NULL,");
            }
            else
            {
                strCreateSql.AppendLine(formInfo.PkFieldName + " " + pkType + " NOT NULL,");
            }

            // Non-head entities with a row key carry it as a second column and use it as primary
            // key.
            if (!(entity is HeadEntity) && !string.IsNullOrEmpty(entity.EntryPkFieldName))
            {
                strCreateSql.AppendLine(entity.EntryPkFieldName + " " + pkType + " NOT NULL,");
                hasEntryPkId = true;
            }

            //写入字段定义

            //多语言文本字段
            List<MultiLangTextField> multiLangFields = new List<MultiLangTextField>();

            List<Field> firldList = new List<Field>();
            // Only this entity's fields whose key matches an activated item (ignoring case) get
            // columns.
            firldList.AddRange(entity.Fields.Where(a => activateFieldItems.Exists(b => b.FieldKey.EqualsIgnoreCase(a.Key))));
            foreach (Field field in firldList)
            {
                // Fields without a property or column name cannot be mapped to a column and are
                // skipped.
                if (string.IsNullOrEmpty(field.PropertyName) || string.IsNullOrEmpty(field.FieldName))
                {
                    continue;
                }
                // Multi-language fields go to the separate "_L" shadow table instead of this one.
                if (field is MultiLangTextField)
                {
                    multiLangFields.Add(field as MultiLangTextField);
                    continue;
                }
                // Encrypted columns are nullable and typed by GetCvpFieldType, e.g. "FPHONE
                // NVARCHAR(800),".
                strCreateSql.AppendLine(string.Format("{0} {1},", field.FieldName, GetCvpFieldType(field)));
            }

            //取得pk
            strCreateSql.Append("CONSTRAINT ");
            // For T_CVPDATA_abc123 the constraint name is pk_CVPDATA_abc123.
            string pkName = GetPkName(tableName);
            strCreateSql.AppendLine(pkName);
            strCreateSql.Append(" PRIMARY KEY(");
            string fldName;
            // Primary key example: head entity uses the form key, an entry entity its row key.
            fldName = hasEntryPkId ? entity.EntryPkFieldName : formInfo.PkFieldName;
            strCreateSql.AppendLine(fldName + "));");

            //步骤1：先生成创建表空间的SQL语句，得到加密表和原视图的对应关系
            batchSQL.Add(new SqlObject(strCreateSql.ToString(), new List<SqlParam>()));

            //步骤2：为加密视图创建索引

            //  只对行级视图增加索引
            if (entity is EntryEntity || entity is SubHeadEntity)
            {
                // The index covers the parent key column: the parent's row key for a sub-entry,
                // the form key otherwise.
                string fldPkId = string.Empty;
                if (entity is SubEntryEntity)
                {
                    Entity parentEntity = info.GetEntity(((SubEntryEntity)entity).ParentEntityKey);
                    fldPkId = parentEntity.EntryPkFieldName;
                }
                else
                {
                    fldPkId = formInfo.PkFieldName;
                }
                // Index name is table plus column, trimmed to its last 26 characters before "IDX_"
                // is prefixed, so it never exceeds 30; e.g. "T_CVPDATA_abc123_FID" becomes
                // "IDX_T_CVPDATA_abc123_FID".
                string indexName = string.Format("{0}_{1}", tableName, fldPkId);
                if (indexName.Length > 26)
                {
                    indexName = indexName.Substring(indexName.Length - 26, 26);
                }
                indexName = "IDX_" + indexName;
                GenTableIndexSql(indexName, tableName, ref batchSQL, fldPkId);
            }

            //步骤3：为多语言字段创建加密表格
            if (multiLangFields.Count > 0)
            {
                // The "_L" shadow table is created or altered after the main table statements in
                // the same batch.
                GenAlertMulLangTableSQL(ctx, formInfo, entity, tableName, multiLangFields, ref batchSQL);
                // The derived "_L" mapping is added so InitCvpData in this call can resolve the
                // language shadow table.
                cvpTables[entity.TableName + "_L"] = tableName + "_L";
            }
        }

        /// <summary>
        /// 获取加密字段在数据库的类型
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        private string GetCvpFieldType(Field field)
        {
            int statusType = 0;
            // Numeric, date and bit storage types become status 1, text, ntext and xml status 2,
            // and anything else stays 0.
            switch ((SqlStorageType)field.FieldType)
            {
                case SqlStorageType.SqlTinyInt:
                case SqlStorageType.SqlSmallInt:
                case SqlStorageType.SqlInt:
                case SqlStorageType.SqlSmallDateTime:
                case SqlStorageType.SqlMoney:
                case SqlStorageType.SqlDateTime:
                case SqlStorageType.SqlFloat:
                case SqlStorageType.SqlBit:
                case SqlStorageType.SqlDecimal:
                case SqlStorageType.SqlNumeric:
                case SqlStorageType.SqlBigInt:
                    statusType = 1;
                    break;
                case SqlStorageType.SqlText:
                case SqlStorageType.SqlNText:
                case SqlStorageType.SqlXML:
                    statusType = 2;
                    break;
            };

            // Large text and rich text fields are always treated as long text, whatever their
            // storage type.
            if (field is LargeTextField || field is LargeRichTextField)
            {
                statusType = 2;
            }
            if (statusType == 0)
            {
                // String-like fields get ten times their edit length, defaulting to 1000: Editlen
                // 80 gives NVARCHAR(800), Editlen 255 gives 2550, which exceeds 2000 and becomes
                // NCLOB.
                int length = 1000;
                object eledlen = PropertyUtil.GetPropertyValue(field, "Editlen");
                if (eledlen != null)
                {
                    length = (int)eledlen * 10;
                }
                if (length > 2000) return "NCLOB";
                return string.Format("NVARCHAR({0})", length > 2000 ? 2000 : length);
            }
            else if (statusType == 1)
            {
                // Numeric and date values are stored as NVARCHAR(200) because the shadow column
                // holds the provider output, which is written back as a string.
                return "NVARCHAR(200)";
            }
            else if (statusType == 2)
            {
                return "NCLOB";
            }

            return "NVARCHAR(1000)";
        }

        /// <summary>
        ///  生成更改密文表格的SQL语句
        /// </summary>
        /// <param name="info">业务元数据</param>
        /// <param name="entity">业务数据实体</param>
        /// <param name="tableSchema">密文表格结构</param>
        /// <param name="tableName">表名</param>
        /// <param name="activateFieldItems">所有需要加密的字段</param>
        /// <param name="batchSQL">批量执行SQL语句</param>
        private void GenAlterTableSql(Context ctx, BusinessInfo info, Entity entity, DataTable tableSchema, string tableName, List<CvpActivateFieldItem> activateFieldItems, ref List<SqlObject> batchSQL)
        {
            Form formInfo = info.GetForm();
            if (String.IsNullOrWhiteSpace(entity.TableName) || String.IsNullOrWhiteSpace(tableName))
            {
                return;
            }

            string sql = string.Empty;
            // The key column defaults to the form key; for a sub-entry it becomes the parent
            // entry's row key, and a missing parent ends generation without statements.
            string fldPkId = formInfo.PkFieldName;

            string strPkType = formInfo.GetPkFieldDbType();

            // 子单据体主键
            if (entity is SubEntryEntity)
            {
                string parentEntityKey = ((SubEntryEntity)entity).ParentEntityKey;
                Entity parentEntity = info.GetEntity(parentEntityKey);
                if (parentEntity != null)
                    fldPkId = parentEntity.EntryPkFieldName;
                else
                    return;
            }

            // 主键
            if (!ExistsFieldInTableSchema(tableSchema, fldPkId) && !String.IsNullOrEmpty(fldPkId))
            {
                // A NOT NULL column added to a table that may already hold rows needs DEFAULT(0)
                // so existing rows receive a value.
                sql = string.Format("ALTER TABLE {0} ADD {1} {2} DEFAULT(0) NOT NULL;", tableName, fldPkId, strPkType);
                batchSQL.Add(new SqlObject(sql, new List<SqlParam>()));
            }

            // 单据体
            if (entity is EntryEntity && !ExistsFieldInTableSchema(tableSchema, entity.EntryPkFieldName) && !String.IsNullOrEmpty(entity.EntryPkFieldName))
            {
                // Entry entities also get their own row key column if it is missing.
                sql = string.Format("ALTER TABLE {0} ADD {1} {2} DEFAULT(0) NOT NULL;", tableName, entity.EntryPkFieldName, strPkType);
                batchSQL.Add(new SqlObject(sql, new List<SqlParam>()));
            }

            //多语言文本字段
            List<MultiLangTextField> multiLangFields = new List<MultiLangTextField>();

            List<Field> firldList = new List<Field>();
            firldList.AddRange(entity.Fields.Where(a => activateFieldItems.Exists(b => b.FieldKey.EqualsIgnoreCase(a.Key))));
            foreach (Field field in firldList)
            {
                if (field is MultiLangTextField)
                {
                    multiLangFields.Add(field as MultiLangTextField);
                    continue;
                }
                // Only columns missing from the existing schema are added, using the same type
                // rule as table creation.
                if (!ExistsFieldInTableSchema(tableSchema, field.FieldName) && !String.IsNullOrEmpty(field.FieldName))
                {
                    batchSQL.Add(new SqlObject(string.Format("ALTER TABLE {0} ADD {1} {2};", tableName, field.FieldName, GetCvpFieldType(field)), new List<SqlParam>()));
                }
            }

            //生成多语言表格

            if (multiLangFields.Count > 0)
            {
                // Multi-language fields of an existing table still go through the "_L" generator,
                // which creates the language table if it is missing.
                GenAlertMulLangTableSQL(ctx, formInfo, entity, tableName, multiLangFields, ref batchSQL);
            }
        }

        /// <summary>
        /// 生成创建或改变多语言密文表格语句
        /// </summary>
        /// <param name="form">业务元数据</param>
        /// <param name="entity">业务数据实体</param>
        /// <param name="tableName">表名</param>
        /// <param name="multiLangFields">多语言字段</param>
        /// <param name="batchSQL">批量执行SQL语句</param>
        private void GenAlertMulLangTableSQL(Context ctx, Form form, Entity entity, string tableName, List<MultiLangTextField> multiLangFields, ref List<SqlObject> batchSQL)
        {
            StringBuilder strSql = new StringBuilder();
            // The language shadow table is keyed by FPKID, matching the PkId that InitCvpData
            // reads from each language row.
            string fldPkId = "FPKID";
            string strPkType = form.GetPkFieldDbType();
            string sql = string.Empty;
            if (string.IsNullOrEmpty(tableName))
            {
                return;
            }
            string langTableName = tableName + "_L";
            //判断加密表是否存在
            DataTable oldTableSchema = GetTableSchema(ctx, langTableName);
            // A missing language table is created here with its key, parent key and FLocaleID
            // columns; an existing one only gets those it lacks.
            if (oldTableSchema == null)
            {
                strSql.AppendLine(string.Format("CREATE TABLE {0} (", langTableName));
                strSql.AppendLine(fldPkId + " " + strPkType + " NOT NULL,");
                strSql.Append("CONSTRAINT ");
                string pkName = GetPkName(langTableName);
                strSql.AppendLine(pkName);
                // PK constraint example: for T_CVPDATA_abc123_L the name is pk_CVPDATA_abc123_L.
                strSql.Append(string.Format(" PRIMARY KEY({0}));", fldPkId));
                sql = strSql.ToString();
                batchSQL.Add(new SqlObject(sql, new List<SqlParam>()));

                //写入物理单据头单据主键到当前数据库表中
                if (entity.ElementType == MetaDataType.Head)
                {
                    // NOT NULL without a default works here because the table was just created and
                    // is empty.
                    sql = string.Format("ALTER TABLE {0} ADD {1} " + strPkType + " NOT NULL;", langTableName, form.PkFieldName);
                    batchSQL.Add(new SqlObject(sql, new List<SqlParam>()));
                }

                //写入物理列单据体行主键到当前数据库
                if (entity.ElementType != MetaDataType.Head && !String.IsNullOrEmpty(entity.EntryPkFieldName))
                {
                    sql = string.Format("ALTER TABLE {0} ADD {1} " + strPkType + " NOT NULL;", langTableName, entity.EntryPkFieldName);
                    batchSQL.Add(new SqlObject(sql, new List<SqlParam>()));
                }

                //写入物理列本地化标识列
                sql = string.Format("ALTER TABLE {0} ADD {1} INT NOT NULL;", langTableName, "FLocaleID");
                // FLocaleID holds the locale of each language row, as in the source "_L" table.
                batchSQL.Add(new SqlObject(sql, new List<SqlParam>()));

                //单据体主键

                string fldPkId1 = String.Empty;
                if (entity.ElementType == MetaDataType.Head)
                {
                    fldPkId1 = form.PkFieldName;
                }
                else if (!String.IsNullOrEmpty(entity.EntryPkFieldName))
                {
                    fldPkId1 = entity.EntryPkFieldName;
                }

                // The index name uses only the table name, trimmed to its last 26 characters, and
                // covers the parent key plus FLocaleID.
                string indexName = langTableName;
                if (indexName.Length > 26)
                {
                    indexName = indexName.Substring(indexName.Length - 26, 26);
                }
                indexName = "IDX_" + indexName;
                GenTableIndexSql(indexName, langTableName, ref batchSQL, fldPkId1, "FLocaleID");

                var meta = new SqlParam("@FID", KDDbType.AnsiString, Guid.NewGuid().ToString());
                // The relation row maps the source language table to the shadow language table; it
                // is written only when the shadow table is created.
                var meta1 = new SqlParam("@FTABLENAME", KDDbType.AnsiString, entity.TableName + "_L");
                var meta2 = new SqlParam("@FCVPTABLENAME", KDDbType.AnsiString, langTableName);
                List<SqlParam> pms = new List<SqlParam>() { meta, meta1, meta2 };
                batchSQL.Add(new SqlObject("INSERT INTO T_BOS_CVPPRIVATEFIELDRELATION(FID,FTABLENAME,FCVPTABLENAME) VALUES(@FID,@FTABLENAME,@FCVPTABLENAME)", pms));
            }
            else
            {
                if (!ExistsFieldInTableSchema(oldTableSchema, fldPkId))
                {
                    sql = string.Format("ALTER TABLE {0} ADD {1} " + strPkType + " NOT NULL;", langTableName, fldPkId);
                    batchSQL.Add(new SqlObject(sql, new List<SqlParam>()));
                }

                //写入物理单据头单据行主键到当前数据库表中
                if (entity.ElementType == MetaDataType.Head && !ExistsFieldInTableSchema(oldTableSchema, form.PkFieldName))
                {
                    sql = string.Format("ALTER TABLE {0} ADD {1} " + strPkType + " NOT NULL;", langTableName, form.PkFieldName);
                    batchSQL.Add(new SqlObject(sql, new List<SqlParam>()));
                }

                //写入物理列单据体行主键到当前数据库
                if (entity.ElementType != MetaDataType.Head && !ExistsFieldInTableSchema(oldTableSchema, entity.EntryPkFieldName))
                {
                    sql = string.Format("ALTER TABLE {0} ADD {1} " + strPkType + " NOT NULL;", langTableName, entity.EntryPkFieldName);
                    batchSQL.Add(new SqlObject(sql, new List<SqlParam>()));
                }

                //写入物理列本地化标识列
                if (!ExistsFieldInTableSchema(oldTableSchema, "FLocaleID"))
                {
                    sql = string.Format("ALTER TABLE {0} ADD {1} INT NOT NULL;", langTableName, "FLocaleID");
                    batchSQL.Add(new SqlObject(sql, new List<SqlParam>()));
                }
            }
            //生成字段信息
            foreach (MultiLangTextField multiField in multiLangFields)
            {
                // For a newly created table the schema is null, so every multi-language column is
                // added; all are NVARCHAR(1000) regardless of field length.
                if (!ExistsFieldInTableSchema(oldTableSchema, multiField.FieldName) && !String.IsNullOrEmpty(multiField.PropertyName) && !String.IsNullOrEmpty(multiField.FieldName))
                {
                    sql = string.Format("ALTER TABLE {0} ADD {1};", langTableName, string.Format("{0} NVARCHAR(1000)", multiField.FieldName));
                    batchSQL.Add(new SqlObject(sql, new List<SqlParam>()));
                }
            }

            // For integer-keyed forms, VerifyAndCreateSequence is called with the language table
            // name and whether the key is 32-bit.
            if (form.PkFieldType == EnumPkFieldType.INT32 || form.PkFieldType == EnumPkFieldType.INT64)
            {
                SequenceReader rd = new SequenceReader(ctx);
                rd.VerifyAndCreateSequence(langTableName, form.PkFieldType == EnumPkFieldType.INT32);
            }
        }

        /// <summary>
        /// 查询表是否存在
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="tableName">表名</param>
        /// <returns></returns>
        private bool ExitsTable(Context ctx, string tableName)
        {
            bool bExits = false;
            // An empty name returns false without a query.
            if (StringUtils.IsEmpty(tableName)) return bExits;

            string sql = string.Format("SELECT * FROM KSQL_USERTABLES WHERE KSQL_TABNAME = @KSQL_TABNAME ");
            // The name is upper-cased before comparison with KSQL_TABNAME.
            SqlParam para = new SqlParam("@KSQL_TABNAME", KDDbType.AnsiString, tableName.ToUpperInvariant());
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, para))
            {
                if (reader.Read())
                {
                    bExits = true;
                }
                // Close is called explicitly inside the using block, which also disposes the
                // reader.
                reader.Close();
            }

            return bExits;
        }

        /// <summary>
        /// 获取表结构
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="tableName">表名</param>
        /// <returns>表结构</returns>
        private DataTable GetTableSchema(Context ctx, string tableName)
        {
            // A missing table returns null, which CreateOrAlterCvpTable and the "_L" generator
            // take as "create it".
            if (!ExitsTable(ctx, tableName))
            {
                return null;
            }
            // WHERE 1=0 with SchemaOnly returns the column list without reading rows.
            string sql = String.Format("SELECT * FROM {0} WHERE 1=0", tableName);
            using ( IDataReader reader = DBUtils.ExecuteReader(ctx, sql, (IEnumerable<SqlParam>)null, System.Data.CommandType.Text, System.Data.CommandBehavior.SchemaOnly))
            {
                return reader.GetSchemaTable();
            }
        }

        /// <summary>
        /// 检查字段是否存在
        /// </summary>
        /// <param name="tableSchema">表结构</param>
        /// <param name="fieldName">字段名称</param>
        /// <returns>是或否</returns>
        private bool ExistsFieldInTableSchema(DataTable tableSchema, string fieldName)
        {
            bool isExists = false;
            if (tableSchema != null && !string.IsNullOrEmpty(fieldName))
            {
                // Case-insensitive matching makes "fphone" and "FPHONE" count as the same column.
                tableSchema.CaseSensitive = false;
                // The column name is placed inside a DataTable filter expression in single quotes.
                DataRow[] rows = tableSchema.Select("ColumnName = '" + fieldName + "'");
                if (rows.Length > 0)
                {
                    isExists = true;
                }
            }

            return isExists;
        }

        /// <summary>
        /// 人工获取主键名
        /// </summary>
        /// <remarks>
        /// 主键名的变更需要考虑数据库对主键名的限制
        /// 如果主键名命名规则发生变化，则客户已经升级过的数据库无法正常登录，请谨慎变更！
        /// </remarks>
        private string GetPkName(string tableName)
        {
            // 非t开头的，直接加pk_
            if (tableName.Length <= 2 || !tableName.Substring(0, 2).EqualsIgnoreCase("t_"))
            {
                // Names not starting with "t_" simply get "pk_" prefixed, e.g. "X_DATA" gives
                // "pk_X_DATA".
                return "pk_" + tableName;
            }

            // 兼容之前CVP。pk_XXXXX_tXXXX的规则
            int iT_T = tableName.IndexOf("_t_", StringComparison.OrdinalIgnoreCase);
            // 只兼容前部只有一个"_"的情况，没有用_col的，如模板表 T_BAS_BILLTEMPLATE_COL
            if (iT_T > 0 && iT_T < 5)
            {
                // A "_t_" found at index 1 to 4 is replaced by "_pk_": for "T_T_ABC" it is at
                // index 1, giving "T_pk_ABC".
                return tableName.Substring(0, iT_T) + "_pk_" + tableName.Substring(iT_T + 3);
            }

            // 兜底方案，直接加pk_
            return "pk_" + tableName.Substring(2);
        }

        /// <summary>
        /// 生成表格索引语句
        /// </summary>
        /// <param name="indexName">索引名称</param>
        /// <param name="tableName">表名称</param>
        /// <param name="batchSQL">所有SQL语句</param>
        /// <param name="pkFieldNames">字段</param>
        private void GenTableIndexSql(string indexName, string tableName, ref List<SqlObject> batchSQL, params string[] pkFieldNames)
        {
            // Sqlserver如果字段名为空，会导致客户停在生成排序的处理上，导致客户数据无法进行加密
            pkFieldNames = pkFieldNames.Where(fieldName => !string.IsNullOrEmpty(fieldName.Trim())).ToArray();
            // With no non-blank column names, no index statement is added at all.
            if (pkFieldNames.Length <= 0)
                return;
            // IF NOT EXISTS against KSQL_INDEXES lets the statement run again on later activations
            // without failing on an existing index.
            string sql = string.Format("IF NOT EXISTS (SELECT 1 FROM KSQL_INDEXES WHERE KSQL_INDNAME = '{0}') " +
                                       "CREATE INDEX {0} ON {1} ( {2} );", indexName, tableName, string.Join(",", pkFieldNames));
            batchSQL.Add(new SqlObject(sql, new List<SqlParam>()));
        }

        /// <summary>
        /// 生成字段信息
        /// </summary>
        /// <param name="field">元数据</param>
        /// <returns>字段信息</returns>
        private string GenFieldDesc(Field field)
        {
            // Builds a column definition with type and default for a field; an empty column name
            // returns an empty string.
            string strResult = string.Empty;

            if (StringUtils.IsEmpty(field.FieldName))
            {
                return strResult;
            }

            // Lookup fields take the type of the referenced object's key: INT32 gives int, String
            // gives VARCHAR(36), INT64 or any other gives BIGINT.
            if (field is ILookUpField)
            {
                LookUpObject lpobj = ((ILookUpField)field).LookUpObject;
                if (lpobj != null)
                {
                    switch (lpobj.PkFieldType)
                    {
                        case EnumPkFieldType.INT32:
                            strResult = string.Format(" {0} int DEFAULT(0) NOT NULL", field.FieldName);
                            break;
                        case EnumPkFieldType.String:
                            strResult = string.Format(" {0} VARCHAR({1}) DEFAULT('') NOT NULL", field.FieldName, 36);
                            break;
                        case EnumPkFieldType.INT64:
                        default:
                            strResult = string.Format(" {0} BIGINT DEFAULT(0) NOT NULL", field.FieldName);
                            break;
                    }

                    return strResult;
                }
                else if (((ILookUpField)field).LookUpObjectID != null && field is AssistantField)
                {
                    // 辅助资料
                    strResult = string.Format(" {0} VARCHAR({1}) DEFAULT('') NOT NULL", field.FieldName, 36);
                }
                else if (field is BillTypeField)
                {
                    // 单据类型
                    strResult = string.Format(" {0} VARCHAR({1}) DEFAULT('') NOT NULL", field.FieldName, 36);
                }
                return strResult;
            }

            switch (field.FieldType)
            {
                case (int)SqlStorageType.SqlChar:
                    //字符串类型
                    if (field is CheckBoxField)
                    {
                        // Check boxes default to '0' unless a default value other than False is
                        // set, which gives '1'.
                        CheckBoxField cbField = field as CheckBoxField;

                        if (ObjectUtils.IsNullOrEmpty(cbField.DefValue) || (cbField.DefValue.Value == bool.FalseString))
                        {
                            strResult = string.Format(" {0} CHAR(1) DEFAULT('0') NOT NULL", field.FieldName);
                        }
                        else
                        {
                            strResult = string.Format(" {0} CHAR(1) DEFAULT('1') NOT NULL", field.FieldName);
                        }
                    }
                    else
                    {
                        // Fixed-length char fields use their edit length when present, otherwise
                        // CHAR(1).
                        object eledlen = PropertyUtil.GetPropertyValue(field, "Editlen");
                        if (eledlen != null)
                        {
                            strResult = string.Format(" {0} CHAR({1}) DEFAULT('') NOT NULL", field.FieldName, eledlen);
                        }
                        else
                            strResult = string.Format(" {0} CHAR(1) DEFAULT('') NOT NULL", field.FieldName);

                    }
                    break;
                case (int)SqlStorageType.SqlVarchar:
                    //字符串类型
                    object varcharLen = PropertyUtil.GetPropertyValue(field, "Editlen");
                    // Varchar fields without an edit length fall back to VARCHAR(50).
                    if (varcharLen != null)
                    {
                        strResult = string.Format(" {0} VARCHAR({1}) DEFAULT('') NOT NULL", field.FieldName, varcharLen);
                    }
                    else
                    {
                        strResult = string.Format(" {0} VARCHAR(50) DEFAULT('') NOT NULL", field.FieldName);
                    }

                    break;
                case (int)SqlStorageType.SqlDateTime:
                    strResult = string.Format(" {0} DATETIME NULL", field.FieldName);
                    break;
                case (int)SqlStorageType.SqlInt:
                    strResult = string.Format(" {0} INT DEFAULT(0) NOT NULL", field.FieldName);
                    break;
                case (int)SqlStorageType.SqlDecimal:
                    strResult = string.Format(" {0} DECIMAL(23,10) DEFAULT(0) NOT NULL", field.FieldName);
                    break;
                case (int)SqlStorageType.SqlImage:
                    strResult = string.Format(" {0} BLOB NULL", field.FieldName);
                    break;
                case (int)SqlStorageType.SqlNText:
                    strResult = string.Format(" {0} NCLOB NULL", field.FieldName);
                    break;
                case (int)SqlStorageType.SqlUniqueIdentifier:
                    strResult = string.Format(" {0} uniqueidentifier DEFAULT(NewID()) NOT NULL", field.FieldName);
                    break;
                case (int)SqlStorageType.SqlBigInt:
                    strResult = string.Format(" {0} BIGINT DEFAULT(0) NOT NULL", field.FieldName);
                    break;
                case (int)SqlStorageType.SqlNVarchar:
                    string tpstr = "NVARCHAR";
                    // Only an exact TextField whose database type is varchar is written as
                    // VARCHAR; other NVarchar fields stay NVARCHAR.
                    if (field.GetType() == typeof(TextField) && ((TextField)field).DatabaseType == (int)SqlStorageType.SqlVarchar)
                        tpstr = "VARCHAR";
                    object editorLenth = PropertyUtil.GetPropertyValue(field, "Editlen");

                    // A positive edit length wins; otherwise amount encryption fields get 200 and
                    // the rest 50.
                    if (editorLenth != null && (int)editorLenth > 0)
                    {
                        int len = (int)editorLenth;
                        if (len == 0)
                            len = 255;
                        strResult = string.Format(" {0} {1}({2}) DEFAULT('') NOT NULL", field.FieldName, tpstr, len);
                        break;
                    }

                    if (field is AmountDBEncryptField)
                    {
                        strResult = string.Format(" {0} {1}(200) DEFAULT('') NOT NULL", field.FieldName, tpstr);
                        break;
                    }
                    strResult = string.Format(" {0} {1}(50) DEFAULT('') NOT NULL", field.FieldName, tpstr);
                    break;
                case (int)SqlStorageType.SqlXML:
                    strResult = string.Format(" {0} XMLTYPE NULL", field.FieldName);
                    break;
                // Storage types not listed fall back to NVARCHAR(50) with an empty default.
                default:
                    strResult = string.Format(" {0} NVARCHAR(50) DEFAULT('') NOT NULL", field.FieldName);
                    break;
            }

            return strResult;
        }

        /// <summary>
        /// 将待加密字段的数据写入加密表，并清理原始表中的数据
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="formId">业务表单ID</param>
        /// <param name="activateFieldItems">需要升级的字段</param>
        /// <param name="cvpTables">数据表映射信息</param>
        /// <param name="cvpInfos">目标密钥</param>
        /// <param name="startRow">起始行</param>
        /// <param name="limit">本批数量</param>
        /// <param name="resultMsg">处理结果信息</param>
        private void InitCvpData(Context ctx, string formId, List<CvpActivateFieldItem> activateFieldItems,
            Dictionary<string, string> cvpTables, List<CvpInfo> cvpInfos, int startRow, int limit, out string resultMsg)

        {
            resultMsg = "";
            // An empty field list leaves resultMsg empty and does nothing.
            if (activateFieldItems == null || activateFieldItems.Count == 0)
            {
                return;
            }

            MetaDataService ms = new MetaDataService();
            FormMetadata meta = ms.Load(ctx, formId, true) as FormMetadata;
            if (meta == null)
            {
                return;
            }
            BusinessInfo info = meta.BusinessInfo;
            Form formInfo = info.GetForm();

            // The first item's UpgradeFilter limits which records of the whole form are loaded for
            // encryption.
            string filter = activateFieldItems.First().UpgradeFilter;

            // 确定源表有几个原始视图
            Dictionary<string, List<string>> tableNames = new Dictionary<string, List<string>>();
            Dictionary<string, CvpInfo> fieldCvps = new Dictionary<string, CvpInfo>();
            Dictionary<string, string> pkFieldNames = new Dictionary<string, string>();
            List<SelectorItemInfo> selectItems = new List<SelectorItemInfo>();
            foreach (var activateItem in activateFieldItems)
            {
                Field field = info.GetField(activateItem.FieldKey);
                if (field == null)
                {
                    continue;
                }
                selectItems.Add(new SelectorItemInfo(field.Key));

                // Each field's key is resolved by FCvpKeyId; an id not found gives null.
                fieldCvps[field.Key] = cvpInfos.FirstOrDefault(a => a.ID == activateItem.FCvpKeyId);

                string tableName = field.Entity.TableName;
                string initViewName = field.Entity.TableName;
                List<string> keys = new List<string>();
                // Multi-language fields read and write the "_L" table and its own shadow mapping;
                // fields with a suffix live in entity table plus "_" plus suffix but share the
                // entity's shadow table.
                if (field is MultiLangTextField)
                {
                    tableName = field.Entity.TableName + "_L";
                    initViewName = tableName;
                }
                else if (!field.Suffix.IsNullOrEmptyOrWhiteSpace())
                {
                    tableName = field.Entity.TableName + "_" + field.Suffix;
                }

                // tableKey pairs the mapping name with the physical table, e.g. "T_A^T_A_EXT" for
                // a suffix field of T_A, so the shadow seeding runs once per pair.
                string tableKey = initViewName + "^" + tableName;
                string pkFieldName = "";
                // 主键
                if (field.Entity is SubEntryEntity)
                {
                    //子单据取父单据头
                    Entity parentEntity = info.GetEntity(((SubEntryEntity)field.Entity).ParentEntityKey);
                    keys.Add(parentEntity.EntryPkFieldName);
                }
                else if (field.Entity is EntryEntity)
                {
                    keys.Add(formInfo.PkFieldName);
                    pkFieldName = formInfo.PkFieldName;
                }

                if (field.Entity is HeadEntity)
                {
                    keys.Add(formInfo.PkFieldName);
                    pkFieldName = formInfo.PkFieldName;
                }
                else if (!string.IsNullOrEmpty(field.Entity.EntryPkFieldName))
                {
                    keys.Add(field.Entity.EntryPkFieldName);
                    pkFieldName = field.Entity.EntryPkFieldName;
                }

                if (field is MultiLangTextField)
                {
                    keys.Add("FPKID");
                    keys.Add("FLocaleID");
                    pkFieldName = "FPKID";
                }

                if (!tableNames.ContainsKey(tableKey))
                {
                    tableNames[tableKey] = new List<string>();
                    tableNames[tableKey].Add(pkFieldName);

                    // Before updating, missing shadow rows are inserted by copying key columns
                    // from the source table, e.g. INSERT INTO T_CVPDATA_abc123(K) SELECT K FROM
                    // T_A A WHERE NOT EXISTS (... K=A.K); this runs immediately, not in a batch.
                    var sql = string.Format(@"INSERT INTO {0}({1}) SELECT {1} FROM {2} A WHERE  NOT EXISTS (SELECT 1 FROM {0} WHERE {3}=A.{3})", cvpTables[initViewName], string.Join(",", keys), tableName, pkFieldName);
                    DBUtils.Execute(ctx, sql);
                }
                // The row key chosen for this field is kept so the updates below match shadow and
                // source rows on it.
                pkFieldNames[field.Key] = pkFieldName;
                tableNames[tableKey].Add(field.FieldName);
            }


            // 读取日志表单
            MetaDataService ms1 = new MetaDataService();
            // The upgrade log form's type is needed to create or load one log row per field.
            FormMetadata meta1 = ms1.Load(ctx, "BOS_CVPUpgradeLog", true) as FormMetadata;
            if (meta1 == null)
            {
                return;
            }

            var dynType = meta1.BusinessInfo.GetDynamicObjectType();

            BusinessDataReader reader = new BusinessDataReader(ctx);
            // StopUseCvp is set only around LoadForCvp and cleared in finally, so an exception
            // while loading cannot leave it set.
            CvpUtils.StopUseCvp = true;
            // 读取原视图数据
            QueryBuilderParemeter para = new QueryBuilderParemeter();
            para.FilterClauseWihtKey = filter;
            para.FormId = formId;
            para.SelectItems = selectItems;
            // StartRow and Limit select the page of records handled in this call.
            para.StartRow = startRow;
            para.Limit = limit;
            //遍历批量数据时，排序与加密的主键保持一致，因在升级某类字段时如果升级失败一半，下次就算从0开始，默认未经过加密的统统加密
            //保证按主键顺序升级分批升级一直进行
            para.OrderByClauseWihtKey = string.Format(@" {0} ASC ", formInfo.PkFieldName);
            DynamicObject[] datas;
            try
            {
                // The page is read through the form's business query with only the activated
                // fields selected.
                datas = reader.LoadForCvp(info, para);
            }
            finally
            {
                CvpUtils.StopUseCvp = false;
            }
            // An empty page returns with no message and no log update.
            if (datas.Length == 0)
            {
                return;
            }
            // 数据载入数据包
            ExtendedDataEntitySet dataEntities = new ExtendedDataEntitySet();
            // Parsing the records lets rows be found per entity, including entry and sub-entry
            // rows.
            dataEntities.Parse(datas, info);
            StringBuilder rstMsgBuilder = new StringBuilder("");

            foreach (SelectorItemInfo selectItem in selectItems)
            {
                Field field = info.GetField(selectItem.Key);
                if (field == null)
                {
                    continue;
                }
                string fieldName = field.FieldName;
                if (pkFieldNames.ContainsKey(field.Key))
                {
                    string pkFieldName = pkFieldNames[field.Key];
                    var cvpInfo = fieldCvps[field.Key];
                    var activateItem = activateFieldItems.First(a => a.FieldKey.EqualsIgnoreCase(selectItem.Key));
                    // The log row is created or loaded for each field on each page, and updated in
                    // the finally block.
                    var dynNewLog = CreateNewLog(ctx, activateItem, dynType);
                    string upErrorInfo = "";
                    try
                    {
                        // dataTable collects key and ciphertext for the shadow table, dataTableOld
                        // key and default value for clearing the source.
                        DataTable dataTable = new DataTable();
                        dataTable.Columns.Add(pkFieldName);
                        dataTable.Columns.Add(fieldName);
                        DataTable dataTableOld = new DataTable();
                        dataTableOld.Columns.Add(pkFieldName);
                        dataTableOld.Columns.Add(fieldName);

                        // 处理主表信息
                        var ents = dataEntities.FindByEntityKey(field.EntityKey);
                        string initTableName = field.Entity.TableName;
                        foreach (var ent in ents)
                        {
                            if (field is MultiLangTextField)
                            {
                                // Multi-language values come from each language row, keyed by its
                                // PkId rather than the entity row Id.
                                LocalDynamicObjectCollection localObjs = ent.DataEntity["MultiLanguageText"] as LocalDynamicObjectCollection;
                                if (localObjs != null)
                                {
                                    initTableName = field.Entity.TableName + "_L";

                                    foreach (DynamicObject localObj in localObjs)
                                    {
                                        object fieldVal = localObj[field.PropertyName];
                                        object pkValue = localObj["PkId"];
                                        AddUpdateRow(ctx, dataTable, dataTableOld, pkFieldName, fieldName, cvpInfo, fieldVal, pkValue);
                                    }
                                }
                                continue;
                            }

                            if (!field.Suffix.IsNullOrEmptyOrWhiteSpace())
                            {
                                initTableName = field.Entity.TableName + "_" + field.Suffix;
                            }

                            // Ordinary fields read their value from the entity row and key on its
                            // Id.
                            object fldVal = field.GetFieldValue(ent.DataEntity);
                            object pkId = ent["Id"];
                            AddUpdateRow(ctx, dataTable, dataTableOld, pkFieldName, fieldName, cvpInfo, fldVal, pkId);
                        }

                        // Suffix fields write to the entity's base shadow table, the same one
                        // seeded for them above; others use the mapping of initTableName.
                        var cvpTable = cvpTables[field.Suffix.IsNullOrEmptyOrWhiteSpace() ? initTableName : field.Entity.TableName];
                        BatchSqlParam sqlParam = new BatchSqlParam(cvpTable, dataTable, "");
                        sqlParam.AddSetExpression(fieldName, KDDbType.String, fieldName);
                        sqlParam.AddWhereExpression(pkFieldName, formInfo.GetPkFieldType() == typeof(string) ? KDDbType.String : KDDbType.Int64, pkFieldName, "");
                        // The shadow table is written before the source is cleared, so a failure
                        // here leaves the source values unchanged.
                        DBUtils.BatchUpdate(ctx, sqlParam, "");

                        var sqlParam1 = new BatchSqlParam(initTableName, dataTableOld, "");
                        sqlParam1.AddSetExpression(fieldName, KDDbType.String, fieldName);
                        sqlParam1.AddWhereExpression(pkFieldName, formInfo.GetPkFieldType() == typeof(string) ? KDDbType.String : KDDbType.Int64, pkFieldName, "");
                        // The source column is overwritten with the type's default value for every
                        // row that was encrypted.
                        DBUtils.BatchUpdate(ctx, sqlParam1, "");

                        // The count is of rows actually encrypted, which excludes empty and
                        // default values.
                        rstMsgBuilder.AppendLine(string.Format(ResManager.LoadKDString("表单[{0}],字段[{1}],升级了 {2} 条数据", "0151515155404000021571"), meta.Name, field.Name, dataTable.Rows.Count));
                    }
                    catch (Exception ex)
                    {
                        // On failure the whole page size is reported as failed.
                        upErrorInfo = string.Format(ResManager.LoadKDString("字段【{0}】升级发生异常，不成功的数据量：{1} 条, 异常原因：{2}", "0151515155404000023137"), field.Name, datas.Length, ex.Message);
                        rstMsgBuilder.AppendLine(upErrorInfo);
                    }
                    finally
                    {
                        // The log is updated whether or not the page succeeded, with the page's
                        // record count.
                        UpdateDataLog(ctx, dynNewLog, activateItem, datas.Length, upErrorInfo);
                    }
                }
            }

            resultMsg = rstMsgBuilder.ToString();
        }

        /// <summary>
        /// 创建升级日志
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="activateFieldItem"></param>
        /// <param name="logDynType"></param>
        /// <returns></returns>
        private DynamicObject CreateNewLog(Context ctx, CvpActivateFieldItem activateFieldItem, DynamicObjectType logDynType)
        {
            DynamicObject dynLog = null;
            // IsNewLog false means this field continues an existing log whose id is LogId; a load
            // failure falls through to creating a row with that id.
            if (!activateFieldItem.IsNewLog)
            {
                try
                {
                    BusinessDataReader reader = new BusinessDataReader(ctx);
                    dynLog = reader.LoadSingle(activateFieldItem.LogId, logDynType);
                }
                catch (Exception)
                {
                    // 当打开新单据时， 因为ID变化而阻断
                }
            }

            if (dynLog == null)
            {
                dynLog = new DynamicObject(logDynType);
                dynLog["Id"] = activateFieldItem.LogId;
                dynLog["FFieldCaption"] = activateFieldItem.FieldCaption;
                dynLog["FOBJECTTYPEID_Id"] = activateFieldItem.FormId;
                dynLog["FFieldKey"] = activateFieldItem.FieldKey;
                dynLog["FCREATETIME"] = DateTime.Now;
                dynLog["FUSERID_Id"] = ctx.UserId;
                // Upgrade type 0 marks encryption, 1 restoration; status starts at 0 until the
                // last page sets a final status.
                dynLog["FUPGRADETYPE"] = activateFieldItem.IsActivate ? 0 : 1;  // 加密
                dynLog["FUpgradeStatus"] = 0;
                BusinessDataWriter writer = new BusinessDataWriter(ctx);
                // A newly created log row is saved at once so later pages can load it by id.
                writer.Save(new[] { dynLog });
            }

            return dynLog;
        }

        /// <summary>
        /// 更新日志内容
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="dynLog"></param>
        /// <param name="activateFieldItem">升级类型</param>
        /// <param name="dataCount">数据量</param>
        /// <param name="updateErrorMessage">错误信息</param>
        /// <returns></returns>
        private void UpdateDataLog(Context ctx, DynamicObject dynLog, CvpActivateFieldItem activateFieldItem, long dataCount, string updateErrorMessage)
        {
            bool isModifyLog = false;
            //是否完成升级

            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(updateErrorMessage))
            {
                // Errors are appended to the description and the page count is added to the failed
                // total.
                dynLog["FDESCRIPTION"] = ObjectUtils.GetString(dynLog["FDESCRIPTION"]) + "\n" + updateErrorMessage;
                isModifyLog = true;
                dynLog["FFAILEDCOUNT"] = Convert.ToInt64(dynLog["FFAILEDCOUNT"]) + dataCount;
            }
            else
            {
                // A successful page adds its count to the success total, in memory on this object.
                dynLog["FSUCCESSCOUNT"] = Convert.ToInt64(dynLog["FSUCCESSCOUNT"]) + dataCount;
            }

            if (activateFieldItem.IsLastBatch)
            {
                dynLog["FFinishTime"] = DateTime.Now;
                long successCount = Convert.ToInt64(dynLog["FSUCCESSCOUNT"]);
                long failedCount = Convert.ToInt64(dynLog["FFAILEDCOUNT"]);
                int status = 0;
                // Final status: all failed gives 1, some failed gives 3, none failed gives 2; e.g.
                // 900 succeeded and 100 failed gives 3.
                if (successCount == 0 && failedCount > 0)
                {
                    status = 1;
                }
                else if (failedCount > 0)
                {
                    status = 3;
                }
                else { status = 2; }

                dynLog["FUpgradeStatus"] = status;
                isModifyLog = true;
            }

            // The log is saved only when a page failed or on the last page; nothing is written for
            // a successful page that is not the last.
            if (isModifyLog)
            {
                BusinessDataWriter writer = new BusinessDataWriter(ctx);
                writer.Save(new[] { dynLog });
            }
        }

        /// <summary>
        /// 添加升级行项
        /// </summary>
        /// <param name="dtUpdate">BatchSqlParam批量更新数据的源表</param>
        /// <param name="dtUpdateOld">需要将原始表清理掉的数据表</param>
        /// <param name="pkFieldName">主键</param>
        /// <param name="fieldName">需要升级的字段</param>
        /// <param name="cvpInfo">加密配置</param>
        /// <param name="fieldVal">升级内容</param>
        /// <param name="pkValue">主键值</param>
        private void AddUpdateRow(Context ctx, DataTable dtUpdate, DataTable dtUpdateOld, string pkFieldName, string fieldName, CvpInfo cvpInfo, object fieldVal, object pkValue)
        {
            // Null, DBNull, empty and whitespace values are not encrypted and leave the source
            // untouched.
            if (fieldVal == DBNull.Value || ObjectUtils.IsNullOrEmptyOrWhiteSpace(fieldVal))
            {
                return;
            }
            //空数据不需要作升级处理
            if (IsDefaultValue(fieldVal))
            {
                return;
            }

            var row = dtUpdate.NewRow();
            row[pkFieldName] = pkValue;
            // The provider is created from the field's key, and the provider id is the database
            // id, "_", then the key id, the same format DeCvp and EnCvp use and ClearCache matches
            // on.
            var provider = CvpProviderFactory.Instance.CreateProvider(ctx, cvpInfo);
            CvpSetting cvpSetting = new CvpSetting();
            cvpSetting.CvpProviderId = ctx.DBId + '_' + cvpInfo.ID;
            cvpSetting.Data = fieldVal;
            row[fieldName] = provider.EnCvpInfo(cvpSetting);
            dtUpdate.Rows.Add(row);

            var rowOld = dtUpdateOld.NewRow();
            rowOld[pkFieldName] = pkValue;
            // The source gets the default for the value's type: "" for strings, "1900-01-01" for
            // dates, zero for numbers.
            rowOld[fieldName] = GetDefaultValue(fieldVal.GetType());
            dtUpdateOld.Rows.Add(rowOld);
        }

        /// <summary>
        /// 是否默认值
        /// </summary>
        /// <param name="pkValue">值</param>
        /// <returns>是否默认值</returns>
        private bool IsDefaultValue(object pkValue)
        {
            // Null and DBNull count as default values.
            if (pkValue == null || pkValue == DBNull.Value)
            {
                return true;
            }

            if (pkValue is int)
            {
                return (int)pkValue == 0;
            }
            if (pkValue is long)
            {
                return (long)pkValue == 0;
            }
            if (pkValue is DateTime)
            {
                // Dates equal to KDTimeZone.MinSystemDateTime count as default.
                return (DateTime)pkValue == KDTimeZone.MinSystemDateTime;
            }
            // Any other value type is compared with its zero value, e.g. 0m or false; reference
            // types other than those handled above return false.
            if (pkValue.GetType().IsValueType)
            {
                object oj = Activator.CreateInstance(pkValue.GetType());
                return object.Equals(oj, pkValue);
            }

            return false;
        }

        /// <summary>
        /// 获取默认值
        /// </summary>
        /// <param name="type">类型</param>
        /// <returns>默认值</returns>
        private object GetDefaultValue(Type type)
        {
            if (type == typeof(string))
            {
                return "";
            }
            if (type == typeof(DateTime))
            {
                // DateTime defaults to the string "1900-01-01", which the batch update writes as
                // the cleared value.
                return "1900-01-01";
            }

            // Other types use their parameterless default via Activator.
            object val = Activator.CreateInstance(type);
            return val;
        }

        /// <summary>
        /// 将加密表中的数据解密并还原到原始表
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="formId">业务表单ID</param>
        /// <param name="activateFieldItems">需要升级的字段</param>
        /// <param name="cvpTables">数据表映射信息</param>
        /// <param name="cvpInfos">目标密钥</param>
        /// <param name="startRow">起始行</param>
        /// <param name="limit">本批数量</param>
        /// <param name="resultMsg">处理结果信息</param>
        private void InitRecoverFromCvpData(Context ctx, string formId, List<CvpActivateFieldItem> activateFieldItems,
            Dictionary<string, string> cvpTables, List<CvpInfo> cvpInfos, int startRow, int limit, out string resultMsg)
        {
            // Without form metadata nothing is restored and the message stays empty.
            resultMsg = "";
            MetaDataService ms = new MetaDataService();
            FormMetadata meta = ms.Load(ctx, formId, true) as FormMetadata;
            if (meta == null)
            {
                return;
            }

            StringBuilder resultMsgBuilder = new StringBuilder("");
            BusinessInfo info = meta.BusinessInfo;
            Form formInfo = info.GetForm();

            // 确定源表有几个原始视图
            Dictionary<string, List<string>> tableNames = new Dictionary<string, List<string>>();
            Dictionary<string, CvpInfo> fieldCvps = new Dictionary<string, CvpInfo>();
            Dictionary<string, Field> fieldMaps = new Dictionary<string, Field>();
            foreach (var activateItem in activateFieldItems)
            {
                Field field = info.GetField(activateItem.FieldKey);
                if (field == null)
                {
                    continue;
                }
                // Keys and fields are indexed by column name because the rows read back from the
                // shadow table carry column names.
                fieldCvps[field.FieldName] = cvpInfos.FirstOrDefault(a => a.ID == activateItem.FCvpKeyId);
                fieldMaps[field.FieldName] = field;

                string tableName = field.Entity.TableName;
                string initViewName = field.Entity.TableName;
                string pkFieldName = "";
                List<string> keys = new List<string>();
                if (field is MultiLangTextField)
                {
                    tableName = field.Entity.TableName + "_L";
                    initViewName = tableName;
                }
                else if (!field.Suffix.IsNullOrEmptyOrWhiteSpace())
                {
                    tableName = field.Entity.TableName + "_" + field.Suffix;
                }

                string tableKey = initViewName + "^" + tableName;
                // The key columns of a table pair are fixed by the first field seen for it; later
                // fields only add their column.
                if (!tableNames.ContainsKey(tableKey))
                {
                    tableNames[tableKey] = new List<string>();

                    // 主键
                    if (field.Entity is SubEntryEntity)
                    {
                        //子单据取父单据头
                        Entity parentEntity = info.GetEntity(((SubEntryEntity)field.Entity).ParentEntityKey);
                        keys.Add(parentEntity.EntryPkFieldName);
                    }
                    else
                    {
                        // Non-sub-entry fields start with the form key; entry fields then switch
                        // to their row key.
                        keys.Add(formInfo.PkFieldName);
                        pkFieldName = formInfo.PkFieldName;
                    }

                    if (!(field.Entity is HeadEntity) && !string.IsNullOrEmpty(field.Entity.EntryPkFieldName))
                    {
                        keys.Add(field.Entity.EntryPkFieldName);
                        pkFieldName = field.Entity.EntryPkFieldName;
                    }

                    if (field is MultiLangTextField)
                    {
                        keys.Add("FPKID");
                        keys.Add("FLocaleID");
                        pkFieldName = "FPKID";
                    }

                    // The row key goes first in the column list, and the restore loop reads it as
                    // pkId.
                    tableNames[tableKey].Add(pkFieldName);
                }

                tableNames[tableKey].Add(field.FieldName);
            }

            // 读取日志表单
            MetaDataService ms1 = new MetaDataService();
            FormMetadata meta1 = ms1.Load(ctx, "BOS_CVPUpgradeLog", true) as FormMetadata;
            if (meta1 == null)
            {
                return;
            }

            var dynType = meta1.BusinessInfo.GetDynamicObjectType();

            foreach (var tablePair in tableNames)
            {
                var tbPairs = tablePair.Key.Split('^');

                var pkId = tablePair.Value[0];
                // One page is read from the shadow table, numbered by ROW_NUMBER over the row key:
                // StartRow 0 and Limit 500 read rows 1 to 500.
                string sql = string.Format(@"SELECT * FROM 
                        (SELECT {0},ROW_NUMBER() OVER(ORDER BY {1} ) FIDENTITYID 
                        FROM {2}) splist WHERE {3}",
                    string.Join(",", tablePair.Value), pkId, cvpTables[tbPairs[0]], string.Format("FIDENTITYID >= {0} AND FIDENTITYID <= {1}", startRow + 1, startRow + limit));

                DataSet dsData = DBUtils.ExecuteDataSet(ctx, sql);
                // A missing result set skips this table pair without logging.
                if (dsData == null || dsData.Tables.Count == 0)
                {
                    continue;
                }

                foreach (var fieldName in tablePair.Value)
                {
                    // The key column itself is not restored.
                    if (fieldName.EqualsIgnoreCase(pkId))
                    {
                        continue;
                    }

                    // 将所有的数据写入到对应的表内
                    // 将加密字段按照CVP信息解密并还原到表内。
                    // 将加密表中的数据清空或设置成默认值。
                    DataTable dataTable = new DataTable();
                    var field = fieldMaps[fieldName];
                    dataTable.Columns.Add(pkId);
                    dataTable.Columns.Add(fieldName);
                    DataTable dataTableOld = new DataTable();
                    dataTableOld.Columns.Add(pkId);
                    dataTableOld.Columns.Add(fieldName);

                    var activateItem = activateFieldItems.First(a => a.FieldKey.EqualsIgnoreCase(field.Key));
                    var dynNewLog = CreateNewLog(ctx, activateItem, dynType);
                    string upErrorInfo = "";
                    try
                    {
                        foreach (DataRow row in dsData.Tables[0].Rows)
                        {
                            var newRow = dataTable.NewRow();
                            // 恢复成明文
                            if (row[fieldName] != DBNull.Value && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(row[fieldName]))
                            {
                                newRow[pkId] = row[pkId];
                                // 使用 更新时的信息进行解密

                                var provider = CvpProviderFactory.Instance.CreateProvider(ctx, fieldCvps[fieldName]);

                                CvpSetting cvpSetting = new CvpSetting();
                                cvpSetting.CvpProviderId = ctx.DBId + '_' + fieldCvps[fieldName].ID;
                                cvpSetting.Data = row[fieldName];

                                newRow[fieldName] = provider.DeCvpInfo(cvpSetting);

                                dataTable.Rows.Add(newRow);

                                var unCvpRow = dataTableOld.NewRow();
                                unCvpRow[pkId] = row[pkId];
                                // The shadow value is cleared to "" once the plaintext is queued
                                // for the source.
                                unCvpRow[fieldName] = "";
                                dataTableOld.Rows.Add(unCvpRow);
                            }
                        }

                        BatchSqlParam sqlParam = new BatchSqlParam(tbPairs[1], dataTable, "");
                        sqlParam.AddSetExpression(fieldName, KDDbType.String, fieldName);
                        sqlParam.AddWhereExpression(pkId, formInfo.GetPkFieldType() == typeof(string) ? KDDbType.String : KDDbType.Int64, pkId, "");
                        // The source is written before the shadow is cleared, so a failure here
                        // keeps the ciphertext in the shadow table.
                        DBUtils.BatchUpdate(ctx, sqlParam, "");

                        var sqlParam1 = new BatchSqlParam(cvpTables[tbPairs[0]], dataTableOld, "");
                        sqlParam1.AddSetExpression(fieldName, KDDbType.String, fieldName);
                        sqlParam1.AddWhereExpression(pkId, formInfo.GetPkFieldType() == typeof(string) ? KDDbType.String : KDDbType.Int64, pkId, "");
                        DBUtils.BatchUpdate(ctx, sqlParam1, "");

                        resultMsgBuilder.AppendLine(string.Format(ResManager.LoadKDString("表单[{0}],字段[{1}],还原了 {2} 条数据", "0151515155404000023136"), meta.Name, field.Name, dataTable.Rows.Count));
                    }
                    catch (Exception ex)
                    {
                        // On failure the whole page's row count is reported as failed.
                        upErrorInfo = string.Format(ResManager.LoadKDString("字段【{0}】升级发生异常，不成功的数据量：{1} 条, 异常原因：{2}", "0151515155404000023137"), field.Name, dsData.Tables[0].Rows.Count, ex.Message);
                        resultMsgBuilder.AppendLine(upErrorInfo);
                    }
                    finally
                    {
                        // The log is updated with the page's row count whether or not the restore
                        // succeeded.
                        UpdateDataLog(ctx, dynNewLog, activateItem, dsData.Tables[0].Rows.Count, upErrorInfo);
                    }
                }
            }

            resultMsg = resultMsgBuilder.ToString();
        }

        /// <summary>
        /// 获得所有数据库加密表
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <returns>数据库加密表</returns>
        private List<CvpInfo> GetAllCvps(Context ctx)
        {
            List<CvpInfo> cvpInfos = new List<CvpInfo>();
            // All key rows are read, visible or not, so fields using a hidden key can still be
            // processed.
            string sql = "SELECT * FROM T_BOS_CVPMJKI";
            using (var reader = DBUtils.ExecuteReader(ctx, sql))
            {
                while (reader.Read())
                {
                    CvpInfo cvpInfo = new CvpInfo();
                    cvpInfo.ID = ObjectUtils.GetString(reader["FID"]);
                    cvpInfo.LocationType = Convert.ToInt32(reader["FLOCATIONTYPE"]);
                    cvpInfo.IsEnableIV = Convert.ToInt32(reader["FEnableIV"]) == 1;
                    cvpInfo.DataInfo = ObjectUtils.GetString(reader["FDATAINFO"]);
                    cvpInfo.RootInfo = ObjectUtils.GetString(reader["FROOTINFO"]);
                    cvpInfo.ClassName = ObjectUtils.GetString(reader["FCLASSNAME"]);
                    cvpInfo.IsSysPreSet = ObjectUtils.GetString(reader["FIsSysPreSet"]) == "1";
                    cvpInfo.IsVisible = ObjectUtils.GetString(reader["FIsVisible"]) == "1";
                    cvpInfo.Files = ObjectUtils.GetString(reader["FFILES"]);
                    cvpInfos.Add(cvpInfo);
                }
            }
            return cvpInfos;
        }

        /// <summary>
        /// 获取数据加密信息
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        private AllCvpView GetAllCvpsView(Context ctx)
        {
            // The snapshot is cached per database under region "CvpCache" and item "AllCvpsView";
            // later calls return the cached object until caches are cleared.
            string cache_key = ctx.GetDBCacheKey();
            string region = "CvpCache";
            object obj = CacheUtil.GetCache(cache_key, region, "AllCvpsView");
            var result = obj as AllCvpView;
            if (result != null)
            {
                return result;
            }

            result = new AllCvpView();
            try
            {

                string sql = "SELECT * FROM T_BOS_CVPMJKI";
                using (var reader = DBUtils.ExecuteReader(ctx, sql))
                {
                    while (reader.Read())
                    {
                        CvpInfo cvpInfo = new CvpInfo();
                        cvpInfo.ID = ObjectUtils.GetString(reader["FID"]);
                        cvpInfo.LocationType = Convert.ToInt32(reader["FLOCATIONTYPE"]);
                        cvpInfo.IsEnableIV = Convert.ToInt32(reader["FEnableIV"]) == 1;
                        cvpInfo.DataInfo = ObjectUtils.GetString(reader["FDATAINFO"]);
                        cvpInfo.RootInfo = ObjectUtils.GetString(reader["FROOTINFO"]);
                        cvpInfo.ClassName = ObjectUtils.GetString(reader["FCLASSNAME"]);
                        cvpInfo.Files = ObjectUtils.GetString(reader["FFILES"]);
                        result.CvpInfos.Add(cvpInfo);
                    }
                }

                // Only enabled field settings are included, so a disabled field maps to no key.
                sql = "SELECT * FROM T_BOS_CVPMJFORMSET WHERE FISENABLE=1";
                using (var reader = DBUtils.ExecuteReader(ctx, sql))
                {
                    while (reader.Read())
                    {
                        CvpFieldInfo cvpInfo = new CvpFieldInfo();
                        cvpInfo.CvpKeyId = ObjectUtils.GetString(reader["CVPKEYID"]);
                        cvpInfo.FormId = ObjectUtils.GetString(reader["FOBJECTTYPEID"]);
                        cvpInfo.FieldKey = ObjectUtils.GetString(reader["FFIELDKEY"]);
                        cvpInfo.TableName = ObjectUtils.GetString(reader["FTABLENAME"]);
                        cvpInfo.FieldName = ObjectUtils.GetString(reader["FFIELDNAME"]);
                        cvpInfo.IsEnable = Convert.ToInt32(reader["FIsEnable"]) == 1;
                        result.CvpFieldInfos.Add(cvpInfo);
                    }
                }

                // Table pairs here come straight from the relation table, without the derived "_L"
                // entries GetCvpTables adds.
                sql = "SELECT FTABLENAME,FCVPTABLENAME FROM T_BOS_CVPPRIVATEFIELDRELATION";
                using (var reader = DBUtils.ExecuteReader(ctx, sql))
                {
                    while (reader.Read())
                    {
                        result.CvpTables[ObjectUtils.GetString(reader["FTABLENAME"])] = ObjectUtils.GetString(reader["FCVPTABLENAME"]);
                    }
                }
            }
            catch (Exception)
            {
                // An exception is rethrown, so a partly built snapshot is never cached.
                throw;
            }

            CacheUtil.SetCache(cache_key, region, "AllCvpsView", result);

            return result;
        }

        /// <summary>
        /// 获取加密表
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public string GetCvpTableName(Context ctx, string tableName)
        {
            var allCvpsView = GetAllCvpsView(ctx);
            if (allCvpsView == null)
            {
                return null;
            }
            string cvpTableName;
            // TryGetValue leaves the result null when the table has no shadow table.
            allCvpsView.CvpTables.TryGetValue(tableName, out cvpTableName);
            return cvpTableName;
        }

        /// <summary>
        /// 获取字段对应的加密信息
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="field">字段</param>
        /// <returns>数据库加密信息</returns>
        public CvpInfo GetCvpInfoByField(Context ctx, Field field)
        {
            var allCvpView = GetAllCvpsView(ctx);
            if (allCvpView == null)
            {
                return null;
            }

            // Multi-language fields are looked up under their "_L" table name, matching what
            // ProcessCvpActivate stored as the item's table name.
            string tableName = field.Entity.TableName;
            if (field is MultiLangTextField)
            {
                tableName += "_L";
            }

            // Table and column are compared case-insensitively; no enabled setting gives null.
            var cvpFieldInfo = allCvpView.CvpFieldInfos.FirstOrDefault(a => a.TableName.EqualsIgnoreCase(tableName) && a.FieldName.EqualsIgnoreCase(field.FieldName));
            if (cvpFieldInfo == null)
            {
                return null;
            }

            // A setting whose key id matches no key row also gives null.
            return allCvpView.CvpInfos.FirstOrDefault(a => a.ID == cvpFieldInfo.CvpKeyId);
        }

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="fid">单据ID</param>
        /// <param name="cvpText">需要解密的文本</param>
        /// <returns>返回解密信息</returns>
        public string DeCvp(Context ctx, string fid, string cvpText)
        {
            CvpService cvpService = new CvpService();
            // The key row is looked up by the key id fid; the factory creates the provider for it
            // before CvpUtils.DeCvp is called with the matching provider id.
            var cvpInfo = cvpService.GetCvpInfo(ctx, fid);
            var provider = CvpProviderFactory.Instance.CreateProvider(ctx, cvpInfo);
            // Provider id format is "<DBId>_<key id>", the same as AddUpdateRow builds.
            var cvpProviderId = string.Format("{0}_{1}", ctx.DBId, fid);
            CvpSetting cvpSetting = new CvpSetting(cvpProviderId, cvpText);
            return CvpUtils.DeCvp(cvpSetting);
        }

        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="fid">单据ID</param>
        /// <param name="data">需要加密的字符串</param>
        /// <returns>返回加密信息</returns>
        public string EnCvp(Context ctx, string fid, string data)
        {
            CvpService cvpService = new CvpService();
            // Same sequence as DeCvp: load the key row, create its provider, then encrypt through
            // CvpUtils with the matching provider id.
            var cvpInfo = cvpService.GetCvpInfo(ctx, fid);
            var provider = CvpProviderFactory.Instance.CreateProvider(ctx, cvpInfo);
            var cvpProviderId = string.Format("{0}_{1}", ctx.DBId, fid);

            CvpSetting cvpSetting = new CvpSetting(cvpProviderId, data);
            return CvpUtils.EnCvp(cvpSetting);
        }

        /// <summary>
        /// 创建新的密钥方案
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="cvpSetting">密钥参数</param>
        /// <returns>是否创建成功</returns>
        public bool CreateCvpSetting(Context ctx, CvpCreateSetting cvpSetting)
        {
            // New settings created here are always new rows stored in the database (location type
            // 0).
            cvpSetting.IsNewSetting = true;
            cvpSetting.LocationType = 0;
            // An id already in use returns false without any write.
            if (IsCvpSettingExists(ctx, cvpSetting.Id))
            {
                return false;
            }
            return SaveCvpInfo(ctx, cvpSetting);
        }

        /// <summary>
        /// 密钥配置是否存在
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="fid">密钥配置ID</param>
        /// <returns>是否存在</returns>
        public bool IsCvpSettingExists(Context ctx, string fid)
        {
            string sql = "SELECT 1 FROM T_BOS_CVPMJKI WHERE FID=@FID";
            SqlParam pm = new SqlParam("@FID", KDDbType.AnsiString, fid);
            // ExecuteScalar returns 0 when no row matches, and 1 for the selected constant when
            // one does.
            int cCount = DBUtils.ExecuteScalar(ctx, sql, 0, pm);
            if (cCount > 0)
            {
                return true;
            }
            return false;
        }
        #endregion
    }
}
