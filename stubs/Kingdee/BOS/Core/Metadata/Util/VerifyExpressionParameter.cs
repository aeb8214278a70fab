// Stand-in for the platform's Kingdee.BOS.Core.Metadata.Util.VerifyExpressionParameter: an expression and the bill row it is worked out on.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Kingdee.BOS.Core.DependencyRules.RowModel;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata.Expression.FuncDefine;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Scripting;

namespace Kingdee.BOS.Core.Metadata.Util
{
    public class VerifyExpressionParameter
    {
        public VerifyExpressionParameter(DynamicRowModel rowModel, BOSExpression condition, FunctionManage funcLib)
        {
            this.RowModel = rowModel;
            this.Condition = condition;
            this.FuncLib = funcLib;
            if (rowModel != null)
            {
                this.BusinessInfo = rowModel.BusinessInfo;
                this.EntityKey = rowModel.EntityKey;
            }
        }

        public VerifyExpressionParameter(IDynamicFormModel model, string entityKey, BOSExpression condition, FunctionManage funcLib)
            : this(new DynamicRowModel(entityKey, model), condition, funcLib)
        {
            this.Context = model == null ? null : model.Context;
        }

        public VerifyExpressionParameter(Context ctx, BusinessInfo businessInfo, string entityKey, BOSExpression condition, FunctionManage funcLib)
            : this(new DynamicRowModel(entityKey, businessInfo), condition, funcLib)
        {
            this.Context = ctx;
        }

        public Context Context { get; set; }

        public BusinessInfo BusinessInfo { get; set; }

        public string EntityKey { get; set; }

        public BOSExpression Condition { get; set; }

        public FunctionManage FuncLib { get; set; }

        public DynamicRowModel RowModel { get; set; }

        public string ErrorTip { get; set; }

        // The row the expression is worked out on.
        public DynamicObject ActiveRow
        {
            get { return this.RowModel == null ? null : this.RowModel.DataEntity; }
            set
            {
                if (this.RowModel == null)
                {
                    this.RowModel = new DynamicRowModel(this.EntityKey, this.BusinessInfo);
                }
                this.RowModel.SetRowContext(value, 0);
            }
        }

        // Works the expression out: each variable becomes the row's field value (a dotted one a
        // property of it), then the text is computed as a data-table expression, with the
        // operators and, or, not, ==, != read as such.
        internal object Evaluate()
        {
            string text = this.Condition == null ? null : this.Condition.Expression;
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            StringBuilder sb = new StringBuilder();
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (c == '\'' || c == '"')
                {
                    int end = text.IndexOf(c, i + 1);
                    end = end < 0 ? text.Length - 1 : end;
                    sb.Append('\'').Append(text.Substring(i + 1, Math.Max(0, end - i - 1)).Replace("'", "''")).Append('\'');
                    i = end + 1;
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    int start = i;
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_' || text[i] == '.'))
                    {
                        i++;
                    }
                    sb.Append(this.Word(text.Substring(start, i - start)));
                }
                else if (c == '=' && i + 1 < text.Length && text[i + 1] == '=')
                {
                    sb.Append('=');
                    i += 2;
                }
                else if (c == '!' && i + 1 < text.Length && text[i + 1] == '=')
                {
                    sb.Append("<>");
                    i += 2;
                }
                else
                {
                    sb.Append(c);
                    i++;
                }
            }
            object value = new DataTable().Compute(sb.ToString(), string.Empty);
            return value is DBNull ? null : value;
        }

        private string Word(string word)
        {
            switch (word.ToLowerInvariant())
            {
                case "and":
                    return " AND ";
                case "or":
                    return " OR ";
                case "not":
                    return " NOT ";
                case "true":
                    return "true";
                case "false":
                    return "false";
                case "null":
                case "none":
                    return "NULL";
            }
            string[] path = word.Split('.');
            object value = this.RowModel == null ? null : this.RowModel.GetFieldValue(path[0]);
            for (int k = 1; k < path.Length && value is DynamicObject; k++)
            {
                DynamicObject obj = (DynamicObject)value;
                value = obj.DynamicObjectType.Properties.Contains(path[k]) ? obj[path[k]] : null;
            }
            if (value is DynamicObject)
            {
                value = ((DynamicObject)value).GetPrimaryKeyValue();
            }
            if (value is LocaleValue)
            {
                value = value.ToString();
            }
            if (value == null || value is DBNull)
            {
                return "NULL";
            }
            if (value is bool)
            {
                return (bool)value ? "true" : "false";
            }
            if (value is DateTime)
            {
                return "#" + ((DateTime)value).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) + "#";
            }
            if (value is string)
            {
                return "'" + ((string)value).Replace("'", "''") + "'";
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
