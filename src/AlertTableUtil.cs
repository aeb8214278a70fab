/*
 * Creates database tables from form metadata, or extends existing ones, and builds a per-bill
 * voucher companion table. UpdateTableByBusinessInfo sends each entity through CreateTable.
 * CreateTable reads the live schema with GetTableSchema, which returns null when the table is
 * absent, and then fills one statement list through GenCreateTableSql or GenAlterTableSql. That
 * list is run as a single batch for each entity. After the entities, the method builds group-field
 * copy tables, item-class views, the allocate table, tracker tables and multi-assistant link
 * tables. The statements built here create tables, add columns and indexes, and fill new columns
 * from T_GL_VOUCHER; none drops a table or column. CreateVchInfoTable works on its own: it runs
 * every step outside the caller's transaction on a fresh connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;

using Kingdee.BOS.App.Core.MetaServicePlugIn;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.Util;
using Kingdee.BOS.Log;
using Kingdee.BOS.Resource;
using Kingdee.BOS.SQL.Exception;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 变更数据库表的工具类
    /// </summary>
    public class AlertTableUtil
    {
        /// <summary>
        /// Column names shared by several generators: FLocaleID goes on every _L multi-language
        /// table, FLeft and FRight go on the _TVRelation nested-set table, and FLevel is added to a
        /// tree form's head table.
        /// </summary>
        private const string devTreeField_LocaleId = "FLocaleID";
        private const string devTreeField_Left = "FLeft";
        private const string devTreeField_Right = "FRight";
        private const string devTreeField_FLevel = "FLevel";

        /// <summary>
        /// ElementTypeHeadEntity is compared with Entity.ElementType to tell header tables from
        /// entry tables. BillFormModelTypeId is the only FormMetadata.ModelTypeId for which
        /// CreateVchInfoTable does any work.
        /// </summary>
        private const int ElementTypeHeadEntity = 34;
        private const int BillFormModelTypeId = 100;

        // 字段存储类型
        private const int SqlImageType = 34;
        /// <summary>
        /// Codes compared with Field.FieldType in GenFieldDesc, and in CreateTable's length check.
        /// Each listed code maps to one column definition; any code not listed falls through to
        /// NVARCHAR(50).
        /// </summary>
        private const int SqlUniqueIdentifierType = 36;
        private const int SqlIntType = 56;
        private const int SqlDateTimeType = 61;
        private const int SqlNTextType = 99;
        private const int SqlDecimalType = 106;
        private const int SqlBigIntType = 127;
        private const int SqlVarcharType = 167;
        private const int SqlCharType = 175;
        private const int SqlNVarcharType = 231;
        private const int SqlXmlType = 241;

        #region 创建或更新表
        /// <summary>
        /// 根据单据模型中的配置创建或更新数据库表，本方法仅只抛出异常，如果需要判断方法是否执行成功可以调用UpdateFormMetadataTableWithResult 并与返回值来进行判断
        /// </summary>
        /// <param name="billMetaData"></param>
        /// <param name="ctx"></param>
        public static void UpdateFormMetadataTable(Context ctx, FormMetadata billMetaData)
        {
            // The bool result is dropped, so callers of this overload learn of failure only
            // through an exception thrown by the batch execution.
            UpdateFormMetadataTableWithResult(ctx, billMetaData);
        }

        /// <summary>
        /// 根据单据模型中的配置创建或更新数据库表
        /// </summary>
        /// <param name="billMetaData"></param>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public static bool UpdateFormMetadataTableWithResult(Context ctx, FormMetadata billMetaData)
        {
            // Only the BusinessInfo is used from the metadata. A null BusinessInfo comes back as
            // false without any database work.
            return UpdateTableByBusinessInfo(ctx, billMetaData.BusinessInfo);
        }

        /// <summary>
        /// 根据单据模型中的配置创建或更新数据库表
        /// </summary>
        /// <param name="businessInfo"></param>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public static bool UpdateTableByBusinessInfo(Context ctx, BusinessInfo businessInfo)
        {
            // Nothing is read or written for a null BusinessInfo, and false is returned.
            if(businessInfo == null)
            {
                return false;
            }

            // Becomes true as soon as any entity batch or group copy table actually executes DDL.
            // A false result on non-null input therefore means every table already matched and
            // nothing was sent, not that something failed.
            bool isSuccess = false;            
            // One reader serves both the group-field and the item-class lookups below, so every
            // lookup form's metadata is loaded through the same context.
            MetadataXmlReader reader = new MetadataXmlReader(ctx);

            Form form = businessInfo.GetForm();

            // 遍历所有Entity
            foreach (Kingdee.BOS.Core.Metadata.EntityElement.Entity entity in businessInfo.Entrys)
            {
                // Each entity runs its own batch inside CreateTable. An exception from a later
                // entity leaves the batches of earlier entities already sent, and skips all the
                // group, view, allocate, tracker and multi-assistant steps that follow.
                if (CreateTable(ctx, businessInfo, entity))
                {
                    isSuccess = true;
                }
            }
            // Group fields point at a lookup list form. Below, each one gets a table built from
            // that form's schema but stored under the group field's own table name.
            List<GroupField> groupFields = new List<GroupField>(businessInfo.GetFieldList().Where(p => p is GroupField).Select(p => p as GroupField));

            if (groupFields != null && groupFields.Count > 0)
            {
                // Holds only the result of the most recent GetLookUpObjects call, because each
                // miss replaces the whole dictionary. For fields with lookup ids X, Y, X, the
                // method fetches X, then Y (which replaces the dictionary), then X again. Only
                // back-to-back repeats of the same id hit this cache.
                Dictionary<string, LookUpObject> dict = null;
                foreach (var item in groupFields)
                {
                    // Only fields whose lookup object has not been resolved yet, but which carry a
                    // lookup id, are looked up here. Fields that already have a LookUpObject go
                    // straight to the copy-table step.
                    if (item.LookUpObject == null && !string.IsNullOrEmpty(item.LookUpObjectID))
                    {
                        LookUpObject lookup = null;
                        if (dict != null && dict.TryGetValue(item.LookUpObjectID, out lookup))
                        {
                            item.LookUpObject = lookup;
                        }
                        else
                        {
                            // Fetches one id at a time. The returned dictionary becomes the cache
                            // checked by the next field.
                            dict=FormDBUtils.GetLookUpObjects(ctx, new List<string>() { item.LookUpObjectID});
                            dict.TryGetValue(item.LookUpObjectID, out lookup);
                        }
                        
                        if (lookup != null)
                        {
                            // 操作的子实体对应查找的列表模型的数据表
                            item.LookUpObject = lookup;
                            // The resolved lookup is given the group field's table name. The
                            // copy-table step below then reads item.TableName when it redirects
                            // the lookup form's first entity.
                            item.LookUpObject.TableName = item.TableName;
                        }
                    }
                    // 当是树状结构时且树表不存在恢复树表，当启用会话工具时创建树复制表
                    if (item.LookUpObject != null && !string.IsNullOrEmpty(item.LookUpObject.FormId) && !string.IsNullOrEmpty(item.TableName))
                    {
                        // 创建分组复制表
                        FormMetadata formMetadata = (FormMetadata)reader.Load(item.LookUpObject.FormId, true, false, false, 0, false);
                        // The lookup form's schema is reused here: the first entity of this
                        // BusinessInfo gets the group field's table name, so CreateTable builds or
                        // extends that table with the lookup form's header columns.
                        BusinessInfo tmpBillInfo = ObjectUtils.CreateCopy(formMetadata.BusinessInfo) as BusinessInfo;
                        tmpBillInfo.GetEntity(0).TableName = item.TableName;

                        // The FPARENTID index is attempted only when CreateTable actually ran DDL
                        // for the copy table. If the table already matched, no index statement is
                        // issued.
                        if (CreateTable(ctx, tmpBillInfo, tmpBillInfo.GetEntity(0)))
                        {
                            // The name comes from GetIdxName. For example, "T_A_T_GROUP" yields
                            // "T_A_IDX_GROUP_PID", and "T_BD_GROUP" yields "IDX_BD_GROUP_PID".
                            string strIdxTableName = GetIdxName(item.TableName);
                            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(strIdxTableName))
                            {
                                // The check against KSQL_INDEXES makes the statement a no-op when
                                // the index already exists, so repeated runs do not fail on a
                                // duplicate index.
                                string sql = string.Format("IF NOT EXISTS (SELECT 1 FROM KSQL_INDEXES WHERE KSQL_INDNAME = '{0}')CREATE INDEX {0} ON  {1} (FPARENTID);", strIdxTableName, item.TableName);
                                DBUtils.Execute(ctx, sql);
                            }
                            isSuccess = true;
                        }
                    }
                }
            }
            List<SqlObject> batchSQLList = new List<SqlObject>();

            // Item-class fields do not add columns through this path. Each one contributes view
            // SQL that spans the forms it can reference.
            List<ItemClassTypeField> itemClassTypeFields = new List<ItemClassTypeField>(businessInfo.GetFieldList().Where(p => p is ItemClassTypeField).Select(p => p as ItemClassTypeField));

            if (itemClassTypeFields != null && itemClassTypeFields.Count > 0)
            {
                List<string> views = new List<string>();

                // Caches lookup-form BusinessInfo by FormId across all item-class fields, so each
                // form's metadata is loaded only once. Every BuildViewSQL call receives the whole
                // cache, including forms added for earlier fields.
                Dictionary<string, BusinessInfo> dicLookEntitys = new Dictionary<string, BusinessInfo>();

                foreach (ItemClassTypeField item in itemClassTypeFields)
                {
                    // Fields flagged IgnoreBuildView add no view SQL and load no metadata.
                    if (item.IgnoreBuildView)
                        continue;

                    //Oracle下已是物化视图的不重建视图
                    if ((ctx.DatabaseType == DatabaseType.Oracle ||
                       ctx.DatabaseType == DatabaseType.Oracle9||
                       ctx.DatabaseType == DatabaseType.Oracle10) && IsMView(ctx, item.ViewName))
                        continue;


                    // Every non-null lookup with a FormId is loaded before this field's view SQL
                    // is built, because BuildViewSQL reads the entities from the cache.
                    foreach (LookUpObject lookUpObject in item.LookUpObjectList)
                    {
                        // Null entries and blank FormIds are skipped rather than loaded.
                        if (lookUpObject == null || string.IsNullOrWhiteSpace(lookUpObject.FormId))
                            continue;

                        if (!dicLookEntitys.Keys.Contains(lookUpObject.FormId))
                        {
                            FormMetadata billLook = (FormMetadata)reader.Load(lookUpObject.FormId, true, false, false, 0, false);
                            BusinessInfo lookbusinessInfo = billLook.BusinessInfo;
                            dicLookEntitys.Add(lookUpObject.FormId, lookbusinessInfo);
                        }
                    }

                    // Statements from all item-class fields are collected here and executed
                    // together after the loop.
                    views.AddRange(item.BuildViewSQL(dicLookEntitys));

                }
                dicLookEntitys = null;
                reader = null;

                if (views.Count > 0)
                {
                    // Runs only when at least one field produced view SQL.
                    DBUtils.ExecuteBatch(ctx, views, 1);
                }
            }
            // These three steps run whether or not any entity changed, and none of them affects
            // the returned flag.
            CreateAllocateTable(ctx, businessInfo);

            // 更新链接表
            CreateLinkTableHelper.UpdateTrackerBillTable(ctx, businessInfo);

            //根据mulassistantfield更新单据表
            CreateMulAssisTable(ctx, businessInfo);

            // Reports only the entity tables and group copy tables. Views, allocate, tracker and
            // link tables are not counted.
            return isSuccess;
        }
        #endregion
        /// <summary>
        /// 创建或更新业务单据表
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="info">元数据BusinessInfo</param>
        /// <param name="entity">实体Entity</param>
        /// <returns>是否成功创建/修改数据库</returns>
        private static bool CreateTable(Context ctx, BusinessInfo info, Entity entity)
        {
            #region 变量
            // Set to true only after a non-empty batch executes without throwing.
            bool result = false;
            Form form = info.GetForm();

            // Table names beginning with "v_" in any case are not handled here and return false.
            // For example, "V_BD_X" is skipped.
            if (string.IsNullOrWhiteSpace(entity.TableName) || entity.TableName.Substring(0, 2).ToLowerInvariant() == "v_") return false;
            // Also skips names with "_v_" starting at position 1 to 4. For example, "T1_V_ABC" has
            // it at index 2 and is skipped, while "_V_ABC" (index 0) and names where it appears at
            // index 5 or later go ahead.
            int vIndex = entity.TableName.IndexOf("_v_", System.StringComparison.OrdinalIgnoreCase);
            if (vIndex > 0 && vIndex < 5)
                return false;

            List<SqlObject> batchSQLList = new List<SqlObject>();

            // The empty string stands for the base table and comes first, followed by each split
            // suffix. With table T_X and suffix "A", T_X is handled before T_X_A. This order puts
            // the base CREATE ahead of any split-table INSERT in the batch and sets tableSchema
            // before the splits are processed.
            List<string> tableSplitTableNames = new List<string>();
            tableSplitTableNames.Add("");
            tableSplitTableNames.AddRange(entity.SplitTables.Select(p => p.Suffix).ToList());
            System.Data.DataTable tableSchema = null;
            string tableName; //依次按分表后缀处理表结构
            System.Data.DataTable tableSchemaItem;
            SqlObject obj;
            foreach (string tableSplitName in tableSplitTableNames)
            {
                tableName = entity.TableName;
                if (!string.IsNullOrWhiteSpace(tableSplitName))
                {
                    tableName = string.Format("{0}_{1}", tableName, tableSplitName);
                }
                // Returns null when the table does not exist, which selects the CREATE path below.
                tableSchemaItem = AlertTableUtil.GetTableSchema(ctx, tableName);
                // Only the base table's schema is kept, because the sequence decision after the
                // batch depends on the base table alone.
                if (string.IsNullOrWhiteSpace(tableSplitName))
                {
                    tableSchema = tableSchemaItem;
                }
                if (tableSchemaItem == null)
                {
                    // 生成创建表DDL语句
                    AlertTableUtil.GenCreateTableSql(ctx, info, entity, tableName, ref batchSQLList);

                    // A newly created split table is seeded with the key columns of every row of
                    // the base table, copied by GenSplitInsertSql.
                    if (!string.IsNullOrWhiteSpace(tableSplitName))
                    {
                        obj = AlertTableUtil.GenSplitInsertSql(ctx, info, entity, tableName);
                        if (obj != null)
                            batchSQLList.Add(obj);
                    }
                }
                else
                {
                    // 生成修改结构DDL语句
                    AlertTableUtil.GenAlterTableSql(ctx, info, entity, tableSchemaItem, tableName, ref batchSQLList);
                }
                #endregion
            }

            // The statements for the base table and all its split tables run as one batch. When
            // the list is empty nothing is executed and the result stays false.
            if (batchSQLList != null && batchSQLList.Count > 0)
            {
                try
                {
                    DBUtils.ExecuteBatch(ctx, batchSQLList);
                    result = true;
                }
                catch (ParserException psEx)
                {
                    // When the batch fails to parse, the message is prefixed with one line per
                    // text field whose Editlen exceeds the column limit. For example, an NVarchar
                    // field with Editlen 3000 is reported against the limit of 2000. The original
                    // exception is kept as the inner exception.
                    string errorMessage = "";
                    //只判断主子表
                    var txts = info.GetFieldList().OfType<Kingdee.BOS.Core.Metadata.FieldElement.TextField>();
                    foreach (TextField item in txts)
                    {
                        // Every text field of the BusinessInfo is checked, not only those of this
                        // entity. Fields whose EntityKey resolves to no entity are left out of the
                        // message.
                        Entity en = info.GetEntity(item.EntityKey);
                        if (en != null)
                        {
                            // A FieldType equal to SqlVarcharType is treated as Varchar with a
                            // limit of 4000. Every other type is reported as NVarchar with a limit
                            // of 2000.
                            string DbType = item.FieldType == SqlVarcharType ? "Varchar" : "NVarchar";
                            int dblen = item.FieldType == SqlVarcharType ? 4000 : 2000;

                            if (item.Editlen > dblen)
                            {
                                errorMessage += string.Format(ResManager.LoadKDString("实体[{0}]中的字段[{1}],数据库类型为{2}，当前长度为{3},不能超过{4}。", "00215132030034195", SubSystemType.BOS), en.Key, item.Key, DbType, item.Editlen, dblen) + "\n";
                            }
                        }
                    }
                    // Rethrows, so the Oracle refresh and the sequence steps below do not run
                    // after a failed batch.
                    throw new ParserException(errorMessage + psEx.Message, psEx);
                }
            }

            // 如果是Oracle数据库表创建完成需要刷新物化视图
            if (ctx.DatabaseType == DatabaseType.Oracle ||
                ctx.DatabaseType == DatabaseType.Oracle9||
                ctx.DatabaseType == DatabaseType.Oracle10)
            {
                // Refreshes the materialized views built on the base table on every Oracle call,
                // even when no DDL was executed. Split tables are not checked.
                RefreshMView(ctx, entity.TableName);
            }
            

            // 如果是新创建的表需要创建序列
            if (tableSchema == null)
            {
                // 创建序列表
                if ((form.PkFieldType == EnumPkFieldType.Int || form.PkFieldType == EnumPkFieldType.Long))
                {
                    // For a brand-new base table the sequence follows the form's key type: Int
                    // passes true and Long passes false. String keys get no sequence.
                    SequenceReader sqserd = new SequenceReader(ctx);
                    // Runs after the batch, so the table exists by the time its sequence is
                    // verified.
                    sqserd.VerifyAndCreateSequence(entity.TableName, form.PkFieldType == EnumPkFieldType.Int);
                }
            }
            else
            {
                // For an existing table the choice follows the actual CLR type of the
                // EntryPkFieldName column in the schema: Int32 gives true, Int64 gives false, and
                // any other type (or an absent column) creates no sequence.
                System.Data.DataRow[] drows = tableSchema.Select("ColumnName = '" + entity.EntryPkFieldName + "'");
                if (drows.Length > 0)
                {
                    if (((System.Type)(drows[0]["DataType"])).Equals(typeof(System.Int32)))
                    {
                        SequenceReader sqserd = new SequenceReader(ctx);
                        sqserd.VerifyAndCreateSequence(entity.TableName, true);
                    }
                    else if (((System.Type)(drows[0]["DataType"])).Equals(typeof(System.Int64)))
                    {
                        SequenceReader sqserd = new SequenceReader(ctx);
                        sqserd.VerifyAndCreateSequence(entity.TableName, false);
                    }
                }
            }
            return result;
        }

        private static void CreateAllocateTable(Context ctx, BusinessInfo info)
        {
            // Forms without an AllocateTableName get no allocate table.
            string tabelName = info.GetForm().AllocateTableName;
            if (string.IsNullOrWhiteSpace(tabelName))
            {
                return;
            }
            // The table is created only when absent. An existing allocate table is left as it is,
            // with no columns added.
            System.Data.DataTable tableSchema = GetTableSchema(ctx, tabelName);
            if (tableSchema == null)
            {
                System.Text.StringBuilder sqlBuilder = new StringBuilder();
                sqlBuilder.AppendLine(string.Format("CREATE TABLE {0} (", tabelName));
                sqlBuilder.AppendLine("FENTRYID varchar(36) NOT NULL DEFAULT(''),");
                sqlBuilder.AppendLine("FFORMID varchar(36) NOT NULL DEFAULT(''),");
                sqlBuilder.AppendLine("FTABLENAME varchar(36) NOT NULL DEFAULT(''),");
                sqlBuilder.AppendLine("FHEADSOURCEID varchar(36) NOT NULL DEFAULT(''),");
                sqlBuilder.AppendLine("FSOURCEID varchar(36) NOT NULL DEFAULT(''),");
                sqlBuilder.AppendLine("FDESTID varchar(36) NOT NULL DEFAULT(''),");
                sqlBuilder.AppendLine("FSOURCEORGID int NOT NULL DEFAULT(0),");
                sqlBuilder.AppendLine("FDESTORGID int NOT NULL DEFAULT(0),");
                sqlBuilder.AppendLine("FALLOCATORID int NOT NULL DEFAULT(0),");
                sqlBuilder.AppendLine("FALLOCATEDATE datetime  NULL");//statement数据库不支持空值，编译报错
                sqlBuilder.AppendLine(");");
                // Executed immediately rather than batched, so it runs after the entity batches
                // and the item-class views.
                DBUtils.Execute(ctx, sqlBuilder.ToString());
            }
        }
        /// <summary>
        /// 生成创建中间对照表的sql
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="info"></param>
        private static void CreateMulAssisTable(Context ctx, BusinessInfo info)
        {
            // Each MulAssistantField with a TableName gets a link table holding an FPKID, the
            // owning row's key, and the selected value in the field's column.
            IEnumerable<MulAssistantField> fields = info.GetFieldList().Where(p => p is MulAssistantField).Select(p => p as MulAssistantField);
            //若父表的PK为字符串，则创建的中间表的字段类型设置为VARCHAR(36),否则设置为INT
            foreach (MulAssistantField field in fields)
            {
                if (!string.IsNullOrWhiteSpace(field.TableName))
                {
                    Entity entity = info.GetEntity(field.EntityKey);
                    System.Data.DataTable tableSchema = GetTableSchema(ctx, field.TableName);
                    string pkFieldType;
                    // Only a head entity on a form with a string key gets a VARCHAR(36) owner
                    // column. Entry entities, and head entities with numeric keys, use INT.
                    if (entity is HeadEntity)
                    {
                        pkFieldType = info.GetForm().PkFieldType == EnumPkFieldType.String ? "VARCHAR(36)" : "INT";
                    }
                    else
                    {
                        pkFieldType = "INT";
                    }
                    if (tableSchema == null)
                    {
                        //表不存在时创建表
                        System.Text.StringBuilder sqlBuilder = new StringBuilder();
                        sqlBuilder.AppendLine(string.Format("CREATE TABLE {0} (", field.TableName));
                        sqlBuilder.AppendLine("FPKID INT NOT NULL,");
                        // The owner column is named after the entity's EntryPkFieldName.
                        sqlBuilder.AppendLine(entity.EntryPkFieldName + " " + pkFieldType + " NOT NULL,");
                        sqlBuilder.AppendLine(field.FieldName + " VARCHAR(36) NOT NULL");
                        sqlBuilder.AppendLine(");");
                        DBUtils.Execute(ctx, sqlBuilder.ToString());
                        //生成序列
                        if (info.GetForm().PkFieldType != EnumPkFieldType.String)
                        {
                            SequenceReader sqserd = new SequenceReader(ctx);
                            sqserd.VerifyAndCreateSequence(field.TableName, true);
                        }
                    }
                    else if (!ExistsFieldInTableSchema(tableSchema, field.FieldName))
                    {
                        // For an existing link table only the value column is added when absent;
                        // the owner and FPKID columns are not checked.
                        string alterSql = string.Format("ALTER TABLE {0} ADD {1} VARCHAR(36) NOT NULL;", field.TableName, field.FieldName);
                        DBUtils.Execute(ctx, alterSql);
                    }
                }
            }
        }
        /// <summary>
        /// 生成创建链接表的sql
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="info"></param>
        private static void CreateLinkTable(Context ctx, BusinessInfo info)
        {

        }


        /// <summary>
        /// 生成分表插入表DML语句
        /// </summary>
        /// <param name="info"></param>
        /// <param name="entity"></param>
        /// <returns></returns>
        private static SqlObject GenSplitInsertSql(Context ctx, BusinessInfo info, Entity entity, string tableName)
        {
            // Returns null, and CreateTable adds nothing, when either the entity table or the
            // target table name is blank.
            Form form = info.GetForm();
            if (string.IsNullOrWhiteSpace(entity.TableName) || string.IsNullOrEmpty(tableName))
                return null;

            form.GetPkFieldDbType();
            StringBuilder strPkDef = new StringBuilder();
            // Key columns copied into a split table: a sub-entry uses its parent entry's key, and
            // any other entity uses the form key.
            if (entity is SubEntryEntity)
            {
                Entity masterEntity = info.GetEntity((entity as SubEntryEntity).ParentEntityKey);
                strPkDef.Append(masterEntity.EntryPkFieldName);
            }
            else
            {
                strPkDef.Append(form.PkFieldName);
            }
            // 生成Master表主键语句
            if (!(entity is HeadEntity) && !string.IsNullOrEmpty(entity.EntryPkFieldName))
                strPkDef.AppendLine("," + entity.EntryPkFieldName);
            // For a head entity keyed on FID, this yields "INSERT INTO T_X_A (FID) SELECT FID FROM
            // T_X". An entry entity also copies its entry key, which AppendLine follows with a
            // line break inside the column list.
            string sql = string.Format("INSERT INTO {0} ({1}) SELECT {1} FROM {2}", tableName, strPkDef.ToString(), entity.TableName);
            return new SqlObject(sql, new List<Kingdee.BOS.SqlParam>());
        }
        /// <summary>
        /// 生成创建表DDL语句
        /// </summary>
        /// <param name="Info"></param>
        /// <param name="entity"></param>
        /// <returns></returns>
        private static void GenCreateTableSql(Context ctx, BusinessInfo info, Entity entity, string tableName, ref List<SqlObject> batchSQL)
        {
            // Builds a single CREATE TABLE statement for tableName, which may be the base table or
            // a split table. It then appends the index, multi-language, multi-base-data, issue and
            // tree statements to the shared batch.
            Form form = info.GetForm();
            if (string.IsNullOrWhiteSpace(entity.TableName) || string.IsNullOrEmpty(tableName))
                return;

            // Set when the table gets its own entry key. That key then becomes the primary key
            // instead of the form key.
            bool isEntryEntity = false;
            // Every key column in this table uses the form's key column type, including entry and
            // parent keys.
            string pkFieldType = form.GetPkFieldDbType();
            System.Text.StringBuilder sqlBuilder = new StringBuilder();// 生成创建表SQL
            sqlBuilder.AppendLine(string.Format("CREATE TABLE {0} (", tableName));
            // The first column links the row to its owner: a sub-entry table stores the parent
            // entry's key, and every other table stores the form key.
            if (entity is SubEntryEntity)
            {
                // 子表单据体实体生成表主键（SubHeadEntity）
                Entity masterEntity = info.GetEntity((entity as SubEntryEntity).ParentEntityKey);
                sqlBuilder.AppendLine(masterEntity.EntryPkFieldName + " " + pkFieldType + " NOT NULL,");
            }
            else
            {
                // 主实体生成表主键
                sqlBuilder.AppendLine(form.PkFieldName + " " + pkFieldType + " NOT NULL,");
            }

            // 生成Master表主键语句
            if (!(entity is HeadEntity) && !string.IsNullOrEmpty(entity.EntryPkFieldName))
            {
                // Non-head entities with an entry key get it as a separate NOT NULL column, and it
                // becomes the primary key.
                sqlBuilder.AppendLine(entity.EntryPkFieldName + " " + pkFieldType + " NOT NULL,");
                isEntryEntity = true;
            }
            // 创建分录的序号字段
            if (!(entity is HeadEntity) && !string.IsNullOrEmpty(entity.SeqFieldKey) && StringUtils.EqualsIgnoreCase(tableName, entity.TableName))
            {
                // The sequence column goes only on the entity's base table, so split tables do not
                // get it.
                sqlBuilder.AppendLine(entity.SeqFieldKey + " int DEFAULT(0) NOT NULL,");
            }

            if (entity is HeadEntity && !string.IsNullOrEmpty(form.FormIdFieldName) && StringUtils.EqualsIgnoreCase(tableName, entity.TableName))
            {
                // The form-id column is added only to the head entity's base table.
                sqlBuilder.AppendLine(form.FormIdFieldName + " varchar(36) DEFAULT('') NOT NULL , ");
            }
            //生成表的是否为组织属性字段
            if (entity is HeadEntity && !string.IsNullOrEmpty(form.MasterPKFieldName) && StringUtils.EqualsIgnoreCase(tableName, entity.TableName))
            {
                // The master-key column is likewise limited to the head entity's base table and
                // uses the form key type.
                sqlBuilder.AppendLine(form.MasterPKFieldName + " " + pkFieldType + " NOT NULL,");
            }
            // Unlike the columns above, this one is added to every table built for the entity,
            // including split tables.
            if (!string.IsNullOrEmpty(entity.SrcEntityDisaFieldKey))
            {
                sqlBuilder.AppendLine(entity.SrcEntityDisaFieldKey + " " + entity.GetSrcDisaEntityFieldDBType() + " DEFAULT('') NOT NULL , ");
            }

            // 多语言文本 关联表  业务状态 html扩展
            List<MultiLangTextField> multiLangFields = new List<MultiLangTextField>();
            List<BillStatusField> billStatusFields = new List<BillStatusField>();
            List<MulBaseDataField> mulBaseDataFields = new List<MulBaseDataField>();

            // Starts with the entity's own fields and then adds the sub-fields of each
            // CombinedField. A sub-field is skipped when any field already in the list has the
            // same FieldName, ignoring case, so for a shared FDATE column the field listed first
            // defines it.
            List<Field> allFields = new List<Field>();
            allFields.AddRange(entity.Fields);
            var combinedFields = entity.Fields.Where(f => f is CombinedField).ToList();
            foreach (var combinedField in combinedFields)
            {
                var temp = (CombinedField)combinedField;
                if (temp.CombinedInfo != null && temp.CombinedInfo.Fields != null)
                {
                    foreach (Field fd in temp.CombinedInfo.Fields)
                    {
                        if (!allFields.Any(p => StringUtils.EqualsIgnoreCase(p.FieldName, fd.FieldName)))
                        {
                            allFields.Add(fd);
                        }
                    }
                }
            }

            // 生成字段语句
            foreach (Field field in allFields)
            {
                // Fields without a property name or column name produce no column.
                if (string.IsNullOrEmpty(field.PropertyName) || string.IsNullOrEmpty(field.FieldName))
                    continue;
                // Multi-language fields are stored in the entity's _L table, not in this table.
                if (field is MultiLangTextField)
                {
                    multiLangFields.Add(field as MultiLangTextField);
                }
                else if (field is MulBaseDataField)
                {
                    // Multi-base-data fields get their own SQL from BuildTableSQL instead of a
                    // column here.
                    mulBaseDataFields.Add(field as MulBaseDataField);
                }
                else if (StringUtils.EqualsIgnoreCase(tableName, field.TableName))
                {
                    // Only fields whose TableName matches the table being built are added. This is
                    // how each split table receives just its own columns.
                    string fieldSql = GenFieldDesc(field);
                    // GenFieldDesc returns an empty string for lookup fields it cannot type, and
                    // those fields add no column.
                    if (fieldSql.Length > 0)
                    {
                        // Every column line ends in a comma, because the CONSTRAINT clause always
                        // follows and closes the list.
                        sqlBuilder.AppendLine(fieldSql + ",");
                        // Some field types need a companion column beside their value column: BLOB
                        // tags for large text fields, and a 255-character text column for lot and
                        // base-data-text fields.
                        if (field is LargeTextField)
                        {
                            sqlBuilder.AppendLine(string.Format("{0} BLOB NULL,", (field as LargeTextField).TagFieldName));
                        }
                        else if (field is LargeRichTextField)
                        {
                            sqlBuilder.AppendLine(string.Format("{0} BLOB NULL,", (field as LargeRichTextField).TagFieldName));
                        }
                        else if (field is LotField)
                        {
                            sqlBuilder.AppendLine(string.Format("{0} NVARCHAR(255) DEFAULT('') NOT NULL,", (field as LotField).TextFieldName));
                        }
                        else if (field is BaseDataTextField)
                        {
                            sqlBuilder.AppendLine(string.Format("{0} NVARCHAR(255) DEFAULT('') NOT NULL,", (field as BaseDataTextField).TextFieldName));
                        }
                    }
                }
            }

            // 生成主键
            sqlBuilder.Append("CONSTRAINT ");
            // GetPkName turns "T_X_A" into "pk_X_A". A name without a leading "T_" just gets "pk_"
            // in front.
            string pkName = AlertTableUtil.GetPkName(tableName);
            sqlBuilder.AppendLine(pkName);
            sqlBuilder.Append(" PRIMARY KEY(");
            // Entry tables use their entry key as primary key. Head tables, and entities without
            // an entry key, use the column holding the form key.
            string pkFieldName = (isEntryEntity ? entity.EntryPkFieldName : form.PkFieldName);
            sqlBuilder.AppendLine(pkFieldName + "));");
            // 加入批操作语句
            batchSQL.Add(new SqlObject(sqlBuilder.ToString(), new List<Kingdee.BOS.SqlParam>()));

            // Entry and sub-head tables get an index on the key that links them to their owner.
            if ((entity is EntryEntity || entity is SubHeadEntity))
            {
                // 为分录创建索引
                string pkSQLBilEntry = string.Empty;
                // When the entity is also a SubEntryEntity, the parent entry's key is indexed;
                // otherwise the form key is.
                if (entity is SubEntryEntity)
                {
                    Entity masterEntity = info.GetEntity((entity as SubEntryEntity).ParentEntityKey);
                    pkSQLBilEntry = masterEntity.EntryPkFieldName;
                }
                else if (entity is EntryEntity || entity is SubHeadEntity)
                {
                    pkSQLBilEntry = form.PkFieldName;
                }
                // Names over 26 characters keep only their last 26 before "IDX_" is prepended, so
                // the result is at most 30. For example, "T_DEMO_RECEIVEENTRY_FENTRYID" (28
                // characters) becomes "IDX_DEMO_RECEIVEENTRY_FENTRYID".
                string indexNameBil = string.Format("{0}_{1}", tableName, pkSQLBilEntry);
                if (indexNameBil.Length > 26)
                {
                    indexNameBil = indexNameBil.Substring(indexNameBil.Length - 26, 26);
                }
                indexNameBil = "IDX_" + indexNameBil;
                // The index statement is added after the CREATE TABLE in the batch, so the table
                // exists when the index is built.
                GenTableIndexSql(indexNameBil, tableName, ref batchSQL, pkSQLBilEntry);
            }

            // Multi-language tables are produced only for the base table, not for split tables.
            if (multiLangFields.Count > 0 && StringUtils.EqualsIgnoreCase(tableName, entity.TableName))
            {
                GenAlertMulLangTableSQL(ctx, form, entity, multiLangFields, ref batchSQL);
            }

            //多选基础资料形态切换,去掉配置了会报错的需求
            if (mulBaseDataFields.Count > 0)
            {
                foreach (MulBaseDataField field in mulBaseDataFields)
                {
                    // BuildTableSQL receives the form. A blank result adds nothing to the batch.
                    string sql = field.BuildTableSQL(form);
                    if (!string.IsNullOrWhiteSpace(sql))
                    {
                        batchSQL.Add(new SqlObject(sql.ToString(), new List<Kingdee.BOS.SqlParam>()));
                    }
                }
            }

            // 生成开发商定制表
            if (entity is HeadEntity && form.IsCanIssue == 1 && StringUtils.EqualsIgnoreCase(tableName, entity.TableName))
            {
                // The _Issue table is only generated for the head entity's base table when
                // IsCanIssue equals 1.
                GenIssueTableSQL(ctx, form, entity, ref batchSQL);
            }

            // 如果是树状结构单据， 创建表的嵌套集合 将该逻辑OP2, 当模型设置了此项修改了此项时才添加
            if (form.UseTreeModel && entity is HeadEntity && !string.IsNullOrEmpty(tableName) && StringUtils.EqualsIgnoreCase(tableName, entity.TableName))
            {
                // Tree forms get the _TVRelation table next to the head's base table. Its
                // existence is checked against the database now, not within the batch.
                GenAlertTVRelationTableSQL(ctx, form, entity, ref batchSQL);
            }
        }
        /// <summary>
        /// 生成开发商定制数据库语句
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="form"></param>
        /// <param name="entity"></param>
        /// <param name="batchSQL"></param>
        private static void GenIssueTableSQL(Context ctx, Form form, Entity entity, ref List<SqlObject> batchSQL)
        {
            // The companion table takes the entity table's name plus "_Issue" and uses the form
            // key as its primary key, together with organisation, user and date columns.
            string pkFieldType = form.GetPkFieldDbType();
            System.Text.StringBuilder sqlBuilder = new StringBuilder();
            string tableName = entity.TableName + "_Issue";

            // Existence is checked immediately. When the table exists nothing is queued, and its
            // columns are not compared.
            if (!ExitsTable(ctx, tableName))
            {
                sqlBuilder.AppendLine(string.Format("CREATE TABLE {0} (", tableName));
                sqlBuilder.AppendLine("FIssuePKID varchar(36) NOT NULL,");
                sqlBuilder.AppendLine(form.PkFieldName + " " + pkFieldType + " NOT NULL,");
                sqlBuilder.AppendLine("FIssueOrgID bigint NOT NULL default(0),");
                sqlBuilder.AppendLine("FIssueMan bigint NOT NULL default(0),");
                sqlBuilder.AppendLine("FIssueDate datetime NULL,");

                // 生成主键
                sqlBuilder.Append("CONSTRAINT ");
                string pkName = AlertTableUtil.GetPkName(tableName);
                sqlBuilder.AppendLine(pkName);
                sqlBuilder.Append(" PRIMARY KEY(");
                sqlBuilder.AppendLine(form.PkFieldName + "));");
                // 加入批操作语句
                batchSQL.Add(new SqlObject(sqlBuilder.ToString(), new List<Kingdee.BOS.SqlParam>()));
            }
        }
        /// <summary>
        /// 生成表结构修改语句
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="info"></param>
        /// <param name="entity"></param>
        /// <param name="tableSchema"></param>
        /// <param name="tableName"></param>
        /// <param name="batchSQL"></param>
        private static void GenAlterTableSql(Context ctx, BusinessInfo info, Entity entity, System.Data.DataTable tableSchema, string tableName, ref List<SqlObject> batchSQL)
        {
            //这个方法暂时仅用于追加字段及增加表
            Form form = info.GetForm();
            // Builds one ALTER TABLE ... ADD statement for each expected column that the live
            // schema lacks. Columns that already exist are left alone, even when their type
            // differs.
            if (string.IsNullOrWhiteSpace(entity.TableName) || string.IsNullOrWhiteSpace(tableName))
                return;


            string alterSQL = string.Empty;
            // The column that links rows to their owner: the form key by default, or the parent
            // entry's key for a sub-entry.
            string idFieldName = form.PkFieldName;
            string pkFieldType = form.GetPkFieldDbType();
            if (entity is SubEntryEntity)
            {
                string parentKey = (entity as SubEntryEntity).ParentEntityKey;
                Entity masterEntity = info.GetEntity(parentKey);
                if (masterEntity != null)
                {
                    idFieldName = masterEntity.EntryPkFieldName;
                }
                else
                {
                    // A sub-entry whose parent entity cannot be found gets no alter statements at
                    // all for this table.
                    return;
                }
            }
            // DEFAULT(0) together with NOT NULL lets the column be added to a table that already
            // holds rows.
            if (!AlertTableUtil.ExistsFieldInTableSchema(tableSchema, idFieldName) && !string.IsNullOrEmpty(idFieldName))
            {
                alterSQL = string.Format("ALTER TABLE {0} ADD {1} {2} DEFAULT(0) NOT NULL;", tableName, idFieldName, pkFieldType);
                batchSQL.Add(new SqlObject(alterSQL, new List<Kingdee.BOS.SqlParam>()));
            }

            // Added only to the base table, whereas GenCreateTableSql puts this column on split
            // tables too.
            if (!string.IsNullOrEmpty(entity.SrcEntityDisaFieldKey) && StringUtils.EqualsIgnoreCase(tableName, entity.TableName) && !AlertTableUtil.ExistsFieldInTableSchema(tableSchema, entity.SrcEntityDisaFieldKey))
            {
                alterSQL = string.Format("ALTER TABLE {0} ADD {1} {2} DEFAULT('') NOT NULL;", tableName, entity.SrcEntityDisaFieldKey, entity.GetSrcDisaEntityFieldDBType());
                batchSQL.Add(new SqlObject(alterSQL, new List<Kingdee.BOS.SqlParam>()));
            }

            if (entity is HeadEntity)
            {
                // 增加表单扩展标识
                if (!AlertTableUtil.ExistsFieldInTableSchema(tableSchema, form.FormIdFieldName) && !string.IsNullOrEmpty(form.FormIdFieldName) && StringUtils.EqualsIgnoreCase(tableName, entity.TableName))
                {
                    // The head-only form-id and master-key columns are added only to the base
                    // table.
                    alterSQL = string.Format("ALTER TABLE {0} ADD {1} varchar(36) DEFAULT('') NOT NULL;", tableName, form.FormIdFieldName);
                    batchSQL.Add(new SqlObject(alterSQL, new List<Kingdee.BOS.SqlParam>()));
                }
                if (!string.IsNullOrEmpty(form.MasterPKFieldName) && !ExistsFieldInTableSchema(tableSchema, form.MasterPKFieldName) && StringUtils.EqualsIgnoreCase(tableName, entity.TableName))
                {
                    alterSQL = string.Format("ALTER TABLE {0} ADD {1} {2} DEFAULT(0) NOT NULL;", tableName, form.MasterPKFieldName, pkFieldType);
                    batchSQL.Add(new SqlObject(alterSQL, new List<Kingdee.BOS.SqlParam>()));
                }
            }
            else
            {
                // EntryEntity
                if (!AlertTableUtil.ExistsFieldInTableSchema(tableSchema, entity.EntryPkFieldName) && !string.IsNullOrEmpty(entity.EntryPkFieldName))
                {
                    // Entry tables get their entry key column on the base table and on every split
                    // table.
                    alterSQL = string.Format("ALTER TABLE {0} ADD {1} {2} DEFAULT(0) NOT NULL;", tableName, entity.EntryPkFieldName, pkFieldType);
                    batchSQL.Add(new SqlObject(alterSQL, new List<Kingdee.BOS.SqlParam>()));
                }

                // 增加分录的序号字段
                if (!string.IsNullOrEmpty(entity.SeqFieldKey) && !AlertTableUtil.ExistsFieldInTableSchema(tableSchema, entity.SeqFieldKey) && StringUtils.EqualsIgnoreCase(tableName, entity.TableName))
                {
                    // The sequence column is added only to the base table.
                    alterSQL = string.Format("ALTER TABLE {0} ADD {1} int DEFAULT(0) NOT NULL;", tableName, entity.SeqFieldKey);
                    batchSQL.Add(new SqlObject(alterSQL, new List<Kingdee.BOS.SqlParam>()));
                }
            }

            // 多语言文本 关联表
            List<MultiLangTextField> multiLangFields = new List<MultiLangTextField>();

            List<BillStatusField> billStatusFields = new List<BillStatusField>();
            List<MulBaseDataField> mulBaseDataFields = new List<MulBaseDataField>();

            List<Field> allFields = new List<Field>();
            // Merges combined sub-fields exactly as GenCreateTableSql does, so create and alter
            // expect the same column set.
            allFields.AddRange(entity.Fields);
            var combinedFields = entity.Fields.Where(f => f is CombinedField).ToList();
            foreach (var combinedField in combinedFields)
            {
                var temp = (CombinedField)combinedField;
                if (temp.CombinedInfo != null && temp.CombinedInfo.Fields != null)
                {
                    foreach (Field fd in temp.CombinedInfo.Fields)
                    {
                        if (!allFields.Any(p => StringUtils.EqualsIgnoreCase(p.FieldName, fd.FieldName)))
                        {
                            allFields.Add(fd);
                        }
                    }
                }
            }
            // 生成字段语句
            foreach (Field field in allFields)
            {
                // Multi-language and multi-base-data fields are routed away before the column
                // check, just as they are in GenCreateTableSql.
                if (field is MultiLangTextField)
                {
                    multiLangFields.Add(field as MultiLangTextField);
                }
                else if (field is MulBaseDataField)
                {
                    mulBaseDataFields.Add(field as MulBaseDataField);
                }
                else if (!AlertTableUtil.ExistsFieldInTableSchema(tableSchema, field.FieldName) && !string.IsNullOrEmpty(field.FieldName) && StringUtils.EqualsIgnoreCase(tableName, field.TableName))
                {
                    // Each absent column becomes its own ALTER statement, queued in field order.
                    string fieldSql = GenFieldDesc(field);
                    if (fieldSql.Length > 0)
                    {
                        alterSQL = string.Format("ALTER TABLE {0} ADD {1};", tableName, fieldSql);
                        batchSQL.Add(new SqlObject(alterSQL, new List<Kingdee.BOS.SqlParam>()));
                        // Companion columns are added only in the pass that adds the main column.
                        // An existing main column leaves its companion unchecked.
                        if (field is LargeTextField)
                        {
                            alterSQL = string.Format("ALTER TABLE {0} ADD {1} BLOB NULL;", tableName, (field as LargeTextField).TagFieldName);
                            batchSQL.Add(new SqlObject(alterSQL, new List<Kingdee.BOS.SqlParam>()));
                        }
                        else if (field is LargeRichTextField)
                        {
                            alterSQL = string.Format("ALTER TABLE {0} ADD {1} BLOB NULL;", tableName, (field as LargeRichTextField).TagFieldName);
                            batchSQL.Add(new SqlObject(alterSQL, new List<Kingdee.BOS.SqlParam>()));
                        }
                        else if (field is LotField)
                        {
                            alterSQL = string.Format("ALTER TABLE {0} ADD {1} NVARCHAR(255) DEFAULT('') NOT NULL;", tableName, (field as LotField).TextFieldName);
                            batchSQL.Add(new SqlObject(alterSQL, new List<Kingdee.BOS.SqlParam>()));
                        }
                        else if (field is BaseDataTextField)
                        {
                            alterSQL = string.Format("ALTER TABLE {0} ADD {1} NVARCHAR(255) DEFAULT('') NOT NULL;", tableName, (field as BaseDataTextField).TextFieldName);
                            batchSQL.Add(new SqlObject(alterSQL, new List<Kingdee.BOS.SqlParam>()));
                        }
                    }
                }
            }

            // The _L table is only reconciled for the entity's base table.
            if (multiLangFields.Count > 0 && StringUtils.EqualsIgnoreCase(tableName, entity.TableName))
            {
                // 子实体生成多语言表
                GenAlertMulLangTableSQL(ctx, form, entity, multiLangFields, ref batchSQL);
            }
            //处理多选基础资料
            if (mulBaseDataFields.Count > 0)
            {
                foreach (MulBaseDataField field in mulBaseDataFields)
                {
                    // BuildTableSQL output is queued on both the create path and the alter path.
                    string sql = field.BuildTableSQL(form);
                    if (!string.IsNullOrWhiteSpace(sql))
                    {
                        batchSQL.Add(new SqlObject(sql.ToString(), new List<Kingdee.BOS.SqlParam>()));
                    }
                }
            }
            // 生成开发商定制表
            if (entity is HeadEntity && form.IsCanIssue == 1 && StringUtils.EqualsIgnoreCase(tableName, entity.TableName))
            {
                // GenIssueTableSQL creates the _Issue table only when it is absent, so calling it
                // here on every alter pass is harmless.
                GenIssueTableSQL(ctx, form, entity, ref batchSQL);
            }

            if (form.UseTreeModel && entity is HeadEntity && !string.IsNullOrEmpty(entity.TableName) && StringUtils.EqualsIgnoreCase(tableName, entity.TableName))
            {
                // 添加嵌套集合模式下的父级字段
                if (!AlertTableUtil.ExistsFieldInTableSchema(tableSchema, devTreeField_FLevel))
                {
                    // FLevel is added to the head's base table of a tree form when that column is
                    // absent.
                    alterSQL = string.Format("ALTER TABLE {0} ADD FLevel INT DEFAULT(0) NOT NULL;", entity.TableName, pkFieldType);
                    batchSQL.Add(new SqlObject(alterSQL, new List<Kingdee.BOS.SqlParam>()));   // 添加等级字段
                }

                // 嵌套集合关系表
                GenAlertTVRelationTableSQL(ctx, form, entity, ref batchSQL);
            }
        }
        /// <summary>
        /// 生成创建表的索引的语句
        /// </summary>
        /// <param name="indexName"></param>
        /// <param name="tableName"></param>
        /// <param name="batchSQL"></param>
        /// <param name="pkFieldNames"></param>
        private static void GenTableIndexSql(string indexName, string tableName, ref List<SqlObject> batchSQL, params string[] pkFieldNames)
        {
            // Drops blank names. When none remain no index is queued. For example, names ("",
            // "FLocaleID") index only FLocaleID.
            pkFieldNames = pkFieldNames.Where(fieldName => !string.IsNullOrEmpty(fieldName.Trim())).ToArray();
            if (pkFieldNames.Length <= 0)
            {
                return;
            }
            // With "IDX_X", "T_X_L", "FID" and "FLocaleID", this yields "CREATE INDEX IDX_X ON
            // T_X_L ( FID,FLocaleID );". The statement is guarded, so an existing index name makes
            // it a no-op.
            string sql =
                    string.Format(
                        "IF NOT EXISTS (SELECT 1 FROM KSQL_INDEXES WHERE KSQL_INDNAME = '{0}') CREATE INDEX {0} ON {1} ( {2} );",
                        indexName, tableName, string.Join(",", pkFieldNames));
            batchSQL.Add(new SqlObject(sql, new List<Kingdee.BOS.SqlParam>()));
        }
        /// <summary>
        /// 生成建主表的多语言业务对象模型的语句（只有主表会有类似情况，去掉了方法）
        /// </summary>
        /// <param name="form"></param>
        /// <param name="mulLangTableName"></param>
        /// <param name="batchSQL"></param>
        private static void CreateMasterMulLangTableSQL(Form form, string mulLangTableName, ref List<SqlObject> batchSQL)
        {
            // Puts FPKID, FLocaleID and the name column in a single CREATE statement, guarded by a
            // sysobjects check that runs inside the statement itself.
            System.Text.StringBuilder sqlBuilder = new StringBuilder();
            string fPKID = "FPKID";
            string pkFieldType = form.GetPkFieldDbType();
            // The existence test is part of the queued SQL, so it is evaluated when the batch runs
            // rather than while the batch is being built.
            sqlBuilder.AppendLine("IF NOT EXISTS(SELECT 1 FROM sysobjects WHERE Name ='" + mulLangTableName + "' AND xType='U') ");
            sqlBuilder.AppendLine("BEGIN ");
            sqlBuilder.AppendLine(string.Format("CREATE TABLE {0} (", mulLangTableName));
            sqlBuilder.AppendLine(fPKID + " " + pkFieldType + " NOT NULL,");
            sqlBuilder.AppendLine("FLocaleID INT NOT NULL,");
            sqlBuilder.AppendLine(form.NameFieldKey + " nvarchar(255) DEFAULT('') NOT NULL,");
            // 生成主键
            sqlBuilder.Append("CONSTRAINT ");
            string pkName = AlertTableUtil.GetPkName(mulLangTableName);
            sqlBuilder.AppendLine(pkName);
            sqlBuilder.Append(string.Format(" PRIMARY KEY({0})); ", fPKID));
            sqlBuilder.AppendLine("END ");
            // 加入批操作语句
            batchSQL.Add(new SqlObject(sqlBuilder.ToString(), new List<Kingdee.BOS.SqlParam>()));
        }
        /// <summary>
        /// 生成多语言关系表的语句
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="form"></param>
        /// <param name="entity"></param>
        /// <param name="multiLangFields"></param>
        /// <param name="batchSQL"></param>
        private static void GenAlertMulLangTableSQL(Context ctx, Form form, Entity entity, List<MultiLangTextField> multiLangFields, ref List<SqlObject> batchSQL)
        {
            // Keeps the entity's multi-language table, named after the entity table with "_L"
            // appended, in step with its multi-language fields.
            System.Text.StringBuilder sqlBuilder = new StringBuilder();
            string fPKID = "FPKID";
            string pkFieldType = form.GetPkFieldDbType();
            string alterSQL = string.Empty;
            if (string.IsNullOrEmpty(entity.TableName))
            {
                return;
            }
            // The _L table's schema is read from the database now. It is null when the table does
            // not exist.
            string mulLangTableName = entity.TableName + "_L";
            System.Data.DataTable tableSchema = AlertTableUtil.GetTableSchema(ctx, mulLangTableName);
            // A new _L table is created with only FPKID, keyed by FPKID. The owner key and
            // FLocaleID follow as separate ALTER statements later in the same batch, so the order
            // of the statements matters.
            if (tableSchema == null)
            {
                //表不存在
                sqlBuilder.AppendLine(string.Format("CREATE TABLE {0} (", mulLangTableName));
                sqlBuilder.AppendLine(fPKID + " " + pkFieldType + " NOT NULL,");
                // 生成主键
                sqlBuilder.Append("CONSTRAINT ");
                string pkName = AlertTableUtil.GetPkName(mulLangTableName);
                sqlBuilder.AppendLine(pkName);
                sqlBuilder.Append(string.Format(" PRIMARY KEY({0}));", fPKID));
                alterSQL = sqlBuilder.ToString();
                batchSQL.Add(new SqlObject(alterSQL, new List<Kingdee.BOS.SqlParam>()));

                // A header's _L rows carry the form key, and other entities' rows carry their
                // entry key when they have one.
                if (entity.ElementType == ElementTypeHeadEntity)
                {
                    alterSQL = string.Format("ALTER TABLE {0} ADD {1} " + pkFieldType + " NOT NULL;", mulLangTableName,
                        form.PkFieldName);
                    batchSQL.Add(new SqlObject(alterSQL, new List<Kingdee.BOS.SqlParam>()));
                }
                if (entity.ElementType != ElementTypeHeadEntity &&
                    !string.IsNullOrEmpty(entity.EntryPkFieldName))
                {
                    // EntryEntity
                    alterSQL = string.Format("ALTER TABLE {0} ADD {1} " + pkFieldType + " NOT NULL;", mulLangTableName,
                        entity.EntryPkFieldName);
                    batchSQL.Add(new SqlObject(alterSQL, new List<Kingdee.BOS.SqlParam>()));
                }
                alterSQL = string.Format("ALTER TABLE {0} ADD {1} INT NOT NULL;", mulLangTableName,
                    AlertTableUtil.devTreeField_LocaleId);
                batchSQL.Add(new SqlObject(alterSQL, new List<Kingdee.BOS.SqlParam>()));

                string pkSQL = string.Empty;
                if (entity.ElementType == ElementTypeHeadEntity)
                {
                    pkSQL = form.PkFieldName;
                }
                else if (!string.IsNullOrEmpty(entity.EntryPkFieldName))
                {
                    // EntryEntity
                    pkSQL = entity.EntryPkFieldName;
                }
                // 为分录创建索引
                string indexName = string.Format("{0}", mulLangTableName);
                // The index is named after the _L table, truncated to its last 26 characters. For
                // example, "T_DEMO_SALEORDERENTRYEXTRA_L" (28 characters) gives
                // "IDX_DEMO_SALEORDERENTRYEXTRA_L".
                if (indexName.Length > 26)
                {
                    indexName = indexName.Substring(indexName.Length - 26, 26);
                }
                indexName = "IDX_" + indexName;
                // Indexes the owner key together with the locale. When there is no owner key, only
                // FLocaleID is indexed.
                GenTableIndexSql(indexName, mulLangTableName, ref batchSQL, pkSQL, AlertTableUtil.devTreeField_LocaleId);
            }
            else
            {

                // For an existing _L table, each structural column is added only when the schema
                // lacks it.
                if (!AlertTableUtil.ExistsFieldInTableSchema(tableSchema, fPKID))
                {
                    alterSQL = string.Format("ALTER TABLE {0} ADD {1} " + pkFieldType + " NOT NULL;", mulLangTableName, fPKID);
                    batchSQL.Add(new SqlObject(alterSQL, new List<Kingdee.BOS.SqlParam>()));
                }
                if (entity.ElementType == ElementTypeHeadEntity && !AlertTableUtil.ExistsFieldInTableSchema(tableSchema, form.PkFieldName))
                {
                    alterSQL = string.Format("ALTER TABLE {0} ADD {1} " + pkFieldType + " NOT NULL;", mulLangTableName, form.PkFieldName);
                    batchSQL.Add(new SqlObject(alterSQL, new List<Kingdee.BOS.SqlParam>()));
                }
                if (entity.ElementType != ElementTypeHeadEntity && !AlertTableUtil.ExistsFieldInTableSchema(tableSchema, entity.EntryPkFieldName))
                {
                    // EntryEntity
                    alterSQL = string.Format("ALTER TABLE {0} ADD {1} " + pkFieldType + " NOT NULL;", mulLangTableName, entity.EntryPkFieldName);
                    batchSQL.Add(new SqlObject(alterSQL, new List<Kingdee.BOS.SqlParam>()));
                }
                if (!AlertTableUtil.ExistsFieldInTableSchema(tableSchema, AlertTableUtil.devTreeField_LocaleId))
                {
                    alterSQL = string.Format("ALTER TABLE {0} ADD {1} INT NOT NULL;", mulLangTableName, AlertTableUtil.devTreeField_LocaleId);
                    batchSQL.Add(new SqlObject(alterSQL, new List<Kingdee.BOS.SqlParam>()));
                }
            }

            // 生成多语言字段
            foreach (MultiLangTextField field in multiLangFields)
            {
                // For a new table tableSchema is null, so ExistsFieldInTableSchema returns false
                // and every multi-language field gets an ALTER ADD after the CREATE.
                if (!AlertTableUtil.ExistsFieldInTableSchema(tableSchema, field.FieldName) && !string.IsNullOrEmpty(field.PropertyName) && !string.IsNullOrEmpty(field.FieldName))
                {
                    alterSQL = string.Format("ALTER TABLE {0} ADD {1};", mulLangTableName, AlertTableUtil.GenFieldDesc(field));
                    batchSQL.Add(new SqlObject(alterSQL, new List<Kingdee.BOS.SqlParam>()));
                }
            }


            //序列号流水号
            Form tblForm = form;
            // Sequence creation is called directly here, not queued with the batch statements, and
            // runs for Int and Long form keys.
            if (tblForm.PkFieldType == EnumPkFieldType.Int || tblForm.PkFieldType == EnumPkFieldType.Long)
            {
                SequenceReader sqserd = new SequenceReader(ctx);
                sqserd.VerifyAndCreateSequence(mulLangTableName, tblForm.PkFieldType == EnumPkFieldType.Int);
            }
        }
        /// <summary>
        /// 生成状态的表头表体关系表的语句
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="form"></param>
        /// <param name="entity"></param>
        /// <param name="statusFields"></param>
        /// <param name="batchSQL"></param>
        private static void GenAlertBillStatusTableSQL(Context ctx, Form form, Entity entity, List<BillStatusField> statusFields, ref List<SqlObject> batchSQL)
        {
            // Builds or extends the entity's "_status" table, keyed by FStatusId and carrying the
            // owner key, using the same create-or-add pattern as the _L table.
            System.Text.StringBuilder sqlBuilder = new StringBuilder();
            string fStatusId = "FStatusId";
            string pkFieldType = form.GetPkFieldDbType();
            string alterSQL = string.Empty;
            if (string.IsNullOrEmpty(entity.TableName))
            {
                return;
            }
            string tableName = entity.TableName + "_status";
            System.Data.DataTable tableSchema = AlertTableUtil.GetTableSchema(ctx, tableName);
            // A new table gets FStatusId as its primary key, followed by one ALTER adding the form
            // key or the entry key.
            if (tableSchema == null)
            {
                //表不存在
                sqlBuilder.AppendLine(string.Format("CREATE TABLE {0} (", tableName));
                sqlBuilder.AppendLine(fStatusId + " " + pkFieldType + " NOT NULL,");
                // 生成主键
                sqlBuilder.Append("CONSTRAINT ");
                string pkName = AlertTableUtil.GetPkName(tableName);
                sqlBuilder.AppendLine(pkName);
                sqlBuilder.Append(string.Format(" PRIMARY KEY({0}));", fStatusId));
                alterSQL = sqlBuilder.ToString();
                batchSQL.Add(new SqlObject(alterSQL, new List<Kingdee.BOS.SqlParam>()));
                if (entity.ElementType == ElementTypeHeadEntity)
                {
                    alterSQL = string.Format("ALTER TABLE {0} ADD {1} " + pkFieldType + " NOT NULL;", tableName,
                        form.PkFieldName);
                    batchSQL.Add(new SqlObject(alterSQL, new List<Kingdee.BOS.SqlParam>()));
                }
                if (entity.ElementType != ElementTypeHeadEntity &&
                    !string.IsNullOrEmpty(entity.EntryPkFieldName))
                {
                    // EntryEntity
                    alterSQL = string.Format("ALTER TABLE {0} ADD {1} " + pkFieldType + " NOT NULL;", tableName,
                        entity.EntryPkFieldName);
                    batchSQL.Add(new SqlObject(alterSQL, new List<Kingdee.BOS.SqlParam>()));
                }
            }
            else
            {
                // An existing table only gets the key columns the schema lacks.
                if (!AlertTableUtil.ExistsFieldInTableSchema(tableSchema, fStatusId))
                {
                    alterSQL = string.Format("ALTER TABLE {0} ADD {1} " + pkFieldType + " NOT NULL;", tableName, fStatusId);
                    batchSQL.Add(new SqlObject(alterSQL, new List<Kingdee.BOS.SqlParam>()));
                }
                if (entity.ElementType == ElementTypeHeadEntity)
                {
                    if (!AlertTableUtil.ExistsFieldInTableSchema(tableSchema, form.PkFieldName))
                    {
                        alterSQL = string.Format("ALTER TABLE {0} ADD {1} " + pkFieldType + " NOT NULL;", tableName,
                            form.PkFieldName);
                        batchSQL.Add(new SqlObject(alterSQL, new List<Kingdee.BOS.SqlParam>()));
                    }
                }
                if (entity.ElementType != ElementTypeHeadEntity && !AlertTableUtil.ExistsFieldInTableSchema(tableSchema, entity.EntryPkFieldName))
                {
                    // EntryEntity
                    alterSQL = string.Format("ALTER TABLE {0} ADD {1} " + pkFieldType + " NOT NULL;", tableName, entity.EntryPkFieldName);
                    batchSQL.Add(new SqlObject(alterSQL, new List<Kingdee.BOS.SqlParam>()));
                }
            }
            var field = statusFields.FirstOrDefault();
        }
        /// <summary>
        /// 生成单据状态相关表的语句
        /// </summary>
        /// <param name="form"></param>
        /// <param name="entity"></param>
        /// <param name="billStatusFields"></param>
        /// <param name="batchSQL"></param>
        private static void CreateBillStatusTable(Context ctx, Form form, Entity entity, List<BillStatusField> billStatusFields, ref List<SqlObject> batchSQL)
        {
            // Builds the whole _status table in one CREATE statement, returning without changes
            // when the table already exists.
            string fStatusId = "FStatusId";
            string tableName = entity.TableName + "_status";
            string pkFieldType = form.GetPkFieldDbType();

            if (AlertTableUtil.ExitsTable(ctx, tableName))
            {
                return;
            }

            System.Text.StringBuilder sqlBuilder = new StringBuilder();

            sqlBuilder.AppendLine(string.Format("CREATE TABLE {0} (", tableName));
            sqlBuilder.AppendLine(fStatusId + " " + pkFieldType + " NOT NULL,");

            if (entity.ElementType == ElementTypeHeadEntity)
            {
                sqlBuilder.AppendLine(form.PkFieldName + " " + pkFieldType + " NOT NULL,");
            }
            // Entry entities store both the form key and their entry key. Head entities store only
            // the form key.
            if (entity.ElementType != ElementTypeHeadEntity &&
                !string.IsNullOrEmpty(entity.EntryPkFieldName))
            {
                sqlBuilder.AppendLine(form.PkFieldName + " " + pkFieldType + " NOT NULL,");
                sqlBuilder.AppendLine(entity.EntryPkFieldName + " " + pkFieldType + " NOT NULL,");
            }

            sqlBuilder.AppendLine("    fstatuskey varchar2(30) default('') not null,"); // 状态键  
            sqlBuilder.AppendLine("    fstatusvalue varchar2(30) default('') not null,"); // 状态键所有的状态值
            sqlBuilder.AppendLine("    fstatusflag int default 0 not null,"); // 是否标记
            sqlBuilder.AppendLine("    fuserid bigint default 0 not null,");
            sqlBuilder.AppendLine("    fflagtime datetime,");
            sqlBuilder.AppendLine("    fdescription varchar(255) default('') not null,");
            // 生成主键
            sqlBuilder.Append("CONSTRAINT ");
            string pkName = AlertTableUtil.GetPkName(tableName);
            sqlBuilder.AppendLine(pkName);
            sqlBuilder.Append(" PRIMARY KEY(" + fStatusId + "))");

            // 加入批操作语句
            batchSQL.Add(new SqlObject(sqlBuilder.ToString(), new List<Kingdee.BOS.SqlParam>()));
             
        }
        /// <summary>
        /// 获取索引名
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <returns>索引名</returns>
        private static string GetIdxName(string tableName)
        {
            // Names without a leading "T_" (any case) get "IDX_" before and "_PID" after, so
            // "BD_X" becomes "IDX_BD_X_PID".
            if (tableName.Length <= 2 || !StringUtils.EqualsIgnoreCase(tableName.Substring(0, 2), "T_"))
            {
                //若表名不含T_则返回IDX_拼接上表名
                return "IDX_" + tableName + "_PID";
            }
            // When "_T_" appears at index 1 to 4, the text before it is kept as a prefix. For
            // example, "T_A_T_GROUP" finds it at 3 and gives "T_A_IDX_GROUP_PID".
            int index = tableName.IndexOf("_T_", System.StringComparison.OrdinalIgnoreCase);
            if (index > 0 && index < 5)
            {
                return tableName.Substring(0, index) + "_IDX_" + tableName.Substring(index + 3) + "_PID";
            }
            // Otherwise the leading "T_" is dropped, so "T_BD_GROUP" gives "IDX_BD_GROUP_PID".
            return "IDX_" + tableName.Substring(2) + "_PID";
        }

        /// <summary>
        /// 获取表的PK索引名
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <returns>索引名</returns>
        private static string GetPkName(string tableName)
        {
            // Works like GetIdxName with "pk_" and no suffix: "ABC" gives "pk_ABC", "T_BD_UNIT"
            // gives "pk_BD_UNIT", and "T_A_T_GROUP" gives "T_A_pk_GROUP".
            if (tableName.Length <= 2 || !StringUtils.EqualsIgnoreCase(tableName.Substring(0, 2), "t_"))
            {
                //若表名不含T_则返回pk_拼接上表名
                return "pk_" + tableName;
            }
            int index = tableName.IndexOf("_t_", System.StringComparison.OrdinalIgnoreCase);
            if (index > 0 && index < 5)
            {
                return tableName.Substring(0, index) + "_pk_" + tableName.Substring(index + 3);
            }
            return "pk_" + tableName.Substring(2);
        }
        /// <summary>
        /// 判断表结构中是否存在某列
        /// </summary>
        /// <param name="tableSchema"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        private static bool ExistsFieldInTableSchema(System.Data.DataTable tableSchema, string fieldName)
        {
            // A null schema or an empty name returns false. This is why the paths that build new
            // tables, which pass a null schema, treat every column as absent.
            bool result = false;
            if (tableSchema != null && !string.IsNullOrEmpty(fieldName))
            {
                // Setting CaseSensitive to false on the passed table makes the ColumnName match
                // ignore case, so "fid" finds "FID". The setting stays on that DataTable
                // afterwards.
                tableSchema.CaseSensitive = false;
                System.Data.DataRow[] rows = tableSchema.Select("ColumnName = '" + fieldName + "'");
                if (rows.Length > 0)
                {
                    result = true;
                }
            }
            return result;
        }
        #region 创建表
        /// <summary>
        /// 构建分组表
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="tableName"></param>
        private static void CreateGroupTable(Context ctx, string tableName)
        {
            // Creates a fixed-column group table when it is absent, executing at once instead of
            // joining a batch.
            if (AlertTableUtil.ExitsTable(ctx, tableName))
            {
                return;
            }

            System.Text.StringBuilder sqlBuilder = new StringBuilder();

            sqlBuilder.AppendLine(string.Format("CREATE TABLE {0} (", tableName));
            sqlBuilder.AppendLine("    fid int not null,");
            sqlBuilder.AppendLine("    fgroupid varchar(44) not null,");
            sqlBuilder.AppendLine("    fparentid int default 0 not null,");    // 父级
            sqlBuilder.AppendLine("    ffullparentid varchar(200) default(''),");  // 父级全路径
            sqlBuilder.AppendLine("    fnumber nvarchar(50) default('') not null,");   // 编码
            sqlBuilder.AppendLine("    fname nvarchar(50) default('') not null,");    // 名称
            sqlBuilder.AppendLine("    fdescript nvarchar(240) default(''),");  // 描述
            // 生成主键
            sqlBuilder.Append("CONSTRAINT ");
            string pkName = AlertTableUtil.GetPkName(tableName);
            sqlBuilder.AppendLine(pkName);
            sqlBuilder.Append(" PRIMARY KEY(fid))");

            DBUtils.Execute(ctx, sqlBuilder.ToString());
        }
        /// <summary>
        /// 构建TV树状结构关系表
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="batchSQL"></param>
        private static void GenAlertTVRelationTableSQL(Context ctx, Form form, Entity entity, ref List<SqlObject> batchSQL)
        {
            // The nested-set relation table takes the head table's name plus "_TVRelation" and
            // holds one row per form key, with FLeft and FRight bounds.
            string tableName = entity.TableName + "_TVRelation";
            string pkFieldName = form.PkFieldName;
            string pkFieldType = form.GetPkFieldDbType();
            System.Text.StringBuilder sqlBuilder = new StringBuilder();
            string alterSQL = string.Empty;
            System.Data.DataTable tableSchema = AlertTableUtil.GetTableSchema(ctx, tableName);

            // A new table is created with only the key, and FLeft and FRight are added by two
            // later statements in the same batch.
            if (tableSchema == null)
            {
                //表不存在
                sqlBuilder.AppendLine(string.Format("CREATE TABLE {0} (", tableName));
                sqlBuilder.AppendLine(pkFieldName + " " + pkFieldType + " NOT NULL,");

                // 生成主键
                sqlBuilder.Append("CONSTRAINT ");
                string pkName = AlertTableUtil.GetPkName(tableName);
                sqlBuilder.AppendLine(pkName);
                sqlBuilder.Append(string.Format(" PRIMARY KEY({0}));", pkFieldName));
                alterSQL = sqlBuilder.ToString();
                batchSQL.Add(new SqlObject(alterSQL, new List<Kingdee.BOS.SqlParam>()));

                alterSQL = string.Format("ALTER TABLE {0} ADD {1} INT NOT NULL;", tableName, AlertTableUtil.devTreeField_Left);
                batchSQL.Add(new SqlObject(alterSQL, new List<Kingdee.BOS.SqlParam>()));

                alterSQL = string.Format("ALTER TABLE {0} ADD {1} INT NOT NULL;", tableName, AlertTableUtil.devTreeField_Right);
                batchSQL.Add(new SqlObject(alterSQL, new List<Kingdee.BOS.SqlParam>()));
            }
            else
            {
                // An existing table only gets the columns that its schema lacks.
                if (!AlertTableUtil.ExistsFieldInTableSchema(tableSchema, pkFieldName))
                {
                    alterSQL = string.Format("ALTER TABLE {0} ADD {1} " + pkFieldType + " NOT NULL;", tableName, pkFieldName);
                    batchSQL.Add(new SqlObject(alterSQL, new List<Kingdee.BOS.SqlParam>()));
                }
                if (!AlertTableUtil.ExistsFieldInTableSchema(tableSchema, AlertTableUtil.devTreeField_Left))
                {
                    alterSQL = string.Format("ALTER TABLE {0} ADD {1} INT NOT NULL;", tableName, AlertTableUtil.devTreeField_Left);
                    batchSQL.Add(new SqlObject(alterSQL, new List<Kingdee.BOS.SqlParam>()));
                }
                if (!AlertTableUtil.ExistsFieldInTableSchema(tableSchema, AlertTableUtil.devTreeField_Right))
                {
                    alterSQL = string.Format("ALTER TABLE {0} ADD {1} INT NOT NULL;", tableName, AlertTableUtil.devTreeField_Right);
                    batchSQL.Add(new SqlObject(alterSQL, new List<Kingdee.BOS.SqlParam>()));
                }
            }
        }
        #endregion
        #region 生成字段信息
        /// <summary>
        /// 生成字段语句部分
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        internal static string GenFieldDesc(Field field)
        {
            // An empty result means that no column can be produced. The create and alter paths
            // both skip a field when they get one.
            string fieldDesc = string.Empty;

            if (StringUtils.IsEmpty(field.FieldName))
            {
                return fieldDesc;
            }

            // Lookup columns take their type from the referenced object's key: Int gives int,
            // String gives VARCHAR(36), and any other key type gives BIGINT.
            if (field is ILookUpField)
            {
                // Without a resolved LookUpObject, only assistant fields with a lookup id and
                // bill-type fields get VARCHAR(36). Every other unresolved lookup returns an empty
                // string.
                var lookUpObject = ((ILookUpField)field).LookUpObject;
                if (lookUpObject != null)
                {
                    switch (lookUpObject.PkFieldType)
                    {
                        case EnumPkFieldType.Int:
                            fieldDesc = string.Format(" {0} int DEFAULT(0) NOT NULL", field.FieldName);
                            break;
                        case EnumPkFieldType.String:
                            // 避免VARCHAR2(44)的设置超过最大允许字符数，统一修改为36
                            fieldDesc = string.Format(" {0} VARCHAR({1}) DEFAULT('') NOT NULL", field.FieldName, 36);
                            break;
                        default:
                            fieldDesc = string.Format(" {0} BIGINT DEFAULT(0) NOT NULL", field.FieldName);
                            break;
                    }
                    return fieldDesc;
                }
                else if (((ILookUpField)field).LookUpObjectID != null && field is AssistantField)
                {
                    // 避免VARCHAR2(44)的设置超过最大允许字符数，统一修改为36
                    fieldDesc = string.Format(" {0} VARCHAR({1}) DEFAULT('') NOT NULL", field.FieldName, 36);
                }
                else if (field is BillTypeField)
                {
                    // 单据类型
                    fieldDesc = string.Format(" {0} VARCHAR({1}) DEFAULT('') NOT NULL", field.FieldName, 36);
                }
            }
            else
            {
                // Non-lookup fields are mapped by their FieldType code. Every branch except the
                // default puts the field's column name into the definition.
                switch (field.FieldType)
                {
                    case SqlImageType:
                        fieldDesc = string.Format(" {0} BLOB NULL", field.FieldName);
                        break;
                    case SqlNTextType:
                        fieldDesc = string.Format(" {0} NCLOB NULL", field.FieldName);
                        break;
                    case SqlUniqueIdentifierType:
                        fieldDesc = string.Format(" {0} uniqueidentifier DEFAULT(NewID()) NOT NULL", field.FieldName);
                        break;
                    case SqlIntType:
                        fieldDesc = string.Format(" {0} INT DEFAULT(0) NOT NULL", field.FieldName);
                        break;
                    case SqlDecimalType:
                        fieldDesc = string.Format(" {0} DECIMAL(23,10) DEFAULT(0) NOT NULL", field.FieldName);
                        break;
                    case SqlBigIntType:
                        fieldDesc = string.Format(" {0} BIGINT DEFAULT(0) NOT NULL", field.FieldName);
                        break;
                    case SqlDateTimeType:
                        fieldDesc = string.Format(" {0} DATETIME NULL", field.FieldName);
                        break;
                    case SqlCharType:
                        // Checkbox fields default to '0' unless a default value is set and differs
                        // from "False", in which case the default is '1'.
                        if (field is CheckBoxField)
                        {
                            var fieldChk = field as CheckBoxField;
                            if (ObjectUtils.IsNullOrEmpty(fieldChk.DefValue) || fieldChk.DefValue.Value == bool.FalseString)
                            {
                                fieldDesc = string.Format(" {0} CHAR(1) DEFAULT('0') NOT NULL", field.FieldName);
                            }
                            else
                            {
                                fieldDesc = string.Format(" {0} CHAR(1) DEFAULT('1') NOT NULL", field.FieldName);
                            }
                        }
                        else
                        {
                            // Editlen is read by property name, so a field without an int Editlen
                            // gets CHAR(1).
                            var size = PropertyUtil.GetPropertyValue(field, "Editlen") as int?;
                            if (size != null)
                                fieldDesc = string.Format(" {0} CHAR({1}) DEFAULT('') NOT NULL", field.FieldName, size);
                            else
                                fieldDesc = string.Format(" {0} CHAR(1) DEFAULT('') NOT NULL", field.FieldName);
                        }

                        break;
                    case SqlVarcharType:
                        {
                            // A VARCHAR column without an int Editlen falls back to a length of
                            // 50.
                            var size = PropertyUtil.GetPropertyValue(field, "Editlen") as int?;
                            if (size != null)
                                fieldDesc = string.Format(" {0} VARCHAR({1}) DEFAULT('') NOT NULL", field.FieldName, size);
                            else
                                fieldDesc = string.Format(" {0} VARCHAR(50) DEFAULT('') NOT NULL", field.FieldName);
                        }
                        break;
                    case SqlNVarcharType:
                        {
                            // The column is NVARCHAR unless the field's runtime type is exactly
                            // TextField with a varchar DatabaseType. Subclasses of TextField stay
                            // NVARCHAR.
                            string s_backType = "NVARCHAR";
                            if (field.GetType() == typeof(TextField) && ((TextField)field).DatabaseType == SqlVarcharType)
                            { s_backType = "VARCHAR"; }

                            // A positive Editlen sets the length. Otherwise encrypted amount
                            // fields get 200 and every other field gets 50.
                            var columnamount = PropertyUtil.GetPropertyValue(field, "Editlen");
                            if (columnamount != null && (int)columnamount > 0)
                            {
                                int _size = (int)columnamount;
                                if (_size == 0) { _size = 255; }
                                fieldDesc = string.Format(" {0} {1}({2}) DEFAULT('') NOT NULL", field.FieldName, s_backType, _size);
                            }
                            else if (field is AmountDBEncryptField)
                            {
                                fieldDesc = string.Format(" {0} {1}(200) DEFAULT('') NOT NULL", field.FieldName, s_backType);
                            }
                            else
                            {
                                fieldDesc = string.Format(" {0} {1}(50) DEFAULT('') NOT NULL", field.FieldName, s_backType);
                            }
                        }
                        break;
                    case SqlXmlType:
                        fieldDesc = string.Format(" {0} XMLTYPE NULL", field.FieldName);
                        break;
                    // Unlisted type codes fall back to NVARCHAR(50).
                    default:
                        fieldDesc = string.Format(" {0} NVARCHAR(50) DEFAULT('') NOT NULL", field.FieldName);
                        break;
                }
            }

            return fieldDesc;
        }
        #endregion
        #region 创建或更新凭证需要用的物理表

        /// <summary>
        /// Returns one row per column, with ksql_col_name and ksql_col_default, so callers read the
        /// same column names on every database type.
        /// </summary>
        public static System.Data.DataTable GetColumnDefault(Context ctx, string tableName)
        {
            string sql = "";
            SqlParam param = new SqlParam("@TableName", KDDbType.AnsiString, tableName);
            //oracle比较特殊
            if (ctx.DatabaseType == DatabaseType.MS_SQL_Server ||
               ctx.DatabaseType == DatabaseType.PostgreSQL ||
               ctx.DatabaseType == DatabaseType.MySQL)
            {
                // SQL Server, PostgreSQL and MySQL answer through INFORMATION_SCHEMA.COLUMNS.
                // Every other type is queried through user_tab_columns.
                sql = string.Format(@"SELECT COLUMN_NAME ksql_col_name,COLUMN_DEFAULT ksql_col_default from INFORMATION_SCHEMA.COLUMNS  WHERE TABLE_NAME=@TableName");

            }
            else
            {
                sql = string.Format(@"select column_name ksql_col_name,data_default  ksql_col_default from user_tab_columns where table_name=@TableName");
            }
            
            // The table name is passed as a parameter, and the first result table is returned.
            return DBUtils.ExecuteDataSet(ctx, sql, param).Tables[0];
        }

        /// <summary>
        /// 获取表架构
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public static System.Data.DataTable GetTableSchema(Context ctx, string tableName)
        {
            // Returns null for a table that does not exist. Callers use this null as the signal to
            // create the table.
            if (!ExitsTable(ctx, tableName))
            {
                return null;
            }

            // "WHERE 1=0" returns no rows, and SchemaOnly asks the reader for column metadata
            // only.
            string sql = string.Format(@"SELECT * FROM {0} WHERE 1=0", tableName); ;
            using (var dr = DBUtils.ExecuteReader(ctx, sql, (IEnumerable<SqlParam>)null, CommandType.Text, CommandBehavior.SchemaOnly))
            {
                // The standard ADO.NET schema table has one row per column, and CreateTable and
                // ExistsFieldInTableSchema read its ColumnName and DataType columns.
                return dr.GetSchemaTable();
            }
        }

        private static bool ExitsTable(Context ctx, string tableName)
        {
            // An empty name returns false without a query.
            bool isExit = false;

            if (StringUtils.IsEmpty(tableName))
            {
                return isExit;
            }

            // The name is upper-cased before it is compared with KSQL_TABNAME, so callers may pass
            // any case.
            SqlParam param = new SqlParam("@TABNAME", KDDbType.AnsiString, tableName.ToUpperInvariant());

            string sql = string.Format(@" SELECT * FROM KSQL_USERTABLES WHERE KSQL_TABNAME = @TABNAME ", tableName);
            using (var dr = DBUtils.ExecuteReader(ctx, sql, param))
            {
                if (dr.Read())
                {
                    isExit = true;
                }
                dr.Close();
            }

            return isExit;
        }

        private static bool ExitsField(Context ctx, string tableName, string fieldName)
        {
            // Both names are required. Otherwise false is returned without a query.
            bool isExit = false;

            if (StringUtils.IsEmpty(tableName) || StringUtils.IsEmpty(fieldName))
            {
                return isExit;
            }

            List<SqlParam> sqlParams = new List<SqlParam>();
            sqlParams.Add(new SqlParam("@FieldName", KDDbType.AnsiString, fieldName));
            sqlParams.Add(new SqlParam("@TableName", KDDbType.AnsiString, tableName));

            // True when KSQL_USERCOLUMNS has a row matching both the table and the column name as
            // passed.
            string sql = "SELECT 1 FROM KSQL_USERCOLUMNS WHERE KSQL_COL_NAME = @FieldName AND KSQL_COL_TABNAME = @TableName";
            using (var dr = DBUtils.ExecuteReader(ctx, sql, sqlParams))
            {
                if (dr.Read())
                {
                    isExit = true;
                }
                dr.Close();
            }

            return isExit;
        }

        private static bool IsView(Context ctx, string tableName)
        {
            // Looks the name up in sysobjects with xtype 'V'. An empty name returns false without
            // a query.
            bool isView = false;

            if (StringUtils.IsEmpty(tableName))
            {
                return isView;
            }

            List<SqlParam> sqlParams = new List<SqlParam>();
            sqlParams.Add(new SqlParam("@TableName", DbType.String, tableName));

            string sql = "SELECT 1 FROM sysobjects WHERE xtype = 'V' AND name = @TableName";
            using (var dr = DBUtils.ExecuteReader(ctx, sql, sqlParams))
            {
                if (dr.Read())
                {
                    isView = true;
                }
                dr.Close();
            }

            return isView;
        }

        public static string GetVchInfoTable(Context ctx, string formId)
        {
            // Returns the voucher table registered for the form, or an empty string when the
            // registry table T_BAS_BILLVCHTABLE does not exist.
            string vchTableName = string.Empty;
            if (DBUtils.IsExistTable(ctx, "T_BAS_BILLVCHTABLE"))
            {
                string sqlBillVchInfo = "SELECT FTABLENAME FROM T_BAS_BILLVCHTABLE WHERE FID=@FID";
                vchTableName = DBUtils.ExecuteScalar(ctx, sqlBillVchInfo, string.Empty, new SqlParam("@FID", KDDbType.AnsiString, formId));
            }

            return vchTableName;
        }

        /// <summary>
        /// 创建或修改凭证需要用的物理表
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="formMetadata"></param>
        /// <returns>数据库表名</returns>
        public static string CreateVchInfoTable(Kingdee.BOS.Context ctx, FormMetadata formMetadata)
        {
            // Any exception inside is logged and turned into an empty string, so callers cannot
            // tell "not needed" apart from failure by the return value.
            try
            {
                // Only bill-model forms can have a voucher table.
                if (formMetadata.ModelTypeId != BillFormModelTypeId)
                {
                    return "";
                }

                BusinessInfo businessInfo = formMetadata.BusinessInfo;
                Form form = businessInfo.GetForm();
                bool isVoucherBillType = false;
                //表格式模板勾单模板，并且适合该单据
                string sqlIsVoucherBillType = "select FSOURCEBILL from  t_bas_VchTemplate where FSOURCEBILL=@FSOURCEBILL";
                // The table is needed only when some voucher template names this form as its
                // source bill.
                using (var dr = DBUtils.ExecuteReader(ctx, sqlIsVoucherBillType, new SqlParam("@FSOURCEBILL", KDDbType.AnsiString, form.Id)))
                {
                    if (dr.Read())
                    {
                        isVoucherBillType = true;
                    }
                    dr.Close();
                }
                //表格式凭证模板无关联关系，不需要创建凭证需要的物理表
                if (!isVoucherBillType)
                {
                    return "";
                }

                // The voucher table name is derived from the first entity's table, which
                // GetTableNameAndPKString also uses for the key and index names.
                string tableName = businessInfo.GetEntity(0).TableName;
                var info = GetTableNameAndPKString(tableName, form.PkFieldName);
                string bizvouchertableName = info.Item1;//获取或生成所需的凭证信息表
                StringBuilder strBuilder = new StringBuilder();
                // When the table already exists, the method registers it when no matching row is
                // present and then brings older tables up to date. Each upgrade step returns at
                // once when its column is already there.
                if (DBUtils.IsExistTable(ctx, bizvouchertableName))
                {
                    strBuilder.AppendFormat(" IF NOT EXISTS (SELECT 1 FROM T_BAS_BILLVCHTABLE WHERE FID = '{0}' and FTABLENAME = '{1}' ) \n",
                        form.Id, bizvouchertableName);
                    strBuilder.AppendFormat(" INSERT INTO T_BAS_BILLVCHTABLE(FID,FTABLENAME) VALUES('{0}','{1}') ",
                        form.Id, bizvouchertableName);
                    DBUtils.Execute(ctx, strBuilder.ToString());
                    CreateBizVoucherIdFieldAndIndex(ctx, bizvouchertableName, info.Item4);
                    CreateBizVoucherBillNo(ctx, bizvouchertableName);
                    CreateGLVoucherPeriodAndCreatorid(ctx, bizvouchertableName);
                    CreateGlVoucherDate(ctx, bizvouchertableName);
                    return bizvouchertableName;
                }

                // Builds the whole voucher table in one statement. The column holding the bill key
                // follows the form's key type: VARCHAR(36) for string keys, BIGINT otherwise.
                strBuilder.Clear();
                strBuilder.AppendFormat(" CREATE TABLE {0}( ", bizvouchertableName);
                strBuilder.AppendLine(" FBIZVOUCHERID BIGINT NOT NULL DEFAULT 0,");
                strBuilder.AppendLine(" FBIZVOUCHERID_ID BIGINT NOT NULL DEFAULT 0,");
                if (form.PkFieldType == EnumPkFieldType.String)
                {
                    strBuilder.AppendLine(" " + form.PkFieldName + " VARCHAR(36) NOT NULL DEFAULT ' ',");
                }
                else
                {
                    strBuilder.AppendLine(" " + form.PkFieldName + " BIGINT NOT NULL DEFAULT 0,");
                }
                strBuilder.AppendLine(" FBOOKID INT DEFAULT 0,");
                strBuilder.AppendLine(" FACCTSYSTEMID INT DEFAULT 0,");
                //凭证用到的字段
                strBuilder.AppendLine(" FGLVOUCHERID BIGINT DEFAULT 0,");
                strBuilder.AppendLine(" FVOUCHERGROUPID INT DEFAULT 0,");
                strBuilder.AppendLine(" FVOUCHERGROUPNO NVARCHAR(100) DEFAULT '0' NOT NULL,");
                strBuilder.AppendLine(" FVOUCHERBILLNO NVARCHAR(200) DEFAULT ' ' NOT NULL,");
                strBuilder.AppendLine(" FVOUCHERYEARPERIOD NVARCHAR(200) DEFAULT ' '  NOT NULL,");
                strBuilder.AppendLine(" FVOUCHERCREATORID INT DEFAULT 0  NOT NULL,");
                strBuilder.AppendLine(" FVOUCHERDATE DATETIME NULL,");
                strBuilder.AppendFormat(" CONSTRAINT {0}", info.Item2);
                strBuilder.AppendLine(" PRIMARY KEY(FBIZVOUCHERID)");
                strBuilder.AppendLine(" );");
                //创建表失败时不中断业务
                using (new KDTransactionScope(System.Transactions.TransactionScopeOption.Suppress))
                {
                    // Runs with the ambient transaction suppressed, on a new connection, so
                    // creating the table does not join the caller's transaction.
                    DBUtils.ExecuteWithNewCn(ctx, strBuilder.ToString(), true);
                }

                //创建索引失败时不中断业务
                AlertTableUtil.CreateGLIdFieldIndex(ctx, bizvouchertableName, info.Item3);
                AlertTableUtil.CreateBizVoucherIdFieldAndIndex(ctx, bizvouchertableName, info.Item4);
                // Indexes the column holding the bill key. The index name is the fifth item from
                // GetTableNameAndPKString.
                AlertTableUtil.CreateVHBillIdFieldIndex(ctx, bizvouchertableName, info.Item5, form.PkFieldName);

                //维护转换表表数据
                DBUtils.Execute(ctx, "DELETE FROM T_BAS_BILLVCHTABLE WHERE FID=@FID",
                    new List<SqlParam>() { new SqlParam("@FID", KDDbType.AnsiString, form.Id) });
                // Deleting before inserting leaves exactly one registry row for the form, pointing
                // at this table.
                DBUtils.Execute(ctx, "INSERT INTO T_BAS_BILLVCHTABLE(FID,FTABLENAME) VALUES(@FID,@FTABLENAME) ",
                    new List<SqlParam>()
                    {
                        new SqlParam("@FID", KDDbType.AnsiString, form.Id),
                        new SqlParam("@FTABLENAME", KDDbType.AnsiString, bizvouchertableName)
                    });
                //清除查询缓存，让获取凭证表时能每次重新判断凭证表是否存在。
                FormDBUtils.RemoveObjectCache(ctx, new string[] { form.Id });
                // The voucher table name is returned to the caller both here and after the upgrade
                // path.
                return bizvouchertableName;
            }
            catch (Exception ex)
            {
                // Errors are logged under "GL" with the form id.
                Logger.Error("GL", "CreateVchInfoTable:" + formMetadata.BusinessInfo.GetForm().Id, ex);
                return "";
            }
        }

        /// <summary>
        /// 创建凭证业务单据号字段  
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="strVchTableName"></param>
        private static void CreateBizVoucherBillNo(Context ctx, string strVchTableName)
        {
            // An existing column skips both the add and the backfill, so the MERGE below runs only
            // in the pass that adds the column.
            if (DBUtils.IsExistTableField(ctx, strVchTableName, "FVOUCHERBILLNO"))
            {
                return;
            }

            using (new KDTransactionScope(System.Transactions.TransactionScopeOption.Suppress))
            {
                // The add is guarded again inside the SQL against KSQL_USERCOLUMNS, and it runs on
                // a new connection outside any ambient transaction.
                DBUtils.ExecuteWithNewCn(ctx,
                string.Format("IF NOT EXISTS (SELECT 1 FROM KSQL_USERCOLUMNS WHERE KSQL_COL_TABNAME = '{0}' " +
                 "AND KSQL_COL_NAME IN ('FVOUCHERBILLNO')) \r\n ALTER TABLE {0} ADD (FVOUCHERBILLNO NVARCHAR(200) DEFAULT ' ' NOT NULL);", strVchTableName), true);

                StringBuilder strBuilder = new StringBuilder();
                // Copies FBILLNO from the matching T_GL_VOUCHER row into rows that still hold the
                // ' ' default.
                strBuilder.AppendFormat(" MERGE INTO {0} t0 USING T_GL_VOUCHER t1 ON (t0.FGLVOUCHERID = t1.FVOUCHERID AND t0.FVOUCHERBILLNO=' ') ", strVchTableName);
                strBuilder.AppendFormat(" WHEN MATCHED THEN UPDATE SET t0.FVOUCHERBILLNO = t1.FBILLNO ");

                DBUtils.ExecuteWithNewCn(ctx, strBuilder.ToString(), true);
            }
        }

        /// <summary>
        /// 创建凭证会计期间和创建人字段
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="strVchTableName"></param>
        private static void CreateGLVoucherPeriodAndCreatorid(Context ctx, string strVchTableName)
        {
            // Only the period column is checked. The creator column is added in the same pass,
            // guarded by its own KSQL_USERCOLUMNS test.
            if (DBUtils.IsExistTableField(ctx, strVchTableName, "FVOUCHERYEARPERIOD"))
            {
                return;
            }

            using (new KDTransactionScope(System.Transactions.TransactionScopeOption.Suppress))
            {
                DBUtils.ExecuteWithNewCn(ctx,
                    string.Format(
                        "IF NOT EXISTS (SELECT 1 FROM KSQL_USERCOLUMNS WHERE KSQL_COL_TABNAME = '{0}' " +
                        "AND KSQL_COL_NAME IN ('FVOUCHERYEARPERIOD')) \r\n ALTER TABLE {0} " +
                        "ADD (FVOUCHERYEARPERIOD NVARCHAR(200) DEFAULT ' ' NOT NULL);",
                        strVchTableName), true);

                DBUtils.ExecuteWithNewCn(ctx,
                string.Format("IF NOT EXISTS (SELECT 1 FROM KSQL_USERCOLUMNS WHERE KSQL_COL_TABNAME = '{0}' " +
                 "AND KSQL_COL_NAME IN ('FVOUCHERCREATORID')) \r\n ALTER TABLE {0} ADD (FVOUCHERCREATORID INT DEFAULT 0  NOT NULL);",
                 strVchTableName), true);

                StringBuilder strBuilder = new StringBuilder();

                strBuilder.AppendFormat(" MERGE INTO {0} t0 USING T_GL_VOUCHER t1 ON " +
                    "(t0.FGLVOUCHERID = t1.FVOUCHERID AND t0.FVOUCHERYEARPERIOD=' ' AND t0.FVOUCHERCREATORID=0) ", strVchTableName);

                // The period is stored as FYEAR*100+FPERIOD, so period 5 ends in "05" after the
                // year digits. Only rows still at their defaults (' ' and 0) are updated.
                strBuilder.AppendFormat(" WHEN MATCHED THEN UPDATE SET t0.FVOUCHERYEARPERIOD = " +
                    "t1.FYEAR*100+t1.FPERIOD, t0.FVOUCHERCREATORID=t1.FCREATORID");

                DBUtils.ExecuteWithNewCn(ctx, strBuilder.ToString(), true);
            }
        }

        /// <summary>
        /// 创建凭证单据日期
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="strVchTableName"></param>
        private static void CreateGlVoucherDate(Context ctx, string strVchTableName)
        {
            // Like the other upgrade steps, the backfill runs only in the pass that adds
            // FVOUCHERDATE.
            if (DBUtils.IsExistTableField(ctx, strVchTableName, "FVOUCHERDATE"))
            {
                return;
            }

            using (new KDTransactionScope(System.Transactions.TransactionScopeOption.Suppress))
            {
                DBUtils.ExecuteWithNewCn(ctx,
                    string.Format(
                        "IF NOT EXISTS (SELECT 1 FROM KSQL_USERCOLUMNS WHERE KSQL_COL_TABNAME = '{0}' " +
                        "AND KSQL_COL_NAME IN ('FVOUCHERDATE')) \r\n ALTER TABLE {0} " +
                        "ADD (FVOUCHERDATE DATETIME NULL);",
                        strVchTableName), true);

                StringBuilder strBuilder = new StringBuilder();

                // Only rows with a null FVOUCHERDATE take the date of the matching voucher.
                strBuilder.AppendFormat(" MERGE INTO {0} t0 USING T_GL_VOUCHER t1 ON " +
                    "(t0.FGLVOUCHERID = t1.FVOUCHERID AND t0.FVOUCHERDATE IS NULL) ", strVchTableName);

                strBuilder.AppendFormat(" WHEN MATCHED THEN UPDATE SET t0.FVOUCHERDATE = " +
                    "t1.FDATE ");

                DBUtils.ExecuteWithNewCn(ctx, strBuilder.ToString(), true);
            }
        }

        /// <summary>
        /// 创建凭证表GLID索引
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="strTableName"></param>
        /// <param name="strIndexName"></param>
        private static void CreateGLIdFieldIndex(Context ctx, string strTableName, string strIndexName)
        {
            // Indexes FGLVOUCHERID. The KSQL_INDEXES guard makes a repeated call a no-op.
            using (new KDTransactionScope(System.Transactions.TransactionScopeOption.Suppress))
            {
                var strSQL = string.Format(
                                    "IF NOT EXISTS (SELECT 1 FROM KSQL_INDEXES WHERE KSQL_INDNAME = '{0}') " +
                                    "CREATE INDEX {0} ON {1} (FGLVOUCHERID);"
                                     , strIndexName, strTableName);
                DBUtils.ExecuteWithNewCn(ctx,strSQL, true);
            }
        }

        /// <summary>
        /// 创建凭证表单据主键索引
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="strTableName"></param>
        /// <param name="strIndexName"></param>
        /// <param name="strBillPkFieldName"></param>
        private static void CreateVHBillIdFieldIndex(Context ctx, string strTableName, string strIndexName,string strBillPkFieldName)
        {
            // Indexes the bill key column, which the caller passes as the form's key field name.
            using (new KDTransactionScope(System.Transactions.TransactionScopeOption.Suppress))
            {
                var strSQL = string.Format(
                                    "IF NOT EXISTS (SELECT 1 FROM KSQL_INDEXES WHERE KSQL_INDNAME = '{0}') " +
                                    "CREATE INDEX {0} ON {1} ({2});"
                                     , strIndexName, strTableName, strBillPkFieldName);
                DBUtils.ExecuteWithNewCn(ctx,strSQL, true);
            }
        }

        /// <summary>
        /// 创建和初始化凭证单据主键列
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="strTableName"></param>
        /// <param name="strIndexName"></param>
        private static void CreateBizVoucherIdFieldAndIndex(Context ctx, string strTableName, string strIndexName)
        {
            // Adds FBIZVOUCHERID_ID, copies FBIZVOUCHERID into every row where it is still 0, and
            // then indexes it. Each statement runs on its own new connection.
            if (DBUtils.IsExistTableField(ctx, strTableName, "FBIZVOUCHERID_ID"))
            {
                return;  
            }
            using (new KDTransactionScope(System.Transactions.TransactionScopeOption.Suppress))
            {
                DBUtils.ExecuteWithNewCn(ctx,
                    string.Format(
                        "IF NOT EXISTS (SELECT 1 FROM KSQL_USERCOLUMNS WHERE KSQL_COL_TABNAME = '{0}' " +
                        "AND KSQL_COL_NAME IN ('FBIZVOUCHERID_ID')) \r\n ALTER TABLE {0} " +
                        "ADD (FBIZVOUCHERID_ID BIGINT NOT NULL DEFAULT 0);",
                        strTableName), true);

                DBUtils.ExecuteWithNewCn(ctx,
                    string.Format(
                        "UPDATE {0} SET FBIZVOUCHERID_ID=FBIZVOUCHERID WHERE FBIZVOUCHERID_ID=0;",
                        strTableName), true);

                DBUtils.ExecuteWithNewCn(ctx,
                    string.Format(
                        "IF NOT EXISTS (SELECT 1 FROM KSQL_INDEXES WHERE KSQL_INDNAME = '{0}') " +
                        "CREATE INDEX {0} ON {1} (FBIZVOUCHERID_ID);",
                        strIndexName, strTableName), true);
            }

        }

        /// <summary>
        /// 获取凭证业务表名
        /// </summary>
        /// <param name="strTableName">业务表名</param>
        /// <param name="strBillPkFieldName">业务表的主键字段名称</param>
        /// <returns>item1: 凭证表名 , item2: 凭证表主键名  , item3: 凭证表GLID索引名, item4: 业务表的凭证ID索引名 , item5: 业务表的PKID索引名</returns>
        private static Tuple<string,string, string,string, string> GetTableNameAndPKString(string strTableName, string strBillPkFieldName)
        {
            //表名取业务表名前27个字母拼接_VH组成
            string bizvouchertableName = strTableName;
            // The table name keeps its first 27 characters and gets "_VH" appended, so it is at
            // most 30 characters long.
            if (strTableName.Length > 27)
            {
                bizvouchertableName = strTableName.Substring(0, 27);
            }
            bizvouchertableName += "_VH";

            //取掉表名前面的T_字母在拼接
            string strTableNameEx = strTableName;

            // The key and index names drop a leading "t_" (any case). The key name keeps at most
            // 24 of the remaining characters, and the index names keep 23.
            if (strTableName.StartsWith("t_", StringComparison.OrdinalIgnoreCase))
            {
                strTableNameEx = strTableName.Substring(2);
            }
            string strTableNameEx1 = strTableNameEx;
            if (strTableNameEx.Length > 24)
            {
                strTableNameEx = strTableNameEx.Substring(0, 24);
            }
            if (strTableNameEx1.Length > 23)
            {
                strTableNameEx1 = strTableNameEx1.Substring(0, 23);
            }
            
            // For "T_DEMO_ORDER" with key "FID", this yields "T_DEMO_ORDER_VH",
            // "PK_DEMO_ORDER_VH", "IDX_DEMO_ORDER_GL", "IDX_DEMO_ORDER_BZ" and
            // "IDX_DEMO_ORDER_VHFID". The first four names are capped at 30 characters. The last
            // one also grows by the length of the key name.
            return new Tuple<string, string, string,string, string>(
                bizvouchertableName,
                string.Format("PK_{0}_VH", strTableNameEx),
                string.Format("IDX_{0}_GL", strTableNameEx1),
                string.Format("IDX_{0}_BZ", strTableNameEx1),
                string.Format("IDX_{0}_VH{1}", strTableNameEx1, strBillPkFieldName));
        }

        private static List<string> GetViews(Context ctx, string tableName)
        {
            List<string> result = new List<string>();

            // Lists the distinct materialized views whose keys use the table as a detail object,
            // read from Oracle's USER_MVIEW_KEYS.
            string sql = "SELECT DISTINCT MVIEW_NAME FROM USER_MVIEW_KEYS WHERE DETAILOBJ_NAME =@DETAILOBJ_NAME";
            using (var dr = DBUtils.ExecuteReader(ctx, sql, new SqlParam("@DETAILOBJ_NAME", KDDbType.AnsiString, tableName)))
            {
                while (dr.Read())
                {
                    result.Add(dr.GetValue<string>(0));
                }
                dr.Close();
            }
            return result;
        }
        private static bool IsMView(Context ctx, string viewName)
        {
            // True when USER_MVIEWS has a view with exactly this name.
            string sql = "SELECT MVIEW_NAME FROM USER_MVIEWS WHERE MVIEW_NAME =@MVIEW_NAME";
            using (var dr = DBUtils.ExecuteReader(ctx, sql, new SqlParam("@MVIEW_NAME", KDDbType.AnsiString, viewName)))
            {
                if (dr.Read())
                {
                    return true;
                }
            }
            return false;
        }

        private static void RefreshMView(Context ctx, string tableName)
        {
            // An empty list queues nothing.
            var list = GetViews(ctx, tableName);
            if (list.Count > 0)
            {
                // One refresh call is built per view, and all of them go out in a single batch
                // whose size equals the number of views.
                var sqls = list.ConvertAll<string>(m => string.Format("/*dialect*/ call dbms_mview.refresh('{0}')", m));
                DBUtils.ExecuteBatch(ctx, sqls, sqls.Count);
            }
        }
        #endregion
    }
}
