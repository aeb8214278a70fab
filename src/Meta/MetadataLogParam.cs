using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.Meta
{
	/// <summary>
	/// 元数据建模日志参数
	/// </summary>
	public class MetadataLogParam
	{
		/// <summary>
		/// The dictionaries and EditType start non-null, so callers can add language XML without
		/// checking.
		/// </summary>
		public MetadataLogParam()
		{
			this.SourceLangXmls = new Dictionary<int, string>();
			this.VersionLangXmls = new Dictionary<int, string>();
			this.EditType = string.Empty;
		}

		/// <summary>
		/// 元数据ID
		/// </summary>
		public string ObjectId { get; set; }
		/// <summary>
		/// 元数据类型
		/// </summary>
		public int MetadataType { get; set; }
		/// <summary>
		/// 源版本XML
		/// </summary>
		public string SourceXml { get; set; }
		/// <summary>
		/// 新版本XML
		/// </summary>
		public string VersionXml { get; set; }
		/// <summary>
		/// 基础版IDE只存储本次修改项，新增fullVersionXml用于重建版保存全量
		/// </summary>
		public string FullVersionXml { get; set; }
		/// <summary>
		/// 源语言版本XML
		/// </summary>
		public Dictionary<int, string> SourceLangXmls{ get; set; }
		/// <summary>
		/// 新语言版本XML
		/// </summary>
		public Dictionary<int, string> VersionLangXmls { get; set; }
		/// <summary>
		/// 备注
		/// </summary>
		public string Remark { get; set; }
		/// <summary>
		/// 元数据编辑类型
		/// </summary>
		public string EditType { get; set; }
	}

}
