/*
 * Build rule that always starts fresh data: each header call creates new model data, each entry
 * call adds a new row, and a base data entry reuses its first row; the Id argument is never
 * consulted.
 */
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.Core.InputOutput.InputOutputRule
{
    public class AddOneBuildRole : AbstractBuildRole
    {
        public override DynamicObject GetDynamicObject(Entity entity, string Id)
        {
            DynamicObject actualObject = null;
            if (entity.ElementType == 34)//单据头
            {
                actualObject = this.CreatNewDataObject(entity);
            }
            else if (entity.ElementType == 35 ||
                entity.ElementType == 60502)//普通单据体、树形单据体
            {
                actualObject = this.NewEntryObj(entity);
            }
            else if (entity.ElementType == 38)//基础资料分录
            {
                DynamicObjectCollection coll = this.modelProxy.GetEntityDataObject(entity);
                actualObject = coll[0];
            }
            // Any other element type yields null.
            return actualObject;
        }
    }
}
