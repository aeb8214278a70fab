// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormElement.ObjectFuncInterfaces: the function interfaces a form implements (T_META_ObjectFuncInterface, one row a form, its items in T_META_OBJECTFUNCINTERFACEENTRY), read and saved by the ORM.
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Metadata.FormElement
{
    [DataEntityType(Alias = "T_META_OBJECTFUNCINTERFACE")]
    public class ObjectFuncInterfaces
    {
        // The form's id.
        [SimpleProperty(IsPrimaryKey = true, Alias = "FID")]
        public string Id { get; set; }

        [CollectionProperty(Alias = "T_META_OBJECTFUNCINTERFACEENTRY")]
        public List<ObjectFuncInterfaceItem> Items { get; set; } = new List<ObjectFuncInterfaceItem>();

        public bool Exists(FuncInterface funcInterface)
        {
            return funcInterface != null && this.Items.Any(i => i.FuncId == funcInterface.Id);
        }

        public void AddItem(FuncInterface funcInterface)
        {
            this.Items.Add(new ObjectFuncInterfaceItem { FuncId = funcInterface.Id, RefFuncInterface = funcInterface });
        }
    }
}
