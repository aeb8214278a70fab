/*
 * Manages saved form layouts kept in T_BAS_BillFormParameter, with localized names in its _L
 * table, and each user's list of default layouts per form, stored as a comma-joined id list in
 * T_BAS_USERPARAMETER. Each public operation checks ownership, writes to the database, and then
 * clears the cache of layout rows for the form. The default-list writes go through
 * UpdateCustomLayoutParam, which clears and reloads the per-user id list before changing it.
 * LoadDefaultLayout combines the cached layout rows with that id list to pick one layout for a
 * form and bill type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Transactions;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System.Data;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using System.Collections.Concurrent;
using System.Linq.Expressions;


namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// Holds no fields; all cached state lives in the remote cache, keyed by database id, this
    /// namespace and a per-form or per-user-and-form key.
    /// </summary>
    public class CustomLayoutService : ICustomLayoutService
    {
        /// <summary>
        /// Rows whose UserId_Id is -1 are preset layouts, and rows whose owner is not the current
        /// user are shared by someone else; both raise a business exception. If the id loads
        /// nothing, the call returns quietly.
        /// </summary>
        public void Delete(Context ctx, string Id, BusinessInfo info)
        {
            BusinessDataReader reader = new BusinessDataReader(ctx);
            DynamicObject dyno = reader.LoadSingle(Id, info, null);
            if (dyno == null) return;
            BillCustomLayout _model = new BillCustomLayout(dyno);
            if (_model.UserId_Id == -1) {
                throw new KDBusinessException("99999", ResManager.LoadKDString("该布局方案是系统预置的方案，不能删除。",
                    "002002030008080", SubSystemType.DYNAMICFORM));
            }
            else if (_model.UserId_Id != ctx.UserId) {
                throw new KDBusinessException("99999", ResManager.LoadKDString("该布局方案是其他人共享的，不能删除。",
                    "002002030008083", SubSystemType.DYNAMICFORM));
            }
            // The localized rows are deleted first because their WHERE finds the FID through the
            // main table, which must still hold the row. Both statements repeat the owner and
            // preset checks, so only the caller's own row can be removed.
            string sqlP = @"DELETE FROM T_BAS_BillFormParameter_L 
  WHERE FID IN(SELECT FID FROM T_BAS_BillFormParameter WHERE FID = @FID AND FUserId <>-1 AND FUserId = @FUserId)";
            string sqlM = @"DELETE FROM T_BAS_BillFormParameter WHERE FID = @FID AND FUserId <>-1 AND FUserId = @FUserId";
            List<SqlParam> param = new List<SqlParam>() { 
                new SqlParam("@FID",KDDbType.String,Id),new SqlParam("@FUserId",KDDbType.Int64,ctx.UserId)};
            List<SqlObject> sqlObject = new List<SqlObject>();
            sqlObject.Add(new SqlObject(sqlP, param));
            sqlObject.Add(new SqlObject(sqlM, param));
            DBUtils.ExecuteBatch(ctx, sqlObject);
            // Drops the cached layout list for this form so that later lookups reload it without
            // the deleted row.
            ClearBillFormParamCache(ctx, _model.FormId);
        }

        /// <summary>
        /// 批量删除布局
        /// </summary>
        public IOperationResult DeleteLayouts(Context ctx, string[] Ids, BusinessInfo info)
        {
            // Unlike Delete, this does not throw on a layout it may not delete; it adds a failed
            // message for that layout and goes on to the next id.
            OperationResult result = new OperationResult();
            result.OperateResult = new OperateResultCollection();
            // Keeps the form of the last layout that loaded, so the single cache clear at the end
            // covers that form only. If no id loads, it stays empty.
            string formId = "";
            foreach (var Id in Ids) {
                BusinessDataReader reader = new BusinessDataReader(ctx);
                DynamicObject dyno = reader.LoadSingle(Id, info, null);
                // Ids that no longer load are skipped and add no message.
                if (dyno == null) continue;

                BillCustomLayout _model = new BillCustomLayout(dyno);
                formId = _model.FormId;
                if (_model.UserId_Id == -1) {
                    result.OperateResult.Add(new OperateResult() {
                        Message = string.Format("[{0}] {1}", _model.Name, ResManager.LoadKDString("该布局方案是系统预置的方案，不能删除。",
                    "002002030008080", SubSystemType.DYNAMICFORM)), MessageType = MessageType.Normal, SuccessStatus = false
                    });
                }
                else if (_model.UserId_Id != ctx.UserId) {
                    result.OperateResult.Add(new OperateResult() {
                        Message = string.Format("[{0}] {1}", _model.Name, ResManager.LoadKDString("该布局方案是其他人共享的，不能删除。",
                   "002002030008083", SubSystemType.DYNAMICFORM)), MessageType = MessageType.Normal, SuccessStatus = false
                    });
                }
                else {

                    // These deletes filter on FID alone; the two checks above have already ruled
                    // out preset and foreign layouts.
                    SqlParam param = new SqlParam("@FID", KDDbType.String, Id);
                    List<SqlObject> sqlObject = new List<SqlObject>();
                    sqlObject.Add(new SqlObject("DELETE FROM T_BAS_BillFormParameter WHERE FID = @FID", param));
                    sqlObject.Add(new SqlObject("DELETE FROM T_BAS_BillFormParameter_L WHERE FID = @FID", param));
                    DBUtils.ExecuteBatch(ctx, sqlObject);
                    result.OperateResult.Add(new OperateResult() {
                        Message = string.Format("[{0}] {1}", _model.Name, ResManager.LoadKDString("删除成功！",
                   "002014000001360", SubSystemType.DYNAMICFORM)), MessageType = MessageType.PromptSuccessful, SuccessStatus = true
                    });
                }
            }
            // The overall result reports success even when some layouts were refused; callers read
            // each entry's SuccessStatus.
            result.IsSuccess = true;
            ClearBillFormParamCache(ctx, formId);
            return result;
        }

        /// <summary>
        /// Overwrites only the stored parameters of an existing layout. The name, flags and owner
        /// stay unchanged, and nothing happens if the id no longer loads.
        /// </summary>
        public void Update(Context ctx, DynamicObject obj)
        {
            BillCustomLayout _model = (BillCustomLayout)obj;
            BusinessDataReader reader = new BusinessDataReader(ctx);
            DynamicObject dyno = reader.LoadSingle(_model.Id, obj.GetDataEntityType(), false) as DynamicObject;
            if (dyno == null) return;
            BillCustomLayout _model2 = new BillCustomLayout(dyno);
            // Any owner other than the caller is refused, and that includes preset layouts with
            // owner -1.
            if(_model2 != null && _model2.UserId_Id != ctx.UserId) {
                throw new KDBusinessException("99999", ResManager.LoadKDString("当前应用的布局方案是其他人共享的，不能覆盖，请另存方案。",
                    "002002030008089", SubSystemType.DYNAMICFORM));
            }
            string sql = string.Format("UPDATE {0} SET FPARAMETERS=@FPARAMETERS " +
                " WHERE FID=@FID", "T_BAS_BillFormParameter");
            List<SqlParam> param = new List<SqlParam>();
            param.Add(new SqlParam("@FPARAMETERS", KDDbType.String, _model.Parameters));
            param.Add(new SqlParam("@FID", KDDbType.String, _model.Id));
            DBUtils.Execute(ctx, sql, param);
            // The form id comes from the stored row rather than the incoming object.
            ClearBillFormParamCache(ctx, _model2.FormId);
        }

        /// <summary>
        /// With an id this edits a layout, or treats it as new when the id does not load; without
        /// an id it creates one under a new sequential GUID. Both branches first reject a name
        /// already used on this form by one of the caller's layouts or by a preset layout.
        /// </summary>
        public void Save(Context ctx, DynamicObject obj)
        {
            BillCustomLayout _model = (BillCustomLayout)obj;
            BillCustomLayout _modelToSave = null;
            if (!ObjectUtils.IsNullOrEmpty(_model.Id)) {
                #region 修改
                StringBuilder strSql = new StringBuilder();
                strSql.AppendFormat("SELECT A.FID " +
                                       " FROM {0} A " +
                                       "LEFT JOIN {0}_L B ON A.FID=B.FID AND B.FLOCALEID={1}",
                                       "T_BAS_BillFormParameter", ctx.UserLocale.LCID);
                // FID<>@FID keeps the layout being edited from matching its own name. Because
                // B.FNAME is tested in WHERE, a match needs a localized row in the user's locale.
                strSql.Append(" WHERE A.FFormID = @FFormID AND A.FID<>@FID AND (A.FUserId = @FUserId OR A.FUserId=-1) AND B.FNAME=@FNAME");

                List<SqlParam> param = new List<SqlParam>();
                param.Add(new SqlParam("@FFormID", KDDbType.String, _model.FormId));
                param.Add(new SqlParam("@FID", KDDbType.String, _model.Id));
                param.Add(new SqlParam("@FUserId", KDDbType.Int64, ctx.UserId));
                param.Add(new SqlParam("@FNAME", KDDbType.String,_model.Name.ToString()));

                object result = DBUtils.ExecuteScalar(ctx, strSql.ToString(), param);
                if (!ObjectUtils.IsNullOrEmpty(result)) {
                    throw new KDBusinessException("99999", ResManager.LoadKDString("已经存在相同的布局方案名称，请使用其他名称。",
                    "002002030008086", SubSystemType.DYNAMICFORM));
                }

                BusinessDataReader reader = new BusinessDataReader(ctx);
                DynamicObject dyno = null;
                // A load that throws leaves _modelToSave null, so the incoming object itself
                // becomes the row to save and the ownership check below is skipped.
                try {
                    dyno = reader.LoadSingle(_model.Id, obj.GetDataEntityType(), false) as DynamicObject;
                    _modelToSave = new BillCustomLayout(dyno);
                }
                catch  //找不到源数据，当作是新增
                {
                    dyno = obj;
                }
                if (_modelToSave != null && _modelToSave.UserId_Id != ctx.UserId) {
                    throw new KDBusinessException("99999", ResManager.LoadKDString("当前应用的布局方案是其他人共享的，不能覆盖，请另存方案。",
                    "002002030008089", SubSystemType.DYNAMICFORM));
                }
                if (_modelToSave == null) {
                    _modelToSave = new BillCustomLayout(dyno);
                }
                // Only these five values are copied onto the stored row; owner, form and bill type
                // keep their stored values.
                _modelToSave.IsDefault = _model.IsDefault;
                _modelToSave.IsShare = _model.IsShare;  //共享
                _modelToSave.Name = _model.Name;
                _modelToSave.Parameters = _model.Parameters;
                _modelToSave.IsApplyAllType = _model.IsApplyAllType; //设置适用于所有单据类型

                #endregion
            }
            else {
                #region 新增
                // The new id is set before the name check and is later used to exclude this row
                // when other defaults are cleared.
                _model.Id = SequentialGuid.NewGuid().ToString();
                _modelToSave = _model;
                StringBuilder strSql = new StringBuilder();
                strSql.AppendFormat("SELECT A.FID " +
                                       " FROM {0} A " +
                                       "LEFT JOIN {0}_L B ON A.FID=B.FID AND B.FLOCALEID={1}",
                                       "T_BAS_BillFormParameter", ctx.UserLocale.LCID);
                strSql.Append(" WHERE A.FFormID = @FFormID ");
                strSql.Append(" AND ");
                strSql.Append(" (A.FUserId = @FUserId OR A.FUserId=-1)");
                strSql.Append(" AND B.FNAME=@FNAME");

                List<SqlParam> param = new List<SqlParam>();
                param.Add(new SqlParam("@FFormID", KDDbType.String, _model.FormId));
                param.Add(new SqlParam("@FUserId", KDDbType.Int64, ctx.UserId));
                param.Add(new SqlParam("@FNAME", KDDbType.String, _model.Name.ToString()));

                object result = DBUtils.ExecuteScalar(ctx, strSql.ToString(), param);
                if (!ObjectUtils.IsNullOrEmpty(result)) {
                    throw new KDBusinessException("99999", ResManager.LoadKDString("已经存在相同的布局方案名称，请使用其他名称。",
                    "002002030008086", SubSystemType.DYNAMICFORM));
                }
                #endregion
            }

            // Clearing other defaults, writing the row and updating the default list commit
            // together. The cache is cleared only after the scope ends.
            using (var trans = new KDTransactionScope(TransactionScopeOption.Required)) //保证数据一致性
            {
                if (_modelToSave.IsDefault) {
                    // 如果要保存为默认方案的话，先把该用户下该单据的其他默认方案取消
                    StringBuilder strSql2 = new StringBuilder();
                    strSql2.AppendFormat("UPDATE {0} SET FISDEFAULT='0' ",
                        "T_BAS_BillFormParameter");
                    // Only the caller's own defaults for this form with the same apply-to-all flag
                    // are cleared. For example, saving an apply-to-all default leaves the caller's
                    // bill-type-specific defaults in place.
                    strSql2.Append(" WHERE FFormID = @FFormID AND FUserId = @FUserId AND FID<>@FID AND FISAPPLYALLTYPE=@FISAPPLYALLTYPE");
                    List<SqlParam> param2 = new List<SqlParam>();

                    param2.Add(new SqlParam("@FFormID", KDDbType.String, _modelToSave.FormId));
                    param2.Add(new SqlParam("@FUserId", KDDbType.Int64, ctx.UserId));
                    param2.Add(new SqlParam("@FID", KDDbType.String, _modelToSave.Id));  //FID !=@FID
                    param2.Add(new SqlParam("@FISAPPLYALLTYPE",KDDbType.String, _modelToSave.IsApplyAllType ? "1" : "0"));  // 1 表示是适合于所有单据类型
                    // The bill-type filter is added only for a layout that is not apply-to-all and
                    // has a bill type, so such a save clears only defaults of that bill type.
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(_model.BillTypeId) && !_modelToSave.IsApplyAllType) {
                        strSql2.Append(" AND FBillTypeId =@FBillTypeId ");
                        param2.Add(new SqlParam("@FBillTypeId", KDDbType.String, _modelToSave.BillTypeId));
                    }
                    DBUtils.Execute(ctx, strSql2.ToString(), param2);
                }
                // AutoSetPrimaryKey fills keys the object still lacks before BusinessDataWriter
                // saves it.
                SequenceReader reader = new SequenceReader(ctx);
                reader.AutoSetPrimaryKey(new DynamicObject[] { (DynamicObject)_modelToSave }, obj.DynamicObjectType);
                BusinessDataWriter writer = new BusinessDataWriter(ctx);
                writer.Save(new DynamicObject[] { (DynamicObject)_modelToSave });
                if ((!ObjectUtils.IsNullOrEmptyOrWhiteSpace(_modelToSave.Id))) {
                    // isCancel is passed as !IsDefault, so saving a non-default layout removes its
                    // id from the caller's default list, and saving a default one adds it.
                    UpdateCustomLayoutParam(ctx, _modelToSave.Id, _modelToSave.FormId, _modelToSave.BillTypeId, !_modelToSave.IsDefault, _modelToSave.IsApplyAllType);
                }
                trans.Complete();
            }
            ClearBillFormParamCache(ctx, _modelToSave.FormId);
        }

        /// <summary>
        /// Always returns a new layout object. Its Id and Parameters are filled only when a match
        /// is found; errors are logged and an empty layout is returned.
        /// </summary>
        public DynamicObject LoadDefaultLayout(Context ctx, BusinessInfo info, string formId, string billTypeId)
        {
            DynamicObject voucherTemplate = new DynamicObject(info.GetDynamicObjectType());
            
            BillCustomLayout BCL = new BillCustomLayout(voucherTemplate);
            try {
                // fids is the caller's default-layout id list for this form. The layout list is
                // cached per form for all users, so the filter below picks out what this user may
                // see.
                List<string> fids = GetCustomLayoutParam(ctx, formId);
                List<BillCustomLayout> list = GetBillFormParamCache(ctx, formId);
                // A layout is a candidate if it is in the caller's default list and is owned by
                // the caller, shared or preset, or if it is owned by the caller or preset and
                // flagged IsDefault in its row.
                var userList = list.Where(a =>
                (fids !=null && fids.Contains(a.Id) && (a.UserId_Id == ctx.UserId || a.IsShare ||a.UserId_Id == -1))||//共享的布局方案，针对当前用户
                //非共享的布局方案
               ((a.UserId_Id == ctx.UserId || a.UserId_Id == -1) && a.IsDefault ))
                    .ToList();
                // The first choice is a layout for this exact bill type, either one with a
                // positive owner id or a preset layout the caller put in the default list.
                // FirstOrDefault takes whichever comes first in the cached list.
                var layoutModel = userList.FirstOrDefault(a => !a.IsApplyAllType && a.BillTypeId == billTypeId && (a.UserId_Id > 0 || (a.UserId_Id == -1 && fids.Contains(a.Id))));
                if (layoutModel == null) {
                    // The second choice is an apply-to-all layout under the same ownership rule.
                    layoutModel = userList.FirstOrDefault(a => a.IsApplyAllType && (a.UserId_Id > 0 || (a.UserId_Id == -1 && fids.Contains(a.Id))));
                }
                if (layoutModel == null) {
                    // If the caller has no choice of their own, a preset layout for this bill type
                    // is taken. It is in the candidate list through its IsDefault flag or the
                    // default list.
                    layoutModel = userList.FirstOrDefault(a => !a.IsApplyAllType && a.UserId_Id == -1 && a.BillTypeId == billTypeId);
                }
                if (layoutModel == null) {
                    // The last choice is a preset apply-to-all layout.
                    layoutModel = userList.FirstOrDefault(a => a.IsApplyAllType && a.UserId_Id == -1);
                }
                if (layoutModel != null) {
                    BCL.Id = layoutModel.Id;
                    BCL.Parameters = layoutModel.Parameters;
                }

            }
            catch (Exception ex) {
                Logger.Error("LoadDefautLayout", "LoadDefautLayout Error", ex);
            }
            return BCL as DynamicObject;
        }

        /// <summary>
        /// Reads the chosen layout's bill type and apply-to-all flag first, and returns without
        /// changes if the id has no row.
        /// </summary>
        public void SetDefaultLayout(Context ctx, string Id, BusinessInfo info)
        {
            string sqlSetBillType = string.Format("SELECT FBILLTYPEID,FIsApplyAllType FROM {0} WHERE FID=@FID", "T_BAS_BillFormParameter");
            string billTypeId = "";
            bool isApplyAllType = false;
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sqlSetBillType, new SqlParam("@FID", KDDbType.String, Id))) {
                if (reader.Read()) {
                    billTypeId = DBReaderUtils.GetString(reader, "FBILLTYPEID");
                    isApplyAllType = Convert.ToBoolean(Convert.ToInt32(reader["FIsApplyAllType"]));
                }
                else {
                    return;
                }
            }
            // Resetting the old defaults and setting the new one happen in a single transaction.
            // The reset is limited to the layouts of this form.
            using (var trans = new KDTransactionScope(TransactionScopeOption.Required)) {
                // 如果要保存为默认方案的话，先把该用户下该单据的其他默认方案取消
                string sql = string.Format("UPDATE {0} SET FISDEFAULT=@FISDEFAULT WHERE FFormID=@FFormID AND FUSERID=@FUSERID AND FIsApplyAllType=@FIsApplyAllType",
                    "T_BAS_BillFormParameter");
                List<SqlParam> param = new List<SqlParam>();
                param.Add(new SqlParam("@FISDEFAULT", KDDbType.String, "0"));
                param.Add(new SqlParam("@FFormID", KDDbType.String, info.GetForm().Id));
                param.Add(new SqlParam("@FUSERID", KDDbType.Int64, ctx.UserId));
                param.Add(new SqlParam("@FIsApplyAllType", KDDbType.String, isApplyAllType ? "1" : "0"));
                if (!isApplyAllType && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(billTypeId)) {
                    sql = sql + " AND FBILLTYPEID=@FBILLTYPEID";
                    param.Add(new SqlParam("@FBILLTYPEID", KDDbType.String, billTypeId));
                }
                // Clears the caller's other defaults with the same apply-to-all flag, narrowed to
                // the bill type when the layout is bill-type specific.
                DBUtils.Execute(ctx, sql, param);
                // The FUSERID filter means a shared or preset layout is not flagged in its row. It
                // still enters the caller's default list below, and LoadDefaultLayout finds it
                // through that list.
                string sql1 = string.Format("UPDATE {0} SET FISDEFAULT=1 WHERE FID=@FID AND FUSERID=@FUSERID", "T_BAS_BillFormParameter");
                param = new List<SqlParam>();
                param.Add(new SqlParam("@FID", KDDbType.String, Id));
                param.Add(new SqlParam("@FUSERID", KDDbType.Int64, ctx.UserId));
                DBUtils.Execute(ctx, sql1, param);
                UpdateCustomLayoutParam(ctx, Id, info.GetForm().Id, billTypeId, false, isApplyAllType);
                trans.Complete();
            }
            // The layout cache is cleared after commit, so readers after this call reload the new
            // flags.
            ClearBillFormParamCache(ctx, info.GetForm().Id);
        }

        /// <summary>
        /// Clears the flag on the caller's own row and removes the id from the default list. The
        /// bill type " " is ignored on the cancel path.
        /// </summary>
        public void CancelDefaultLayout(Context ctx, string Id, BusinessInfo info)
        {
            using (var trans = new KDTransactionScope(TransactionScopeOption.Required)) {
                List<SqlParam> param = new List<SqlParam>();
                string sql1 = string.Format("UPDATE {0} SET FISDEFAULT=0 WHERE FID=@FID AND FUSERID=@FUSERID", "T_BAS_BillFormParameter");
                param = new List<SqlParam>();
                param.Add(new SqlParam("@FID", KDDbType.String, Id));
                param.Add(new SqlParam("@FUSERID", KDDbType.Int64, ctx.UserId));
                DBUtils.Execute(ctx, sql1, param);
                UpdateCustomLayoutParam(ctx, Id, info.GetForm().Id, " ", true, false);
                trans.Complete();
            }
            ClearBillFormParamCache(ctx, info.GetForm().Id);
        }

        /// <summary>
        /// Returns the id list of the cached reader. For example, a stored value
        /// "&lt;DefaultCustomLayout&gt;A,B&lt;/DefaultCustomLayout&gt;" yields [A, B].
        /// </summary>
        public List<string> GetUserDefaultCustomLayouts(Context ctx, string formId)
        {
            return GetCustomLayoutParam(ctx, formId);
        }

        /// <summary>
        /// One key per user and form; for example, user 100 and form F1 give
        /// "DefaultCustomLayout:100:F1".
        /// </summary>
        private string GetCustomLayoutIdCacheKey(Context ctx, string formId)
        {
            string key = string.Format("DefaultCustomLayout:{0}:{1}", ctx.UserId, formId);
            return key;
        }

        /// <summary>
        /// Rewrites the caller's default-list row for the form. Clearing the cache first makes
        /// GetCustomLayoutParam read the stored value, not a cached copy. The changed list is
        /// written back with an upsert, so later reads reload from the database.
        /// </summary>
        private void UpdateCustomLayoutParam(Context ctx, string Id, string formId, string billTypeId, bool isCancel = false, bool isApplyAllType = false)
        {
            string key = GetCustomLayoutIdCacheKey(ctx, formId);
            CacheUtil.ClearRCache(ctx.DBId, this.GetType().Namespace, key);

            List<string> fids = GetCustomLayoutParam(ctx, formId);
            if (isCancel)  //取消默认
            {
                // Removing an id that is not in the list leaves the list unchanged.
                fids.Remove(Id);
            }
            else {
                // The lookup runs only for a non-empty list, since an empty IN () list would not
                // be valid SQL.
                if (fids != null && fids.Count > 0) {
                    //先检查存在的Fid，再检查那些布局的数据是否有效，单据type或是普通的，无效的从列表中移除
                    if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(billTypeId)) {
                        // A blank bill type is compared as a single space.
                        billTypeId = " ";
                    }
                    List<SqlParam> fidParams = new List<SqlParam>();
                    for (int idx = 0; idx < fids.Count; idx++) {
                        fidParams.Add(new SqlParam("@FID" + idx, KDDbType.String, fids[idx]));
                    }
                    // Each stored id gets its own numbered parameter, @FID0, @FID1 and so on,
                    // matching the placeholders joined into the IN list.
                    string sql = string.Format("SELECT FID,FISAPPLYALLTYPE,FBILLTYPEID FROM {0} WHERE FID IN({1})", "T_BAS_BillFormParameter", string.Join(",", fids.Select((a, idx) => "@FID" + idx)));
                    List<string> validFids = new List<string>();
                    using (var reader = DBUtils.ExecuteReader(ctx, sql, fidParams)) {
                        while (reader.Read()) {
                            validFids.Add(reader["FID"].ToString());
                            bool isApplyAllTypeValue = Convert.ToBoolean(Convert.ToInt32(reader["FISAPPLYALLTYPE"]));
                            // Drops a stored default that the new one replaces. This applies when
                            // the stored layout has the same bill type and the same apply-to-all
                            // flag, or when both are apply-to-all. Example: stored [A, B], A for
                            // bill type T1 and not apply-to-all, B apply-to-all; adding C for T1
                            // that is not apply-to-all removes A and keeps B, giving [B, C].
                            if ((reader["FBILLTYPEID"].ToString() == billTypeId && isApplyAllTypeValue == isApplyAllType) || (isApplyAllTypeValue && isApplyAllType != false)) {
                                fids.Remove(reader["FID"].ToString());
                            }
                        }
                    }
                    // Ids whose layout row no longer exists are pruned as well.
                    fids.RemoveAll(a => !validFids.Contains(a));
                }
                // Because of this check the id is added once, after any entry it replaced was
                // removed.
                if (!fids.Contains(Id)) {
                    fids.Add(Id);
                }
            }
            // Stored as the ids wrapped in the tag pair that GetCustomLayoutParam parses; an empty
            // list stores the bare tags.
            string fidString = string.Join(",", fids);
            fidString = "<" + "DefaultCustomLayout" + ">" + fidString + "</" + "DefaultCustomLayout" + ">";
            // Updates the row for this user, key and form if one exists, otherwise inserts it. The
            // new GUID in @FID is used only on insert.
            string sqlUpdate = @"IF EXISTS(
                             SELECT 1 FROM T_BAS_USERPARAMETER
                             WHERE FKEY='DefaultCustomLayout' AND  FUSERID=@FUSERID AND FPARAMETEROBJID=@FPARAMETEROBJID
                             )
                             BEGIN
                             UPDATE   T_BAS_USERPARAMETER set FPARAMETERS=@FPARAMETERS
                             WHERE FKEY='DefaultCustomLayout' AND  FUSERID=@FUSERID AND FPARAMETEROBJID=@FPARAMETEROBJID
                             END
                             ELSE
                            BEGIN
                            INSERT INTO T_BAS_USERPARAMETER(FID,FKEY,FUSERID,FPARAMETEROBJID,FPARAMETERS)
                            VALUES(@FID,'DefaultCustomLayout',@FUSERID,@FPARAMETEROBJID,@FPARAMETERS)
                            END";
            List<SqlParam> paramUpdate = new List<SqlParam>() {
                new SqlParam("@FPARAMETERS", KDDbType.String, fidString),
                new SqlParam("@FUSERID", KDDbType.Int64, ctx.UserId),
                new SqlParam("@FPARAMETEROBJID", KDDbType.String, formId),
                new SqlParam("@FID", KDDbType.String, SequentialGuid.NewGuid().ToString())};
            DBUtils.Execute(ctx, sqlUpdate, paramUpdate);
        }

        /// <summary>
        /// 获取当前用户，当前报表的默认布局参数 FID
        /// </summary>
        private List<string> GetCustomLayoutParam(Context ctx, string formId)
        {
            // An empty result is cached too, so a user without a stored row does not trigger a
            // query on every call.
            string key = GetCustomLayoutIdCacheKey(ctx, formId);
            object value = CacheUtil.GetRCache(ctx.DBId, this.GetType().Namespace, key);
            if (value != null) {
                return value as List<string>;
            }
            List<string> result = new List<string>();
            string sql = string.Format(@" SELECT FPARAMETERS FROM T_BAS_USERPARAMETER
                                        WHERE FKEY='DefaultCustomLayout' AND FUSERID=@FUSERID AND FPARAMETEROBJID=@FPARAMETEROBJID", ctx.UserId, formId);
            List<SqlParam> param = new List<SqlParam>(){
                new SqlParam("@FUSERID",KDDbType.Int64,ctx.UserId),
                new SqlParam("@FPARAMETEROBJID",KDDbType.AnsiString,formId)};
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, param)) {
                if (reader.Read()) {
                    string parameterXml = DBReaderUtils.GetString(reader, "FPARAMETERS");
                    // The tag name is 19 characters, so the list starts 21 characters after the
                    // opening tag. Length subtracts 21 from the closing tag's index, which gives
                    // the list length when the opening tag starts the value. For
                    // "<DefaultCustomLayout>A,B</DefaultCustomLayout>": start 21, closing tag at
                    // 24, length 3, giving "A,B".
                    int startIndex = parameterXml.IndexOf("<" + "DefaultCustomLayout" + ">") + "DefaultCustomLayout".Length + 2;
                    int length = parameterXml.IndexOf("</" + "DefaultCustomLayout" + ">") - ("DefaultCustomLayout".Length + 2);
                    // A value without a closing tag gives IndexOf -1 and a negative length, so the
                    // result stays an empty list. Empty entries are dropped by the split.
                    if (length >= 0) {
                        result = parameterXml.Substring(startIndex, length).Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
                    }
                }
                reader.Close();
            }
            CacheUtil.SetRCache(ctx.DBId, this.GetType().Namespace, key, result);
            return result;
        }

        /// <summary>
        /// The key holds the form only, so the cached layout list is shared by all users of the
        /// form.
        /// </summary>
        private string GetBillFormParamCacheKey(string formId)
        {
            string key = string.Format("BillFormParamByForm:{0}", formId);
            return key;
        }

        /// <summary>
        /// Every write path calls this after its changes so the next read of the form's layout list
        /// comes from the database.
        /// </summary>
        private void ClearBillFormParamCache(Context ctx, string formId)
        {
            string key = GetBillFormParamCacheKey(formId);
            CacheUtil.ClearRCache(ctx.DBId, this.GetType().Namespace, key);
        }

        /// <summary>
        /// Loads every layout row of the form with the fields LoadDefaultLayout needs, wraps each
        /// as a BillCustomLayout and caches the list until a write clears it.
        /// </summary>
        private List<BillCustomLayout> GetBillFormParamCache(Context ctx, string formId)
        {
            string key = GetBillFormParamCacheKey(formId);
            object value = CacheUtil.GetRCache(ctx.DBId, this.GetType().Namespace, key);
            if (value != null) {
                return value as List<BillCustomLayout>;
            }

            BusinessDataReader reader = new BusinessDataReader(ctx);
            List<SelectorItemInfo> selectorItemCache = new List<SelectorItemInfo>();
            selectorItemCache.Add(new SelectorItemInfo("FID"));
            selectorItemCache.Add(new SelectorItemInfo("FISAPPLYALLTYPE"));
            selectorItemCache.Add(new SelectorItemInfo("FBILLTYPEID"));
            selectorItemCache.Add(new SelectorItemInfo("FPARAMETERS"));
            selectorItemCache.Add(new SelectorItemInfo("FUSERID"));
            selectorItemCache.Add(new SelectorItemInfo("FISAPPLYALLTYPE"));
            selectorItemCache.Add(new SelectorItemInfo("FISSHARE"));
            selectorItemCache.Add(new SelectorItemInfo("FISDEFAULT"));
            OQLFilter filter = new OQLFilter();
            // The form id is placed in the filter text with single quotes doubled, so O'K becomes
            // 'O''K'; a null form id becomes an empty string.
            filter.Add(new OQLFilterHeadEntityItem() { FilterString = $" FFORMID ='{(formId ?? "").Replace("'", "''")}' " });
            var objs = reader.Load("BOS_BillFormParameter", selectorItemCache, filter);
            List<BillCustomLayout> list = new List<BillCustomLayout>();
            foreach (var voucherTemplate in objs) {
                // Null entries from the load are skipped.
                if (voucherTemplate != null) {
                    BillCustomLayout BCL = new BillCustomLayout(voucherTemplate);
                    list.Add(BCL); 
                }
            }
            CacheUtil.SetRCache(ctx.DBId, this.GetType().Namespace, key, list);
            return list;
        }
    }
}
