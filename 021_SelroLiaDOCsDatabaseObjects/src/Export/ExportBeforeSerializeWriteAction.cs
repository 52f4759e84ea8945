/*
 * Chain link that passes each object to a callback supplied by the caller and then hands it to the
 * next action. In chains built by ExportObjectWriteAction, that next action is serialization.
 */
using System;
using System.Threading.Tasks;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Export
{
	internal sealed class ExportBeforeSerializeWriteAction : ExportObjectWriteAction
	{
		private readonly Action<ReferenceDataObject> _beforeSerialize;

		public ExportBeforeSerializeWriteAction(Action<ReferenceDataObject> beforeSerialize, ExportObjectWriteAction next)
			: base(next)
		{
			this._beforeSerialize = beforeSerialize;
		}

		public override async ValueTask ProcessAsync(ReferenceDataObject dataObject)
		{
			// The callback runs before Next, so any change it makes to the object is what the
			// serialize step writes.
			_beforeSerialize(dataObject);
			await Next.ProcessAsync(dataObject);
		}
	}
}
