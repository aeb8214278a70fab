/*
 * Reads flex type and flex item definitions from the database and finds the ID of an existing flex
 * data row whose column values match a business object. GetFlexDataId is the main path.
 * GetInUseFlexItemInfo loads the item definitions for a form ID, and GetFlexDataFilter turns each
 * definition and the object's matching property into a parameterized "and" clause.
 * GetFlexDataByFilter then runs those clauses against the detail table chosen by the same form ID.
 * The organization-to-aux-property map and the stock location map are kept in CacheUtil per
 * database ID and built from the database on a cache miss. Form IDs are matched by exact,
 * case-sensitive string comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;

using Kingdee.BOS.Contracts;
using Kingdee.BOS;
using Kingdee.BOS.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Log;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// Has no fields, so each call works only from the passed context, the database and the shared
    /// cache entries it reads and writes.
    /// </summary>
    public class FlexService : IFlexService
    {
        /// <summary>
        /// 根据基础地址辅助项类别内码查询辅助项信息
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="flexTypeId">辅助项类别内码</param>
        /// <returns>辅助项类别元数据信息</returns>
        public FlexType GetFlexType(Context ctx, int flexTypeId)
        {
            // Table names and the user's locale LCID are formatted into the text, and only the
            // type ID is a parameter. The left join keeps a type row even when it has no name in
            // the user's locale, so FNAME can then be null.
            string strSql = string.Format(@" SELECT A.FID, B.FNAME, A.FISDEPENDBASEINFO, A.FBASEINFO, A.FFORMID, A.FSEPARATOR, A.FDISPLAYFORMAT, A.FDISPLAYNAMESPECIES, A.FPREDEFINED, A.FVALCOMFORMID FROM {0} A LEFT JOIN {1} B ON A.FID = B.FID AND B.FlocaleId = {2} WHERE A.FID = @FID ", "T_BAS_FLEX", "T_BAS_FLEX_L", ctx.UserLocale.LCID);
            SqlParam[] xParams = new SqlParam[]{
                new SqlParam("@FID", DbType.Int32, flexTypeId)
            };

            DynamicObjectCollection flexTypeInfo = DBUtils.ExecuteDynamicObject(ctx, strSql, null, null, CommandType.Text, xParams);
            if (flexTypeInfo != null && flexTypeInfo.Count > 0)
            {
                // Only the first row is used. When no row matches, the method falls through to
                // return null rather than throwing.
                return (FlexType)flexTypeInfo[0];
            }
            return null;
        }

        /// <summary>
        /// 获取辅助属性类别信息
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="formId"></param>
        /// <returns></returns>
        public FlexType GetFlexType(Context ctx, string formId)
        {
            // This is the same query as the ID overload but filters on FFORMID. With no ORDER BY,
            // if several types share a form ID, the row picked below is whichever the database
            // returns first.
            string strSql = string.Format(@" SELECT A.FID, B.FNAME, A.FISDEPENDBASEINFO, A.FBASEINFO, A.FFORMID, A.FSEPARATOR, A.FDISPLAYFORMAT, A.FDISPLAYNAMESPECIES, A.FPREDEFINED, A.FVALCOMFORMID FROM {0} A LEFT JOIN {1} B ON A.FID = B.FID AND B.FlocaleId = {2} WHERE FFORMID = @FormID ", "T_BAS_FLEX", "T_BAS_FLEX_L", ctx.UserLocale.LCID);
            SqlParam[] xParams = new SqlParam[]{
                new SqlParam("@FormID", DbType.AnsiString, formId)
            };

            DynamicObjectCollection flexTypeInfo = DBUtils.ExecuteDynamicObject(ctx, strSql, null, null, CommandType.Text, xParams);
            if (flexTypeInfo != null && flexTypeInfo.Count > 0)
            {
                return (FlexType)flexTypeInfo[0];
            }
            return null;
        }

        /// <summary>
        /// 获取业务系统正在使用的辅助属性信息
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="flexDataFormId">业务系统高级辅助资料表单编号</param>
        /// <returns>获取普通类型辅助属性数据</returns>
        public List<DynamicObject> GetInUseFlexItemInfo(Context ctx, string flexDataFormId)
        {
            StringBuilder sqlBuilder = new StringBuilder();
            sqlBuilder.Remove(0, sqlBuilder.Length);

            // Each branch returns the same four column names, so GetFlexDataFilter can read
            // FValueType, FFlexNumber and FCustomDataType the same way for every form. The last
            // two branches supply constants instead: value type 3 or 0, and an empty custom data
            // type.
            if (flexDataFormId == "BD_FLEXITEMDETAILV")//BD_FlexItemDetailV
            {
                sqlBuilder.AppendLine(" Select FID, FValueType,FFlexNumber,FCustomDataType from T_BD_FLEXITEMPROPERTY ");
                sqlBuilder.AppendLine(" where FDocumentStatus = 'C' ");
            }
            else if (flexDataFormId == "BD_FLEXSITEMDETAILV")//BD_FLEXSITEMDETAILV
            {
                sqlBuilder.AppendLine(" Select FID, FValueType,FFlexNumber,FCustomDataType from T_BD_FLEXAUXPROPERTY ");
                // Only this branch orders its rows. That order decides the order of the filter
                // clauses and the position suffix in each parameter name built later.
                sqlBuilder.AppendLine(" where FDocumentStatus = 'C' order by FNUMBER ");
            }
            else if (flexDataFormId == "BD_FLEXVALUESDETAIL")
            {
                sqlBuilder.AppendLine(" Select FID, 3 as FValueType, FFlexNumber,'' as FCustomDataType from T_BAS_FLEXVALUES ");
                sqlBuilder.AppendLine(" where FDocumentStatus = 'C' ");
            }
            else if (flexDataFormId == "HR_JS_FlexGradeItemDetail")
            {
                // The flex number is built as 'FG' plus the FID text, so FID 12 gives "FG12".
                // GetFlexDataFilter strips the first character and then looks for a property "G12"
                // on the object.
                sqlBuilder.AppendLine(" Select FID, 0 as FValueType, concat('FG',tochar(FID)) as FFlexNumber,'' as FCustomDataType from T_JS_FlexGradeItem ");
                sqlBuilder.AppendLine(" where FDocumentStatus = 'C' ");
            }

            // Runs without parameters and returns the rows as a new list.
            DynamicObjectCollection flexItemInfo = DBUtils.ExecuteDynamicObject(ctx, sqlBuilder.ToString());
            return flexItemInfo.ToList();
        }

        /// <summary>
        /// 辅助属性是否被自己引用了
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="flexDataFormId"></param>
        /// <param name="sourceFormId">单据标识</param>
        /// <returns></returns>
        internal bool IsExistRefSelf(Context ctx, string flexDataFormId, string sourceFormId)
        {
            // {0} is filled with the property table below. The query only needs to find one row
            // whose FValueSource equals the given source form ID.
            string tableName = " Select 1 from {0} where FDocumentStatus = 'C' AND FValueSource = @FValueSource ";
            if (flexDataFormId == "BD_FLEXSITEMDETAILV")//BD_FLEXSITEMDETAILV
            {
                tableName = String.Format(tableName, "T_BD_FLEXAUXPROPERTY");
            }
            else if (flexDataFormId == "BD_FLEXITEMDETAILV")//BD_FlexItemDetailV
            {
                tableName = String.Format(tableName, "T_BD_FLEXITEMPROPERTY");
            }
            else
            {
                // Form IDs other than the two above are not queried and always report false.
                return false;
            }

            List<SqlParam> sqlParams = new List<SqlParam>();
            sqlParams.Add(new SqlParam("@FValueSource", KDDbType.AnsiString, sourceFormId));

            // The reader is disposed by the using block. The first successful Read returns true
            // straight away, so only existence matters, not the row count.
            using (System.Data.IDataReader indexReader = DBUtils.ExecuteReader(ctx, tableName, sqlParams))
            {
                while (indexReader.Read())
                {
                    //存在引用自己的辅助属性
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 取得正在使用的辅助属性信息
        /// </summary>
        /// <param name="flexDataFormId"></param>
        /// <returns></returns>
        internal Dictionary<string, DynamicObject> GetFlexItemPropertys(Context ctx, string flexDataFormId)
        {
            // Only the aux property form ID fills this map. Any other form ID gets an empty
            // dictionary, not null.
            Dictionary<string, DynamicObject> result = new Dictionary<string, DynamicObject>();

            if (flexDataFormId == "BD_FLEXSITEMDETAILV")//BD_FLEXSITEMDETAILV
            {
                string strSql = " Select * from T_BD_FLEXAUXPROPERTY where FDocumentStatus = 'C' ";
                DynamicObjectCollection flexItemPropertys = DBUtils.ExecuteDynamicObject(ctx, strSql, null, null, CommandType.Text, new SqlParam[0]);

                foreach (DynamicObject obj in flexItemPropertys)
                {
                    // Keys are "FF" plus the FID, so FID 100001 becomes "FF100001".
                    string key = string.Format("FF{0}", Convert.ToString(obj["FID"]));
                    result.Add(key, obj);
                }
            }
            return result;
        }

        /// <summary>
        /// 取得组织和辅助属性ID的映射关系
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="orgId">组织</param>
        /// <returns>辅助属性ID</returns>
        public Dictionary<long, string> GetAuxPropIdByOrgId(Context ctx, long orgId)
        {
            Dictionary<long, string> orgAuxPropIds = null;

            // Reads the same cache entry that GetAuxPropIdInAllOrgs writes. On a miss, that method
            // builds the entry, stores it and returns it, so a second query is not needed here.
            object orgAuxPropCache = CacheUtil.GetCache(ctx.DBId, "BD_ORG_AUXPROPERTY", "AllOrgAuxProperty");
            if (orgAuxPropCache == null)
            {
                orgAuxPropCache = GetAuxPropIdInAllOrgs(ctx);
            }
            ((Dictionary<long, Dictionary<long, string>>)orgAuxPropCache).TryGetValue(orgId, out orgAuxPropIds);
            // An organization with no enabled aux properties gets a new empty dictionary, so
            // callers never receive null.
            orgAuxPropIds = orgAuxPropIds != null ? orgAuxPropIds : new Dictionary<long, string>();

            return orgAuxPropIds;
        }

        /// <summary>
        /// 取得组织和辅助属性ID的映射关系
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <returns>辅助属性ID</returns>
        public Dictionary<long, Dictionary<long, string>> GetAuxPropIdInAllOrgs(Context ctx)
        {
            Dictionary<long, Dictionary<long, string>> orgAuxProps = new Dictionary<long, Dictionary<long, string>>();

            object allOrgAuxPropCache = CacheUtil.GetCache(ctx.DBId, "BD_ORG_AUXPROPERTY", "AllOrgAuxProperty");
            if (allOrgAuxPropCache == null)
            {
                // Only enabled entity rows are joined in. DISTINCT collapses repeated
                // organization, FID and number combinations before they are grouped.
                string strSql = string.Format(@"select DISTINCT B.FORGANIZATIONID, A.FID, A.FFLEXNUMBER FROM T_BD_FLEXAUXPROPERTY A inner join T_BD_FLEXAUXPROPERTYENTITY B ON A.FID = B.FID WHERE A.FDOCUMENTSTATUS = 'C' AND B.FISENABLE = '1' ");
                long lastOrgId = 0;
                Dictionary<long, string> arr = new Dictionary<long, string>();
                using (System.Data.IDataReader locationIDReader = DBUtils.ExecuteReader(ctx, strSql, CommandType.Text))
                {
                    while (locationIDReader.Read())
                    {
                        // Rows are grouped by organization: an existing inner map is extended,
                        // otherwise a new one is added. For example, rows (101, 5, "F5"), (101, 6,
                        // "F6") and (102, 5, "F5") give {101: {5: "F5", 6: "F6"}, 102: {5: "F5"}}.
                        lastOrgId = Convert.ToInt64(locationIDReader["FORGANIZATIONID"]);
                        if (orgAuxProps.TryGetValue(lastOrgId, out arr))
                        {
                            arr.Add(Convert.ToInt64(locationIDReader["FID"]), Convert.ToString(locationIDReader["FFLEXNUMBER"]));
                        }
                        else
                        {
                            arr = new Dictionary<long, string>();
                            arr.Add(Convert.ToInt64(locationIDReader["FID"]), Convert.ToString(locationIDReader["FFLEXNUMBER"]));
                            orgAuxProps.Add(lastOrgId, arr);
                        }
                    }
                    locationIDReader.Close();
                }

                if (orgAuxProps != null)
                {
                    // The result is stored even when it is empty, so later calls read the cache
                    // instead of querying again.
                    CacheUtil.SetCache(ctx.DBId, "BD_ORG_AUXPROPERTY", "AllOrgAuxProperty", orgAuxProps);
                }
                allOrgAuxPropCache = orgAuxProps;
            }

            // Returns either the cached object or the map just built. The cast assumes the cache
            // entry holds this nested dictionary type.
            return (Dictionary<long, Dictionary<long, string>>)allOrgAuxPropCache;
        }

        /// <summary>
        /// 获取所有仓位的数据
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public Dictionary<long, string> GetStockLocId(Context ctx)
        {
            object stockLocPropObj = CacheUtil.GetCache(ctx.DBId, "FlexValueProperty", "StockLocProperty");
            // A cached object is used only if it passes the non-empty check and is a
            // Dictionary<long, string>. Otherwise the map is rebuilt from the database, which also
            // refreshes the cache.
            if (!ObjectUtils.IsNullOrEmpty(stockLocPropObj) && stockLocPropObj is Dictionary<long, string>)
            {
                return (Dictionary<long, string>)stockLocPropObj;
            }

            Dictionary<long, string> stockLocProperty = GetStockLocIdByDB(ctx);

            return stockLocProperty;
        }

        /// <summary>
        /// 获取所有仓位的数据
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        private Dictionary<long, string> GetStockLocIdByDB(Context ctx)
        {
            Dictionary<long, string> stockLocProperty = new Dictionary<long, string>();

            // Reads every flex value's FID and flex number, filtered on the document status and
            // forbid status columns.
            string strSql = string.Format(@"select DISTINCT A.FID, A.FFLEXNUMBER FROM T_BAS_FLEXVALUES A WHERE A.FDOCUMENTSTATUS = 'C' AND A.FFORBIDSTATUS = 'A' ");

            using (System.Data.IDataReader locationIDReader = DBUtils.ExecuteReader(ctx, strSql, CommandType.Text))
            {
                while (locationIDReader.Read())
                {
                    long fid = Convert.ToInt64(locationIDReader["FID"]);
                    string flexNumber = Convert.ToString(locationIDReader["FFLEXNUMBER"]);

                    // The first number seen for an FID is kept, and any later row with the same
                    // FID is ignored instead of making Add throw.
                    if (!stockLocProperty.ContainsKey(fid))
                    {
                        stockLocProperty.Add(fid, flexNumber);
                    }
                }
            }

            if (stockLocProperty != null)
            {
                // Writes to the key GetStockLocId reads, so the next call is served from the
                // cache.
                CacheUtil.SetCache(ctx.DBId, "FlexValueProperty", "StockLocProperty", stockLocProperty);
            }

            return stockLocProperty;
        }


        /// <summary>
        /// 根据条件取得辅助属性信息
        /// </summary>
        /// <param name="flexDataFormId"></param>
        /// <param name="filter"></param>
        /// <param name="sqlParams"></param>
        /// <returns></returns>
        private DynamicObject GetFlexDataByFilter(Context ctx, string flexDataFormId, string filter, List<SqlParam> sqlParams)
        {
            StringBuilder sqlBuilder = new StringBuilder();

            // Chooses the detail table from the same form IDs that GetInUseFlexItemInfo handles.
            // "where 1=1" lets every clause from GetFlexDataFilter start with "and".
            if (flexDataFormId == "BD_FLEXITEMDETAILV")//BD_FlexItemDetailV
            {
                sqlBuilder.AppendFormat("Select FID from T_BD_FLEXITEMDETAILV where 1=1 ");
            }
            else if (flexDataFormId == "BD_FLEXSITEMDETAILV")//BD_FLEXSITEMDETAILV
            {
                sqlBuilder.AppendFormat("Select FID from T_BD_FLEXSITEMDETAILV where 1=1 ");
            }
            else if (flexDataFormId == "BD_FLEXVALUESDETAIL")//BD_FlexValuesDetail
            {
                sqlBuilder.AppendFormat("Select FID from T_BAS_FLEXVALUESDETAIL where 1=1 ");
            }
            else if (flexDataFormId == "HR_JS_FlexGradeItemDetail")
            {
                sqlBuilder.AppendFormat("Select FID from T_JS_FlexGradeItemDetail where 1=1 ");
            }

            // The filter is appended as built, and its parameter placeholders line up with the
            // entries in sqlParams.
            sqlBuilder.AppendLine(filter);
            // When several detail rows match, ordering by FID makes the returned row the one with
            // the lowest FID.
            sqlBuilder.Append(" Order By FID");

            DynamicObjectCollection flexData = DBUtils.ExecuteDynamicObject(ctx, sqlBuilder.ToString(), null, null, CommandType.Text, sqlParams.ToArray());

            // Returns only that first row, or null when nothing matches.
            if (flexData != null && flexData.Count > 0)
            {
                return flexData[0];
            }

            return null;
        }

        /// <summary>
        /// 取得条件
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="objList"></param>
        /// <param name="sqlParams"></param>
        /// <returns></returns>
        private string GetFlexDataFilter(DynamicObject obj, List<DynamicObject> objList, ref  List<SqlParam> sqlParams)
        {
            StringBuilder sqlBuilder = new StringBuilder();
            string key;
            // Builds one clause for each item definition and adds any parameter to sqlParams in
            // the same order. Items whose key is empty add nothing.
            foreach (DynamicObject item in objList)
            {
                // The first character of the flex number is dropped to get the property name on
                // obj. For example, "FF100001" becomes the property "F100001".
                key = item["FFlexNumber"].ToString().Substring(1);

                if (!string.IsNullOrEmpty(key))
                {
                    // A missing property means the object's type no longer matches the current
                    // definitions. The user gets a business exception with code "101" asking them
                    // to save and reopen the document.
                    if (!obj.DynamicObjectType.Properties.ContainsKey(key))
                    {
                        string msg = string.Format(ResManager.LoadKDString("维度定义已经发生了变更，无法继续操作。\r\n请【保存】或【暂存】并关闭当前单据，再重新打开。\r\n属性名：{0}。", "002002030033931", SubSystemType.BOS, new object[0]), key);
                        throw new KDBusinessException("101", msg);
                    }

                    string fieldName;
                    string filterValue;
                    // The parameter name combines the flex number with the item's 1-based list
                    // position. For example, the second item "FF100002" gives "@FF100002_2", so
                    // names never repeat within one filter.
                    string paramString = string.Format("@{0}_{1}", item["FFlexNumber"], (objList.IndexOf(item) + 1));
                    // These types are read from the "<key>_Id" property. A null or empty value
                    // becomes "0", so the clause then matches rows whose column is 0.
                    if ((Convert.ToInt32(item["FValueType"]) == 0 || Convert.ToInt32(item["FValueType"]) == 3))//基础资料类辅助属性,辅助项值
                    {
                        fieldName = key + "_Id";
                        if (obj[fieldName] != null && !ObjectUtils.IsNullOrEmpty(obj[fieldName].ToString()))
                        {
                            filterValue = obj[fieldName].ToString();
                        }
                        else
                        {
                            filterValue = "0";
                        }

                        sqlBuilder.AppendLine(" and " + item["FFlexNumber"].ToString() + " = " + paramString + " ");
                        sqlParams.Add(new SqlParam(paramString, KDDbType.Int64, filterValue));
                    }
                    else if (Convert.ToInt32(item["FValueType"]) == 1)
                    {
                        //特殊类型辅助属性
                        fieldName = key + "_Id";
                        // When the ID is present, the column must equal it. When it is absent, no
                        // parameter is added and the clause instead matches a column that is empty
                        // or a single space.
                        if (obj[fieldName] != null && !ObjectUtils.IsNullOrEmpty(obj[fieldName].ToString()))
                        {
                            sqlBuilder.AppendLine(" and " + item["FFlexNumber"].ToString() + " = " + paramString + " ");
                            sqlParams.Add(new SqlParam(paramString, KDDbType.Int64, obj[fieldName]));
                        }
                        else
                        {
                            sqlBuilder.AppendLine(" and (" + item["FFlexNumber"].ToString() + " = '' ");//oraclle兼容
                            sqlBuilder.AppendLine(" or " + item["FFlexNumber"].ToString() + " = ' ') ");//oraclle兼容
                        }
                    }
                    else
                    {
                        // Types other than 0, 1 and 3 read the property named exactly by the key,
                        // without the "_Id" suffix.
                        fieldName = key;

                        string customDataType = item["FCustomDataType"].ToString();
                        if (customDataType == "1"//短文本
                            || customDataType == "5")//长文本
                        {
                            // A missing text value is compared as "0". Short text is sent as
                            // String and long text as Clob.
                            if (obj[fieldName] != null && !ObjectUtils.IsNullOrEmpty(obj[fieldName].ToString()))
                            {
                                filterValue = obj[fieldName].ToString();
                            }
                            else
                            {
                                filterValue = "0";
                            }
                            sqlBuilder.AppendLine(" and " + item["FFlexNumber"].ToString() + " = " + paramString + " ");
                            KDDbType dbType = (customDataType == "1") ? KDDbType.String : KDDbType.Clob;
                            sqlParams.Add(new SqlParam(paramString, dbType, filterValue));
                        }
                        else if (customDataType == "2")//数值类型
                        {
                            //值为0都滤掉，特殊情况进行转换
                            //数值型为null FName=' '
                            //数值型为0 FName='0'
                            if (obj[fieldName] != null && !ObjectUtils.IsNullOrEmpty(obj[fieldName].ToString()))
                            {
                                // A present numeric value is compared as an Int64 parameter.
                                // Otherwise the clause below matches an empty or single-space
                                // column, and no parameter is added.
                                sqlBuilder.AppendFormat(" AND {0} = {1} ", item["FFlexNumber"].ToString(), paramString);
                                sqlParams.Add(new SqlParam(paramString, KDDbType.Int64, obj[fieldName].ToString()));
                            }
                            else
                            {
                                sqlBuilder.AppendLine(" and (" + item["FFlexNumber"].ToString() + " = '' ");//oraclle兼容
                                sqlBuilder.AppendLine(" or " + item["FFlexNumber"].ToString() + " = ' ') ");//oraclle兼容
                            }
                        }
                        else if (customDataType == "3" || customDataType == "6")//日期类型//时间类型
                        {
                            // A null or empty date or time adds an "is null" test with no
                            // parameter. Otherwise the value is passed as a DateTime parameter.
                            if (obj[fieldName] == null || obj[fieldName].ToString() == "")
                            {
                                sqlBuilder.AppendLine(" and " + item["FFlexNumber"].ToString() + " is null ");
                            }
                            else
                            {
                                sqlBuilder.AppendLine(" and " + item["FFlexNumber"].ToString() + " = " + paramString + " ");
                                sqlParams.Add(new SqlParam(paramString, KDDbType.DateTime, obj[fieldName]));
                            }
                        }
                        else if (customDataType == "4")//布尔类型
                        {
                            int boolInt;
                            // Only a value whose text is "false", ignoring case, gives 0. A null,
                            // "true" or any other value gives 1, so a missing boolean is matched
                            // as 1.
                            if (obj[fieldName] != null && obj[fieldName].ToString().EqualsIgnoreCase("false"))
                            {
                                boolInt = 0;
                            }
                            else
                            {
                                boolInt = 1;
                            }
                            sqlBuilder.AppendLine(" and " + item["FFlexNumber"].ToString() + " = " + paramString + " ");
                            sqlParams.Add(new SqlParam(paramString, KDDbType.Int32, boolInt));
                        }
                        else
                        {
                            // An unknown custom data type adds a clause that filters nothing, so
                            // that item does not narrow the match.
                            sqlBuilder.AppendLine(" and 1=1 ");
                        }
                    }
                }
            }
            // The result can be empty when no item yields a key, and GetFlexDataId treats that as
            // "no filter".
            return sqlBuilder.ToString();
        }

        /// <summary>
        /// 根据辅助属性数据的字段属性，获取已存在的辅助属性数据的逐渐
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="obj">BizObject实例，辅助属性数据DynamicObject实例（由UI赋值）</param>
        /// <param name="flexDataFormId">业务系统高级辅助资料表单编号</param>
        /// <returns>辅助属性数据的逐渐</returns>
        public long GetFlexDataId(Context ctx, DynamicObject obj, string flexDataFormId)
        {
            // Results: -1 when there are no definitions, obj is null or no clause was built; 0
            // when clauses were built but no detail row matches; otherwise the matching row's FID.
            string strWhere = "";
            long fid = -1;
            List<DynamicObject> inUseFlex = GetInUseFlexItemInfo(ctx, flexDataFormId);

            if (inUseFlex != null && inUseFlex.Count > 0 && obj != null)
            {
                List<SqlParam> sqlParams = new List<SqlParam>();
                // The same list is filled by GetFlexDataFilter and passed on, so the clause
                // placeholders and parameter values stay paired.
                strWhere = GetFlexDataFilter(obj, inUseFlex, ref sqlParams);

                if (strWhere != "")
                {
                    // The same form ID chooses the detail table, so the definitions and the
                    // columns they refer to come from one form.
                    DynamicObject flexItemDataObj = GetFlexDataByFilter(ctx, flexDataFormId, strWhere.ToString(), sqlParams);
                    if (flexItemDataObj != null)
                    {
                        fid = Convert.ToInt64(flexItemDataObj["FID"]);
                    }
                    else
                    {
                        fid = 0;
                    }
                }
            }
            return fid;
        }

        /// <summary>
        /// 取得已存在的辅助属性
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="flexDataFormId"></param>
        /// <returns></returns>
        public List<DynamicObject> GetFlexItemInfo(Context ctx, string flexDataFormId)
        {
            StringBuilder sqlBuilder = new StringBuilder();
            sqlBuilder.Remove(0, sqlBuilder.Length);

            if (flexDataFormId == "BD_FLEXITEMDETAILV")//BD_FlexItemDetailV
            {
                // The same queries as GetInUseFlexItemInfo with FValueSource added. The flex
                // values and grade item branches return an empty FValueSource, and the aux
                // property branch again orders by FNUMBER.
                sqlBuilder.AppendLine(" Select FID, FValueType,FFlexNumber,FCustomDataType,FValueSource from T_BD_FLEXITEMPROPERTY ");
                sqlBuilder.AppendLine(" where FDocumentStatus = 'C' ");
            }
            else if (flexDataFormId == "BD_FLEXSITEMDETAILV")//BD_FLEXSITEMDETAILV
            {
                sqlBuilder.AppendLine(" Select FID, FValueType,FFlexNumber,FCustomDataType ,FValueSource from T_BD_FLEXAUXPROPERTY ");
                sqlBuilder.AppendLine(" where FDocumentStatus = 'C' order by FNUMBER ");
            }
            else if (flexDataFormId == "BD_FLEXVALUESDETAIL")
            {
                sqlBuilder.AppendLine(" Select FID, 3 as FValueType, FFlexNumber,'' as FCustomDataType,'' as FValueSource  from T_BAS_FLEXVALUES ");
                sqlBuilder.AppendLine(" where FDocumentStatus = 'C' ");
            }
            else if (flexDataFormId == "HR_JS_FlexGradeItemDetail")
            {
                sqlBuilder.AppendLine(" Select FID, 0 as FValueType, concat('FG',tochar(FID)) as FFlexNumber,'' as FCustomDataType, '' as FValueSource from T_JS_FlexGradeItem ");
                sqlBuilder.AppendLine(" where FDocumentStatus = 'C' ");
            }

            DynamicObjectCollection flexItemInfo = DBUtils.ExecuteDynamicObject(ctx, sqlBuilder.ToString());
            return flexItemInfo.ToList();
        }
        #region 
        /// <summary>
        /// 获取辅助项类型的名称
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns>辅助项类型名称的集合,key:辅助项类型编码，Value:名称</returns>
        public Dictionary<string, string> GetFlexTypeName(Context ctx)
        {
            // The locale is passed as a parameter here, and the left join leaves FNAME null for
            // numbers with no name in that locale. Unlike the queries above, rows are not filtered
            // on document status.
            string strSql = string.Format(@" SELECT A.FFLEXNUMBER, B.FNAME from {0} A left join {1} B on (A.FID = B.FID and B.FLOCALEID = @FLOCALEID)", "T_BD_FLEXITEMPROPERTY", "T_BD_FLEXITEMPROPERTY_L");
            SqlParam sqlPar = new SqlParam("@FLOCALEID", KDDbType.Int32, ctx.UserLocale.LCID);
            Dictionary<string, string> flexTypes = new Dictionary<string, string>();
            DynamicObjectCollection fonditions = DBUtils.ExecuteDynamicObject(ctx, strSql, null, null, CommandType.Text, new SqlParam[] { sqlPar });
            if (fonditions != null && fonditions.Count() > 0)
            {
                foreach (DynamicObject fonditon in fonditions)
                {
                    if (fonditon != null && fonditon.DynamicObjectType.Properties.ContainsKey("FFLEXNUMBER"))
                    {
                        var number = fonditon["FFLEXNUMBER"].Object2String();
                        // Keys are upper-cased with the invariant culture, and the first row wins.
                        // For example, "f5" then "F5" give one key "F5" with the first row's name.
                        // Blank numbers are skipped.
                        if (!string.IsNullOrWhiteSpace(number) && !flexTypes.ContainsKey(number.ToUpperInvariant()))
                            flexTypes[number.ToUpperInvariant()] = fonditon.DynamicObjectType.Properties.ContainsKey("FNAME") ? fonditon["FNAME"].Object2String() : string.Empty;
                    }
                }
            }
            return flexTypes;
        }

        /// <summary>
        /// Returns one LocaleValue for each upper-cased flex number, holding the name in every
        /// locale that has a localized row.
        /// </summary>
        public Dictionary<string, LocaleValue> GetFlexTypeNameAllLang(Context ctx)
        {
            // The query starts from the localized table, so each row carries one locale's name. A
            // localized row with no matching property row yields a null number, which is skipped
            // below.
            string strSql = string.Format(@"SELECT P.FFLEXNUMBER,PL.FNAME,PL.FLOCALEID FROM {0} PL
LEFT JOIN {1} P ON P.FID = PL.FID"
                        , "T_BD_FLEXITEMPROPERTY_L"
                        , "T_BD_FLEXITEMPROPERTY");
            Dictionary<string, LocaleValue> flexTypes = new Dictionary<string, LocaleValue>();
            using (var reader = DBUtils.ExecuteReader(ctx, strSql))
            {
                while (reader.Read())
                {
                    var number = DBReaderUtils.GetString(reader, "FFLEXNUMBER");
                    if (!number.IsNullOrEmptyOrWhiteSpace())
                    {
                        number = number.ToUpperInvariant();
                        // Rows for the same number in any case share one LocaleValue. For example,
                        // ("F5", 2052, X) and ("f5", 1033, Y) give "F5" with 2052 set to X and
                        // 1033 set to Y. A repeated number and locale pair overwrites the earlier
                        // name.
                        if (!flexTypes.ContainsKey(number))
                            flexTypes[number] = new LocaleValue();
                        int locale = DBReaderUtils.GetInt(reader, "FLOCALEID");
                        string name = DBReaderUtils.GetString(reader, "FNAME");
                        flexTypes[number][locale] = name;
                    }
                }
            }
            return flexTypes;
        }

        #endregion
    }
}
