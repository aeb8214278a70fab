/*
 * Checks that a field holds a mail address by applying a regular-expression pattern, with a fixed
 * message when no field is configured.
 */
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.App.Core.Validation
{
	/// <summary>
	/// 邮箱格式校验
	/// </summary>
	public class MailFormatValidator : RegexValidator
	{
		public MailFormatValidator()
		{
			this.RegexPattern = @"^[a-zA-Z0-9_]+([a-zA-Z0-9_\.-]+)@[a-zA-Z0-9_-]+(\.[a-zA-Z0-9_-]+)+$";

			this.InitializeExpMsg = ResManager.LoadKDString("未配置要进行邮件格式检查的字段，请先设置邮件格式检查字段！", "002002030002389", SubSystemType.BOS);
		}

		/// <summary>
		/// A non-empty description on the validation replaces the default message, which shows the
		/// field in placeholder {1}.
		/// </summary>
		protected override string GetErrorMessage(Field field)
		{
			if (this.Validation.Description.ToString().Length > 0)//当邮件格式校验插件中设置了字段描述后，需要按照给予的描述了进行校验结果的提示
			{
				return (string)this.Validation.Description;
			}
			else
			{
				//不符合正确的邮件格式。
				return ResManager.LoadKDString("字段{1}不符合正确的邮件格式。", "002002030013309", SubSystemType.BOS);
			}
		}
	}
}
