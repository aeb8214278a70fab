/*
 * Validator that blocks an operation on assistant data entries that are still referenced
 * elsewhere. Validate runs up to three reference checks in order: enabled material auxiliary
 * properties with recorded auxiliary values, auxiliary-property dimension data, and accounting
 * dimension data. All checks write into one map from entry id to a localized message. Before the
 * second and third checks, the ids already in the map are dropped, so each entry is reported by
 * the earliest check that finds it. After the checks, every map entry becomes an error on the
 * matching data entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Kingdee.BOS;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Util;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.DynamicForm.Operation;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;

namespace Kingdee.BOS.App.Core.Validation
{
    public class AssistantDataRefValidator : AbstractValidator
    {
        public override void InitializeConfiguration(ValidateContext validateContext, Context ctx, ExtendedDataEntitySet extendedDataEntitySet)
        {
            base.InitializeConfiguration(validateContext, ctx, extendedDataEntitySet);
            //取得单据头主表标识，这里取第1个，一般都是第一个是单据头主表
            if (this.EntityKey == null)
            {
                // Falls back to the first entity of the business info when no entity key was
                // configured.
                this.EntityKey = validateContext.BusinessInfo.GetEntity(0).Key;
            }
        }

        public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {

            #region 辅助资料是否被基础资料和辅助属性字段引用
            // A null array yields no errors; an empty one still runs the first query, with an
            // empty id list.
            if (dataEntities == null) return;
            List<string> entryIds = new List<string>();
            //组织查询条件
            foreach (ExtendedDataEntity t in dataEntities)
            {
                // Ids are collected as strings and de-duplicated, because they travel as a varchar
                // table parameter and are later matched as text.
                var id = t["Id"].ToString();
                if (!entryIds.Contains(id))
                {
                    entryIds.Add(id);
                }
            }
            StringBuilder sb;
            Dictionary<string, string> dctEntryIdErrorMap = new Dictionary<string, string>();
            string errDbValue, errFflexNumber;
            {
               
                sb = new StringBuilder();
                // GetSqlWithCardinality turns the @fid table parameter into a row source that is
                // spliced into the FROM clause as t2, so the joins below only see rows whose entry
                // id is in the list.
                var sql = StringUtils.GetSqlWithCardinality(entryIds.Distinct().Count(), "@fid", 2, true);
                var pars = new List<SqlParam> {
                    new SqlParam("@fid", KDDbType.udt_varchartable, entryIds.ToArray()),
                    new SqlParam("@flocaleid", KDDbType.Int32, ctx.UserLocale.LCID)
                };
                // A row appears only when the entry's assistant data type is the value source of a
                // flexible auxiliary property with value type '1', that property is enabled on a
                // material, and an auxiliary value record for the same material uses this entry;
                // the names come in the user's locale.
                sb.Append($@" select t7.fname,t8.fname,t6.fname,t1.fentryid from T_BAS_ASSISTANTDATAENTRY t1 join {sql} t2 on t2.fid = t1.fentryid ");
                sb.Append($@" join T_BAS_ASSISTANTDATA t3 on t1.fid = t3.fid ");
                sb.Append($@" join T_BAS_ASSISTANTDATA_l t7 on t1.fid = t7.fid and t7.flocaleid = @flocaleid ");
                sb.Append($@" join T_BD_FLEXAUXPROPERTY t4 on t3.fid = t4.fvaluesource and t4.fvaluetype = '1' ");
                sb.Append($@" join T_BD_FLEXAUXPROPERTY_l t8 on t4.fid = t8.fid and t8.flocaleid = @flocaleid ");
                sb.Append($@" join T_BD_MATERIALAUXPTY t5 on t4.fid = t5.fauxpropertyid and t5.fisenable = '1' ");
                sb.Append($@" join T_BD_MATERIAL_L t6 on t5.fmaterialid = t6.fmaterialid and t6.flocaleid = @flocaleid ");
                sb.Append($@" join T_BD_AUXPTYVALUEENTITY t9 on t1.fentryid = t9.fauxptyid ");
                sb.Append($@" join T_BD_AUXPTYVALUE t10 on t9.fauxptyvalueid=t10.fauxptyvalueid and t6.fmaterialid=t10.fmaterialid ");
                using (var reader = DBUtils.ExecuteReader(ctx, sb.ToString(), pars))
                {
                    while (reader.Read())
                    {
                        // Column 3 is the entry id key. The message takes the assistant data name,
                        // then the material name (column 2), then the property name (column 1).
                        // When several materials match, later rows overwrite earlier ones, so only
                        // one material is named.
                        dctEntryIdErrorMap[reader.GetValue(3).ToString()] = string.Format(ResManager.LoadKDString("辅助资料【{0}】，被物料【{1}】启用的辅助属性【{2}】引用", "002002030033208", SubSystemType.BD, new object[0]),
                            reader.GetValue(0).ToString(), reader.GetValue(2).ToString(), reader.GetValue(1).ToString());
                    }
                }

                #region 根据核算维度表查询
                //剔除掉物料上已经引用的数据
                entryIds = entryIds.Where(a => !dctEntryIdErrorMap.Keys.Contains(a)).ToList();
                if (entryIds.Count > 0)
                {
                    // Each tuple holds the assistant data id, entry id, the property's flex
                    // number, the property name and the entry's localized data value; the flex
                    // number is used below as a column name of the dimension detail view.
                    List<Tuple<string, string, string, string, string>> lst = new List<Tuple<string, string, string, string, string>>();
                    var sql2 = StringUtils.GetSqlWithCardinality(entryIds.Count, "@fid", 2, true);
                    var pars2 = new List<SqlParam> {
                        new SqlParam("@fid", KDDbType.udt_varchartable, entryIds.ToArray()),
                        new SqlParam("@flocaleid", KDDbType.Int32, ctx.UserLocale.LCID)
                    };
                    sb = new StringBuilder();
                    sb.Append($@" select t3.fid,t1.fentryid,t4.FFLEXNUMBER,t8.fname,t9.FDATAVALUE from T_BAS_ASSISTANTDATAENTRY t1 join {sql2} t2 on t2.fid = t1.fentryid ");
                    sb.Append($@" join T_BAS_ASSISTANTDATA t3 on t1.fid = t3.fid ");
                    // FFLEXNUMBER must be non-empty because it becomes a column name in the detail
                    // query; an empty one would leave an invalid select list and condition.
                    sb.Append($@" join T_BD_FLEXAUXPROPERTY t4 on t3.fid = t4.fvaluesource and t4.fvaluetype = '1' and t4.FFLEXNUMBER!='' ");
                    sb.Append($@" join T_BD_FLEXAUXPROPERTY_l t8 on t4.fid = t8.fid and t8.flocaleid = @flocaleid ");
                    sb.Append($@" join T_BAS_ASSISTANTDATAENTRY_l t9 on t1.fentryid = t9.fentryid and t9.flocaleid = @flocaleid ");
                    using (var reader = DBUtils.ExecuteReader(ctx, sb.ToString(), pars2))
                    {
                        //组织维度数据查询条件
                        while (reader.Read())
                        {
                            lst.Add(new Tuple<string, string, string, string, string>(reader.GetString(0), reader.GetString(1), reader.GetString(2), reader.GetString(3), reader.GetString(4)));
                        }
                    }
                    // Skipped when no property of this kind draws on the remaining entries' types,
                    // so no query with an empty condition is sent.
                    if (lst.Count > 0)
                    {
                        sb = new StringBuilder();
                        var pars3 = new List<SqlParam>();
                        var conditions = new List<string>();
                        // One parameter per tuple, named @fv0, @fv1 and so on, is compared with
                        // that tuple's flex-number column. For example, two tuples with flex
                        // number FF1 and entries 11 and 12 give select FF1,FF1 ... where FF1=@fv0
                        // or FF1=@fv1.
                        for (int idx = 0; idx < lst.Count; idx++)
                        {
                            pars3.Add(new SqlParam("@fv" + idx, KDDbType.String, lst[idx].Item2));
                            conditions.Add(lst[idx].Item3 + "=@fv" + idx);
                        }
                        //查询核算维度数据
                        sb.Append($@" select {string.Join(",", lst.Select(a => a.Item3))} from T_BD_FLEXSITEMDETAILV where {string.Join(" or ", conditions)}");
                        using (var reader = DBUtils.ExecuteReader(ctx, sb.ToString(), pars3))
                        {
                            while (reader.Read())
                            {
                                // Every returned row is checked against every collected column; a
                                // column holding an entry's own id flags that entry (entries of one
                                // lookup type share the column).
                                foreach (var tp in lst)
                                {
                                    errDbValue = DBReaderUtils.GetString(reader, tp.Item3);
                                    // Reading by column name lets repeated columns in the select
                                    // list resolve. A match stores a message built from the
                                    // entry's data value and the property name, and a repeat match
                                    // just overwrites the same key.
                                    if (StringUtils.EqualsIgnoreCase(errDbValue, tp.Item2))
                                    {
                                        dctEntryIdErrorMap[tp.Item2] = string.Format(ResManager.LoadKDString("辅助资料【{0}】被启用的辅助属性【{1}】维度数据引用", "002002030033020", SubSystemType.BD, new object[0]),
                                            tp.Item5, tp.Item4);
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion

                #region 根据核算维度数据表查询
                //剔除被引用过的数据
                entryIds = entryIds.Where(a => !dctEntryIdErrorMap.Keys.Contains(a)).ToList();
                // Same two-step lookup as above, but against accounting dimension properties
                // (t_bd_FlexItemProperty) and their detail view T_BD_FLEXITEMDETAILV, and only for
                // entries that no earlier check flagged.
                if (entryIds.Count > 0)
                {
                    List<Tuple<string, string, string, string, string>> lst = new List<Tuple<string, string, string, string, string>>();
                    var sql2 = StringUtils.GetSqlWithCardinality(entryIds.Count, "@fid", 2, true);
                    var pars2 = new List<SqlParam> {
                        new SqlParam("@fid", KDDbType.udt_varchartable, entryIds.ToArray()),
                        new SqlParam("@flocaleid", KDDbType.Int32, ctx.UserLocale.LCID)
                    };
                    sb = new StringBuilder();
                    sb.Append($@" select t3.fid,t1.fentryid,t4.FFLEXNUMBER,t8.fname,t9.FDATAVALUE from T_BAS_ASSISTANTDATAENTRY t1 join {sql2} t2 on t2.fid = t1.fentryid ");
                    sb.Append($@" join T_BAS_ASSISTANTDATA t3 on t1.fid = t3.fid ");
                    sb.Append($@" join t_bd_FlexItemProperty t4 on t3.fid = t4.fvaluesource and t4.fvaluetype = '1' and t4.FFLEXNUMBER!='' ");
                    sb.Append($@" join t_bd_FlexItemProperty_l t8 on t4.fid = t8.fid and t8.flocaleid = @flocaleid ");
                    sb.Append($@" join T_BAS_ASSISTANTDATAENTRY_l t9 on t1.fentryid = t9.fentryid and t9.flocaleid = @flocaleid ");
                    using (var reader = DBUtils.ExecuteReader(ctx, sb.ToString(), pars2))
                    {
                        //组织维度数据查询条件
                        while (reader.Read())
                        {
                            lst.Add(new Tuple<string, string, string, string, string>(reader.GetString(0), reader.GetString(1), reader.GetString(2), reader.GetString(3), reader.GetString(4)));
                        }
                    }
                    if (lst.Count > 0)
                    {
                        sb = new StringBuilder();
                        var pars3 = new List<SqlParam>();
                        var conditions = new List<string>();
                        for (int idx = 0; idx < lst.Count; idx++)
                        {
                            pars3.Add(new SqlParam("@fv" + idx, KDDbType.String, lst[idx].Item2));
                            conditions.Add(lst[idx].Item3 + "=@fv" + idx);
                        }
                        //查询核算维度数据
                        sb.Append($@" select {string.Join(",", lst.Select(a => a.Item3))} from T_BD_FLEXITEMDETAILV where {string.Join(" or ", conditions)}");
                        using (var reader = DBUtils.ExecuteReader(ctx, sb.ToString(), pars3))
                        {
                            while (reader.Read())
                            {
                                foreach (var tp in lst)
                                {
                                    errFflexNumber = DBReaderUtils.GetString(reader, tp.Item3);
                                    // Each column value is compared case-insensitively with the
                                    // entry id, as in the auxiliary-property check; the message
                                    // names the entry's data value and the dimension.
                                    if (StringUtils.EqualsIgnoreCase(errFflexNumber, tp.Item2))
                                    {
                                        dctEntryIdErrorMap[tp.Item2] = string.Format(ResManager.LoadKDString("辅助资料【{0}】被启用的核算维度【{1}】维度数据引用", "002002030033022", SubSystemType.BD, new object[0]),
                                            tp.Item5, tp.Item4);
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion

                // Each flagged id is mapped back to its entity by comparing the entity's Id with
                // the id string. The error carries the entity's data index and row index so it
                // points at the right row.
                foreach (var kv in dctEntryIdErrorMap)
                {
                    var dataEntity = dataEntities.Where(p => p["Id"].Equals(kv.Key)).FirstOrDefault();
                    validateContext.AddError(dataEntity.DataEntity,
                        new ValidationErrorInfo("",
                            dataEntity.DataEntity["Id"].ToString(),
                            dataEntity.DataEntityIndex,
                            dataEntity.RowIndex,
                            "E5", kv.Value, "", ErrorLevel.Error));
                }
            }
            #endregion
        }
    }
}
