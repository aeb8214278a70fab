// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ServicePlugIn.AbstractMetadtaServicePlugIn: the server plug-in of a metadata model type, called when its metadata is read, saved or deleted.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.ElementMetadata;
using Kingdee.BOS.Core.Metadata.ServicePlugIn.Args;
using Kingdee.BOS.Serialization;

namespace Kingdee.BOS.Core.Metadata.ServicePlugIn
{
    public abstract class AbstractMetadtaServicePlugIn
    {
        protected AbstractMetadtaServicePlugIn(Context ctx, DomainModel domainModel)
        {
            this.Context = ctx;
            this.DomainModel = domainModel;
        }

        public Context Context { get; private set; }

        public DomainModel DomainModel { get; private set; }

        // The metadata being read or saved.
        public AbstractBusinessMetadata Metadata { get; set; }

        // Sets each plug-in's description from the Description attribute of its class (those whose class cannot be loaded keep theirs).
        protected void ReloadPlugInDescription(Context ctx, List<PlugIn> plugIns)
        {
            foreach (PlugIn plugIn in plugIns)
            {
                Type type = plugIn == null ? null : TypesContainer.GetOrRegister(plugIn.ClassName);
                if (type == null)
                {
                    continue;
                }
                object[] attributes = type.GetCustomAttributes(typeof(DescriptionAttribute), true);
                if (attributes.Length > 0)
                {
                    plugIn.Description = ((DescriptionAttribute)attributes[0]).Description;
                }
            }
        }

        // Null: the caller uses the model type's binder.
        public virtual DcxmlBinder CreateDcxmlBinder()
        {
            return null;
        }

        public virtual DcxmlBinder CreateFullLocaleValueDcxmlBinder()
        {
            return null;
        }

        // Writes the metadata as XML with the plug-in's binder.
        public virtual void OnSerializing(SerializingArgs e)
        {
            if (this.Metadata != null)
            {
                e.Xml = new DcxmlSerializer(this.CreateDcxmlBinder() ?? new DomainModleDcxmlBinder(this.DomainModel)).SerializeToString(this.Metadata);
            }
        }

        public virtual void OnDeserialization(DeserializationArgs e)
        {
            if (!string.IsNullOrEmpty(e.Xml))
            {
                e.Metadata = new DcxmlSerializer(this.CreateDcxmlBinder() ?? new DomainModleDcxmlBinder(this.DomainModel)).DeserializeFromString(e.Xml) as AbstractBusinessMetadata;
            }
        }

        public virtual void OnGetTableName(GetTableNameArgs e)
        {
        }

        public virtual void OnGetMetadataResource(GetMetadataResourceArgs e)
        {
        }

        public virtual void OnLoadMetadataResource(OnLoadMetadataResourceArgs e)
        {
        }

        public virtual void AfterRead(AfterReadArgs e)
        {
        }

        public virtual void OnLoadEmbedRefObject(AfterReadArgs e)
        {
        }

        public virtual void BeforeSave(BeforeSaveMetadataArgs e)
        {
        }

        public virtual void AfterSave(EventArgs e)
        {
        }

        public virtual void AfterSaveTransaction(EventArgs e)
        {
        }

        public virtual void AfterDelete(EventArgs e)
        {
        }
    }
}
