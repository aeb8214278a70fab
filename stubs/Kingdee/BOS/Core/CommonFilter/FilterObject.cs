// Stand-in for the platform's Kingdee.BOS.Core.CommonFilter.FilterObject: a filter: the fields it may compare and the rows its setting holds; the setting is a JSON array of rows
// ({"LeftBracket", "FieldName", "CompareType" (an id of the metadata's comparisons), "Value", "RightBracket", "Logic" (AND or OR)}), matched against the fields added before it.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Kingdee.BOS.Core.CommonFilter
{
    public class FilterObject
    {
        private string _setting;

        public FilterMetaData FilterMetaData { get; set; } = new FilterMetaData();

        public List<FilterField> FilterFields { get; } = new List<FilterField>();

        public List<FilterRow> FilterRows { get; } = new List<FilterRow>();

        public string SelectEntity { get; private set; }

        // Put before the message of an error met while reading the filter.
        public string ExceptionMsg { get; set; }

        public string Setting
        {
            get { return this._setting; }
            set
            {
                this._setting = value;
                this.FilterRows.Clear();
                if (string.IsNullOrWhiteSpace(value))
                {
                    return;
                }
                foreach (JObject item in JArray.Parse(value).OfType<JObject>())
                {
                    string fieldName = (string)item["FieldName"];
                    FilterField filterField = this.FilterFields.FirstOrDefault(f => string.Equals(f.FieldName, fieldName, StringComparison.OrdinalIgnoreCase))
                        ?? this.FilterFields.FirstOrDefault(f => string.Equals(f.Key, fieldName, StringComparison.OrdinalIgnoreCase));
                    if (filterField == null)
                    {
                        continue;
                    }
                    string compareId = (string)item["CompareType"];
                    string logic = (string)item["Logic"];
                    this.FilterRows.Add(new FilterRow
                    {
                        LeftBracket = (string)item["LeftBracket"] ?? string.Empty,
                        FilterField = filterField,
                        CompareType = this.FilterMetaData == null ? null : this.FilterMetaData.CompareTypes.FirstOrDefault(c => string.Equals(c.Id, compareId ?? filterField.DefaultCompareID, StringComparison.OrdinalIgnoreCase)),
                        Value = (string)item["Value"],
                        RightBracket = (string)item["RightBracket"] ?? string.Empty,
                        Logic = string.Equals(logic, "OR", StringComparison.OrdinalIgnoreCase) || logic == "1" ? LogicOperate.OR : LogicOperate.AND
                    });
                }
            }
        }

        public void AddField(FilterField field)
        {
            this.FilterFields.Add(field);
        }

        public void AddFilterRow(FilterRow row)
        {
            this.FilterRows.Add(row);
        }

        public void SetSelectEntity(string entityKeys)
        {
            this.SelectEntity = entityKeys;
        }

        public string GetFilterSQLString(Context ctx, DateTime? now)
        {
            return new FilterSqlBuilder(ctx, now).BuildFilterSQL(this, true, true);
        }
    }
}
