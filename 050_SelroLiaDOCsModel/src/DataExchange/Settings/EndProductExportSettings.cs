/*
 * Link export settings whose parameter group is the products classifier group of the owner's
 * connection.
 */
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.DataExchange.Settings
{
	public class EndProductExportSettings : LinkExportSettings
	{
		internal EndProductExportSettings( ExportSettings owner ) : base( owner, owner.Connection.References.ProductsClassifier.ParameterGroup )
        {
		}
	}
}
