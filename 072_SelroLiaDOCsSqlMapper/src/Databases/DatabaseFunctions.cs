/*
 * Builds SQL function text; Max inserts the field name into MAX() unchanged.
 */
namespace SelroLia.DOCs.SqlMapper.Databases {
	public abstract class DatabaseFunctions {
		public string Max(string fieldName) => $"MAX({fieldName})";
	}
}
