using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Extensions;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Names a data group index the way CreateIndexQueryBuilder names its templates: "IX_" for a
	/// plain index, "UK_" for a unique one, followed by the group id, the table and the postfix.
	/// </summary>
	internal static class DatabaseGatewayIndexNameExtension
	{
		internal static string GenerateIndexName(this DatabaseGateway database, ParameterGroup parameterGroup, string namePostfix, bool isIndex)
		{
			return DbSystemObjectsNameFactory.GenerateIndexName(database, parameterGroup, namePostfix, true, isIndex ? "IX_" : "UK_");
		}
	}
}
