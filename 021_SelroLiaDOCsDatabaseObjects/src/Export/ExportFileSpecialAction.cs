/*
 * Exports processed objects as files, except objects whose class is a folder. A folder class is
 * any given file type that has child classes. The constructor collects these class ids once, and
 * each call checks against that set.
 */
namespace SelroLia.DOCs.DatabaseObjects.Export
{
	using System.Collections.Generic;
	using System.Threading.Tasks;

	using SelroLia.DOCs.Data;

	internal sealed class ExportFileSpecialAction : IExportObjectSpecialAction
	{
		private readonly ExportToClientGateway _caller;
		private readonly HashSet<int> _folders = new HashSet<int>();

		public ExportFileSpecialAction(ReferenceClassesInfo fileTypes, ExportToClientGateway caller)
		{
			_caller = caller;

			foreach (ClassObject type in fileTypes.Classes)
			{
				if (type.ChildObjectClasses.Count > 0)
				{
					// The key must be a PrimaryKey, or the cast throws. The set drops duplicate
					// ids.
					_folders.Add(((PrimaryKey)type.Key).Id);
				}
			}
		}

		public async ValueTask ProcessObjectAsync(ReferenceDataObject obj)
		{
			if (_folders.Contains(obj.ClassId))
			{
				return;
			}

			await _caller.ExportFileAsync(obj);
		}
	}
}
