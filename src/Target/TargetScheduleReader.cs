/*
 * Loads indicator calculation tasks from the database into TargetSchedule objects.
 * GetTargetScheduleList builds a filtered query through CreateTargetScheduleSQL and turns the rows
 * into one object per target id with PackageTargetScheduleInfo. For each target it runs a second
 * query through GetBelongObjDimenList to load the target's owning object dimensions. Text columns
 * are converted by small tolerant parsers, which turn empty or unparsable values into 0 or
 * DateTime.MinValue, or into open bounds for the cycle's begin and end. Callers therefore get
 * defaults instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS.AppServer;
using Kingdee.BOS.BusinessEntity.Target;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Interaction;
using Kingdee.BOS.Core.Target;
using Kingdee.BOS.Core.Target.Enums;
using Kingdee.BOS.Log;
using Kingdee.BOS.Util;
using Kingdee.BOS.App.Data;
using System.Text;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Contracts;

namespace Kingdee.BOS.App.Core.Target
{
    /// <summary>
    /// 指标计算任务读取器
    /// </summary>
    public class TargetScheduleReader: AppServerObject
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public TargetScheduleReader(Context ctx) : base(ctx)
        {
        }


        /// <summary>
        /// 读取指标计算任务列表
        /// </summary>
        internal List<TargetSchedule> GetTargetScheduleList(bool? isRun, TargetEnums.ExecuteType? executeType, params string[] targetIds)
        {
            List<TargetSchedule> scheduleList = new List<TargetSchedule>();
            TargetSchedule schedule = null;

            string strSql = string.Empty;
            List<SqlParam> list;
            // The SQL text and the parameter list are built together, so each @ name in the text
            // has a matching SqlParam.
            CreateTargetScheduleSQL(isRun, executeType, targetIds, out strSql,out list);

            //执行查询
            using (IDataReader reader = DBUtils.ExecuteReader(this.Context, strSql, list))
            {
                while (reader.Read())
                {
                    string targetid = ObjectUtils.GetString(reader["FID"]);

                    // Only the first row for each FID becomes an object, and later rows with the
                    // same id are skipped. Because of this, SingleOrDefault never finds two
                    // matches.
                    schedule = scheduleList.OfType<TargetSchedule>().SingleOrDefault(x => x.TargetId == targetid);
                    if (schedule == null)
                    {
                        TargetSchedule targetinfo = new TargetSchedule();
                        // The plug-in model is created before filling, so it is never null. This
                        // holds even when the target has no calculation plug-in and
                        // SetTargetCalPlugInModel leaves the model at its defaults.
                        targetinfo.TargetCalPlugInModel = new TargetCalPlugInModel();
                        //填充指标计算任务对象
                        PackageTargetScheduleInfo(reader, targetinfo, targetid);
                        scheduleList.Add(targetinfo);
                    }
                }
                reader.Close();
            }

            // An empty list is returned when no row matches the filters.
            return scheduleList;
        }

        /// <summary>
        /// Builds the base query: target settings inner-joined to their calculation cycle, so a
        /// setting without a cycle row is never returned, plus left joins for localized names and
        /// the optional plug-in. It then appends an AND clause after the trailing WHERE 1 = 1 for
        /// each filter that is supplied.
        /// </summary>
        private void CreateTargetScheduleSQL(bool? isRun, TargetEnums.ExecuteType? executeType, string[] targetIds, out string strSql, out List<SqlParam> list)
        {
            strSql = @"
SELECT t1.FID
      ,t1.FTARGETNUMBER
      ,t1.FDATASOURCEID
      ,t1.FTARGETCALCYCLEID
      ,t1.FISRUN
      ,t1.FSTATUS
      ,t1.FEXECUTETIME
      ,t1.FCALPLUGINID
      ,t1.FTARGETCALMETHOR
      ,t1.FTARGETVALUETYPE
	  ,t1.FTARGETTYPE
      ,t2.FUNIT
      ,t2.FBEGINTIME
      ,t2.FENDTIME      
      ,t2.FEXECUTESTATUS
      ,t2.FEXECUTEINTERVAL
      ,t2.FEXECUTETIME AS FTARGETCYCLEEXECUTETIME
      ,t3.FTARGETNAME
      ,t4.FPLUGINNAME
      ,t4.FISENABLE
      ,t4.FSEQ
      ,t5.FDESCRIPTION
FROM
  T_BAS_TARGETSETTING t1
  INNER JOIN T_BAS_TARGETCALCYCLE t2
    ON t1.FTARGETCALCYCLEID = t2.FID
  LEFT JOIN T_BAS_TARGETSETTING_L t3
    ON t1.FID = t3.FID AND t3.FLOCALEID = @FLOCALEID
  LEFT JOIN T_BAS_TARGETPLUGIN t4 
    ON t1.FCALPLUGINID = t4.FID
  LEFT JOIN T_BAS_TARGETPLUGIN_L t5
    ON t4.FID = t5.FID AND t5.FLOCALEID = @FLOCALEID
  WHERE
  1 = 1
  ";
            list = new List<SqlParam>();
            // @FLOCALEID appears twice in the text, once for the localized target name and once
            // for the plug-in description. Both use the current user's locale.
            list.Add(new SqlParam("@FLOCALEID", KDDbType.Int32, this.Context.UserLocale.LCID));

            // The status filter applies only for Schedule; any other executeType, or null, returns
            // rows in every status. The enum values go into the SQL as quoted literals, not as
            // parameters.
            if (executeType == TargetEnums.ExecuteType.Schedule)
            {
                //状态为 未执行0 队列5
                strSql += string.Format(" AND  t1.FSTATUS IN ('{0}','{1}') ", (int)TargetEnums.TargetScheduleStatus.Prepare,
                    (int)TargetEnums.TargetScheduleStatus.Queue);
            }

            // A null isRun leaves FISRUN unfiltered; true and false become the strings 1 and 0.
            if (isRun.HasValue)
            {
                strSql += " AND t1.FISRUN=@FISRUN ";
                list.Add(new SqlParam("@FISRUN", KDDbType.AnsiString, isRun.Value ? "1" : "0"));
            }
            //指标设置ID
            if (!ListUtils.IsEmpty(targetIds))
            {
                // Each id gets its own numbered parameter. For targetIds A and B, the clause is
                // AND t1.FID in (@FID0,@FID1) and two SqlParams are added.
                List<string> idParams = new List<string>();
                for (int i = 0; i < targetIds.Length; i++)
                {
                    string parName = "@FID" + i;
                    idParams.Add(parName);
                    list.Add(new SqlParam(parName, KDDbType.AnsiString, targetIds[i]));
                }
                strSql += string.Format(" AND t1.FID in ({0}) ", string.Join(",", idParams));
            }
        }


        /// <summary>
        /// 填充指标计算任务对象
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="targetSchedule"></param>
        /// <param name="targetid"></param>
        private void PackageTargetScheduleInfo(IDataReader reader, TargetSchedule targetSchedule, string targetid)
        {
            // Every column is read as a string and then parsed, so an empty or non-numeric value
            // yields 0 for integer and enum fields.
            targetSchedule.TargetId = targetid;
            targetSchedule.TargetNumber = ObjectUtils.GetString(reader["FTARGETNUMBER"]);
            targetSchedule.TargetName = ObjectUtils.GetString(reader["FTARGETNAME"]);
            targetSchedule.DataSourceId = ObjectUtils.GetString(reader["FDATASOURCEID"]);
            targetSchedule.ExecuteIntervalUnit = (ExecuteIntervalUnit)GetIntPaseValue(ObjectUtils.GetString(reader["FUNIT"]));
            targetSchedule.TargetCalCycleId = ObjectUtils.GetString(reader["FTARGETCALCYCLEID"]);

            // Begin and end pass BEGIN and END, so an empty value becomes DateTime.MinValue or
            // DateTime.MaxValue and leaves that side of the window open. The cycle execute time
            // passes neither, so it falls back to MinValue.
            targetSchedule.BeginTime = GetDatePaseValue(ObjectUtils.GetString(reader["FBEGINTIME"]),"BEGIN");
            targetSchedule.EndTime = GetDatePaseValue(ObjectUtils.GetString(reader["FENDTIME"]), "END");
            targetSchedule.TargetCycleExecuteTime = GetDatePaseValue(ObjectUtils.GetString(reader["FTARGETCYCLEEXECUTETIME"]),string.Empty);

            // Only the string 1, compared without case, counts as running; anything else,
            // including empty, gives false.
            targetSchedule.IsRun = (ObjectUtils.GetString(reader["FISRUN"])).EqualsIgnoreCase("1");

            targetSchedule.Status = (TargetEnums.TargetScheduleStatus)GetIntPaseValue(ObjectUtils.GetString(reader["FSTATUS"]));
            targetSchedule.ExecuteStatus = (TargetEnums.ExecuteStatus)GetIntPaseValue(ObjectUtils.GetString(reader["FEXECUTESTATUS"]));
            targetSchedule.ExecuteInterval = GetIntPaseValue(ObjectUtils.GetString(reader["FEXECUTEINTERVAL"]));

            // Execute time prefers the setting's own FEXECUTETIME and uses the cycle's time only
            // when that column is blank.
            targetSchedule.ExecuteTime = GetTaregetExecuteTime(reader);

            targetSchedule.CalMethor = (TargetEnums.TargetCalMethor)GetIntPaseValue(ObjectUtils.GetString(reader["FTARGETCALMETHOR"]));
            targetSchedule.TargetValueType = (TargetEnums.TargetValueType)GetIntPaseValue(ObjectUtils.GetString(reader["FTARGETVALUETYPE"]));
            // This issues a separate query for every target while the outer reader is still open,
            // so each extra target adds one more database call.
            targetSchedule.BelongObjectDimenList = GetBelongObjDimenList(this.Context, targetid);
            targetSchedule.TargetType = (TargetEnums.TargetType)GetIntPaseValue(ObjectUtils.GetString(reader["FTARGETTYPE"]));
            SetTargetCalPlugInModel(reader,targetSchedule,targetid);

        }

        /// <summary>
        /// Plug-in columns come from left joins, so they are copied only when FCALPLUGINID is
        /// present. Otherwise the model keeps the defaults from its constructor, and its TargetId
        /// stays unset.
        /// </summary>
        private void SetTargetCalPlugInModel(IDataReader reader, TargetSchedule targetSchedule,string targetid)
        {
            //指标运算插件
            string plugInId = ObjectUtils.GetString(reader["FCALPLUGINID"]);
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(plugInId))
            {
                targetSchedule.TargetCalPlugInModel.TargetId = targetid;
                targetSchedule.TargetCalPlugInModel.PlugInId = plugInId;
                targetSchedule.TargetCalPlugInModel.PluginName = ObjectUtils.GetString(reader["FPLUGINNAME"]);
                targetSchedule.TargetCalPlugInModel.Seq =GetIntPaseValue(ObjectUtils.GetString(reader["FSEQ"]));
                targetSchedule.TargetCalPlugInModel.IsEnable = ObjectUtils.GetString(reader["FISENABLE"]);
                targetSchedule.TargetCalPlugInModel.Description = ObjectUtils.GetString(reader["FDESCRIPTION"]);

            }
        }

        /// <summary>
        /// Returns 0 for empty, null or non-numeric input, because TryParse sets the out value to 0
        /// when it fails. Enum casts of this result therefore receive the value 0.
        /// </summary>
        private int GetIntPaseValue(string strtoPase)
        {
            int result = 0;
            int.TryParse(strtoPase, out result);
            return result;
        }

        private long GetLongPaseValue(string strtoPase)
        {
            long result =0;
            long.TryParse(strtoPase, out result);
            return result;
        }

        /// <summary>
        /// TryParse leaves result as DateTime.MinValue when parsing fails. Only a blank string is
        /// then replaced: BEGIN gives MinValue, END gives MaxValue, and any other parm keeps
        /// MinValue. A non-blank string that fails to parse stays MinValue, even for END.
        /// </summary>
        private DateTime GetDatePaseValue(string strtoPase, string parm)
        {
            DateTime result;
            DateTime.TryParse(strtoPase, out result);
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(strtoPase))
            {
                switch (parm)
                {
                    case "BEGIN":
                        result = DateTime.MinValue;
                        break;
                    case "END":
                        result = DateTime.MaxValue;
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Uses the cycle's execute time when the setting has none. If the chosen text does not
        /// parse, the result is DateTime.MinValue.
        /// </summary>
        private DateTime GetTaregetExecuteTime(IDataReader reader)
        {
            DateTime resultTime;
            string setExecuteTime = ObjectUtils.GetString(reader["FEXECUTETIME"]);
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(setExecuteTime))
            {
                DateTime.TryParse(ObjectUtils.GetString(reader["FTARGETCYCLEEXECUTETIME"]), out resultTime);
            }
            else
            {
                DateTime.TryParse(setExecuteTime, out resultTime);
            }
            return resultTime;
        }

        private List<string> GetTargetDimenList(string targetDimen)
        {
            List<string> dimenList = new List<string>();
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(targetDimen))
            {
                string[] splists = targetDimen.Split(',');
                if (splists.Length > 0)
                {
                    foreach (var list in splists)
                    {
                        if (!dimenList.Contains(list))
                            dimenList.Add(list);
                    }
                }
            }

            return dimenList;
        }

        /// <summary>
        /// 获取指标所属对象维度数据
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="targetId"></param>
        /// <returns></returns>
        private List<BelongObjectDimen> GetBelongObjDimenList(Context ctx, string targetId)
        {
            // The WHERE condition on T1 keeps only usage rows whose object dimension row carries
            // this target id. A target with no such rows gets an empty list, not null.
            List<BelongObjectDimen> dimenList = new List<BelongObjectDimen>();
            string sql = @"SELECT T1.FTARGETID, T0.FID, T0.FSEQ, T0.FUSEDIMEN, T0.FDIMENUSEOBJ, T0.FOBJUSEFIELDID FROM T_BAS_TARGETUSEOBJ T0
  LEFT JOIN T_BAS_OBJECTDIMEN T1 ON T0.FID=T1.FID
  WHERE T1.FTARGETID=@FTARGETID";

            List<SqlParam> pars = new List<SqlParam>();
            pars.Add(new SqlParam("@FTARGETID", KDDbType.AnsiString, targetId));
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, pars))
            {
                while (reader.Read())
                {
                    // Each row becomes one BelongObjectDimen, stamped with the requested target
                    // id.
                    BelongObjectDimen item = new BelongObjectDimen();
                    item.ObjectId = ObjectUtils.GetString(reader["FDIMENUSEOBJ"]);
                    item.DimenId = ObjectUtils.GetString(reader["FUSEDIMEN"]);
                    item.TargetId = targetId;
                    item.ObjUseFieldId = ObjectUtils.GetString(reader["FOBJUSEFIELDID"]);
          
                    dimenList.Add(item);
                }
                reader.Close();
            }
            return dimenList;
        }
    }
}
