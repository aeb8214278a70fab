/*
 * Attaches lookup metadata to a form's fields while its metadata is loaded. CreateLookUpObject
 * first collects lookup, combined, assistant, flex-value and group fields from the business info.
 * For filter forms it also adds the fields held by the filter grid, batch filter grid, show/hide
 * and summary layout controls, using AddLookUpField and its overload. Each collected group is then
 * resolved in one batch: lookup ids through FormDBUtils, and assistant and flex-value ids through
 * MetadataXmlReader. Each match is written back onto its field, and group fields are handled last
 * so their objects get the field's table name.
 */
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.ServicePlugIn;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.App.Core;

namespace Kingdee.BOS.App.Core.MetaServicePlugIn
{
    /// <summary>
    /// 动态表单服务端MetaDataService插件
    /// </summary>
    public partial class FormMetaServicePlugIn : AbstractMetadtaServicePlugIn
    {
        /// <summary>
        /// Compared together with FilterFormModeTypeSubId against the form's ElementType and
        /// ModeTypeSubId; both must match before the filter layout controls are read.
        /// </summary>
        private const int FilterFormElementType = 500;

        private const int FilterFormModeTypeSubId = 502;

        /// <summary>
        /// 加载控件显示内容
        /// </summary>
        /// <param name="formMetadata"></param>
        private void CreateLookUpObject(FormMetadata formMetadata)
        {
            BusinessInfo businessInfo = formMetadata.BusinessInfo;

            #region 表单控件关联了业务对象或类型UI数据源控件

            // Keeps only lookup fields with a non-empty LookUpObjectID, and leaves out the
            // EvalContextDTS and AnalysisDesign lookup types. The same test is repeated in
            // AddLookUpField for filter grid fields.
            List<ILookUpField> lookUpFields =
                new List<ILookUpField>(businessInfo.GetFieldList()
                .Where(p => p is ILookUpField && !string.IsNullOrEmpty(((ILookUpField)p).LookUpObjectID) && ((ILookUpField)p).LookUpType != LookUpType.EvalContextDTS && !(((ILookUpField)p).LookUpType == LookUpType.AnalysisDesign)).Select(p => (ILookUpField)p));

            // 辅助资料下的基础资料也需要加载
            List<ILookUpField> combineFields = new List<ILookUpField>();
            List<Field> listCombineFields = businessInfo.GetFieldList().Where(f => f is CombinedField).ToList();
            foreach (Field field in listCombineFields)
            {
                CombinedField combinedField = (CombinedField)field;
                if (combinedField.CombinedInfo != null && combinedField.CombinedInfo.Fields != null)
                {
                    // Only the first lookup subfield of each combined field is taken; combined
                    // fields with no lookup subfield add nothing.
                    ILookUpField lookUpField = combinedField.CombinedInfo.Fields.Where(bf => bf is ILookUpField).Select(bf => (ILookUpField)bf).FirstOrDefault();
                    if (lookUpField != null)
                    {
                        combineFields.Add(lookUpField);
                    }
                }
            }
            List<AssistantField> listAssistantField = new List<AssistantField>(businessInfo.GetFieldList().Where(p => p is AssistantField).Select(p => (AssistantField)p));
            List<FlexValueField> listFlexValueField = new List<FlexValueField>(businessInfo.GetFieldList().Where(p => p is FlexValueField).Select(p => (FlexValueField)p));
            List<GroupField> listGroupField = new List<GroupField>(businessInfo.GetFieldList().Where(p => p is GroupField).Select(p => (GroupField)p));

            var form = businessInfo.GetForm();

            //控件
            FilterSummaryAppearance appearanceSummary = null;
            // Only filter forms read the "_Default" layout controls; for other forms
            // appearanceSummary stays null, so the summary key collection below is skipped.
            if (form.ElementType == FilterFormElementType && form.ModeTypeSubId == FilterFormModeTypeSubId)
            {
                #region 过滤条件界面需要根据控件类型变换

                //定义的过滤条件的控件化超链接字段
                var filterGridApp = (FilterGridAppearance)formMetadata.GetLayoutInfoByKey("_Default").GetAppearance(CommonFilterConst.ControlKey_FilterGrid);
                // Each control is optional, and a missing one is skipped. Its fields are appended
                // to the same lists built from the business info, so they are resolved by the same
                // batch queries.
                if (filterGridApp != null)
                {
                    AddLookUpField(filterGridApp.FieldList, lookUpFields, listAssistantField, listFlexValueField, listGroupField);
                }

                //批量录入的控件化超链接字段
                var batchFilterGridApp = (BatchFilterGridAppearance)formMetadata.GetLayoutInfoByKey("_Default").GetAppearance(CommonFilterConst.ControlKey_BatchFilterGrid);

                if (batchFilterGridApp != null)
                {
                    AddLookUpField(batchFilterGridApp.FieldList, lookUpFields, listAssistantField, listFlexValueField, listGroupField);
                }

                //字段显示隐藏界面的超链接字段
                var fieldShowHideApp = (FieldShowHideAppearance)formMetadata.GetLayoutInfoByKey("_Default").GetAppearance(CommonFilterConst.ControlKey_FieldShowHide);
                if (fieldShowHideApp != null)
                {
                    // The show/hide and summary controls only feed lookup and group fields,
                    // through a two-list overload of AddLookUpField.
                    AddLookUpField(lookUpFields, listGroupField, fieldShowHideApp.FieldList);
                }
                //快速汇总设置里面的超链接字段
                appearanceSummary = (FilterSummaryAppearance)formMetadata.GetLayoutInfoByKey("_Default").GetAppearance(CommonFilterConst.ControlKey_SummarySet);
                if (appearanceSummary != null)
                {
                    AddLookUpField(lookUpFields, listGroupField, appearanceSummary.FieldList);
                }
                #endregion
            }
            #endregion
            #region 基础资料主体

            if (lookUpFields.Count > 0)
            {
                IEnumerable<string> lookUpObjectIDs = lookUpFields.Select(p => p.LookUpObjectID);
                // A single query for all ids; the resulting dictionary is handed to
                // SetLookUpObject to assign objects to the fields.
                Dictionary<string, LookUpObject> lookUpObjects = FormDBUtils.GetLookUpObjects(this.Context, lookUpObjectIDs.ToList());
                SetLookUpObject(lookUpFields, lookUpObjects);

                //收集参与汇总列的业务对象的字段内码
                if(appearanceSummary != null)
                {
                    // Runs after SetLookUpObject, and only when the summary control exists.
                    CollectSummaryFieldKeys(lookUpFields, appearanceSummary);
                }
            }

            //处理合并字段
            if (combineFields.Count > 0)
            {
                IEnumerable<string> lookUpObjectIDs = combineFields.Select(cp => cp.LookUpObjectID);
                Dictionary<string, LookUpObject> lookUpObjects = FormDBUtils.GetLookUpObjects(this.Context, lookUpObjectIDs.ToList());
                SetLookUpObject(combineFields, lookUpObjects);
            }
            #endregion
            #region 预置资料辅助资料
            // The Count test is needed because the list is always created above. Flex-value and
            // group lists follow the same pattern.
            if (listAssistantField != null && listAssistantField.Count > 0)
            {
                LookUpObjectFilter filter = new LookUpObjectFilter();
                filter.IsAssistData = true;
                filter.BaseDataType = 1;
                // With one field the filter uses equality: id A becomes lookups.fid='A'. Single
                // quotes are doubled, so O'x is written as O''x and the value stays inside the SQL
                // literal.
                if (listAssistantField.Count == 1 && !StringUtils.IsEmpty(listAssistantField[0].LookUpObjectID))
                {
                    filter.Filter = string.Format("lookups.fid='{0}'", listAssistantField[0].LookUpObjectID.Replace("'", "''"));
                }
                else
                {
                    // Otherwise ids are joined into an IN list: A and B give lookups.fid
                    // IN('A','B'). Fields with empty ids are left out of the list.
                    filter.Filter = string.Format("lookups.fid IN('{0}')", string.Join("','", listAssistantField.Where(p => !StringUtils.IsEmpty(p.LookUpObjectID)).Select(p => p.LookUpObjectID.Replace("'", "''")).ToArray()));
                }
                MetadataXmlReader reader = new MetadataXmlReader(this.Context);
                List<LookUpObject> lookUpObjectList = reader.GetLookupObjects(filter);
                foreach (AssistantField field in listAssistantField)
                {
                    // Matching is by exact Id. A field whose id is not in the result keeps its
                    // current LookUpObject.
                    var lookUpObject = lookUpObjectList.Where(p => p.Id.Equals(field.LookUpObjectID)).Select(p => p).FirstOrDefault();
                    if (lookUpObject != null)
                    {
                        field.LookUpObject = lookUpObject;
                    }
                }
            }
            #endregion
            #region 辅助资料
            if (listFlexValueField != null && listFlexValueField.Count > 0)
            {
                LookUpObjectFilter filter = new LookUpObjectFilter();
                filter.IsAssistData = true;
                // Unlike assistant data, no id filter is set here. Every BaseDataType 2 object is
                // read, and fields are matched to them in memory below.
                filter.BaseDataType = 2;
                MetadataXmlReader reader = new MetadataXmlReader(this.Context);
                List<LookUpObject> lookUpObjectList = reader.GetLookupObjects(filter);
                foreach (FlexValueField field in listFlexValueField)
                {
                    var lookUpObject = lookUpObjectList.Where(p => p.Id.Equals(field.LookUpObjectID)).Select(p => p).FirstOrDefault();
                    if (lookUpObject != null)
                    {
                        field.LookUpObject = lookUpObject;
                    }
                }
            }
            #endregion
            #region 分组字段
            if (listGroupField != null && listGroupField.Count > 0)
            {
                foreach (var gField in listGroupField)
                {
                    // Only group fields that already have a LookUpObject and a non-empty TableName
                    // are changed.
                    if (gField.LookUpObject != null && !string.IsNullOrEmpty(gField.TableName))
                    {
                        // The field's LookUpObject is replaced by the object returned from
                        // ObjectUtils.CreateCopy before TableName is set. The TableName change is
                        // therefore made on that returned object, and GroupFormId records the
                        // current form's id.
                        var copyObject = ObjectUtils.CreateCopy(gField.LookUpObject);
                        gField.LookUpObject = copyObject as LookUpObject;
                        gField.LookUpObject.TableName = gField.TableName;
                        gField.GroupFormId = form.Id;
                    }
                }
            }
            #endregion
        }
        /// <summary>
        /// 提取过滤条件的超链接字段
        /// </summary>
        /// <param name="filterGrid">过滤条件的合集</param>
        /// <param name="lookUpFields">快速过滤</param>
        /// <param name="listAssistantField">预制类型的</param>
        /// <param name="listFlexValueField">辅助资料的</param>
        /// <param name="listGroupField">分组字段的</param>
        private static void AddLookUpField(List<FilterGridField> filterGrid, List<ILookUpField> lookUpFields, List<AssistantField> listAssistantField, List<FlexValueField> listFlexValueField, List<GroupField> listGroupField)
        {
            // Appends the filter grid's fields to the caller's lists. The lookup list uses the
            // same id and LookUpType test as CreateLookUpObject. A field may land in more than one
            // list, for example in both the lookup list and a typed list, when it matches several
            // tests.
            List<ILookUpField> lookUpFilters = new List<ILookUpField>(filterGrid.Where(p => p.Field is ILookUpField && !string.IsNullOrEmpty(((ILookUpField)p.Field).LookUpObjectID) && ((ILookUpField)p.Field).LookUpType != LookUpType.EvalContextDTS && !(((ILookUpField)p.Field).LookUpType == LookUpType.AnalysisDesign)).Select(p => (ILookUpField)p.Field));
            if (lookUpFilters.Count > 0)
            {
                lookUpFields.AddRange(lookUpFilters);
            }
            // Assistant, flex-value and group fields are picked by type alone. Their ids are
            // checked later, where each list is resolved.
            List<AssistantField> assistantFields = new List<AssistantField>(filterGrid.Where(p => p.Field is AssistantField).Select(p => (AssistantField)p.Field));
            if (assistantFields.Count > 0)
            {
                listAssistantField.AddRange(assistantFields);
            }
            List<FlexValueField> flexValueFields = new List<FlexValueField>(filterGrid.Where(p => p.Field is FlexValueField).Select(p => (FlexValueField)p.Field));
            if (flexValueFields.Count > 0)
            {
                listFlexValueField.AddRange(flexValueFields);
            }
            List<GroupField> groupFields = new List<GroupField>(filterGrid.Where(p => p.Field is GroupField).Select(p => (GroupField)p.Field));
            if (groupFields.Count > 0)
            {
                listGroupField.AddRange(groupFields);
            }
        }
    }
}
