/*
 * Extends the hierarchy conversion so each result row can also carry an object instance. The
 * constructor creates an object map for every converter, so object reuse and recording stay active
 * even for a root converter. Convert builds a link dictionary and an instance dictionary from
 * their tables, then walks the result table. Unlike the base, a row is kept whenever its object is
 * in the map, and a link or instance id that is zero, absent or unknown leaves that part null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ObjectsInstances;

namespace SelroLia.DOCs.Model.Internal.Loaders;

internal class ComplexHierarchyWithInstancesConverter : ComplexHierarchyConverter
{
	private readonly ReferenceObjectInstance _parentInstance;

	public ComplexHierarchyWithInstancesConverter(Reference reference, LoadSettings loadSettings, bool root, CancellationToken token = default(CancellationToken))
		: base(reference, loadSettings, root, token)
	{
		_parentInstance = loadSettings.ParentInstance;
		// Replaces any map set by the base constructor, including the null a root converter would
		// get.
		ObjectMap = new Dictionary<int, ReferenceObject>();
	}

	public override List<ConvertedLinkDataObject> Convert(List<ReferenceObject> objects, DynamicDataSet dataSet)
	{
		Dictionary<int, ComplexHierarchyLink> links = ConvertHierarchyLinks(objects, dataSet);
		bool hasLinks = !links.IsNullOrEmpty();
		Dictionary<int, ReferenceObjectInstance> instances = ConvertInstances(objects, dataSet);
		bool hasInstances = !instances.IsNullOrEmpty();
		// With neither links nor instances, each loaded object is wrapped on its own, with no link
		// or instance.
		if (!hasLinks && !hasInstances)
		{
			return objects.Select((ReferenceObject ro) => new ConvertedLinkDataObjectWithInstance
			{
				Object = ro
			}).ToList<ConvertedLinkDataObject>();
		}
		DynamicDataTable resultTable = dataSet.Find(SystemDataSetTables.ResultTable);
		if (resultTable == null)
		{
			return new List<ConvertedLinkDataObject>();
		}
		List<ConvertedLinkDataObject> result = new List<ConvertedLinkDataObject>(resultTable.RowCount);
		FrozenDynamicDataColumn<int> objectIdColumn = ((Int32DynamicDataColumn)resultTable.Find(SystemDataSetTables.ResultObjectIdField)).ToFrozen();
		// The link and instance columns are optional. A missing column reads as id 0 for every
		// row.
		FrozenDynamicDataColumn<int> linkIdColumn = ((Int32DynamicDataColumn)resultTable.Find(SystemDataSetTables.ResultLinkPkField))?.ToFrozen();
		FrozenDynamicDataColumn<int> instanceIdColumn = ((Int32DynamicDataColumn)resultTable.Find(SystemDataSetTables.ResultInstanceIdField))?.ToFrozen();
		for (int i = 0; i < resultTable.RowCount; i++)
		{
			if (Token.IsCancellationRequested)
			{
				return new List<ConvertedLinkDataObject>();
			}
			int objectId = objectIdColumn.GetValue(ref i);
			int linkId = linkIdColumn?.GetValue(ref i) ?? 0;
			int instanceId = instanceIdColumn?.GetValue(ref i) ?? 0;
			ConvertedLinkDataObjectWithInstance convertedLinkDataObjectWithInstance = new ConvertedLinkDataObjectWithInstance();
			if (ObjectMap.TryGetValue(objectId, out convertedLinkDataObjectWithInstance.Object))
			{
				if (hasLinks && linkId != 0)
				{
					links.TryGetValue(linkId, out convertedLinkDataObjectWithInstance.Link);
				}
				if (hasInstances && instanceId != 0)
				{
					instances?.TryGetValue(instanceId, out convertedLinkDataObjectWithInstance.Instance);
				}
				result.Add(convertedLinkDataObjectWithInstance);
			}
		}
		return result;
	}

	private Dictionary<int, ComplexHierarchyLink> ConvertHierarchyLinks(List<ReferenceObject> objects, DynamicDataSet dataSet)
	{
		DynamicDataTable dynamicDataTable = dataSet.Find(SystemDataSetTables.LinksTable);
		// Returns an empty dictionary rather than null when there is no links table.
		if (dynamicDataTable == null || ObjectMap == null)
		{
			return new Dictionary<int, ComplexHierarchyLink>();
		}
		Dictionary<int, ComplexHierarchyLink> dictionary = new Dictionary<int, ComplexHierarchyLink>(dynamicDataTable.RowCount);
		ObjectsMapping table = (ObjectsMapping)dynamicDataTable.Tags["ObjectsMapping"];
		for (int i = 0; i < dynamicDataTable.RowCount; i++)
		{
			if (Token.IsCancellationRequested)
			{
				return new Dictionary<int, ComplexHierarchyLink>();
			}
			ComplexHierarchyLink complexHierarchyLink = ConvertLink(_parentObject.Reference, table, i, ReadAction);
			if (complexHierarchyLink != null)
			{
				dictionary[complexHierarchyLink.Id] = complexHierarchyLink;
			}
		}
		return dictionary;
	}

	private Dictionary<int, ReferenceObjectInstance> ConvertInstances(List<ReferenceObject> objects, DynamicDataSet dataSet)
	{
		DynamicDataTable dynamicDataTable = dataSet.Find(SystemDataSetTables.InstancesTable);
		// Unlike the link conversion, this returns null when there are no instance rows. It also
		// returns null on cancellation, which discards the instances converted so far.
		if (dynamicDataTable == null || dynamicDataTable.RowCount == 0)
		{
			return null;
		}
		ReferenceObject referenceObject;
		Reference reference;
		// Without a parent instance, a new reference is created from the instances reference of
		// the parent's parameter group and given a copy of the parent reference's configuration
		// settings. Its root then serves as the parent of every instance. A null anywhere in that
		// chain throws InvalidOperationException.
		if (_parentInstance == null)
		{
			reference = _parentObject.Reference.ParameterGroup?.InstancesGroupInfo?.InstancesReference?.CreateReference();
			if (reference == null)
			{
				throw new System.InvalidOperationException("instanceReference");
			}
			reference.ConfigurationSettings = new ConfigurationSettings(_parentObject.Reference.ConfigurationSettings);
			referenceObject = reference.Root;
		}
		else
		{
			referenceObject = _parentInstance;
			reference = _parentInstance.Reference;
		}
		Dictionary<int, ReferenceObjectInstance> dictionary = new Dictionary<int, ReferenceObjectInstance>(dynamicDataTable.RowCount);
		ObjectsMapping table = (ObjectsMapping)dynamicDataTable.Tags["ObjectsMapping"];
		for (int i = 0; i < dynamicDataTable.RowCount; i++)
		{
			if (Token.IsCancellationRequested)
			{
				return null;
			}
			ReferenceObjectInstance referenceObjectInstance = ConvertInstance(reference, referenceObject, table, i);
			if (referenceObjectInstance != null)
			{
				// Instances are keyed by Id, so a later row with the same id replaces the earlier
				// one.
				dictionary[referenceObjectInstance.Id] = referenceObjectInstance;
			}
		}
		return dictionary;
	}

	internal static ReferenceObjectInstance ConvertInstance(Reference instanceReference, ReferenceObject parentInstanceObject, ObjectsMapping table, int row)
	{
		// A read action is built from the instance reference's parameter group on each call, which
		// means once per row. A created object that is not a ReferenceObjectInstance becomes null
		// and is skipped by the caller.
		ObjectReadAction readAction = ObjectReadAction.Create(instanceReference.ParameterGroup);
		return ObjectConverter.CreateObject(table, row, readAction, parentInstanceObject) as ReferenceObjectInstance;
	}
}
