/*
 * Turns loaded rows of a hierarchical reference into objects paired with their hierarchy links. A
 * non-root converter, or one given a map, keeps ObjectMap from object id to loaded object, locked
 * through its SyncRoot. In that mode ConvertObject returns an object already in the map instead of
 * building a new one, OnLoaded records each loaded object, and IncreaseCount stops counting.
 * Convert then builds links from the links table through ConvertLink, which reuses or creates
 * cached links by guid. It joins links to objects through the object id and link key columns of
 * the result table.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Internal.Loaders;

internal class ComplexHierarchyConverter : ObjectConverter<ConvertedLinkDataObject>
{
	private readonly HierarchyReadAction _readAction;

	public Dictionary<int, ReferenceObject> ObjectMap { get; protected set; }

	protected HierarchyReadAction ReadAction => _readAction;

	public ComplexHierarchyConverter(Reference reference, LoadSettings loadSettings, bool root, CancellationToken token = default(CancellationToken))
		: base(reference.Root, loadSettings, token)
	{
		_readAction = HierarchyReadAction.Create(reference.ParameterGroup);
		// For a root converter ObjectMap stays null, so objects are not reused by id and Convert
		// wraps each object without a link.
		if (!root)
		{
			ObjectMap = new Dictionary<int, ReferenceObject>();
		}
	}

	/// <summary>
	/// Lets several converters share one map, so an object already loaded by one is returned as it
	/// is by another.
	/// </summary>
	internal ComplexHierarchyConverter(Reference reference, LoadSettings loadSettings, Dictionary<int, ReferenceObject> objectMap, CancellationToken token)
		: base(reference.Root, loadSettings, token)
	{
		_readAction = HierarchyReadAction.Create(reference.ParameterGroup);
		ObjectMap = objectMap;
	}

	protected override ReferenceObject ConvertObject(DynamicDataSet dataSet, ObjectsMapping table, int row)
	{
		if (ObjectMap != null)
		{
			lock (((System.Collections.ICollection)ObjectMap).SyncRoot)
			{
				if (ObjectMap.TryGetValue(table.GetObjectId(row), out var value))
				{
					return value;
				}
			}
		}
		return base.ConvertObject(dataSet, table, row);
	}

	protected override bool OnLoaded(ReferenceObject @object)
	{
		if (ObjectMap != null)
		{
			lock (((System.Collections.ICollection)ObjectMap).SyncRoot)
			{
				ObjectMap[@object._baseObject.Id] = @object;
			}
		}
		return base.OnLoaded(@object);
	}

	protected override void IncreaseCount()
	{
		// Counting happens only when no ObjectMap is kept.
		if (ObjectMap == null)
		{
			base.IncreaseCount();
		}
	}

	public override List<ConvertedLinkDataObject> Convert(List<ReferenceObject> objects, DynamicDataSet dataSet)
	{
		DynamicDataTable dynamicDataTable = dataSet.Find(SystemDataSetTables.LinksTable);
		// Without a links table or an ObjectMap, every object is wrapped with a null Link.
		if (dynamicDataTable == null || ObjectMap == null)
		{
			return objects.Select((ReferenceObject ro) => new ConvertedLinkDataObject
			{
				Object = ro
			}).ToList();
		}
		Dictionary<int, ComplexHierarchyLink> dictionary = new Dictionary<int, ComplexHierarchyLink>(dynamicDataTable.RowCount);
		// The links table must carry its ObjectsMapping under the "ObjectsMapping" tag.
		ObjectsMapping table = (ObjectsMapping)dynamicDataTable.Tags["ObjectsMapping"];
		for (int i = 0; i < dynamicDataTable.RowCount; i++)
		{
			if (Token.IsCancellationRequested)
			{
				// On cancellation an empty list is returned, and rows already converted are
				// dropped.
				return new List<ConvertedLinkDataObject>();
			}
			ComplexHierarchyLink complexHierarchyLink = ConvertLink(_parentObject.Reference, table, i, _readAction);
			if (complexHierarchyLink != null)
			{
				dictionary[complexHierarchyLink.Id] = complexHierarchyLink;
			}
		}
		DynamicDataTable dynamicDataTable2 = dataSet.Find(SystemDataSetTables.ResultTable);
		if (dynamicDataTable2 == null)
		{
			return new List<ConvertedLinkDataObject>();
		}
		List<ConvertedLinkDataObject> list = new List<ConvertedLinkDataObject>(dynamicDataTable2.RowCount);
		FrozenDynamicDataColumn<int> frozenDynamicDataColumn = ((Int32DynamicDataColumn)dynamicDataTable2.Find(SystemDataSetTables.ResultObjectIdField)).ToFrozen();
		FrozenDynamicDataColumn<int> frozenDynamicDataColumn2 = ((Int32DynamicDataColumn)dynamicDataTable2.Find(SystemDataSetTables.ResultLinkPkField)).ToFrozen();
		for (int j = 0; j < dynamicDataTable2.RowCount; j++)
		{
			if (Token.IsCancellationRequested)
			{
				return new List<ConvertedLinkDataObject>();
			}
			int value = frozenDynamicDataColumn.GetValue(ref j);
			int value2 = frozenDynamicDataColumn2.GetValue(ref j);
			ConvertedLinkDataObject convertedLinkDataObject = new ConvertedLinkDataObject();
			// A row is kept only when its object id is in ObjectMap and its link key is either 0
			// (no link) or matches a converted link; for example, key 12 with no link 12 in the
			// dictionary drops the row.
			if (ObjectMap.TryGetValue(value, out convertedLinkDataObject.Object) && (value2 == 0 || dictionary.TryGetValue(value2, out convertedLinkDataObject.Link)))
			{
				list.Add(convertedLinkDataObject);
			}
		}
		return list;
	}

	internal static ComplexHierarchyLink ConvertLink(Reference reference, ObjectsMapping table, int row, HierarchyReadAction readAction)
	{
		System.Guid guid = table.GetGuid(row);
		ComplexHierarchyLink value;
		// A cached link marked deleted is not returned, so Convert drops the rows that point to
		// it; a cached link marked added has its IsAdded flag cleared and is refreshed from the
		// row.
		if (reference.Cache.TryGetHierarchyLink(guid, out value))
		{
			if (value.IsDeleted)
			{
				return null;
			}
			if (value.IsAdded)
			{
				value.IsAdded = false;
			}
			value.Update(table, row, readAction);
		}
		else
		{
			value = reference.CreateInstanceOfComplexHierarchyLink();
			value.Update(table, row, readAction);
			reference.Cache.Add(value);
		}
		// Parameter values are refreshed from the row unless the link is both Changing and
		// IsChanged; in that case its current values are kept.
		if (!value.Changing || !value.IsChanged)
		{
			ParameterCollection parameterValues = value.ParameterValues;
			foreach (KeyValuePair<int, FrozenDynamicDataColumn> parameter in table.Parameters)
			{
				parameterValues.UpdateParameter(parameter.Key, parameter.Value, row);
			}
		}
		return value;
	}
}
