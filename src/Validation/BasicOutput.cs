/*
 * Turns an array of extended data entities into a lazy sequence of StringItem values, each pairing
 * an entity with the string that the supplied function derives from its DataEntity.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FormValidationElement.EntryEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Core.Validation;

namespace Kingdee.BOS.App.Core.Validation
{
	internal sealed class BasicOutput : IEnumerable<StringItem>, IEnumerable
	{
		/// <summary>
		/// The array is kept by reference, so changes made to it before enumeration show up in the
		/// output.
		/// </summary>
		private ExtendedDataEntity[] dataEntities;

		private Func<object, string> getStringFunc;

		public BasicOutput(ExtendedDataEntity[] dataEntities, Func<object, string> getStringFunc)
		{
			this.dataEntities = dataEntities;
			this.getStringFunc = getStringFunc;
		}

		/// <summary>
		/// This is a deferred iterator: nothing runs until the first MoveNext, and each full pass
		/// calls getStringFunc once per entity, in array order.
		/// </summary>
		public IEnumerator<StringItem> GetEnumerator()
		{
			foreach (ExtendedDataEntity extendedDataEntity in dataEntities)
			{
				yield return new StringItem
				{
					StringValue = getStringFunc(extendedDataEntity.DataEntity),
					ExtendedDataEntity = extendedDataEntity
				};
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
