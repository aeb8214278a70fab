/*
 * Reads and maintains indicator data in T_BAS_TARGETVALUE and the related setting tables, always
 * through parameterized SQL on the caller's context. DeleteTargetValue clears every stored value
 * row of one indicator, and TargetValueSaveService calls it before it writes a fresh set.
 * ManualRun finds the timing-task schedule of an indicator and hands it to TargetScheduleService
 * for an immediate run. GetTargetUseObjectList lists the indicators and dimensions bound to one
 * use object. The two GetTargetValue overloads each read one stored value and turn its value-type
 * code into the enum through SetTargetValueType. The class holds no state, so its methods can be
 * called in any order.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.BusinessEntity.Target;
using Kingdee.BOS.Contracts.Target;
using Kingdee.BOS.Core.Target;
using Kingdee.BOS.Core.Target.Enums;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace Kingdee.BOS.App.Core.Target
{
    /// <summary>
    /// 指标服务类
    /// </summary>
    public class TargetService : ITargetService
    {
        /// <summary>
        /// 根据指标取值类型ID,删除指标取值
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="targetId"></param>
        public void DeleteTargetValue(Context ctx, string targetId)
        {
            // Removes all value rows of the indicator, whatever their dimension or belonging
            // object; when no row matches, the statement simply affects nothing.
            string sql = "DELETE FROM T_BAS_TARGETVALUE WHERE FTARGETID=@FTARGETID";
            List<SqlParam> paramList = new List<SqlParam>()
            {
                new SqlParam("@FTARGETID", KDDbType.AnsiString,targetId),
            };
            DBUtils.Execute(ctx, sql, paramList);
        }
        /// <summary>
        /// 手动执行计算
        /// </summary>
        public ResultInfo ManualRun(Context ctx, string targetId)
        {
            TargetScheduleReader reader = new TargetScheduleReader(ctx);
            // The id array holds only targetId, so the lookup is limited to the timing-task
            // schedules of this one indicator.
            var schedules = reader.GetTargetScheduleList(true, TargetEnums.ExecuteType.TimingTask, new string[] { targetId });
            // A missing schedule is reported as a failed result with a localized message rather
            // than as an exception.
            if (schedules == null || schedules.Count == 0)
            {
                return new ResultInfo()
                {
                    Successful = false,
                    Message = ResManager.LoadKDString("指标计算执行失败，计划任务不存在", "00215132030036138", SubSystemType.BASE)
                };
            }
            TargetScheduleService service = new TargetScheduleService();
            // Only the first schedule found is run and any further entries are ignored; the
            // schedule result's success flag and message are copied into the returned ResultInfo.
            var result = service.ManualRunSchedule(ctx, schedules[0]);
            return new ResultInfo() { Successful = result.IsSuccessful, Message = result.Message };
        }
        /// <summary>
        /// 根据对象获取指标集合
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="objectId"></param>
        public List<TargetUseObjectModel> GetTargetUseObjectList(Context ctx, string objectId)
        {
            List<TargetUseObjectModel> objList = new List<TargetUseObjectModel>();
            // T_BAS_OBJECTDIMEN links indicators (FTARGETID) to use-object rows (FID), and the _L
            // tables are joined on the current user's locale so names come back in that language.
            // T4 is matched on both the dimension id and the same indicator, so a dimension name
            // comes only from that indicator's output dimensions. Because the WHERE clause filters
            // on T3, rows without a use-object entry are dropped despite the LEFT JOIN.
            string sql = @"SELECT T0.FTARGETID, T1.FTARGETNUMBER, T2.FTARGETNAME, T1.FTARGETVALUETYPE, T3.FUSEDIMEN, T3.FDIMENUSEOBJ, T3.FOBJUSEFIELDID, T3L.FOBJUSEFIELD, T5.FDIMENNAME  FROM T_BAS_OBJECTDIMEN T0 
 LEFT JOIN T_BAS_TARGETSETTING T1 ON T0.FTARGETID=T1.FID
 LEFT JOIN T_BAS_TARGETSETTING_L T2 ON T1.FID=T2.FID AND T2.FLocaleID=@FLocaleID
 LEFT JOIN T_BAS_TARGETUSEOBJ  T3 ON T0.FID=T3.FID 
 LEFT JOIN T_BAS_TARGETUSEOBJ_L T3L ON T3.FEntryID=T3L.FEntryID AND T3L.FLocaleID=@FLocaleID
 LEFT JOIN T_BAS_TARGETOUTDIMEN T4 ON T3.FUSEDIMEN=T4.FDIMENID AND T4.FID=T0.FTARGETID
 LEFT JOIN T_BAS_TARGETOUTDIMEN_L T5 ON T5.FEntryID=T4.FEntryID AND T5.FLocaleID=@FLocaleID
 WHERE T3.FDIMENUSEOBJ=@FDIMENUSEOBJ";
            List<SqlParam> paramList = new List<SqlParam>()
            {
                new SqlParam("@FLocaleID", KDDbType.Int32,ctx.UserLocale.LCID),
                new SqlParam("@FDIMENUSEOBJ", KDDbType.String, objectId)
            };
            // Each matching row becomes one model; an object with no bindings yields an empty
            // list, not null.
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, paramList))
            {
                while (reader.Read())
                {
                    TargetUseObjectModel obj = new TargetUseObjectModel();
                    obj.TargetId = ObjectUtils.GetString(reader["FTARGETID"]);
                    obj.TargetNumber = ObjectUtils.GetString(reader["FTARGETNUMBER"]);
                    obj.TargetName = ObjectUtils.GetString(reader["FTARGETNAME"]);
                    obj.TargetValueType = ObjectUtils.GetString(reader["FTARGETVALUETYPE"]);
                    obj.DimenId = ObjectUtils.GetString(reader["FUSEDIMEN"]);
                    obj.DimenName = ObjectUtils.GetString(reader["FDIMENNAME"]);
                    obj.TargetUseObjectId = ObjectUtils.GetString(reader["FDIMENUSEOBJ"]);
                    obj.TargetUseFieldId = ObjectUtils.GetString(reader["FOBJUSEFIELDID"]);
                    obj.TargetUseField = ObjectUtils.GetString(reader["FOBJUSEFIELD"]);
                    objList.Add(obj);
                }
            }
            return objList;
        }
        /// <summary>
        /// 根据指定维度获取指标值
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="targetId"></param>
        /// <param name="dimenId"></param>
        /// <param name="useObjId"></param>
        /// <returns></returns>
        public TargetValue GetTargetValue(Context ctx, string targetId, string dimenId, string useObjId)
        {
            // A new TargetValue is returned even when no row matches, with its fields left at
            // their defaults, so a miss gives an object rather than null.
            TargetValue value = new TargetValue();
            string sql = " SELECT FTARGETVALUETYPE, FVALUE, FCREATETIME, FTARGETDIMENVALUE FROM T_BAS_TARGETVALUE WHERE FTARGETID=@FTARGETID AND FTARGETDIMEN=@FTARGETDIMEN AND FBELONGOBJECT=@FBELONGOBJECT";
            List<SqlParam> paramList = new List<SqlParam>()
            {
                new SqlParam("@FTARGETID", KDDbType.AnsiString,targetId),
                new SqlParam("@FTARGETDIMEN", KDDbType.String,dimenId),
                new SqlParam("@FBELONGOBJECT", KDDbType.String,useObjId),
            };
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, paramList))
            {
                DateTime date;
                // Each row overwrites the same object, so when several rows share the indicator,
                // dimension and object, the fields end up holding the last row read.
                while (reader.Read())
                {
                    date = DateTime.Now;
                    // FCREATETIME is read as text and parsed with TryParse, so a value that does
                    // not parse does not throw.
                    DateTime.TryParse(ObjectUtils.GetString(reader["FCREATETIME"]), out date);
                    value.FTargetId = targetId;
                    value.FTargetDimen = dimenId;
                    value.FBelongObject = useObjId;
                    value.FCreateTime = date;
                    value.FTargetDimenValue = ObjectUtils.GetString(reader["FTARGETDIMENVALUE"]);
                    // The stored code is mapped through SetTargetValueType; for example "2" gives
                    // Record.
                    value.FTargetValueType = SetTargetValueType(ObjectUtils.GetString(reader["FTARGETVALUETYPE"]));
                    value.FValue = ObjectUtils.GetString(reader["FVALUE"]);
                }
            }
            return value;
        }
        /// <summary>
        /// 根据指定维度获取指标值
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="targetUseObj"></param>
        /// <param name="dimenValue"></param>
        /// <returns></returns>
        public TargetValue GetTargetValue(Context ctx, TargetUseObjectModel targetUseObj, string dimenValue)
        {
            // The indicator, dimension and object ids come from the model instead of separate
            // arguments; TargetUseObjectId is matched against FBELONGOBJECT.
            TargetValue value = new TargetValue();
            string sql = " SELECT FTARGETVALUETYPE, FVALUE, FCREATETIME, FTARGETDIMENVALUE FROM T_BAS_TARGETVALUE WHERE FTARGETID=@FTARGETID AND FTARGETDIMEN=@FTARGETDIMEN AND FBELONGOBJECT=@FBELONGOBJECT AND FTARGETDIMENVALUE=@FTARGETDIMENVALUE";
            List<SqlParam> paramList = new List<SqlParam>()
            {
                new SqlParam("@FTARGETID", KDDbType.AnsiString,targetUseObj.TargetId),
                new SqlParam("@FTARGETDIMEN", KDDbType.String,targetUseObj.DimenId),
                new SqlParam("@FBELONGOBJECT", KDDbType.String,targetUseObj.TargetUseObjectId),
                new SqlParam("@FTARGETDIMENVALUE", KDDbType.String,dimenValue),
            };
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, paramList))
            {
                DateTime date;
                // As in the other overload, a miss returns the empty object, and several hits keep
                // the values of the last row read.
                while (reader.Read())
                {
                    date = DateTime.Now;
                    DateTime.TryParse(ObjectUtils.GetString(reader["FCREATETIME"]), out date);
                    value.FTargetId = targetUseObj.TargetId;
                    value.FTargetDimen = targetUseObj.DimenId;
                    value.FBelongObject = targetUseObj.TargetUseObjectId;
                    value.FCreateTime = date;
                    value.FTargetDimenValue = ObjectUtils.GetString(reader["FTARGETDIMENVALUE"]);
                    value.FTargetValueType = SetTargetValueType(ObjectUtils.GetString(reader["FTARGETVALUETYPE"]));
                    value.FValue = ObjectUtils.GetString(reader["FVALUE"]);
                }
            }
            return value;
        }

        private TargetEnums.TargetValueType SetTargetValueType(string type)
        {
            // Current is the fallback: any code other than "0", "1" or "2", including null or
            // empty text, yields Current.
            TargetEnums.TargetValueType valueType = TargetEnums.TargetValueType.Current;
            switch (type)
            {
                case "0": valueType = TargetEnums.TargetValueType.Init; break;
                case "1": valueType = TargetEnums.TargetValueType.Current; break;
                case "2": valueType = TargetEnums.TargetValueType.Record; break;
            }
            return valueType;
        }
    }
}
