/*
 * Lookup settings for resolving one base data object by code: which object and fields to use,
 * optional filtering by organization, and a table from code to object.
 */
using System.Collections.Generic;

using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Orm.DataEntity;
namespace Kingdee.BOS.App.Core.InputOutput
{
	internal  class NumberAndIDMap
	{
        // 对象名
		public string TableName
		{
			get;
			set;
		}
        // 是否根据组织控制
		public bool IsOrgControl
		{
			get;
			set;
		}
		public string OrgFieldKey
		{
			get;
			set;
		}
		public long? OrgId
		{
			get;
			set;
		}
		public DynamicObjectType baseObjtType
		{
			get;
			set;
		}
		public string NumberFieldKey
		{
			get;
			set;
		}
		public BaseDataFieldRefProperty NumberProperty
		{
			get;
			set;
		}
        // [主数据][ 在物料中：存放的是物料内码——资产类型String类型]
		public string ItemTypeValue
		{
			get;
			set;
		}
        // 编码和ID对照表
		public Dictionary<string, DynamicObject> NumberAndKeyRelation
		{
			get;
			set;
		}
		public string IDFieldKey
		{
			get;
			set;
		}
        // 构造函数
		public NumberAndIDMap()
		{
			// Created here so callers can add entries at once. String keys use the default
			// comparer, so codes that differ only in case are separate keys.
			this.NumberAndKeyRelation = new Dictionary<string, DynamicObject>();
		}
	}
}
