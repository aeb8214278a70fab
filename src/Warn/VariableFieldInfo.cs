/*
 * Adds a query SelectField to a warn variable field; the three constructors only pass their
 * arguments to the base constructors with the same parameters.
 */
using Kingdee.BOS.Core.Metadata.QueryElement;
using Kingdee.BOS.Core.Warn;

namespace Kingdee.BOS.App.Core.Warn
{
    public class VariableFieldInfo : WarnVariableField
    {
        public VariableFieldInfo(string field) : base(field)
        {

        }
        public VariableFieldInfo(string id, string field) : base(id, field)
        {

        }
        public VariableFieldInfo(string id, string field,string key) : base(id, field,key)
        {

        }
        /// <summary>
        /// 查询字段
        /// </summary>
        public SelectField SelectField { get; set; }
    }
}
