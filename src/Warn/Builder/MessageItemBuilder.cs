/*
 * Turns each data row of a warning run into one message item per receiver. CreateMessageItemList
 * resolves the solution's receivers once. For each row it then runs the plug-in before hook, reads
 * that row's variables, and builds a single message entity with title, content, links and variable
 * substitution. That entity is cloned for every merged receiver, and each clone becomes a
 * WarnMessageItem recorded in the shared WarnMessage: in the per-user collection, as a display
 * record and as a card record. All inputs come from the ParsingContext given to the constructor.
 */
using Kingdee.BOS.App.Core.Warn.Parser;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Core.Warn.PlugIn.Args;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.WorkflowMember;
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.App.Core.Warn.MessageLink;

namespace Kingdee.BOS.App.Core.Warn.Builder
{
	/// <summary>
	/// 预警消息生成器
	/// </summary>
	public class MessageItemBuilder : IWarnMessageItemBuilder
	{
		
		/// <summary>
		/// Set only in the constructor; every member reads its inputs through this context.
		/// </summary>
		public ParsingContext ParsingContext { get; private set; }

		public WarnMessage WarnMessage
		{
			get
			{
				// Read through the context, so items and records added here are visible to anyone
				// holding the same context.
				return this.ParsingContext.WarnMessage;
			}
		}

		/// <summary>
		/// Supplies the per-row variable values used for substitution, receiver resolution and
		/// display fields.
		/// </summary>
		public MessageVariableContianer WarnMessageVariableContianer;

		public IMessageLinkParser MessageLinkParser { get; private set; }

		private BusinessInfo _displayMessageBusinessInfo;
		protected BusinessInfo DisplayMessageBusinessInfo
		{
			get
			{
				// Loaded on first access and cached for the builder's lifetime, so the metadata
				// lookup runs at most once per builder.
				if (_displayMessageBusinessInfo == null)
				{
					_displayMessageBusinessInfo = WarnParserHelper.GetFormMetadataBusinessInfo(ParsingContext.Context, "BAS_WarnDisplayMsg");
				}
				return _displayMessageBusinessInfo;
			}
		}

		private BusinessInfo _warnCardMessageBusinessInfo;
		protected BusinessInfo WarnCardMessageBusinessInfo
		{
			get
			{
				// Same lazy caching as the display message metadata.
				if (_warnCardMessageBusinessInfo == null)
				{
					_warnCardMessageBusinessInfo = WarnParserHelper.GetFormMetadataBusinessInfo(ParsingContext.Context, "BAS_WarnCardMsg");
				}
				return _warnCardMessageBusinessInfo;
			}
		}

		/// <summary>
		/// 消息创建生成器
		/// </summary>
		internal MessageItemBuilder(ParsingContext parsingContext)
		{
			this.ParsingContext = parsingContext;
			// Combines solution variables, variable fields, metadata and source data;
			// GetDataSourceRowVariables later reads one row through it.
			WarnMessageVariableContianer = new MessageVariableReaderContianer(parsingContext.SolutionVariableValues,
			this.ParsingContext.AllVariableFieldCollection, this.ParsingContext.WarnSolutionMetadata,
			this.ParsingContext.WarnDataSourceMetadata, this.ParsingContext.WarnSolutionDynamicData)
			{
				Languaes = this.ParsingContext.Context.SysLanguages,
				VariableValueReader = this.ParsingContext.VariableValueReader,
				WarnSourcePKData = this.ParsingContext.WarnSourcePKData as DynamicDataDictionary,
				WarnDataSourceQueryInfo = this.ParsingContext.WarnDataSourceQueryInfo,
				VariableReaderContianer = this.ParsingContext.VariableReaderContianer
			};

			// CreateWarnMessageItem skips link rewriting when this is null.
			MessageLinkParser = new MessageLinkPaserProvider().GetLinkParser(parsingContext);

			// Starts at 2052; the user locale wins, then the log locale, and the default stays
			// only when both are null.
			this.WarnMessageVariableContianer.LCID = 2052;
			if (this.ParsingContext.Context.UserLocale != null)
			{
				this.WarnMessageVariableContianer.LCID = this.ParsingContext.Context.UserLocale.LCID;
			}
			else if (this.ParsingContext.Context.LogLocale != null)
			{
				this.WarnMessageVariableContianer.LCID = this.ParsingContext.Context.LogLocale.LCID;
			}
		}

		/// <summary>
		/// Builds a JSON object of the configured key fields for a row, e.g. keys FBillNo and FID
		/// give {"FBillNo":"...","FID":"..."}; with no keys it returns an empty string rather than
		/// null.
		/// </summary>
		private string GetMessageEntityKeyValue(WarnRowData rowData)
		{
			var dataKeys = this.ParsingContext.WarnDataFiledKeyValues;
			if (dataKeys.Count != 0)
			{
				JSONObject result = new JSONObject();
				foreach (string item in dataKeys)
				{
					string val = GetDataKeyValue(rowData, item);
					result.Add(item, val);
				}
				return result.ToJSONString();
			}
			return string.Empty;
		}

		/// <summary>
		/// 创建消息实体列表 
		/// 如果比如方案设置了多个用户接收，那么每个用户都要创建一条消息实体
		/// </summary>
		public virtual List<WarnMessageItem> CreateMessageItemList()
		{
			VariableValueDictionary soluctionVariables = this.WarnMessageVariableContianer.WarnSolutionVariables;
			// Receivers are resolved once for the whole run; only the variable-based part is
			// re-evaluated per row below.
			UserMemberReceiverCollection userMemberReceivers = new WarnMessageReceiverService()
				.GeUserMemberReceiverCollection(ParsingContext.Context, ParsingContext.ReceiverMembers);
			List<WarnMessageItem> items = CreateReceiverWarnMessageItemList(soluctionVariables, userMemberReceivers);
			// The list is stored on WarnMessage before it is returned, so the caller and the
			// message share the same list.
			this.ParsingContext.WarnMessage.MessageEntityList = items;
			return  this.ParsingContext.WarnMessage.MessageEntityList;
		}

		private List<WarnMessageItem> CreateReceiverWarnMessageItemList(VariableValueDictionary soluctionVariables
			, UserMemberReceiverCollection userMemberReceivers)
		{
			List<WarnMessageItem> messages = new List<WarnMessageItem>();
			WarnObjectDataCollection warnObjectDataCollection = this.WarnMessage.WarnObjectDataCollection;
			var receiverService = new WarnMessageReceiverService();
			// 设计器的收件人信息是些死数据的，要把表达式的收件人变量和用户引用合并一起
			// 如果这里符合表达式的用户特别多，则发生效率非常差   

			foreach (WarnRowData rowData in warnObjectDataCollection.Rows)
			{
				// The plug-in hook runs before the row's variables are read, so it sees the row as
				// delivered.
				BeforeBuildWarnMessageItemEventArgs(rowData);

				//每个表，字段值不一样
				VariableValueDictionary variables = this.WarnMessageVariableContianer.GetDataSourceRowVariables(rowData);

				//每行数据，生成一个手机消息传输对象，从默认属性生成消息体
				WarnMobileMessage mobileMessage = CreateMoblieMessage();

				//每行数据，生成一个消息实体，包含了值，以及生成超链接（该超链接生成时，需要有关联表的主键ID值，消息体的信息部分除外）

				MessageEntityExt messageEntity = CreateMessageEntity(variables, rowData, mobileMessage);
				MessageEntity entity = messageEntity?.MessageEntity;

				// A row that yields no entity produces no items, no display records and no card
				// records.
				if (messageEntity != null && entity != null)
				{
					//消息体生成出来后，重新生成每个人引用的定向消息

					List<UserMember> receivers = userMemberReceivers.UserMembers.ToList();
					// Variable receivers depend on this row's values, so different rows can reach
					// different users. MergerUserMemgerListAndDistinctId combines them with the
					// fixed members.
					List<UserMember> variableReceivers = receiverService.GetVariablesReceivers(ParsingContext.Context,
					userMemberReceivers.UserVariableMembers, variables.GetKeyStringValues());
					receivers = WarnMessageReceiverService.MergerUserMemgerListAndDistinctId(receivers, variableReceivers);

					// One timestamp per row is shared by all that row's display and card records.
					DateTime currTime = ServiceHelper.GetService<ITimeService>().GetSystemDateTime(this.ParsingContext.Context); //预警的消息显示时间

					foreach (IMember member in receivers)
					{
						// Member Ids must parse as integers; a non-numeric Id throws and ends the
						// whole build.
						long userId = long.Parse(member.Id);
						// Each receiver gets its own clone, so setting ReceiverId and
						// ReceiversDisp does not touch the other receivers' entities.
						MessageEntity prcoessEntity = entity.Clone() as MessageEntity;
						prcoessEntity.ReceiverId = userId;
						prcoessEntity.ReceiversDisp = member.Name;

						MessageEntity_L entityL = messageEntity.GetMessageEntity_L();

						WarnMessageItem warnMessageItem = CreateWarnMessageItem(rowData, prcoessEntity, entityL, mobileMessage);

						messages.Add(warnMessageItem);

						#region 自有任务中心读取的列表
						// Indexed by user id for the task center list.
						WarnMessage.UserWarnMessageCollection.Add(userId, warnMessageItem);

						SendDisplayWarnMessage formDisplyDynamicObject = new SendDisplayWarnMessage(this.DisplayMessageBusinessInfo.GetDynamicObjectType());

						// Display values come from the row variables and the warn Id. They are
						// kept both as a JSON object in Data and as a string in FData.
						var keyValues = WarnDetailDisplayHelper.GetDisplayFieldKeyValue(variables, this.ParsingContext.Context, ObjectUtils.GetString( this.ParsingContext.WarnSchedule.WarnId));
						JSONObject record = JSONObject.Parse(KDObjectConverter.SerializeObject(keyValues));
						formDisplyDynamicObject.Data = record;
						formDisplyDynamicObject.WarnMessageItem = warnMessageItem;

						formDisplyDynamicObject["FData"] = record.ToJSONString();
						// FidMsgID ties the display record back to its message item.
						formDisplyDynamicObject["FidMsgID"] = warnMessageItem.MessageDetialPKId;
						formDisplyDynamicObject["FUserID"] = userId;
						formDisplyDynamicObject["FCreateTime"] = currTime;


						WarnMessage.SendDisplayWarnMessageCollection.Add(formDisplyDynamicObject);

						// Built like the display record, with FWarnId added.
						SendWarnCardMessage warnCardMessage = new SendWarnCardMessage(this.WarnCardMessageBusinessInfo.GetDynamicObjectType());


						var cardKeyValues = WarnCardSetHelper.GetWarnCardFieldKeyValue(variables, this.ParsingContext.Context, ObjectUtils.GetString(this.ParsingContext.WarnSchedule.WarnId));
						JSONObject cardRecord = JSONObject.Parse(KDObjectConverter.SerializeObject(cardKeyValues));
						warnCardMessage.Data = cardRecord;
						warnCardMessage.WarnMessageItem = warnMessageItem;



						warnCardMessage["FData"] = cardRecord.ToJSONString();
						warnCardMessage["FidMsgID"] = warnMessageItem.MessageDetialPKId;
						warnCardMessage["FUserID"] = userId;
						warnCardMessage["FCreateTime"] = currTime;
						warnCardMessage["FWarnId"] = ObjectUtils.GetString(this.ParsingContext.WarnSchedule.WarnId);

						WarnMessage.SendWarnCardMessageCollection.Add(warnCardMessage);

						#endregion
						// Runs after the item and both records exist, so the plug-in sees a
						// completed item.
						AfterBuildWarnMessageItemEventArgs(warnMessageItem);
					}
				}
			}
			// Holds rows × receivers items, e.g. 3 rows with 2 receivers each give 6 items.
			return messages;
		}

		/// <summary>
		///  读取简单消息生成规则生成消息实体
		/// </summary>
		/// <param name="rowData">当前一行数据</param>
		/// <returns>返回消息实体MessageEntity</returns>
		public MessageEntityExt CreateMessageEntity(VariableValueDictionary variables, WarnRowData rowData, WarnMobileMessage mobileMessage)
		{
			WarnMessageSetting 	messageSetting = this.WarnMessage.MessageSetting;
			DynamicObject messageSetDynamicObject = messageSetting.WarnMessageSetDataObject;
			// The entity starts from the raw title and content templates of the message setting.
			MessageEntity msgEntity = (MessageEntity)new DynamicObject(MessageEntity.MessageEntityType);
			msgEntity.MsgType = MessageType.NewMessageType;
			msgEntity.ObjectTypeId = this.ParsingContext.WarnObjectBusinessInfo.GetForm().Id;
			//设置 消息标题
			msgEntity.Title = messageSetting.TitleSetting;

			//设置消息体内容
			msgEntity.Content = messageSetting.ContentSetting;
			//设置消息业务ID
			msgEntity.AttachData = this.ParsingContext.WarnSchedule.WarnId;
			// Uses local DateTime.Now, whereas the display and card records use the system time
			// service.
			msgEntity.CreateTime = DateTime.Now;
			msgEntity.MessageId = SequentialGuid.NewGuid().ToString();

			// The sender is set only when Sender_Id is present; its text must parse as an int.
			if (messageSetDynamicObject["Sender_Id"] != null)
				msgEntity.SenderId = int.Parse(messageSetDynamicObject["Sender_Id"].ToString());

			MessageEntityExt messageExt = new MessageEntityExt(msgEntity)
			{
				Content_L = WarnParserHelper.CloneValue(messageSetting.FormatConent),
				Title_L = WarnParserHelper.CloneValue(messageSetting.FormatTitle),
				Title = messageSetting.TitleSetting,
				Content = messageSetting.ContentSetting
			};

			//先处理超链接，最后才处理 是由于生成超链接时，需要有主键等信息，要不就多一个更新消息操作 2017.03.31
			MessageLinkHelper.SetLink(MessageLinkParser, messageExt);

			// Blank mobile title or content is filled from the unsubstituted templates, so the
			// parsers below substitute the mobile text as well.
			if (mobileMessage != null)
			{
				if (string.IsNullOrWhiteSpace(mobileMessage.Title))
				{
					mobileMessage.Title = msgEntity.Title;
				}
				if (string.IsNullOrWhiteSpace(mobileMessage.Content))
				{
					mobileMessage.Content = msgEntity.Content;
				}
			}
			//把表达式值替换
			if (msgEntity.Title.Contains("{") ||
				msgEntity.Content.Contains("{"))
			{
				if (WarnMessage.MessageVariablies != null)
				{
					ArithmeticParser arithmeticParser = new ArithmeticParser(ParsingContext);
					arithmeticParser.Parse(messageExt, variables, mobileMessage);
					MessageVariableValuePaser paser = new MessageVariableValuePaser(this.ParsingContext);
					paser.Parse(variables, messageExt, mobileMessage);
				}
			}

			//KeyValue 用来判断消息是否重复的，如果为null，则要写成''.
			//2016-06-06 商务预警及专项检查需要，能根据分录中取到主键字段ID作判断

			msgEntity.KeyValue = GetMessageEntityKeyValue(rowData);
			return messageExt;
		}

		protected virtual WarnMobileMessage CreateMoblieMessage()
		{
			WarnMobileMessage item = null;
			// Returns null when mobile sending is off; CreateMessageEntity checks for null before
			// using it.
			if (WarnMessage.IsSendMobileMessage && item == null)
			{
				item = new WarnMobileMessage(this.WarnMessage.MobileStyles)
				{
					Title = this.WarnMessage.MobileTitle,
					Content = this.WarnMessage.MobileContent,
					IsMobileStyleByAppSelf = WarnMessage.IsMobileStyleByAppSelf,
				};
			}
			return item;
		}


		protected virtual WarnMessageItem CreateWarnMessageItem(WarnRowData rowData, MessageEntity messageEntity, MessageEntity_L messageEntity_L, WarnMobileMessage mobileMessage)
		{
			JSONObject linkJson = null;
			//生成超链接
			//这里处理内容，并生成数据标识
			if (MessageLinkParser != null)
			{
				// Link content is rewritten for both the localized and plain content, but the link
				// JSON is taken from the localized content only.
				messageEntity_L.Content = MessageLinkParser.GetLinkContent(messageEntity_L.Content, rowData);
				messageEntity.Content = MessageLinkParser.GetLinkContent(messageEntity.Content, rowData);
				linkJson = MessageLinkParser.GetLinkJson(messageEntity_L.Content, rowData);
			}
			WarnMessageItem item = new WarnMessageItem(rowData, messageEntity)
			{
				Level = this.ParsingContext.WarnSchedule.Level,
				MobileMessage = mobileMessage,
				MessageEntity_L = messageEntity_L
			};

			//将超链接添加到消息体 走到这里说明消息是合法的了
			if (linkJson != null)
			{
				// Link data is merged into the item's DataKeyValues.
				MessageLinkUtils.AddItemToJsonObject(linkJson, item.DataKeyValues);
			}
			return item;
		}


		protected virtual void BeforeBuildWarnMessageItemEventArgs(WarnRowData rowData)
		{
			BeforeBuildMessageItemEventArgs args = new BeforeBuildMessageItemEventArgs(rowData, this.ParsingContext.WarnSoultionData,
				this.WarnMessage, this.ParsingContext.Context);

			this.ParsingContext.PlugInProxy.BeforeBuildMessageItem(args);
		}


		protected virtual void AfterBuildWarnMessageItemEventArgs(WarnMessageItem warnMessageItem)
		{
			MessageEntity msg = warnMessageItem.MessageEntity as MessageEntity;
			// KeyValue is captured before the plug-in runs, so AddNewkeyValueToJson can compare
			// the old and new values and update DataKeyValues if the plug-in changed the key.
			string objkeyValues = msg.KeyValue;

			AfterBuildMessageItemEventArgs args = new AfterBuildMessageItemEventArgs(warnMessageItem, this.ParsingContext.WarnSoultionData,
				this.WarnMessage, this.ParsingContext.Context);

			this.ParsingContext.PlugInProxy.AfterBuildMessageItem(args);
			MessageItemKeyValueUtils.AddNewkeyValueToJson(objkeyValues, msg.KeyValue, warnMessageItem.DataKeyValues);
		}

		internal UserMemberReceiverCollection GetWarnSoluctionUserMemberReciverCollection(WarnMessage warnMessage)
		{
			return new WarnMessageReceiverService().GeUserMemberReceiverCollection(this.ParsingContext.Context, this.ParsingContext.ReceiverMembers);
		}

		private string GetDataKeyValue(WarnRowData rowData, string fieldName)
		{
			if (rowData is WarnRowDynamicObject)
			{
				// Property names are compared in upper case, so field-name case does not matter.
				List<string> fieldNames = ((WarnRowDynamicObject)rowData).DataRow.DynamicObjectType.Properties.Cast<DynamicProperty>().Select(x => x.Name.ToUpperInvariant()).ToList();
				if (!fieldNames.Contains(fieldName.ToUpperInvariant()))
				{
					//处理没有数据实体没有选择实体类型，不存在fieldname的情况
					fieldName = "fidentityid";
				}
			}
			// A missing or null value becomes an empty string.
			return (rowData[fieldName] ?? "").ToString();
		}
	}
}
