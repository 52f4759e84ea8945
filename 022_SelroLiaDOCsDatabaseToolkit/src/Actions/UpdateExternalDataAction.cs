/*
 * Saves a given external data container into the database through the XML import gateway with the
 * import context in Setup mode, reporting progress with the saving-views text.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class UpdateExternalDataAction : SetupAction
	{
		/// <summary>
		/// Set in the constructor and passed unchanged to the gateway in Run.
		/// </summary>
		private ExternalDataContainer _externalData;

		public UpdateExternalDataAction(ExternalDataContainer externalData)
		{
			_externalData = externalData;
		}

		/// <summary>
		/// Writes the given external data in Setup mode through the XML import gateway.
		/// </summary>
		protected override void Run(DatabaseSession session)
		{
			new XmlImportGateway(session.Database, DefaultSession).UpdateExternalData(new ImportContext(session.Database, ImportMode.Setup), _externalData);
		}

		public override string ToString()
		{
			return Properties.Resources.SavingViews;
		}
	}
}
