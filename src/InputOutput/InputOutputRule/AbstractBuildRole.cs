/*
 * Base for rules that hand back the data object a build step should fill for a given entity and
 * row Id, all through one dynamic form model proxy. SetContext must run first, because it creates
 * the proxy from ctx and Info and every other helper uses it. BeginInit and EndInit bracket a
 * batch of such calls on the model. Subclasses decide, by entity element type, whether to create
 * new header data, add an entry row or reuse existing rows.
 */
using System.Collections.Generic;
using Kingdee.BOS.App.Core.DefaultValueService;
using Kingdee.BOS.App.Core.PlugInProxy;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.Core.InputOutput.InputOutputRule
{
    public abstract class AbstractBuildRole
    {
        protected DynamicObject dyObject;
        protected DynamicFormModelProxy modelProxy;
        protected DynamicObject[] existObjects;
        protected Dictionary<Entity,DynamicObject> TemplateObjDic;

        public Context ctx { get; set; }
        public BusinessInfo Info { get; set; }
        public virtual string[] Ids { get; set; }
        public abstract DynamicObject GetDynamicObject(Entity entity, string Id);

       


        public void SetContext()
        {
            this.modelProxy = DynamicFormModelHelper.CreateModelProxy(this.ctx, this.Info, new DefaultValueCalculator());
            this.TemplateObjDic = new Dictionary<Entity, DynamicObject>();
        }

        /// <summary>
        /// Adds a row to the entity's entry on the model. It then returns the data object at the
        /// entry's current row index, read right after the add.
        /// </summary>
        protected DynamicObject NewEntryObj(Entity entity)
        {
            DynamicObject entryObj = null;
            this.modelProxy.CreateNewEntryRow(entity);
            int row = this.modelProxy.GetEntryCurrentRowIndex(entity.Key);
            entryObj = this.modelProxy.GetEntityDataObject(entity, row);
            return entryObj;
        }

        protected DynamicObject CreatNewDataObject(Entity entity)
        {
            DynamicObject dyObject = null;
            this.modelProxy.CreateNewData();
            this.modelProxy.ClearNoDataRow();
            dyObject = this.modelProxy.DataObject;
            return dyObject;
        }

        public void BeginInit()
        {
            this.modelProxy.BeginIniti();
        }

        public void EndInit()
        {
            // Rows left without data are removed before initialization ends, as CreatNewDataObject
            // also does after creating data.
            this.modelProxy.ClearNoDataRow();
            this.modelProxy.EndIniti();
        }
    }
}
