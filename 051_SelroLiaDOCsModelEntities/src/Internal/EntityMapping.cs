/*
 * Wraps a dynamic data table for one parameter group and reads per-row entity fields from its
 * typed columns. Create builds the mapping and stores it in the table's Tags under the key
 * "EntityMapping". The base mapping receives the entity set, group, table and the value -2. The
 * constructor takes the version and class-id columns from the base's parameter columns keyed -3
 * and -13, casting each to an int column, and caches the group's full class collection for
 * FindClass.
 */
using System.Runtime.CompilerServices;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Classes;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;
using ClassObject = SelroLia.DOCs.Model.Classes.ClassObject;
namespace SelroLia.DOCs.Model.Entities.Internal;

internal sealed class EntityMapping : BaseEntityMapping
{
	private readonly FrozenDynamicDataColumn<int> _versionColumn;
	
	private readonly FrozenDynamicDataColumn<int> _classIdColumn;
	private readonly ClassObjectCollection _classes;

	private FrozenDynamicDataColumn<byte>? _hasChildrenColumn;
    
	private EntityMapping(EntitySet entitySet, ParameterGroup parameterGroup, DynamicDataTable dataTable) :
		base(entitySet, parameterGroup, dataTable, -2)
	{
		_versionColumn = (FrozenDynamicDataColumn<int>)_parameters[-3];
	    
		_classIdColumn = (FrozenDynamicDataColumn<int>)_parameters[-13];
		_classes = parameterGroup.Classes.AllClasses;
	}

	public static EntityMapping Create(EntitySet entitySet, ParameterGroup parameterGroup,
		DynamicDataTable dataTable)
	{
		var mapping = new EntityMapping(entitySet, parameterGroup, dataTable);

		dataTable.Tags[nameof(EntityMapping)] = mapping;

		return mapping;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public int GetVersion(int row) => _versionColumn.GetValue(ref row);

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public int GetClass(int row) => _classIdColumn.GetValue(ref row);

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public ClassObject FindClass(int row) => _classes.Find(_classIdColumn.GetValue(ref row));

	/// <summary>
	/// Returns false, with hasChildren false, while no has-children column is set. Otherwise any
	/// nonzero byte counts as true, so 2 gives true and 0 gives false.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public bool TryGetHasChildren(int row, out bool hasChildren)
	{
		if (_hasChildrenColumn is null)
		{
			hasChildren = false;

			return false;
		}

		hasChildren = _hasChildrenColumn.GetValue(ref row) > 0;

		return true;
	}

	public override string ToString() =>
		$"{ParameterGroup.Name} Parameters:{_parameters.Count} Count:{_dataTable.RowCount}";
}
