/*
 * Corrects rounding tails left when a conversion splits one source entry across several target
 * entries or merges several source entries into one target entry. HandlerTailDiff resets state
 * through Init, then for each valid field map builds a TailDiff and runs HandlerSplit and
 * HandlerMerge. These adjust tails at once when factor totals already match, and otherwise queue
 * TailDiffRow items. HanderDiff settles queued rows against target entries from earlier
 * conversions, found via GetHisLinkIds and GetHisObjs, then refreshes linked summary fields and
 * writes the notes collected by SetMarkRecordField.
 */
using Kingdee.BOS.App.Core.BusinessFlow;
using Kingdee.BOS.App.Core.BusinessFlow.Repositories;
using Kingdee.BOS.App.Core.Utils;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text;

namespace Kingdee.BOS.App.Core.Convertible.TailDiffPolicy
{
    /// <summary>
    /// Holds the state of a single HandlerTailDiff call in instance fields. Init replaces them at
    /// the start of each call, so one instance must not serve two calls at once, and _dicRecord and
    /// SummaryDiffs belong only to the call that filled them.
    /// </summary>
    internal class TailDiffHelper
    {
        /// <summary>
        /// TailDiff entries whose target tails were changed. An entry is added once per adjusted
        /// row, so it can appear several times. HanderDiff uses it to refresh summary fields.
        /// </summary>
        private List<TailDiff> SummaryDiffs;

        /// <summary>
        /// Checkbox set to 1 on each adjusted target object. It is null when the policy's mark key
        /// names no checkbox field, and then marking is skipped.
        /// </summary>
        private Kingdee.BOS.Core.Metadata.FieldElement.CheckBoxField _markField;

        /// <summary>
        /// Text field that receives the adjustment notes. It is null likewise, and then no notes
        /// are collected.
        /// </summary>
        private Kingdee.BOS.Core.Metadata.FieldElement.TextField _recordField;

        private StringBuilder _sMsg;

        /// <summary>
        /// Becomes true as soon as any tail value is changed, and is returned by HandlerTailDiff.
        /// </summary>
        private bool _isCorretTailDiff;

        /// <summary>
        /// Notes per adjusted target object. SetMarkRecordField appends them, and the end of
        /// HanderDiff writes them to _recordField.
        /// </summary>
        private Dictionary<DynamicObject, StringBuilder> _dicRecord;

        /// <summary>
        /// Set by Init. Its first character prefixes the record text.
        /// </summary>
        public TailDiffType _diffType;

        /// <summary>
        /// tsData maps each target object to the source entries it came from. Targets with one
        /// source feed HandlerSplit and targets with several feed HandlerMerge, so per field map
        /// each target is examined by only one of the two. srcEntryPkPropertyName names the source
        /// entry key used for grouping and for finding earlier links. Returns true when at least
        /// one tail value was changed.
        /// </summary>
        public bool HandlerTailDiff(Kingdee.BOS.Context ctx, Kingdee.BOS.Core.Metadata.ConvertElement.TailDiffType diffType, BusinessInfo tBInfo, BusinessInfo sBInfo, Dictionary<DynamicObject, IEnumerable<DynamicObject>> tsData, List<DynamicObject> headObjs, ConvertTailDiffPolicyElement tailDiffPolicy, string srcEntryPkPropertyName)
        {
            Init(tBInfo, tailDiffPolicy, diffType);
            List<TailDiff> lstTailDiff = new List<TailDiff>();
            SummaryDiffs = new List<TailDiff>();
            // Base factors are shared by every field map; invalid or unresolved ones are dropped.
            List<TailBaseFactor> lstBase = GetBaseFactors(sBInfo, tBInfo, tailDiffPolicy.BaseFieldMaps);
            foreach (TailFieldMapElement m in tailDiffPolicy.FieldMaps)
            {
                // Maps missing any of the four factor or tail keys are skipped.
                if (!ValidFactorConfig(m))
                {
                    continue;
                }
                Field targetFactorField = tBInfo.GetField(m.TargetFactorFieldKey);
                Field targetTailField = tBInfo.GetField(m.TargetTailFieldKey);
                Field sourceFactorField = sBInfo.GetField(m.SourceFactorFieldKey);
                Field sourceTailField = sBInfo.GetField(m.SourceTailFieldKey);
                TailDiff tailDiff = new TailDiff(sourceFactorField, sourceTailField, targetFactorField, targetTailField, lstBase, m);
                // Both methods add rows whose factor totals did not match to tailDiff.Rows; only
                // maps left with such rows go on to the history check.
                HandlerSplit(tailDiff, tsData, srcEntryPkPropertyName);
                HandlerMerge(tailDiff, tsData, srcEntryPkPropertyName);
                if (tailDiff.Rows.Count > 0)
                {
                    lstTailDiff.Add(tailDiff);
                }
            }
            // Called even when no rows are pending, because it also refreshes summary fields and
            // writes record text for adjustments split and merge already made.
            HanderDiff(ctx, tBInfo, sBInfo, lstTailDiff, headObjs, tsData);
            return _isCorretTailDiff;
        }

        /// <summary>
        /// Settles rows whose factor totals did not match within the current batch by adding in the
        /// quantities of target entries created from the same sources earlier. Table definitions
        /// come from the first TailDiff's factor fields only, so all maps are treated as living on
        /// those source and target entities.
        /// </summary>
        private void HanderDiff(Kingdee.BOS.Context ctx, BusinessInfo tBInfo, BusinessInfo sBInfo, List<TailDiff> lstDiff, List<DynamicObject> headObjs, Dictionary<DynamicObject, IEnumerable<DynamicObject>> tsData)
        {
            if (lstDiff.Count > 0)
            {
                TailDiff firstDiff = lstDiff.First();
                TableDefine sTableDefine = GetTableDefine(ctx, sBInfo, firstDiff.SFactorField.EntityKey);
                TableDefine tTableDefine = GetTableDefine(ctx, tBInfo, firstDiff.TFactorField.EntityKey);
                List<long> lstIds = new List<long>();
                lstDiff.ForEach(delegate (TailDiff x)
                {
                    x.Rows.ForEach(delegate (TailDiffRow p)
                    {
                        // Collects every source entry id of every pending row; duplicates are
                        // removed later in GetHisLinkIds.
                        lstIds.AddRange(p.FSEntryIds);
                        ObjectUtils.Object2Int64(p.TDynObj[0]);
                    });
                });
                // Maps each source entry id to the ids of earlier target entries, excluding
                // targets in the current batch.
                Dictionary<long, List<long>> dicSTIds = GetHisLinkIds(ctx, lstIds, sTableDefine, tTableDefine, tsData);
                // If no earlier conversion links exist, the pending rows cannot be settled. The
                // history handling is skipped, while the header total refresh and the record
                // text written below still run.
                if (dicSTIds.Count > 0)
                {
                List<string> lstEntryStr = new List<string>();
                // Key property name in the loaded objects: entity key, underscore, entry key field
                // name. It is also the first field requested.
                string entryPkStr = firstDiff.TFactorField.Entity.Key + "_" + firstDiff.TFactorField.Entity.EntryPkFieldName;
                lstEntryStr.Add(entryPkStr);
                // Builds the distinct list of fields to load: the key, then each map's target
                // factor and tail fields.
                foreach (TailDiff tailDiff in lstDiff)
                {
                    if (tailDiff.Rows.Count <= 0)
                    {
                        continue;
                    }
                    string factorStr = tailDiff.TFactorField.Key;
                    string tailStr = tailDiff.TTailField.Key;
                    if (!lstEntryStr.Contains(factorStr))
                    {
                        lstEntryStr.Add(factorStr);
                    }
                    if (!lstEntryStr.Contains(tailStr))
                    {
                        lstEntryStr.Add(tailStr);
                    }
                }
                List<long> lstTIds = new List<long>();
                foreach (KeyValuePair<long, List<long>> sourceTargetIds in dicSTIds)
                {
                    lstTIds.AddRange(sourceTargetIds.Value);
                }
                // Loads all earlier target entries in one query, with only the listed fields.
                DynamicObjectCollection hisObjs = OrmUtil.GetDynObjs(ctx, tBInfo.GetForm().Id, entryPkStr, lstTIds, lstEntryStr);
                foreach (TailDiff tailDiff in lstDiff)
                {
                    List<TailDiffRow> lstRemoveRows = new List<TailDiffRow>();
                    foreach (TailDiffRow row in tailDiff.Rows)
                    {
                        // Rows whose source tail is zero are neither adjusted nor removed.
                        if (!(row.STailValue == 0m))
                        {
                            // Null when the row's sources have no earlier targets, or when one of
                            // those targets is also linked to another pending source. Such rows
                            // are also left untouched.
                            IEnumerable<DynamicObject> hisDynObjs = GetHisObjs(row, dicSTIds, hisObjs, entryPkStr);
                            if (hisDynObjs != null)
                            {
                                decimal tFactorSumValue = 0m;
                                decimal tTailSumValue = 0m;
                                foreach (DynamicObject hisDynObj in hisDynObjs)
                                {
                                    decimal hisFactorValue = ObjectUtils.ToDecimal(hisDynObj[tailDiff.TFactorField.Key], 0m);
                                    HandlerNegativeBusiness(tailDiff, ref hisFactorValue);
                                    tFactorSumValue += hisFactorValue;
                                    decimal hisTailValue = ObjectUtils.ToDecimal(hisDynObj[tailDiff.TTailField.Key], 0m);
                                    HandlerNegativeBusiness(tailDiff, ref hisTailValue);
                                    tTailSumValue += hisTailValue;
                                }
                                // Example: source factor 3, tail 10.00; two earlier targets with
                                // factor 1 and tail 3.33 each; current target factor 1 and tail
                                // 3.33. Factors give 2+1=3, so the source is fully converted.
                                // Tails give 6.66+3.33=9.99, so the difference is 0.01 and the
                                // current tail becomes 3.34. If the factors did not add up, the
                                // row would be dropped without adjustment.
                                if (tFactorSumValue + row.TFactorValue != row.SFactorValue)
                                {
                                    lstRemoveRows.Add(row);
                                }
                                else if (tTailSumValue + row.TTailValue != row.STailValue)
                                {
                                    _isCorretTailDiff = true;
                                    // Reads the raw stored value because row.TTailValue may
                                    // already be sign-flipped. The difference is flipped back to
                                    // the stored sign before it is added.
                                    decimal currentTailValue = ObjectUtils.ToDecimal(tailDiff.TTailField.DynamicProperty.GetValue(row.TDynObj), 0m);
                                    decimal tailValueDiff = row.STailValue - tTailSumValue - row.TTailValue;
                                    HandlerNegativeBusiness(tailDiff, ref tailValueDiff);
                                    tailDiff.TTailField.DynamicProperty.SetValue(row.TDynObj, tailValueDiff + currentTailValue);
                                    SummaryDiffs.Add(tailDiff);
                                    SetMarkRecordField(row.TDynObj, tailDiff.TTailField, _markField, _recordField, tailValueDiff);
                                }
                                else
                                {
                                    lstRemoveRows.Add(row);
                                }
                            }
                        }
                    }
                    // Rows are removed after the loop, because removing them from tailDiff.Rows
                    // while enumerating it would throw.
                    foreach (TailDiffRow removedRow in lstRemoveRows)
                    {
                        tailDiff.Rows.Remove(removedRow);
                    }
                }
                }
            }
            // Runs even when no history was processed, because split and merge can also fill
            // SummaryDiffs.
            if (SummaryDiffs.Count > 0)
            {
                foreach (TailDiff summaryDiff in SummaryDiffs)
                {
                    // Only decimal tail fields with a summary link field have a total to refresh.
                    DecimalField deciTailField = summaryDiff.TTailField as DecimalField;
                    if (deciTailField == null || ObjectUtils.IsNullOrEmptyOrWhiteSpace(deciTailField.SummaryLinkField))
                    {
                        continue;
                    }
                    Field sumField = tBInfo.GetField(deciTailField.SummaryLinkField);
                    if (sumField == null)
                    {
                        continue;
                    }
                    // A summary field on a sub-head entity is stored in the first row of that
                    // sub-head collection; otherwise it is on the head object itself.
                    bool isSubHeadSum = sumField.Entity is SubHeadEntity;
                    foreach (DynamicObject headObj in headObjs)
                    {
                        // Every head object gets its total recomputed, not only those whose rows
                        // changed. Enumerable.First throws if the sub-head collection is empty.
                        DynamicObject tDynObj = (isSubHeadSum ? Enumerable.First(headObj[sumField.Entity.EntryName] as DynamicObjectCollection) : headObj);
                        DynamicObjectCollection sumCol = headObj[summaryDiff.TTailField.Entity.EntryName] as DynamicObjectCollection;
                        // The total is the tail field summed over all rows of its entry collection
                        // in this head, read by PropertyName.
                        decimal tValue = sumCol.Sum((DynamicObject p) => ObjectUtils.ToDecimal(p[deciTailField.PropertyName], 0m));
                        sumField.DynamicProperty.SetValue(tDynObj, tValue);
                    }
                }
            }
            // _dicRecord only has entries when _recordField is not null, so this write never runs
            // without a record field. Each object's notes are prefixed with the first character of
            // the diff type name and a colon.
            foreach (KeyValuePair<DynamicObject, StringBuilder> record in _dicRecord)
            {
                string recordValue = _diffType.ToString().Substring(0, 1) + ":" + record.Value.ToString();
                _recordField.DynamicProperty.SetValue(record.Key, recordValue);
            }
        }

        /// <summary>
        /// Handles targets built from several source entries. When the target factor equals the sum
        /// of the source factors, the target tail is set to the sum of the source tails. Otherwise
        /// a row holding both totals and all source ids is queued for the history check.
        /// </summary>
        private void HandlerMerge(TailDiff tailDiff, Dictionary<DynamicObject, IEnumerable<DynamicObject>> tsData, string srcPkPropertyName)
        {
            List<KeyValuePair<DynamicObject, IEnumerable<DynamicObject>>> multiSources = (from x in tsData
                                                                                          where x.Value.Count() > 1
                                                                                          select x).ToList();
            foreach (KeyValuePair<DynamicObject, IEnumerable<DynamicObject>> mapKV in multiSources)
            {
                // The target is checked against all its sources for equal base factor values. On a
                // mismatch it is skipped entirely, not queued.
                if (!ValidBaseFactor(tailDiff, mapKV.Value, new List<DynamicObject>
                {
                    mapKV.Key
                }))
                {
                    continue;
                }
                // Target values are sign-flipped for negative business so they compare with source
                // values, which are read as stored.
                decimal tFactorValue = ObjectUtils.ToDecimal(tailDiff.TFactorField.DynamicProperty.GetValue(mapKV.Key), 0m);
                HandlerNegativeBusiness(tailDiff, ref tFactorValue);
                decimal tTailValue = ObjectUtils.ToDecimal(tailDiff.TTailField.DynamicProperty.GetValue(mapKV.Key), 0m);
                HandlerNegativeBusiness(tailDiff, ref tTailValue);
                decimal tmpSFactorValueSum = 0m;
                decimal tmpSTailValueSum = 0m;
                List<long> entryIds = new List<long>();
                foreach (DynamicObject entry in mapKV.Value)
                {
                    decimal sFactorValue = ObjectUtils.ToDecimal(entry[tailDiff.SFactorField.Key], 0m);
                    tmpSFactorValueSum += sFactorValue;
                    decimal sTailValue = ObjectUtils.ToDecimal(entry[tailDiff.STailField.Key], 0m);
                    tmpSTailValueSum += sTailValue;
                    entryIds.Add(ObjectUtils.Object2Int64(entry[srcPkPropertyName]));
                }
                // Example: sources with factors 1 and 2 and tails 1.11 and 2.22; target factor 3
                // and tail 3.34. Factors match but tails 3.33 and 3.34 differ, so the recorded
                // difference is -0.01 and the target tail is set to 3.33.
                if (tFactorValue == tmpSFactorValueSum)
                {
                    if (tmpSTailValueSum != tTailValue)
                    {
                        _isCorretTailDiff = true;
                        decimal tailDiffValue = tmpSTailValueSum - tTailValue;
                        // The new value and the difference are both flipped back to the target's
                        // sign before writing. The target tail is overwritten, not incremented.
                        HandlerNegativeBusiness(tailDiff, ref tmpSTailValueSum);
                        HandlerNegativeBusiness(tailDiff, ref tailDiffValue);
                        tailDiff.TTailField.DynamicProperty.SetValue(mapKV.Key, tmpSTailValueSum);
                        SummaryDiffs.Add(tailDiff);
                        SetMarkRecordField(mapKV.Key, tailDiff.TTailField, _markField, _recordField, tailDiffValue);
                    }
                    continue;
                }
                TailDiffRow row = new TailDiffRow();
                row.SFactorValue = tmpSFactorValueSum;
                row.STailValue = tmpSTailValueSum;
                row.TFactorValue = tFactorValue;
                row.TTailValue = tTailValue;
                row.TDynObj = mapKV.Key;
                row.FSEntryIds = entryIds;
                tailDiff.Rows.Add(row);
            }
        }

        /// <summary>
        /// Handles one source entry copied into one or more targets. Targets with a single source
        /// are grouped by that source's key. When the group's factor sum equals the source factor,
        /// any tail difference is added to the last target in the group; otherwise a row is queued
        /// with the source values and the target sums.
        /// </summary>
        private void HandlerSplit(TailDiff tailDiff, Dictionary<DynamicObject, IEnumerable<DynamicObject>> tsData, string srcPkPropertyName)
        {
            // A group may hold a single target; it is still checked, so a difference on a single
            // copy is also corrected.
            List<IGrouping<long, KeyValuePair<DynamicObject, IEnumerable<DynamicObject>>>> multiTargets = (from x in tsData
                                                                                                           where x.Value.Count() == 1
                                                                                                           select x).GroupBy(delegate (KeyValuePair<DynamicObject, IEnumerable<DynamicObject>> x)
                                                                                                           {
                                                                                                               return ObjectUtils.Object2Int64(x.Value.First()[srcPkPropertyName]);
                                                                                                           }).ToList();
            foreach (IGrouping<long, KeyValuePair<DynamicObject, IEnumerable<DynamicObject>>> targetGroObj in multiTargets)
            {
                // All targets in a group share the same source entry, so the first target's source
                // list stands for the whole group.
                IEnumerable<DynamicObject> lstTargetObj = targetGroObj.First().Value;
                if (!ValidBaseFactor(tailDiff, lstTargetObj, from x in targetGroObj
                                                             select x.Key))
                {
                    continue;
                }
                DynamicObject srcObj = lstTargetObj.First();
                long entryId = targetGroObj.Key;
                decimal tSFactorValue = ObjectUtils.ToDecimal(srcObj[tailDiff.SFactorField.Key], 0m);
                decimal tSTailValue = ObjectUtils.ToDecimal(srcObj[tailDiff.STailField.Key], 0m);
                decimal tmpTFactorValueSum = 0m;
                decimal tmpTTailValueSum = 0m;
                decimal lastTTailValue = 0m;
                int idx = 0;
                DynamicObject lastTargetObj = null;
                foreach (KeyValuePair<DynamicObject, IEnumerable<DynamicObject>> targetKV in targetGroObj)
                {
                    idx++;
                    decimal tFactorValue = ObjectUtils.ToDecimal(tailDiff.TFactorField.DynamicProperty.GetValue(targetKV.Key), 0m);
                    HandlerNegativeBusiness(tailDiff, ref tFactorValue);
                    decimal tTailValue = ObjectUtils.ToDecimal(tailDiff.TTailField.DynamicProperty.GetValue(targetKV.Key), 0m);
                    HandlerNegativeBusiness(tailDiff, ref tTailValue);
                    // The target seen last in group order receives any correction.
                    if (targetGroObj.Count() == idx)
                    {
                        lastTTailValue = tTailValue;
                        lastTargetObj = targetKV.Key;
                    }
                    tmpTFactorValueSum += tFactorValue;
                    tmpTTailValueSum += tTailValue;
                }
                // Example: source factor 3, tail 10.00, split into three targets with factor 1 and
                // tail 3.33. Factors sum to 3 and tails to 9.99, so 0.01 goes to the last target,
                // which becomes 3.34. For negative business the targets hold -3.33, read as 3.33;
                // the difference and the last value are flipped back, and -3.34 is written.
                if (tSFactorValue == tmpTFactorValueSum)
                {
                    if (tmpTTailValueSum != tSTailValue)
                    {
                        _isCorretTailDiff = true;
                        decimal tailDiffValue = tSTailValue - tmpTTailValueSum;
                        HandlerNegativeBusiness(tailDiff, ref tailDiffValue);
                        HandlerNegativeBusiness(tailDiff, ref lastTTailValue);
                        tailDiff.TTailField.DynamicProperty.SetValue(lastTargetObj, lastTTailValue + tailDiffValue);
                        SummaryDiffs.Add(tailDiff);
                        SetMarkRecordField(lastTargetObj, tailDiff.TTailField, _markField, _recordField, tailDiffValue);
                    }
                    continue;
                }
                TailDiffRow row = new TailDiffRow();
                row.SFactorValue = tSFactorValue;
                row.STailValue = tSTailValue;
                row.TFactorValue = tmpTFactorValueSum;
                row.TTailValue = tmpTTailValueSum;
                // The last target is the object the history step adjusts if this row is later
                // settled.
                row.TDynObj = lastTargetObj;
                row.FSEntryIds.Add(entryId);
                tailDiff.Rows.Add(row);
            }
        }

        /// <summary>
        /// Flips the sign in place when the map marks negative business. It is used both when
        /// reading target values and when writing differences back; applying it twice restores the
        /// original value.
        /// </summary>
        private void HandlerNegativeBusiness(TailDiff tailDiff, ref decimal vValue)
        {
            if (tailDiff.TailDiffMap.IsNegativeBusiness)
            {
                vValue = -vValue;
            }
        }

        /// <summary>
        /// Returns the earlier target entries linked to the row's source entries. Returns null when
        /// there are none, or when any of them is also linked to a pending source outside this row,
        /// because that target's quantity cannot be assigned to this row alone.
        /// </summary>
        private IEnumerable<DynamicObject> GetHisObjs(TailDiffRow row, Dictionary<long, List<long>> dicSTIds, DynamicObjectCollection hisObjs, string entryPkName)
        {
            List<long> sIds = row.FSEntryIds;
            List<long> hisIds = new List<long>();
            List<long> otherHisIds = new List<long>();
            foreach (KeyValuePair<long, List<long>> stid in dicSTIds)
            {
                if (sIds.Contains(stid.Key))
                {
                    hisIds.AddRange(stid.Value);
                }
                else
                {
                    otherHisIds.AddRange(stid.Value);
                }
            }
            if (hisIds.Count == 0)
            {
                return null;
            }
            if (Enumerable.Any(hisIds, (long x) => otherHisIds.Contains(x)))
            {
                return null;
            }
            // Filters the loaded objects by their key. ToList fixes the result before the caller
            // sums it.
            return Enumerable.Where(hisObjs, (DynamicObject x) => hisIds.Contains(ObjectUtils.Object2Int64(x[entryPkName]))).ToList();
        }

        /// <summary>
        /// Looks up the business flow table definition for the given entity of the form.
        /// </summary>
        private TableDefine GetTableDefine(Kingdee.BOS.Context ctx, BusinessInfo bInfo, string entityKey)
        {
            BusinessFlowMetadataReader businessMetadataReader = new BusinessFlowMetadataReader(ctx);
            return businessMetadataReader.GetTableDefine(bInfo.GetForm().Id, entityKey, true);
        }

        /// <summary>
        /// Queries business flow link tables for rows whose source id is one of sIds and returns
        /// each source id with its target ids. Targets whose id is in the current batch are left
        /// out so they are not counted twice. Those ids are read from index 0 of each target object
        /// in tsData.
        /// </summary>
        private Dictionary<long, List<long>> GetHisLinkIds(Kingdee.BOS.Context ctx, IEnumerable<long> sIds, TableDefine sTableDefine, TableDefine tTableDefine, Dictionary<DynamicObject, IEnumerable<DynamicObject>> tsData)
        {
            Dictionary<long, List<long>> result = new Dictionary<long, List<long>>();
            List<long> sLinkIds = sIds.Distinct().ToList();
            Dictionary<long, int> tIds = Enumerable.Distinct<long>(Enumerable.Select<KeyValuePair<DynamicObject, IEnumerable<DynamicObject>>, long>(tsData, (KeyValuePair<DynamicObject, IEnumerable<DynamicObject>> x) => ObjectUtils.Object2Int64(x.Key[0]))).ToDictionary((long x) => x, (long x) => 0);
            using (new SessionScope())
            {
                BFHisDataRepository hisRep = new BFHisDataRepository(ctx);
                // Each tuple gives a link table to search and whether it is matched by table
                // sequence ids instead of table numbers.
                List<Tuple<string, bool>> sTableTupleResult = hisRep.GetSTableTuple(sLinkIds, sTableDefine);
                foreach (Tuple<string, bool> sTableTuple in sTableTupleResult)
                {
                    StringBuilder sb = new StringBuilder();
                    string filter = string.Format("Where t0.FSTableName = '{0}' AND t0.FTTableName = '{1}' ", sTableDefine.TableNumber, tTableDefine.TableNumber);
                    if (sTableTuple.Item2)
                    {
                        filter = string.Format("Where t0.FSTableId = {0} AND t0.FTTableId = {1} ", sTableDefine.Seq, tTableDefine.Seq);
                    }
                    // When the filter comes with a parameter, Item1 is a table joined on FID;
                    // otherwise Item1 is a condition appended to the WHERE clause.
                    Tuple<string, SqlParam> pkFilterTurple = QueryUtil.GetFilterByPkName("t0.FSID", sLinkIds, true);
                    sb.AppendLine("SELECT t0.FSID, t0.FTID ");
                    if (pkFilterTurple.Item2 != null)
                    {
                        sb.AppendFormat("FROM {0} tbPk inner join {1} t0 on tbPk.FID= t0.FSID ", pkFilterTurple.Item1, sTableTuple.Item1);
                    }
                    else
                    {
                        sb.AppendFormat("FROM {0} t0 ", sTableTuple.Item1);
                        filter = string.Format("{0} AND {1} ", filter, pkFilterTurple.Item1);
                    }
                    sb.AppendLine(filter);
                    using (IDataReader reader = DBUtils.ExecuteReader(ctx, sb.ToString(), pkFilterTurple.Item2))
                    {
                        while (reader.Read())
                        {
                            long sLinkId = System.Convert.ToInt64(reader["FSID"]);
                            long tId = System.Convert.ToInt64(reader["FTID"]);
                            if (!tIds.ContainsKey(tId))
                            {
                                ObjectUtils.AddT2(result, sLinkId, tId);
                            }
                            // A source id is removed once any link is found for it, whether or not
                            // its target was kept. The filter for the next table is rebuilt from
                            // the remaining ids only.
                            sLinkIds.Remove(sLinkId);
                        }
                    }
                    // Stops scanning further link tables once every source id has been found.
                    if (sLinkIds.Count == 0)
                    {
                        break;
                    }
                }
                // With four tuples, the fourth tuple's name is passed to DropSessionTemplateTable
                // before the session scope ends.
                if (sTableTupleResult.Count == 4)
                {
                    DBUtils.DropSessionTemplateTable(ctx, sTableTupleResult[3].Item1);
                }
            }
            return result;
        }

        /// <summary>
        /// Resets the per-call state from the target form and the policy.
        /// </summary>
        private void Init(BusinessInfo bInfo, ConvertTailDiffPolicyElement tailDiffPolicy, TailDiffType diffType)
        {
            _sMsg = new StringBuilder();
            _isCorretTailDiff = false;
            _markField = bInfo.GetField(tailDiffPolicy.MarkFieldKey) as CheckBoxField;
            _recordField = bInfo.GetField(tailDiffPolicy.RecordFieldKey) as TextField;
            _dicRecord = new Dictionary<DynamicObject, StringBuilder>();
            _diffType = diffType;
        }

        /// <summary>
        /// A field map is usable only when its source and target factor and tail keys are all
        /// non-blank.
        /// </summary>
        public static bool ValidFactorConfig(TailFieldMapElement map)
        {
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(map.SourceTailFieldKey) || ObjectUtils.IsNullOrEmptyOrWhiteSpace(map.SourceFactorFieldKey) || ObjectUtils.IsNullOrEmptyOrWhiteSpace(map.TargetTailFieldKey) || ObjectUtils.IsNullOrEmptyOrWhiteSpace(map.TargetFactorFieldKey))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A base factor map needs both field keys non-blank.
        /// </summary>
        public static bool ValidBaseFatctorConfig(TailBaseFactorFieldMapElement baseMap)
        {
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(baseMap.SourceFieldKey) || ObjectUtils.IsNullOrEmptyOrWhiteSpace(baseMap.TargetFieldKey))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Null or empty maps give an empty list. Maps with a blank key, or whose key resolves to
        /// no field in either form, are dropped.
        /// </summary>
        public static List<TailBaseFactor> GetBaseFactors(BusinessInfo sInfo, BusinessInfo tInfo, Collection<TailBaseFactorFieldMapElement> baseFactorMaps)
        {
            List<TailBaseFactor> lstBaseFactors = new List<TailBaseFactor>();
            if (baseFactorMaps != null && baseFactorMaps.Count > 0)
            {
                foreach (TailBaseFactorFieldMapElement baseFactorMap in baseFactorMaps)
                {
                    if (!ValidBaseFatctorConfig(baseFactorMap))
                    {
                        continue;
                    }
                    TailBaseFactor tailBaseFactor = new TailBaseFactor();
                    tailBaseFactor.SBaseFactorField = sInfo.GetField(baseFactorMap.SourceFieldKey);
                    tailBaseFactor.TBaseFactorField = tInfo.GetField(baseFactorMap.TargetFieldKey);
                    tailBaseFactor.TypeKey = baseFactorMap.TypeKey;
                    if (tailBaseFactor.SBaseFactorField != null && tailBaseFactor.TBaseFactorField != null)
                    {
                        lstBaseFactors.Add(tailBaseFactor);
                    }
                }
            }
            return lstBaseFactors;
        }

        /// <summary>
        /// Checks that base factor values agree between sources and targets, only for base factors
        /// whose TypeKey is listed in the map's BaseMulFactorFieldKey. When that key is null every
        /// factor is skipped and the result is true.
        /// </summary>
        public static bool ValidBaseFactor(TailDiff tailDiff, IEnumerable<DynamicObject> srcObjs, IEnumerable<DynamicObject> tarObjs)
        {
            foreach (TailBaseFactor tBf in tailDiff.BaseFactors)
            {
                if (tailDiff.TailDiffMap.BaseMulFactorFieldKey == null || !tailDiff.TailDiffMap.BaseMulFactorFieldKey.Contains(tBf.TypeKey))
                {
                    continue;
                }
                // For head or sub-head fields, only the first source and the first target are
                // checked.
                bool isSrcHaveEntry = tBf.SBaseFactorField.Entity is HeadEntity || tBf.SBaseFactorField.Entity is SubHeadEntity;
                bool isTarHaveEntry = tBf.TBaseFactorField.Entity is HeadEntity || tBf.TBaseFactorField.Entity is SubHeadEntity;
                decimal sValue = 0m;
                foreach (DynamicObject sObj in srcObjs)
                {
                    decimal sBaseValue = ObjectUtils.ToDecimal(sObj[tBf.SBaseFactorField.Key], 0m);
                    // The first non-zero source value becomes the reference. Example: values 0, 5,
                    // 5 pass with 5; values 5, 0 fail.
                    sValue = ((sValue == 0m) ? sBaseValue : sValue);
                    if (sValue != sBaseValue)
                    {
                        return false;
                    }
                    if (isSrcHaveEntry)
                    {
                        break;
                    }
                }
                foreach (DynamicObject tObj in tarObjs)
                {
                    // Head-level target fields are read from the target entry's parent head
                    // object; a missing parent fails the check.
                    DynamicObject tCurObj = (isTarHaveEntry ? (tObj.Parent as DynamicObject) : tObj);
                    if (tCurObj == null)
                    {
                        return false;
                    }
                    if (tBf.TBaseFactorField.Entity is SubHeadEntity)
                    {
                        // Sub-head values come from the first row of the sub-head collection; a
                        // missing or empty collection fails the check.
                        if (!(tBf.TBaseFactorField.Entity.DynamicProperty.GetValue(tCurObj) is DynamicObjectCollection dynObjCol) || dynObjCol.Count == 0)
                        {
                            return false;
                        }
                        tCurObj = dynObjCol.First();
                    }
                    decimal tValue = ObjectUtils.ToDecimal(tBf.TBaseFactorField.DynamicProperty.GetValue(tCurObj), 0m);
                    if (sValue != tValue)
                    {
                        return false;
                    }
                    if (isTarHaveEntry)
                    {
                        break;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Marks the adjusted object and appends a note to its entry in _dicRecord. The note holds
        /// the tail field's name and the difference, formatted as double. Several adjustments on
        /// one object accumulate in order, and either step is skipped when its field is null.
        /// </summary>
        private void SetMarkRecordField(DynamicObject dynObj, Field tailField, CheckBoxField markField, TextField recordField, decimal tailValue)
        {
            if (markField != null)
            {
                markField.DynamicProperty.SetValue(dynObj, 1);
            }
            if (recordField != null)
            {
                string recordNote = string.Format("{0}尾差值{1};", tailField.Name.ToString(), (double)tailValue);
                if (!_dicRecord.ContainsKey(dynObj))
                {
                    _dicRecord[dynObj] = new StringBuilder();
                }
                _dicRecord[dynObj].Append(recordNote);
            }
        }
    }
}
