// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BillGlobalParam.BillGlobalParameter: a form's global bill parameters, read from their data row.
using System;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.BusinessEntity.BillGlobalParam
{
    public class BillGlobalParameter
    {
        public BillGlobalParameter(DynamicObject data)
        {
            this.Data = data;
        }

        public DynamicObject Data { get; private set; }

        // Whether a converted bill may exceed the entry row limit instead of being split.
        public bool IsEnableNotSplitBF
        {
            get { return this.Read("IsEnableNotSplitBF"); }
        }

        // Whether only the bill's creator may modify it.
        public bool IsSameModifyMaker
        {
            get { return this.Read("IsSameModifyMaker"); }
        }

        // How many records one distribution (allocation) call takes; 500 when the parameter row holds none.
        public int BatDistributeTimes
        {
            get
            {
                object value = this.Data != null && this.Data.DynamicObjectType.Properties.Contains("BatDistributeTimes") ? this.Data["BatDistributeTimes"] : null;
                return value == null || value == DBNull.Value ? 500 : Convert.ToInt32(value);
            }
        }

        // Print controls: the number of prints is limited (to MaxPrints), and only audited bills print.
        public bool PrintControl
        {
            get { return this.Read("PrintControl"); }
        }

        public int MaxPrints
        {
            get
            {
                object value = this.Data != null && this.Data.DynamicObjectType.Properties.Contains("MaxPrints") ? this.Data["MaxPrints"] : null;
                return value == null || value == DBNull.Value ? 0 : Convert.ToInt32(value);
            }
        }

        public bool PrintAfterApprove
        {
            get { return this.Read("PrintAfterApprove"); }
        }

        private bool Read(string name)
        {
            if (this.Data == null || !this.Data.DynamicObjectType.Properties.Contains(name))
            {
                return false;
            }
            object value = this.Data[name];
            return value != null && value != DBNull.Value && Convert.ToBoolean(value);
        }
    }
}
