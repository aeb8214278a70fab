/*
 * Warns when two nodes of a form's object type tree share a control or menu-item key. Check loads
 * the tree for each checked form and builds one key set per node with GetXmlFieldKeys. It then
 * compares every pair of nodes once and collects each overlap into a single text. The result is
 * one WARNING per form, with repair advice added. An exception while loading or parsing one form
 * is logged, and the loop goes on to the next form.
 */
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.BosCheck;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Resource;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

namespace Kingdee.BOS.App.Core.BosCheck.MetadataCheck
{
    /// <summary>
    /// 检测字段标识名称是否唯一
    /// </summary>
    public class FieldKeyUniqueBosCheck : AbstractMetadataBosCheck
    {
        public FieldKeyUniqueBosCheck()
        {
            CheckItem = new BosCheckInfo()
            {
                Name = "字段标识唯一性检测",
                Desc = "检查实体的字段的字段标识是否唯一"
            };
        }

        public override void Check()
        {
            base.Check();
            foreach(FormMetadata formMetadata in CheckedObjects)
            {
                if (IsCancellationRequested())
                    break;
                try
                {
                    // Any failure here, or in parsing any node's XML below, sends the whole form
                    // to the catch, so no partial result is produced for it.
                    var loadService = new MetaDataLoadService(CheckContext.Context, formMetadata.Id, true, false, 0, null, false);
                    var tree = loadService.GetObjectTypeTree("");
                    // Keyed by tree node key, so each node's key set can be named in the message.
                    var xmlKeys = new Dictionary<string, HashSet<string>>();
                    foreach (KeyValuePair<string, MetaDataNode> item in tree.Nodes)
                    {
                        xmlKeys.Add(item.Key, GetXmlFieldKeys(item.Value.KernelXml));
                    }
                    var sb = new StringBuilder("");
                    // Holds every node already used as the outer item, itself included, so each
                    // unordered pair is compared exactly once and no node is compared with itself;
                    // for nodes A, B and C the pairs are A–B, A–C and B–C.
                    var groups = new HashSet<string>();
                    var isExist = false;
                    foreach (KeyValuePair<string, HashSet<string>> item in xmlKeys)
                    {
                        groups.Add(item.Key);
                        foreach (KeyValuePair<string, HashSet<string>> otherItem in xmlKeys)
                        {
                            if(!groups.Contains(otherItem.Key))
                            {
                                // Intersect yields the distinct keys common to both sets, compared
                                // with the default case-sensitive string equality, so "FName" and
                                // "FNAME" do not clash.
                                var result = item.Value.Intersect(otherItem.Value).ToList();
                                if(result.Count > 0)
                                {
                                    isExist = true;
                                    sb.AppendLine(string.Format(ResManager.LoadKDString("单据或扩展【{0}和{1}】存在以下相同的字段标识：{2}；", "00215132030032572", SubSystemType.BOS, new object[0]), item.Key, otherItem.Key, string.Join(",", result)));
                                }
                            }
                        }
                    } 
                    // Forms with no overlapping pair produce no result at all.
                    if (!isExist)
                        continue;
                    // One result per form carries every overlapping pair found above, followed by
                    // the remediation lines.
                    var checkResult = new BosCheckResult()
                    {
                        CheckObject = formMetadata.BusinessInfo.GetForm().Id,
                        CheckSubItemName = ResManager.LoadKDString("检查实体的字段的字段标识是否唯一", "00215132030032573", SubSystemType.BOS, new object[0])
                    };
                    checkResult.CheckResultType = BosCheckInfo.BosCheckResultType.WARNING;
                    sb.AppendLine(ResManager.LoadKDString("以上问题可能会导致表单加载失败，或其他未知异常；请尽快检查以上单据的字段，可以尝试以下方式修复：", "00215132030032574", SubSystemType.BOS, new object[0]));
                    sb.AppendLine(ResManager.LoadKDString("1.打开单据找到重复的字段标识，然后进行改名，然后保存。", "00215132030032575", SubSystemType.BOS, new object[0]));
                    sb.AppendLine(ResManager.LoadKDString("2.如仍然不能解决，请联系客服协助处理。", "00215132030032576", SubSystemType.BOS, new object[0]));
                    checkResult.CheckResult = sb.ToString();
                    AddCheckResult(checkResult);
                }
                catch(Exception e)
                {
                    AddLog(e);
                }
            }
        }

        /// <summary>
        /// Parses one node's kernel XML and returns its distinct key texts. LoadXml throws on
        /// malformed input, which the caller's catch logs. A key repeated inside the same node is
        /// collapsed by the set, so only clashes between different nodes can be reported.
        /// </summary>
        private HashSet<string> GetXmlFieldKeys(string xml)
        {
            var result = new HashSet<string>();
            var doc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the XML are not fetched
            // while loading.
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            // XPath indexes from 1, so only the first LayoutInfo is read. Keys are taken from the
            // appearances themselves and from the button and split-button items of their Menu and
            // ListMenu bars.
            var xpathList = new string[] {
                "/FormMetadata/LayoutInfos/LayoutInfo[1]/Appearances/*/Key",
                "/FormMetadata/LayoutInfos/LayoutInfo[1]/Appearances/*/Menu/BarDataManager/BarItems/BarButtonItem/Key",
                "/FormMetadata/LayoutInfos/LayoutInfo[1]/Appearances/*/Menu/BarDataManager/BarItems/BarSplitButtonItem/Key",
                "/FormMetadata/LayoutInfos/LayoutInfo[1]/Appearances/*/ListMenu/BarDataManager/BarItems/BarButtonItem/Key",
                "/FormMetadata/LayoutInfos/LayoutInfo[1]/Appearances/*/ListMenu/BarDataManager/BarItems/BarSplitButtonItem/Key"
            };
            foreach (var xpath in xpathList)
            {
                XmlNodeList xmlNodeList = doc.SelectNodes(xpath);
                foreach (XmlNode item in xmlNodeList)
                {
                    // InnerText of each Key element is the key string that is stored.
                    result.Add(item.InnerText);
                }
            }
            return result;
        }
    }
}
