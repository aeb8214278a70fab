/*
 * Splits each merged group of warning message items into sub-groups whose items share the same
 * values in the configured group-by fields. ToSplitAndSave walks the merged groups. For each one,
 * the items are copied into a DataTable with an extra row-index column, and the distinct values of
 * every group field are collected. Their cartesian product becomes DataTable filter clauses, and
 * each non-empty filter result is mapped back to the original items through the index column. The
 * flag passed to ToSplitAndSave is stored in m_isRpt and decides whether later helpers read
 * DataRow or ReportDataRow. ToGroupBy and FindList hold a separate recursive splitting path that
 * collects groups into m_listMsgList.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.QueryElement;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.App.Core.Warn
{
    /// <summary>
    /// <class>3、4.案例执行结果的拆分与落库</class>
    /// </summary>
    public class GroupByMergeTitle
    {
        /// <summary>
        /// Name of the extra column holding each item's position in its merged list. The
        /// UniqueTheIndexColumnName methods may append "_n" suffixes, and the changed name stays
        /// for every later table built by this instance.
        /// </summary>
        private string m_strPK = "LIST_INDEX";    //主键标识
        /// <summary>
        /// After ClearGroupField these are upper-cased bare field names, e.g. "FDATE", used both as
        /// DataTable column names and as row field names.
        /// </summary>
        private List<string> m_groupByItems;
        private WarnMessage m_warnMessage;
        private WarnSchedule m_warnSchedule;
        /// <summary>
        /// Assigned by ToSplitAndSave and read by ToGroupByCreateDataTable and GetKeyWordsList, so
        /// it must be set before those run.
        /// </summary>
        private bool m_isRpt;

        /// <summary>
        /// Leaf groups appended by FindList.
        /// </summary>
        private List<List<WarnMessageItem>> m_listMsgList = new List<List<WarnMessageItem>>();

        public GroupByMergeTitle(WarnMessage warnMessage, WarnSchedule warnSchedule, List<string> liGroup)
        {
            m_groupByItems = liGroup;
            m_warnMessage = warnMessage;
            m_warnSchedule = warnSchedule;
            // Normalising in the constructor means every later lookup uses the cleaned field
            // names.
            ClearGroupField();
        }
        
        private void ClearGroupField()
        {
            List<string> liClearGroupField = new List<string>();
            foreach (string strGroup in m_groupByItems)
            {
                // Takes the text between the first and second dot and drops closing braces, e.g.
                // "{FBillHead.FDate}" gives "FDATE". Each entry needs a dot, otherwise index [1]
                // throws.
                liClearGroupField.Add(strGroup.Split('.')[1].Replace("}", "").ToUpperInvariant());
            }
            m_groupByItems = liClearGroupField;
        }

        //以合并行，和分支分组要求为管控线索，找出符号条件的行集合，进入方法执行ToGroupByCreateDataTable
        //将代码结构定义成Dictionary<long，List<List<WarnMessageItem>>>的结构
        public Dictionary<long/*合并行的ExecResultRowIndex*/,
                           List<List<WarnMessageItem>>> ToSplitAndSave(
                           Dictionary<long/*合并行的ExecResultRowIndex*/, 
                           List<WarnMessageItem>/*与合并行ExecResultRowIndex相同的系列行的集合*/> allMergeMsgList,
                           bool IsRpt)
        {
            m_isRpt = IsRpt;
            Dictionary<long, List<List<WarnMessageItem>>> OutMetaData=new Dictionary<long,List<List<WarnMessageItem>>>();
            foreach(KeyValuePair<long/*合并行的ExecResultRowIndex*/,
                    List<WarnMessageItem>/*与合并行ExecResultRowIndex相同的系列行的集合*/> element in allMergeMsgList)
            {
                // Keys come from the input dictionary, so Add cannot collide. The result has one
                // entry per merged row, each holding that row's list of sub-groups.
                OutMetaData.Add(element.Key, ToGroupByCreateDataTable(element.Value));
            }
            return OutMetaData;
        }

        private List<List<WarnMessageItem>> ToGroupByCreateDataTable(List<WarnMessageItem> mergeMsgList)
        {
            List<List<WarnMessageItem>> out_metadata = new List<List<WarnMessageItem>>();
            DataTable dtBill = null;
            // Both table builders take their columns from the first item, so mergeMsgList must not
            // be empty.
            if (m_isRpt)
            {
                dtBill = CreateDataTableForRpt(mergeMsgList);
            }
            else
            {
                dtBill = CreateDataTableForBill(mergeMsgList);
            }
            Dictionary<string, List<object>> keyWordsList = GetAllKeyWordsForDT(mergeMsgList);
            // E.g. field A with values 1,2 and field B with values x,null yield four clauses.
            // Combinations that match no rows are dropped later in Select.
            List<object> liSelectGroup = CollectGroupCondition(keyWordsList);
            List<DataRow[]> drs = Select(dtBill, liSelectGroup);
            foreach (DataRow[] dr in drs)
            {
                out_metadata.Add(GetWarnFromDR(mergeMsgList,dr));
            }
            return out_metadata;
        }

        private List<WarnMessageItem> GetWarnFromDR(List<WarnMessageItem> allMergeMsgList, DataRow[] dr)
        {
            List<WarnMessageItem> listWarn = new List<WarnMessageItem>();

            foreach (DataRow row in dr)
            { 
                // The index column holds the item's position assigned by the table builder, so it
                // maps straight back into the list. The text value is parsed with Convert.ToInt32.
                listWarn.Add(allMergeMsgList[Convert.ToInt32(row[m_strPK])]);

            }
            return listWarn;
        }

        private List<object> CollectGroupCondition(Dictionary<string, List<object>> KeyWordsList)
        {
            List<object> _matrix = null;
            // With exactly one field, the single loop pass builds the plain clause list. With no
            // fields the loop never runs and _matrix stays null.
            if (KeyWordsList.Count < 2)
            {
                foreach (KeyValuePair<string, List<object>> element in KeyWordsList)
                {
                    _matrix = MultiplyMatrix(element.Key, element.Value, null, null);
                }
            }
            else
            {
                foreach (KeyValuePair<string, List<object>> element in KeyWordsList)
                {
                    if (_matrix == null)
                    {
                        _matrix = MultiplyMatrix(element.Key, element.Value, null, null);
                    }
                    else
                    {
                        // Each later field multiplies the existing clauses by its values, so the
                        // clause count is the product of the distinct-value counts, e.g. 2 × 3
                        // gives 6.
                        _matrix = MultiplyMatrix("", _matrix, element.Key, element.Value);
                    }
                }
            }
            return _matrix;
        }




        private void UniqueTheIndexColumnNameForBill(WarnMessageItem messageItem)
        {
            int i = 0;
            while (i < messageItem.DataRow.DynamicObjectType.Properties.Count)
            {
                // Names are compared upper-cased because every table column is added upper-cased.
                if (this.m_strPK == messageItem.DataRow.DynamicObjectType.Properties[i].Name.ToUpperInvariant())
                {
                    // On a clash, the clashing position is appended and the scan restarts from 0,
                    // since the new name could clash with an earlier column. E.g. a property
                    // "list_index" at position 3 gives "LIST_INDEX_3".
                    this.m_strPK = string.Format("{0}_{1}", this.m_strPK, i.ToString());
                    i = 0;
                }
                else
                {
                    i++;
                }
            }
        }

        private DataTable CreateDataTableForBill(List<WarnMessageItem> mergeMsgList)
        {
            UniqueTheIndexColumnNameForBill(mergeMsgList[0]);

            DataTable dtBill = new DataTable();
            // Columns added by name only are string-typed, which fits the quoted values in the
            // filter clauses. The index column sits at position 0.
            dtBill.Columns.Add(m_strPK);

            foreach (DynamicProperty prop in mergeMsgList[0].DataRow.DynamicObjectType.Properties)
            {
                dtBill.Columns.Add(prop.Name.ToUpperInvariant());
            }

            int markNum = 0;
            foreach (WarnMessageItem msgAll in mergeMsgList)
            {
                DataRow dr = dtBill.NewRow();
                // markNum equals the item's position in mergeMsgList, which GetWarnFromDR relies
                // on.
                dr[m_strPK] = markNum;

                // Starts at 1 to skip the index column. Values are read by upper-cased property
                // name, so every item must carry the first item's properties.
                for (int i = 1; i < dtBill.Columns.Count; i++)
                {
                    dr[dtBill.Columns[i].ColumnName] = msgAll.DataRow[dtBill.Columns[i].ColumnName];
                }
                dtBill.Rows.Add(dr);
                markNum++;
            }
            return dtBill;
        }

        private void UniqueTheIndexColumnNameForRpt(WarnMessageItem messageItem)
        {
            DataTable table = messageItem.ReportDataRow.Table;
            int i = 0;
            while (i < table.Columns.Count)
            {
                if (this.m_strPK == table.Columns[i].ColumnName.ToUpperInvariant())
                {
                    this.m_strPK = string.Format("{0}_{1}", this.m_strPK, i.ToString());
                    i = 0;
                }
                else
                {
                    i++;
                }
            }
        }

        private DataTable CreateDataTableForRpt(List<WarnMessageItem> mergeMsgList)
        {
            UniqueTheIndexColumnNameForRpt(mergeMsgList[0]);

            DataTable dtRpt = new DataTable();
            dtRpt.Columns.Add(m_strPK);
            DataTable dtTemplate = mergeMsgList[0].ReportDataRow.Table;
            for (int i = 0; i < dtTemplate.Columns.Count; i++)
            {
                dtRpt.Columns.Add(dtTemplate.Columns[i].ColumnName.ToUpperInvariant());
            }
            for (int i = 0; i < mergeMsgList.Count; i++)
            {
                // ImportRow appends a copy whose values land in the same-named columns. The index
                // column gets no source value and is filled next. Rows[i] is the row just imported
                // because rows are appended in list order.
                dtRpt.ImportRow(mergeMsgList[i].ReportDataRow);
                dtRpt.Rows[i][m_strPK] = i;
            }

            return dtRpt;
        }

        /// <summary>
        /// <step>6、对于分支组进行排列组合，分组和分表（将合并组拆分到分支中）</step>
        /// </summary>
        /// <param name="mergeMsgList"></param>
        /// <param name="queryInfo"></param>
        /// <returns></returns>
        private Dictionary<string, List<WarnMessageItem>> ToGroupBy(
                    List<WarnMessageItem> mergeMsgList,
                    QueryInfo queryInfo)
        {
            #region[数据重新自动分组]
            // Without group fields nothing is split, and the method returns null in every case.
            if (m_groupByItems.Count > 0)
            {
                //①获取分组关键字集合
                Dictionary<int, List<WarnMessageItem>> dictMsgList = new Dictionary<int, List<WarnMessageItem>>();
                // Slot 0 holds the full list, which FindList reads first with markSplit 0.
                dictMsgList.Add(0, mergeMsgList);
                Dictionary<int, Dictionary<string, List<object>>> KeyWordsList = GetAllKeyWords(mergeMsgList);
                //②生成关键字等分的集合
                FindList(dictMsgList, KeyWordsList, 0, 0, 0,0);
            }
            #endregion
            return null;
        }

        private List<DataRow[]> Select(DataTable dt, List<object> liSelectGroup)
        {
            List<DataRow[]> listDr = new List<DataRow[]>();
            foreach (object element in liSelectGroup)
            {
                // The leading " 1=1 " lets every clause start with " AND ". Values already had
                // their single quotes doubled, so they stay literal inside the expression.
                DataRow[] dr = dt.Select(string.Format(" 1=1 {0}", element.ToString()));
                // Combinations absent from the data give empty arrays, which are skipped so no
                // empty group is produced.
                if (dr.Length > 0)
                {
                    listDr.Add(dr);
                }
            }
            return listDr;

        }
        /// <summary>
        /// 矩阵排列
        /// </summary>
        /// <param name="matrixA"></param>
        /// <param name="matrixB"></param>
        /// <returns></returns>
        private List<object> MultiplyMatrix(string strkeyA,
                                List<object> matrixA,
                                string strKeyB,
                                List<object> matrixB)
        {
            // In the one-dimensional case each value of matrixA becomes a clause for strkeyA.
            // Otherwise matrixA holds earlier clauses, each extended with every value of matrixB,
            // with the outer order following matrixA.
            List<object> matrix = new List<object>();

            //1*N维矩阵
            if (matrixB == null)
            {
                foreach (object b in matrixA)
                {
                    // null and DBNull both become an IS NULL test. Other values become quoted text
                    // with single quotes doubled, e.g. it's becomes 'it''s'.
                    matrix.Add(b == null || b is DBNull
                        ? string.Format(" AND {0} IS NULL ", strkeyA)
                        : string.Format(" AND {0} = '{1}' ", strkeyA, Convert.ToString(b).Replace("'", "''")));
                }
            }
            else
            {
                foreach (object a in matrixA)
                {
                    foreach (object b in matrixB)
                    {
                        matrix.Add(b == null || b is DBNull
                            ? string.Format(" {0} AND {1} IS NULL ", a, strKeyB)
                            : string.Format(" {0} AND {1} = '{2}' ", a, strKeyB, Convert.ToString(b).Replace("'", "''")));
                    }
                }

            }
            return matrix;
        }
        /// <summary>
        /// 分组数量采用递归方式导出剔除未分组的关键字
        /// </summary>
        /// <param name="dictMsgList">WarnMessageItem集合[原数据均被装载进[0]]</param>
        /// <param name="KeyWordsList">拆分规则集合</param>
        /// <returns></returns>
        private int FindList(Dictionary<int, List<WarnMessageItem>> dictMsgList,
                                                         Dictionary<int, Dictionary<string, List<object>>> KeyWordsList,
                                                         int markSplit,
                                                         int markNum,
                                                         int markList,
                                                         int flag)
        {
            #region[防卡死]
            // Return code 3 means no list is stored under markSplit.
            if(!dictMsgList.Keys.Contains(markSplit))
            {
                return 3;
            }
            #endregion
            List<WarnMessageItem> MsgListAll = dictMsgList[markSplit];
            #region[退出条件](执行）
            // Past the last group level, the current list is a finished leaf: it is stored in
            // m_listMsgList, its slot is removed, and code 1 is returned.
            if (!KeyWordsList.Keys.Contains(markNum))
            {
                m_listMsgList.Add(MsgListAll);

                dictMsgList.Remove(markSplit);
                return 1;

            }
            #endregion
            #region[执行回退剔除]
            Dictionary<string, List<object>> keyWords = KeyWordsList[markNum];
            string strKey = keyWords.First().Key;
            List<WarnMessageItem> liMsgMatch=null;
            KeyValuePair<string, List<object>> k = keyWords.First();
            #region[退出条件](不执行）
            // When every value of this level has been tried, the list is stored as it is, its slot
            // is removed, and code 2 is returned.
            if (k.Value.Count<=markList)
            {
                m_listMsgList.Add(MsgListAll);

                dictMsgList.Remove(markSplit);
                return 2;            
            }
            #endregion
            //将数据按拆分要求强制转换为string拆分箱子
            string strMatchValue = keyWords.First().Value[markList].ToString();
            //获取对应的箱子
            liMsgMatch =
                MsgListAll.Where(x => (x.DataRow[strKey]).ToString() == strMatchValue).ToList();
            #endregion
            // flag 0 means descend: the matches go into the next slot, and the next level starts
            // at its first value.
            if (liMsgMatch.Count > 0 && flag == 0)
            {
                dictMsgList.Add(markSplit+1, liMsgMatch);
                flag=FindList(dictMsgList, KeyWordsList, markSplit + 1,markNum+1,0,0);
            }
            // Code 1 from below moves on to the next value at the same level and slot.
            if (flag == 1)
            {
                flag = FindList(dictMsgList, KeyWordsList, markSplit, markNum, markList + 1,flag);
            }
            // Code 2 steps back to the previous slot at the same level, with value index 1 and
            // flag 1.
            if (flag == 2)
            {
                flag = FindList(dictMsgList, KeyWordsList, markSplit-1, markNum,1,1);
            }
            return flag;
        }

        /// <summary>
        /// 归并所有分组关键字得到分组值集合
        /// </summary>
        /// <returns></returns>
        private Dictionary<int, Dictionary<string, List<object>>> GetAllKeyWords(List<WarnMessageItem> mergeMsgList)
        {
            Dictionary<int, Dictionary<string, List<object>>> keyWordsList = new Dictionary<int, Dictionary<string, List<object>>>();
            int markNum = 0;
            foreach (string strGroup in m_groupByItems)
            {
                Dictionary<string, List<object>> keyWords = new Dictionary<string, List<object>>();
                // One field per level, numbered in m_groupByItems order, which is the order
                // FindList descends.
                keyWords.Add(strGroup, GetKeyWordsList(mergeMsgList, strGroup));
                keyWordsList.Add(markNum, keyWords);
                markNum++;
            }
            return keyWordsList;
        }


        /// <summary>
        /// 归并所有分组关键字得到分组值集合
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, List<object>> GetAllKeyWordsForDT(List<WarnMessageItem> mergeMsgList)
        {
            Dictionary<string, List<object>> keyWordsList = new Dictionary<string, List<object>>();
            foreach (string strGroup in m_groupByItems)
            {
                // A field listed twice in the group-by list makes Add throw ArgumentException.
                keyWordsList.Add(strGroup, GetKeyWordsList(mergeMsgList, strGroup));

            }
            return keyWordsList;
        }



        /// <summary>
        /// 按给定的条件取分组后的分组字段值
        /// 表单和报表需要分开处理
        /// </summary>
        /// <param name="mergeMsgList"></param>
        /// <param name="strGroupField"></param>
        /// <returns></returns>
        private List<object> GetKeyWordsList(List<WarnMessageItem> mergeMsgList, string strGroupField)
        {
            // GroupBy keeps first-appearance order and accepts null keys, so each distinct value
            // appears once, including null or DBNull. Report items are read from ReportDataRow and
            // bill items from DataRow.
            if (this.m_isRpt)
            {
                List<IGrouping<object, WarnMessageItem>> selectByRpt = (from x in mergeMsgList
                                                                        group x by x.ReportDataRow[strGroupField]).ToList();
                return (from x in selectByRpt select x.Key).ToList();
            }
            else
            {
                List<IGrouping<object, WarnMessageItem>> SelectByBIll = (from x in mergeMsgList
                                                                         group x by x.DataRow[strGroupField]).ToList();
                return (from x in SelectByBIll select x.Key).ToList();
            }
        }
    }

}
