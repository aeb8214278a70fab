using Kingdee.BOS.Util;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 重新修改单据的服务, Kingdee.BOS.Contracts.IModifiedService实现
    /// </summary>
    /// <remarks></remarks>
    public class ModifyService : OperationService, IModifiedService
    {
    }
}
