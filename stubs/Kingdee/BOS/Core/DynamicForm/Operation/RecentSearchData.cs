// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.Operation.RecentSearchData: a base-data row a user recently picked in a look-up.
using System;

namespace Kingdee.BOS.Core.DynamicForm.Operation
{
    public class RecentSearchData
    {
        public string FID { get; set; }

        public string MsterId { get; set; }

        public string BaseFormId { get; set; }

        public string FormId { get; set; }

        public long UserId { get; set; }

        public DateTime UpdateTime { get; set; }
    }
}
