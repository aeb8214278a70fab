/*
 * Holds the data for tail-difference consumption. TailDiff pairs the source and target factor and
 * tail fields of one field map with its base factors and collects TailDiffRow entries. Each row
 * keeps a target entry object, the source entry IDs it covers, and the source and target factor
 * and tail amounts. TailBaseFactor pairs a source field with a target field under a type key.
 */
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.Core.Convertible.TailDiffPolicy
{
    /// <summary>
    /// 尾差耗用计算
    /// </summary>
    internal class TailDiff
    {
        /// <summary>
        /// Stores the arguments as given, so the fields and the base factor list are shared with
        /// the caller rather than copied.
        /// </summary>
        public TailDiff(Field sFactorField, Field sTailField, Field tFactorField, Field tTailField,
                List<TailBaseFactor> baseFactors, TailFieldMapElement map)
        {
            this.SFactorField = sFactorField;
            this.STailField = sTailField;
            this.TFactorField = tFactorField;
            this.TTailField = tTailField;
            BaseFactors = baseFactors;
            this.TailDiffMap = map;
        }

        /// <summary>
        /// 源因子字段
        /// </summary>
        public Field SFactorField { get; set; }
        /// <summary>
        /// 目标因子字段
        /// </summary>
        public Field TFactorField { get; set; }
        /// <summary>
        /// 源单尾差字段
        /// </summary>
        public Field STailField { get; set; }
        /// <summary>
        /// 目标单尾差字段
        /// </summary>
        public Field TTailField { get; set; }

        /// <summary>
        /// 尾差字段映射
        /// </summary>
        public TailFieldMapElement TailDiffMap { get; set; }

        /// <summary>
        /// 基础因子
        /// </summary>
        public List<TailBaseFactor> BaseFactors { get; set; }

        /// <summary>
        /// Rows is a public field rather than a property, and each instance starts with its own
        /// empty list.
        /// </summary>
        public List<TailDiffRow> Rows = new List<TailDiffRow>();
    }

    /// <summary>
    /// 基础因子，存放物料、客户等
    /// </summary>
    internal class TailBaseFactor
    {
        public string TypeKey { get; set; }

        public Field SBaseFactorField { get; set; }

        public Field TBaseFactorField { get; set; }
    }

    /// <summary>
    /// 尾差计算行
    /// </summary>
    internal class TailDiffRow 
    {
        /// <summary>
        /// Starts FSEntryIds empty, so callers can add IDs without first checking for null.
        /// </summary>
        public TailDiffRow()
        {
            FSEntryIds = new List<long>();
        }

        public DynamicObject TDynObj { get; set; }

        /// <summary>
        /// 操作的源单分录IDs 
        /// </summary>
        public List<long>  FSEntryIds { get; set; }

        /// <summary>
        /// The S values are for the source side and the T values for the target side, matching the
        /// SFactorField, TFactorField, STailField and TTailField pairing on TailDiff.
        /// </summary>
        public decimal SFactorValue { get; set; }
        public decimal TFactorValue { get; set; }
        public decimal STailValue { get; set; }
        public decimal TTailValue { get; set; }
    }
}
