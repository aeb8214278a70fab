/*
 * Selects the warning rows that belong to a set of users. The abstract filter defines GetRows. The
 * user filter reads a user id from a configured field of each row and yields only rows whose id is
 * in UserWarnDataPrimayValue. It handles dynamic object collections and data tables and yields
 * nothing for any other collection type. GetRows is an iterator, so no row is read until the
 * result is enumerated.
 */
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Orm.DataEntity;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.App.Core.Warn.Parser
{
    public abstract class WarnDataCollectionFilter
    {
        /// <summary>
        /// 获取行
        /// </summary>
        public abstract IEnumerable<WarnRowData> GetRows(WarnObjectDataCollection warnDataCollection);
    }

    public class UserWarnDataCollectionFilter : WarnDataCollectionFilter
    {
        public UserWarnDataPrimayValue UserWarnDataPrimayValue { get; private set; }

        public WarnObjectDataCollection WarnObjectDataCollection { get; private set; }

        /// <summary>
        /// 数据过滤
        /// </summary>
        public UserWarnDataCollectionFilter(WarnObjectDataCollection warnDataCollection, UserWarnDataPrimayValue userWarnDataPrimayValue)
        {
            this.UserWarnDataPrimayValue = userWarnDataPrimayValue;
            this.WarnObjectDataCollection = warnDataCollection;
        }


        /// <summary>
        /// 数据过滤
        /// </summary>
        public UserWarnDataCollectionFilter(UserWarnDataPrimayValue userWarnDataPrimayValue)
        {
            // This constructor leaves WarnObjectDataCollection null; GetRows works from its
            // argument in either case.
            this.UserWarnDataPrimayValue = userWarnDataPrimayValue;
        }

        /// <summary>
        /// 获取静态数据集行集合
        /// </summary>
        public override IEnumerable<WarnRowData> GetRows(WarnObjectDataCollection warnDataCollection)
        {
            WarnDynamicObjectCollection warnDynamicObjectCollection = warnDataCollection as WarnDynamicObjectCollection;
            WarnDataTable warnDataTable = warnDataCollection as WarnDataTable;
            string userIdFieldKey = this.UserWarnDataPrimayValue.PrimaryKey;
            if (warnDynamicObjectCollection != null)
            {
                // An empty collection yields nothing, and this check also guards the read of the
                // first object below.
                if (warnDynamicObjectCollection.DynamicObjects.Length < 1)
                {
                    yield break;
                }
                DynamicObject dynamicObject = warnDynamicObjectCollection.DynamicObjects[0];
                bool isExistsField = false;

                // Whether the user id field exists is decided once, from the first object, and
                // applied to every row. When the key is empty, the field is absent or IsAllRowData
                // is set, every row is yielded unfiltered.
                if (!string.IsNullOrEmpty(userIdFieldKey) && dynamicObject.DynamicObjectType.Properties != null)
                {
                    isExistsField = WarnParserHelper.IsExistsField(dynamicObject, userIdFieldKey);
                }
                foreach (DynamicObject dyObject in warnDynamicObjectCollection.DynamicObjects)
                {
                    if (!this.UserWarnDataPrimayValue.IsAllRowData && isExistsField)
                    {
                        // The field is read with ToString; rows with a null value are skipped.
                        object userIdValue = dyObject[userIdFieldKey];
                        if (userIdValue == null)
                            continue;
                        string userId = userIdValue.ToString();
                        if (!this.UserWarnDataPrimayValue.Contians(userId))
                            continue;
                    }
                    yield return new WarnRowDynamicObject(dyObject);
                }
            }
            else if (warnDataTable != null)
            {
                bool isExistsField = false;
                if (!string.IsNullOrEmpty(userIdFieldKey))
                {
                    // For tables the field exists only as a DataTable column; a missing column
                    // means no filtering.
                    isExistsField = warnDataTable.DataTable.Columns.Contains(userIdFieldKey);
                }
                foreach (DataRow dataRow in warnDataTable.DataTable.Rows)
                {
                    if (!this.UserWarnDataPrimayValue.IsAllRowData && isExistsField)
                    {
                        // A DBNull cell gives an empty string, which is then looked up like any
                        // other id rather than skipped as in the dynamic object branch.
                        string userId = dataRow[userIdFieldKey].ToString();
                        if (!this.UserWarnDataPrimayValue.Contians(userId))
                            continue;
                    }
                    yield return new WarnRowDataRow(dataRow);
                }
            }
        }
    }
}
