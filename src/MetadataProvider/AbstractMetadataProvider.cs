/*
 * Base for metadata providers that serve forms whose Id carries a provider key after '@'.
 * GetFormMetadata loads the base form's metadata and works on the object returned by
 * ObjectUtils.CreateCopy. It gives that object the requested Id and version, pairs it with its
 * domain model, and passes both to DynaAssemblyFormMeta, which by default returns the metadata
 * unchanged. CreateField, CreateKey and GetUniqueFKey let that hook add fields whose keys are not
 * yet used. The log and filter-scheme object type ids map provider Ids back to the base form Id.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.ElementMetadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Util;
using System;

namespace Kingdee.BOS.App.Core.MetadataProvider
{
	//
	// 摘要:
	//     元数据提供者的抽象 
	//     这个是元数据提供者的抽取公共点
	public abstract class AbstractMetadataProvider : IMetadataProvider
	{
		//
		// 摘要:
		//     取得表单的元数据版本 
		//     默认实现，返回空字符串,生成动态表单程序集的时候会使用
		//
		// 参数:
		//   fromId:
		//     表单标识
		//
		// 返回结果:
		//     元数据版本
		public virtual string GetFormMetaDataVerion(Context ctx, string fromId)
		{
			// This empty default ends up in FormMetadata.Version for every form that
			// GetFormMetadata builds, unless a subclass overrides it.
			return string.Empty;
		}

		//
		// 摘要:
		//     取得表单元数据 
		//     这个方法是用于获取缓存以后的表单元数据，获取的是克隆的拷贝，怕修改缓存
		//
		// 参数:
		//   ctx:
		//     上下文环境类
		//
		//   id:
		//     表单显示的Id ，比如常规的，常规基础资料@xxxx,这样的Id ，可能包括提供者的标识
		//
		//   bGetBaseObject:
		//     是返回基础对象还是复制对象
		//
		// 返回结果:
		//     元数据
		public virtual AbstractBusinessMetadata GetFormMetadata(Context ctx, string id, bool bGetBaseObject = false)
		{
			FormMetadata formMetadata = null;
			// For "BD_X@P1" the factory helper returns "BD_X"; an Id without '@' yields an empty
			// string.
			string baseFormId = GetBaseFormId(ctx, id);
			MetaDataService metaDataService = new MetaDataService();
			FormMetadata formMetadata2 = metaDataService.Load(ctx, baseFormId, true) as FormMetadata;
			formMetadata = (FormMetadata)ObjectUtils.CreateCopy(formMetadata2);
			// BaseObjectId keeps the base form Id, while the metadata and its form element both
			// take the full requested Id.
			formMetadata.BaseObjectId = baseFormId;
			formMetadata.Id = id;
			formMetadata.BusinessInfo.GetForm().Id = id;
			formMetadata.DevType = Enu_DevType.DynCs;
			formMetadata.Version = GetFormMetaDataVerion(ctx, id);
			// The domain model is read by the copy's ModelTypeId and handed, with the metadata, to
			// the virtual hook, whose return value becomes this method's result.
			DomainModel domainModel = new DomainModelReader(ctx).GetDomainModel(formMetadata.ModelTypeId);
			DomainAsm dm = new DomainAsm
			{
				Fm = formMetadata,
				Dm = domainModel
			};
			return DynaAssemblyFormMeta(ctx, dm, id);
		}

		//
		// 摘要:
		//     获取原始的表单Id
		//
		// 参数:
		//   ctx:
		//     上下文环境类
		//
		//   id:
		//     表单显示的Id ，比如常规的，常规基础资料@xxxx,这样的Id ，可能包括提供者的标识
		//
		// 返回结果:
		//     原始的直接Id
		public virtual string GetBaseFormId(Context ctx, string id)
		{
			return MetadataProviderFactory.GetFromIdById(id);
		}

		//
		// 摘要:
		//     处理继续在基础表单上继续进行动态程序集的修改
		//
		// 返回结果:
		//     修改后的元数据
		public virtual FormMetadata DynaAssemblyFormMeta(Context ctx, DomainAsm da, string sourceId)
		{
			return da.Fm;
		}

		//
		// 摘要:
		//     创建字段
		public virtual ElementAsm CreateField(FormMetadata fm, string key, ElementType elementType, string ContainerName, string entityKey, bool withAppeance)
		{
			Field field = (Field)elementType.CreateElement(key);
			field.EntityKey = entityKey;
			FieldAppearance fieldAppearance = null;
			// The appearance is created only when requested; without it the field goes into
			// business info alone and ElementAsm.Ap is null.
			if (withAppeance)
			{
				fieldAppearance = (FieldAppearance)elementType.CreateAppearance(key);
				fieldAppearance.EntityKey = entityKey;
				fieldAppearance.Field = field;
			}
			// The key doubles as both field name and property name.
			field.FieldName = key;
			field.PropertyName = key;
			if (fieldAppearance != null)
			{
				fieldAppearance.IsInheritElement = false;
				fm.GetLayoutInfo().Add(fieldAppearance);
			}
			if (field != null)
			{
				field.IsInheritElement = false;
				fm.BusinessInfo.Add(field);
			}
			ElementAsm result = new ElementAsm
			{
				El = (Field)field,
				Ap = fieldAppearance
			};
			return result;
		}

		//
		// 摘要:
		//     更新表单元数据的表
		public virtual void UpdateFormMetadataTable(Context ctx, FormMetadata fm)
		{
			AlertTableUtil.UpdateFormMetadataTable(ctx, fm);
		}

		//
		// 摘要:
		//     创建一个key
		protected string CreateKey(FormMetadata fm, ElementType elementType)
		{
			// The candidate is "F" plus the type's ImgKey unless the key property has a non-blank
			// default value; for ImgKey "Text" with no default it is "FText", which is then made
			// unique.
			string key = "F" + elementType.ImgKey;
			string defaultValue = elementType.GetKeyProperty().DefaultValue;
			defaultValue = defaultValue == null ? null : defaultValue.Trim();
			if (defaultValue != null && defaultValue.Trim().Length != 0)
			{
				key = defaultValue;
			}
			return GetUniqueFKey(fm, key);
		}

		//
		// 摘要:
		//     创建一个唯一的key
		protected string GetUniqueFKey(FormMetadata fm, string key)
		{
			string baseKey = key;
			string name = fm.GetLayoutInfo().Key;
			BusinessInfo businessInfo = fm.BusinessInfo;
			LayoutInfo layoutInfoByKey = fm.GetLayoutInfoByKey(name);
			int suffix = 1;
			// Keys are compared in upper invariant case against business info and the current
			// layout. The suffix replaces the previous one, so a taken "FText" tries "FText1",
			// then "FText2", and so on.
			while (businessInfo.ContainsKey(key.ToUpperInvariant()) || layoutInfoByKey.ContainsKey(key.ToUpperInvariant()))
			{
				key = baseKey + suffix;
				suffix++;
			}
			return key;
		}

		//
		// 摘要:
		//     获取日志存储的对象类型Id
		public virtual string GetLogObjectTypeId(Context ctx, string formId)
		{
			// Only Ids that FormMetadata.IsDynamicFromId reports as dynamic are mapped to the base
			// form Id; other Ids are returned unchanged, exactly as in
			// GetFilterSchemaObjectTypeId.
			if (MetadataProviderFactory.FromProvider(formId))
			{
				return GetBaseFormId(ctx, formId);
			}
			return formId;
		}

		//
		// 摘要:
		//     获取过滤方案的对象类型Id
		public virtual string GetFilterSchemaObjectTypeId(Context ctx, string formId)
		{
			if (MetadataProviderFactory.FromProvider(formId))
			{
				return GetBaseFormId(ctx, formId);
			}
			return formId;
		}
	}
}
