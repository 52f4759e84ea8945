/*
 * Indexes database objects by their id column values so they can be found again. The multi-column
 * variant reads one value per key into an array, in the key order taken from the factory result,
 * and uses that array as the map key. The single-column variant reads one value and uses it as the
 * key directly.
 */
using System;

using SelroLia.DOCs.Synchronization.Database;
using SelroLia.DOCs.Synchronization.SyncData;

namespace SelroLia.DOCs.Synchronization.SyncData.Database;

internal sealed class MultipleDatabaseTableData(DataObjectsMapFactory.Result<DatabaseObject> result) : DatabaseTableDataWithMap
{
	private readonly string[] _keys = result.Keys;

	/// <summary>
	/// Fills keys with each parameter's receiver key and puts the receiver type at the same index,
	/// so keys[i] and types[i] describe the same id column of the map.
	/// </summary>
	private static IDataObjectsMap<DatabaseObject> CreateObjectsMap(SyncDataParameterInfo[] idDataParameterInfos, out string[] keys, int capacity)
	{
		var types = new Type[idDataParameterInfos.Length];
		keys = new string[idDataParameterInfos.Length];

		var i = 0;

		foreach (var idDataParameter in idDataParameterInfos)
		{
			var key = (string)idDataParameter.ReceiverKey;
			var type = idDataParameter.GetReceiverType();

			types[i] = type;
			keys[i++] = key;
		}

		return DataObjectsMapFactory.Create<DatabaseObject>(types, capacity);
	}

	protected override void Append(DatabaseObject databaseObject)
	{
		// Values are read in _keys order so the composite key lines up with the column types; for
		// keys ["A","B"] the map key is [value of A, value of B].
		var values = new object[_keys.Length];

		for (var i = 0; i < _keys.Length; i++)
		{
			var key = _keys[i];
			var value = databaseObject.GetValue(key);
			values[i] = value;
		}

		ObjectsMap.Add(values, databaseObject);
	}
}

internal sealed class SingleDatabaseTableData(DataObjectsMapFactory.Result<DatabaseObject> result) : DatabaseTableDataWithMap
{
	private readonly string _key = result.Key!;

	private static IDataObjectsMap<DatabaseObject> CreateObjectsMap(SyncDataParameterInfo idDataParameterInfo, out string key, int capacity)
	{
		key = (string)idDataParameterInfo.ReceiverKey;
		return DataObjectsMapFactory.Create<DatabaseObject>(idDataParameterInfo.GetReceiverType(), capacity);
	}

	protected override void Append(DatabaseObject databaseObject)
	{
		// The one id column's value is the map key, with no array around it.
		var value = databaseObject.GetValue(_key);
		ObjectsMap.Add(value, databaseObject);
	}
}
