// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.BillTypeMapPolicyElement: which source bill types may become which target bill types.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Core.Metadata.ConvertElement
{
    [Serializable]
    public class BillTypeMapPolicyElement : ConvertPolicyElement
    {
        public List<BillTypeMapElement> BillTypeMaps { get; set; } = new List<BillTypeMapElement>();

        protected override string PolicyClassName
        {
            get { return "Kingdee.BOS.App.Core.Convertible.BillTypeMapPolicy"; }
        }

        private static bool IsAll(string id)
        {
            return string.IsNullOrWhiteSpace(id) || string.Equals(id, "(All)", StringComparison.OrdinalIgnoreCase);
        }

        // The maps for one source type (exact pairs first, else the pairs open to every source);
        // noPolicy: the policy pairs nothing; bindCanceled: the source type is paired only with a
        // blank target; cannotSelected: target types that are paired only with other source types.
        public List<BillTypeMapElement> GetCanPushBillTypeMap(string sourceBillTypeId, ref bool noPolicy, ref bool bindCanceled, ref List<string> cannotSelected)
        {
            noPolicy = this.BillTypeMaps.Count == 0;
            List<BillTypeMapElement> exact = this.BillTypeMaps.Where(m => !IsAll(m.SourceBillTypeId) && string.Equals(m.SourceBillTypeId, sourceBillTypeId, StringComparison.OrdinalIgnoreCase)).ToList();
            bindCanceled = exact.Count > 0 && exact.All(m => string.IsNullOrWhiteSpace(m.TargetBillTypeId));
            List<BillTypeMapElement> usable = (exact.Count > 0 ? exact : this.BillTypeMaps.Where(m => IsAll(m.SourceBillTypeId)).ToList())
                .Where(m => !string.IsNullOrWhiteSpace(m.TargetBillTypeId)).ToList();
            HashSet<string> mine = new HashSet<string>(usable.Select(m => m.TargetBillTypeId), StringComparer.OrdinalIgnoreCase);
            cannotSelected = this.BillTypeMaps.Where(m => !IsAll(m.SourceBillTypeId) && !string.IsNullOrWhiteSpace(m.TargetBillTypeId) && !mine.Contains(m.TargetBillTypeId))
                .Select(m => m.TargetBillTypeId).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            return usable;
        }

        // The maps into one target type; canDrawAll: every source type may be drawn; cannotDrawAny:
        // the target type is paired only with blank sources; cannotSelected: source types that are
        // paired only with other target types.
        public List<BillTypeMapElement> GetCanDrawBillTypeMap(string targetBillTypeId, ref bool canDrawAll, ref bool cannotDrawAny, ref List<string> cannotSelected)
        {
            List<BillTypeMapElement> maps = this.BillTypeMaps.Where(m => string.Equals(m.TargetBillTypeId, targetBillTypeId, StringComparison.OrdinalIgnoreCase)).ToList();
            canDrawAll = this.BillTypeMaps.Count == 0 || maps.Any(m => string.Equals(m.SourceBillTypeId, "(All)", StringComparison.OrdinalIgnoreCase));
            cannotDrawAny = !canDrawAll && maps.Count > 0 && maps.All(m => string.IsNullOrWhiteSpace(m.SourceBillTypeId));
            List<BillTypeMapElement> usable = maps.Where(m => !IsAll(m.SourceBillTypeId)).ToList();
            HashSet<string> mine = new HashSet<string>(usable.Select(m => m.SourceBillTypeId), StringComparer.OrdinalIgnoreCase);
            cannotSelected = this.BillTypeMaps.Where(m => !IsAll(m.SourceBillTypeId) && !mine.Contains(m.SourceBillTypeId))
                .Select(m => m.SourceBillTypeId).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            return usable;
        }
    }
}
