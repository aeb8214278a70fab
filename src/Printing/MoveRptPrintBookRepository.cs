/*
 * Stores the page-splitting ("book") records for report printing. CreateRecord checks a
 * MoveRptPrintParam, builds a header-only record from the BOS_MoveRptNoteRecord metadata, gives it
 * a bill number and a sequence id, and saves it through UpdateRecord. SavePrintData then adds one
 * entry row per book by direct SQL. Each row gets a fresh GUID as its print task id, and the
 * method refuses a second row for the same record, book number and start page. ClearExpiredPage
 * later finds records older than seven days, deletes their persisted pages and marks the records
 * cleared in one transaction. Most failures come back as ResultInfo messages, and exceptions from
 * saving, inserting and clearing are logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Transactions;
using Kingdee.BOS;
using Kingdee.BOS.App;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Log;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Util;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.NotePrint;
using Kingdee.BOS.BusinessEntity;

namespace Kingdee.BOS.App.Core.Printing
{
    /// <summary>
    /// Every method works through the Context given to the constructor, so one instance serves one
    /// user and data center.
    /// </summary>
    class MoveRptPrintBookRepository
    {
        /// <summary>
        /// Passed to each metadata, time, sequence, save and SQL call; it also supplies the
        /// creator's UserId.
        /// </summary>
        private readonly Context Ctx;

        public MoveRptPrintBookRepository(Context ctx)
        {
            this.Ctx = ctx;
        }

        /// <summary>
        /// 报表创建的画册记录
        /// </summary>
        private class MoveRptNoteRecord
        {
            /// <summary>
            /// 表单标识
            /// </summary>
            public const string FormId = "BOS_MoveRptNoteRecord";

            /// <summary>
            /// 表字段
            /// </summary>
            public static class Field
            {
                public const string Fid = "Fid";
                public const string FMoveRptId = "FMoveRptId";
                public const string FNoteTemplateId = "FNoteTemplateId";
                public const string FBookPageLimit = "FBookPageLimit";
                public const string FCreatorId = "FCreatorId";
                public const string FCreateDate = "FCreateDate";
                public const string FBillStatus = "FBillStatus";
                public const string FTitleExpression = "FTitleExpression";
                public const string FTitlePersistent = "FTitlePersistent";
            }

            /// <summary>
            /// 记录自动生成章数的状态
            /// </summary>
            public enum RuntStatus
            {
                /// <summary>
                /// 创建
                /// </summary>
                Create = 0,
                /// <summary>
                /// 运行中
                /// </summary>
                Running = 1,
                /// <summary>
                /// 已完成
                /// </summary>
                Completed = 2,
                /// <summary>
                /// 失败
                /// </summary>
                Failure = 3
            }

            /// <summary>
            /// 表
            /// </summary>
            public static class Table
            {
                /// <summary>
                /// 单据头表
                /// </summary>
                public const string BillHead = "T_BOS_MoveRptBookPrint";
                /// <summary>
                /// 单据实体表
                /// </summary>
                public const string Entity = "T_BOS_MoveRptBookEntry";
                /// <summary>
                /// 单据内容表
                /// </summary>
                public const string Detail = "T_BOS_PrintTaskDetail";
            }
        }

        /// <summary>
        /// 创建打印记录
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public ResultInfo<DynamicObject> CreateRecord(MoveRptPrintParam param)
        {
            // Only null is rejected here, so an empty FormId or TemplateId passes and is written
            // as the reference value.
            if (null == param || null == param.FormId || null == param.TemplateId)
            {
                return new ResultInfo<DynamicObject>("MoveRptPrintParam,FormId or TemplateId is null");
            }
            // A page limit of 0 or below is refused; for example, an input of 0 returns an error
            // naming that value.
            if (param.BookPageLimit <= 0)
            {
                return new ResultInfo<DynamicObject>(string.Format(@"MoveRptPrintParam.BookPageLimit, Need To More Than Zero; Input:{0}", param.BookPageLimit));
            }
            // The title expression needs at least one non-whitespace character. TitlePersistent is
            // not checked and may be null.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(param.TitleExpression))
            {
                return new ResultInfo<DynamicObject>(string.Format(@"MoveRptPrintParam.TitleExpression is None or Empty or WhileSpace", param.BookPageLimit));
            }
            MetaDataService metaService = new MetaDataService();
            // The metadata is loaded by the fixed record form id, not by param.FormId; the "as"
            // cast yields null when the loaded object is not FormMetadata.
            FormMetadata metaData = metaService.Load(Ctx, MoveRptNoteRecord.FormId, true) as FormMetadata;
            if (null == metaData)
            {
                return new ResultInfo<DynamicObject>(string.Format(@"metaData is null, input FormId:{0}", param.FormId));
            }

            // The single parameter is wrapped in a list so the batch builder can be reused; the
            // builder returns null when required fields are missing from the metadata.
            var dataObjList = this.CreateMoveRptPrintObj(metaData, new List<MoveRptPrintParam> { param });
            if (null == dataObjList || dataObjList.Count <= 0)
            {
                return new ResultInfo<DynamicObject>("MoveRptPrintBookRepository.CreateMoveRptPrintObj, CreateRecord Error");
            }
            // Only the first built object is saved, and the caller receives the result of the
            // save.
            return this.UpdateRecord(dataObjList[0]);
        }

        /// <summary>
        /// 动态构建表单单据头和子单据体业务对象
        /// </summary>
        /// <param name="metaData"></param>
        /// <returns></returns>
        private BusinessInfo CreateHeadSubBusinessInfo(FormMetadata metaData)
        {
            // Entity 0 is taken as the bill head. Its field keys are collected so the sub business
            // info covers only header fields, while entry rows are written separately by
            // SavePrintData.
            Entity bosBillHead = metaData.BusinessInfo.GetEntity(0);
            List<string> fieldKeys = new List<string>();
            foreach (Field field in bosBillHead.Fields)
            {
                // Null fields are skipped so GetSubBusinessInfo receives only real keys.
                if (null != field)
                {
                    fieldKeys.Add(field.Key);
                }
            }
            //只取单据体的Key，不取单据体对应的字段部分
            BusinessInfo headSubObj = metaData.BusinessInfo.GetSubBusinessInfo(fieldKeys);
            return headSubObj;
        }

        /// <summary>
        /// 构建实体档案对象集合 动态构建表单单据头和子单据体业务对象
        /// </summary>
        /// <param name="paramList"></param>
        /// <returns></returns>
        private List<DynamicObject> CreateMoveRptPrintObj(FormMetadata metaData,List<MoveRptPrintParam> paramList)
        {
            // The three reference fields are found by key and cast; if any lookup or cast fails,
            // the method returns null and CreateRecord reports an error.
            CreaterField creator = metaData.BusinessInfo.GetField("FCreatorId") as CreaterField;
            BaseDataField rptId = metaData.BusinessInfo.GetField("FMoveRptId") as BaseDataField;
            BaseDataField temId = metaData.BusinessInfo.GetField("FNoteTemplateId") as BaseDataField;
            if (null == rptId || null == temId || null == creator)
            {
                return null;
            }
            // The server time is read once before the loop, so every record in one batch gets the
            // same create date.
            DateTime sysData = new TimeService().GetSystemDateTime(this.Ctx);
            List<DynamicObject> dataObjList = new List<DynamicObject>();
            BusinessInfo headSubObj = CreateHeadSubBusinessInfo(metaData);
            foreach (var param in paramList)
            {
                // Each object is typed from the header-only business info, so it has no entry
                // collections.
                DynamicObject dataObj = new DynamicObject(headSubObj.GetDynamicObjectType());
                //报表标识
                rptId.RefIDDynamicProperty.SetValue(dataObj, param.FormId);
                //套打模板
                temId.RefIDDynamicProperty.SetValue(dataObj, param.TemplateId);
                //每册页数上限
                dataObj["FBookPageLimit"] = param.BookPageLimit;
                //创建日期
                dataObj["FCreateDate"] = sysData;
                //创建人
                creator.RefIDDynamicProperty.SetValue(dataObj, Ctx.UserId);
                //单据状态
                dataObj["FBillStatus"] = 0;
                // Both title values are stored as strings through Object2String.
                dataObj["FTitleExpression"] = ObjectUtils.Object2String(param.TitleExpression);
                dataObj["FTitlePersistent"] = ObjectUtils.Object2String(param.TitlePersistent);
                dataObjList.Add(dataObj);
            }
            // Bill numbers are assigned before ids; a numbering failure is logged inside
            // UpdateBillNo and does not stop the build.
            this.UpdateBillNo(metaData, dataObjList);

            DBService dbService = new DBService();
            // One sequence value is reserved per object from the header table, and the values are
            // matched to the objects by index; for two objects, ids[0] goes to the first and
            // ids[1] to the second.
            int[] ids = dbService.GetSequenceInt32(this.Ctx, "T_BOS_MoveRptBookPrint", dataObjList.Count);
            for (int i = 0; i < dataObjList.Count; i++)
            {
                DynamicObject obj = dataObjList[i];
                if (null != obj)
                {
                    // The id is written into property 0 of the dynamic type, which is treated here
                    // as the record's primary key.
                    obj[0] = ids[i];
                }
            }

            return dataObjList;
        }

        /// <summary>
        /// 更新编码
        /// </summary>
        /// <param name="metaData"></param>
        /// <param name="dataObjList"></param>
        private void UpdateBillNo(FormMetadata metaData,List<DynamicObject> dataObjList)
        {
            try
            {
                // Without a bill number field on the form the objects are left unnumbered.
                Field billNoField = metaData.BusinessInfo.GetBillNoField();
                if (null == billNoField)
                {
                    return;
                }
                string billNoFieldName = billNoField.PropertyName;
                Dictionary<string, object> options = new Dictionary<string, object>
                {
                    { "CodeTime", 1 },
                    { "UpdateMaxNum", 1 },
                };
                BusinessDataService server = new BusinessDataService();
                List<BillNoInfo> billNoList = server.GetBillNo(this.Ctx,
                    metaData.BusinessInfo, dataObjList.ToArray(), options);
                // Numbers are applied by position only when the service returns exactly one entry
                // per object, and empty numbers are skipped, so a short list leaves every object
                // unnumbered.
                if (null != billNoList && billNoList.Count == dataObjList.Count)
                {
                    for (int i = 0; i < dataObjList.Count; i ++)
                    {
                        if (!string.IsNullOrEmpty(billNoList[i].BillNo))
                        {
                            dataObjList[i][billNoFieldName] = billNoList[i].BillNo;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Errors are logged and swallowed, so the record can still be saved without a bill
                // number.
                Logger.Error("MoveRptPrintBookRepository", "BillNo", ex);
            }
        }

        /// <summary>
        /// 更新数据
        /// </summary>
        /// <param name="recordObj"></param>
        /// <returns></returns>
        public ResultInfo<DynamicObject> UpdateRecord(DynamicObject recordObj)
        {
            // Save takes an array, so the single record is wrapped.
            DynamicObject[] objList = new DynamicObject[] { recordObj };
            try
            {
                BusinessDataService server = new BusinessDataService();
                DynamicObject[] result = server.Save(this.Ctx, objList);
                // An empty or null save result counts as failure even when no exception was
                // thrown.
                if (null == result || result.Length <= 0)
                {
                    return new ResultInfo<DynamicObject>("Save MoveRptPrintRecord Error");
                }
                // On success the message is empty, the first saved object is returned, and the
                // flag is true.
                return new ResultInfo<DynamicObject>("", result[0],true);
            }
            catch (Exception ex)
            {
                Logger.Error("MoveRptPrintBookRepository.UpdateRecord", ex.Message, ex);
                // The caller gets both the exception message and its stack trace in the result
                // text.
                return new ResultInfo<DynamicObject>(string.Format("Msg:{0}\r\n StackTrace:{1}", ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// 保存打印记录
        /// 此方法是一个对象一个对象插入避免DynamicObject序列化会有多个对象关联引起的符合行，出现脏数据等问题
        /// </summary>
        /// <param name="moveRptPrintData"></param>
        /// <returns></returns>
        public ResultInfo<string> SavePrintData(MoveRptPrintData moveRptPrintData)
        {
            // A null input is refused before any sequence value is taken.
            if (null == moveRptPrintData)
            {
                return new ResultInfo<string>("MoveRptPrintData is null");
            }
            DBService dbService = new DBService();
            // A new FEntryId is reserved from the entry table's sequence; it is taken before the
            // duplicate check.
            int[] ids = dbService.GetSequenceInt32(this.Ctx, MoveRptNoteRecord.Table.Entity, 1);
            if (null == ids || ids.Length <= 0)
            {
                return new ResultInfo<string>("GetSequenceInt32 is null");
            }
            int fId = ids[0];
            List<SqlParam> exitParams = new List<SqlParam>();
            // FID here is the parent record's id, not the new entry id.
            exitParams.Add(new SqlParam("@FID",Kingdee.BOS.KDDbType.Int32, moveRptPrintData.RecordId));
            exitParams.Add(new SqlParam("@FBookNumber", Kingdee.BOS.KDDbType.Int32, moveRptPrintData.BookNumber));
            exitParams.Add(new SqlParam("@FPageStartIndex", Kingdee.BOS.KDDbType.Int32, moveRptPrintData.StartPageNumber));
            // The key (record id, book number, start page) must be unique. For example, if record
            // 5 already has book 2 starting at page 101, the call returns an error and inserts
            // nothing.
            string existQry = string.Format(@"SELECT FID FROM {0} WHERE FID=@FID AND FBookNumber=@FBookNumber AND FPageStartIndex = @FPageStartIndex"
                , MoveRptNoteRecord.Table.Entity);
            // The reader is closed before the insert runs.
            using (IDataReader existReader = DBUtils.ExecuteReader(this.Ctx, existQry, exitParams))
            {
                if (existReader.Read())
                {
                    string errMsg = string.Format(@"BookNumber And StartIndex Is Exist, FID:{0}, FBookNumber:{1}, FPageStartIndex:{2}"
                        ,moveRptPrintData.RecordId, moveRptPrintData.BookNumber, moveRptPrintData.StartPageNumber);
                    return new ResultInfo<string>(errMsg);
                }
            }

            // A new GUID serves as the print task id. It is returned on success, and
            // ClearExpiredPage later uses it to find and delete the persisted pages.
            string extIdFmt = System.Guid.NewGuid().ToString();
            string qryFmt = string.Format(@"INSERT INTO {0} (FID,FEntryId,FPrintTaskId,FBookNumber,FReportTitle,FPageStartIndex,FPageEndIndex)
                VALUES (@FID, @FEntryId, @FPrintTaskId, @FBookNumber, @FReportTitle, @FPageStartIndex, @FPageEndIndex)"
                , MoveRptNoteRecord.Table.Entity);
            List<SqlParam> paraList = new List<SqlParam>();
            paraList.Add(new SqlParam("@FID", Kingdee.BOS.KDDbType.Int32, moveRptPrintData.RecordId));
            paraList.Add(new SqlParam("@FEntryId", Kingdee.BOS.KDDbType.Int32, fId));
            paraList.Add(new SqlParam("@FPrintTaskId", Kingdee.BOS.KDDbType.AnsiString,extIdFmt));
            paraList.Add(new SqlParam("@FBookNumber", Kingdee.BOS.KDDbType.Int32, moveRptPrintData.BookNumber));
            paraList.Add(new SqlParam("@FReportTitle", Kingdee.BOS.KDDbType.AnsiString,ObjectUtils.Object2String(moveRptPrintData.Title)));
            paraList.Add(new SqlParam("@FPageStartIndex", Kingdee.BOS.KDDbType.Int32, moveRptPrintData.StartPageNumber));
            paraList.Add(new SqlParam("@FPageEndIndex", Kingdee.BOS.KDDbType.Int32, moveRptPrintData.EndPageNumber));
            try
            {
                // The insert runs on its own, with no explicit transaction around it.
                DBUtils.Execute(this.Ctx, qryFmt, paraList);
                // The GUID is handed back as the result value so the caller can link pages to this
                // entry.
                return new ResultInfo<string>("", extIdFmt, true);
            }
            catch(Exception ex)
            {
                Logger.Error("MoveRptPrintBookRepository.SavePrintData", ex.Message, ex);
                return new ResultInfo<string>(string.Format("Msg:{0}\r\n StackTrace:{1}", ex.Message, ex.StackTrace));
            }
            
        }


        /// <summary>
        /// 清理7天前的页
        /// </summary>
        /// <returns></returns>
        public ResultInfo ClearExpiredPage(DateTime curDate)
        {
            // The cutoff is curDate minus seven days; the query uses a strict less-than, so a
            // record created exactly seven days before curDate is kept.
            DateTime clearData = curDate.AddDays(-7);
            // The LEFT JOIN yields one row per entry, so FID repeats for records with several
            // books. Records whose FCLEARSTATUS is '1' have already been cleared and are skipped.
            string qrySql = @"SELECT T.FID,TL.FPRINTTASKID FROM T_BOS_MoveRptBookPrint T
LEFT JOIN T_BOS_MoveRptBookEntry TL ON T.FID = TL.FID
WHERE FCREATEDATE < @FCREATEDATE  AND FCLEARSTATUS <> '1'";

            SqlParam para = new SqlParam("@FCREATEDATE", KDDbType.DateTime, clearData);
            List<int> delFIDs = new List<int>( );
            List<NotePagePersistentInfo> delExtIds = new List<NotePagePersistentInfo>( );
            using (IDataReader reader = DBUtils.ExecuteReader(this.Ctx, qrySql, para))
            {
                while(reader.Read())
                {
                    // Each row adds its FID even when repeated; duplicates are removed after the
                    // page deletes are built.
                    var fId = DBReaderUtils.GetInt(reader,"FID");
                    var extId = DBReaderUtils.GetString(reader, "FPRINTTASKID");
                    delFIDs.Add(fId);
                    // Every print task id is tagged as a MoveRpt page set for the page repository.
                    delExtIds.Add(new NotePagePersistentInfo(extId, PagePersistentType.MoveRpt));
                }
            }
            // When nothing has expired, success is returned without touching the database.
            if (! delFIDs.Any())
            {
                return new ResultInfo( );
            }
            List<SqlObject> sqlObjs = new List<SqlObject>( );
            foreach (NotePagePersistentInfo extId in delExtIds)
            {
                // Page delete statements are gathered first, so they run before the record updates
                // in the same batch.
                sqlObjs.AddRange(NotePagePersistentRepository.CreateDeletePageSqlObjects(extId));
            }
            // Deduplication gives each record one pair of updates, however many entries it has.
            delFIDs = delFIDs.Distinct().ToList();
            foreach (int FID in delFIDs)
            {
                // The same parameter object is shared by both statements for this FID.
                var sqlpara = new SqlParam("@FID", KDDbType.Int32, FID);
                // Task ids are blanked on all entries of the record, and the header is then marked
                // '1' so the next run's query leaves it out.
                SqlObject sqlObj1 = new SqlObject("UPDATE T_BOS_MoveRptBookEntry SET FPRINTTASKID = '' WHERE FID = @FID", sqlpara);
                sqlObjs.Add(sqlObj1);
                SqlObject sqlObj2 = new SqlObject("UPDATE T_BOS_MOVERPTBOOKPRINT SET FCLEARSTATUS = '1' WHERE FID = @FID", sqlpara);
                sqlObjs.Add(sqlObj2);
            }
            try
            {
                // RequiresNew runs the batch in its own transaction, separate from any ambient
                // one, so all deletes and updates commit together or none do.
                using (KDTransactionScope tx = new KDTransactionScope(TransactionScopeOption.RequiresNew ))
                {
                    DBUtils.ExecuteBatch(this.Ctx, sqlObjs);
                    // Complete is reached only when ExecuteBatch does not throw; otherwise
                    // disposing the scope rolls back every statement.
                    tx.Complete();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("MoveRptPrintBookRepository.ClearExpiredPage", ex.Message, ex);
                // The failure is returned as the exception message with a false flag, and the
                // records stay eligible for the next run.
                return new ResultInfo(ex.Message, false);
            }
            return new ResultInfo();
        }
    }
}
