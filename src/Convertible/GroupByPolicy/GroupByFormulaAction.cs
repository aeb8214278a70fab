/*
 * Declares the same grouping inputs and the GroupingData output as the other grouping actions and
 * reports the same Name, so it can sit in the same place in a conversion. It performs no grouping
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Collections;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args;

namespace Kingdee.BOS.App.Core.Convertible.GroupByPolicy
{
    public sealed class GroupByFormulaAction : ConvertLogicalUnit<ConvertGroupByPolicyElement>
    {
        [InputProperty]
        public DynamicObjectCollection SourceData
        { get; set; }

        [InputProperty]
        public BusinessInfo SourceBusinessInfo
        { get; set; }

        [InputProperty]
        public BusinessInfo TargetBusinessInfo
        { get; set; }

        [InputProperty]
        public ConvertPlugInProxy EventProxy
        { get; set; }


        [OutputProperty]
        public IEnumerable<Object> GroupingData
        { get; set; }


        public override string Name
        {
            get { return "GroupingAction"; }
        }

        [InputProperty]
        public int EntryUpperLimitValue { get; set; }

        [InputProperty]
        public string SourceEntryKey
        { get; set; }

        [InputProperty]
        public Kingdee.BOS.Context Context { get; set; }

        public override void Do()
        {
            // Any call to Do throws NotSupportedException, so this class never assigns
            // GroupingData and the caller must handle the exception.
            throw new NotSupportedException();
        }

        private object GetGroupByValue(DataRow row, string groupFormula)
        {
            return groupFormula;
        }
    }

}
