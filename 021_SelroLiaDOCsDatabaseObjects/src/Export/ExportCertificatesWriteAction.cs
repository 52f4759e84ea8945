/*
 * Chain link that encrypts every parameter of an object with the database's certificate store and
 * then forwards the object, so later links see the encrypted values.
 */
using System.Threading.Tasks;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.DatabaseObjects.Export
{
	internal sealed class ExportCertificatesWriteAction : ExportObjectWriteAction
	{
		private readonly DatabaseGateway _database;

		public ExportCertificatesWriteAction(DatabaseGateway database, ExportObjectWriteAction next)
			: base(next)
		{
			this._database = database;
		}

		public override async ValueTask ProcessAsync(ReferenceDataObject dataObject)
		{
			foreach (Parameter parameter in dataObject.Parameters)
			{
				parameter.Encrypt(_database.Certificates);
			}

			// Encryption finishes for all parameters before the object moves on.
			await Next.ProcessAsync(dataObject);
		}
	}
}
