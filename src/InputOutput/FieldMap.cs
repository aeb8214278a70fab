/*
 * Holds one field's property name, field key and display title as plain settable strings.
 */
namespace Kingdee.BOS.App.Core.InputOutput
{
	internal class FieldMap
	{
        // 属性名称、字段、标题
		internal string PropertyName
		{
			get;
			set;
		}
		internal string FieldKey
		{
			get;
			set;
		}
		internal string FieldName
		{
			get;
			set;
		}
	}
}
