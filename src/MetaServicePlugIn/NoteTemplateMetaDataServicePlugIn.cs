/*
 * Stops a print template from being saved when its name, in any language in use, matches another
 * template of the same base object. BeforeSave runs CheckTemplateName, which queries the object
 * type table and its localized name table for such matches and skips the template's own row. On
 * any match it cancels the save and adds one error row listing each clash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.ServicePlugIn.Args;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm.Metadata;
using Kingdee.BOS.Core.Metadata.ElementMetadata;
using Kingdee.BOS.Core.NotePrint;

namespace Kingdee.BOS.App.Core.MetaServicePlugIn
{
	/// <summary>
	/// 打印模板设计对象服务插件
	/// </summary>
	public class NoteTemplateMetaDataServicePlugIn : Kingdee.BOS.Core.Metadata.ServicePlugIn.AbstractMetadtaServicePlugIn
	{
		public NoteTemplateMetaDataServicePlugIn(Context ctx, DomainModel domainModel)
			: base(ctx, domainModel)
		{
		}

		/// <summary>
		/// 保存之前进行处理
		/// </summary>
		/// <param name="eventArgs"></param>
		public override void BeforeSave(BeforeSaveMetadataArgs eventArgs)
		{
			// 检查套打模板名称是否有重复
			this.CheckTemplateName(eventArgs);
		}

		/// <summary>
		/// 检查套打模板名称是否有重复
		/// </summary>
		/// <param name="eventArgs"></param>
		void CheckTemplateName(BeforeSaveMetadataArgs eventArgs)
		{
			// Nothing is checked when the metadata is not print-template metadata, has no name, or
			// no language list is available.
			NotePrintMetadata notePrintMetadata = this.Metadata as NotePrintMetadata;
			if (notePrintMetadata == null || notePrintMetadata.Name == null)
			{
				return;
			}
			if (this.Context == null || this.Context.UseLanguageIds == null)
			{
				return;
			}
			// A template without an OldId is new, so every match belongs to another template;
			// otherwise rows carrying its own OldId are ignored.
			bool isNewObject = string.IsNullOrWhiteSpace(notePrintMetadata.OldId);
			string baseObjectId = notePrintMetadata.BaseObjectId;
			List<SqlParam> sqlParamList = new List<SqlParam>(); // sql参数列表
			StringBuilder sbSql = new StringBuilder(@" SELECT OBJL.FID,OBJL.FLOCALEID,OBJL.FNAME FROM T_META_OBJECTTYPE OBJ
 LEFT JOIN T_META_OBJECTTYPE_L OBJL ON OBJ.FID = OBJL.FID WHERE ");
			// Only rows with model type 600 and the same base object ID as this template are
			// candidates.
			sbSql.Append(" OBJ.FMODELTYPEID = 600 AND OBJ.FBASEOBJECTID = @FBASEOBJECTID ");
			sqlParamList.Add(new SqlParam("@FBASEOBJECTID", KDDbType.AnsiString, baseObjectId));
			StringBuilder sbCharFilters = new StringBuilder(); // 各种语言的过滤字符串
			// Each language adds one '(locale AND name)' pair, and the pairs are ORed together.
			// For example, languages 2052 and 1033 give @FLOCALEID2052, @FNAME2052, @FLOCALEID1033
			// and @FNAME1033, with the locale in the name keeping the parameters distinct.
			foreach (var localId in this.Context.UseLanguageIds)
			{
				if (sbCharFilters.Length > 0)
				{
					sbCharFilters.Append(" OR ");
				}
				// 参数
				string localIdParam = string.Format("@FLOCALEID{0}", localId);
				string nameParam = string.Format("@FNAME{0}", localId);
				// 过滤参数
				sbCharFilters.AppendFormat("(OBJL.FLOCALEID = {0} AND OBJL.FNAME = {1})", localIdParam, nameParam);
				sqlParamList.Add(new SqlParam(localIdParam, KDDbType.Int32, localId));
				sqlParamList.Add(new SqlParam(nameParam, KDDbType.AnsiString, notePrintMetadata.Name[localId]));
			}
			StringBuilder sbErrMsg = new StringBuilder();
			string sql = string.Format("{0} AND ({1})", sbSql, sbCharFilters); // 完整的查询语句
			using (var reader = DBUtils.ExecuteReader(this.Context, sql, sqlParamList))
			{
				while (reader.Read())
				{
					// 是否是当前模板
					string id = DBReaderUtils.GetValue<string>(reader, "FID");
					// The ID comparison ignores case, so the template's own row is never counted
					// as a duplicate when it is being edited.
					if (isNewObject || !StringUtils.EqualsIgnoreCase(id, notePrintMetadata.OldId))
					{
						int localId = DBReaderUtils.GetValue<int>(reader, "FLOCALEID");
						string templateName = DBReaderUtils.GetValue<string>(reader, "FNAME");
						// The message shows the clashing template's name, ID and locale, plus this
						// template's own name in that locale.
						sbErrMsg.AppendLine(string.Format(ResManager.LoadKDString("当前套打模板名称[{3}]与套打模板[{0}]({1})名称重复({2})", "00215132030035141", SubSystemType.FORM), templateName, id, localId, notePrintMetadata.Name[localId]));
					}
				}
			}
			// 检查结果
			if (sbErrMsg.Length > 0)
			{
				// 取消保存
				eventArgs.Cancel = true;
				//提示错误信息
				PropertyCheckResultRow checkResultRow = new PropertyCheckResultRow(PropertyCheckResultRow.CheckResultType.ERROR, sbErrMsg.ToString());
				// The check result and its error list are created on demand, so rows added by
				// other checks are kept.
				if (eventArgs.CheckResultes == null)
				{
					eventArgs.CheckResultes = new PropertyCheckResult();
				}
				if (eventArgs.CheckResultes.ErrorRows == null)
				{
					eventArgs.CheckResultes.ErrorRows = new List<PropertyCheckResultRow>();
				}
				eventArgs.CheckResultes.ErrorRows.Add(checkResultRow);
			}
		}
	}
}
