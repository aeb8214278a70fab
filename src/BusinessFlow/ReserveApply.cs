
/*
 * Holds a context and a reservation context, and Execute passes the reservation context to a new
 * ReserveOpationFactory and calls its CallReserveOpation; the Context property is stored but not
 * used by Execute.
 */
namespace Kingdee.BOS.App.Core.BusinessFlow
{
    /// <summary>
    /// 预留申请适配器
    /// </summary>
    internal class ReserveApply
    {
        /// <summary>
        /// 上下文
        /// </summary>
        public Context Context { get; private set; }

        /// <summary>
        /// 预留上下文
        /// </summary>
        public ReserveContext ReserveContext { get; private set; }

        /// <summary>
        /// 构建
        /// </summary>
        /// <param name="ctx">上下文</param>
        public ReserveApply(Context ctx, ReserveContext reserveContext)
        {
            this.Context = ctx;
            this.ReserveContext = reserveContext;
        }

        /// <summary>
        /// 执行
        /// </summary>
        public void Execute()
        {
            // A null reservation context makes Execute return without doing anything, so no
            // factory is built.
            if (this.ReserveContext == null)
            {
                return;
            }
            // A new factory is created on every Execute call from the current ReserveContext
            // value.
            ReserveOpationFactory factory = new ReserveOpationFactory(this.ReserveContext);
            factory.CallReserveOpation();
        }
    }
}
