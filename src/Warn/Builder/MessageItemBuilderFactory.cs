/*
 * Factories that map a numeric mode to a message item builder: 1 gives a plain builder, while 2
 * and 3 give permission variants. Instance always hands out the derived MessageItemBuilderFactory,
 * so callers going through it get the MessageItem builders; any other mode throws
 * NotImplementedException.
 */
using System;

namespace Kingdee.BOS.App.Core.Warn.Builder
{
	public class WarnMessageBuilderFactory
	{
		/// <summary>
		/// 消息创建工厂
		/// </summary>
		public static WarnMessageBuilderFactory Instance
		{
			get
			{
				// A new factory is created on every access.
				return new MessageItemBuilderFactory();
			}
		}

		/// <summary>
		/// 创消建消息生成器
		/// </summary>
		public virtual IWarnMessageItemBuilder Create(int modle, ParsingContext parsingContext)
		{
			switch (modle)
			{
				case 1:
					{
						return new WarnMessageBuilder(parsingContext);
					}
				case 2:
					{
						return new WarnMessagePermissionBuilder(parsingContext);
					}
				case 3:
					{
						//模式3
						return new WarnMessagePermissionBuilderV2(parsingContext);
					}
				default:
					throw new NotImplementedException();

			}
		}
	}

	public class MessageItemBuilderFactory : WarnMessageBuilderFactory
	{
		/// <summary>
		/// Uses the same mode numbers as the base but returns the MessageItem builder types.
		/// </summary>
		public override IWarnMessageItemBuilder Create(int modle, ParsingContext parsingContext)
		{
			switch (modle)
			{
				case 1:
					{
						return new MessageItemBuilder(parsingContext);
					}
				case 2:
					{
						return new MessageItemPermissionBuilder(parsingContext);
					}
				case 3:
					{
						//模式3
						return new MessageItemPermissionBuilderV2(parsingContext);
					}
				default:
					throw new NotImplementedException();

			}
		}
	}

}
