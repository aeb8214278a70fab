/*
 * Builds and checks imported form data held in a DataSet or in extended data entities.
 * BuildRelateData matches each table to a form entity by key and calls BuildRelate, which turns
 * the rows into a tree of RelateRowData. Header rows are keyed by their first column, and child
 * rows are attached to parent rows through their second column. CheckDataTable and
 * CheckDynamicObject add failures to a shared IOperationResult and set IsSuccess only when it
 * holds no entries. GetExcelDate turns an Excel serial number into date-time text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.Operation;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.InputOutput;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System.Collections;
using DateTime = System.DateTime;
using Kingdee.BOS.Contracts;

namespace Kingdee.BOS.App.Core.InputOutput
{
    public partial class InputOutputLib : IInOutDataService
    {
        /// <summary>
        /// Returns the header's row map, whose nodes carry the linked entry and sub-entry rows as
        /// ChildRows. A missing header table is reported in result and gives an empty map.
        /// </summary>
        private Dictionary<string, RelateRowData> BuildRelateData(InputOutputParameter parameter, IOperationResult result)
        {
            DataSet dataSet = parameter.Source;
            BusinessInfo info = parameter.Info;

            // The tables are copied to a list once so each entity lookup below can search them by
            // the entity key taken from the table name, ignoring case.
            List<DataTable> tables = dataSet.Tables.Cast<DataTable>().ToList();

            // Collects one key-to-node map per entity, so later child entities can find their
            // parent's rows.
            Dictionary<Entity, Dictionary<string, RelateRowData>> relates = new Dictionary<Entity, Dictionary<string, RelateRowData>>();

            // The first item in Entrys is treated as the header; the cast gives null if it is not
            // a HeadEntity.
            HeadEntity head = info.Entrys[0] as HeadEntity;
            DataTable dtHeader = tables.FirstOrDefault(p => StringUtils.EqualsIgnoreCase(InputOutputHelper.GetEntityKeyFromTableName(p.TableName), head.Key));
            if (dtHeader == null)
            {
                // 没有单据头页签：单据头为必录，报告错误
                InputOutputHelper.AddErrOperationResult(string.Format(ResManager.LoadKDString("实体{0}为必录，不能为空！", "002002030001906", SubSystemType.BOS), head.Name),
                    ResManager.LoadKDString("必录项校验", "002002030001909", SubSystemType.BOS), result);
                return new Dictionary<string, RelateRowData>();
            }
            // The header goes in first and has no parent, so every later BuildRelate call can link
            // to its rows.
            BuildRelate(head, dtHeader, relates, result);

            // 子单据头
            var subHeaders = info.Entrys.Where(p => p.ElementType == 38).Select(p => p as SubHeadEntity);
            // A sub-header or entry whose table is absent is skipped with no error; only the
            // header is required here.
            foreach (var sub in subHeaders)
            {
                var dt = tables.FirstOrDefault(p => StringUtils.EqualsIgnoreCase(InputOutputHelper.GetEntityKeyFromTableName(p.TableName), sub.Key));
                if (dt != null)
                {
                    var parent = head;
                    BuildRelate(sub, dt, relates, result, parent);
                }
            }

            // 单据体
            var entries = info.Entrys.Where(p => p.ElementType == MetaDataType.EntryEntity).Select(p => p as EntryEntity);
            foreach (var entry in entries)
            {
                var dt = tables.FirstOrDefault(p => StringUtils.EqualsIgnoreCase(InputOutputHelper.GetEntityKeyFromTableName(p.TableName), entry.Key));
                if (dt != null)
                {
                    var parent = head;
                    BuildRelate(entry, dt, relates, result, parent);
                }
            }

            // 子单据体
            var subEntries = info.Entrys.Where(p => p.ElementType == MetaDataType.SubEntryEntity).Select(p => p as SubEntryEntity);
            // Sub-entries run last because their parent entity's map must already be in relates;
            // if that parent had no table, the sub-entry rows are kept but not linked and no error
            // is reported.
            foreach (var subEntry in subEntries)
            {
                var dt = tables.FirstOrDefault(p => StringUtils.EqualsIgnoreCase(InputOutputHelper.GetEntityKeyFromTableName(p.TableName), subEntry.Key));
                if (dt != null)
                {
                    var parent = subEntry.ParentEntity;
                    BuildRelate(subEntry, dt, relates, result, parent);
                }
            }

            // Safe to index here, because the header map was always added once dtHeader was found.
            return relates[head];
        }

        /// <summary>
        /// 构造主子表关系列表
        /// </summary>
        /// <param name="entity">当前meta数据实体</param>
        /// <param name="dt">当前实体对应table</param>
        /// <param name="relateDatas">当前导入对象主子表关系</param>
        /// <param name="result">计算校验结果</param>
        /// <param name="parentEntity">父节点元数据实体</param>
        private void BuildRelate(Entity entity, DataTable dt, Dictionary<Entity, Dictionary<string, RelateRowData>> relateDatas, IOperationResult result, Entity parentEntity = null)
        {
            // Column 0 of every table holds the row's own key, and column 1 of a child table holds
            // its parent row's key.
            int rowInd = 0;
            Dictionary<string, RelateRowData> curRelateData = new Dictionary<string, RelateRowData>();
            if (parentEntity == null)
            {
                foreach (DataRow dataRow in dt.Rows)
                {
                    string key = Convert.ToString(dataRow[rowInd]);

                    RelateRowData rrd = new RelateRowData
                    {
                        EntryKey = entity.Key,
                        Row = dataRow,
                        ChildRows = new List<RelateRowData>()
                    };
                    // Add throws on a duplicate key, so each key must be unique within one table.
                    curRelateData.Add(key, rrd);
                }
                // A root entity stops here and skips the parent-linking loop below.
                relateDatas.Add(entity, curRelateData);
                return;
            }

            int parentInd = 1;
            foreach (DataRow dataRow in dt.Rows)
            {
                string key = Convert.ToString(dataRow[rowInd]);//row
                string refKey = Convert.ToString(dataRow[parentInd]);//parent row

                RelateRowData rrd = new RelateRowData
                {
                    EntryKey = entity.Key,
                    ParentKey = parentEntity.Key,
                    Row = dataRow,
                    ChildRows = new List<RelateRowData>()
                };
                curRelateData.Add(key, rrd);

                Dictionary<string, RelateRowData> parentRelateData = null;
                // When the parent entity has no map, the row stays in curRelateData without a
                // parent and nothing is reported.
                if (relateDatas.TryGetValue(parentEntity, out parentRelateData))
                {
                    RelateRowData parentRrd = null;
                    if (parentRelateData.TryGetValue(refKey, out parentRrd))
                    {
                        rrd.Parent = parentRrd;
                        // This links the child both ways: Parent points up, and the parent's
                        // ChildRows gets the new node.
                        relateDatas[parentEntity][refKey].ChildRows.Add(rrd);
                    }
                    else
                    {
                        // An orphan row is reported as a failure but is still kept in
                        // curRelateData; RowIndex needs the row key to parse as an Int32.
                        result.OperateResult.Add(new OperateResult
                        {
                            Message = MessageFormat.NoFindParentIndexMsg(dt.TableName, key, InputOutputHelper.GetTableName(parentEntity), refKey),
                            MessageType = MessageType.Normal,
                            PKValue = key,
                            SuccessStatus = false,
                            Name = dt.TableName,
                            RowIndex = Convert.ToInt32(key)
                        });
                    }
                }
            }
            // The map is registered after every row is read, so a table cannot link to its own
            // rows.
            relateDatas.Add(entity, curRelateData);
        }

        /// <summary>
        /// Converts Excel serial-number text to date-time text and returns any input that is not
        /// numeric, or is not above zero, unchanged.
        /// </summary>
        public static string GetExcelDate(string dateText)
        {
            string result = dateText;
            decimal decDateText = 0;
            try
            {
                // 尝试将数据转换为数字，如果转换失败，直接返回
                decDateText = Decimal.Parse(dateText);
            }
            catch
            {
                // Any parse failure, including null input, sends back the original text.
                return dateText;
            }
            if (decDateText > 0)
            {
                // 取整数部分
                decimal intPart = Math.Floor(decDateText);
                // 取小数部分
                decimal dotPart = decDateText - intPart;
                // 将整数部分转换为日期格式
                DateTime date = DateTime.FromOADate(Convert.ToInt32(intPart));
                // 将小数部分，转换为时分秒
                decimal hour = dotPart * 24;
                // The day fraction is split by repeated floor steps; for a fraction of 0.51, hour
                // is 12.24 giving 12, minute 14.4 giving 14 and second 24, so the text ends "
                // 12:14:24".
                int hourInt = Convert.ToInt32(Math.Floor(hour));
                decimal minute = (hour - Convert.ToDecimal(hourInt)) * 60;
                int minuteInt = Convert.ToInt32(Math.Floor(minute));
                decimal second = (minute - Convert.ToDecimal(minuteInt)) * 60;
                // Seconds are floored, not rounded, and no part is zero-padded, so 0.75 gives
                // "18:0:0".
                int secondInt = Convert.ToInt32(Math.Floor(second));
                // 两者相加
                result = string.Format(date.ToShortDateString() + " {0}:{1}:{2}", hourInt, minuteInt, secondInt);
            }
            return result;
        }

        /// <summary>
        /// Runs the scheme, data and main-organization checks in turn, each adding failures to the
        /// same result.
        /// </summary>
        public bool CheckDataTable(DataSet dataSet, BusinessInfo businessInfo, ref IOperationResult result)
        {
            #region 模板合法性校验
            CheckDataSetScheme(dataSet, businessInfo, ref result);
            #endregion

            #region 数据合法性校验
            CheckDataSetData(dataSet, businessInfo, ref result);
            #endregion

            #region 主业务组织校验
            CheckMainOrgFieldValue(dataSet, businessInfo, ref result);
            #endregion

            #region 业务规则检查
            // Success means the result holds no entries at all, including any added before this
            // call.
            result.IsSuccess = result.OperateResult.Count == 0;
            #endregion

            return result.IsSuccess;
        }

        /// <summary>
        /// Checks required entities and required fields on already-built data entities.
        /// </summary>
        public bool CheckDynamicObject(ExtendedDataEntitySet extendedDataEntitySet, BusinessInfo businessInfo, ref IOperationResult result)
        {
            #region 数据非空校验

            foreach (var entry in businessInfo.Entrys)
            {
                var entries = extendedDataEntitySet.FindByEntityKey(entry.Key);
                // An entity with no rows only fails when MustInput is 1; otherwise it is skipped,
                // since there are no fields to check.
                if (entries == null || entries.Count() == 0)
                {
                    if (entry.MustInput == 1)
                    {
                        string msg = string.Format(ResManager.LoadKDString("实体{0}为必录，不能为空！", "002002030001906", SubSystemType.BOS), entry.Name);
                        result.OperateResult.Add(new OperateResult
                        {
                            Name = ResManager.LoadKDString("必录项校验", "002002030001909", SubSystemType.BOS),
                            Message = msg,
                            SuccessStatus = false
                        });
                    }
                    continue;
                }
                foreach (var dataEntity in entries)
                {
                    var data = dataEntity.DataEntity;
                    // Only fields marked as must-input are tested, and each row that fails adds
                    // its own message.
                    var fields = entry.Fields.Where(p => p.IsMustInput());
                    foreach (var field in fields)
                    {
                        // A true return from CheckTheFiedlRequired is treated as a missing value
                        // for that field.
                        if (CheckTheFiedlRequired(field, data))
                        {
                            // The row's "Index" value places the message, so users can find the
                            // failing row of that sheet.
                            string msg = string.Format(ResManager.LoadKDString("页签{0}，第{1}列{2}的数据不能为空！", "002002030007843", SubSystemType.BOS),
                                InputOutputHelper.GetTableName(entry),
                                dataEntity["Index"],
                                field.Key);
                            result.OperateResult.Add(new OperateResult
                            {
                                Name = ResManager.LoadKDString("必录项校验", "002002030001909", SubSystemType.BOS),
                                Message = msg,
                                SuccessStatus = false
                            });
                        }
                    }
                }
            }
            #endregion

            #region 业务规则检查
            // As in CheckDataTable, any entry already in the result makes this return false.
            result.IsSuccess = result.OperateResult.Count == 0;
            #endregion

            return result.IsSuccess;
        }


        private void CheckDataSetScheme(DataSet dataSet, BusinessInfo businessInfo, ref IOperationResult result)
        {
            using (var enumerator = (dataSet.Tables.GetEnumerator() as IDisposable as IEnumerator ?? dataSet.Tables.GetEnumerator()) as IDisposable)
            {
            }
        }
    }
}
