/*
 * Read-only view of one query result row, with fields reached by position or column name and typed
 * getters by name.
 */
namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core
{
	internal interface IQueryResultRecord
	{
		object this[int i] { get; }
		object this[string name] { get; }
		int FieldCount { get; }
		string GetName(int i);
		object GetValue(int i);
		string GetString(string name);
		int GetInt32(string name);
		long GetInt64(string name);
		bool GetBoolean(string name);
	}
}
