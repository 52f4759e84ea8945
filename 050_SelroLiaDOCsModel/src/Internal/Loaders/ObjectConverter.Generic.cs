/*
 * Turns a loaded DynamicDataSet into results in two stages. First, the rows of the table named
 * after the reference id become ReferenceObjects. Then the abstract Convert overload maps that
 * list to TResult. Before any row is read, every table in the set goes through
 * ObjectsMapping.Create, and later steps read each table's mapping from its Tags under
 * "ObjectsMapping". When load settings are present, each to-one relation marked for loading is
 * filled from another table of the same set, or gets only the linked object's key. A cancellation
 * seen at any check yields an empty list, never a partial one.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Diagnostics;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Internal.Loaders;

internal abstract class ObjectConverter<TResult> : LoaderConverter<DynamicDataSet, TResult>
	where TResult : class
{
	/// <summary>
	/// Tags key under which GetLinkedObjectRow caches a table's object-id-to-row map, so the map is
	/// built at most once per table.
	/// </summary>
	internal const string LinkedTableMapKey = "LinkedTableMap";

	protected ReferenceObject? _parentObject;

	/// <summary>
	/// Holds a new LoadSettings built from the constructor argument; when null, ConvertObject fills
	/// no relations.
	/// </summary>
	private readonly LoadSettings? _loadSettings;
	private readonly ObjectReadAction _readAction;
	private Dictionary<int, ObjectReadAction>? _relationReadActions;

	/// <summary>
	/// Changed only through Interlocked.Increment. CountLoaded therefore counts every row
	/// attempted, including rows that yield no object or that OnLoaded rejects.
	/// </summary>
	private int _count;

	protected ObjectConverter(ReferenceObject? parentObject, LoadSettings? loadSettings, CancellationToken token)
		: base(token)
	{
		// The parent's parameter group wins over the settings' MasterGroup; if neither exists,
		// _readAction keeps its default value.
		if ((parentObject?.Reference.ParameterGroup ?? loadSettings?.MasterGroup) is { } group)
		{
			_readAction = ObjectReadAction.Create(group);
		}

		_parentObject = parentObject;
		_loadSettings = loadSettings == null ? null : new LoadSettings(loadSettings);
	}

	protected virtual bool LoadRelations => true;

	public int CountLoaded => _count;

	protected virtual int GetReferenceId(DynamicDataSet part)
	{
		// With a null _parentObject this member access throws NullReferenceException.
		return _parentObject!.Reference.Id;
	}

	protected override List<TResult> Convert(DynamicDataSet part)
	{
		var referenceId = GetReferenceId(part);
		// The main table is the one named by the reference id as text; for example, id 42 looks up
		// "42". Without that table the result is empty.
		var mainTable = part.Find(referenceId.ToString());

		if (mainTable == null)
			return new List<TResult>();

		foreach (var table in part.Tables)
		{
			if (Token.IsCancellationRequested)
			{
				return new List<TResult>();
			}

			// Every table is prepared, not only the main one, because ConvertObject later reads
			// the mappings of linked tables too.
			ObjectsMapping.Create(table, referenceId);
		}

		var result = new List<ReferenceObject>(mainTable.RowCount);
		var mt = (ObjectsMapping)mainTable.Tags["ObjectsMapping"];

		for (var i = 0; i < mainTable.RowCount; i++)
		{
			if (Token.IsCancellationRequested)
			{
				return new List<TResult>();
			}

			IncreaseCount();

			var obj = ConvertObject(part, mt, i);

			if (obj != null && OnLoaded(obj))
			{
				result.Add(obj);
			}
		}

		// Reached only when no cancellation was seen during the loops above.
		return Convert(result, part);
	}

	/// <summary>
	/// Same steps as Convert, but each row is awaited through ConvertObjectAsync before the next
	/// one starts, so rows stay in table order.
	/// </summary>
	protected override async ValueTask<List<TResult>> ConvertAsync(DynamicDataSet part)
	{
		var referenceId = GetReferenceId(part);
		var mainTable = part.Find(referenceId.ToString());

		if (mainTable == null)
			return new List<TResult>();

		foreach (var table in part.Tables)
		{
			if (Token.IsCancellationRequested)
			{
				return new List<TResult>();
			}

			ObjectsMapping.Create(table, referenceId);
		}

		var result = new List<ReferenceObject>(mainTable.RowCount);
		var mainTableMapping = (ObjectsMapping)mainTable.Tags["ObjectsMapping"];

		for (var i = 0; i < mainTable.RowCount; i++)
		{
			if (Token.IsCancellationRequested)
			{
				return new List<TResult>();
			}

			IncreaseCount();

			var obj = await ConvertObjectAsync(part, mainTableMapping, i).ConfigureAwait(false);

			if (obj != null && OnLoaded(obj))
			{
				result.Add(obj);
			}
		}

		return Convert(result, part);
	}

	public abstract List<TResult> Convert(List<ReferenceObject> objects, DynamicDataSet dataSet);

	protected virtual void IncreaseCount()
	{
		Interlocked.Increment(ref _count);
	}

	protected virtual ReferenceObject? CreateObjectCore(ObjectsMapping table, int row, ReferenceObject? parentObject, LoadSettings? loadSettings)
	{
		return ObjectConverter.CreateObject(table, row, _readAction, parentObject);
	}

	protected virtual ReferenceObject? ConvertObject(DynamicDataSet dataSet, ObjectsMapping table, int row)
	{
		var obj = CreateObjectCore(table, row, _parentObject, _loadSettings);

		if (obj == null || _loadSettings == null || !LoadRelations)
		{
			return obj;
		}

		var settings = _loadSettings.Relations;

		foreach (var setting in settings)
		{
			if (!setting.Load || !setting.Relation.IsLinkToOne)
				continue;

			var link = obj.Links.ToOne.Find(setting.Relation);

			// A link that is already changed keeps its current value.
			if (link == null || link.IsChanged)
				continue;

			ReferenceObject? linkedObject = null;

			var linkedTable = dataSet!.Find(link.LinkGroup.Id.ToString());

			var linkedObjectId = table.GetLinkedObjectId(row, link.LinkGroup.Id);

			var useFilter = setting.Filter != null;
			if (linkedTable != null)
			{
				ObjectReadAction objectReadAction;
				var row2 = GetLinkedObjectRow(linkedTable, linkedObjectId);

				if (row2 >= 0)
				{
					var mapping = (ObjectsMapping)linkedTable.Tags["ObjectsMapping"];
					// A static reference, when set, picks the read action that parses the row, and
					// its Root becomes the linked object's parent; otherwise the link's own
					// reference does both.
					var referenceForLoad = setting.StaticReference ?? link.LinkReference;
					var parent = referenceForLoad.Root;
					objectReadAction = GetRelationReadAction(referenceForLoad);

					linkedObject = ObjectConverter.CreateObject(mapping, row2, objectReadAction, parent);
				}
			}

			// There are three outcomes. Without a static reference, a built object is attached
			// directly. An object that was not built gets a versioned key when CheckVersion is
			// set. Every other case gets a key with the id only, so a static reference plus a
			// built object ends in VersionKey(id) alone.
			if (setting.StaticReference is null && linkedObject != null)
			{
				link.SetObjectsInLoader(linkedObject);
			}
			else if (linkedObject is null && setting.StaticReferenceSettings.HasFlag(StaticReferenceLoadSettings.CheckVersion))
			{
				var linkedObjectVersion = table.GetLinkedObjectVersion(row, link.LinkGroup.Id);

				link.SetObjectKey(new VersionKey(linkedObjectId, linkedObjectVersion), useFilter);
			}
			else
			{
				link.SetObjectKey(new VersionKey(linkedObjectId), useFilter);
			}
		}

		return obj;
	}

	protected virtual ValueTask<ReferenceObject?> ConvertObjectAsync(DynamicDataSet dataSet, ObjectsMapping table, int row)
	{
		return new ValueTask<ReferenceObject?>(ConvertObject(dataSet, table, row));
	}

	protected ObjectReadAction GetRelationReadAction(Reference reference)
	{
		var id = reference.Id;
		// One read action is kept per reference id, created on the first request and reused for
		// later rows.
		var dictionary = _relationReadActions ??= new Dictionary<int, ObjectReadAction>();

		if (!dictionary.TryGetValue(id, out var readAction))
		{
			dictionary.Add(id, readAction = ObjectReadAction.Create(reference.ParameterGroup));
		}

		return readAction;
	}

	private static int GetLinkedObjectRow(DynamicDataTable linkedTable, int linkedObjectId)
	{
		// Returns -1 for an empty table, for an id of zero or less, and for an id absent from the
		// table.
		if (linkedTable.RowCount == 0)
			return -1;

		if (linkedObjectId <= 0)
			return -1;

		Dictionary<int, int> linkedGroupMap;

		if (linkedTable.Tags.TryGetValue(LinkedTableMapKey, out object value))
		{
			linkedGroupMap = (Dictionary<int, int>)value;
		}
		else
		{
			// Built once per table and stored in its Tags. If an id appears twice, the later row
			// wins: ids 5, 7, 5 map 5 to row 2 and 7 to row 1.
			linkedGroupMap = new Dictionary<int, int>(linkedTable.RowCount);

			var mapping = (ObjectsMapping)linkedTable.Tags["ObjectsMapping"];

			for (var i = 0; i < linkedTable.RowCount; i++)
			{
				linkedGroupMap[mapping.GetObjectId(i)] = i;
			}

			linkedTable.Tags[LinkedTableMapKey] = linkedGroupMap;
		}

		if (!linkedGroupMap.TryGetValue(linkedObjectId, out var row))
			return -1;

		return row;
	}

	/// <summary>
	/// Hook run for each created object; returning false drops it from the result.
	/// </summary>
	protected virtual bool OnLoaded(ReferenceObject @object)
	{
		return true;
	}
}
