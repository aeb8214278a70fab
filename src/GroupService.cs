/*
 * Builds and runs one SQL query for the groups of a form's group field, limited to the group ids
 * the permission service grants the user. The parameter picks one of three modes: explicit group
 * keys, base-data primary keys (the base table left-joined to its group table through the group
 * field column), or every permitted group with the field's id. Every mode numbers rows with
 * ROW_NUMBER, keeps numbers between StartRow and EndRow, caps the outer select with TOP and joins
 * the group's _L table for the user's locale. Up to 50 ids are inlined; longer lists become
 * table-valued parameters.
 */
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Kingdee.BOS.Core.Objects;
using System.Linq;
using Kingdee.BOS.Core.Permission.Objects;
using Kingdee.BOS.App.Data;

namespace Kingdee.BOS.App.Core  
{
    public class GroupService : IGroupService
    {
        /// <summary>
        /// 获取基础资料的分组信息
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="queryGroupEntity"></param>
        /// <returns></returns>
        public DynamicObjectCollection GetGroupInfo(Context ctx, QueryGroupParameter queryGroupEntity)
        {
            DynamicObjectCollection result = null;
            // Missing query parameters give null rather than an empty collection, as do the
            // no-permission and no-permitted-key cases below.
            if (queryGroupEntity == null || queryGroupEntity.MetaData == null || queryGroupEntity.GroupField == null)
            {
                return result;
            }

            //查询当前用户拥有的所有分组组织
            List<long> perGoupIds = GetGroupIds(ctx, queryGroupEntity.MetaData.BusinessInfo, queryGroupEntity.GroupField);
            if (ListUtils.IsEmpty(perGoupIds))
            {
                return result;
            }
            string pkName = queryGroupEntity.MetaData.BusinessInfo.GetForm().PkFieldName;
            string tableName = queryGroupEntity.GroupField.Entity.TableName;
            string groupTable = queryGroupEntity.GroupField.TableName;
            string sql = string.Empty;
            string sql2 = string.Empty;
            // With full paths enabled, FFULLPARENTPATH is appended to both select lists; otherwise
            // a single space leaves them unchanged.
            string fullPathField = GetFullParentPath(queryGroupEntity.GroupField.FullPathEnable);
            SqlParam prm = null;
            List<SqlParam> sqlParamList = new List<SqlParam>();
            string keyCode = queryGroupEntity.GroupField.Id;
            string querySelect1 = "FID,FNUMBER,FGROUPID,FPARENTID,FFULLPARENTID,FLEFT,FRIGHT,FNAME,FDESCRIPTION" + fullPathField;
            string querySelect2 = "FNAME,FDESCRIPTION" + fullPathField;
            // Both limits apply. With StartRow 1, EndRow 20 and Top 10, the inclusive range passes
            // rows numbered 1 to 20 and TOP then returns 10 of them.
            string rowFilter = $"fidentityid between {queryGroupEntity.StartRow} and {queryGroupEntity.EndRow}";
            string topValue = "top " + queryGroupEntity.Top;

            if (!ListUtils.IsEmpty(queryGroupEntity.GroupPkIds))//指定主键小组
            {
                // Keeps only the keys the user may see and removes duplicates, then writes the
                // filtered array back onto the caller's parameter object. Each key must convert to
                // a 64-bit integer.
                queryGroupEntity.GroupPkIds = queryGroupEntity.GroupPkIds.Where(pk => perGoupIds.Contains(Convert.ToInt64(pk))).Distinct().ToArray();
                if (ListUtils.IsEmpty(queryGroupEntity.GroupPkIds))
                {
                    // When none of the requested keys is permitted, the call ends with null.
                    return null;
                }
                StringBuilder builder = new StringBuilder();
                builder.AppendFormat("SELECT {0} {1} FROM ( ", topValue, querySelect1);
                builder.AppendFormat(" SELECT ROW_NUMBER() OVER(ORDER BY tbgroup.FID) as fidentityid, tbgroup.*,{1} FROM {0} tbgroup ", groupTable, querySelect2);
                builder.AppendFormat(" LEFT JOIN {0}_L GL on GL.FID = tbgroup.FID AND GL.FLOCALEID =@FLOCALEID ",groupTable);
                // One key becomes an Int32 parameter. Two to 50 keys are converted to long and
                // inlined as numbers. Fifty-one or more go through the @FGID table parameter,
                // joined as t0.
                if (queryGroupEntity.GroupPkIds.Length == 1)
                {
                    builder.Append(" WHERE tbgroup.FID = @FID ");
                    prm = new SqlParam("@FID", KDDbType.Int32, ObjectUtils.Object2Int(queryGroupEntity.GroupPkIds[0],0));
                    sqlParamList.Add(prm);
                }
                else if (queryGroupEntity.GroupPkIds.Length <= 50)
                {
                    builder.AppendFormat(" WHERE tbgroup.FID in ({0}) ", string.Join(",", queryGroupEntity.GroupPkIds.Select(pk => Convert.ToInt64(pk))));
                }
                else
                {
                    string inStr = StringUtils.GetSqlWithCardinality(queryGroupEntity.GroupPkIds.Length, "@FGID");
                    builder.AppendFormat(" INNER JOIN {0} t0 on  tbgroup.FID = t0.FID ", inStr);
                    long[] gids = Array.ConvertAll(queryGroupEntity.GroupPkIds, s => long.Parse(s.ToString()));
                    prm = new SqlParam("@FGID", KDDbType.udt_inttable, gids);
                    sqlParamList.Add(prm);
                }
                // Rows are numbered in FID order inside the subquery, and the outer filter keeps
                // the requested range of that order.
                builder.AppendFormat(" ) tbList WHERE {0}", rowFilter);
                // The locale parameter falls back to 2052 when the context has no user locale, and
                // every mode uses the same fallback.
                sqlParamList.Add(new SqlParam("@FLOCALEID", KDDbType.Int32, ctx.UserLocale == null ? 2052 : ctx.UserLocale.LCID));
                sql = builder.ToString();
            }
            else if (!ListUtils.IsEmpty(queryGroupEntity.PkValues))
            {

                // Here each row is a base-data record. Its primary key is exposed as ID and rows
                // are numbered in primary key order, with the matched group's columns alongside.
                StringBuilder strBuilderBas = new StringBuilder();
                strBuilderBas.AppendFormat(" SELECT {0} ID,{1} FROM ( ", topValue, querySelect1);
                strBuilderBas.AppendFormat(" SELECT ROW_NUMBER() OVER(ORDER BY tbbas.{0}) as fidentityid, tbbas.{0} as ID,tbgroup.*,{1}", pkName, querySelect2);
                strBuilderBas.AppendFormat(" FROM {0} tbbas ", tableName);
                strBuilderBas.AppendFormat(" LEFT JOIN {0} TBGROUP  ON  tbbas.{1} = TBGROUP.FID ", groupTable, queryGroupEntity.GroupField.FieldName);
                strBuilderBas.AppendFormat(" LEFT JOIN {0}_L GL ON  GL.FID = tbgroup.FID AND GL.FLOCALEID = @FLOCALEID ", groupTable);
                // Conditions collect in strWhere while joins go into strBuilderBas. strWhere is
                // appended only after all joins, so every INNER JOIN lands ahead of the WHERE
                // clause.
                StringBuilder strWhere = new StringBuilder(" WHERE 1=1 ");
                
                // Because the WHERE tests tbgroup.FID, base records whose group is missing or not
                // permitted drop out even though the group table is left-joined.
                if (perGoupIds.Count <= 50)
                {
                    strWhere.AppendFormat(" AND tbgroup.FID IN ({0}) ", string.Join<long>(",", perGoupIds));
                }
                else
                {
                    // More than 50 permitted ids are deduplicated and joined through the @FGID
                    // table parameter as t2. That alias keeps it apart from the t0 join used for
                    // many primary keys.
                    long[] gids = perGoupIds.ToArray().Distinct().ToArray();
                    string inStr = StringUtils.GetSqlWithCardinality(gids.Count(), "@FGID");
                    prm = new SqlParam("@FGID", KDDbType.udt_inttable, gids);
                    strBuilderBas.AppendFormat(" INNER JOIN {0} t2 ON tbgroup.FID = t2.FID ", inStr);
                    sqlParamList.Add(prm);
                }
                // The primary key's type decides the parameter types and the quoting in all three
                // key-count cases.
                var typePk = queryGroupEntity.MetaData.BusinessInfo.GetForm().GetPkFieldType();
                // A single key is bound as @FID, as AnsiString for string keys and Int32
                // otherwise. Each key-count case also requires the group's FGroupID to equal the
                // field id.
                if (queryGroupEntity.PkValues.Length == 1)
                {
                    if (typePk == typeof(string))
                    {
                        strWhere.AppendFormat(" AND tbbas.{0} = @FID AND tbgroup.FGroupID = @FGroupID", pkName);
                        prm = new SqlParam("@FID", KDDbType.AnsiString, ObjectUtils.Object2String(queryGroupEntity.PkValues[0]));
                    }
                    else
                    {
                        strWhere.AppendFormat(" AND tbbas.{0} = @FID AND tbgroup.FGroupID = @FGroupID", pkName);
                        prm = new SqlParam("@FID", KDDbType.Int32, ObjectUtils.Object2Int(queryGroupEntity.PkValues[0],0));
                    }
                    sqlParamList.Add(prm);
                }
                else if (queryGroupEntity.PkValues.Length <= 50)
                {
                    if (typePk == typeof(string))
                    {
                        // String keys are inlined in quotes with any embedded single quote
                        // doubled; numeric keys are converted to long and inlined bare.
                        strWhere.AppendFormat(" AND tbbas.{0} in ('{1}') AND tbgroup.FGroupID = @FGroupID", pkName, string.Join("','", queryGroupEntity.PkValues.Select(v => Convert.ToString(v).Replace("'", "''"))));
                    }
                    else
                    { 
                        strWhere.AppendFormat(" AND tbbas.{0} in ({1}) AND tbgroup.FGroupID = @FGroupID", pkName, string.Join(",", queryGroupEntity.PkValues.Select(v => Convert.ToInt64(v))));
                    }
                }
                else
                {
                    // More than 50 keys use a table parameter: a varchar table for string keys,
                    // otherwise an int table of parsed longs. Either way it is joined as t0 on the
                    // base primary key.
                    if (typePk == typeof(string))
                    {
                        sql2 = StringUtils.GetSqlWithCardinality(queryGroupEntity.PkValues.Length, "@FID", 2);
                        prm = new SqlParam("@FID", KDDbType.udt_varchartable, queryGroupEntity.PkValues);
                    }
                    else
                    {
                        long[] inArray = Array.ConvertAll(queryGroupEntity.PkValues, s => long.Parse(s.ToString()));
                        sql2 = StringUtils.GetSqlWithCardinality(queryGroupEntity.PkValues.Length, "@FID");
                        prm = new SqlParam("@FID", KDDbType.udt_inttable, inArray);
                    }
                    strBuilderBas.AppendFormat(" INNER JOIN {1} t0 ON tbbas.{0} = t0.FID ", pkName, sql2);
                    strWhere.Append(" AND tbgroup.FGroupID = @FGroupID");
                    sqlParamList.Add(prm);
                }
                // @FGroupID is bound once here, for whichever key-count case added the FGroupID
                // condition.
                sqlParamList.Add(new SqlParam("@FGroupID", KDDbType.AnsiString, keyCode));
                sqlParamList.Add(new SqlParam("@FLOCALEID", KDDbType.Int32, ctx.UserLocale == null ? 2052 : ctx.UserLocale.LCID));
                strBuilderBas.Append(strWhere);
                strBuilderBas.AppendFormat(" ) tbList WHERE {0}", rowFilter);
                sql = strBuilderBas.ToString();
            }
            else//查询的所有小组
            {
                // Lists every permitted group whose FGroupID equals the field's id, numbered in
                // FID order.
                StringBuilder builderGroup = new StringBuilder();
                builderGroup.AppendFormat("SELECT {0} {1} FROM ( ", topValue, querySelect1);
                builderGroup.AppendFormat(" SELECT ROW_NUMBER() OVER(ORDER BY tbgroup.FID) as fidentityid, tbgroup.*,{1} FROM {0} tbgroup ", groupTable, querySelect2);
                builderGroup.AppendFormat(" LEFT JOIN {0}_L GL on GL.FID = tbgroup.FID AND GL.FLOCALEID =@FLOCALEID ", groupTable);
                
                // Up to 50 permitted ids are inlined into the WHERE. More are deduplicated and
                // passed as the @FGID table parameter, with the FGroupID test placed after the
                // join.
                if (perGoupIds.Count <= 50)
                {
                    builderGroup.AppendFormat(" WHERE tbgroup.FGroupID = @FGroupID  AND  tbgroup.FID IN ({0}) ", string.Join<long>(",", perGoupIds));
                }
                else
                {
                    long[] gids = perGoupIds.ToArray().Distinct().ToArray();
                    string inStr = StringUtils.GetSqlWithCardinality(gids.Count(), "@FGID");
                    builderGroup.AppendFormat(" INNER JOIN {0} t0 on tbgroup.FID = t0.FID where tbgroup.FGroupID = @FGroupID ", inStr);
                    prm = new SqlParam("@FGID", KDDbType.udt_inttable, gids);
                    sqlParamList.Add(prm);
                }
                builderGroup.AppendFormat(" ) tbList WHERE {0}", rowFilter);
                sqlParamList.Add(new SqlParam("@FLOCALEID", KDDbType.Int32, ctx.UserLocale == null ? 2052 : ctx.UserLocale.LCID));
                sqlParamList.Add(new SqlParam("@FGroupID", KDDbType.AnsiString, keyCode));
                sql = builderGroup.ToString();
            }
            // The query runs once. The result holds whatever rows pass the paging filter and may
            // be an empty collection.
            result = DBUtils.ExecuteDynamicObject(ctx, sql, null, null, System.Data.CommandType.Text, ListUtils.IsEmpty(sqlParamList) ? null : sqlParamList.ToArray());
            return result;
        }

        

        /// <summary>
        /// Returns the suffix for both select lists: the full parent path column when enabled,
        /// otherwise a single space.
        /// </summary>
        private string GetFullParentPath(bool fullPathEnable)
        {
            if (!fullPathEnable)
            {
                return " ";
            }
            return ",FFULLPARENTPATH";
        }

        /// <summary>
        /// 根据当前用户所属权限控制类型和组织（对应基础资料的数据中心组织和管理中心组织）进行查询查询
        /// </summary>
        /// <param name="info"></param>
        /// <param name="groupField"></param>
        /// <returns></returns>
        private List<long> GetGroupIds(Context ctx, BusinessInfo info, GroupField groupField)
        {
            // Asks the permission service for the tree nodes of this form's group field and
            // returns their ids, or null when there are none. The caller treats null and empty
            // alike.
            GroupTreeQueryParameter queryInfo = new GroupTreeQueryParameter(info, groupField);
            List<GroupTreeNodeInfo> perGroups = Kingdee.BOS.Contracts.ServiceFactory.GetPermissionService(ctx).GetGroupTreeNodes(ctx, queryInfo);
            if (!ListUtils.IsEmpty(perGroups))
            {
                return perGroups.Select(i => i.Id).ToList();
            }
            return null;
        }
    }
}
