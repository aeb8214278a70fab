/*
 * Fixes the order in which a write-back unit runs. The base write-back always runs first. Then,
 * only if CanWriteback allows, three abstract steps run against the loaded source document.
 * DoTaskBefore and DoTaskLast receive the rows found under the FBillHead entity key. DoTask
 * receives the rows of the entity that owns the control field. This lets subclasses gather
 * per-document state before the entry pass and apply it afterwards. CustomReadFields adds the
 * tracker's write field to whatever the base class already loads.
 */
using Kingdee.BOS.App.Core.PlugInProxy;
using Kingdee.BOS.App.Core.StateTracker.DataEntities;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Bill.PlugIn.WriteBackArgs;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm;
using Kingdee.BOS.App.Core.Utils;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Metadata.StatusElement;

namespace Kingdee.BOS.App.Core.StateTracker.WriteBackLogicUnit
{
    /// <summary>
    /// 单据回写关闭逻辑
    /// </summary>
    public abstract class AbstractBillWritebackLogic : AbstractWriteBackLogicUnit
    {
        /// <summary>
        /// 业务逻辑执行前处理
        /// </summary>
        /// <param name="dataEntity"></param>
        protected abstract void DoTaskBefore(ExtendedDataEntity[] dataEntity);
        /// <summary>
        /// 业务逻辑处理(同时统一处理单据头表和单据体的状态项)
        /// </summary>
        /// <param name="entryData"></param>
        protected abstract void DoTask(ExtendedDataEntity[] entryData);
        /// <summary>
        /// 业务逻辑执行后处理
        /// </summary>
        /// <param name="dataEntity"></param>
        protected abstract void DoTaskLast(ExtendedDataEntity[] dataEntity);
        /// <summary>
        /// 自定义读取字段元数据
        /// </summary>
        /// <returns></returns>
        public override Field[] CustomReadFields()
        {
            // Base fields are kept and the write field is appended, so subclasses calling this get
            // both.
            var lstFields = base.CustomReadFields().ToList();
            AddFieldElement(lstFields, this.SourceBillTrackerInfo.WriteFieldKey);
            return lstFields.ToArray();
        }

        /// <summary>
        /// 业务回写逻辑(装饰器类),先执行基类操作,在执行具体业务操作
        /// </summary>
        /// <param name="sourceEntitySet"></param>
        /// <param name="filterRowsBySource"></param>
        public sealed override void WriteBack(ExtendedDataEntitySet sourceEntitySet, IEnumerable<StateTrackerRow> filterRowsBySource)
        {
            // The base write-back runs whatever CanWriteback returns; only the subclass steps are
            // gated.
            base.WriteBack(sourceEntitySet, filterRowsBySource);
            //根据单据状态变量是否可回写标识 判断
            if (CanWriteback)
            {
                HandleWritebackLogic(sourceEntitySet);
            }
        }

        /// <summary>
        /// 获取是否进行回写标志
        /// </summary>
        protected virtual bool CanWriteback { get { return true; } }

        /// <summary>
        /// 业务回写逻辑
        /// </summary>
        /// <param name="sourceEntitySet"></param>
        protected void HandleWritebackLogic(ExtendedDataEntitySet sourceEntitySet)
        {
            // The control field's entity decides which rows DoTask sees; when that entity is the
            // header, DoTask also receives header rows.
            string key = ControlField.EntityKey;
            Entity sourceEntity = SourceBusinessInfo.GetEntity(key);
            var dataEntitys = sourceEntitySet.FindByEntityKey("FBillHead");

            // 执行前准备工作 
            this.DoTaskBefore(dataEntitys);

            // The step order matters: DoTaskBefore sets up header state, DoTask updates it row by
            // row, and DoTaskLast applies it.
            var data = sourceEntitySet.FindByEntityKey(sourceEntity.Key);

            //单据体回写
            this.DoTask(data);

            //单据头、体都做完回写之后再执行

            // 执行完成后处理
            this.DoTaskLast(dataEntitys);
        }
    }
}
