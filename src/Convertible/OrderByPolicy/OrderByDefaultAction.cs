/*
 * Conversion unit that copies the policy's configured order-by field into the query parameters'
 * order-by clause, replacing any clause already there.
 */
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.SqlBuilder;
namespace Kingdee.BOS.App.Core.Convertible.OrderByPolicy
{
    /// <summary>
    /// 排序控制方案-缺省排序方式单元
    /// </summary>
    public sealed class OrderByDefaultAction : ConvertLogicalUnit<ConvertOrderByPolicyElement>
    {
        /// <summary>转换查询参数</summary>
        [InputProperty]
        [OutputProperty]
        public QueryBuilderParemeter  QueryBuilderParemeter { get; set; }
   
      
        /// <summary>当前单元在方案中的名称</summary>
        public override string Name { get { return "OrderByDefaultAction"; } }

      
        public override void Do()
        {
            // A null or blank configured field leaves the query's existing ordering untouched.
            if (string.IsNullOrWhiteSpace(this.Configuration.OrderByField))
            {
                return;
            }
            string orderByFld = this.Configuration.OrderByField;
            this.QueryBuilderParemeter.OrderByClauseWihtKey = orderByFld;
        }
    }
}
