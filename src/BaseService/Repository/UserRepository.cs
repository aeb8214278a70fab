/*
 * Looks up a user's stored password and memo by user id and returns them as a two-element array
 * with the password first, or null when no password was found.
 */
using System.Data;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.BaseService.Repository
{
    internal class UserRepository : AbstractRepository, IUserRepository
    {
        public UserRepository(Context ctx) : base(ctx)
        {
        }

        public string[] GetUserPasswordInfo(long userId)
        {
            var password = string.Empty;
            var memo = string.Empty;
            var sql = @"SELECT FPASSWORD,FMEMO FROM T_SEC_USER WHERE FUSERID = @FUSERID";
            var para = new SqlParam("@FUSERID", KDDbType.Int64, (int)userId);
            using (IDataReader dataReader = DBUtils.ExecuteReader(this.Context, sql, para))
            {
                // If several rows match, the last one read wins; with no rows both values stay
                // empty.
                while (dataReader.Read())
                {
                    password = DBReaderUtils.GetString(dataReader, "FPASSWORD");
                    memo = DBReaderUtils.GetString(dataReader, "FMEMO");
                }
            }
            // An empty password gives null, so a missing user and a blank password look the same
            // to callers.
            if (StringUtils.IsEmpty(password) || StringUtils.IsEmpty(password))
            {
                return null;
            }
            return new string[]
                {
                    password, memo
                };
        }
    }
}
