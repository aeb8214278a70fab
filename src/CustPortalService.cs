/*
 * Builds a CustPortalInfo for one buyer by counting that buyer's rows in the goods basket table
 * and in the favorite goods table. GetPersonalCustPortalInfo creates the result and passes it to
 * two private readers, and each reader fills in one count with a parameterised scalar query. Both
 * reads run inside a transaction scope opened with TransactionScopeOption.Suppress, so they are
 * not enlisted in any ambient transaction the caller has open.
 */
using System;
using System.Collections.Generic;
using System.Transactions;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity.CustPortal;
using Kingdee.BOS.Contracts;

namespace Kingdee.BOS.App.Core
{
    public class CustPortalService : ICustPortalService
    {
        /// <summary>
        /// 读取客户门户相关信息
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <param name="userId">用户内码</param>
        /// <returns>客户门户相关信息</returns>
        public CustPortalInfo GetPersonalCustPortalInfo(Context ctx, long userId)
        {
            // One instance is shared by both readers: the basket reader sets BasketGoodsCount and
            // the favorite reader sets FavoriteGoodsCount.
            CustPortalInfo custPortalInfo = new CustPortalInfo();

            // Suppress keeps the two count queries out of any surrounding transaction, so they
            // read independently of the caller's pending work.
            using (var scope = new KDTransactionScope(TransactionScopeOption.Suppress))
            {
                ReadBasketGoodsCount(ctx, userId, ref custPortalInfo);

                ReadFavoriteGoodsCount(ctx, userId, ref custPortalInfo);
            }

            return custPortalInfo;
        }

        /// <summary>
        /// 读取购物车商品总个数
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <param name="userId">用户内码</param>
        /// <param name="custPortalInfo">待赋值的客户门户相关信息</param>
        private void ReadBasketGoodsCount(Context ctx, long userId, ref CustPortalInfo custPortalInfo)
        {
            // count(1) yields a single row even when nothing matches, so a buyer with no basket
            // entries gets 0 rather than no result.
            var sql = @"select count(1) from T_CP_GOODSBASKET where FBUYERID=@FBuyerId ";
            var paras = new List<SqlParam>();
            // The user id is bound as a parameter instead of being concatenated into the SQL text.
            paras.Add(new SqlParam("@FBuyerId", System.Data.DbType.Int32, userId));
            custPortalInfo.BasketGoodsCount = DBUtils.ExecuteScalar<int>(ctx, sql, 0, paras.ToArray());
        }

        /// <summary>
        /// 读取收藏商品总个数
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <param name="userId">用户内码</param>
        /// <param name="custPortalInfo">待赋值的客户门户相关信息</param>
        private void ReadFavoriteGoodsCount(Context ctx, long userId, ref CustPortalInfo custPortalInfo)
        {
            // Same query shape as the basket count, applied to the favorites table; a buyer with
            // no favorites gets 0.
            var sql = @"select count(1) from T_CP_FAVORITEGOODS where FBUYERID=@FBuyerId ";
            var paras = new List<SqlParam>();
            paras.Add(new SqlParam("@FBuyerId", System.Data.DbType.Int32, userId));
            custPortalInfo.FavoriteGoodsCount = DBUtils.ExecuteScalar<int>(ctx, sql, 0, paras.ToArray());
        }
    }
}
