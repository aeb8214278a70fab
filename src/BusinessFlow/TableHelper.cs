/*
 * Builds in-memory DataTable schemas for the t_BF_Snap_Row, t_BF_Snap_Rule and T_BF_Snap_RValue
 * tables. Each schema has a private builder that can also store its result in a static field. The
 * public property builds that shared table once and empties its rows on every read, so callers
 * reuse one table with fixed columns. The GetINS methods return a new table on each call that no
 * other caller holds.
 */
using System;
using System.Data;

namespace Kingdee.BOS.App.Core.BusinessFlow
{
    public class TableHelper
    {
        #region T_BF_SNAP_ROW
        /// <summary>
        /// Shared row table, set only by GetRowTable(true) on the first RowTable read.
        /// </summary>
        private static DataTable _rowTable;
        public static DataTable RowTable
        {
            get
            {
                if (_rowTable == null)
                {
                    GetRowTable(true);
                }
                // Clear drops the rows but keeps the columns, so each read returns an empty table.
                // Every read returns the same instance, so a caller still holding rows from an
                // earlier read loses them here.
                _rowTable.Clear();
                return _rowTable;
            }
        }
        /// <summary>
        /// Returns a new table with the same columns, independent of RowTable, so filling it does
        /// not touch rows held through the property.
        /// </summary>
        public static DataTable GetINSRowTable()
        {
            return GetRowTable();
        }
        /// <summary>
        /// When isSetStaticTable is true the new table also becomes the shared one; otherwise only
        /// the caller holds it.
        /// </summary>
        private static DataTable GetRowTable(bool isSetStaticTable=false)
        {
            DataTable rowTable = new DataTable("t_BF_Snap_Row");
            DataColumn dc;

            dc = new DataColumn();
            // Type.GetType with a full System type name resolves to the built-in type, here long;
            // FBILLINFOID below is int, and FAMOUNTS and FCID are strings.
            dc.DataType = Type.GetType("System.Int64");
            dc.ColumnName = "FROWID";
            rowTable.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = Type.GetType("System.Int32");
            dc.ColumnName = "FBILLINFOID";
            rowTable.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = Type.GetType("System.Int64");
            dc.ColumnName = "FSID";
            rowTable.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = Type.GetType("System.Int64");
            dc.ColumnName = "FTID";
            rowTable.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = Type.GetType("System.String");
            dc.ColumnName = "FAMOUNTS";
            rowTable.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = Type.GetType("System.String");
            dc.ColumnName = "FCID";
            rowTable.Columns.Add(dc);

            if (isSetStaticTable) {
                _rowTable = rowTable;
            }
            return rowTable;
        }
        #endregion

        #region T_BF_SNAP_RULE
        private static DataTable _ruleTable;
        public static DataTable RuleTable
        {
            get
            {
                if (_ruleTable == null)
                {
                    GetRuleTable(true);
                }
                // Like RowTable, each read empties and returns the one shared rule table.
                _ruleTable.Clear();
                return _ruleTable;
            }
        }
        public static DataTable GetINSRuleTable()
        {
            return GetRuleTable();
        }
        /// <summary>
        /// Same pattern as GetRowTable: FRULEPKID and FROWID are long, FRULEINFOID is int, and the
        /// three remaining columns are strings.
        /// </summary>
        private static DataTable GetRuleTable(bool isSetStaticTable = false)
        {
            DataTable ruleTable = new DataTable("t_BF_Snap_Rule");
            DataColumn dc;

            dc = new DataColumn();
            dc.DataType = Type.GetType("System.Int64");
            dc.ColumnName = "FRULEPKID";
            ruleTable.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = Type.GetType("System.Int64");
            dc.ColumnName = "FROWID";
            ruleTable.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = Type.GetType("System.Int32");
            dc.ColumnName = "FRULEINFOID";
            ruleTable.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = Type.GetType("System.String");
            dc.ColumnName = "FCUROPER";
            ruleTable.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = Type.GetType("System.String");
            dc.ColumnName = "FHISOPER";
            ruleTable.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = Type.GetType("System.String");
            dc.ColumnName = "FRVALUEINFOS";
            ruleTable.Columns.Add(dc);

            if (isSetStaticTable) {
                _ruleTable = ruleTable;
            }
            return ruleTable;
        }
        #endregion

        #region T_BF_SNAP_RVALUE
        private static DataTable _rValueTable;
        public static DataTable RValueTable
        {
            get
            {
                if (_rValueTable == null)
                {
                    GetRValueTable(true);
                }
                // Each read empties and returns the one shared value table.
                _rValueTable.Clear();
                return _rValueTable;
            }
        }
        public static DataTable GetINSRValueTable()
        {
            return GetRValueTable();
        }
        /// <summary>
        /// FRVALUE is the only decimal column across the three schemas; FSRSID, FRULEPKID and FSID
        /// are long.
        /// </summary>
        private static DataTable GetRValueTable(bool isSetStaticTable = false)
        {
            DataTable rValueTable = new DataTable("T_BF_Snap_RValue");
            DataColumn dc;

            dc = new DataColumn();
            dc.DataType = Type.GetType("System.Int64");
            dc.ColumnName = "FSRSID";
            rValueTable.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = Type.GetType("System.Int64");
            dc.ColumnName = "FRULEPKID";
            rValueTable.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = Type.GetType("System.Decimal");
            dc.ColumnName = "FRVALUE";
            rValueTable.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = Type.GetType("System.String");
            dc.ColumnName = "FSTABLENAME";
            rValueTable.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = Type.GetType("System.Int64");
            dc.ColumnName = "FSID";
            rValueTable.Columns.Add(dc);

            if (isSetStaticTable) {
                _rValueTable = rValueTable;
            }
            return rValueTable;
        }
        #endregion
    }
}
