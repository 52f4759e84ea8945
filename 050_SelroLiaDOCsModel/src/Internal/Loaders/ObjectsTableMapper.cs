/*
 * Builds a two-column table of object ids and their version numbers, named by the reference id,
 * for sending a set of objects to the server.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Internal.Loaders;

internal static class ObjectsTableMapper
{
	public static (Dictionary<int, ReferenceObject> Objects, DynamicDataTable Table) CreateIdWithVersionTable(int referenceId, IReadOnlyList<ReferenceObject> referenceObjects)
	{
		// Objects are keyed by Id, so duplicates collapse to the last one given, and the table has
		// one row per distinct id. The dictionary is returned so that server results can be
		// matched back to the objects.
		var dict = new Dictionary<int, ReferenceObject>(referenceObjects.Count);

		foreach (var referenceObject in referenceObjects)
		{
			dict[referenceObject.Id] = referenceObject;
		}

		var result = new DynamicDataTable(referenceId.ToString(), dict.Count);

		var objectIdColumn = result.AddInt32Column("s_ObjectID");
		var versionNumberColumn = result.AddInt32Column("s_Version");

		var row = 0;

		foreach (var referenceObject in dict.Values)
		{
			objectIdColumn.SetValue(ref row, referenceObject.Id);
			versionNumberColumn.SetValue(ref row, referenceObject.SystemFields.Version);
			row++;
		}

		int rowCount = result.RowCount;
		versionNumberColumn.Optimize(ref rowCount);

		return (dict, result);
	}
}
