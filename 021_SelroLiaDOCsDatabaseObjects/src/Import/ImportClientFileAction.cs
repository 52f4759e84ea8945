/*
 * Imports a client-supplied file: each object's file type and storage are checked before it is
 * saved, and the copy itself is handed to the owning client gateway.
 */
namespace SelroLia.DOCs.DatabaseObjects.Import
{
	using System.Threading.Tasks;

	using Data;

	using Gateways;

	internal class ImportClientFileAction : ImportFileAction
	{
		private readonly ImportFromClientGateway _owner;

		public ImportClientFileAction(
			ImportContext context,
			ReferenceGateway referenceGateway,
			ImportFromClientGateway owner,
			ReferenceClassesInfo fileTypes)
			: base(context, referenceGateway, owner, fileTypes)
		{
			_owner = owner;
		}

		protected override void BeforeSaveObject(ReferenceDataObject obj, bool update)
		{
			// The type check needs the object's file path, so it runs before the storage check and
			// before any copy takes place.
			ValidateFileType(obj, GetFilePath(obj));
			CheckFileStorage(obj);
		}

		protected override ValueTask CopyFileAsync(ReferenceDataObject obj)
		{
			// Passes the shared import context so the gateway copies within the same import
			// session.
			return _owner.ImportFileAsync(obj, Context);
		}
	}
}
