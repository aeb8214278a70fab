// Stand-in for the platform's Kingdee.BOS.Core.BosCheck.AbstractMetadataBosCheck: the base of a metadata check; gathers its findings and log, and names elements for messages.
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;

namespace Kingdee.BOS.Core.BosCheck
{
    public abstract class AbstractMetadataBosCheck
    {
        public BosCheckInfo CheckItem { get; set; }

        public CheckTaskContext CheckContext { get; private set; }

        public List<FormMetadata> CheckedObjects { get; set; } = new List<FormMetadata>();

        public List<BosCheckResult> CheckResults { get; private set; } = new List<BosCheckResult>();

        public List<BosCheckResult> ToBeRepairedCheckResults { get; set; } = new List<BosCheckResult>();

        // Null until something is logged.
        public string ErrorLog { get; private set; }

        public void SetContext(CheckTaskContext context)
        {
            this.CheckContext = context;
        }

        public bool IsCancellationRequested()
        {
            return this.CheckContext != null && this.CheckContext.IsCancellationRequested();
        }

        public virtual void Check()
        {
        }

        public virtual void Repair()
        {
        }

        public void AddCheckResult(BosCheckResult result)
        {
            if (result != null)
            {
                this.CheckResults.Add(result);
            }
        }

        public void AddCheckResult(IEnumerable<BosCheckResult> results)
        {
            if (results != null)
            {
                this.CheckResults.AddRange(results.Where(r => r != null));
            }
        }

        public void AddLog(string message)
        {
            this.ErrorLog = (this.ErrorLog ?? string.Empty) + message + Environment.NewLine;
        }

        public void AddLog(Exception ex)
        {
            this.AddLog(string.Format("[{0}] {1}", this.CheckItem == null ? this.GetType().Name : this.CheckItem.Id, ex));
        }

        public string GetDisplayName(IEnumerable<string> keys)
        {
            return string.Join(", ", keys ?? Enumerable.Empty<string>());
        }

        public string GetFieldDisplayName(Field field)
        {
            return DisplayName(field);
        }

        public string GetFieldDisplayName(IEnumerable<Field> fields)
        {
            return string.Join(", ", (fields ?? Enumerable.Empty<Field>()).Select(DisplayName));
        }

        public string GetEntityDisplayName(Entity entity)
        {
            return DisplayName(entity);
        }

        public string GetEntityDisplayName(IEnumerable<Entity> entities)
        {
            return string.Join(", ", (entities ?? Enumerable.Empty<Entity>()).Select(DisplayName));
        }

        public string GetAppearanceDisplayName(Appearance appearance)
        {
            if (appearance == null)
            {
                return string.Empty;
            }
            string caption = appearance.Caption == null ? null : appearance.Caption.ToString();
            return string.IsNullOrEmpty(caption) ? DisplayName(appearance) : string.Format("{0}({1})", caption, appearance.Key);
        }

        // A bar item (menu or toolbar button) by its caption.
        public string GetAppearanceDisplayName(Kingdee.BOS.Core.Metadata.BarElement.BarItem barItem)
        {
            if (barItem == null)
            {
                return string.Empty;
            }
            string caption = barItem.Caption == null ? null : barItem.Caption.ToString();
            return string.IsNullOrEmpty(caption) ? DisplayName(barItem) : string.Format("{0}({1})", caption, barItem.Key);
        }

        public string GetAppearanceDisplayName(IEnumerable<Appearance> appearances)
        {
            return string.Join(", ", (appearances ?? Enumerable.Empty<Appearance>()).Select(a => this.GetAppearanceDisplayName(a)));
        }

        public string GetFormOperationDisplayName(FormOperation operation)
        {
            if (operation == null)
            {
                return string.Empty;
            }
            string name = operation.OperationName == null ? null : operation.OperationName.ToString();
            return string.Format("{0}({1})", string.IsNullOrEmpty(name) ? operation.Operation : name, operation.Operation ?? operation.Key);
        }

        public string GetFormBusinessServiceDisplayName(FormBusinessService service)
        {
            if (service == null)
            {
                return string.Empty;
            }
            string name = service.Description == null ? null : service.Description.ToString();
            return string.Format("{0}({1})", string.IsNullOrEmpty(name) ? service.ClassName : name, service.ActionId);
        }

        private static string DisplayName(AbstractElement element)
        {
            if (element == null)
            {
                return string.Empty;
            }
            string name = element.Name == null ? null : element.Name.ToString();
            return string.IsNullOrEmpty(name) ? element.Key : string.Format("{0}({1})", name, element.Key);
        }
    }
}
