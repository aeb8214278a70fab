/*
 * Turns a TargetExecuteResult into one record of the BAS_TargetExecuteResult form and saves it
 * through the registered ISaveService. The form's BusinessInfo is loaded on first use and cached
 * per instance, and both building and saving use it. Save does nothing for a null result.
 * CreateTargetExecutionDyObj returns an empty list for null and a one-element list otherwise.
 */
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Core.SqlBuilder;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Log;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.DynamicForm.Operation;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Core.Target;
using Kingdee.BOS.App.Core.Warn;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Metadata.FieldElement;

namespace Kingdee.BOS.App.Core.Target
{
	public class TargetExcutionSaveService
	{
		public TargetExcutionSaveService(Context ctx)
		{
			this.Context = ctx;
		}

		public Context Context { get; set; }

		/// <summary>
		/// Loaded on first access and reused for the life of this instance, so the form metadata is
		/// fetched at most once while it loads successfully.
		/// </summary>
		protected BusinessInfo TargetExecutionBusinessInfo
		{
			get
			{
				if (this._targetExecutionBusinessInfo == null)
				{
					this._targetExecutionBusinessInfo = WarnParserHelper.GetFormMetadataBusinessInfo(this.Context, "BAS_TargetExecuteResult");
				}
				return this._targetExecutionBusinessInfo;
			}
		}

		public void Save(TargetExecuteResult executeResult)
		{
			if (executeResult != null)
			{
				List<DynamicObject> saveDyObjs = this.CreateTargetExecutionDyObj(executeResult);
				// The list is converted to an array and saved together with this form's
				// BusinessInfo.
				ServiceHelper.GetService<ISaveService>().Save(this.Context, this.TargetExecutionBusinessInfo, saveDyObjs.ToArray(), null, "");
			}
		}

		public List<DynamicObject> CreateTargetExecutionDyObj(TargetExecuteResult executeResult)
		{
			List<DynamicObject> list = new List<DynamicObject>();
			if (executeResult != null)
			{
				DynamicObjectType dynamicObjectType = this.TargetExecutionBusinessInfo.GetDynamicObjectType();
				DynamicObject dynamicObject = new DynamicObject(dynamicObjectType);
				// The _Id suffix sets the target reference by its id value.
				dynamicObject["FTargetId_Id"] = executeResult.TargetId;
				dynamicObject["FTargetNumber"] = executeResult.TargetNumber;
				dynamicObject["FTargetName"] = executeResult.TargetName;
				dynamicObject["FDataSourceId"] = executeResult.DataSourceId;
				// Enum fields such as type, calculation method, execute type and status are stored
				// as their integer values.
				dynamicObject["FTargetType"] = (int)executeResult.TargetType;
				dynamicObject["FUseObject"] = executeResult.UseObject;
				dynamicObject["FExecuteStartTime"] = executeResult.ExecuteStartTime;
				dynamicObject["FExecuteEndTime"] = executeResult.ExecuteEndTime;
				// TimeConsuming is copied as given and is not derived here from the start and end
				// times.
				dynamicObject["FTimeConsuming"] = executeResult.TimeConsuming;
				dynamicObject["FTargetCalMethor"] = (int)executeResult.TargetCalMethor;
				dynamicObject["FExecuteType"] = (int)executeResult.ExecuteType;
				dynamicObject["FExecuteStatus"] = (int)executeResult.ExecuteStatus;
				dynamicObject["FExecuteInfo"] = executeResult.ExecuteInfo;
				list.Add(dynamicObject);
			}
			return list;
		}

		private BusinessInfo _targetExecutionBusinessInfo;
	}
}
