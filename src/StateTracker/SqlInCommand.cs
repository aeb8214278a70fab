/*
 * Runs an ORM select whose where text holds named placeholders in parentheses. Execute swaps each
 * placeholder for a comma-joined literal list of values, then selects through a data manager built
 * for the given entity type. GetIdsWhereSql formats the values according to the element type, and
 * GetSafeString prepares string values for quoting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Orm.Drivers;

namespace Kingdee.BOS.App.Core.StateTracker
{
    /// <summary>
    /// 用于处理保险IN查询
    /// </summary>
    internal sealed class SqlInCommand<T>
    {
        private string _where;
        /// <summary>
        /// Maps each placeholder name, written as "(name)" in the where text, to the values that
        /// replace it.
        /// </summary>
        private Dictionary<string, HashSet<T>> _pars;

        public SqlInCommand(string @where, Dictionary<string, HashSet<T>> pars) 
        {
            _where = @where;
            _pars = pars;
        }

        public System.Collections.IList Execute(IDbDriver driver, IDataEntityType dt) 
        {
            // Execute overwrites _where, so a second call finds no placeholders left and runs the
            // already-substituted text.
            foreach (var kv in _pars) 
            {
                HashSet<T> ids = kv.Value;

                // Example: where "FID in (ids)" with ids = {3, 5} of int becomes "FID in (3,5)". A
                // null set leaves its placeholder untouched.
                if (ids != null)
                    _where = _where.Replace('(' + kv.Key + ')', '(' +  GetIdsWhereSql(ids) + ')');
            }
            IDataManager dm = DataManagerUtils.GetDataManager(dt, driver, null);
            return dm.Select(_where, null);
        }

        private static string GetIdsWhereSql(HashSet<T> ids) 
        {
            Func<T, string> convertToStringFunc = null;
            // An empty or null set yields '' so the IN list is never left empty.
            if (ids == null || ids.Count == 0)
                return "''";
            if (typeof(T) == typeof(string))
            {
                convertToStringFunc = p => "'" + SqlInCommand<T>.GetSafeString(p.ToString()) + "'";
            }
            else if (typeof(T) == typeof(Guid))
            {
                convertToStringFunc = p => "'" + ((Guid)((object)p)).ToString("D") + "'";
            }
            else if (typeof(T) == typeof(int) || typeof(T) == typeof(long))
            {
                convertToStringFunc = p => p.ToString();
            }
            else convertToStringFunc = p => "'" + SqlInCommand<T>.GetSafeString(p.ToString()) + "'";
            return string.Join(",", ids.Select(p => convertToStringFunc(p)));
        }
		/// <summary>
		/// Turns each single quote into a double-quote character so the surrounding quotes stay
		/// balanced, for example O'Neil becomes O"Neil.
		/// </summary>
		private static string GetSafeString(string p)
		{
			if (p.Contains('\''))
			{
				return p.Replace('\'', '"');
			}
			return p;
		}
    }
}
