using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Database.Structure
{
	public partial class CreateTableQueryBuilder
	{
		/// <summary>
		/// A column default written for the database's platform, as the table builder writes the
		/// defaults of its own columns (the size does not change the text).
		/// </summary>
		public static string ConvertDefaultValue(DatabaseGateway database, ParameterTypeId type, int size, string defaultValue)
		{
			return database.ValuesManager.ConvertDefaultValue(type, defaultValue);
		}
	}
}
