/*
 * Converts loaded hierarchy data into objects paired with the hierarchy link each was reached
 * through. When an object map exists, objects already seen are reused by id instead of being
 * converted again, newly loaded ones are recorded in it, and the object count is not increased.
 * Access to the map is locked on its SyncRoot, so several converters can fill one map. Convert
 * first turns every row of the links table into cached ComplexHierarchyLink instances, then walks
 * the result table to pair object ids with link ids.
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
		// A root converter has no map, so ConvertObject, OnLoaded and IncreaseCount fall through
		// to the base behavior.
		if (!root)
		{
			ObjectMap = new Dictionary<int, ReferenceObject>();
		}
	}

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
		if (ObjectMap == null)
		{
			base.IncreaseCount();
		}
	}

	public override List<ConvertedLinkDataObject> Convert(List<ReferenceObject> objects, DynamicDataSet dataSet)
	{
		DynamicDataTable linksTable = dataSet.Find(SystemDataSetTables.LinksTable);
		// Without a links table or a map, each loaded object is returned with no link.
		if (linksTable == null || ObjectMap == null)
		{
			return objects.Select((ReferenceObject ro) => new ConvertedLinkDataObject
			{
				Object = ro
			}).ToList();
		}
		Dictionary<int, ComplexHierarchyLink> links = new Dictionary<int, ComplexHierarchyLink>(linksTable.RowCount);
		ObjectsMapping table = (ObjectsMapping)linksTable.Tags["ObjectsMapping"];
		for (int i = 0; i < linksTable.RowCount; i++)
		{
			if (Token.IsCancellationRequested)
			{
				// Cancellation discards all partial work and returns an empty list.
				return new List<ConvertedLinkDataObject>();
			}
			ComplexHierarchyLink complexHierarchyLink = ConvertLink(_parentObject.Reference, table, i, _readAction);
			if (complexHierarchyLink != null)
			{
				links[complexHierarchyLink.Id] = complexHierarchyLink;
			}
		}
		DynamicDataTable resultTable = dataSet.Find(SystemDataSetTables.ResultTable);
		if (resultTable == null)
		{
			return new List<ConvertedLinkDataObject>();
		}
		List<ConvertedLinkDataObject> result = new List<ConvertedLinkDataObject>(resultTable.RowCount);
		FrozenDynamicDataColumn<int> objectIdColumn = ((Int32DynamicDataColumn)resultTable.Find(SystemDataSetTables.ResultObjectIdField)).ToFrozen();
		FrozenDynamicDataColumn<int> linkIdColumn = ((Int32DynamicDataColumn)resultTable.Find(SystemDataSetTables.ResultLinkPkField)).ToFrozen();
		for (int j = 0; j < resultTable.RowCount; j++)
		{
			if (Token.IsCancellationRequested)
			{
				return new List<ConvertedLinkDataObject>();
			}
			int objectId = objectIdColumn.GetValue(ref j);
			int linkId = linkIdColumn.GetValue(ref j);
			ConvertedLinkDataObject convertedLinkDataObject = new ConvertedLinkDataObject();
			// Link id 0 keeps the row without a link. A row is dropped when its object is not in
			// the map or its link id was not converted.
			if (ObjectMap.TryGetValue(objectId, out convertedLinkDataObject.Object) && (linkId == 0 || links.TryGetValue(linkId, out convertedLinkDataObject.Link)))
			{
				result.Add(convertedLinkDataObject);
			}
		}
		return result;
	}

	internal static ComplexHierarchyLink ConvertLink(Reference reference, ObjectsMapping table, int row, HierarchyReadAction readAction)
	{
		System.Guid guid = table.GetGuid(row);
		ComplexHierarchyLink value;
		if (reference.Cache.TryGetHierarchyLink(guid, out value))
		{
			// A cached link marked deleted is not returned, so Convert drops any row that points
			// at it.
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
		// Parameters are overwritten from the row unless the link is both being changed and
		// already has changes, so pending edits survive a reload.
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
