/*
 * Builds and saves form metadata for a new integrated form derived from an existing source form,
 * and returns the new form's id. CreateIntegratedBill loads the source metadata and, when a target
 * id is given, the old target form so that its entity table names can be reused. Inside one
 * transaction it deletes the old target metadata or issues a fresh "IN_" id, then builds a
 * template form. It copies form settings, creates the header panel and tab control, and clones
 * selected operations and toolbar buttons. It then recreates the header entity and each entity
 * that holds a requested field, adding tracking fields and the cloned fields, and saves
 * everything. _tagHeadEntity must be set before AddField runs, because AddField moves every header
 * field onto it.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.BarElement;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Objects;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.DataEntity;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// Turns the field keys in CreateIntegratedParam into a complete form definition, keeping state
    /// between calls only through the three fields below.
    /// </summary>
    internal class IntegratedBillWriter
    {
        /// <summary>
        /// Supplies the context, source form id, optional target form id and the list of source
        /// field keys to copy.
        /// </summary>
        private CreateIntegratedParam _createIntegratedParam = null;
        /// <summary>
        /// Header entity of the target form; it is assigned in CreateIntegratedBill and read by
        /// AddField when header fields are reassigned.
        /// </summary>
        private Entity _tagHeadEntity = null;
        /// <summary>
        /// Maps entity key to physical table name taken from an existing target form, so
        /// regenerating a form keeps the same tables.
        /// </summary>
        Dictionary<string, string> _dctEntityTableName = null;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="param">集成单据参数</param>
        public IntegratedBillWriter(CreateIntegratedParam param)
        {
            this._createIntegratedParam = param;
            // Keys are compared ignoring case, so "FEntity" and "fentity" resolve to the same
            // stored table name.
            this._dctEntityTableName = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }


        /// <summary>
        /// 创建并保存集成单据元数据，返回集成单据标识
        /// </summary>
        public string CreateIntegratedBill()
        {
            string srcFormId = this._createIntegratedParam.SourceFormId;
            Context context = this._createIntegratedParam.Context;
            // A missing source id is rejected before anything is loaded or written.
            if (srcFormId.IsNullOrEmptyOrWhiteSpace())
            {
                throw new Exception("sourceFormId is null.");
            }
            MetaDataService ms = new MetaDataService();
            FormMetadata srcMetadata = ms.Load(context, srcFormId, true) as FormMetadata;
            // Each GetSequence call supplies a fresh value used to build unique form ids and "t_"
            // table names.
            SequenceReader sequence = new SequenceReader(context);


            //加载已有的集成单据
            string tagFormId = this._createIntegratedParam.TagFormId;
            // Only on regeneration: entity table names of the old form are recorded before its
            // metadata is deleted inside the transaction below.
            if (!tagFormId.IsNullOrEmptyOrWhiteSpace())
            {
                FormMetadata srcTagMetedata = ms.Load(context, tagFormId, true) as FormMetadata;
                if (srcTagMetedata != null)
                {
                    foreach (Entity entity in srcTagMetedata.BusinessInfo.Entrys)
                    {
                        // The indexer assignment overwrites rather than throws, so a repeated
                        // entity key keeps the last table name seen.
                        this._dctEntityTableName[entity.Key] = entity.TableName;
                    }
                }
            }


            // The delete and the save share this scope; Complete is reached only after Save
            // succeeds, so an exception in between leaves the delete uncommitted.
            using (KDTransactionScope stcope = new KDTransactionScope(TransactionScopeOption.Required))
            {
                //1.保存集成单据，需要处理的部分父单据表头，父单据单据体，及关联的参照字段
                //2.生成源单据PK字段/静态关系
                MetadataXmlWriter metadataWriter = new MetadataXmlWriter(context);
                if (!tagFormId.IsNullOrEmptyOrWhiteSpace())
                {
                    // The old metadata is removed so that the rebuilt form can be saved under the
                    // same id.
                    metadataWriter.Delete(tagFormId, null);
                }
                else
                {
                    // A new form gets an id of "IN_" followed by the next sequence value.
                    tagFormId = "IN_" + sequence.GetSequence<string>().FirstOrDefault();
                }
                MetadataXmlReader metaXmlReader = new MetadataXmlReader(context);
                // The same model type value used for the template is also written into the model
                // type fields and into SetForm.
                FormMetadata tagFormMetadata = metaXmlReader.CreateFormTemplate(2100);
                tagFormMetadata.SubSystemId = srcMetadata.SubSystemId;
                tagFormMetadata.ModelTypeId = 2100;
                tagFormMetadata.ModelTypeSubId = 2100;
                tagFormMetadata.Id = tagFormId;

                BusinessInfo tagBusinessInfo = tagFormMetadata.BusinessInfo;
                LayoutInfo tagLayoutInfo = tagFormMetadata.GetLayoutInfo();

                BusinessInfo srcBusinessInfo = srcMetadata.BusinessInfo;
                LayoutInfo srcLayout = srcMetadata.GetLayoutInfo();

                Form tagForm = tagBusinessInfo.GetForm();
                Form srcForm = srcBusinessInfo.GetForm();
                // SetForm must run before CreateOperations, because it creates the Menu and
                // ListMenu bar managers that the operations add buttons to.
                this.SetForm(tagLayoutInfo, tagForm, srcForm);
                // Creates the "FPanelHeader" panel and "FTab" control that header field
                // appearances and entity tab pages name as their containers.
                this.CreatePanelAndTab(tagLayoutInfo);
                this.CreateOperations(srcBusinessInfo, tagLayoutInfo, tagForm);

                //处理表头
                this._tagHeadEntity = tagBusinessInfo.GetEntity(0);
                Entity srcEntry = srcBusinessInfo.GetEntity(0);
                string tableName = "";
                // Example: if the old form stored header key "FBillHead" in table t_A, t_A is
                // reused; otherwise a new "t_" name is generated.
                if (this._dctEntityTableName.ContainsKey(srcEntry.Key))
                {
                    tableName = this._dctEntityTableName[srcEntry.Key];
                }
                else
                {
                    tableName = "t_" + sequence.GetSequence<string>().FirstOrDefault();
                }
                this.SetEntity(tagBusinessInfo, this._tagHeadEntity, srcEntry, tableName);
                // Groups clones of the requested fields by their entity key; only entities with at
                // least one requested field are visited below.
                Dictionary<string, List<Field>> entityfields = this.BuilderEntityDictionary(srcBusinessInfo);
                //处理单据体
                foreach (string key in entityfields.Keys)
                {
                    List<Field> fields = entityfields[key];
                    Entity srcEntity = srcBusinessInfo.GetEntity(key);
                    Entity tagEntity = null;
                    EntityAppearance tagEntityAppearance = null;
                    // The first matching branch wins, so the order of these type checks decides
                    // which entity type a source entity that matches several checks gets.
                    if (srcEntity is TaxDetailSubEntryEntity)
                    {
                        tagEntity = new TaxDetailSubEntryEntity();
                        tagEntityAppearance = new TaxDetailSubEntryEntityAppearence();
                    }
                    else if (srcEntity is SubEntryEntity)
                    {
                        tagEntity = new SubEntryEntity();
                        tagEntityAppearance = new SubEntryEntityAppearance();
                    }
                    else if (srcEntity is EntryEntity)
                    {
                        tagEntity = new EntryEntity();
                        tagEntityAppearance = new EntryEntityAppearance();
                    }
                    // Header and sub-header groups get no new entity here; their fields are moved
                    // onto _tagHeadEntity inside AddField.
                    if (tagEntity != null)
                    {
                        // The tableName variable is reused, and it is reassigned on every pass
                        // before SetEntity uses it.
                        if (this._dctEntityTableName.ContainsKey(srcEntity.Key))
                        {
                            tableName = this._dctEntityTableName[srcEntity.Key];
                        }
                        else
                        {
                            tableName = "t_" + sequence.GetSequence<string>().FirstOrDefault();
                        }
                        this.SetEntity(tagBusinessInfo, tagEntity, srcEntity, tableName);
                        this.SetEntityAppearance(tagLayoutInfo, srcLayout, key, tagEntity, tagEntityAppearance);
                    }
                    // Fields are added even when no entity was created for their group, after the
                    // entity and its tracking fields are registered.
                    this.AddField(sequence, tagBusinessInfo, tagLayoutInfo, srcLayout, fields);

                }

                //保存单据元数据
                metadataWriter.Save(tagFormMetadata);
                stcope.Complete();
            }
            // Returns the existing id on regeneration, or the newly generated "IN_" id.
            return tagFormId;
        }
        /// <summary>
        /// Copies primary key settings from the source form so that SetEntity can choose the key
        /// field type. It also names the form and creates empty bill and list toolbars with the
        /// keys that later BarItemLinks name as ParentKey.
        /// </summary>
        private void SetForm(LayoutInfo tagLayout, Form tagForm, Form srcForm)
        {
            // The form id field name is left empty for the integrated form.
            tagForm.FormIdFieldName = "";
            tagForm.PkFieldName = srcForm.PkFieldName;
            tagForm.PkFieldType = srcForm.PkFieldType;
            //在源单据名称上合并“集成单据”
            tagForm.Name = new LocaleValue(srcForm.Name);
            // Appends the localized "integrated bill" text to the copied source name before it is
            // reused as the caption.
            tagForm.Name.Merger(ResManager.LoadKDString("集成单据",
                                                        "002002030028451", SubSystemType.BOS,
                                                        new object[0]), "", true);
            tagForm.SubsysId = srcForm.SubsysId;
            tagForm.ModeTypeSubId = 2100;
            FormAppearance tagFormAppearance = tagLayout.GetFormAppearance();
            tagFormAppearance.ModeTypeSubId = 2100;
            // The caption is built after the merge, so it shows the combined name.
            tagFormAppearance.Caption = new LocaleValue(tagForm.Name);
            tagFormAppearance.Width = new LocaleValue("950");
            tagFormAppearance.Height = new LocaleValue("600");
            tagFormAppearance.Menu = new BarDataManager();
            ToolBar bar = new ToolBar("billmaintoolbar");
            tagFormAppearance.Menu.AddBarItem(bar);

            tagFormAppearance.ListMenu = new BarDataManager();
            bar = new ToolBar("listmaintoolbar");
            tagFormAppearance.ListMenu.AddBarItem(bar);
        }
        /// <summary>
        /// Places an entity grid on its own tab page inside "FTab", only when the source layout has
        /// an appearance for that entity key. Otherwise the entity has no visible element.
        /// </summary>
        private void SetEntityAppearance(LayoutInfo tagLayout, LayoutInfo srcLayout, string entityKey,
                Entity tagEntry, EntityAppearance tagEntityAppearance)
        {
            EntityAppearance appearance = srcLayout.GetEntityAppearance(entityKey);
            if (appearance != null)
            {
                TabPageAppearance tabPage = new TabPageAppearance();
                // Tab page keys are "FTab" plus the entity key, which keeps them unique per
                // entity; the grid names this key as its Container.
                tabPage.Key = "FTab" + tagEntry.Key;
                tabPage.Container = "FTab";
                tabPage.ZOrderIndex = 1;
                tabPage.Height = new LocaleValue("0");
                tabPage.Width = new LocaleValue("0");
                tabPage.Caption = new LocaleValue(tagEntry.Name);
                tagLayout.Add(tabPage);
                tagEntityAppearance.Container = tabPage.Key;
                // The grid fills the whole tab page and keeps the source element type and caption.
                tagEntityAppearance.Dock = (int)DockEnums.DockFill;
                tagEntityAppearance.ElementType = appearance.ElementType;
                tagEntityAppearance.Key = tagEntry.Key;
                tagEntityAppearance.Caption = new LocaleValue(appearance.Caption);
                tagLayout.Add(tagEntityAppearance);

            }


        }

        /// <summary>
        /// Adds cloned fields to the target business info and their cloned appearances to the
        /// target layout. Header fields are laid out three per row: left starts at 5 and grows by
        /// 320, that is width 300 plus a 20 gap, and after every third field it returns to 5 while
        /// top grows by 25. Example: index 1 gives (5,10), 2 gives (325,10), 3 gives (645,10), and
        /// 4 gives (5,35). The counters restart on each call.
        /// </summary>
        private void AddField(SequenceReader seqreader, BusinessInfo tagBusinessInfo, LayoutInfo tagLayout, LayoutInfo srcLayout, List<Field> fds)
        {
            int index = 1;
            int left = 5;
            int top = 10;
            int width = 300;
            int labelwidht = 100;
            foreach (Field fd in fds)
            {
                FieldAppearance srcAppearnce = srcLayout.GetFieldAppearance(fd.Key);
                FieldAppearance tagAppearance = null;
                if (srcAppearnce != null)
                {
                    // A field without a source appearance is still added to the business info, but
                    // it gets no layout element.
                    tagAppearance = srcAppearnce.Clone() as FieldAppearance;
                }
                // Update actions, update events and the suffix are cleared so that the clone
                // carries none of the source field's behaviour.
                fd.UpdateActions = new List<FormBusinessService>();
                fd.FireUpdateEvent = 0;
                fd.Suffix = "";
                if (fd is BaseDataField)
                {
                    (fd as BaseDataField).RefPropertyKeys = new List<RefPropertyElement>();
                }
                else if (fd is BillStatusField)
                {
                    // For each status item, the menu and field control rules are replaced with
                    // empty lists.
                    List<Kingdee.BOS.Core.Metadata.StatusElement.StatusItem> items = ((BillStatusField)fd).StatusItems;
                    foreach (Kingdee.BOS.Core.Metadata.StatusElement.StatusItem item in items)
                    {
                        item.MenuControlItems = new List<Kingdee.BOS.Core.Metadata.StatusElement.MenuControlItem>();
                        item.FieldControlItems = new List<Kingdee.BOS.Core.Metadata.StatusElement.FieldControlItem>();
                    }
                }
                else if (fd is MulBaseDataField)
                {
                    (fd as MulBaseDataField).TableName = "t_" + seqreader.GetSequence<string>().FirstOrDefault();
                }
                else if (fd is MulAssistantField)
                {
                    (fd as MulAssistantField).TableName = "t_" + seqreader.GetSequence<string>().FirstOrDefault();
                }
                // Fields of the source header or sub-header are all moved onto the single target
                // header entity and positioned in "FPanelHeader".
                if (fd.Entity is HeadEntity || fd.Entity is SubHeadEntity)
                {
                    //原表单头的字段直接归为一类
                    fd.Entity = _tagHeadEntity;
                    fd.EntityKey = this._tagHeadEntity.Key;
                    if (tagAppearance != null)
                    {
                        tagAppearance.EntityKey = this._tagHeadEntity.Key;
                        tagAppearance.Container = "FPanelHeader";
                        tagAppearance.Left = new LocaleValue(left.ToString());
                        tagAppearance.Top = new LocaleValue(top.ToString());
                        tagAppearance.LabelWidth = new LocaleValue(labelwidht.ToString());
                        tagAppearance.Width = new LocaleValue(width.ToString());
                        // index counts every field in the list, including those without an
                        // appearance, so a skipped appearance still uses up a slot in the row
                        // count.
                        if (index % 3 == 0)
                        {
                            left = 5;
                            top = top + 25;
                        }
                        else
                        {
                            left = left + 300 + 20;
                        }
                    }
                }
                
                //将外观加入布局
                if (tagAppearance != null)
                {
                    // The cloned appearance is pointed at the cloned field, not at the source
                    // field.
                    tagAppearance.Field = fd;
                    tagLayout.Add(tagAppearance);
                }
                tagBusinessInfo.Add(fd);
                index++;
            }
        }
        /// <summary>
        /// Clones each requested source field and groups the clones by entity key, ignoring case. A
        /// key listed twice produces two clones in the same list.
        /// </summary>
        private Dictionary<string, List<Field>> BuilderEntityDictionary(BusinessInfo srcBusinessInfo)
        {
            Dictionary<string, List<Field>> dct =
                new Dictionary<string, List<Field>>(StringComparer.OrdinalIgnoreCase);
            foreach (string key in this._createIntegratedParam.FieldKeys)
            {
                // Cloning keeps the source metadata unchanged while AddField modifies the field.
                Field fd = srcBusinessInfo.GetField(key).Clone() as Field;
                List<Field> fds;
                if (dct.Keys.Contains<string>(fd.EntityKey))
                {
                    fds = dct[fd.EntityKey];
                }
                else
                {
                    fds = new List<Field>();
                    dct[fd.EntityKey] = fds;
                }
                fds.Add(fd);
            }
            return dct;

        }

        /// <summary>
        /// Copies a fixed set of source operations, looked up by operation id in the listed order
        /// and skipped when the source lacks them. Each clone is stripped of parameters,
        /// permission, services, plugins and validations. Four of them also get list toolbar
        /// buttons.
        /// </summary>
        private void CreateOperations(BusinessInfo srcBusinessInfo, LayoutInfo tagLayout, Form tagForm)
        {
            List<FormOperation> formOperations = srcBusinessInfo.GetForm().FormOperations;
            long[] ids = new long[] { 35L, 29L, 8L, 10L, 3L, 9L, 1L, 18L };
            List<FormOperation> opers = new List<FormOperation>();
            foreach (long id in ids)
            {
                // Find returns the first operation with the id, so duplicates in the source are
                // ignored.
                FormOperation oper = formOperations.Find(o => o.OperationId == id);
                if (oper != null)
                {
                    opers.Add(oper);
                }
            }
            //设置格式菜单栏的返回数据菜单
            FormAppearance tagAppearance = tagLayout.GetFormAppearance();
            // The return-data item is added before the loop, so it comes ahead of the copied
            // operations in the list menu.
            this.AddReturnMenu(tagForm, tagAppearance);

            foreach (FormOperation oper in opers)
            {
                FormOperation newOper = oper.Clone() as FormOperation;
                newOper.Parmeter = new OperationParameter();
                newOper.PermissionItemId = "";
                newOper.AppBusinessService.Clear();
                newOper.ServicePlugins.Clear();
                newOper.Validations.Clear();
                newOper.LoadKeys = "[]";
                tagForm.FormOperations.Add(newOper);
                // Only these four ids get buttons; the other copied operations exist on the form
                // without a toolbar entry.
                if (oper.OperationId == 35L || oper.OperationId == 29L ||
                    oper.OperationId == 3L || oper.OperationId == 18L)
                {
                    BarButtonItem bitem = new BarButtonItem("tb_" + newOper.Operation);
                    bitem.IsShowTitle = true;
                    if (oper.OperationId == 18L)
                    {
                        // Operation 18 gets the localized exit text as caption and description
                        // instead of the source operation name.
                        bitem.Caption = MultiLangUtil.LoadUseLanguageValue(this._createIntegratedParam.Context,
                                ResManager.LoadKDString("退出", "002002030028316", SubSystemType.BOS, new object[0]),
                                "002002030028316", SubSystemType.BOS);
                        bitem.Description = MultiLangUtil.LoadUseLanguageValue(this._createIntegratedParam.Context,
                                ResManager.LoadKDString("退出", "002002030028316", SubSystemType.BOS, new object[0]),
                                "002002030028316", SubSystemType.BOS);
                        // A sequence of 20 against 0 for the return button pushes this button
                        // after the others.
                        bitem.Seq = 20;//显示在最后
                    }
                    else
                    {
                        bitem.Description = new LocaleValue(oper.OperationName);
                        bitem.Caption = new LocaleValue(oper.OperationName);
                    }
                    bitem.ClickActions = new List<FormBusinessService>();
                    // The click action is built from the source operation, while the stripped
                    // clone is what gets stored in FormOperations.
                    bitem.ClickActions.Add(oper.ConvertFormBusinessService());
                    BarItemLink barLink = new BarItemLink();
                    barLink.BarItemKey = bitem.Key;
                    barLink.ParentKey = "listmaintoolbar";
                    tagAppearance.ListMenu.AddBarItem(bitem);
                    tagAppearance.ListMenu.BarItemLinks.Add(barLink);
                    //将退出添加到表单工具栏
                    if (oper.OperationId == 18L)
                    {
                        barLink = new BarItemLink();
                        barLink.BarItemKey = bitem.Key;
                        barLink.ParentKey = "billmaintoolbar";
                        tagAppearance.Menu.AddBarItem(bitem);
                        tagAppearance.Menu.BarItemLinks.Add(barLink);
                    }

                }
            }
        }
        /// <summary>
        /// Adds a new "ReturnData" operation to the form, with a list toolbar button whose click
        /// action is built from that operation. It returns the link it created.
        /// </summary>
        private BarItemLink AddReturnMenu(Form tagForm, FormAppearance formApp)
        {

            //添加返回数据菜单
            FormOperation backFormOper = new FormOperation();
            // Id and Operation are both set to "ReturnData"; the button key becomes
            // "tb_ReturnData".
            backFormOper.Id = backFormOper.Operation = "ReturnData";
            backFormOper.OperationId = 34L;
            backFormOper.OperEleIds = "34";
            backFormOper.WriteOperateLog = false;
            backFormOper.LoadKeys = "[]";
            backFormOper.OperationName = MultiLangUtil.LoadUseLanguageValue(this._createIntegratedParam.Context,
            ResManager.LoadKDString("返回数据", "002002030029038", SubSystemType.BOS, new object[0]),
                "002130030028359", SubSystemType.BOS);
            tagForm.FormOperations.Add(backFormOper);
            BarButtonItem barItem = new BarButtonItem("tb_" + backFormOper.Operation);
            barItem.IsShowTitle = true;
            barItem.Description = backFormOper.OperationName;
            barItem.Caption = backFormOper.OperationName;
            // Sequence 0 places this button first among the list toolbar items.
            barItem.Seq = 0;
            barItem.Visible = 54;
            barItem.VisibleExt = "011011";
            barItem.ClickActions = new List<FormBusinessService>();
            barItem.ClickActions.Add(backFormOper.ConvertFormBusinessService());
            BarItemLink barLink = new BarItemLink();
            barLink.BarItemKey = barItem.Key;
            barLink.ParentKey = "listmaintoolbar";
            formApp.ListMenu.AddBarItem(barItem);
            formApp.ListMenu.BarItemLinks.Add(barLink);
            return barLink;
        }
        /// <summary>
        /// Creates the header panel docked at the top, an entry panel filling the remaining space,
        /// and the "FTab" tab control inside the entry panel. The keys of these three elements are
        /// the container names used by AddField and SetEntityAppearance.
        /// </summary>
        private void CreatePanelAndTab(LayoutInfo tagLayout)
        {
            PanelAppearance tagAppearnce = new PanelAppearance();
            tagAppearnce.Key = "FPanelHeader";
            tagAppearnce.ZOrderIndex = 1;
            tagAppearnce.Dock = (int)(DockEnums.DockTop);
            tagAppearnce.Height = new LocaleValue("296");
            tagAppearnce.Width = new LocaleValue("764");
            tagLayout.Add(tagAppearnce);
            tagAppearnce = new PanelAppearance();
            tagAppearnce.Key = "FPanelEntry";
            tagAppearnce.Dock = (int)(DockEnums.DockFill);
            tagAppearnce.Height = new LocaleValue("0");
            tagAppearnce.Width = new LocaleValue("200");
            tagAppearnce.Left = new LocaleValue("108");
            tagAppearnce.Top = new LocaleValue("355");
            tagLayout.Add(tagAppearnce);
            TabControlAppearance tagTabAppearnce = new TabControlAppearance();
            tagTabAppearnce.Key = "FTab";
            tagTabAppearnce.ZOrderIndex = 1;
            tagTabAppearnce.Dock = (int)(DockEnums.DockFill);
            tagTabAppearnce.Height = new LocaleValue("80");
            tagTabAppearnce.Width = new LocaleValue("300");
            tagTabAppearnce.Left = new LocaleValue("108");
            tagTabAppearnce.Top = new LocaleValue("355");
            // The tab control lives in the entry panel, so entity tab pages appear below the
            // header panel.
            tagTabAppearnce.Container = "FPanelEntry";
            tagLayout.Add(tagTabAppearnce);


        }



        /// <summary>
        /// Copies the identity and key settings of a source entity onto a new target entity, binds
        /// it to the given table and registers it. It then adds three generated fields to it: a
        /// text source key field, an integer source database id field and the target key field. All
        /// three are named through IntegrationUtil from the target entity.
        /// </summary>
        private void SetEntity(BusinessInfo tagInfo, Entity tagEntry, Entity srcEntry, string tableName)
        {
            tagEntry.Key = srcEntry.Key;
            tagEntry.EntryName = srcEntry.EntryName;
            tagEntry.EntityType = srcEntry.EntityType;
            tagEntry.Seq = srcEntry.Seq;
            tagEntry.PkFieldType = srcEntry.PkFieldType;
            tagEntry.EntryPkFieldName = srcEntry.EntryPkFieldName;
            tagEntry.Name = new LocaleValue(srcEntry.Name);
            // The cast relies on the caller having created tagEntry with the same entity type as
            // srcEntry; otherwise as yields null.
            if (srcEntry is SubEntryEntity)
            {
                (tagEntry as SubEntryEntity).ParentEntityKey = (srcEntry as SubEntryEntity).ParentEntityKey;
            }
            // The table name is set before Add so that the entity is registered with its final
            // table.
            tagEntry.TableName = tableName;
            tagInfo.Add(tagEntry);
            //增加PK字段
            string FPkFieldName = IntegrationUtil.GetSrcFieldName("FSrcPKId_", tagEntry);
            Field fdPkField = new TextField(FPkFieldName);
            fdPkField.FieldName = FPkFieldName;
            fdPkField.Id = FPkFieldName;
            fdPkField.PropertyName = FPkFieldName;
            // Only this field gets a localized display name; the other two generated fields are
            // named after their field names.
            fdPkField.Name = MultiLangUtil.LoadUseLanguageValue(this._createIntegratedParam.Context,
                ResManager.LoadKDString("源表内码", "002002030028357", SubSystemType.BOS, new
                                    object[0]),
                "002002030028357", SubSystemType.BOS);
            fdPkField.EntityKey = tagEntry.Key;
            tagInfo.Add(fdPkField);
            //增加源单据标识
            string FSrcDbIdFieldName = IntegrationUtil.GetSrcFieldName("FSrcDbId_", tagEntry);
            IntegerField fdFunction = new IntegerField(FSrcDbIdFieldName);
            fdFunction.FieldName = FSrcDbIdFieldName;
            fdFunction.Id = FSrcDbIdFieldName;
            fdFunction.PropertyName = FSrcDbIdFieldName;
            fdFunction.Name = new LocaleValue(FSrcDbIdFieldName);
            fdFunction.EntityKey = tagEntry.Key;
            tagInfo.Add(fdFunction);

            //单据保存的真实PK字段
            string trueKey = IntegrationUtil.GetTargetFieldName(tagEntry);
            Field fdKey;
            // The key field type follows the form's key type, which SetForm copied from the
            // source, so SetForm must run before any SetEntity call.
            if (tagInfo.GetForm().PkFieldType == EnumPkFieldType.String)
            {
                fdKey = new TextField(trueKey);
            }
            else
            {
                fdKey = new IntegerField(trueKey);
            }
            fdKey.FieldName = trueKey;
            fdKey.Id = trueKey;
            fdKey.PropertyName = trueKey;
            fdKey.Name = new LocaleValue(trueKey);
            fdKey.EntityKey = tagEntry.Key;
            tagInfo.Add(fdKey);
        }


    }
}
