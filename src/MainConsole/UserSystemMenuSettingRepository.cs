/*
 * Reads and writes a user's per-menu display settings in T_BAS_USERMENUSETTING. One query loads
 * every row of a user into MenuSettingStatusInfo objects. The write methods delete all rows of a
 * user, delete selected rows by primary key, or insert a batch with newly allocated keys. All
 * statements run on the Context given to the constructor, and its UserId is recorded as creator
 * and modifier on insert.
 */
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity.MainConsole;
using Kingdee.BOS.Contracts;

namespace Kingdee.BOS.App.Core.MainConsole
{
    public class UserSystemMenuSettingRepository : AbstractRepository, IUserSystemMenuSettingRepository
    {
        public UserSystemMenuSettingRepository(Context ctx) : base(ctx)
        {
        }

        /// <summary>
        /// Returns one entry per stored row, in the reader's order, and an empty list when the user
        /// has none.
        /// </summary>
        public List<MenuSettingStatusInfo> GetUserSettingMenuStatus(long userId)
        {
            List<MenuSettingStatusInfo> lstMenuSettingStatus = new List<MenuSettingStatusInfo>();

            // sql
            string sql = @"SELECT FID,FMENUID,FLEVEL,FSTATUS,FPARENTMENUID,FUSERID FROM T_BAS_USERMENUSETTING WHERE FUSERID = @FUSERID";
            List<SqlParam> pars = new List<SqlParam>();
            pars.Add(new SqlParam("@FUSERID", KDDbType.Int64, userId));
            using (IDataReader reader = DBUtils.ExecuteReader(this.Context, sql, pars))
            {
                while (reader.Read())
                {
                    string pkid = DBReaderUtils.GetString(reader, "FID");
                    string id = DBReaderUtils.GetString(reader, "FMENUID");
                    string pId = DBReaderUtils.GetString(reader, "FPARENTMENUID");
                    string status = DBReaderUtils.GetString(reader, "FSTATUS");
                    int level = DBReaderUtils.GetInt(reader, "FLEVEL");
                    MenuSettingStatus menuStatus = MenuSettingStatus.Display;
                    MenuLevelType menuLevelType = MenuLevelType.Sub;
                    // Status text and level number are parsed by their underlying values, the
                    // reverse of how BuildInsertSqlObjects stores them; on a failed parse TryParse
                    // sets the enum's default value rather than the initial Display or Sub.
                    Enum.TryParse(status.ToString(), out menuStatus);
                    Enum.TryParse(level.ToString(), out menuLevelType);
                    MenuSettingStatusInfo mi = new MenuSettingStatusInfo()
                    {
                        PKId = pkid,
                        Id = id,
                        SettingStatus = menuStatus,
                        MenuLevelType = menuLevelType,
                        ParentId = pId,
                    };
                    lstMenuSettingStatus.Add(mi);
                }
            }
            return lstMenuSettingStatus;
        }

        /// <summary>
        /// Removes every row of the user; Successful is true only if at least one row was deleted,
        /// so it is false for a user with no settings.
        /// </summary>
        public ResultInfo DeleteUserSettingMenuStatus(long userId)
        {
            string sql = @"DELETE FROM T_BAS_USERMENUSETTING WHERE FUSERID = @FUSERID";
            List<SqlParam> pars = new List<SqlParam>();
            pars.Add(new SqlParam("@FUSERID", KDDbType.Int64, userId));
            int count = DBUtils.Execute(this.Context, sql, pars);
            ResultInfo result = new ResultInfo();
            result.Successful = count > 0;
            return result;
        }

        /// <summary>
        /// Deletes by each entry's PKId, not by userId; each key is quoted with single quotes
        /// doubled and a null key becomes '', e.g. keys a and b'c give IN ('a','b''c').
        /// </summary>
        public void Delete(long userId, List<MenuSettingStatusInfo> lstMenuSettingStatus)
        {
            if (lstMenuSettingStatus.IsEmpty())
            {
                return;
            }
            List<string> s = lstMenuSettingStatus.Select(c => string.Format("'{0}'", (c.PKId ?? string.Empty).Replace("'", "''"))).ToList();
            string ss = string.Join(",", s);
            string sql = string.Format(@"DELETE FROM T_BAS_USERMENUSETTING WHERE FID IN ({0})", ss);
            List<SqlParam> pars = new List<SqlParam>();
            DBUtils.Execute(this.Context, sql, pars);
        }

        /// <summary>
        /// An empty list does nothing; otherwise all inserts are sent together as one batch.
        /// </summary>
        public void Add(long userId, List<MenuSettingStatusInfo> lstMenuSettingStatus)
        {
            if (lstMenuSettingStatus.IsEmpty())
            {
                return;
            }
            List<SqlObject> sqlObjs = this.BuildInsertSqlObjects(userId, lstMenuSettingStatus);
            DBUtils.ExecuteBatch(this.Context, sqlObjs);
        }

        protected List<SqlObject> BuildInsertSqlObjects(long userId, List<MenuSettingStatusInfo> lstMenuSettingStatus)
        {
            List<SqlObject> sqlObjs = new List<SqlObject>();
            string insertSql = string.Format(@"INSERT INTO T_BAS_USERMENUSETTING(FID,FMENUID,FLEVEL,FSTATUS,FPARENTMENUID,FUSERID,FCREATORID,FCREATEDATE,FMODIFIERID,FMODIFYDATE)
VALUES (@FID,@FMENUID,@FLEVEL,@FSTATUS,@FPARENTMENUID,@FUSERID,@FCREATORID,NOW(),@FMODIFIERID,NOW())");
            IDBService dbService = ServiceFactory.GetDBService(this.Context);
            // One new key per entry is fetched up front and paired by index with the list.
            string[] pkIds = dbService.GetSequenceString(lstMenuSettingStatus.Count);
            int operateUserId = (int)(this.Context.UserId);
            for (int i = 0; i < lstMenuSettingStatus.Count; i++)
            {
                List<SqlParam> pars = new List<SqlParam>();
                string pkId = pkIds[i];
                MenuSettingStatusInfo dataRow = lstMenuSettingStatus[i];
                pars.Add(new SqlParam("@FID", KDDbType.AnsiString, pkId));
                pars.Add(new SqlParam("@FMENUID", KDDbType.AnsiString, dataRow.Id));
                // FLEVEL is stored as the enum's integer and FSTATUS as that integer's text, which
                // is the form GetUserSettingMenuStatus parses back.
                pars.Add(new SqlParam("@FLEVEL", KDDbType.Int32, (int)dataRow.MenuLevelType));
                pars.Add(new SqlParam("@FSTATUS", KDDbType.AnsiString, ((int)dataRow.SettingStatus).ToString()));
                pars.Add(new SqlParam("@FPARENTMENUID", KDDbType.AnsiString, dataRow.ParentId));
                pars.Add(new SqlParam("@FUSERID", KDDbType.Int64, userId));
                pars.Add(new SqlParam("@FCREATORID", KDDbType.Int32, operateUserId));
                pars.Add(new SqlParam("@FMODIFIERID", KDDbType.Int32, operateUserId));
                sqlObjs.Add(new SqlObject(insertSql, pars));
            }
            return sqlObjs;
        }
    }
}
