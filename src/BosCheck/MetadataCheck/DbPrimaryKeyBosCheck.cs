/*
 * Reports, for bill and basic-data forms on SQL Server or Oracle, each entity table that exists in
 * the database but has no primary key. For each stored entity it first asks whether a primary key
 * exists. Only if none is found does it check that the table exists, so a missing table is not
 * reported. A form whose entities all pass gets one pass result with no result type; otherwise it
 * gets one risk result per table without a key.
 */
using System;
using System.Data;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.BosCheck;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.BosCheck.MetadataCheck
{
    /// <summary>
    /// 数据库表主键检测
    /// </summary>
    public class DbPrimaryKeyBosCheck : AbstractMetadataBosCheck
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public DbPrimaryKeyBosCheck()
        {
            this.CheckItem = new BosCheckInfo()
            {
                Name = "数据库表主键检测",
                Desc = "检查业务对象实体绑定的数据库表是否存在主键"
            };
        }

        /// <summary>
        /// 检测
        /// </summary>
        public override void Check()
        {
            // A cancellation request after the base work ends the check before any query.
            base.Check();
            if (base.IsCancellationRequested())
            {
                return;
            }

            // Both queries return 1 when the thing looked for exists, and no row otherwise.
            string sqlPk;
            string sqlTableExists;
            if (DbQueryUtils.IsSqlServerDb(this.CheckContext.Context))
            {
                sqlPk = "/*dialect*/SELECT 1 FROM sys.objects WHERE parent_object_id=OBJECT_ID(@FTABLENAME) " +
                    " AND type='PK'";
                // SQL Server: the key query finds PK objects whose parent is the table, and the
                // existence query finds user tables (xtype U) by name.
                sqlTableExists = "/*dialect*/SELECT 1 FROM sysobjects WHERE name=@FTABLENAME AND xtype='U'";
            }
            else if (DbQueryUtils.IsOracleDb(this.CheckContext.Context))
            {
                sqlPk = "/*dialect*/SELECT 1 FROM user_constraints WHERE TABLE_NAME=:FTABLENAME " +
                    " AND CONSTRAINT_TYPE='P'";
                // Oracle: the queries look in user_constraints and USER_TABLES by exact table
                // name, which is why the name is upper-cased below.
                sqlTableExists = "/*dialect*/SELECT 1 FROM USER_TABLES WHERE TABLE_NAME=:FTABLENAME";
            }
            else
            {
                // Other databases are not checked and get no result.
                return;
            }
            foreach (FormMetadata metadata in this.CheckedObjects)
            {
                if (base.IsCancellationRequested())
                {
                    return;
                }
                if (metadata.ModelTypeId == ModelType.ModelType_Bill || metadata.ModelTypeId == ModelType.ModelType_BasicData)
                {
                    try
                    {
                        // isPass stays true only while no table of this form has been reported.
                        bool isPass = true;
                        string currRsultFormid = metadata.BusinessInfo.GetForm().Id;
                        foreach (Entity entity in metadata.BusinessInfo.Entrys)
                        {
                            // Entities without a table name, or with a nonzero SchemaType, are not
                            // checked.
                            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(entity.TableName) || entity.SchemaType != 0)
                            {
                                continue;
                            }

                            // The upper-cased name is sent as an ANSI string and the same
                            // parameter is used in both queries.
                            SqlParam param = new SqlParam("@FTABLENAME", KDDbType.AnsiString, entity.TableName.ToUpperInvariant());
                            // The default 0 is returned when no row comes back, so any value other
                            // than 1 is treated as no primary key.
                            int retval = DBUtils.ExecuteScalar<int>(this.CheckContext.Context, sqlPk, 0, param);
                            // 查询表是否存在主键
                            if (retval != 1)
                            {
                                // 检查数据库表是否存在
                                retval = DBUtils.ExecuteScalar<int>(this.CheckContext.Context, sqlTableExists, 0, param);
                                // A table that does not exist gives 0 here and is passed over
                                // without a result, so isPass stays true.
                                if (retval == 1)
                                {
                                    // 实体绑定的数据库表的主键不存在
                                    isPass = false;
                                    var checkResult = new BosCheckResult()
                                    {
                                        CheckObject = currRsultFormid,
                                        CheckSubItemName = ResManager.LoadKDString("检查实体绑定的数据库表是否存在主键", "00215132030032246", SubSystemType.FORM),
                                        CheckResultType = BosCheckInfo.BosCheckResultType.Risk,
                                        CheckResult = string.Format(ResManager.LoadKDString("实体【{0}】的数据库表【{1}】的主键不存在，可能会导致产生重复数据和影响数据查询性能，如非设计需要，请增加主键。", "00215132030032603", SubSystemType.FORM), this.GetEntityDisplayName(entity), entity.TableName)
                                    };
                                    base.AddCheckResult(checkResult);
                                }
                            }
                        }
                        // The pass result carries only the form and sub-item name, with no result
                        // type or message.
                        if (isPass)
                        {
                            BosCheckResult checkResult = new BosCheckResult()
                            {
                                CheckObject = currRsultFormid,
                                CheckSubItemName = ResManager.LoadKDString("检查实体绑定的数据库表是否存在主键", "00215132030032246", SubSystemType.FORM)
                            };
                            this.AddCheckResult(checkResult);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // An exception is logged and the form gets no pass result, but risk
                        // results already added remain.
                        this.AddLog(ex);
                    }
                }
            }
        }
    }
}
