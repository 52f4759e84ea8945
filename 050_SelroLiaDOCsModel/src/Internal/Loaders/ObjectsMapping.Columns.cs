using System.Collections.Frozen;
using System.Collections.Generic;
using System.Globalization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Model.Internal.Loaders;

internal sealed partial class ObjectsMapping
{
	/// <summary>
	/// Sorts the table's columns by the names the server's readers give them: a negative number
	/// is a system field (its value negated), a positive one a parameter id, "HasChildren" the
	/// children flag, "SlaveID_{link id}" the object id of a to-one link (with "_-3" after it, that
	/// object's version), and "HasLink_{relation id}" a relation checked on the server.
	/// </summary>
	private ObjectsMapping(DynamicDataTable dataTable, int referenceId)
	{
		ReferenceId = referenceId;

		var parameters = new Dictionary<int, FrozenDynamicDataColumn>();
		var links = new Dictionary<int, ToOneLinkMapping>();
		CheckedRelationsMapping checkedRelations = null;

		foreach (DynamicDataColumn column in dataTable.Columns)
		{
			string name = column.Name;

			if (int.TryParse(name, NumberStyles.Integer, CultureInfo.InvariantCulture, out int index))
			{
				if (index > 0)
					parameters[index] = column.ToWrappedFrozen();
				else if (_systemFieldsSets.TryGetValue((SystemFields)(-index), out var setColumn))
					setColumn(this, column);
			}
			else if (name == "HasChildren")
			{
				HasChildrenColumn = ((DynamicDataColumn<byte>)column).ToFrozen();
			}
			else
			{
				string[] split = name.Split('_');
				if (split.Length < 2 || !int.TryParse(split[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out index))
					continue;

				switch (split[0])
				{
					case "SlaveID":
						if (split.Length == 2)
							links[index] = new ToOneLinkMapping((Int32DynamicDataColumn)column);
						else if (split.Length == 3 && split[2] == "-3" && links.TryGetValue(index, out var link))
							link.SetVersionColumn((Int32DynamicDataColumn)column);
						break;

					case "HasLink":
						if (split.Length == 2)
							(checkedRelations ??= new CheckedRelationsMapping()).Add(index, column);
						break;
				}
			}
		}

		Parameters = parameters.ToFrozenDictionary();
		Links = links.ToFrozenDictionary();
		CheckedRelations = checkedRelations;
	}
}
