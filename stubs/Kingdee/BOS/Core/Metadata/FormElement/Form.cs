// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormElement.Form: the form element of a metadata (id, name, key columns, organisation fields, operations).
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.StateTracker;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.Metadata.FormElement
{
    public class Form : FormElementBase
    {
        // Whether a save inserts the form's new bills in bulk (BulkInsertType).
        public int IsBulkInsert { get; set; }

        public Form()
        {
        }

        // The form's services: a fresh form model, the library's model class (DynamicFormModelProxy), found by name as the server loads it.
        public DynamicForm.IResourceServiceProvider GetFormServiceProvider(bool isMobile = false)
        {
            DynamicForm.FormServiceProvider provider = new DynamicForm.FormServiceProvider();
            Type modelType = Type.GetType("Kingdee.BOS.App.Core.PlugInProxy.DynamicFormModelProxy, Kingdee.BOS.App.Core");
            if (modelType != null)
            {
                provider.Add(typeof(DynamicForm.IDynamicFormModelService), Activator.CreateInstance(modelType));
            }
            return provider;
        }

        // The form's enabled list plug-ins, in their order, created from their class names.
        public List<DynamicForm.PlugIn.AbstractDynamicFormPlugIn> CreateFormPlugIns()
        {
            return FormOperation.CreatePlugIns<DynamicForm.PlugIn.AbstractDynamicFormPlugIn>(this.FormPlugins);
        }

        public List<object> CreateListPlugIns()
        {
            return FormOperation.CreatePlugIns<object>(this.ListPlugins);
        }

        public Form(string key)
        {
            this.Id = key;
            this.Key = key;
        }

        public string PkFieldName { get; set; }

        public EnumPkFieldType PkFieldType { get; set; } = EnumPkFieldType.Int64;

        public string NumberFieldKey { get; set; }

        public string NameFieldKey { get; set; }

        public string DocumentStatusFieldKey { get; set; }

        public string UseOrgFieldKey { get; set; }

        public string CreateOrgFieldKey { get; set; }

        public string MasterPKFieldName { get; set; }

        public string FormIdFieldName { get; set; }

        public string SubsysId { get; set; }

        public string ParameterObjectId { get; set; }

        public string AllocateTableName { get; set; }

        public int SupportPermissionControl { get; set; }

        public int IsCanIssue { get; set; }

        public bool UseTreeModel { get; set; }

        public int BaseDataSeqType { get; set; }

        public bool IsBaseDataTypeControl { get; set; }

        public int StrategyType { get; set; }

        public int ModeTypeSubId { get; set; }

        public string InheritId { get; set; }

        public string Note { get; set; }

        public string FilterObject { get; set; }

        public string ListObject { get; set; }

        public string DataRuleObject { get; set; }

        public string ListSortField { get; set; }

        public List<FormatCondition> ListFormatConditions { get; set; } = new List<FormatCondition>();

        public string BillTypePara { get; set; }

        public string FormServiceName { get; set; }

        public int IsNotUseFormIdForFilter { get; set; }

        public bool DataMonitorEnabled { get; set; }

        public string ModelClass { get; set; }

        public string ModelEventProxy { get; set; }

        public string ViewClass { get; set; }

        public string ViewEventProxy { get; set; }

        public string Controller { get; set; }

        public string PermissionObjectId { get; set; }

        public string ListQueryFilter { get; set; }

        public string ListFixedFilter { get; set; }

        public List<FormBusinessService> ListDbClickActions { get; set; } = new List<FormBusinessService>();

        public Entity MultiApprovalEntity { get; set; }

        public EntityAppearance MultiApprovalEntityAppearance { get; set; }

        public Entity VchEntity { get; set; }

        public EntityAppearance VchEntityAppearance { get; set; }

        // Marked as the ORM marks it, so that a comparison of an extension with its base sees its plug-ins.
        [Kingdee.BOS.Orm.DataEntity.CollectionProperty]
        public List<PlugIn> FormPlugins { get; set; } = new List<PlugIn>();

        public List<PlugIn> ListPlugins { get; set; } = new List<PlugIn>();

        public List<PlugIn> WebFormBuilderPlugins { get; set; } = new List<PlugIn>();

        public List<PlugIn> MetadataCheckPlugIns { get; set; } = new List<PlugIn>();

        // The form's enabled metadata check plug-ins, in their order, created from their class names.
        public List<Kingdee.BOS.Core.BosCheck.AbstractMetadataBosCheckPlugIn> CreateMetadataCheckPlugIns()
        {
            return FormOperation.CreatePlugIns<Kingdee.BOS.Core.BosCheck.AbstractMetadataBosCheckPlugIn>(this.MetadataCheckPlugIns);
        }

        public PermissionConfig PermissionConfig { get; set; } = new PermissionConfig();

        // The function interfaces the form implements; null until read.
        public ObjectFuncInterfaces FuncInterfaces { get; set; }

        // What turns the attachment menu on and off; null when nothing does.
        public AttachmentMenuControlInfo AttachmentMenuControlInfo { get; set; }

        public List<PlugIn> DataRuleServicePlugins { get; set; } = new List<PlugIn>();

        public List<FormOperation> FormOperations { get; set; } = new List<FormOperation>();

        public LinkTableSet LinkSet { get; set; } = new LinkTableSet();

        public List<FormGroup> FormGroups { get; set; } = new List<FormGroup>();

        public List<BillTrackerElement> BillTrackers { get; set; } = new List<BillTrackerElement>();

        public DynamicProperty MasterIdDynamicProperty { get; set; }

        public DynamicProperty FormIdDynamicProperty { get; set; }

        public FormGroup GetFormGroup(string groupId)
        {
            return this.FormGroups.FirstOrDefault(g => string.Equals(g.Id, groupId, StringComparison.OrdinalIgnoreCase) || string.Equals(g.Key, groupId, StringComparison.OrdinalIgnoreCase));
        }

        public Type GetPkFieldType()
        {
            switch (this.PkFieldType)
            {
                case EnumPkFieldType.Int32:
                    return typeof(int);
                case EnumPkFieldType.Int64:
                    return typeof(long);
                default:
                    return typeof(string);
            }
        }

        // The column type of the primary key in the form's tables.
        public string GetPkFieldDbType()
        {
            switch (this.PkFieldType)
            {
                case EnumPkFieldType.Int32:
                    return "INT";
                case EnumPkFieldType.Int64:
                    return "BIGINT";
                default:
                    return "VARCHAR(36)";
            }
        }

        public FormOperation GetOperation(string operation)
        {
            return this.FormOperations.FirstOrDefault(o => string.Equals(o.Operation, operation, StringComparison.OrdinalIgnoreCase));
        }
    }
}
