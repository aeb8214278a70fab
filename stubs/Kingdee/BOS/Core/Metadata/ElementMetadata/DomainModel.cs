// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ElementMetadata.DomainModel: a metadata model type (bill, base data, report ...): its classes, sub models and element types.
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Serialization;

namespace Kingdee.BOS.Core.Metadata.ElementMetadata
{
    public class DomainModel
    {
        private readonly List<ElementType> _elementTypes = new List<ElementType>();

        // The cache key of one form's metadata in one model type.
        public static string GetModelTypeCacheKey(string formId, int modelTypeId)
        {
            return string.Format("{0}_{1}", formId, modelTypeId).ToUpperInvariant();
        }

        public int Id { get; set; }

        public LocaleValue Name { get; set; } = new LocaleValue();

        public string ModelClass { get; set; }

        public string ViewClass { get; set; }

        public string Controller { get; set; }

        public string ModelEventProxy { get; set; }

        public string ViewEventProxy { get; set; }

        public string DesignerClass { get; set; }

        // The class of the metadata service plug-in of the model.
        public string MetadataServiceClass { get; set; }

        public string ImgKey { get; set; }

        public List<DomainModelSub> DomainModelSubs { get; } = new List<DomainModelSub>();

        // The kinds of form validation, shared by all models once read.
        public static List<FormValidationType> FormValidationTypes { get; set; }

        public List<FormValidationType> FormValidationTypeList { get; set; } = new List<FormValidationType>();

        public List<ElementGroup> Groups { get; } = new List<ElementGroup>();

        public List<Kingdee.BOS.Core.Metadata.MetaCheck.IMetaCheckRule> MetaCheckRules { get; } = new List<Kingdee.BOS.Core.Metadata.MetaCheck.IMetaCheckRule>();

        public void AddGroup(ElementGroup group)
        {
            this.Groups.RemoveAll(g => g.Id == group.Id);
            this.Groups.Add(group);
        }

        public List<ElementType> ElementTypes
        {
            get { return this._elementTypes; }
        }

        public void AddElementType(ElementType elementType)
        {
            this._elementTypes.RemoveAll(t => t.Id == elementType.Id);
            this._elementTypes.Add(elementType);
        }

        public ElementType GetElementType(int id)
        {
            return this._elementTypes.FirstOrDefault(t => t.Id == id);
        }

        public DcxmlBinder GetFullLocaleValueDcxmlBinder()
        {
            return new DomainModleDcxmlBinder(this) { FullLocaleValue = true };
        }
    }
}
