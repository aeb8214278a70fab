/*
 * Turns one warning run's matched items into light-app records. These are a summary header, links
 * from users to that summary, message-summary (group) rows, one message row per item, and receiver
 * rows. All of them are staged in a LightAppRepository and written by a single Save. Send checks
 * that a light-app setting exists. SendSummaryMessage then builds the overall and per-group
 * arithmetic, and SendByUserCollection walks each user's items through SendUserLightAppMessage.
 * State is shared through ParsingContext: the settings, the variable value reader, and
 * WarnSendMessageCollection. That collection is read for each user's existing message id and is
 * given every new light-app message id. SendByWarnMessageCollection is a second path: it builds
 * one summary over all items and links it to every distinct user.
 */
using Kingdee.BOS.App.Core.Warn.LightApp;
using Kingdee.BOS.App.Core.Warn.Parser;
using Kingdee.BOS.App.Core.Warn.Summary;
using Kingdee.BOS.Core.Log;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Enums;
using Kingdee.BOS.Core.Warn.LlightApp;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Util;
using Kingdee.BOS.WebApi.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.App.Core.Warn.Arithmetic;
using Kingdee.BOS.BusinessEntity;
using System.Data;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.App.Core.Warn.Channel
{
	public class LightAppWarnMessageChannel : IWarnMessageChannel
	{
		/// <summary>
		/// Set only by the constructor. Every other property reads through it, so
		/// WarnLightAppDetialSetting throws if WarnLightAppSetting is null; Send checks for that
		/// case before any of them are used.
		/// </summary>
		public ParsingContext ParsingContext
		{
			get;
			private set;
		}

		public Context Context
		{
			get
			{
				return this.ParsingContext.Context;
			}
		}

		public WarnLightAppSetting WarnLightAppSetting
		{
			get
			{
				return this.ParsingContext.WarnLightAppSetting;
			}
		}

		public WarnLightAppDetialSetting WarnLightAppDetialSetting
		{
			get
			{
				return this.WarnLightAppSetting.WarnLightAppDetialSetting;
			}
		}

		/// <summary>
		/// Falls back to 2052 when the context has no user locale. The value indexes the localized
		/// Name of form fields in AddGroupSummaryResult.
		/// </summary>
		public int LCID
		{
			get
			{
				if (this.Context.UserLocale != null)
				{
					return this.Context.UserLocale.LCID;
				}
				return 2052;
			}
		}

		public LightAppWarnMessageChannel(ParsingContext parsingContext)
		{
			this.ParsingContext = parsingContext;
		}

		/// <summary>
		/// Always reports success with status 0. When there is no light-app setting it returns
		/// before anything is written, and warnMessage is left unchanged. Otherwise the per-user
		/// records produced by SendSummaryMessage are attached to warnMessage.
		/// </summary>
		public ResultInfo<WarnEnums.ExecuteStatus> Send(Context ctx, WarnMessage warnMessage)
		{
			ResultInfo<WarnEnums.ExecuteStatus> resultInfo = new ResultInfo<WarnEnums.ExecuteStatus>
			{
				Successful = true,
				Result = 0
			};
			if (this.ParsingContext.WarnLightAppSetting == null)
			{
				return resultInfo;
			}
			new WarnLightAppService().GetWarnSummaryIdsByLAppSettingId(this.Context, this.ParsingContext.WarnLightAppSetting.Id);
			SendLightAppMessageCollection sendLightAppMessageCollection = this.SendSummaryMessage();
			warnMessage.SendLightAppMessageCollection = sendLightAppMessageCollection;
			return resultInfo;
		}

		public SendLightAppMessageCollection SendSummaryMessage()
		{
			// Only summary fields flagged IsSum or IsCount feed the overall summary. If none
			// qualify, summaryArithmetic stays null and SendByUserCollection stores "{}" as the
			// summary JSON.
			List<WarnVariableField> summaryFields = (from c in this.WarnLightAppSetting.SummaryFields
											where c.IsSum || c.IsCount
											select c).Select((WarnNameVariableField c) => (WarnVariableField)c).ToList<WarnVariableField>();
			SummaryArithmetic summaryArithmetic = null;
			if (summaryFields.Count > 0)
			{
				summaryArithmetic = new SummaryArithmetic(summaryFields);
				summaryArithmetic.VariableValueReader = this.ParsingContext.VariableValueReader;
			}
			WarnMessageGroupSummary msgGroupSummary = null;
			// A group summary is built when either the group field or the group summary field is
			// set. Whichever arithmetic has no field stays null and is passed to
			// WarnMessageGroupSummary as null.
			if (this.WarnLightAppDetialSetting.GroupField != null || this.WarnLightAppDetialSetting.SummaryField != null)
			{
				GroupingArithmetic groupingArithmetic = null;
				if (this.WarnLightAppDetialSetting.GroupField != null)
				{
					groupingArithmetic = new GroupingArithmetic(new List<WarnVariableField> { this.WarnLightAppDetialSetting.GroupField })
					{
						MessageItemBusinessInfo = this.ParsingContext.WarnDataSourceBusinessInfo,
						VariableValueReader = this.ParsingContext.VariableValueReader
					};
				}
				SummaryArithmetic groupSummaryArithmetic = null;
				if (this.WarnLightAppDetialSetting.SummaryField != null)
				{
					groupSummaryArithmetic = new SummaryArithmetic(new List<WarnVariableField> { this.WarnLightAppDetialSetting.SummaryField });
					groupSummaryArithmetic.VariableValueReader = this.ParsingContext.VariableValueReader;
				}
				msgGroupSummary = new WarnMessageGroupSummary(groupingArithmetic, groupSummaryArithmetic);
			}
			return this.SendByUserCollection(summaryArithmetic, msgGroupSummary);
		}

		/// <summary>
		/// For each user with at least one item, this adds one summary row, one summary-user link,
		/// and the message rows grouped under message-summary rows. Users whose item list is empty
		/// get no rows and no entry in the returned collection, which is keyed by user id.
		/// </summary>
		public SendLightAppMessageCollection SendByUserCollection(SummaryArithmetic summaryArithmetic, WarnMessageGroupSummary msgGroupSummary)
		{
			SendLightAppMessageCollection sendLightAppMessageCollection = new SendLightAppMessageCollection();
			UserWarnMessageCollection userWarnMessageCollection = this.ParsingContext.WarnMessage.UserWarnMessageCollection;
			using (LightAppRepository lightAppRepository = new LightAppRepository(this.Context, this.WarnLightAppSetting.WarnSoluctionId, this.WarnLightAppSetting))
			{
				// Called once with the user count, before any AddSummaryResult call in the loop.
				lightAppRepository.CreateSummaryDataCache(userWarnMessageCollection.Count);
				foreach (KeyValuePair<long, UserWarnMessage> userMessage in userWarnMessageCollection)
				{
					long userId = userMessage.Key;
					List<WarnMessageItem> messageItems = userMessage.Value.GetMessageItems();
					if (messageItems.Count >= 1)
					{
						string contentFormat = this.WarnLightAppSetting.ContentFormat;
						string summaryResultJsonString = "{}";
						if (summaryArithmetic != null)
						{
							SummaryResult summaryResult = summaryArithmetic.Sumary(messageItems);
							summaryResultJsonString = summaryResult.GetSummaryResultKeyValueJsonString();
						}
						// The summary row is recorded against the running context user, while the
						// link row on the next line uses the recipient userId. FID and FENTRYID
						// are read back from the returned rows and reused as foreign keys below.
						DataRow summaryRow = lightAppRepository.AddSummaryResult(summaryResultJsonString, this.Context.UserId, contentFormat);
						long summaryId = (long)summaryRow["FID"];
						DataRow summaryUserRow = lightAppRepository.AddSummaryResultUser(userId, summaryId);
						string userSummaryId = summaryUserRow["FENTRYID"].ToString();
						if (msgGroupSummary != null)
						{
							WarnMessageSummaryResult warnMessageSummaryResult = msgGroupSummary.ExcuteSummary(messageItems);
							// Each group gets its own message-summary row, and only that group's
							// items are sent under its FID. Example: five items split into groups
							// of three and two give two message-summary rows and five message rows
							// for this user.
							lightAppRepository.CreateMessageSummaryDataCache(warnMessageSummaryResult.Count);
							foreach (GroupSummaryResult gsr in warnMessageSummaryResult)
							{
								DataRow groupSummaryRow = this.AddGroupSummaryResult(lightAppRepository, summaryId, gsr);
								this.SendUserLightAppMessage(userId, summaryId, (long)groupSummaryRow["FID"], gsr.WarMessageItems, lightAppRepository);
							}
						}
						else
						{
							// Without grouping, a single message-summary row with empty group and
							// summary values holds all of the user's items.
							DataRow groupSummaryRow = lightAppRepository.AddMsgSummary(summaryId, string.Empty, string.Empty, string.Empty, string.Empty, "", "");
							this.SendUserLightAppMessage(userId, summaryId, (long)groupSummaryRow["FID"], messageItems, lightAppRepository);
						}
						sendLightAppMessageCollection.Add(userId, new SendLightAppMessage
						{
							SummaryMessage = summaryRow,
							Id = summaryId.ToString(),
							UserId = userId,
							UserSummaryId = userSummaryId
						});
					}
				}
				// All rows staged for every user are written by this one call, inside the using
				// block and before the repository is disposed.
				lightAppRepository.Save();
			}
			return sendLightAppMessageCollection;
		}

		/// <summary>
		/// Builds one summary over ParsingContext.WarnMessage.MessageEntityList instead of one per
		/// user. Receivers for each item come from that item's user-to-message-id dictionary, and
		/// the single summary is then linked to every user known to WarnSendMessageCollection.
		/// </summary>
		public void SendByWarnMessageCollection(SummaryArithmetic summaryArithmetic, WarnMessageGroupSummary msgGroupSummary)
		{
			UserWarnMessageCollection userWarnMessageCollection = this.ParsingContext.WarnMessage.UserWarnMessageCollection;
			using (LightAppRepository lightAppRepository = new LightAppRepository(this.Context, this.WarnLightAppSetting.WarnSoluctionId, this.WarnLightAppSetting))
			{
				List<WarnMessageItem> messageEntityList = this.ParsingContext.WarnMessage.MessageEntityList;
				string contentFormat = this.WarnLightAppSetting.ContentFormat;
				string summaryResultJsonString = "{}";
				if (summaryArithmetic != null)
				{
					SummaryResult summaryResult = summaryArithmetic.Sumary(messageEntityList);
					summaryResultJsonString = summaryResult.GetSummaryResultKeyValueJsonString();
				}
				DataRow summaryRow = lightAppRepository.AddSummaryResult(summaryResultJsonString, this.Context.UserId, contentFormat);
				long summaryId = (long)summaryRow["FID"];
				if (msgGroupSummary != null)
				{
					WarnMessageSummaryResult warnMessageSummaryResult = msgGroupSummary.ExcuteSummary(messageEntityList);
					foreach (GroupSummaryResult gsr in warnMessageSummaryResult)
					{
						DataRow groupSummaryRow = this.AddGroupSummaryResult(lightAppRepository, summaryId, gsr);
						this.SendLightAppMessage(summaryId, (long)groupSummaryRow["FID"], gsr.WarMessageItems, lightAppRepository);
					}
				}
				else
				{
					DataRow groupSummaryRow = lightAppRepository.AddMsgSummary(summaryId, string.Empty, string.Empty, string.Empty, string.Empty, "", "");
					this.SendLightAppMessage(summaryId, (long)groupSummaryRow["FID"], messageEntityList, lightAppRepository);
				}
				// Distinct ensures that a user who appears under several items still gets only one
				// link to the summary.
				List<long> userIds = this.ParsingContext.WarnSendMessageCollection.GetAllWarnUserMsgUserIds().Distinct<long>().ToList<long>();
				lightAppRepository.CreateSummaryUserDataCache(userIds.Count);
				foreach (long summaryUserId in userIds)
				{
					lightAppRepository.AddSummaryResultUser(summaryUserId, summaryId);
				}
				lightAppRepository.Save();
			}
		}

		/// <summary>
		/// Adds one message row per item whatever its receivers. Receiver rows, user-summary rows
		/// and collection entries are added only for the users in that item's dictionary. Each such
		/// user's message id is the first id in their collection, or empty when the collection is
		/// empty.
		/// </summary>
		public void SendLightAppMessage(long summaryId, long msgSummaryId, List<WarnMessageItem> warnMessageItems, LightAppRepository lightAppRepository)
		{
			WarnSendMessageCollection warnSendMessageCollection = this.ParsingContext.WarnSendMessageCollection;
			lightAppRepository.CreateAppMessageDataCache(warnMessageItems.Count);
			foreach (WarnMessageItem warnMessageItem in warnMessageItems)
			{
				WarnUserMsgIdDictionary warnUserMsgIdDictionary = warnSendMessageCollection.GetWarnUserMsgIdDictionary(warnMessageItem);
				string warnVariableDispalyJsonString = WarnParserHelper.GetWarnVariableDispalyJsonString(this.ParsingContext.VariableValueReader, warnMessageItem.WarnRowData, this.WarnLightAppDetialSetting.DisplayFields);
				DataRow dataRow = lightAppRepository.AddLightAppMessage(summaryId, warnVariableDispalyJsonString);
				// An item with no users keeps its message row but gets no receiver or user-summary
				// rows.
				if (warnUserMsgIdDictionary.Count >= 1)
				{
					lightAppRepository.CreateMessageRecevierData(warnUserMsgIdDictionary.Count);
					lightAppRepository.CreateAppMsgGroupDataCache(warnUserMsgIdDictionary.Count);
					foreach (KeyValuePair<long, UserMsgIdCollection<string>> keyValuePair in warnUserMsgIdDictionary)
					{
						long userId = keyValuePair.Key;
						string messageId = string.Empty;
						if (keyValuePair.Value.Count > 0)
						{
							messageId = keyValuePair.Value.FirstOrDefault<string>();
						}
						lightAppRepository.AddMessageRecevier(userId, (long)dataRow["FMSGID"], messageId);
						lightAppRepository.AddUserMessageSummary(userId, summaryId, msgSummaryId, (long)dataRow["FMSGID"]);
						this.ParsingContext.WarnSendMessageCollection.AddLightAppWarnMessage(warnMessageItem, userId, (long)dataRow["FMSGID"]);
					}
				}
			}
		}

		/// <summary>
		/// Single-user form of SendLightAppMessage: every item gets a message row, a receiver row
		/// and a user-summary row for the given user. The new FMSGID is recorded back into
		/// WarnSendMessageCollection so later steps can find it.
		/// </summary>
		public void SendUserLightAppMessage(long userId, long summaryId, long msgSummaryId, List<WarnMessageItem> warnMessageItems, LightAppRepository lightAppRepository)
		{
			lightAppRepository.CreateMessageRecevierData(warnMessageItems.Count);
			lightAppRepository.CreateAppMessageDataCache(warnMessageItems.Count);
			lightAppRepository.CreateAppMsgGroupDataCache(warnMessageItems.Count);
			WarnSendMessageCollection warnSendMessageCollection = this.ParsingContext.WarnSendMessageCollection;
			foreach (WarnMessageItem warnMessageItem in warnMessageItems)
			{
				warnSendMessageCollection.GetWarnUserMsgIdDictionary(warnMessageItem);
				string messageId = string.Empty;
				// When the item has no message id for this user, the receiver row is stored with
				// an empty id instead of failing.
				if (!warnSendMessageCollection.TryGetWarnUserMsgId(warnMessageItem, userId, out messageId))
				{
					messageId = string.Empty;
				}
				string warnVariableDispalyJsonString = WarnParserHelper.GetWarnVariableDispalyJsonString(this.ParsingContext.VariableValueReader, warnMessageItem.WarnRowData, this.WarnLightAppDetialSetting.DisplayFields);
				DataRow dataRow = lightAppRepository.AddLightAppMessage(summaryId, warnVariableDispalyJsonString);
				lightAppRepository.AddMessageRecevier(userId, (long)dataRow["FMSGID"], messageId);
				lightAppRepository.AddUserMessageSummary(userId, summaryId, msgSummaryId, (long)dataRow["FMSGID"]);
				this.ParsingContext.WarnSendMessageCollection.AddLightAppWarnMessage(warnMessageItem, userId, (long)dataRow["FMSGID"]);
			}
		}

		/// <summary>
		/// Writes one message-summary row for a group, using only the first group field value and
		/// the first summary field. Example: grouping on a base-data field with raw value "1001"
		/// stores "1001" as groupValue. The reader's display value for that field becomes
		/// groupDisplayValue, and the lookup form id becomes formIdStr.
		/// </summary>
		public DataRow AddGroupSummaryResult(LightAppRepository lightAppRepository, long summaryId, GroupSummaryResult groupSummaryResult)
		{
			string groupValue = string.Empty;
			string groupDisplayValue = string.Empty;
			string formIdStr = string.Empty;
			string displayOfFieldName = string.Empty;
			string measureUnitName = string.Empty;
			if (groupSummaryResult.GroupFieldValues.Count > 0)
			{
				KeyValuePair<WarnVariableField, string> keyValuePair = groupSummaryResult.GroupFieldValues.First<KeyValuePair<WarnVariableField, string>>();
				displayOfFieldName = ((keyValuePair.Key.FormField != null) ? keyValuePair.Key.FormField.Name[this.LCID] : string.Empty);
				// The display value defaults to the raw group value and is replaced only when the
				// reader returns a display value.
				groupDisplayValue = (groupValue = keyValuePair.Value);
				WarnVariableField key = keyValuePair.Key;
				object displayValue = null;
				// The display value is read from the row data of the group's first item.
				if (this.ParsingContext.VariableValueReader.TryGetDisplayValue(groupSummaryResult.WarMessageItems.FirstOrDefault<WarnMessageItem>().WarnRowData, key, out displayValue))
				{
					groupDisplayValue = ((displayValue != null) ? displayValue.ToString() : string.Empty);
				}
				// formIdStr is filled only when the group field is a BaseDataField and stays empty
				// otherwise.
				if (key.FormField as BaseDataField != null)
				{
					formIdStr = (key.FormField as BaseDataField).LookUpObject.FormId;
				}
			}
			string summaryValue = string.Empty;
			if (groupSummaryResult.SummaryResult != null && groupSummaryResult.SummaryResult.Count > 0)
			{
				SummaryField summaryField = groupSummaryResult.SummaryResult.First<SummaryField>();
				summaryValue = summaryField.ValueString;
				if (summaryField.WarnVariableField != null && summaryField.WarnVariableField.FormField != null)
				{
					// The summary field's localized name is stored in the slot named
					// measureUnitName.
					measureUnitName = summaryField.WarnVariableField.FormField.Name[this.LCID];
				}
			}
			return lightAppRepository.AddMsgSummary(summaryId, groupValue, summaryValue, groupDisplayValue, displayOfFieldName, measureUnitName, formIdStr);
		}

		/// <summary>
		/// Delegates to WarnMessageReceiverService, passing ParsingContext.ReceiverMembers.
		/// </summary>
		public bool IsExistsVariablesReceiver()
		{
			return WarnMessageReceiverService.IsExistsVariablesReceiver(this.ParsingContext.ReceiverMembers);
		}
	}
}
