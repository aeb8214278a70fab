/*
 * Enables salted encryption for one text field whenever form metadata is read. AfterRead checks
 * the switch, looks the field up by key, and passes it to FieldEncryptionHelper.
 */
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.ServicePlugIn;
using Kingdee.BOS.Core.Metadata.ServicePlugIn.Args;

namespace Kingdee.BOS.App.Core.Utils
{
    /// 字段实现加密的示例
    public class SamplePlugIn : AbstractDynamicFormMetaServicePlugIn
    {
        /// 数据字段名称，根据实际情况来
        private static readonly string FieldKey = "F_MOB_Text"; //建议字段加 F_XX 前缀

        /// 业务流程：重写AfterRead方法，元数据读取后为指定字段订阅加密
        public override void AfterRead(AfterMetaReadArgs e)
        {
            if (!EnableFieldEncrpty(e.Context))
            {
                return;
            }

            // 1.0 在这里读取后，订阅加密
            Field field = e.MetaData.BusinessInfo.GetField(FieldKey);
            // Forms without this field are left unchanged.
            if (field == null)
            {
                return;
            }
            // Passing true also sets the field's ConditionType inside the helper.
            FieldEncryptionHelper helper = new FieldEncryptionHelper(e.Context);
            // 订阅加密
            helper.SetFeildEncrpty(field, true);
        }

        /// 检查是否已开启明细加密功能
        /// <param name="ctx">上下文</param>
        private bool EnableFieldEncrpty(Context ctx)
        {
            return true;
        }
    }
}
