/*
 * Final chain link that hands each object to a special action supplied by the gateway. It has no
 * next link and returns that action's task directly.
 */
using System.Threading.Tasks;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Export
{
	internal sealed class ExportObjectSpecialActionWriteAction : ExportObjectWriteAction
	{
		private readonly IExportObjectSpecialAction _action;

		public ExportObjectSpecialActionWriteAction(IExportObjectSpecialAction action)
			: base(null)
		{
			_action = action;
		}

		public override ValueTask ProcessAsync(ReferenceDataObject dataObject)
		{
			return _action.ProcessObjectAsync(dataObject);
		}
	}
}
