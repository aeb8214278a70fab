/*
 * Reads and edits the current user's function groups, stored in T_BAS_FUNCTIONGROUP with their
 * names in T_BAS_FUNCTIONGROUP_L. The query methods select the user's groups ordered by FSEQ, join
 * the names for the user's locale, and turn each row into a TreeNode through TransToTreeNode.
 * Deleting and regrouping send SQL straight to the tables. The GetUserFuncGroupTrees overload
 * without an out parameter discards the default node that the other overload returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.Util;
using System.Data;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.Metadata;
using System.Text;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts.MainConsole;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.App.Core.MainConsole
{
	/// <summary>
	/// 用户常用功能分组的一些操作[服务实现]
	/// </summary>
	public class UserOftenFuncGroupService : IUserOftenFuncGroupService
	{
		/// <summary>
		/// 获取用户常用功能的 树状列表
		/// </summary>
		/// <param name="ctx"></param>
		/// <returns></returns>
		public List<TreeNode> GetUserFuncGroupTrees(Context ctx)
		{
			TreeNode defautNode;

			return this.GetUserFuncGroupTrees(ctx, out defautNode);
		}

		/// <summary>
		/// 删除一个分组
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="fid"></param>
		public void DeleOfenFuncGroup(Context ctx, Int32 fid)
		{
			// An id of zero or below does nothing; otherwise the group row and its localized name
			// rows are both removed.
			if (fid > 0)
			{
				string sql = string.Format("delete from {1} where fid = {0}", fid, "T_BAS_FUNCTIONGROUP");
				DBUtils.Execute(ctx, sql);

				sql = string.Format("delete from {1} where fid = {0}", fid, "T_BAS_FUNCTIONGROUP_L");
				DBUtils.Execute(ctx, sql);
			}
		}

		/// <summary>
		/// 获取默认分组
		/// </summary>
		public TreeNode GetUserFuncDefaultGroupNode(Context ctx)
		{
			TreeNode defautNode = null;

			// The LEFT join keeps groups that have no name in the user's locale; only
			// default-flagged groups created by the current user are selected.
			string sql2 = string.Format(
			@"SELECT A.FID, A.FSEQ, B.FNAME, A.FNUMBER,A.FISDEFAULT FROM T_BAS_FUNCTIONGROUP A 
                                LEFT join T_BAS_FUNCTIONGROUP_L B ON A.FID = B.FID and b.flocaleid={1} 
                                where A.FCREATORID={0} and A.FISDEFAULT='1' order by A.FSEQ ", ctx.UserId, ctx.UserLocale.LCID);

			var dynamicObjectCollection = DBUtils.ExecuteDynamicObject(ctx, sql2);

			if (dynamicObjectCollection != null)
			{
				// If several groups are flagged default, the one with the lowest FSEQ is returned;
				// if none is, the result is null.
				var firstObj = dynamicObjectCollection.FirstOrDefault();
				if (firstObj != null)
				{
					 defautNode = TransToTreeNode(firstObj);
				}
			}

			return defautNode;
		}

		/// <summary>
		/// 动态对象转换树
		/// </summary>
		/// <param name="dy"></param>
		/// <returns></returns>
		TreeNode TransToTreeNode(DynamicObject dy)
		{
			TreeNode node = new TreeNode();
			node.Number = ObjectUtils.GetString(dy["FNUMBER"]);
			node.text = node.Name = ObjectUtils.GetString(dy["FNAME"]);
			node.id = ObjectUtils.GetString(dy["FID"]);
			// A default group gets a localized marker appended to both text and Name, so its
			// displayed name differs from the stored FNAME.
			if (ObjectUtils.GetString(dy["FISDEFAULT"]) == "1")
			{
				node.text = node.Name = ObjectUtils.GetString(dy["FNAME"]) + ResManager.LoadKDString("(默认)", "0151515155404000023065", SubSystemType.ENT);
			}
			return node;
		}

		/// <summary>
		/// 返回用户的功能树列表
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="defatultnode"></param>
		/// <returns></returns>
		public List<TreeNode> GetUserFuncGroupTrees(Context ctx, out TreeNode defatultnode)
		{
			defatultnode = null;
			List<TreeNode> list = new List<TreeNode>();

			string sql2 = string.Format(
			@"SELECT A.FID, A.FSEQ, B.FNAME, A.FNUMBER,A.FISDEFAULT FROM T_BAS_FUNCTIONGROUP A 
                                LEFT join T_BAS_FUNCTIONGROUP_L B ON A.FID = B.FID and b.flocaleid={1} 
                                where A.FCREATORID={0} order by A.FSEQ ", ctx.UserId, ctx.UserLocale.LCID);

			var dynamicObjectCollection = DBUtils.ExecuteDynamicObject(ctx, sql2);

			if (dynamicObjectCollection != null)
			{
				foreach (DynamicObject dy in dynamicObjectCollection)
				{
					// The default node is built as a separate TreeNode from the one added to the
					// list. If several rows are flagged default, the last one in FSEQ order wins.
					TreeNode node = TransToTreeNode(dy);
					list.Add(node);

					//是否为默认组
					if (ObjectUtils.GetString(dy["FISDEFAULT"]) == "1")
						defatultnode = TransToTreeNode(dy);
				}
			}


			return list;
		}

		/// <summary>
		/// 批量更改组
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="Ids"></param>
		/// <param name="groupId"></param>
		public void BatchUpdateFunctionGroup(Context ctx, int[] Ids, int groupId)
		{
			string pids = "";
			// A null array returns early, and the Length check skips an empty one. Otherwise one
			// update moves every listed function to groupId; for example, Ids {3,7} with groupId 2
			// sets FFUNCTIONGROUP=2 where fid is in (3,7).
			if (ObjectUtils.IsNullOrEmpty(Ids))
			{
				return;
			}
			if (Ids.Length > 0)
			{
				pids = string.Join(",", Ids);

				string sql = string.Format("update {0} set FFUNCTIONGROUP={2} where fid in ({1})", "T_BAS_FUNCTION", pids, groupId);
				DBUtils.Execute(ctx, sql);
			}
		}

	}
}
