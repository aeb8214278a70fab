/*
 * Links a mobile bill form's proxy elements to the desktop bill form they stand for, after the
 * normal metadata read. When the form read is a MobileBillForm with a bill form id, that bill's
 * metadata is loaded. Each proxy entry appearance, proxy field appearance and mobile list field
 * appearance then gets its matching source entity, field or appearance. Saving only delegates to
 * the base class.
 */
using Kingdee.BOS.Core.Metadata.ServicePlugIn.Args;
using Kingdee.BOS.Mobile.Metadata.FormElement;
using System.Linq;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Mobile.Metadata.ControlElement;
using Kingdee.BOS.Mobile.Metadata.FieldElement;
using Kingdee.BOS.Mobile.Metadata.EnitiyElement;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ElementMetadata;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using System.Data;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Core.Permission;

namespace Kingdee.BOS.App.Core.MetaServicePlugIn
{
    /// <summary>
    /// 移动端服务类
    /// </summary>
    public class MobileMetaServicePlugIn : FormMetaServicePlugIn
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="domainModel">领域模型</param>
        public MobileMetaServicePlugIn(Context ctx, DomainModel domainModel) : base(ctx, domainModel) { }

        /// <summary>
        /// 元数据读取后执行移动端代理元数据
        /// </summary>
        /// <param name="e"></param>
        public override void AfterRead(AfterReadArgs e)
        {
            // Base processing runs first, so the layout and business info used below are already
            // populated.
            base.AfterRead(e);
            FormMetadata metadata = (FormMetadata)this.Metadata;
            Form form = metadata.BusinessInfo.GetForm();
            if (form is MobileBillForm)
            {
                MobileBillForm mobileBillForm = (MobileBillForm)form;
                string billFormId = mobileBillForm.BillFormId;
                // With no bill form id there is nothing to link to, and the proxy appearances are
                // left untouched.
                if (!StringUtils.IsEmpty(billFormId))
                {
                    MetaDataService metadaSvr = new MetaDataService();
                    // The bill form's metadata is loaded through MetaDataService; its business
                    // info supplies entities and fields, and its layout supplies their
                    // appearances.
                    FormMetadata billMetadata = (FormMetadata)metadaSvr.Load(Context, billFormId, true);
                    var billInfo = billMetadata.BusinessInfo;
                    var layout = billMetadata.GetLayoutInfo();
                    // This is a lazy LINQ query, so it is evaluated again each time it is
                    // enumerated, including inside the field loop below.
                    var entryAppearances = metadata.GetLayoutInfo().Appearances.Where(p => p is MobileProxyEntryEntityAppearance).Select(p=>(MobileProxyEntryEntityAppearance)p);
                    foreach (var appearance in entryAppearances)
                    {
                        var sourceEntityKey = appearance.Entity.SourceEntityKey;
                        // Each proxy entry gets a Clone() of the bill's entry entity with the same
                        // source key, together with the bill layout's entry appearance for that
                        // key.
                        appearance.Entity.SourceEntryEntity = (EntryEntity)billInfo.GetEntryEntity(sourceEntityKey).Clone();
                        appearance.SourceEntryEntityAppearance = layout.GetEntryEntityAppearance(sourceEntityKey);
                    }
                    var fieldAppearances = metadata.GetLayoutInfo().Appearances.Where(p => p is MobileProxyFieldAppearance).Select(p => (MobileProxyFieldAppearance)p);
                    foreach (var appearance in fieldAppearances)
                    {
                        var fieldKey = appearance.Field.ControlFieldKey;
                        // Proxy fields are matched by ControlFieldKey against the bill's business
                        // info and layout.
                        appearance.Field.SourceField = billInfo.GetField(fieldKey);
                        appearance.SourceFieldAppearance = layout.GetFieldAppearance(fieldKey);
                        // When the bill layout has no appearance for the key, the key is compared
                        // with the SeqFieldKey of each proxy entry's source entity.
                        if (appearance.SourceFieldAppearance == null)
                        {
                            var entityKey = appearance.EntityKey;
                            foreach (var entityAppearance in entryAppearances)
                            {
                                var sourceEntityKey = entityAppearance.Entity.SourceEntityKey;
                                var entity = billInfo.GetEntryEntity(sourceEntityKey);
                                // On a match, an IntegerField bound to the entity's sequence
                                // property is built here and wrapped in a new
                                // IntegerFieldAppearance; both replace the proxy's source field
                                // and source appearance.
                                if (entity.SeqFieldKey == fieldKey)
                                {
                                    //虚拟明细序号字段处理
                                    IntegerField codeField = new IntegerField(entity.SeqFieldKey)
                                    {
                                        Entity = entity,
                                        EntityKey = entity.Key,
                                        FieldName = entity.SeqFieldKey,
                                        Name = new LocaleValue(ResManager.LoadKDString("序号","002022030003004",SubSystemType.FORM)),
                                        PropertyName = entity.SeqDynamicProperty.Name
                                    };
                                    var codeFieldAppearance = new IntegerFieldAppearance(codeField.Key)
                                    {
                                        Field = codeField
                                    };
                                    appearance.Field.SourceField = codeField;
                                    appearance.SourceFieldAppearance = codeFieldAppearance;
                                }
                            }
                        }
                    }
                    // List field appearances come from the mobile form's ListLayoutInfo and are
                    // matched by ControlKey to the bill's field appearances; only the appearance
                    // is linked, not the field.
                    var fieldAppearances1 = ((MobileBillForm)metadata.BusinessInfo.GetForm()).ListLayoutInfo.Appearances.Where(p => p is MobileListFieldAppearance).Select(p => (MobileListFieldAppearance)p);
                    foreach (var appearance in fieldAppearances1)
                    {
                        var fieldKey = appearance.ControlKey;
                        appearance.SourceFieldAppearance = layout.GetFieldAppearance(fieldKey);
                    }
                }
                
            }
        }

        /// <summary>
        /// 移动端元数据保存事件
        /// </summary>
        /// <param name="eventArgs">保存参数</param>
        public override void BeforeSave(BeforeSaveMetadataArgs eventArgs)
        {
            base.BeforeSave(eventArgs);
        }
    }
}
