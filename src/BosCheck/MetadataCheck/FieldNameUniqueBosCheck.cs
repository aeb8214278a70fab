/*
 * Reports fields inside one entity of a bill or basic-data form that share a FieldName, with case
 * ignored. Proxy and multi-language text fields, and blank names, are left out of the count. Each
 * duplicated name gives one BAD result listing the fields that use it. An exception in one form is
 * logged and the next form is checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.BosCheck;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.BosCheck.MetadataCheck
{
    /// <summary>
    /// 检查字段名称是否唯一
    /// </summary>
    public class FieldNameUniqueBosCheck : AbstractMetadataBosCheck
    {
        public FieldNameUniqueBosCheck()
        {
            CheckItem = new BosCheckInfo()
            {
                Name = "字段名唯一性检测",
                Desc = "检查实体的字段的字段名属性在当前实体中是否唯一"
            };
        }

        public override void Check()
        {
            base.Check();
            foreach (FormMetadata formMetadata in CheckedObjects)
            {
                if (IsCancellationRequested())
                {
                    break;
                }
                // Forms of any other model type are skipped without results.
                if (((AbstractBusinessMetadata)formMetadata).ModelTypeId != ModelType.ModelType_Bill && ((AbstractBusinessMetadata)formMetadata).ModelTypeId != ModelType.ModelType_BasicData)
                {
                    continue;
                }
                try
                {
                    string formPkId = formMetadata.BusinessInfo.GetForm().Id;

                    List<Kingdee.BOS.Core.Metadata.EntityElement.Entity> entrys = formMetadata.BusinessInfo.Entrys;
                    foreach (Kingdee.BOS.Core.Metadata.EntityElement.Entity entry in entrys)
                    {
                        // Names are upper-cased before grouping, so "FName" and "fname" fall in
                        // group "FNAME" with count 2 and are reported; a name used once forms a
                        // group of 1 and is dropped.
                        var similarFields = (from g in entry.Fields.Where((Field o) => !(o is ProxyField) && !(o is MultiLangTextField) && !o.FieldName.IsNullOrEmptyOrWhiteSpace()).Select((Field o) => o.FieldName.ToUpperInvariant()).GroupBy((string g) => g)
                                             where g.Count() > 1
                                             select g).ToArray();

                        foreach (var group in similarFields)
                        {
                            // Re-selects from all fields of the entry without the proxy and
                            // multi-language filter, so such fields are also listed if their name
                            // matches; result[0] supplies the name spelling shown in the message.
                            var result = entry.Fields.Where(o => o.FieldName.EqualsIgnoreCase(group.Key)).ToList();

                            var checkResult = new BosCheckResult()
                            {
                                CheckObject = formPkId,
                                CheckSubItemName = ResManager.LoadKDString("检查字段名是否唯一", "00215132030032227", SubSystemType.BOS, new object[0])
                            };
                            // BAD marks a definite defect, not a warning.
                            checkResult.CheckResultType = BosCheckInfo.BosCheckResultType.BAD;
                            checkResult.CheckResult = string.Format(ResManager.LoadKDString("以下字段的字段名都被设置成【{0}】，字段名重复会导致不同字段的数据存入数据库表中相同的字段，造成数据错乱，如非设计需要，请消除重复项：\r\n{1}。", "00215132030032592", SubSystemType.BOS, new object[0]), result[0].FieldName, GetFieldDisplayName(result));
                            AddCheckResult(checkResult);
                        }

                    }
                }
                catch (Exception e)
                {
                    // The rest of this form's entities are not checked after an exception, but
                    // later forms still are.
                    AddLog(e);
                    continue;
                }
            }
        }
    }
}
