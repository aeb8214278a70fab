/*
 * Turns a warning condition's saved filter setting into an SQL filter string for a form's query.
 * Each public method builds a filter object from the condition's selected entities and the
 * service's filter metadata. It then walks the query's select fields and keeps those with an
 * appearance in the form layout, turning each into a filter field through CreateFilterField. Only
 * after every field is added is the saved setting applied and the SQL generated, using the system
 * time from TimeService. The two public methods differ only in where the form metadata comes from.
 */
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.QueryElement;
using Kingdee.BOS.Core.Warn;

namespace Kingdee.BOS.App.Core.Warn
{
    /// <summary>
    /// 分析条件转成Where语句
    /// </summary>
    public class AnalyzeCommonFilter
    {
        /// <summary>
        /// 获取分析条件
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="formid">集合预警业务对象</param>
        /// <param name="condition">条件</param>
        /// <param name="queryInfo">查询字段</param>
        /// <param name="warnHelper">帮助类，替代原来Session中的表单缓存</param>
        /// <returns>字符串</returns>
        public string GetFilterString(Context ctx, WarnHelper warnHelper, string formid, WarnCondition condition,
            QueryInfo queryInfo)
        {
            CommonFilterService service = new CommonFilterService();
            FilterObject filter = new FilterObject();
            filter.SetSelectEntity(condition.SelectEntitis);
            filter.FilterMetaData = service.GetFilterMetaData(ctx);
            // Form metadata is fetched through the helper by form id, so the layout lookup below
            // uses the warned form's layout.
            FormMetadata formMetadata = warnHelper.GetFormMetadata(formid);
            LayoutInfo layoutInfo = formMetadata.GetLayoutInfo();
            FilterField fieldFilter;
            foreach (SelectField field in queryInfo.SelectFields)
            {
                string seletkey = field.RealKey;
                // The appearance is looked up by RealKey, while CreateFilterField uses Key as the
                // field name. A select field with no appearance cannot become a filter field and
                // is skipped.
                FieldAppearance fieldappearance = layoutInfo.GetFieldAppearance(seletkey);
                if (fieldappearance == null)
                {
                    continue;
                }

                fieldFilter = CreateFilterField(field, fieldappearance, ctx);
                filter.AddField(fieldFilter);
            }

            // The setting is assigned only after all fields are registered, and the SQL on the
            // next line is built from both together.
            filter.Setting = condition.FilterSetting;
            return filter.GetFilterSQLString(ctx, new TimeService().GetSystemDateTime(ctx));
        }

        private FilterField CreateFilterField(SelectField selectField, FieldAppearance fieldappearance, Context ctx)
        {
            FilterField field;
            // Each look-up kind copies its look-up field and a display field name as the source
            // name. The flexible kind takes its second look-up field and second display name. Any
            // other select field gets a plain FilterField without look-up data.
            if (selectField is SelectComplexLookUpField)
            {
                field = new FilterLookUpField();
                ((FilterLookUpField)field).LookUpField = ((SelectComplexLookUpField)selectField).LookUpField;
                ((FilterLookUpField)field).SrcFieldName = ((SelectComplexLookUpField)selectField).DispalyFieldName2;
            }
            else if (selectField is SelectLookUpField)
            {
                field = new FilterLookUpField();
                ((FilterLookUpField)field).LookUpField = ((SelectLookUpField)selectField).LookUpField;
                ((FilterLookUpField)field).SrcFieldName = ((SelectLookUpField)selectField).DispalyFieldName;
            }
            else if (selectField is SelectFlexLookUpField)
            {
                field = new FilterLookUpField();
                ((FilterLookUpField)field).LookUpField = ((SelectFlexLookUpField)selectField).LookUpField2;
                ((FilterLookUpField)field).SrcFieldName = ((SelectFlexLookUpField)selectField).DispalyFieldName2;
            }
            else
            {
                field = new FilterField();
            }

            // The key and layout properties come from the appearance, while caption, field name
            // and type come from the select field. Seq follows the field's list tab order.
            field.Key = fieldappearance.Key;
            field.Caption = selectField.Caption;
            field.FieldName = selectField.Key;
            field.Seq = fieldappearance.Field.ListTabIndex;
            field.EntityKey = fieldappearance.Field.EntityKey;
            field.FieldType = selectField.FieldType;
            field.CompareGroupID = fieldappearance.Field.ConditionType;
            field.DefaultCompareID = fieldappearance.Field.DefaultCondition;
            // A base property field bound to a source field takes the source field's condition
            // type, replacing the one set above. Its default compare id stays the field's own.
            if (fieldappearance is BasePropertyFieldAppearance &&
                ((BasePropertyFieldAppearance)fieldappearance).Field.SourceField != null)
            {
                field.CompareGroupID = ((BasePropertyFieldAppearance)fieldappearance).Field.SourceField.ConditionType;
            }

            field.Editor = fieldappearance.CreateFilterEditorControl();
            field.EntityCaption = fieldappearance.Field.Entity.Name;
            field.ElementTypeID = fieldappearance.ElementType;
            // With no region on the context, the editor keeps its default mask.
            if (ctx.Region == null)
            {
                return field;
            }

            // A date-time field gets the region's full date-time pattern as its editor mask, and a
            // date field the short date pattern. Other fields get no mask.
            if (fieldappearance.Field is DateTimeField)
            {
                field.Editor.Put("mask", ctx.Region.DateTimeFormat.FullDateTimePattern);
            }
            else if (fieldappearance.Field is DateField)
            {
                field.Editor.Put("mask", ctx.Region.DateTimeFormat.ShortDatePattern);
            }

            return field;
        }

        /// <summary>
        /// 获取分析条件
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="formMetadata">表单元数据</param>
        /// <param name="condition">条件</param>
        /// <param name="queryInfo">查询字段</param>
        /// <returns>字符串</returns>
        public string GetFormFilterString(Context ctx, FormMetadata formMetadata, WarnCondition condition,
            QueryInfo queryInfo)
        {
            // Runs the same steps as GetFilterString, except that the form metadata is passed in
            // rather than read through the warn helper. A change to one method needs the same
            // change in the other.
            CommonFilterService service = new CommonFilterService();
            FilterObject filter = new FilterObject();
            filter.SetSelectEntity(condition.SelectEntitis);
            filter.FilterMetaData = service.GetFilterMetaData(ctx);
            LayoutInfo layoutInfo = formMetadata.GetLayoutInfo();
            FilterField fieldFilter;
            foreach (SelectField field in queryInfo.SelectFields)
            {
                string seletkey = field.RealKey;
                FieldAppearance fieldappearance = layoutInfo.GetFieldAppearance(seletkey);
                if (fieldappearance == null)
                {
                    continue;
                }

                fieldFilter = CreateFilterField(field, fieldappearance, ctx);
                filter.AddField(fieldFilter);
            }

            filter.Setting = condition.FilterSetting;
            return filter.GetFilterSQLString(ctx, new TimeService().GetSystemDateTime(ctx));
        }
    }
}
