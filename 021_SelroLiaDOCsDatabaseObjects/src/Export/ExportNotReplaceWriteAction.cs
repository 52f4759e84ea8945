/*
 * Chain link that turns every object with SystemType None into an Insert before passing it on.
 * Objects that already have another system type are left as they are.
 */
using System.Threading.Tasks;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Export
{
	internal sealed class ExportNotReplaceWriteAction : ExportObjectWriteAction
	{
		public ExportNotReplaceWriteAction(ExportObjectWriteAction next)
			: base(next)
		{
		}

		public override async ValueTask ProcessAsync(ReferenceDataObject dataObject)
		{
			if (dataObject.SystemType == SystemObjectType.None)
			{
				dataObject.SystemType = SystemObjectType.Insert;
			}

			await Next.ProcessAsync(dataObject);
		}
	}
}
