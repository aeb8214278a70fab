/*
 * Detects loops in the control-field chains between fields of a form. Check walks each checked
 * form of an accepted model type and takes every field with ChildrenFields as a root. It hands
 * each root to the recursive Analysis, which stores every path that leads back to its root in a
 * dictionary shared by all roots. A non-empty dictionary becomes one Fatal result for that form.
 * CheckForSave runs the same walk on a single form, starting only from base data, unit and
 * assistant fields, and returns the loop list as a message string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.BosCheck;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Util;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.App.Core.BosCheck.MetadataCheck
{
    /// <summary>
    /// 【BOS设计器】-【检测】-【控制字段死循环检测】：
    /// 检查基础资料字段的控制字段设置是否存在死循环
    /// </summary>
    public class ControlFieldEndlessLoopBosCheck : AbstractMetadataBosCheck
    {
        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public ControlFieldEndlessLoopBosCheck()
        {
            // Sets the name and description that this check item reports under.
            base.CheckItem = new BosCheckInfo()
            {
                Name = "控制字段死循环检测", Desc = "检查基础资料字段的控制字段设置是否存在死循环"
            };
        }
        #endregion

        #region 外部接口
        /// <summary>
        /// 执行检测
        /// </summary>
        public override void Check()
        {
            base.Check();

            foreach (FormMetadata item in base.CheckedObjects)
            {
                // Cancellation is checked once per form; returning keeps the results already added
                // for earlier forms and skips the rest.
                if (base.IsCancellationRequested())
                    return;

                // Only forms whose ModelTypeId is the bill type, the basic data type or 500 are
                // analysed; any other form is skipped without a result.
                if (item.ModelTypeId != ModelType.ModelType_Bill && item.ModelTypeId != ModelType.ModelType_BasicData && item.ModelTypeId != 500)
                    continue;

                // The try covers one form, so an exception goes to AddLog and the loop moves on to
                // the next form. logs is filled by every root's Analysis call and maps a sorted
                // name key to the fields of one loop.
                try
                {
                    //---------[业务对象]------------
                    string formId = item.BusinessInfo.GetForm().Id;
                    //---------[逻辑收集]------------
                    var logs = new Dictionary<string, List<Field>>();
                    //////
                    // 逻辑检测
                    //////
                    //---------[提取最顶层的具有下级控制资料的字段]------------
                    var rootFields = item.BusinessInfo.GetFieldList().FindAll(o => o.ChildrenFields != null && o.ChildrenFields.Count > 0);
                    // A form where no field has ChildrenFields cannot contain a loop and adds no
                    // result.
                    if (rootFields.Count == 0)
                        continue;
                    //---------[开始从顶层分析死循环]------------
                    foreach (var rootField in rootFields)
                    {
                        // Each root starts a fresh path holding only itself, because Analysis
                        // compares children against fieldStack[0].
                        var fieldStack = new List<Field>();
                        fieldStack.Add(rootField);
                        Analysis(fieldStack, rootField.ChildrenFields, logs);
                    }
                    //////
                    // 记录检测结果
                    //////
                    if (logs.Count > 0)
                    {
                        // A result is created only when at least one loop was found, so a form
                        // without loops adds nothing.
                        var tmpResult = new BosCheckResult()
                        {
                            CheckObject = formId,
                            CheckSubItemName = ResManager.LoadKDString("检查基础资料字段的控制字段设置是否存在死循环", "00215132030032233", Resource.SubSystemType.FORMDESIGN)
                        };
                        tmpResult.CheckResultType = BosCheckInfo.BosCheckResultType.Fatal;
                        // Within each loop the names are sorted before being joined with "-->", so
                        // the arrows follow sort order rather than the control chain; loops are
                        // separated by a semicolon and line break.
                        tmpResult.CheckResult = string.Format(ResManager.LoadKDString("存在死循环，可能会导致运行时系统奔溃，请核查后消除所有死循环配置：\r\n{0}。", "00215132030032591", Resource.SubSystemType.FORMDESIGN), string.Join("；\r\n", logs.Values.Select(x => string.Join("-->", x.Select(GetFieldDisplayName).OrderBy(o => o)))));
                        base.AddCheckResult(tmpResult);
                    }
                }
                catch (Exception ex)
                {
                    base.AddLog(ex);
                }
            }
        }
        #endregion

        /// <summary>
        /// 检查基础资料字段的控制字段设置是否存在死循环
        /// </summary>
        /// <param name="metadata">表单数据</param>
        /// <returns>返回检查结果，如果检查非法将返回提示信息，否则返回空串</returns>
        public string CheckForSave(FormMetadata metadata)
        {
            // Errors are logged and the method falls through to the empty string, so the caller
            // sees a failure the same way as a form without loops.
            try
            {
                //------------[设定本次检测需要使用到的变量]------------
                var logs = new Dictionary<string, List<Field>>();
                //------------[提出所有具有下级控制资料的字段]------------
                var rootFields = metadata.BusinessInfo.GetFieldList().FindAll(o => CheckFieldForSave(o) && o.ChildrenFields != null && o.ChildrenFields.Count > 0);
                // CheckFieldForSave limits only the roots; their descendants are followed whatever
                // their type.
                if (rootFields.Count == 0)
                    return "";
                //------------[开始从顶层分析死循环]------------
                foreach (var rootField in rootFields)
                {
                    var fieldStack = new List<Field>();
                    fieldStack.Add(rootField);
                    //------------[开始分析是否存在死循环]------------
                    Analysis(fieldStack, rootField.ChildrenFields, logs);
                }
                //------------[记录检测结果]------------
                if (logs.Count > 0)
                {
                    //------------[存在死循环，可能会导致运行时系统奔溃，请核查后消除所有死循环配置]------------
                    return string.Format(ResManager.LoadKDString("保存失败，存在死循环配置.....，请检查下列配置，解除循环关联：\r\n{0}", "00215132000019209", Resource.SubSystemType.PLATCOMPONENT), string.Join("；\r\n", logs.Values.Select(x => string.Join("-->", x.Select(GetFieldDisplayNameForSave).OrderBy(o => o)))));
                }
            }
            catch (Exception ex)
            {
                //------------[添加检出日志]------------
                base.AddLog(ex);
            }
            // Reached when no loop was found or when an exception was logged.
            return "";
        }

        /// <summary>
        /// 过滤字段
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        private bool CheckFieldForSave(Field field)
        {
            var type = field.GetType();
            // The first three types are compared exactly, so their subclasses are rejected, while
            // the is test admits any AssistantField subclass.
            if (type == typeof(BaseDataField) || type == typeof(BaseUnitField) || type == typeof(UnitField) || field is AssistantField)
                return true;
            return false;
        }

        /// <summary>
        /// 获取字段显示名称
        /// </summary>
        /// <param name="field">字段</param>
        /// <returns></returns>
        public string GetFieldDisplayNameForSave(Field field)
        {
            // A null field yields an empty string, which still takes a slot in the joined message.
            if (field == null)
                return "";
            //------------[以友好的文本对字段中文名称进行更换]------------
            string fieldDispName = "";
            // The property label is chosen by exact field type; a type matching no branch leaves
            // the label empty.
            if (field.GetType() == typeof(BaseDataField))
                fieldDispName = ResManager.LoadKDString("上级关联基础资料", "00215199030039157", Resource.SubSystemType.FORMDESIGN);
            else if (field.GetType() == typeof(BaseUnitField) || field.GetType() == typeof(UnitField))
                fieldDispName = ResManager.LoadKDString("对应物料字段", "00215199030039158", Resource.SubSystemType.FORMDESIGN);
            else if (field is AssistantField)
                fieldDispName = ResManager.LoadKDString("上级辅助资料", "00215132000019057", Resource.SubSystemType.PLATCOMPONENT);
            string controlFieldDispName = "";
            // Without a ControlField the text ends right after the "set to" word.
            if (field.ControlField != null)
                controlFieldDispName = field.ControlField.Name + "(" + field.ControlField.Key + ")";
            // The text is the entity name (or UnknownEntity when Entity is null), the field name
            // and key, the property label, and then the control field's name and key.
            return $"{(field.Entity == null ? "UnknownEntity" : field.Entity.Name)}.{field.Name}({field.Key}){ResManager.LoadKDString("字段的属性", "00215132000019059", Resource.SubSystemType.PLATCOMPONENT)}-{fieldDispName},{ResManager.LoadKDString("设为", "00215132000019060", Resource.SubSystemType.PLATCOMPONENT)}{controlFieldDispName}";
        }

        /// <summary>
        /// 递归分析控制字段死循环问题
        /// </summary>
        /// <param name="fieldStack"></param>
        /// <param name="childFields"></param>
        /// <param name="logs"></param>
        private void Analysis(List<Field> fieldStack, List<Field> childFields, Dictionary<string, List<Field>> logs)
        {
            // Stops once the path holds more than 100 fields; this bounds recursion through loops
            // among descendants that never return to the root, which this method does not record.
            if (fieldStack.Count > 100)
                return;

            var rootField = fieldStack[0];

            // Only a return to the root counts as a loop, matched by Key ignoring case. Example: A
            // controls B and B controls A. From root A, path [A] visits B; then path [A,B] finds A
            // among B's children and is logged.
            var findField = childFields.FirstOrDefault(o => string.Equals(o.Key, rootField.Key, StringComparison.OrdinalIgnoreCase));
            if (findField != null)
            {
                // The stored list is a copy, so later changes to the path list do not alter it.
                var findFields = fieldStack.ToList();
                // Sorting the names makes the key order-free: the same loop found from root B with
                // path [B,A] gets the key that [A,B] got and overwrites that entry instead of
                // adding a second one.
                var logKey = string.Join(",", findFields.Select(GetFieldDisplayName).OrderBy(o => o));
                logs[logKey] = findFields;
                // A closed loop is not descended any further.
                return;
            }

            foreach (var childField in childFields)
            {
                // Children without ChildrenFields cannot lead further and are not pushed onto the
                // path.
                if (childField.ChildrenFields == null || childField.ChildrenFields.Count == 0)
                    continue;

                // Each branch gets its own copy of the path, so siblings never see each other's
                // entries and nothing needs popping after the call.
                var fieldStack2 = fieldStack.ToList();
                fieldStack2.Add(childField);

                Analysis(fieldStack2, childField.ChildrenFields, logs);
            }
        }
    }

}
