/*
 * Turns a list of page items into printable note pages, returned as JSON objects, for one form's
 * note templates. GetPrintPageXaml loads the form metadata, resets the cached view and loads the
 * template map, and the private helpers read that shared state. Each item then goes through
 * GenerateBackgroundPrintList, which builds a one-item PrintJob either from a bill id or from a
 * deep clone of a caller-supplied data object whose keys may be renumbered.
 * GenerateBackgroundNotePrintPage hands the job to a web-side service through reflection.
 * DynamicFormViewFactory supplies the form view that service receives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.NotePrint;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.JSON;
using System.Reflection;

namespace Kingdee.BOS.App.Core.Printing
{
    /// <summary>
    /// Keeps per-call state in instance fields, so one instance should serve one GetPrintPageXaml
    /// call at a time.
    /// </summary>
    public class NotePrintRepository
    {
        /// <summary>
        /// Form element type codes that GetPrintPageXaml accepts; any other value is rejected with
        /// a message that names both codes.
        /// </summary>
        private const int BillElementType = 100;
        private const int BaseDataElementType = 400;

        private readonly Context Ctx;
        private FormMetadata FormMetadata;
        /// <summary>
        /// Template map for the current form, filled by GetPrintPageXaml; ContainTemplate checks
        /// its keys and needs it loaded first.
        /// </summary>
        private Dictionary<string, string> AllTmeplateObj;
        private IDynamicFormView dynamicFormView;
        /// <summary>
        /// The view is built on first use and then reused until the form metadata is loaded again. It
        /// stays null while FormMetadata is null, or when the factory fails.
        /// </summary>
        private IDynamicFormView DynamicFormView
        {
            get
            {
                if (dynamicFormView == null)
                {
                    dynamicFormView = CreateView();
                }
                return dynamicFormView;
            }
        }

        /// <summary>
        /// Returns null before any metadata is loaded, so the lazy property does not pass a null
        /// form to the factory.
        /// </summary>
        private IDynamicFormView CreateView()
        {
            if (FormMetadata == null)
            {
                return null;
            }

            return new DynamicFormViewFactory().CreateView(Ctx, FormMetadata, null);
        }

        /// <summary>
        /// Reads through FormMetadata without a null check, so it may only be used after
        /// GetPrintPageXaml has loaded valid metadata.
        /// </summary>
        private string FormId
        {
            get { return FormMetadata.BusinessInfo.GetForm().Id; }
        }

        public NotePrintRepository(Context ctx)
        {
            Ctx = ctx;
        }

        /// <summary>
        /// Validates the request and loads the metadata and templates, then renders every item in
        /// order; any failure before the loop returns a null result.
        /// </summary>
        public ResultInfo<List<JSONObject>> GetPrintPageXaml(PageGenerateParam pageGenerateParam)
        {
            if (pageGenerateParam == null || ObjectUtils.IsNullOrEmptyOrWhiteSpace(pageGenerateParam.FormId))
            {
                return new ResultInfo<List<JSONObject>>("FormId is Null", null, false);
            }
            if (pageGenerateParam.ItemList == null || !pageGenerateParam.ItemList.Any())
            {
                return new ResultInfo<List<JSONObject>>("ItemList is Null or ItemList is Empty", null, false);
            }
            FormMetadata = new MetaDataService().Load(Ctx, pageGenerateParam.FormId, true) as FormMetadata;
            // Drops the view cached for any earlier form so that DynamicFormView rebuilds it from
            // the metadata just loaded.
            dynamicFormView = null;
            if (FormMetadata == null || FormMetadata.BusinessInfo == null || FormMetadata.BusinessInfo.GetForm() == null)
            {
                return new ResultInfo<List<JSONObject>>(string.Format("MetaData is Null(FormId is {0})", pageGenerateParam.FormId), null, false);
            }
            int elementType = FormMetadata.BusinessInfo.GetForm().ElementType;
            switch (elementType)
            {
                case BillElementType:
                case BaseDataElementType:
                    AllTmeplateObj = LoadAllTemplateObj(pageGenerateParam.FormId);
                    if (AllTmeplateObj == null || !AllTmeplateObj.Any())
                    {
                        return new ResultInfo<List<JSONObject>>(string.Format("UsableTemplates is null Or Empty (formId is {0})", pageGenerateParam.FormId), null, false);
                    }
                    // Starts as successful with an empty list, and each item appends exactly one
                    // entry.
                    ResultInfo<List<JSONObject>> result = new ResultInfo<List<JSONObject>>(null, new List<JSONObject>(), true);
                    StringBuilder errorSB = new StringBuilder();
                    for (int i = 0; i < pageGenerateParam.ItemList.Count; i++)
                    {
                        PageItem pageItem = pageGenerateParam.ItemList[i];
                        if (pageItem == null)
                        {
                            // A null item still adds a null slot, so Result[i] always matches
                            // ItemList[i].
                            result.Result.Add(null);
                            continue;
                        }

                        string errMsg;
                        JSONObject notePage = GenerateBackgroundPrintList(pageItem, out errMsg);
                        if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(errMsg))
                        {
                            // Failures are collected rather than returned early. For example, if
                            // item 2 fails, this adds "RunIdx:2; ErrMsg: ..." and the loop carries
                            // on with item 3.
                            errorSB.AppendLine(string.Format("RunIdx:{0}; ErrMsg: {1}", i, errMsg));
                        }
                        // The page is added even when an error was reported, in which case it is
                        // usually null, so the positions stay aligned.
                        result.Result.Add(notePage);
                    }
                    // A single failed item marks the whole result unsuccessful, but the pages that
                    // did render are still returned.
                    if (errorSB.Length > 0)
                    {
                        result.Message = errorSB.ToString();
                        result.Successful = false;
                    }
                    return result;
                default:
                    return new ResultInfo<List<JSONObject>>(string.Format("Only Support Bill({0}) Or BaseData({1}), But Input FormElementTyp is {2}", BillElementType, BaseDataElementType, elementType), null, false);
            }
        }

        /// <summary>
        /// Routes by the item's runtime type. A bill item prints a stored bill by its id, while a
        /// data-object item prints caller data passed as UserDefineData. Any other type, and any
        /// unknown template id, returns null with errMsg set.
        /// </summary>
        private JSONObject GenerateBackgroundPrintList(PageItem pageItem, out string errMsg)
        {
            List<PrintJob> printJobList = null;

            BillPageItem billPageItem = pageItem as BillPageItem;
            if (billPageItem != null)
            {
                if (!ContainTemplate(billPageItem.TemplateId))
                {
                    errMsg = string.Format("The NoteTemplate whose Id is {0}, is not exist", billPageItem.TemplateId);
                    return null;
                }
                PrintJobItem printJobItem = new PrintJobItem(billPageItem.BillId, billPageItem.TemplateId);
                List<PrintJobItem> printJobItemList = new List<PrintJobItem> { printJobItem };
                PrintJob printJob = new PrintJob
                {
                    PrintJobItems = printJobItemList,
                    FormId = FormId
                };
                printJobList = new List<PrintJob> { printJob };
                return GenerateBackgroundNotePrintPage(printJobList, out errMsg);
            }

            DataObjPageItem dataObjPageItem = pageItem as DataObjPageItem;
            if (dataObjPageItem != null)
            {
                if (!ContainTemplate(dataObjPageItem.TemplateId))
                {
                    errMsg = string.Format("The NoteTemplate whose Id is {0}, is not exist", dataObjPageItem.TemplateId);
                    return null;
                }
                if (dataObjPageItem.DataObj == null)
                {
                    errMsg = "The DataObj is null";
                    return null;
                }

                // The data is cloned so that renumbering keys never changes the caller's object.
                DynamicObject dataObj = CopyAndPreparePrintData(dataObjPageItem);

                DynamicObjectCollection dynamicObjColl = new DynamicObjectCollection(dataObj.DynamicObjectType);
                dynamicObjColl.Add(dataObj);

                // The job item key is the clone's first property value, converted to a string.
                PrintJobItem printJobItem = new PrintJobItem(ObjectUtils.Object2String(dataObj[0]), dataObjPageItem.TemplateId);
                List<PrintJobItem> printJobItemList = new List<PrintJobItem> { printJobItem };
                PrintJob printJob = new PrintJob
                {
                    PrintJobItems = printJobItemList,
                    FormId = FormId,
                    UserDefineData = dynamicObjColl
                };
                printJobList = new List<PrintJob> { printJob };
                return GenerateBackgroundNotePrintPage(printJobList, out errMsg);
            }
            errMsg = string.Format("Not Support The PageItemType:{0}", pageItem.GetType().Name);
            return null;
        }

        /// <summary>
        /// Returns a deep clone of the item's data. When RebuildPk is set and the form has a head
        /// entity, the clone's "Id" values are replaced by 1-based sequence numbers, one counter
        /// per entity, assigned breadth first from the head down.
        /// </summary>
        private DynamicObject CopyAndPreparePrintData(DataObjPageItem dataObjPageItem)
        {
            DynamicObject dataObject = dataObjPageItem.DataObj;

            DynamicObject dataObjClone = ObjectUtils.DeepClone(dataObject);

            if (!dataObjPageItem.RebuildPk)
            {
                return dataObjClone;
            }

            HeadEntity headEntity = FormMetadata.BusinessInfo.Entrys.FirstOrDefault(x => x is HeadEntity) as HeadEntity;
            if (headEntity == null)
            {
                return dataObjClone;
            }

            // dictEntityIndex holds the next number for each entity. dictEntityChild maps a parent
            // entity to its child entities, built from the metadata rather than from the data.
            Dictionary<Entity, int> dictEntityIndex = new Dictionary<Entity, int>();
            Dictionary<Entity, List<Entity>> dictEntityChild = new Dictionary<Entity, List<Entity>>();
            foreach (var entity in FormMetadata.BusinessInfo.Entrys)
            {
                if (entity is SubEntryEntity)
                {
                    Entity parent = (entity as SubEntryEntity).ParentEntity;
                    // Sub-entry entities are grouped under their declared parent entity.
                    if (!dictEntityChild.ContainsKey(parent))
                    {
                        dictEntityChild[parent] = new List<Entity>();
                    }
                    dictEntityChild[(Entity)(entity as SubEntryEntity).ParentEntity].Add(entity);
                }
                else if (entity is SubHeadEntity || entity is EntryEntity)
                {
                    // Sub-head and entry entities hang directly off the head entity.
                    if (!dictEntityChild.ContainsKey(headEntity))
                    {
                        dictEntityChild[headEntity] = new List<Entity>();
                    }
                    dictEntityChild[headEntity].Add(entity);
                }

            }

            List<string> listHeadPk = new List<string>();
            Queue<EntityDataCollection> queue = new Queue<EntityDataCollection>();
            DynamicObjectCollection headColl = new DynamicObjectCollection(dataObjClone.DynamicObjectType);
            headColl.Add(dataObjClone);
            queue.Enqueue(new EntityDataCollection(headEntity, headColl));

            // The queue is processed breadth first, and an entity's counter is shared across all
            // its parent rows. For example, two entry rows holding 2 and 3 sub-entry rows give
            // sub-entry Ids 1 to 5, not 1,2 and 1,2,3.
            while (queue.Count > 0)
            {
                EntityDataCollection curEntityData = queue.Dequeue();
                Entity curEntity = curEntityData.CurEntity;
                if (!dictEntityIndex.ContainsKey(curEntity))
                {
                    dictEntityIndex[curEntity] = 1;
                }
                // String keys get the same numbers as text, such as "1" and "2", so the property
                // keeps its declared type.
                bool isStringType = curEntity.PkFieldType == typeof(string);
                foreach (DynamicObject dataEntity in curEntityData.ObjCollection)
                {
                    if (isStringType)
                    {
                        dataEntity["Id"] = dictEntityIndex[curEntity].ToString();
                    }
                    else
                    {
                        dataEntity["Id"] = dictEntityIndex[curEntity];
                    }
                    if (curEntity is HeadEntity)
                    {
                        listHeadPk.Add(dataEntity["Id"].ToString());
                    }

                    dictEntityIndex[curEntity] = dictEntityIndex[curEntity] + 1;
                    if (dictEntityChild.ContainsKey(curEntity))
                    {
                        foreach (var child in dictEntityChild[curEntity])
                        {
                            // A child collection is queued only if the row's type has that entry
                            // property and the collection holds at least one row.
                            if (dataEntity.DynamicObjectType.Properties.ContainsKey(child.EntryName))
                            {
                                DynamicObjectCollection childColl = dataEntity[child.EntryName] as DynamicObjectCollection;
                                if (childColl != null && childColl.Count > 0)
                                {
                                    queue.Enqueue(new EntityDataCollection(child, childColl));
                                }
                            }
                        }
                    }
                }
            }
            return dataObjClone;
        }

        
        /// <summary>
        /// A queue entry that pairs an entity with the rows to number for it.
        /// </summary>
        struct EntityDataCollection
        {
            internal readonly Entity CurEntity;
            internal readonly DynamicObjectCollection ObjCollection;
            public EntityDataCollection(Entity entity, DynamicObjectCollection data)
            {
                CurEntity = entity;
                ObjCollection = data;
            }
        }

        /// <summary>
        /// Resolves the web-side service type by its assembly-qualified name and calls
        /// GenerateJsonPage on it by reflection, passing a fresh trace id and the current view. On
        /// any exception it logs, sets errMsg and returns null.
        /// </summary>
        private JSONObject GenerateBackgroundNotePrintPage(List<PrintJob> printJobList, out string errMsg)
        {
            errMsg = null;
            Type notePrintServiceType = TypesContainer.GetOrRegister("Kingdee.BOS.Web.Printing.NotePrintService,Kingdee.BOS.Web");
            object notePrintService = Activator.CreateInstance(notePrintServiceType);
            MethodInfo createViewMethod = notePrintService.GetType().GetMethod("GenerateJsonPage");
            string traceId = Guid.NewGuid().ToString();

            // DynamicFormView can be null here if the factory failed, and it is passed on as it
            // is.
            NotePrintParameterBase templatePrintParam = new NotePrintParameterBase(traceId, DynamicFormView);
            templatePrintParam.PrintJob = printJobList;

            JSONObject result = null;
            try
            {
                result = createViewMethod.Invoke(notePrintService, new object[] { templatePrintParam }) as JSONObject;
                return result;
            }
            catch (Exception e)
            {
                // Exceptions raised inside a method called by reflection arrive wrapped, so the
                // inner exception's message and stack trace are preferred when present.
                errMsg = string.Format("{0}\r\nStackTrace:{1}",
                   e.InnerException != null ? e.InnerException.Message : e.Message,
                   e.InnerException != null ? e.InnerException.StackTrace : e.StackTrace);
                Kingdee.BOS.Log.Logger.Error("NotePrintRepository", errMsg, e);
                return null;
            }
        }

        private Dictionary<string, string> LoadAllTemplateObj(string formId)
        {
            return new PrintService().GetAllNoteTemplateObj(Ctx, formId);
        }

        /// <summary>
        /// Blank ids are rejected before the lookup, because a null key would make the dictionary
        /// lookup throw.
        /// </summary>
        private bool ContainTemplate(string templateId)
        {
            return !ObjectUtils.IsNullOrEmptyOrWhiteSpace(templateId) && AllTmeplateObj.ContainsKey(templateId);
        }
    }

    /// <summary>
    /// Creates an initialized view in VIEW status for a form, using a view type resolved by name
    /// from the web assembly.
    /// </summary>
    public class DynamicFormViewFactory
    {
        private static readonly string impoerViewClass;
        private static readonly Type impoerViewType;

        /// <summary>
        /// Resolves the view type once per process, on first use of the factory.
        /// </summary>
        static DynamicFormViewFactory()
        {
            impoerViewClass = "Kingdee.BOS.Web.Import.ImportBillView,Kingdee.BOS.Web";
            impoerViewType = TypesContainer.GetOrRegister(impoerViewClass);
        }

        /// <summary>
        /// Returns null when ctx or formMetadata is null, when creating or initializing the service
        /// throws, or when the created service is not an IDynamicFormView.
        /// </summary>
        public IDynamicFormView CreateView(Context ctx, FormMetadata formMetadata, string pkValue)
        {
            if (ctx == null || formMetadata == null)
            {
                return null;
            }

            Kingdee.BOS.Core.Bill.BillOpenParameter openParameter = this.CreateOpenParameter(ctx, formMetadata, pkValue);
            IResourceServiceProvider provider = formMetadata.BusinessInfo.GetForm().GetFormServiceProvider(false);
            try
            {
                IDynamicFormViewService service = (IDynamicFormViewService)Activator.CreateInstance(impoerViewType);
                service.Initialize(openParameter, provider);
                return service as IDynamicFormView;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Builds the open parameter for the form's layout in view status. Each call gets a new
        /// page id, and the form's own plug-ins and service name are attached.
        /// </summary>
        private Kingdee.BOS.Core.Bill.BillOpenParameter CreateOpenParameter(Context ctx, FormMetadata metadata, string pkValue)
        {
            Kingdee.BOS.Core.Metadata.FormElement.Form form = metadata.BusinessInfo.GetForm();
            Kingdee.BOS.Core.Bill.BillOpenParameter openParam = new Kingdee.BOS.Core.Bill.BillOpenParameter(form.Id, metadata.GetLayoutInfo().Id);
            openParam.Context = ctx;
            openParam.PageId = Guid.NewGuid().ToString();
            openParam.Status = Kingdee.BOS.Core.Metadata.OperationStatus.VIEW;
            openParam.CreateFrom = Kingdee.BOS.Core.Metadata.CreateFrom.Default;
            openParam.DefaultBillTypeId = string.Empty;
            openParam.FormMetaData = metadata;
            openParam.SetCustomParameter(Kingdee.BOS.Core.FormConst.PlugIns, form.CreateFormPlugIns());
            openParam.ServiceName = form.FormServiceName;
            return openParam;
        }
    }
}
