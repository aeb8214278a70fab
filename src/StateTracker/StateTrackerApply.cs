/*
 * Applies a form's bill trackers to business documents when they are saved, deleted, audited,
 * unaudited, cancelled or uncancelled. For each BillTrackerElement on the form, an operation does
 * four things: it loads the tracker schema and its state, builds a state tracker over an
 * OLEDbDriver-backed StateTrackerDbService, sets up the shared plug-in proxy, and lets plug-ins
 * cancel that tracker before anything is written. Save, NewSave and UnCancel turn each document
 * into an articulation sheet, whose rows come from the tracked write field and the document's link
 * entries. Audit and UnAudit send sheets that carry only an Id, and Delete and Cancel send id
 * strings. Schemas and table ids are cached per instance, and the proxy field is shared state that
 * each tracker's setup replaces before the cancel check and row creation read it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Bill.PlugIn.WriteBackArgs;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.StateTracker;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Drivers;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.App.Core.Convertible;
using Kingdee.BOS.App.Core.StateTracker.DataEntities;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.App.Core.PlugInProxy;
using Kingdee.BOS.Contracts;

namespace Kingdee.BOS.App.Core.StateTracker
{
	/// <summary>
	/// One instance keeps caches keyed by tracker id and by table name, so reusing it for the same
	/// form avoids repeated schema and table-id lookups.
	/// </summary>
	public class StateTrackerApply
	{
        public Context _Context;

        public BusinessInfo _BusinessInfo;

	    /// <summary>
	    /// Null until CreatePlugInProxy first runs; while it is null, the cancel check returns
	    /// false and no row events are fired.
	    /// </summary>
	    private IStateTrackerPlugInProxy _EventsProxy;

		public StateTrackerApply(Context ctx, BusinessInfo info)
		{
			_Context = ctx;
			_BusinessInfo = info;
		    // The dictionaries are field initializers, which run before this body, so the table-id
		    // cache already exists here. The head table id becomes the first part of every sheet
		    // id and state id this class builds.
		    _headTableId = GetEntityTableId(_BusinessInfo.GetEntity(0).TableName);
		}

		/// <summary>
		/// Each single-object overload wraps the object in a one-element array and runs the batch
		/// version.
		/// </summary>
		public void Save(DynamicObject dataObject)
		{
			Save(new[] { dataObject });
		}

		public void Delete(DynamicObject dataObject)
		{
			Delete(new[] { dataObject });
		}

		public void Audit(DynamicObject dataObject)
		{
			Audit(new[] { dataObject });
		}

		public void UnAudit(DynamicObject dataObject)
		{
			UnAudit(new[] { dataObject });
		}

		public void Cancel(DynamicObject dataObject)
		{
			Cancel(new[] { dataObject });
		}

		public void UnCancel(DynamicObject dataObject)
		{
			UnCancel(new[] { dataObject });
		}
        
		/// <summary>
		/// For each tracker, every document becomes one sheet, and all sheets go to the tracker in
		/// a single Save call. CreateStateTracker has to run before the cancel check, because it
		/// sets the proxy that the check fires.
		/// </summary>
		public void Save(DynamicObject[] dataObjects)
		{
			foreach (var item in _BusinessInfo.GetForm().BillTrackers)
			{
				var target = GetStateTrackerSchema(item);
				var state = target.States[item.StateKey];
                var tracker = CreateStateTracker(target, item, dataObjects);

			    if (!IsCancelStateTrackerApply(item, dataObjects))
			    {
			        var sheets = new ArticulationSheetCollection<DefaultDbIdentifier>();

			        foreach (var dataObject in dataObjects)
			        {
			            var sheet = CreateArticulationSheet(target, item, dataObject);

			            sheets.Add(sheet);
			        }
                    
			        tracker.Save(state, sheets);
			    }
			}
		}

        /// <summary>
        /// Unlike Save, no tracker writes anything until every tracker has produced its add, edit
        /// and delete lists. Each tracker's lists are then split into three TrackerAED entries, so
        /// they can be replayed by type across all trackers.
        /// </summary>
        public void NewSave(DynamicObject[] dataObjects)
        {
            // WriteBackEngines is per thread, and each call starts it anew. Otherwise engines
            // queued by an earlier call would run again in the loop at the end of this method.
            NewConvertStateTracker<DefaultDbIdentifier>.WriteBackEngines = new List<WriteBackEngine>();
            var list = new List<TrackerAED<DefaultDbIdentifier>>();

            foreach (var item in _BusinessInfo.GetForm().BillTrackers)
            {
                var target = GetStateTrackerSchema(item);
                var driver = new OLEDbDriver(_Context);
                var service = new StateTrackerDbService<DefaultDbIdentifier>(driver, target);
                var tracker = new NewConvertStateTracker<DefaultDbIdentifier>(service, target, item);
                tracker.Context = _Context;
                tracker.TargetBusinessInfo = _BusinessInfo;
                var state = target.States[item.StateKey];

                // The proxy is set before the cancel check, so this tracker's own plug-ins, or the
                // operation's plug-ins, decide whether the tracker is skipped.
                CreatePlugInProxy(item, dataObjects);
                tracker.EventsProxy = _EventsProxy;

                if (IsCancelStateTrackerApply(item, dataObjects))
                {
                    continue;
                }

                var sheets = new ArticulationSheetCollection<DefaultDbIdentifier>();

                foreach (var dataObject in dataObjects)
                {
                    var sheet = CreateArticulationSheet(target, item, dataObject);

                    sheets.Add(sheet);
                }

                // GetAED only computes the changes from the sheets; the writes happen in the loop
                // below.
                var argsList = tracker.GetAED(state, sheets);
                list.Add(new TrackerAED<DefaultDbIdentifier>(tracker, new AED<ArticulationRow<DefaultDbIdentifier>>() { DeleteList = argsList.DeleteList }, AEDType.Delete));
                list.Add(new TrackerAED<DefaultDbIdentifier>(tracker, new AED<ArticulationRow<DefaultDbIdentifier>>() { EditList = argsList.EditList }, AEDType.Edit));
                list.Add(new TrackerAED<DefaultDbIdentifier>(tracker, new AED<ArticulationRow<DefaultDbIdentifier>>() { AddList = argsList.AddList }, AEDType.Add));
            }

            // AEDType sorts as Delete, Edit, Add, so every tracker's deletes run before any edit,
            // and every edit runs before any add. OrderBy is stable, so within one type the
            // trackers keep their form order. With trackers A and B, the order is A-delete,
            // B-delete, A-edit, B-edit, A-add, B-add.
            foreach (var item in list.OrderBy(t => t.AEDType))
            {
                item.Tracker.SaveAED(item.AED);
            }
            
            // Engines queued by the trackers during this call run only after all the saves above
            // have finished.
            foreach (var item in NewConvertStateTracker<DefaultDbIdentifier>.WriteBackEngines)
            {
                item.Do();
            }
        }

		/// <summary>
		/// Returns at once when the form has no trackers. Otherwise each tracker gets one state id
		/// per document, built in the same "headTableId,trackerKey,documentId" form that the save
		/// path uses for sheet ids.
		/// </summary>
		public void Delete(DynamicObject[] dataObjects)
		{
			var billTrackers = _BusinessInfo.GetForm().BillTrackers;

		    if (billTrackers == null || billTrackers.Count == 0)
		    {
		        return;
		    }
            
			foreach (var item in billTrackers)
			{
				var target = ConvertHelper.GetStateTracker(_Context, item.StateTrackerID);
				var state = target.States[item.StateKey];
                var tracker = CreateStateTracker(target, item, dataObjects);

			    if (!IsCancelStateTrackerApply(item, dataObjects))
			    {
			        var stateIds = new List<string>();

			        foreach (var dataObject in dataObjects)
			        {
			            // The Id is formatted as it is; a null Id gives an empty third part in the
			            // id string.
			            var value = dataObject["Id"];

			            stateIds.Add(string.Format("{0},{1},{2}", _headTableId, item.Key, value));
			        }

			        tracker.Delete(state, stateIds.ToArray());
			    }
			}
		}

		/// <summary>
		/// Each sheet carries only its composite Id and no rows, so the tracker is told which sheet
		/// to audit but receives no amounts.
		/// </summary>
		public void Audit(DynamicObject[] dataObjects)
		{
			var vs = new ViewService();

			foreach (var item in _BusinessInfo.GetForm().BillTrackers)
			{
				var target = ConvertHelper.GetStateTracker(_Context, item.StateTrackerID);
				var state = target.States[item.StateKey];
                var tracker = CreateStateTracker(target, item, dataObjects);

			    if (!IsCancelStateTrackerApply(item, dataObjects))
			    {
			        var sheets = new ArticulationSheetCollection<DefaultDbIdentifier>();

			        foreach (var dataObject in dataObjects)
			        {
			            var value = dataObject["Id"];
			            // Convert.ToInt64 turns a null Id into 0 and throws when the Id is not
			            // numeric.
			            var sheet = CreateEmptyArticulationSheet(item, Convert.ToInt64(value));

			            sheets.Add(sheet);
			        }

			        tracker.Audit(state, sheets);
			    }
			}
		}

		/// <summary>
		/// Works like Audit, with the same row-less sheets, but calls tracker.UnAudit instead.
		/// </summary>
		public void UnAudit(DynamicObject[] dataObjects)
		{
			var vs = new ViewService();

			foreach (var item in _BusinessInfo.GetForm().BillTrackers)
			{
				var target = ConvertHelper.GetStateTracker(_Context, item.StateTrackerID);
				var state = target.States[item.StateKey];
                var tracker = CreateStateTracker(target, item, dataObjects);

			    if (!IsCancelStateTrackerApply(item, dataObjects))
			    {
			        var sheets = new ArticulationSheetCollection<DefaultDbIdentifier>();

			        foreach (var dataObject in dataObjects)
			        {
			            var value = dataObject["Id"];
			            var sheet = CreateEmptyArticulationSheet(item, Convert.ToInt64(value));

			            sheets.Add(sheet);
			        }

			        tracker.UnAudit(state, sheets);
			    }
			}
		}

		/// <summary>
		/// Builds the same state ids as Delete and passes them to tracker.Delete, so cancelling a
		/// document removes its tracked states the same way deleting it does.
		/// </summary>
		public void Cancel(DynamicObject[] dataObjects)
		{
			var vs = new ViewService();
			var billTrackers = _BusinessInfo.GetForm().BillTrackers;

		    if (billTrackers == null || billTrackers.Count == 0)
		    {
		        return;
		    }
            
			foreach (var item in billTrackers)
			{
				var target = ConvertHelper.GetStateTracker(_Context, item.StateTrackerID);
				var state = target.States[item.StateKey];
                var tracker = CreateStateTracker(target, item, dataObjects);

			    if (!IsCancelStateTrackerApply(item, dataObjects))
			    {
			        var stateIds = new List<string>();

			        foreach (var dataObject in dataObjects)
			        {
			            var value = dataObject["Id"];

			            stateIds.Add(string.Format("{0},{1},{2}", _headTableId, item.Key, value));
			        }

			        tracker.Delete(state, stateIds.ToArray());
			    }
			}
		}

		/// <summary>
		/// Rebuilds the sheets as Save does and saves them with tracker.Save. The difference is
		/// that each sheet is built from a document reloaded by Id through the view service, not
		/// from the object that was passed in.
		/// </summary>
		public void UnCancel(DynamicObject[] dataObjects)
		{
			IViewService vs = new ViewService();

			foreach (var item in _BusinessInfo.GetForm().BillTrackers)
			{
				var target = ConvertHelper.GetStateTracker(_Context, item.StateTrackerID);
				var state = target.States[item.StateKey];
			    var tracker = CreateStateTracker(target, item, dataObjects);

			    if (!IsCancelStateTrackerApply(item, dataObjects))
			    {
			        var sheets = new ArticulationSheetCollection<DefaultDbIdentifier>();

			        foreach (var dataObject in dataObjects)
			        {
			            var value = dataObject["Id"];
			            // The reload uses the form's dynamic object type, so the sheet is built
			            // from the reloaded object's entities and link entries rather than from
			            // the caller's object.
			            var fullObject = vs.LoadSingle(_Context, value, _BusinessInfo.GetDynamicObjectType());

			            var sheet = CreateArticulationSheet(target, item, fullObject);

			            sheets.Add(sheet);
			        }
                    
			        tracker.Save(state, sheets);
			    }
			}
		}

		/// <summary>
		/// Returns a sheet holding only the composite id and no rows; Audit and UnAudit use it.
		/// </summary>
		private ArticulationSheet<DefaultDbIdentifier> CreateEmptyArticulationSheet(BillTrackerElement billTracker, long id)
		{
            var sheet = new ArticulationSheet<DefaultDbIdentifier>() { Id = string.Format("{0},{1},{2}", _headTableId, billTracker.Key, id) };

            return sheet;
		}

		/// <summary>
		/// Returns null when the form keeps no link table or defines no link entity. Only the first
		/// link entity is read, and a value that is not a DynamicObjectCollection also gives null
		/// through the as cast. A null result makes IsNoLink return true.
		/// </summary>
		private DynamicObjectCollection GetLinkObjs(DynamicObject obj)
		{
            if (_BusinessInfo.GetForm().LinkSet == null || !_BusinessInfo.GetForm().LinkSet.IsNeedLinkTable)
		    {
		        return null;
		    }

            var linkEntity = _BusinessInfo.GetForm().LinkSet.LinkEntitys.FirstOrDefault();

            if (linkEntity == null)
            {
                return null;
            }

            var linkObjs = obj[linkEntity.Key] as DynamicObjectCollection;

            return linkObjs;
		}

        /// <summary>
        /// Besides building the tracker, this replaces _EventsProxy for the given bill tracker.
        /// Callers must therefore create the tracker before calling IsCancelStateTrackerApply or
        /// CreateArticulationSheet.
        /// </summary>
        private StateTracker<DefaultDbIdentifier> CreateStateTracker(StateTrackerElement schema, BillTrackerElement billTracker, DynamicObject[] dataObjects)
        {
            var driver = new OLEDbDriver(_Context);
            var service = new StateTrackerDbService<DefaultDbIdentifier>(driver, schema);
            var tracker = new ConvertStateTracker(service, schema, billTracker);
            tracker.Context = _Context;
            tracker.TargetBusinessInfo = _BusinessInfo;

            CreatePlugInProxy(billTracker, dataObjects);
            tracker.EventsProxy = _EventsProxy;
            return tracker;
        }

        /// <summary>
        /// Builds one sheet per document from the entity that holds the write field. The link field
        /// names are the tracker key plus "SState" and "Amount", so a key of "F1" reads "F1SState"
        /// and "F1Amount" from each link entry.
        /// </summary>
        private ArticulationSheet<DefaultDbIdentifier> CreateArticulationSheet(StateTrackerElement target, BillTrackerElement billTracker, DynamicObject dataObject)
        {
            var sheet = new ArticulationSheet<DefaultDbIdentifier>() { Id = string.Format("{0},{1},{2}", _headTableId, billTracker.Key, dataObject["Id"]) };
            var keySField = string.Format("{0}SState", billTracker.Key);
            var keyAmountField = string.Format("{0}Amount", billTracker.Key);
            var field = _BusinessInfo.GetField(billTracker.WriteFieldKey);
            var entity = field.Entity;
            var tableName = entity.TableName;

            // For a sub-head entity, the row table id comes from the first entry entity's table,
            // not from the sub-head's own table.
            if (entity is SubHeadEntity)
            {
                tableName = _BusinessInfo.Entrys[0].TableName;
            }

            var tableId = GetEntityTableId(tableName);
            // A head entity yields a one-element collection holding the document itself; any other
            // entity yields its own row collection.
            var collection = GetDynamicObjectCollection(dataObject, entity);

            foreach (var item in collection)
            {
                var id = Convert.ToString(item["Id"]);
                DynamicObjectCollection colLinkEntryObjs;

                // A sub-head row is keyed by its parent head's Id, and its links are read from the
                // head, so its articulation rows point to the head record.
                if (entity is SubHeadEntity)
                {
                    var headObj = item.Parent as DynamicObject;
                    id = Convert.ToString(headObj["Id"]);
                    colLinkEntryObjs = GetLinkObjs(headObj);
                }
                else
                {
                    colLinkEntryObjs = GetLinkObjs(item);
                }

                // Only rows for which IsInvalidBillTracker returns true produce articulation rows;
                // any other row adds nothing to the sheet.
                if (Convertible.ConvertHelper.IsInvalidBillTracker(_Context, billTracker, _BusinessInfo, item))
                {
                    if (_EventsProxy != null)
                    {
                        var eventArgs = new BeforeCreateArticulationRowEventArgs(_Context, _BusinessInfo, item, billTracker);
                        _EventsProxy.FireBeforeCreateArticulationRow(eventArgs);
                        // A plug-in that cancels skips only this data row; the rest of the sheet
                        // is still built.
                        if (eventArgs.IsCancel)
                        {
                            continue;
                        }
                    }

                    // Without usable links, the write field's value is the amount. With links,
                    // each link entry becomes its own row that carries the source state. For
                    // example, a row with two links of amounts 30 and 0 adds a single row of 30.
                    if (IsNoLink(colLinkEntryObjs, keySField))
                    {
                        var row = new ArticulationRow<DefaultDbIdentifier>();
                        row.Id = new DefaultDbIdentifier(tableId, id);
                        row.Amount = Convert.ToDecimal(field.DynamicProperty.GetValue(item));
                        // Amounts of zero or below are dropped, so a sheet can end up with no rows
                        // at all.
                        if (row.Amount > 0)
                        {
                            sheet.Rows.Add(row);
                        }
                    }
                    else
                    {
                        foreach (var citem in colLinkEntryObjs)
                        {
                            var row = new ArticulationRow<DefaultDbIdentifier>();
                            row.Id = new DefaultDbIdentifier(tableId, id);
                            row.Amount = Convert.ToDecimal(citem[keyAmountField]);
                            if (row.Amount > 0)
                            {
                                row.States.Add(new StateIdentifier<DefaultDbIdentifier>
                                {
                                    Id =
                                        new DefaultDbIdentifier(Convert.ToInt32(citem["STableId"]),
                                            Convert.ToString(citem["SId"])),
                                    State = Convert.ToString(citem[keySField])
                                });
                                sheet.Rows.Add(row);
                            }
                        }
                    }
                }
			}
            return sheet;
		}

        /// <summary>
        /// A head entity has no row collection of its own, so the document is wrapped in a new
        /// collection of its own type to let callers loop over it the same way.
        /// </summary>
        private static DynamicObjectCollection GetDynamicObjectCollection(DynamicObject dataObject, Entity entity)
        {
            DynamicObjectCollection collection;

            if (entity is HeadEntity)
            {
                collection = new DynamicObjectCollection(dataObject.DynamicObjectType);

                collection.Add(dataObject);
            }
            else
            {
                collection = (DynamicObjectCollection)entity.DynamicProperty.GetValue(dataObject);
            }
            return collection;
        }

        /// <summary>
        /// Only the first link entry is checked. The document counts as unlinked when there are no
        /// entries, when the first entry's SId is 0, or when its state field is blank, and in those
        /// cases its other entries are ignored too.
        /// </summary>
        private static bool IsNoLink(DynamicObjectCollection colLinkEntryObjs, string stateFieldName)
        {
            return colLinkEntryObjs == null || colLinkEntryObjs.Count() == 0 || Convert.ToInt64(colLinkEntryObjs[0]["SId"]) == 0 || string.IsNullOrWhiteSpace(Convert.ToString(colLinkEntryObjs[0][stateFieldName]));
        }

        /// <summary>
        /// Cached by StateTrackerID for the life of this instance. Only Save and NewSave use this
        /// cache; the other operations load the schema through ConvertHelper each time.
        /// </summary>
        private StateTrackerElement GetStateTrackerSchema(BillTrackerElement billTracker)
        {
            StateTrackerElement stateTracker;

            if (!this.dicSchema.TryGetValue(billTracker.StateTrackerID, out stateTracker))
            {
                stateTracker = Kingdee.BOS.App.Core.Convertible.ConvertHelper.GetStateTracker(_Context, billTracker.StateTrackerID);
                this.dicSchema[billTracker.StateTrackerID] = stateTracker;
            }
            return stateTracker;
        }

        /// <summary>
        /// Cached by table name. The lookup also takes the form Id, which stays the same for the
        /// instance, so one entry per table is enough.
        /// </summary>
        private int GetEntityTableId(string tableName)
        {
            int tableId;

            if (!this.dicTable.TryGetValue(tableName, out tableId))
            {
                tableId = Convertible.ConvertHelper.GetTrackerTableId(_Context, tableName, _BusinessInfo.GetForm().Id);
                dicTable[tableName] = tableId;
            }
            return tableId;
        }

        /// <summary>
        /// A tracker with its own plug-ins always gets a new proxy over them, with the batch
        /// attached to each plug-in. A tracker without plug-ins keeps an existing operation-level
        /// proxy, but replaces a proxy left behind by an earlier tracker's plug-ins, so those
        /// plug-ins do not receive this tracker's events.
        /// </summary>
        private void CreatePlugInProxy(BillTrackerElement billTracker, DynamicObject[] dataObjects)
        {
            if (billTracker.StateTrackerPlugins.Count > 0)
            {
                var plugIns = billTracker.CreateServicePlugIns(_Context, _BusinessInfo);

                foreach (var item in plugIns)
                {
                    item.DynamicObjects = dataObjects;
                }
                _EventsProxy = new StateTrackerPlugInProxy(plugIns);
            }
            else if (_EventsProxy == null || _EventsProxy is StateTrackerPlugInProxy)
            {
                _EventsProxy = OperationService.CreateServicePlugins(_Context, _BusinessInfo, dataObjects);
            }
        }

        /// <summary>
        /// Returns false when there is no proxy; otherwise the plug-ins decide, for the whole batch
        /// at once, whether this tracker is skipped.
        /// </summary>
        private bool IsCancelStateTrackerApply(BillTrackerElement billTracker, DynamicObject[] dataObjects)
        {
            if (_EventsProxy != null)
            {
                var e = new BeforeStateTrackerApplyEventArgs(this._Context, _BusinessInfo, dataObjects, billTracker);

                _EventsProxy.FireBeforeStateTrackerApply(e);
                return e.IsCancel;
            }
            return false;
        }

        private Dictionary<string, StateTrackerElement> dicSchema = new Dictionary<string, StateTrackerElement>();

		private Dictionary<string, int> dicTable = new Dictionary<string, int>();

        private int _headTableId;

        /// <summary>
        /// Pairs a tracker with one part of its changes and that part's type, so NewSave can sort
        /// the parts from all trackers by type.
        /// </summary>
        private class TrackerAED<T>
            where T : IDbIdentifier<T>
        {
            public TrackerAED(StateTracker<T> tracker, AED<ArticulationRow<T>> aed, AEDType type)
            {
                this.Tracker = tracker;
                this.AED = aed;
                this.AEDType = type;
            }

            public StateTracker<T> Tracker { get; private set; }

            public AED<ArticulationRow<T>> AED { get; private set; }

            public AEDType AEDType { get; private set; }
        }

        /// <summary>
        /// The member order sets the NewSave write order: Delete is 0, Edit is 1 and Add is 2.
        /// </summary>
        private enum AEDType
        {
            Delete,
            Edit,
            Add
        }
	}
}
