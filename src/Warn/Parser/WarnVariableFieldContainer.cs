/*
 * Wraps one warn solution data object and exposes the field lists of its solution and data source
 * business infos. SetWarnVariaFormFiled uses the data source list to attach a matching form field
 * to each warn name variable field, changing the passed objects in place.
 */
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.LlightApp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.App.Core.Warn.Parser
{
    /// <summary>
    /// 预警变量字段容器
    /// </summary>
    public class WarnVariableFieldContainer
    {

        public WarnSoultionData WarnSoultionData { get; private set; }

        public WarnVariableFieldContainer(WarnSoultionData warnSoultionData)
        {
            this.WarnSoultionData = warnSoultionData;
        }

        /// <summary>
        /// 预警变量可选字段
        /// </summary>
        /// <returns></returns>
        public List<Field> GetSolutionFields()
        {
            var fields = this.WarnSoultionData.SolutionBusinessInfo.GetFieldList();
            return fields;
        }

        public List<Field> GetDataSourceFields()
        {
            var fields = this.WarnSoultionData.DataSourceBusinessInfo.GetFieldList();
            return fields;
        }

        public void SetWarnVariaFormFiled(List<WarnNameVariableField> fileds)
        {
            // The data source field list is fetched once, before the loop.
            var formFields = GetDataSourceFields();
            foreach (var filed in fileds)
            {
                // Matches case-insensitively on the variable's Key or its FieldName, and the first
                // matching field wins; when none matches, FormField is set to null, replacing any
                // earlier link.
                var formField = formFields.FirstOrDefault(c => c.Key.Equals(filed.Key, StringComparison.OrdinalIgnoreCase) || c.Key.Equals(filed.FieldName, StringComparison.OrdinalIgnoreCase));
                filed.FormField = formField;
            }
        }

    }
}
