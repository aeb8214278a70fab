/*
 * Build rule that updates existing records when their Id matches and creates new ones otherwise.
 * The records named by Ids are loaded once on first use and cached. A header call binds the
 * matched record to the model and keeps it in dyObject, so entry calls made after it search that
 * record's rows by Id. Each header must therefore be processed before its entries.
 */
using System;
using System.Linq;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.InputOutput.InputOutputRule
{
    public class ConvertBuildRole : AbstractBuildRole
    {
        public override DynamicObject GetDynamicObject(Entity entity, string Id)
        {
            DynamicObject actualObject = null;
            // Loaded lazily and kept for all later calls, so Ids must be set before the first
            // call.
            if (this.existObjects == null)
            {
                this.existObjects = this.GetExistObjects();
            }
            if (entity.ElementType == 34)//单据头
            {
                actualObject = existObjects.FirstOrDefault(p => StringUtils.EqualsIgnoreCase(p["Id"].ToString(), Id));
                // This is stored even when it is null, which tells later entry calls that this
                // header is new and every row must be added.
                this.dyObject = actualObject;
                if (actualObject == null)
                {
                    actualObject = this.CreatNewDataObject(entity);
                }
                else
                {
                    this.modelProxy.DataObject = actualObject;
                }
            }
            else if (entity.ElementType == 35 ||
                                entity.ElementType == 60502)//普通单据体、树形单据体 v6.1
            {
                if (this.dyObject == null)
                {
                    actualObject = this.NewEntryObj(entity);
                }
                else
                {
                    DynamicObjectCollection rules = this.modelProxy.GetEntityDataObject(entity);
                    actualObject = rules.Where(p => StringUtils.EqualsIgnoreCase(Convert.ToString(p["Id"]), Id)).FirstOrDefault();
                    if (actualObject == null)
                    {
                        actualObject = this.NewEntryObj(entity);
                    }
                    else
                    {
                        // For example, entry rows with Ids 7, 9 and 12 and Id "12" give index 2,
                        // which becomes the entry's current row so that later writes go to it.
                        int currentrow = this.modelProxy.GetEntityDataObject(entity).IndexOf(actualObject);
                        this.modelProxy.SetEntryCurrentRowIndex(entity.Key, currentrow);
                    }
                }
            }
            else if (entity.ElementType == 38)//基础资料分录
            {
                if (this.dyObject == null)
                {
                    DynamicObjectCollection coll = this.modelProxy.GetEntityDataObject(entity);
                    actualObject = coll[0];
                }
                else
                {
                    // For a matched header, the first base data entry row comes from the loaded
                    // record's own collection rather than from the model.
                    DynamicObjectCollection coll = this.dyObject[entity.EntryName] as DynamicObjectCollection;
                    actualObject = coll[0];
                }
            }

            return actualObject;
        }

        private DynamicObject[] GetExistObjects()
        {
            IViewService viewService = ServiceHelper.GetService<IViewService>();
            return viewService.Load(this.ctx, this.Ids, this.Info.GetDynamicObjectType());
        }


    }
}
