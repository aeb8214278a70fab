/*
 * Runs form validators over a batch of business documents and records their errors in a
 * ValidateContext. Validators come from the preset Validators array or are gathered from field,
 * entry-entity and operation metadata, and save-time runs add required-field rules from the
 * document's bill type. The private Validate works in two passes: it first initializes each keyed
 * validator and binds it to its rows, filtered by any precondition. After the context's batch
 * request is submitted, it runs each validator, skipping rows that a must-input check has already
 * rejected. The id-based Validate loads documents and repeats this two-pass pattern without
 * filtering or skipping, and GetValue reads one field from a head, entry or sub-entry row.
 */
using Kingdee.BOS;
using Kingdee.BOS.App.Core.PlugInProxy;
using Kingdee.BOS.App.Core.Validation.EntryEntity;
using Kingdee.BOS.AppServer;
using Kingdee.BOS.BusinessEntity.BillType;
using Kingdee.BOS.Contracts.Permission;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DependencyRules;
using Kingdee.BOS.Core.DependencyRules.RowModel;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Interaction;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.FormValidationElement;
using Kingdee.BOS.Core.Metadata.Util;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.App.Core.Validation
{
	public class ValidationService : AppServerObject
	{
		public ValidationService(Context ctx) : base(ctx)
		{
		}

		/// <summary>
		/// When non-null, GetValidators returns this array unchanged and the public Validate uses
		/// it directly, so metadata is not consulted; bill-type and data-rule validators can still
		/// be appended to a copy.
		/// </summary>
		public AbstractValidator[] Validators { get; set; }

		/// <summary>
		/// Builds the list in a fixed order: at Save only, field validators and then validators of
		/// entities whose EntityType is 1, and at every timing point the enabled validations of the
		/// matching form operation. A null businessInfo yields an empty array.
		/// </summary>
		protected virtual AbstractValidator[] GetValidators(BusinessInfo businessInfo, Enum_TimingPoint timingPoint, string operationNumber)
		{
			if (this.Validators != null)
			{
				return this.Validators;
			}
			if (businessInfo == null)
			{
				return new AbstractValidator[0];
			}
			if (string.IsNullOrEmpty(timingPoint.ToString()))
			{
				throw new ArgumentNullException("timingPoint");
			}
			List<AbstractValidator> list = new List<AbstractValidator>();
			if (timingPoint == Enum_TimingPoint.Save)
			{
				List<Field> fieldList = businessInfo.GetFieldList();
				using (List<Field>.Enumerator enumerator = fieldList.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						Field field = enumerator.Current;
						// Fields without a dynamic property contribute no validators.
						if (field.DynamicProperty != null)
						{
							list.AddRange(field.GetValidators());
						}
					}
				}
				int entryCount = businessInfo.GetEntryCount();
				for (int i = 0; i < entryCount; i++)
				{
					Entity entity = businessInfo.GetEntity(i);
					if (entity != null && entity.EntityType == 1)
					{
						list.AddRange(entity.GetValidators());
					}
				}
			}
			// The operation number is matched case-insensitively, and only the first matching
			// operation's validations are used.
			FormOperation formOperation = businessInfo.GetForm().FormOperations.FirstOrDefault((FormOperation o) => o.Operation.EqualsIgnoreCase(operationNumber));
			if (formOperation != null && formOperation.Validations != null)
			{
				foreach (AbstractValidation abstractValidation in formOperation.Validations)
				{
					if (abstractValidation.IsUsed)
					{
						// Each call creates new validator instances, so per-run state set later
						// (EntityKey rows, DataEntities) is not shared between runs.
						AbstractValidator abstractValidator = abstractValidation.CreateValidator();
						list.Add(abstractValidator);
					}
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// Returns null when there is no document, no bill type field, no bill type value or no
		/// matching bill type. Otherwise it returns one required-field validator for each field
		/// control marked MustInput whose field exists and has a MustInput below 1.
		/// </summary>
		private AbstractValidator[] GetBillTypeValidators(BusinessInfo businessInfo, DynamicObject dataEntity)
		{
			if (dataEntity == null)
			{
				return null;
			}
			Field billTypeField = businessInfo.GetFieldList().Find((Field p) => p is BillTypeField);
			if (billTypeField == null)
			{
				return null;
			}
			// A model proxy wraps the document so the field value is read through the form model
			// rather than from the raw property.
			DynamicFormModelProxy dynamicFormModelProxy = DynamicFormModelHelper.CreateModelProxy(base.Context, businessInfo, null);
			dynamicFormModelProxy.DataObject = dataEntity;
			object billTypeValue = dynamicFormModelProxy.GetValue(billTypeField);
			dynamicFormModelProxy = null;
			if (billTypeValue == null)
			{
				return null;
			}
			// string.Equals(object) matches only when billTypeValue is a string with the same
			// text, so a non-string value finds no bill type and the method returns null.
			DynamicObject billTypeObject = ((BillTypeField)billTypeField).BillTypeInfo.Find((DynamicObject p) => p["Id"].ToString().Equals(billTypeValue));
			if (billTypeObject == null)
			{
				return null;
			}
			BillType billType = (BillType)billTypeObject;
			List<AbstractValidator> validators = new List<AbstractValidator>();
			foreach (BillTypeFieldControl billTypeFieldControl in billType.FieldControlEntries)
			{
				Field controlledField = businessInfo.GetField(billTypeFieldControl.FieldKey);
				if (controlledField != null && controlledField.MustInput < 1 && billTypeFieldControl.MustInput)
				{
					RequiredValidation requiredValidation = new RequiredValidation();
					requiredValidation.FieldKey = billTypeFieldControl.FieldKey;
					// The field key itself is used as the display value for the error.
					requiredValidation.DisplayToFieldKey = new LocaleValue(billTypeFieldControl.FieldKey);
					AbstractValidator abstractValidator = requiredValidation.CreateValidator();
					// Binding to the controlled field's entity makes the run pass take rows from
					// that entity, whether head or entry.
					abstractValidator.EntityKey = controlledField.Entity.Key;
					validators.Add(abstractValidator);
				}
			}
			return validators.ToArray();
		}

		/// <summary>
		/// Throws on a null batch or context. Validators come from the preset array or from
		/// metadata, and validateContext.Demand is reached only when at least one validator exists.
		/// </summary>
		public virtual void Validate(IEnumerable<DynamicObject> dataEntities, ValidateContext validateContext, string operationNumber)
		{
			if (dataEntities == null)
			{
				throw new ArgumentNullException("dataEntities");
			}
			if (validateContext == null)
			{
				throw new ArgumentNullException("validateContext");
			}
			AbstractValidator[] validators;
			if (this.Validators != null)
			{
				validators = this.Validators;
			}
			else
			{
				validators = this.GetValidators(validateContext.BusinessInfo, validateContext.TimingPoint, operationNumber);
			}
			if (validateContext.TimingPoint == Enum_TimingPoint.Save)
			{
				// Only the first document's bill type is read here, so every document in the batch
				// gets that bill type's required fields; per-document bill type rules are applied
				// afterwards by TryValidateBillTypeFieldControl when the option says the types
				// differ.
				AbstractValidator[] billTypeValidators = this.GetBillTypeValidators(validateContext.BusinessInfo, dataEntities.FirstOrDefault<DynamicObject>());
				if (billTypeValidators != null && billTypeValidators.Length > 0)
				{
					List<AbstractValidator> allValidators = new List<AbstractValidator>();
					allValidators.AddRange(validators);
					allValidators.AddRange(billTypeValidators);
					validators = allValidators.ToArray();
				}
			}
			if (validators.Length == 0)
			{
				return;
			}
			this.Validate(dataEntities, validateContext, validators);
			validateContext.Demand();
		}

		/// <summary>
		/// Phase one configures every validator and binds keyed ones to their rows, phase two runs
		/// them, and a final pass applies per-document bill type rules.
		/// </summary>
		private void Validate(IEnumerable<DynamicObject> dataEntities, ValidateContext validateContext, AbstractValidator[] validators)
		{
			DynamicObjectType dynamicObjectType = validateContext.BusinessInfo.GetDynamicObjectType();
			ExtendedDataEntitySet extendedDataEntitySet = this.CreateExtendedDataEntitySet(dataEntities, validateContext);
			Context context = base.Context;
			BusinessInfo businessInfo = validateContext.BusinessInfo;
			// One proxy serves all precondition evaluations and is disposed in the finally block
			// even if a validator throws.
			DynamicFormModelProxy dynamicFormModelProxy = DynamicFormModelHelper.CreateModelProxy(context, businessInfo, null);
			try
			{
				foreach (AbstractValidator abstractValidator in validators)
				{
					// Every validator is configured, but those with an empty EntityKey get no rows
					// and are skipped in the run pass.
					abstractValidator.InitializeConfiguration(validateContext, context, extendedDataEntitySet);
					if (!StringUtils.IsEmpty(abstractValidator.EntityKey))
					{
						ExtendedDataEntity[] entityRows = extendedDataEntitySet.FindByEntityKey(abstractValidator.EntityKey);
						// Each row is made the active row, and the proxy is pointed at that row's
						// head object so the expression can read head fields too. For example,
						// with three rows where the condition holds for rows 0 and 2, entityRows
						// shrinks to those two.
						if (abstractValidator.Validation != null && !string.IsNullOrEmpty(abstractValidator.Validation.PreCondition))
						{
							DynamicRowModel dynamicRowModel = new DynamicRowModel(abstractValidator.EntityKey, dynamicFormModelProxy);
							VerifyExpressionParameter verifyExpressionParameter = new VerifyExpressionParameter(dynamicRowModel, ConditionParser.PrepareExpression(abstractValidator.Validation.PreCondition), validateContext.FunctionLib);
							verifyExpressionParameter.RowModel = dynamicRowModel;
							List<ExtendedDataEntity> matchedRows = new List<ExtendedDataEntity>();
							foreach (ExtendedDataEntity extendedDataEntity in entityRows)
							{
								verifyExpressionParameter.ActiveRow = extendedDataEntity.DataEntity;
								dynamicFormModelProxy.DataObject = DynamicFormModelHelper.GetHeadDataObject(extendedDataEntity.DataEntity);
								if (ConditionParser.VerifyExpression(verifyExpressionParameter))
								{
									matchedRows.Add(extendedDataEntity);
								}
							}
							entityRows = matchedRows.ToArray();
						}
						// When no row remains, Initialize is not called and DataEntities is not
						// assigned here.
						if (entityRows != null && entityRows.Length != 0)
						{
							abstractValidator.Initialize(entityRows, validateContext, context);
							abstractValidator.DataEntities = entityRows;
						}
					}
				}
			}
			finally
			{
				if (dynamicFormModelProxy != null)
				{
					((IDisposable)dynamicFormModelProxy).Dispose();
				}
			}
			// Submit sits between the two passes, so anything the Initialize calls placed on the
			// context's batch request is sent once before any validator runs.
			validateContext.BatchRequest.Submit(base.Context);
			// Holds DataEntityIndex values that received a Forbidden error from a
			// MustInputValidator; later validators skip those rows, so validator order decides
			// which checks a rejected row still gets.
			HashSet<int> hashMustError = new HashSet<int>();
			foreach (AbstractValidator validator in validators)
			{
				if (!StringUtils.IsEmpty(validator.EntityKey))
				{
					// Snapshot of the error count, so only errors added by this validator are
					// scanned below.
					int errorCountBefore = validateContext.Error().Count;
					if (validator.DataEntities == null)
					{
						// A validator without bound rows runs with null only while no must-input
						// failure has been recorded.
						if (hashMustError.Count > 0)
						{
							continue;
						}
						validator.Validate(null, validateContext, context);
					}
					else
					{
						// For example, if a must-input check raised a Forbidden error for index 1,
						// a validator bound to indexes 0, 1 and 2 now runs on 0 and 2 only.
						List<ExtendedDataEntity> rowsToCheck = (from d in validator.DataEntities
						where !hashMustError.Contains(d.DataEntityIndex)
						select d).ToList<ExtendedDataEntity>();
						if (!rowsToCheck.Any<ExtendedDataEntity>())
						{
							continue;
						}
						validator.Validate(rowsToCheck.ToArray(), validateContext, context);
					}
					if (validator is MustInputValidator)
					{
						for (int j = errorCountBefore; j < validateContext.Error().Count; j++)
						{
							if (validateContext.Error()[j].Level == ErrorLevel.Forbidden)
							{
								hashMustError.Add(validateContext.Error()[j].DataEntityIndex);
							}
						}
					}
				}
			}
			// Runs after all regular validators, using the same row set.
			this.TryValidateBillTypeFieldControl(extendedDataEntitySet, dataEntities, validateContext);
		}

		/// <summary>
		/// Acts only when the option defines bBillTypeValueSame as false. For each document it
		/// builds required-field validators from that document's own bill type, ignoring the
		/// field's own MustInput setting, and runs them against that document's rows.
		/// </summary>
		private void TryValidateBillTypeFieldControl(ExtendedDataEntitySet dictExtendedDatas, IEnumerable<DynamicObject> dataEntities, ValidateContext validateContext)
		{
			bool billTypeValueSame = false;
			if (validateContext.Option != null && validateContext.Option.TryGetVariableValue<bool>("bBillTypeValueSame", out billTypeValueSame) && !billTypeValueSame)
			{
				BillTypeField billTypeField = validateContext.BusinessInfo.GetFieldList().FirstOrDefault((Field p) => p is BillTypeField) as BillTypeField;
				if (billTypeField != null)
				{
					foreach (DynamicObject dynamicObject in dataEntities)
					{
						// Validators are rebuilt for each document because each document may carry
						// a different bill type.
						List<AbstractValidator> validators = new List<AbstractValidator>();
						List<BillTypeFieldControl> fieldControls = this.ReadBillTypeFieldControls(billTypeField, dynamicObject);
						using (List<BillTypeFieldControl>.Enumerator enumerator = fieldControls.GetEnumerator())
						{
							while (enumerator.MoveNext())
							{
								BillTypeFieldControl billTypeFieldControl = enumerator.Current;
								if (billTypeFieldControl != null && billTypeFieldControl.MustInput)
								{
									Field field = validateContext.BusinessInfo.GetField(billTypeFieldControl.FieldKey);
									if (field != null)
									{
										RequiredValidation requiredValidation = new RequiredValidation();
										requiredValidation.FieldKey = field.Key;
										requiredValidation.DisplayToFieldKey = new LocaleValue(field.Key);
										AbstractValidator abstractValidator = requiredValidation.CreateValidator();
										abstractValidator.EntityKey = field.Entity.Key;
										ExtendedDataEntity[] entityRows = dictExtendedDatas.FindByEntityKey(abstractValidator.EntityKey);
										// Rows are linked to their document through the row's head
										// object, so each document is checked only against its own
										// bill type's rules.
										abstractValidator.DataEntities = (from p in entityRows
										where object.ReferenceEquals(DynamicFormModelHelper.GetHeadDataObject(p.DataEntity), dynamicObject)
										select p).ToArray<ExtendedDataEntity>();
										validators.Add(abstractValidator);
									}
								}
							}
						}
						// No Initialize call or batch submit happens here; each validator runs
						// directly on the rows bound above.
						foreach (AbstractValidator validator in validators)
						{
							if (!StringUtils.IsEmpty(validator.EntityKey))
							{
								int errorCountBefore = validateContext.Error().Count;
								validator.Validate(validator.DataEntities, validateContext, base.Context);
								if (validator is MustInputValidator)
								{
									bool hasForbiddenError = false;
									// Only errors added by this validator are scanned for a
									// Forbidden level.
									for (int i = errorCountBefore; i < validateContext.Error().Count; i++)
									{
										if (validateContext.Error()[i].Level == ErrorLevel.Forbidden)
										{
											hasForbiddenError = true;
											break;
										}
									}
									if (hasForbiddenError)
									{
										// Stops the remaining checks for this document only; the
										// outer loop continues with the next document.
										break;
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns an empty list when there is no bill type field, when the document's type lacks
		/// the field's property, when no bill type matches or when it has no control entries. On a
		/// match it returns the bill type's own FieldControlEntries list.
		/// </summary>
		private List<BillTypeFieldControl> ReadBillTypeFieldControls(BillTypeField billTypeField, DynamicObject dataEntity)
		{
			List<BillTypeFieldControl> list = new List<BillTypeFieldControl>();
			if (billTypeField == null)
			{
				return list;
			}
			if (!dataEntity.DynamicObjectType.Properties.ContainsKey(billTypeField.PropertyName))
			{
				return list;
			}
			// The referenced bill type id is read as a string and compared with each candidate's
			// Id text.
			string billTypeId = billTypeField.RefIDDynamicProperty.GetValue<string>(dataEntity);
			DynamicObject billTypeObject = billTypeField.BillTypeInfo.Find((DynamicObject p) => p["Id"].ToString().Equals(billTypeId));
			if (billTypeObject != null)
			{
				list = ((BillType)billTypeObject).FieldControlEntries;
			}
			if (list == null)
			{
				list = new List<BillTypeFieldControl>();
			}
			return list;
		}

		/// <summary>
		/// StartIndex is taken from the operate option before Parse runs; overriding this lets a
		/// subclass change how rows are indexed.
		/// </summary>
		protected virtual ExtendedDataEntitySet CreateExtendedDataEntitySet(IEnumerable<DynamicObject> dataEntities, ValidateContext validateContext)
		{
			ExtendedDataEntitySet extendedDataEntitySet = new ExtendedDataEntitySet();
			extendedDataEntitySet.StartIndex = OperateOptionExt.GetEntityListStartIndex(validateContext.Option);
			extendedDataEntitySet.Parse(dataEntities, validateContext.BusinessInfo);
			return extendedDataEntitySet;
		}

		/// <summary>
		/// errorInfo starts as an empty list, so the early return with true when there are no
		/// validators still hands back a list. It adds the data-rule validator but no bill type
		/// validators and does not call Demand; otherwise it returns the context's HaveError
		/// result.
		/// </summary>
		public virtual bool TryValidate(IEnumerable<DynamicObject> dataEntities, ValidateContext validateContext, out List<ValidationErrorInfo> errorInfo)
		{
			errorInfo = new List<ValidationErrorInfo>();
			if (dataEntities == null)
			{
				throw new ArgumentNullException("dataEntities");
			}
			if (validateContext == null)
			{
				throw new ArgumentNullException("validateContext");
			}
			AbstractValidator[] validators = this.GetValidators(validateContext.BusinessInfo, validateContext.TimingPoint, validateContext.OperationNumber);
			validators = this.AddDataRuleValidator(validators, validateContext);
			if (validators.Length == 0)
			{
				return true;
			}
			this.Validate(dataEntities, validateContext, validators);
			errorInfo = validateContext.Error();
			return validateContext.HaveError();
		}

		private AbstractValidator[] AddDataRuleValidator(AbstractValidator[] validators, ValidateContext validateContext)
		{
			return this.AddValidator(validators, validateContext, new DataRuleValidator());
		}

		private AbstractValidator[] AddOrgValidator(AbstractValidator[] validators, ValidateContext validateContext)
		{
			return this.AddValidator(validators, validateContext, new OrgValidator());
		}

		/// <summary>
		/// Appends newvalidator to a copy of the array only when its TimingPoints include the
		/// current timing point name and the form has a head entity. The validator is bound to the
		/// first head entity's key; otherwise the original array is returned unchanged.
		/// </summary>
		private AbstractValidator[] AddValidator(AbstractValidator[] validators, ValidateContext validateContext, AbstractValidator newvalidator)
		{
			if (newvalidator == null || !newvalidator.TimingPoints.Contains(validateContext.TimingPoint.ToString()))
			{
				return validators;
			}
			List<AbstractValidator> list = new List<AbstractValidator>();
			if (validators != null && validators.Length > 0)
			{
				list.AddRange(validators);
			}
			if (validateContext != null && validateContext.BusinessInfo != null && !validateContext.BusinessInfo.Entrys.IsEmpty<Entity>())
			{
				IEnumerable<Entity> headEntities = from e in validateContext.BusinessInfo.Entrys
				where e is HeadEntity
				select e;
				if (!headEntities.IsEmpty<Entity>())
				{
					newvalidator.EntityKey = headEntities.First<Entity>().Key;
					list.Add(newvalidator);
					return list.ToArray();
				}
			}
			return validators;
		}

		/// <summary>
		/// Loads the documents by id and runs the metadata validators with an initialize pass, one
		/// batch submit and a run pass. It does no precondition filtering, must-input skipping or
		/// bill type checks, and calls Demand once validators exist.
		/// </summary>
		public void Validate(ValidateContext validateContext, object[] objID)
		{
			if (objID == null || objID.Length == 0)
			{
				throw new ArgumentNullException("objID");
			}
			if (validateContext == null)
			{
				throw new ArgumentNullException("validateContext");
			}
			AbstractValidator[] validators = this.GetValidators(validateContext.BusinessInfo, validateContext.TimingPoint, validateContext.OperationNumber);
			if (validators.Length == 0)
			{
				return;
			}
			DynamicObjectType dynamicObjectType = validateContext.BusinessInfo.GetDynamicObjectType();
			BusinessDataReader businessDataReader = new BusinessDataReader(base.Context);
			// The loaded objects replace any in-memory documents, so validation sees the stored
			// state.
			DynamicObject[] dataObjects = businessDataReader.Load(objID, dynamicObjectType, false);
			ExtendedDataEntitySet extendedDataEntitySet = new ExtendedDataEntitySet();
			extendedDataEntitySet.Parse(dataObjects, validateContext.BusinessInfo);
			Context context = base.Context;
			foreach (AbstractValidator abstractValidator in validators)
			{
				// Validators whose entity has no rows in the loaded documents are neither
				// initialized nor run.
				ExtendedDataEntity[] entityRows = extendedDataEntitySet.FindByEntityKey(abstractValidator.EntityKey);
				if (entityRows != null && entityRows.Length > 0)
				{
					abstractValidator.Initialize(entityRows, validateContext, context);
				}
			}
			validateContext.BatchRequest.Submit(base.Context);
			foreach (AbstractValidator validator in validators)
			{
				ExtendedDataEntity[] entityRows = extendedDataEntitySet.FindByEntityKey(validator.EntityKey);
				if (entityRows != null && entityRows.Length > 0)
				{
					validator.Validate(entityRows, validateContext, context);
				}
			}
			validateContext.Demand();
		}

		/// <summary>
		/// Returns null when the field is null, has no dynamic property or its row cannot be found.
		/// </summary>
		public object GetValue(DynamicObject billEntiry, Field field, int row)
		{
			DynamicObject fieldDataObject = this.GetFieldDataObject(billEntiry, field, row);
			if (fieldDataObject != null)
			{
				return field.DynamicProperty.GetValue(fieldDataObject);
			}
			return null;
		}

		private DynamicObject GetFieldDataObject(DynamicObject billEntiry, Field field, int row)
		{
			DynamicObject dynamicObject = null;
			if (field == null)
			{
				return null;
			}
			if (field.DynamicProperty == null)
			{
				return null;
			}
			Entity entity = field.Entity;
			// A null entity property marks a head field, whose value is read from the document
			// itself, and row is ignored.
			if (entity.DynamicProperty == null)
			{
				dynamicObject = billEntiry;
			}
			else
			{
				DynamicObjectCollection entryDataObject = this.GetEntryDataObject(billEntiry, entity, row);
				if (entryDataObject == null)
				{
					return null;
				}
				if (entryDataObject.Count == 0)
				{
					return null;
				}
				// The same row index picks the entry row here after GetEntryDataObject used it to
				// pick the parent row.
				dynamicObject = entryDataObject[row];
			}
			return dynamicObject;
		}

		/// <summary>
		/// For a sub-entry it recurses to the parent entity's collection, takes the parent row at
		/// index row and returns that row's sub-entry collection. For example, row 1 selects parent
		/// entry row 1, and GetFieldDataObject then takes sub-entry row 1 of it; an out-of-range
		/// parent row yields null.
		/// </summary>
		private DynamicObjectCollection GetEntryDataObject(DynamicObject billEntiry, Entity entity, int row)
		{
			if (entity is SubEntryEntity)
			{
				SubEntryEntity subEntryEntity = (SubEntryEntity)entity;
				DynamicObjectCollection entryDataObject = this.GetEntryDataObject(billEntiry, subEntryEntity.ParentEntity, row);
				if (entryDataObject == null)
				{
					return null;
				}
				if (row >= 0 && row < entryDataObject.Count)
				{
					DynamicObject dynamicObject = entryDataObject[row];
					return (DynamicObjectCollection)subEntryEntity.DynamicProperty.GetValue(dynamicObject);
				}
				return null;
			}
			// A top-level entry collection is read directly from the document.
			return (DynamicObjectCollection)entity.DynamicProperty.GetValue(billEntiry);
		}
	}
}
