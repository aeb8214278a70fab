/*
 * Keeps the context passed at construction in a public, settable property that derived repository
 * classes read.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

using Context = Kingdee.BOS.Context;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 数据库访问基类
    /// </summary>
    public abstract class AbstractRepository
    {
        /// <summary>
        /// The constructor stores its argument here without a null check, and any caller may
        /// replace it later.
        /// </summary>
        public  Context Context{get;set;}

        public AbstractRepository(Context ctx)
        {
            this.Context = ctx;
        }
    }
}
