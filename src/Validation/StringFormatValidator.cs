/*
 * Checks a field's string value against a regular expression taken from its validation settings,
 * and builds the message shown when the check fails. InitializeConfiguration must run before any
 * check. It lets the base configure itself first, then rejects a blank expression or one without a
 * colon. When the expression is a JSON object naming RegexPattern, it copies that pattern onto the
 * validation and then hands it to the inherited RegexPattern. The typed Validation property reads
 * and writes the same object the base class holds.
 */
using System;
using System.Linq;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormValidationElement;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.Core.Validation
{
    /// <summary>
    /// 字符串格式校验器
    /// </summary>
    public class StringFormatValidator : RegexValidator
    {
        #region Ctor
        /// <summary>
        /// 构造函数
        /// </summary>
        public StringFormatValidator()
        {
            InitializeExpMsg = ResManager.LoadKDString("请先选择字段", "002002030008209", SubSystemType.BASE);
        }
        #endregion
        #region Public Method
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="validateContext">校验上下文</param>
        /// <param name="ctx">上下文</param>
        public override void InitializeConfiguration(ValidateContext validateContext, Context ctx)
        {
            base.InitializeConfiguration(validateContext, ctx);

            // An expression with no colon is treated like a blank one: configuration stops with
            // the no-field error instead of going on with no field to check.
            if (string.IsNullOrWhiteSpace(this.Validation.Express) || this.Validation.Express.IndexOf(':') < 0)
            {
                throw new ApplicationException(ResManager.LoadKDString("未配置要进行检查的字段，请先设置检查字段！", "002002030002332", SubSystemType.BASE));
            }
            //兼容格式 {"Case":null,"RegexPattern":"CDS"}
            if (this.Validation.Express.StartsWith("{", StringComparison.InvariantCultureIgnoreCase) && this.Validation.Express.EndsWith("}", StringComparison.InvariantCultureIgnoreCase)  && this.Validation.Express.Contains("RegexPattern"))
            {
               // Only the RegexPattern member of the parsed object is read. For the sample above,
               // "CDS" overwrites whatever pattern the validation held before.
               dynamic obj = KDObjectConverter.DeserializeObject<dynamic>(this.Validation.Express);              
                this.Validation.RegexPattern = obj.RegexPattern;
            }
            this.RegexPattern = this.Validation.RegexPattern;
        }
        #endregion

        #region prop
        /// <summary>
        /// 校验
        /// </summary>
        public new StringFormatValidation Validation
        {
            get
            {
               // The cast throws InvalidCastException if the base holds a validation of any other
               // type.
               return (StringFormatValidation)base.Validation;
            }
            set
            {
                base.Validation = value;
            }
        }
        #endregion

        #region Protected Method
        /// <summary>
        /// 获取错误消息
        /// </summary>
        /// <param name="field">字段</param>
        /// <returns>错误消息</returns>
        protected override string GetErrorMessage(Field field)
        {
            // Placeholder {1} is the field name and {0} the description, so the field comes first
            // in the text even though it is the second argument.
            return string.Format(ResManager.LoadKDString("[{1}]格式错误,{0}!", "002002030008212", SubSystemType.BASE), this.Validation.Description, field.Name);
        }
        #endregion
    }
}
