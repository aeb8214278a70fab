// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormElement.FormOperation: an operation a form offers (save, submit, audit ...), with its parameter.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Kingdee.BOS.Core.DynamicForm.PlugIn;

namespace Kingdee.BOS.Core.Metadata.FormElement
{
    public class FormOperation : Element
    {
        // The permission item record of PermissionItemId, once read.
        public Kingdee.BOS.Orm.DataEntity.DynamicObject PermissionItem { get; set; }

        public const long Operation_View = 1L;

        public const long Operation_Edit = 2L;

        public const long Operation_Delete = 3L;

        public const long Operation_Save = 8L;

        public const long Operation_Submit = 9L;

        public const long Operation_Audit = 10L;

        public const long Operation_UnAudit = 11L;

        public const long Operation_Draft = 40L;

        public const long Operation_AttachmentMgr = 41L;

        public const long Operation_LangTextTranslate = 42L;

        public long OperationId { get; set; }

        public string Operation { get; set; }

        public LocaleValue OperationName { get; set; } = new LocaleValue();

        public string PermissionItemId { get; set; }

        public object Parmeter { get; set; }

        public List<PlugIn> ServicePlugins { get; set; } = new List<PlugIn>();

        // The business services the operation runs.
        public List<FormBusinessService> AppBusinessService { get; set; } = new List<FormBusinessService>();

        // The validation rules the operation runs.
        public List<FormValidationElement.AbstractValidation> Validations { get; set; } = new List<FormValidationElement.AbstractValidation>();

        // The operation's enabled service plug-ins, in their order, created from their class names.
        public List<AbstractOperationServicePlugIn> CreateServicePlugIns(Context ctx, BusinessInfo info)
        {
            return CreatePlugIns<AbstractOperationServicePlugIn>(this.ServicePlugins);
        }

        internal static List<T> CreatePlugIns<T>(IEnumerable<PlugIn> plugIns) where T : class
        {
            List<T> result = new List<T>();
            foreach (PlugIn plugIn in plugIns.Where(p => p.IsEnabled).OrderBy(p => p.OrderId))
            {
                Type type = Type.GetType(plugIn.ClassName) ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(plugIn.ClassName.Split(',')[0].Trim())).FirstOrDefault(t => t != null);
                if (type == null)
                {
                    throw new KDException("BOS", string.Format("Cannot load the plug-in class {0}.", plugIn.ClassName));
                }
                result.Add((T)Activator.CreateInstance(type));
            }
            return result;
        }

        public bool WriteOperateLog { get; set; } = true;

        public NetworkCtrlObject NetworkCtrlObject { get; set; }

        public bool OpAutoRepairNo { get; set; }

        public string LoadKeys { get; set; }

        public string OperEleIds { get; set; }

        // The click action that runs this operation.
        public FormBusinessService ConvertFormBusinessService()
        {
            return new FormBusinessService
            {
                Id = this.Operation,
                Key = this.Operation,
                ActionId = this.OperationId,
                Parameters = this.Operation,
                Description = new LocaleValue(this.OperationName)
            };
        }

        // The message shown after the operation succeeds; "{FieldKey}" stands for the value of that field.
        public string AfterOpAlterInfo { get; set; }

        public string GetSuccessAlterContent(Func<string, object> getValue)
        {
            if (string.IsNullOrEmpty(this.AfterOpAlterInfo))
            {
                return string.Empty;
            }
            return Regex.Replace(this.AfterOpAlterInfo, @"\{([^{}]+)\}", m => Convert.ToString(getValue(m.Groups[1].Value)));
        }

        public static System.Collections.Generic.List<FormOperation> GetFormOperations(FormMetadata meta)
        {
            Form form = meta == null ? null : meta.BusinessInfo.GetForm();
            return form == null ? new System.Collections.Generic.List<FormOperation>() : form.FormOperations.ToList();
        }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
