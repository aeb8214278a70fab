/*
 * Hands out blocks of long ids from the database sequences for the t_bf_Snap_Row, t_BF_Snap_Rule
 * and t_BF_Snap_RValue tables. Each pooled Get...Sequence method first calls InitSequence, which
 * replaces the shared static reader and pool size. It then serves ids from a static list that is
 * filled lazily, topped up in batches of _seqCount and drained from the front, so ids fetched but
 * not used stay for later calls. The methods ending in 2 skip the pools and ask a new reader for
 * exactly the requested count.
 */
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.BusinessFlow
{
    public class SequenceHelper
    {
        /// <summary>
        /// 序列池大小
        /// </summary>
        private static int _seqCount = 1000;
        /// <summary>
        /// Shared reader used by the pool properties; it has to be set through InitSequence or
        /// GetSeqReader before a pool property is first read.
        /// </summary>
        private static SequenceReader _seqReader;

        /// <summary>
        /// 初始化序列
        /// </summary>
        public static void InitSequence(Context cxt,int seqCount)
        {
            _seqCount = seqCount;
            _seqReader = new SequenceReader(cxt);
        }

        /// <summary>
        /// Creates a reader for the given context and also stores it as the shared reader that
        /// later pool refills use.
        /// </summary>
        public static SequenceReader GetSeqReader(Context cxt)
        {
            _seqReader = new SequenceReader(cxt);
            return _seqReader;
        }

        /// <summary>
        /// Unlike GetSeqReader, returns a new reader without replacing the shared one.
        /// </summary>
        public static SequenceReader GetINSSeqReader(Context cxt)
        {
            var seqReader = new SequenceReader(cxt);
            return seqReader;
        }

        /// <summary>
        /// Row 的序列
        /// </summary>
        private static List<long> _rowSeq;

        /// <summary>
        /// On first read fetches _seqCount ids from the row sequence; afterwards returns the same
        /// list, which the Get methods shrink from the front.
        /// </summary>
        public static List<long> RowSeq
        {
            get
            {
                if (_rowSeq == null)
                    _rowSeq = _seqReader.GetSequence<long>("t_bf_Snap_Row", _seqCount).ToList();
                return _rowSeq;
            }
        }

        /// <summary>
        /// 由于rowID与反写目标为相关性问题，为保证提交顺序性，引入公用池处理。
        /// 比如：采购订单 源头有入库，订单肯定先于入库拿到序列。以此保证反写提交顺序性。
        /// </summary>
        /// <param name="rowCount">取多少个序列，即对应图中  row 个数 </param>
        /// 如果ls constraint主键值冲突校验成功率高，可通过调小这个值，保证连续性。
        /// 如果业务订单中，反写关系较少，低于100，并发情况大于10（仓库高频操单等），可调大这个值，增大并发能力
        public static List<long> GetRowSequence(Context cxt, int rowPoolCount,int rowCount)
        {
            InitSequence(cxt, rowPoolCount);

            // Refills until the pool holds enough ids. Example with a pool size of 1000 and no
            // list yet: a request for 1500 reads 1000 on first access, loops once to reach 2000,
            // returns the first 1500 and leaves 500 for the next call. A request of 0 returns an
            // empty list; a negative count makes GetRange throw.
            while (rowCount > RowSeq.Count)
            {
                _rowSeq.AddRange(_seqReader.GetSequence<long>("t_bf_Snap_Row", _seqCount).ToList());
            }
            // Copying and then removing means ids handed out here are not served again from this
            // list.
            List<long> retficValue = RowSeq.GetRange(0, rowCount);
            RowSeq.RemoveRange(0, rowCount);
            return retficValue;
        }

        /// <summary>
        /// Rule 的序列
        /// </summary>
        private static List<long> _ruleSql;
        public static List<long> RuleSql
        {
            get
            {
                if (_ruleSql == null)
                    _ruleSql = _seqReader.GetSequence<long>("t_BF_Snap_Rule", _seqCount).ToList();
                return _ruleSql;
            }
        }

        public static List<long> GetRuleSequence(Context cxt, int rulePoolCount,int ruleCount)
        {
            InitSequence(cxt, rulePoolCount);

            // Same top-up, take and remove steps as GetRowSequence, applied to the rule pool.
            while (ruleCount > RuleSql.Count)
            {
                _ruleSql.AddRange(_seqReader.GetSequence<long>("t_BF_Snap_Rule", _seqCount).ToList());
            }
            List<long> retficValue = RuleSql.GetRange(0, ruleCount);
            RuleSql.RemoveRange(0, ruleCount);
            return retficValue;
        }

        /// <summary>
        /// RValue的序列
        /// </summary>
        private static List<long> _rValueSql;
        public static List<long> RValueSql
        {
            get
            {
                if (_rValueSql == null)
                    _rValueSql = _seqReader.GetSequence<long>("t_BF_Snap_RValue", _seqCount).ToList();
                return _rValueSql;
            }
        }

        public static List<long> GetRValueSequence(Context cxt, int rValuePoolCount,int rValueCount)
        {
            InitSequence(cxt, rValuePoolCount);

            while (rValueCount > RValueSql.Count)
            {
                _rValueSql.AddRange(_seqReader.GetSequence<long>("t_BF_Snap_RValue", _seqCount).ToList());
            }
            List<long> retficValue = RValueSql.GetRange(0, rValueCount);
            RValueSql.RemoveRange(0, rValueCount);
            return retficValue;
        }

        #region 记反写日志
        /// <summary>
        /// Asks a new reader for exactly rowSeqs ids and leaves the pools and the shared reader
        /// unchanged.
        /// </summary>
        public static List<long> GetRowSequence2(Context cxt, int rowSeqs)
        {
            var seqReader = new SequenceReader(cxt);
            List<long> retficValue = seqReader.GetSequence<long>("t_bf_Snap_Row", rowSeqs).ToList();
            return retficValue;
        }

        public static List<long> GetRuleSequence2(Context cxt, int ruleSeqs)
        {
            var seqReader = new SequenceReader(cxt);
            List<long> retficValue = seqReader.GetSequence<long>("t_BF_Snap_Rule", ruleSeqs).ToList();
            return retficValue;
        }

        public static List<long> GetRValueSequence2(Context cxt, int ruleSeqs)
        {
            var seqReader = new SequenceReader(cxt);
            List<long> retficValue = seqReader.GetSequence<long>("t_BF_Snap_RValue", ruleSeqs).ToList();
            return retficValue;
        }

        /// <summary>
        /// Uses the non-generic GetSequence, so the ids come back as int rather than long;
        /// GetBillInfoSequence2 does the same for t_bf_Snap_BillInfo.
        /// </summary>
        public static List<int> GetRuleInfoequence2(Context cxt, int ruleSeqs)
        {
            var seqReader = new SequenceReader(cxt);
            List<int> retficValue = seqReader.GetSequence("t_BF_Snap_RuleInfo", ruleSeqs).ToList();
            return retficValue;
        }

        public static List<int> GetBillInfoSequence2(Context cxt, int billInfoSeqs)
        {
            var seqReader = new SequenceReader(cxt);
            List<int> retficValue = seqReader.GetSequence("t_bf_Snap_BillInfo", billInfoSeqs).ToList();
            return retficValue;
        }
        #endregion
    }
}
