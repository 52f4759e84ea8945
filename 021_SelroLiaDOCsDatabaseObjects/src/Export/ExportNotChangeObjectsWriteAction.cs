/*
 * Chain link that marks objects whose id is in a shared set so they are exported as not to be
 * changed. Only objects whose SystemType is still None are touched.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Export
{
	internal sealed class ExportNotChangeObjectsWriteAction : ExportObjectWriteAction
	{
		private readonly HashSet<int> _notChangeObjects;

		public ExportNotChangeObjectsWriteAction(HashSet<int> notChangeObjects, ExportObjectWriteAction next)
			: base(next)
		{
			_notChangeObjects = notChangeObjects;
		}

		public override async ValueTask ProcessAsync(ReferenceDataObject dataObject)
		{
			if (_notChangeObjects.Contains(((PrimaryKey)dataObject.Key).Id) && dataObject.SystemType == SystemObjectType.None)
			{
				SetNotChange(dataObject);
			}

			await Next.ProcessAsync(dataObject);
		}

		/// <summary>
		/// An object with MasterServerId 0 just becomes Insert. Any other object becomes
		/// NotChange_ForExport and loses its master server id, links, linked objects, desktop links
		/// and signatures, so only the bare object is written.
		/// </summary>
		private static void SetNotChange(ReferenceDataObject dataObject)
		{
			if (dataObject.MasterServerId == 0)
			{
				dataObject.SystemType = SystemObjectType.Insert;
				return;
			}

			dataObject.SystemType = SystemObjectType.NotChange_ForExport;

			dataObject.MasterServerId = 0;
			dataObject.Links = null;
			dataObject.AnyReferenceLinks = null;
			dataObject.LinkedObjects = null;
			dataObject.DesktopLinks = null;
			dataObject.Signatures = null;
		}
	}
}
