/*
 * Reads whether multi-level approval is enabled from the workflow system parameter, caching the
 * answer per database. It also converts element visibility between a packed integer bit mask and a
 * set of boolean view flags. IsMultiApprovalLevel checks a shared cache region first and goes to
 * the database only on a miss, then stores what it resolved so later calls skip the query.
 * ElementVisible unpacks a mask in its constructor, and GetVisibleValue packs the flags back,
 * adding bits that the constructor never reads.
 */
using System;
using System.Collections.Generic;
using Kingdee.BOS.Log;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Serialization;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.Permission;
using System.Reflection.Emit;
using System.Xml;
using System.Linq.Expressions;
using Kingdee.BOS.Core.Metadata.ServicePlugIn;
using Kingdee.BOS.Core.Metadata.ServicePlugIn.Args;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Orm;
using System.Data;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.Bill.PlugIn;

namespace Kingdee.BOS.App.Core.MetaServicePlugIn
{
    public partial class FormMetaServicePlugIn : AbstractMetadtaServicePlugIn
    {
        //检查是否开启多级审批
        private bool IsMultiApprovalLevel()
        {
            // Empty means not yet resolved, so a cache miss and a cached empty string both lead to
            // the database lookup below.
            string isMultiApporvalLevel = string.Empty;
            string keyName = "WF_MultiApprovalLevelEnable";
            // The cache region is obtained per database id, so every caller on the same database
            // shares the cached flag; a null manager only means nothing is read from or written to
            // the cache.
            Cache.IKCacheManager cache = Cache.KCacheManagerFactory.Instance.GetCacheManager("BOS_FormMetaRegion", base.Context.DBId);

            if (cache != null)
            {
                object obj = cache.Get(keyName);
                if (obj != null)
                {
                    isMultiApporvalLevel = Convert.ToString(obj);
                }
            }

            if (isMultiApporvalLevel == string.Empty)
            {
                string parameterId = "WF_SystemParameter";

                // Reads the global row of the workflow system parameter: organization, account
                // book and accounting policy are all bound to 0, and only the first row returned
                // is used.
                string sql = string.Format("SELECT FParameters FROM {0} WHERE FParameterObjId = @FParameterObjId AND FOrgId = @FOrgId AND FAcctBookId = @FAcctBookId AND FACCTPOLICYID = @FACCTPOLICYID"
                                            , "T_BAS_SysParameter");
                var sqlParameters = new List<SqlParam>();
                sqlParameters.Add(new SqlParam("@FParameterObjId", KDDbType.String, parameterId));
                sqlParameters.Add(new SqlParam("@FOrgId", KDDbType.Int64, 0));
                sqlParameters.Add(new SqlParam("@FAcctBookId", KDDbType.Int64, 0));
                sqlParameters.Add(new SqlParam("@FACCTPOLICYID", KDDbType.Int64, 0));

                String setting = string.Empty;
                using (IDataReader CMLreader = DBUtils.ExecuteReader(Context, sql, sqlParameters))
                {
                    if (CMLreader.Read())
                    {
                        setting = DBReaderUtils.GetString(CMLreader, "FParameters");
                    }
                    CMLreader.Close();
                }

                // For every database type except Oracle and MySQL, the XML string goes through
                // StringUtils.FixedOrcalXMLString before it is parsed.
                if (Context.DatabaseType != DatabaseType.Oracle && Context.DatabaseType != DatabaseType.MySql)
                {
                    setting = StringUtils.FixedOrcalXMLString(setting);
                }

                // A blank setting skips parsing, and a missing MultiApprovalLevelEnable node
                // leaves the value empty; both cases fall through to the "false" default below.
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(setting))
                {
                    XmlDocument xDoc = XmlUtils.LoadSecureXmlDocByStr(setting);
                    XmlElement root = xDoc.DocumentElement;
                    XmlNode xnMLE = root.SelectSingleNode("MultiApprovalLevelEnable");
                    if (xnMLE != null)
                    {
                        isMultiApporvalLevel = xnMLE.InnerText;
                    }
                }
                if (string.IsNullOrWhiteSpace(isMultiApporvalLevel))
                {
                    isMultiApporvalLevel = "false";
                }

                // The resolved value is cached even when it is the default "false", so a database
                // without the parameter is not queried again while the entry stays cached.
                if (cache != null)
                {
                    cache.Put(keyName, isMultiApporvalLevel);
                }
            }

            // Convert.ToBoolean accepts only "true" or "false", ignoring case and surrounding
            // white space, and throws FormatException for any other text held in the XML node or
            // the cache.
            return Convert.ToBoolean(isMultiApporvalLevel);
        }



        /// <summary>
        /// Boolean view of a visibility mask: edit 0x80, view 0x20, new 0x40, list 0x2, group list
        /// 0x400, filter list 0x100, sort list 0x200; the constructor ignores all other bits of the
        /// input.
        /// </summary>
        private class ElementVisible
        {
            public ElementVisible(int value)
            {
                this.IsViewVis = (value & 0x20) == 0x20;
                this.IsEditVis = (value & 0x80) == 0x80;
                this.IsNewVis = (value & 0x40) == 0x40;

                this.IsListVis = (value & 0x2) == 0x2;
                this.IsDefListVis = (value & 0x400) == 0x400;
                this.IsFilterListVis = (value & 0x100) == 0x100;
                this.IsSortListVis = (value & 0x200) == 0x200;
            }

            public bool IsListVis
            {
                get;
                set;
            }

            public bool IsFilterListVis
            {
                get;
                set;
            }

            public bool IsSortListVis
            {
                get;
                set;
            }

            public bool IsDefListVis
            {
                get;
                set;
            }

            public bool IsEditVis
            {
                get;
                set;
            }

            public bool IsViewVis
            {
                get;
                set;
            }

            public bool IsNewVis
            {
                get;
                set;
            }

            /// <summary>
            /// Packs the seven flags back into a mask: 0x1 is set when edit, view or new is set,
            /// and 0x4, 0x8 and 0x10 are always added. For example, only IsEditVis gives 0x1 | 0x80
            /// = 0x81, then 0x81 | 0x1C = 0x9D (157).
            /// </summary>
            public static int GetVisibleValue(ElementVisible elementVisible)
            {
                int visibleValue = 0;

                int count = 0;
                if (elementVisible.IsEditVis || elementVisible.IsNewVis || elementVisible.IsViewVis)
                {
                    //可见性-表单容器权限ID
                    visibleValue = visibleValue | 0x1;
                }
                else
                {
                    visibleValue &= 0x1;
                }
                if (elementVisible.IsListVis)
                {
                    //可见性-普通列表
                    visibleValue = visibleValue | 0x2;
                    count++;
                }
                if (elementVisible.IsFilterListVis)
                {
                    //可见性-过滤列表
                    visibleValue = visibleValue | 0x100;
                    count++;
                }
                if (elementVisible.IsSortListVis)
                {
                    //可见性-排序列表
                    visibleValue = visibleValue | 0x200;
                    count++;
                }
                if (elementVisible.IsDefListVis)
                {
                    //可见性-分组列表
                    visibleValue = visibleValue | 0x400;
                    count++;
                }

                if (elementVisible.IsEditVis)
                {
                    //可见性-单据编辑视图
                    visibleValue = visibleValue | 0x80;
                    count++;
                }
                if (elementVisible.IsViewVis)
                {
                    //可见性-单据详情视图
                    visibleValue = visibleValue | 0x20;
                    count++;
                }
                if (elementVisible.IsNewVis)
                {
                    //可见性-单据新增视图
                    visibleValue = visibleValue | 0x40;
                    count++;
                }
                // When all seven flags are set the mask becomes int.MaxValue, which already has
                // every lower bit set, so the OR that follows leaves it unchanged.
                if (count == 7)
                {
                    visibleValue = int.MaxValue;
                }
                visibleValue = visibleValue | 0x4 | 0x8 | 0x10;
                return visibleValue;
            }
        }

        /// <summary>
        /// Static, so one map from int keys to compare type lists is shared by every instance of
        /// this plug-in class in the process.
        /// </summary>
        private static Dictionary<int, List<CompareType>> _dctCompareType = new Dictionary<int, List<CompareType>>();
    }

}
