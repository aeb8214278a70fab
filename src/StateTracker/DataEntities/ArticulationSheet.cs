/*
 * Holds an articulation sheet: a string key for the source data plus a row collection created once
 * in the constructor with the sheet as its parent. EqualsWithId compares two sheets only by that
 * key, after NullEquals settles the cases where a sheet or its key is null.
 */
using Kingdee.BOS.Orm.DataEntity;
using System;

namespace Kingdee.BOS.App.Core.StateTracker.DataEntities
{
    // 衔接数据表
    [DataEntityType]
    public class ArticulationSheet<T> where T : IDbIdentifier<T>
    {
        // 衔接源表数据主键
        [SimpleProperty]
        public string Id { get; set; }

        // 衔接数据行集合
        private ArticulationRowCollection<T> _rows;
        [CollectionProperty]
        public ArticulationRowCollection<T> Rows
        {
            get
            {
                return _rows;
            }
        }

        public ArticulationSheet()
        {
            _rows = new ArticulationRowCollection<T>(this);
        }

        /// <summary>
        /// 判断两张衔接表的Id是否都相同
        /// </summary>
        public static bool EqualsWithId<K>(ArticulationSheet<K> x, ArticulationSheet<K> y) where K : IDbIdentifier<K>
        {
            bool r;
            if (NullEquals(x, y, out r))
            {
                return r;
            }

            if (NullEquals(x.Id, y.Id, out r))
            {
                return r;
            }

            // This is an ordinal string comparison, and rows are never looked at, so two sheets
            // with the same Id but different rows compare equal.
            return x.Id.Equals(y.Id);
        }

        private static bool NullEquals(object x, object y, out bool result)
        {
            if (x == null && y == null)
            {
                result = true;
                return true;
            }
            if (x == null || y == null)
            {
                result = false;
                return true;
            }
            result = false;
            return false;
        }
    }
}
