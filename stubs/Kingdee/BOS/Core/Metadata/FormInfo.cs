// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormInfo: a form's name, package and model type.
namespace Kingdee.BOS.Core.Metadata
{
    public class FormInfo
    {
        public FormInfo(string formId, string formName, string packageId, int modelTypeId)
        {
            FormId = formId;
            FormName = formName;
            PackageId = packageId;
            ModelTypeId = modelTypeId;
        }

        public string FormId { get; private set; }

        public string FormName { get; private set; }

        public string PackageId { get; private set; }

        public int ModelTypeId { get; private set; }
    }
}
