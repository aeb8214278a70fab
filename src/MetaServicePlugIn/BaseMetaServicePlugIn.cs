/*
 * Adjusts form metadata after it is read and pushes preset data after it is saved. After a read it
 * sets the form's StrategyType. That value comes from the T_META_BASEDATATYPE row matching the
 * form Id, or is 0 for forms that are not base data type controls. For run-time metadata in a
 * context that is not multi-org, it also removes a fixed list of bar items from the form menu and
 * the list menu. After a save it regenerates look-up class data and base data type data with their
 * pre-insert data services and applies each item, the latter once for locale 0 and again for each
 * language in use.
 */
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata.ServicePlugIn;
using Kingdee.BOS.Core.Metadata.ServicePlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.BarElement;
using Kingdee.BOS.Core.Metadata.ElementMetadata;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Core.PreInsertData;
using Kingdee.BOS.Core.Metadata.PreInsertData;

namespace Kingdee.BOS.App.Core.MetaServicePlugIn
{
    /// <summary>
    /// 基础服务元数据插件
    /// </summary>
    public class BaseMetaServicePlugIn : FormMetaServicePlugIn
    {
        /// <summary>
        /// Keys of the bar items that RemoveSpecialBar deletes from both the form menu and the list
        /// menu; a key that a menu does not contain is simply skipped for that menu.
        /// </summary>
        private static readonly string[] _removeBarNameList = new string[] { "tbAllocate", "tbCancelAllocate", "tbIssue",
            "tbCancelIssue", "tbAllocateInquire","tbUnAllocate", "tbAutoAllocInfo", "tbAllocateLogView"};

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="domainModel"></param>
        public BaseMetaServicePlugIn(Context ctx, DomainModel domainModel)
            : base(ctx, domainModel)
        {
        }

        /// <summary>
        /// 读取后处理
        /// </summary>
        /// <param name="e"></param>
        public override void AfterRead(AfterReadArgs e)
        {
            base.AfterRead(e);
            // Metadata is cast directly, so this plug-in expects FormMetadata; any other metadata
            // type throws InvalidCastException here.
            Form form = ((Kingdee.BOS.Core.Metadata.FormMetadata)Metadata).BusinessInfo.GetForm();
            // 创建所属类型
            CreateStrategyTypeValue(form);
            //移除特定功能按钮
            RemoveSpecialBar();
        }

        private void CreateStrategyTypeValue(Form form)
        {
            // Forms that are not base data type controls get StrategyType 0 without any database
            // query.
            if (!form.IsBaseDataTypeControl)
            {
                form.StrategyType = 0;
                return;
            }
            // Only the constant table name is formatted into the SQL text; the form Id goes in as
            // the @FNumber parameter.
            string sql = string.Format("SELECT FStrategyType FROM {0} WHERE FNumber=@FNumber", "T_META_BASEDATATYPE");
            List<SqlParam> paramList = new List<SqlParam> { new SqlParam("@FNumber", KDDbType.String, form.Id) };
            object obj = DBUtils.ExecuteScalar(Context, sql, paramList);
            // ExecuteScalar yields the first column of the first row; when no row matches, the
            // result is null and StrategyType keeps whatever value it already had.
            if (obj != null)
            {
                form.StrategyType = Convert.ToInt32(obj);
            }
        }

        private void RemoveSpecialBar()
        {
            Kingdee.BOS.Core.Metadata.FormMetadata metadata = (Kingdee.BOS.Core.Metadata.FormMetadata)Metadata;
            // Design-time metadata keeps every bar item; only run-time metadata is trimmed.
            if (!metadata.RunTime)
            {
                return;
            }
            // In a multi-org context the bar items stay, so removal happens only for single-org
            // contexts.
            if (Context.IsMultiOrg)
            {
                return;
            }
            BarDataManager brm = ((Kingdee.BOS.Core.Metadata.FormMetadata)Metadata).GetLayoutInfo().GetFormAppearance().Menu;
            BarDataManager brm2 = ((Kingdee.BOS.Core.Metadata.FormMetadata)Metadata).GetLayoutInfo().GetFormAppearance().ListMenu;
            // Removes the named item and returns true when the manager finds it; otherwise it
            // leaves the menu as it is and returns false.
            Func<BarDataManager, string, bool> removeFunc = (barManager, barName) =>
            {
                Kingdee.BOS.Core.Metadata.BarElement.BarItem bi = barManager.GetBarItem(barName);
                if (bi != null)
                {
                    barManager.RemoveBarItem(bi);
                    return true;
                }
                return false;
            };
            if (_removeBarNameList != null && _removeBarNameList.Length != 0)
            {
                // Either menu may be null; a missing one is skipped, while the other is still
                // trimmed for every listed key.
                bool notNullBrm = brm != null;
                bool notNullBrm2 =brm2 != null ;
                for (int i = 0; i < _removeBarNameList.Length; i++)
                {
                    string barName = _removeBarNameList[i];
                    if (notNullBrm)
                    {
                        removeFunc(brm, barName);
                    }
                    if (notNullBrm2)
                    {
                        removeFunc(brm2, barName);
                    }
                }
            }
        }

        public override void AfterSave(EventArgs eventArgs)
        {
            // Base save handling runs first, then look-up class data is synced before base data
            // type data.
            base.AfterSave(eventArgs);

            //保存控件类型的时候同步控件类型信息
            UpdateLookUpClass();
            UpdateBaseDataType();
        }

        private void UpdateLookUpClass()
        {
            LookUpObjectPIDService pidService = new LookUpObjectPIDService();
            IEnumerable<IPreInsertData> pidDatas = pidService.Generate(Context, Metadata as FormMetadata, 0);
            // A null result means there is nothing to apply for this form.
            if (pidDatas == null)
            {
                return;
            }
            foreach (IPreInsertData item in pidDatas)
            {
                pidService.ExecuteUpdate(Context, item, false);
            }
        }

        private void UpdateBaseDataType()
        {
            BaseDataTypePIDService pidService = new BaseDataTypePIDService();
            IEnumerable<IPreInsertData> pidDatas = pidService.Generate(Context, Metadata as FormMetadata, 0);
            // If the locale-0 pass generates null, the method returns before the per-language
            // passes, so no language is updated either.
            if (pidDatas == null)
            {
                return;
            }
            foreach (IPreInsertData item in pidDatas)
            {
                pidService.ExecuteUpdate(Context, item, false);
            }
            //多语言
            foreach (int lcId in Context.UseLanguageIds)
            {
                // For each language id in Context.UseLanguageIds, the data is generated again for
                // that locale and applied the same way, after the locale-0 pass.
                pidDatas = pidService.Generate(Context, Metadata as FormMetadata, lcId);
                foreach (IPreInsertData item in pidDatas)
                {
                    pidService.ExecuteUpdate(Context, item, false);
                } 
            }
        }
    }
}
