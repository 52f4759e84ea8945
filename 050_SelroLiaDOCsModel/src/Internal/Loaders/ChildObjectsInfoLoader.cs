/*
 * Asks the server which objects of a group have children and returns the answer per object id.
 * Load reads the id column of the returned table, named through GetSystemFieldColumnName, and its
 * byte HasChildren column. LoadHasChildren wraps Load for a single object.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Resources;

namespace SelroLia.DOCs.Model.Internal.Loaders;

internal class ChildObjectsInfoLoader
{
	public const string ColumnHasChildren = "HasChildren";

	private readonly ServerConnection _connection;

	internal ChildObjectsInfoLoader(ServerConnection connection)
	{
		_connection = connection ?? throw new ArgumentNullException("connection");
	}

	/// <summary>
	/// Returns true only when the server reported a positive value for this id; an id absent from
	/// the result gives false.
	/// </summary>
	public static bool LoadHasChildren(ServerConnection connection, int objectId, int groupId, ObjectLoadSettings settings)
	{
		if (new ChildObjectsInfoLoader(connection).Load(groupId, settings, new List<int>(1) { objectId }).TryGetValue(objectId, out var value))
		{
			return value > 0;
		}
		return false;
	}

	/// <summary>
	/// Asks the server, per object of the group, whether it has children: the result maps each
	/// object id to the server's child information (0 for none).
	/// </summary>
	internal Dictionary<int, int> Load(int groupId, ObjectLoadSettings settings, List<int> objectIds)
	{
		var table = _connection.Server.GetObjectsHasChildren(groupId, settings, objectIds);
		var result = new Dictionary<int, int>(objectIds.Count);

		// A null table gives an empty map; if an id appears in several rows, the last row wins.
		if (table == null)
			return result;

		var idColumn = table.Find<int>(GetSystemFieldColumnName(SystemFields.Id)).ToFrozen();
		var hasChildrenColumn = table.Find<byte>(ColumnHasChildren).ToFrozen();

		for (var row = 0; row < table.RowCount; row++)
			result[idColumn.GetValue(ref row)] = hasChildrenColumn.GetValue(ref row);

		return result;
	}

	/// <summary>
	/// Negates the integer value of the enum member and formats it, so a member with value 3 gives
	/// "-3".
	/// </summary>
	internal static string GetSystemFieldColumnName(Enum field)
	{
		return (-Convert.ToInt32(field)).ToString();
	}
}
