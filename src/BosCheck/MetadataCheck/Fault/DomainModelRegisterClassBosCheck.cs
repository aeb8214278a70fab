/*
 * Compares each domain model's registered plug-in class names against a built-in table of expected
 * values, and reports a Risk result for each one that differs. The constructor fills that table
 * with seven named class strings per domain model id. Check then loads all domain models from the
 * metadata service and skips any whose id is not in the table. For the rest it tests the seven
 * fields one after another, adding a separate result for each mismatch. The registered value has
 * its spaces removed before comparison, while the report shows it unchanged. Cancellation is
 * polled once per model.
 */
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.BosCheck;
using Kingdee.BOS.Core.Metadata.ElementMetadata;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.BosCheck.MetadataCheck.Fault
{
	public class DomainModelRegisterClassBosCheck : AbstractMetadataBosCheck
	{
		/// <summary>
		/// Sets the check's name and description, then builds the expected-class table once per
		/// instance, so every later call to Check reuses it.
		/// </summary>
		public DomainModelRegisterClassBosCheck()
		{
			this.CheckItem = new BosCheckInfo
			{
				Name = "领域模型注册插件类检查",
				Desc = "检查领域模型注册的插件类是否被篡改"
			};
			// Must be created before InitDefaultRegisterClass runs, because
			// AddDefaultRegisterClass writes into this dictionary; swapping the two lines would
			// throw a NullReferenceException.
			this._defaultClassDictionary = new ConcurrentDictionary<int, ConcurrentDictionary<string, string>>();
			this.InitDefaultRegisterClass();
		}

		/// <summary>
		/// Produces up to seven results per domain model, one for each field whose registered value
		/// differs from the table entry for that model's id; a model that matches on all fields
		/// adds nothing.
		/// </summary>
		public override void Check()
		{
			base.Check();
			IMetaDataService service = ServiceHelper.GetService<IMetaDataService>();
			// The full list is fetched once with the check's context, before any comparison
			// starts.
			List<DomainModel> domainModels = service.GetDomainModelList(base.CheckContext.Context);
			foreach (DomainModel domainModel in domainModels)
			{
				// Polled only at the top of each iteration, so a model whose comparison has begun
				// finishes all seven tests before the loop stops; results already added are not
				// removed here.
				if (base.IsCancellationRequested())
				{
					break;
				}
				// Models whose id is not one of the nineteen listed in InitDefaultRegisterClass
				// produce no result at all.
				if (this._defaultClassDictionary.ContainsKey(domainModel.Id))
				{
					// Every entry added by AddDefaultRegisterClass holds all seven keys, so the
					// indexer lookups below cannot miss.
					ConcurrentDictionary<string, string> defaultClasses = this._defaultClassDictionary[domainModel.Id];
					// Spaces are stripped from the registered value only. For id 100, a stored
					// "Kingdee.BOS.Model.Bill.BillModel, Kingdee.BOS.Model" becomes the table
					// string exactly and passes, whereas a different type name yields a Risk
					// result.
					if (!StringUtils.EqualsIgnoreCase(defaultClasses["ModelClass"], domainModel.ModelClass.Replace(" ", "")))
					{
						BosCheckResult checkResult;
						if ((checkResult = new BosCheckResult()) != null)
						{
							checkResult.CheckObject = "DomainModel";
							checkResult.CheckSubItemName = ResManager.LoadKDString("检查领域模型注册插件类【ModelClass】是否被篡改", "0151515155404000023002", SubSystemType.BOS, new object[0]);
							checkResult.CheckResultType = BosCheckInfo.BosCheckResultType.Risk;
							// The message shows the model name, the expected value and the
							// registered value as stored, spaces included, so the reported text
							// may differ from what was compared.
							checkResult.CheckResult = string.Format(ResManager.LoadKDString("领域模型【{0}】的注册插件类【ModelClass】{1}被篡改为{2}。", "0151515155404000023003", SubSystemType.BOS, new object[0]), new object[]
							{
								domainModel.Name,
								defaultClasses["ModelClass"],
								domainModel.ModelClass
							});
						}
						base.AddCheckResult(checkResult);
					}
					// The remaining six tests repeat this pattern for one field each, with their
					// own resource keys; each mismatch adds its own result independently of the
					// others.
					if (!StringUtils.EqualsIgnoreCase(defaultClasses["ViewClass"], domainModel.ViewClass.Replace(" ", "")))
					{
						BosCheckResult checkResult;
						if ((checkResult = new BosCheckResult()) != null)
						{
							checkResult.CheckObject = "DomainModel";
							checkResult.CheckSubItemName = ResManager.LoadKDString("检查领域模型注册插件类【ViewClass】是否被篡改", "0151515155404000023004", SubSystemType.BOS, new object[0]);
							checkResult.CheckResultType = BosCheckInfo.BosCheckResultType.Risk;
							checkResult.CheckResult = string.Format(ResManager.LoadKDString("领域模型【{0}】的注册插件类【ViewClass】{1}被篡改为{2}。", "0151515155404000023005", SubSystemType.BOS, new object[0]), new object[]
							{
								domainModel.Name,
								defaultClasses["ViewClass"],
								domainModel.ViewClass
							});
						}
						base.AddCheckResult(checkResult);
					}
					if (!StringUtils.EqualsIgnoreCase(defaultClasses["Controller"], domainModel.Controller.Replace(" ", "")))
					{
						BosCheckResult checkResult;
						if ((checkResult = new BosCheckResult()) != null)
						{
							checkResult.CheckObject = "DomainModel";
							checkResult.CheckSubItemName = ResManager.LoadKDString("检查领域模型注册插件类【Controller】是否被篡改", "0151515155404000023006", SubSystemType.BOS, new object[0]);
							checkResult.CheckResultType = BosCheckInfo.BosCheckResultType.Risk;
							checkResult.CheckResult = string.Format(ResManager.LoadKDString("领域模型【{0}】的注册插件类【Controller】{1}被篡改为{2}。", "0151515155404000023007", SubSystemType.BOS, new object[0]), new object[]
							{
								domainModel.Name,
								defaultClasses["Controller"],
								domainModel.Controller
							});
						}
						base.AddCheckResult(checkResult);
					}
					if (!StringUtils.EqualsIgnoreCase(defaultClasses["ModelEventProxy"], domainModel.ModelEventProxy.Replace(" ", "")))
					{
						BosCheckResult checkResult;
						if ((checkResult = new BosCheckResult()) != null)
						{
							checkResult.CheckObject = "DomainModel";
							checkResult.CheckSubItemName = ResManager.LoadKDString("检查领域模型注册插件类【ModelEventProxy】是否被篡改", "0151515155404000023008", SubSystemType.BOS, new object[0]);
							checkResult.CheckResultType = BosCheckInfo.BosCheckResultType.Risk;
							checkResult.CheckResult = string.Format(ResManager.LoadKDString("领域模型【{0}】的注册插件类【ModelEventProxy】{1}被篡改为{2}。", "0151515155404000023009", SubSystemType.BOS, new object[0]), new object[]
							{
								domainModel.Name,
								defaultClasses["ModelEventProxy"],
								domainModel.ModelEventProxy
							});
						}
						base.AddCheckResult(checkResult);
					}
					if (!StringUtils.EqualsIgnoreCase(defaultClasses["ViewEventProxy"], domainModel.ViewEventProxy.Replace(" ", "")))
					{
						BosCheckResult checkResult;
						if ((checkResult = new BosCheckResult()) != null)
						{
							checkResult.CheckObject = "DomainModel";
							checkResult.CheckSubItemName = ResManager.LoadKDString("检查领域模型注册插件类【ViewEventProxy】是否被篡改", "0151515155404000023010", SubSystemType.BOS, new object[0]);
							checkResult.CheckResultType = BosCheckInfo.BosCheckResultType.Risk;
							checkResult.CheckResult = string.Format(ResManager.LoadKDString("领域模型【{0}】的注册插件类【ViewEventProxy】{1}被篡改为{2}。", "0151515155404000023011", SubSystemType.BOS, new object[0]), new object[]
							{
								domainModel.Name,
								defaultClasses["ViewEventProxy"],
								domainModel.ViewEventProxy
							});
						}
						base.AddCheckResult(checkResult);
					}
					if (!StringUtils.EqualsIgnoreCase(defaultClasses["DesignerClass"], domainModel.DesignerClass.Replace(" ", "")))
					{
						BosCheckResult checkResult;
						if ((checkResult = new BosCheckResult()) != null)
						{
							checkResult.CheckObject = "DomainModel";
							checkResult.CheckSubItemName = ResManager.LoadKDString("检查领域模型注册插件类【DesignerClass】是否被篡改", "0151515155404000023012", SubSystemType.BOS, new object[0]);
							checkResult.CheckResultType = BosCheckInfo.BosCheckResultType.Risk;
							checkResult.CheckResult = string.Format(ResManager.LoadKDString("领域模型【{0}】的注册插件类【DesignerClass】{1}被篡改为{2}。", "0151515155404000023013", SubSystemType.BOS, new object[0]), new object[]
							{
								domainModel.Name,
								defaultClasses["DesignerClass"],
								domainModel.DesignerClass
							});
						}
						base.AddCheckResult(checkResult);
					}
					// For ids 760 to 790 the table expects only this field; the other six defaults
					// are empty, so those fields pass only when the registered value is empty or
					// made of spaces.
					if (!StringUtils.EqualsIgnoreCase(defaultClasses["MetadataServiceClass"], domainModel.MetadataServiceClass.Replace(" ", "")))
					{
						BosCheckResult checkResult;
						if ((checkResult = new BosCheckResult()) != null)
						{
							checkResult.CheckObject = "DomainModel";
							checkResult.CheckSubItemName = ResManager.LoadKDString("检查领域模型注册插件类【MetadataServiceClass】是否被篡改", "0151515155404000023014", SubSystemType.BOS, new object[0]);
							checkResult.CheckResultType = BosCheckInfo.BosCheckResultType.Risk;
							checkResult.CheckResult = string.Format(ResManager.LoadKDString("领域模型【{0}】的注册插件类【MetadataServiceClass】{1}被篡改为{2}。", "0151515155404000023015", SubSystemType.BOS, new object[0]), new object[]
							{
								domainModel.Name,
								defaultClasses["MetadataServiceClass"],
								domainModel.MetadataServiceClass
							});
						}
						base.AddCheckResult(checkResult);
					}
				}
			}
		}

		/// <summary>
		/// Fills the table with one entry per known domain model id. The argument order is model,
		/// view, controller, model event proxy, view event proxy, designer, then metadata service
		/// class. Each value is an assembly-qualified type name in "Type,Assembly" form with no
		/// spaces, matching the space-stripped form that Check compares against.
		/// </summary>
		private void InitDefaultRegisterClass()
		{
			this.AddDefaultRegisterClass(100,
				"Kingdee.BOS.Model.Bill.BillModel,Kingdee.BOS.Model",
				"Kingdee.BOS.Web.Bill.BillView,Kingdee.BOS.Web",
				"Kingdee.BOS.Web.Bill.BillController,Kingdee.BOS.Web",
				"Kingdee.BOS.Core.Bill.PlugIn.BillModelPlugInProxy,Kingdee.BOS.Core",
				"Kingdee.BOS.Core.Bill.PlugIn.BillViewPlugInProxy,Kingdee.BOS.Core",
				"Kingdee.BOS.DomainModelDesigner.View.BillDesigner,Kingdee.BOS.DomainModelDesigner",
				"Kingdee.BOS.App.Core.MetaServicePlugIn.FormMetaServicePlugIn,Kingdee.BOS.App.Core");
			this.AddDefaultRegisterClass(220,
				"Kingdee.BOS.Model.SystemParameter.SystemParameterModel,Kingdee.BOS.Model",
				"Kingdee.BOS.Web.SystemParameter.SystemParameterView,Kingdee.BOS.Web",
				"Kingdee.BOS.Web.SystemParameter.SystemParameterController,Kingdee.BOS.Web",
				"Kingdee.BOS.Core.DynamicForm.PlugIn.DynamicFormModelPlugInProxy,Kingdee.BOS.Core",
				"Kingdee.BOS.Core.DynamicForm.PlugIn.DynamicFormViewPlugInProxy,Kingdee.BOS.Core",
				"Kingdee.BOS.DomainModelDesigner.View.DynamicFormDesigner,Kingdee.BOS.DomainModelDesigner",
				"Kingdee.BOS.App.Core.MetaServicePlugIn.FormMetaServicePlugIn,Kingdee.BOS.App.Core");
			// Ids 300, 310 and 360 expect only a designer class; every other field is expected to
			// be empty.
			this.AddDefaultRegisterClass(300, "", "", "", "", "",
				"Kingdee.BOS.Workflow.Designer.WorkflowDesigner,Kingdee.BOS.Workflow.Designer",
				"");
			this.AddDefaultRegisterClass(310, "", "", "", "", "",
				"Kingdee.BOS.Workflow.Designer.WorkflowDesigner,Kingdee.BOS.Workflow.Designer",
				"");
			this.AddDefaultRegisterClass(360, "", "", "", "", "",
				"Kingdee.BOS.Workflow.Designer.WorkflowDesigner,Kingdee.BOS.Workflow.Designer",
				"");
			this.AddDefaultRegisterClass(400,
				"Kingdee.BOS.Model.Base.BaseModel,Kingdee.BOS.Model",
				"Kingdee.BOS.Web.Base.BaseView,Kingdee.BOS.Web",
				"Kingdee.BOS.Web.Base.BaseController,Kingdee.BOS.Web",
				"Kingdee.BOS.Core.Base.PlugIn.BaseModelPlugInProxy,Kingdee.BOS.Core",
				"Kingdee.BOS.Core.Base.PlugIn.BaseViewPlugInProxy,Kingdee.BOS.Core",
				"Kingdee.BOS.DomainModelDesigner.View.BaseDataDesigner,Kingdee.BOS.DomainModelDesigner",
				"Kingdee.BOS.App.Core.MetaServicePlugIn.BaseMetaServicePlugIn,Kingdee.BOS.App.Core");
			this.AddDefaultRegisterClass(500,
				"Kingdee.BOS.Model.DynamicForm.DynamicFormModel,Kingdee.BOS.Model",
				"Kingdee.BOS.Web.DynamicForm.DynamicWebFormView,Kingdee.BOS.Web",
				"Kingdee.BOS.Web.DynamicForm.DynamicWebFormController,Kingdee.BOS.Web",
				"Kingdee.BOS.Core.DynamicForm.PlugIn.DynamicFormModelPlugInProxy,Kingdee.BOS.Core",
				"Kingdee.BOS.Core.DynamicForm.PlugIn.DynamicFormViewPlugInProxy,Kingdee.BOS.Core",
				"Kingdee.BOS.DomainModelDesigner.View.DynamicFormDesigner,Kingdee.BOS.DomainModelDesigner",
				"Kingdee.BOS.App.Core.MetaServicePlugIn.FormMetaServicePlugIn,Kingdee.BOS.App.Core");
			// Id 600 expects a designer and a metadata service class, and empty values for the
			// rest.
			this.AddDefaultRegisterClass(600, "", "", "", "", "",
				"Kingdee.BOS.PrintDesigner.NotePrintDesigner,Kingdee.BOS.PrintDesigner",
				"Kingdee.BOS.App.Core.MetaServicePlugIn.NoteTemplateMetaDataServicePlugIn,Kingdee.BOS.App.Core");
			this.AddDefaultRegisterClass(760, "", "", "", "", "", "",
				"Kingdee.BOS.App.Core.MetaServicePlugIn.BusinessFlowVersionMetaDataServicePlugIn,Kingdee.BOS.App.Core");
			this.AddDefaultRegisterClass(770, "", "", "", "", "", "",
				"Kingdee.BOS.App.Core.MetaServicePlugIn.BusinessFlowMetaDataServicePlugIn,Kingdee.BOS.App.Core");
			this.AddDefaultRegisterClass(780, "", "", "", "", "", "",
				"Kingdee.BOS.App.Core.MetaServicePlugIn.WriteBackRuleMetaDataServicePlugIn,Kingdee.BOS.App.Core");
			this.AddDefaultRegisterClass(790, "", "", "", "", "", "",
				"Kingdee.BOS.App.Core.MetaServicePlugIn.ConvertRuleMetaDataServicePlugIn,Kingdee.BOS.App.Core");
			// Ids 400 and 800 share every class except the metadata service class.
			this.AddDefaultRegisterClass(800,
				"Kingdee.BOS.Model.Base.BaseModel,Kingdee.BOS.Model",
				"Kingdee.BOS.Web.Base.BaseView,Kingdee.BOS.Web",
				"Kingdee.BOS.Web.Base.BaseController,Kingdee.BOS.Web",
				"Kingdee.BOS.Core.Base.PlugIn.BaseModelPlugInProxy,Kingdee.BOS.Core",
				"Kingdee.BOS.Core.Base.PlugIn.BaseViewPlugInProxy,Kingdee.BOS.Core",
				"Kingdee.BOS.DomainModelDesigner.View.BaseDataDesigner,Kingdee.BOS.DomainModelDesigner",
				"Kingdee.BOS.App.Core.MetaServicePlugIn.FormMetaServicePlugIn,Kingdee.BOS.App.Core");
			this.AddDefaultRegisterClass(900,
				"Kingdee.BOS.Model.DynamicForm.DynamicFormModel,Kingdee.BOS.Model",
				"Kingdee.BOS.Web.DynamicForm.DynamicWebFormView,Kingdee.BOS.Web",
				"Kingdee.BOS.Web.DynamicForm.DynamicWebFormController,Kingdee.BOS.Web",
				"Kingdee.BOS.Core.DynamicForm.PlugIn.DynamicFormModelPlugInProxy,Kingdee.BOS.Core",
				"Kingdee.BOS.Core.DynamicForm.PlugIn.DynamicFormViewPlugInProxy,Kingdee.BOS.Core",
				"Kingdee.BOS.DomainModelDesigner.View.DynamicFormDesigner,Kingdee.BOS.DomainModelDesigner",
				"Kingdee.BOS.App.Core.MetaServicePlugIn.FormMetaServicePlugIn,Kingdee.BOS.App.Core");
			this.AddDefaultRegisterClass(1300,
				"Kingdee.BOS.Model.Warn.WarnModel,Kingdee.BOS.Model",
				"Kingdee.BOS.Web.Warn.WarnView,Kingdee.BOS.Web",
				"Kingdee.BOS.Web.Warn.WarnController,Kingdee.BOS.Web",
				"Kingdee.BOS.Core.Warn.PlugIn.WarnModelPlugInProxy,Kingdee.BOS.Core",
				"Kingdee.BOS.Core.Warn.PlugIn.WarnViewPlugInProxy,Kingdee.BOS.Core",
				"Kingdee.BOS.DomainModelDesigner.View.WarnDesigner,Kingdee.BOS.DomainModelDesigner",
				"Kingdee.BOS.App.Core.MetaServicePlugIn.WarnMetaServicePlugIn,Kingdee.BOS.App.Core");
			this.AddDefaultRegisterClass(1400,
				"Kingdee.BOS.Mobile.Model.MobileModel,Kingdee.BOS.Mobile.Model",
				"Kingdee.BOS.Mobile.Web.MobileView,Kingdee.BOS.Mobile.Web",
				"Kingdee.BOS.Mobile.Web.MobileController,Kingdee.BOS.Mobile.Web",
				"Kingdee.BOS.Mobile.PlugIn.MobileModelPlugInProxy,Kingdee.BOS.Mobile",
				"Kingdee.BOS.Mobile.PlugIn.MobileViewPlugInProxy,Kingdee.BOS.Mobile",
				"Kingdee.BOS.DomainModelDesigner.View.MobileDesigner,Kingdee.BOS.DomainModelDesigner",
				"Kingdee.BOS.App.Core.MetaServicePlugIn.MobileMetaServicePlugIn,Kingdee.BOS.App.Core");
			this.AddDefaultRegisterClass(1600,
				"Kingdee.BOS.Model.WNReport.WNReportModel,Kingdee.BOS.Model",
				"Kingdee.BOS.Web.WNReport.WNReportView,Kingdee.BOS.Web",
				"Kingdee.BOS.Web.WNReport.WNReportController,Kingdee.BOS.Web",
				"Kingdee.BOS.Core.WNReport.PlugIn.WNReportModelPlugInProxy,Kingdee.BOS.Core",
				"Kingdee.BOS.Core.WNReport.PlugIn.WNReportViewPlugInProxy,Kingdee.BOS.Core",
				"Kingdee.BOS.DomainModelDesigner.View.DynamicFormDesigner,Kingdee.BOS.DomainModelDesigner",
				"Kingdee.BOS.App.Core.MetaServicePlugIn.FormMetaServicePlugIn,Kingdee.BOS.App.Core");
			this.AddDefaultRegisterClass(2100,
				"Kingdee.BOS.Model.Bill.IntegratedBillModel,Kingdee.BOS.Model",
				"Kingdee.BOS.Web.Bill.IntegratedBillView,Kingdee.BOS.Web",
				"Kingdee.BOS.Web.Bill.BillController,Kingdee.BOS.Web",
				"Kingdee.BOS.Core.Bill.PlugIn.BillModelPlugInProxy,Kingdee.BOS.Core",
				"Kingdee.BOS.Core.Bill.PlugIn.BillViewPlugInProxy,Kingdee.BOS.Core",
				"Kingdee.BOS.DomainModelDesigner.View.BillDesigner,Kingdee.BOS.DomainModelDesigner",
				"Kingdee.BOS.App.Core.MetaServicePlugIn.FormMetaServicePlugIn,Kingdee.BOS.App.Core");
			this.AddDefaultRegisterClass(2200,
				"Kingdee.BOS.Model.Bill.LogModel,Kingdee.BOS.Model",
				"Kingdee.BOS.Web.Bill.LogView,Kingdee.BOS.Web",
				"Kingdee.BOS.Web.Bill.LogController,Kingdee.BOS.Web",
				"Kingdee.BOS.Core.Bill.PlugIn.BillModelPlugInProxy,Kingdee.BOS.Core",
				"Kingdee.BOS.Core.Bill.PlugIn.BillViewPlugInProxy,Kingdee.BOS.Core",
				"Kingdee.BOS.DomainModelDesigner.View.BillDesigner,Kingdee.BOS.DomainModelDesigner",
				"Kingdee.BOS.App.Core.MetaServicePlugIn.FormMetaServicePlugIn,Kingdee.BOS.App.Core");
		}

		/// <summary>
		/// Stores the seven strings under fixed key names that Check reads back by the same names;
		/// renaming a key here without changing Check would make its indexer throw
		/// KeyNotFoundException.
		/// </summary>
		private void AddDefaultRegisterClass(int domainModelId, string modelClass, string viewClass, string controller, string modelEventProxy, string viewEventProxy, string designerClass, string metadataServiceClass)
		{
			// Keys compare with OrdinalIgnoreCase, so lookups by field name ignore case; values
			// are stored exactly as given.
			ConcurrentDictionary<string, string> registerClasses = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			registerClasses.TryAdd("ModelClass", modelClass);
			registerClasses.TryAdd("ViewClass", viewClass);
			registerClasses.TryAdd("Controller", controller);
			registerClasses.TryAdd("ModelEventProxy", modelEventProxy);
			registerClasses.TryAdd("ViewEventProxy", viewEventProxy);
			registerClasses.TryAdd("DesignerClass", designerClass);
			registerClasses.TryAdd("MetadataServiceClass", metadataServiceClass);
			// TryAdd keeps the first entry for an id, so a repeated id in InitDefaultRegisterClass
			// would be ignored rather than replace the earlier defaults.
			this._defaultClassDictionary.TryAdd(domainModelId, registerClasses);
		}

		/// <summary>
		/// Maps a domain model id to its expected field-name-to-class-name pairs; it is filled only
		/// during construction and read by Check.
		/// </summary>
		private readonly ConcurrentDictionary<int, ConcurrentDictionary<string, string>> _defaultClassDictionary;
	}
}
