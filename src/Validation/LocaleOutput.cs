/*
 * Produces one StringItem for each translation of a localized property on each entity. Only
 * translations whose language id is in the context's UseLanguageIds are kept. Enumeration is lazy
 * and follows entity order, then the LocaleValue's own order.
 */
using System.Collections;
using System.Collections.Generic;
using Kingdee.BOS.Core;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.App.Core.Validation
{
	internal sealed class LocaleOutput : IEnumerable<StringItem>, IEnumerable
	{
		private ExtendedDataEntity[] dataEntities;

		private IDataEntityProperty property;

		/// <summary>
		/// The enumerator reads this for its language filter. Only the three-argument constructor
		/// assigns it.
		/// </summary>
		private Context ctx;

		public LocaleOutput(ExtendedDataEntity[] dataEntities, IDataEntityProperty property)
		{
			this.dataEntities = dataEntities;
			this.property = property;
		}

		public LocaleOutput(ExtendedDataEntity[] dataEntities, IDataEntityProperty property, Context vCtx)
		{
			this.dataEntities = dataEntities;
			this.property = property;
			this.ctx = vCtx;
		}

		public IEnumerator<StringItem> GetEnumerator()
		{
			foreach (ExtendedDataEntity extendedDataEntity in dataEntities)
			{
				// The property value must be a LocaleValue or the cast throws. A null value yields
				// no items for that entity.
				LocaleValue currentLocaleValue = (LocaleValue)property.GetValue(extendedDataEntity.DataEntity);
				if (currentLocaleValue != null)
				{
					using (IEnumerator<KeyValuePair<int, string>> enumerator = currentLocaleValue.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							KeyValuePair<int, string> current = enumerator.Current;
							// Example: a value with translations for ids 1 and 2, where
							// UseLanguageIds holds only 2, yields one item carrying the id-2 text.
							if (ctx.UseLanguageIds.Contains(current.Key))
							{
                                yield return new StringItem
                                {
                                    StringValue = current.Value,
                                    ExtendedDataEntity = extendedDataEntity
                                };
                            }
						}
					}
				}
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
