using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class UpdateExternalDataAction : SetupAction
	{
		private ExternalDataContainer _externalData;

		public UpdateExternalDataAction(ExternalDataContainer externalData)
		{
			_externalData = externalData;
		}

		/// <summary>
		/// Imports the given external data in Import mode through the XML import gateway.
		/// </summary>
		protected override void Run(DatabaseSession session)
		{
			new XmlImportGateway(session.Database, DefaultSession).UpdateExternalData(new ImportContext(ImportMode.Import), _externalData);
		}

		public override string ToString()
		{
			return Properties.Resources.SavingViews;
		}
	}
}
