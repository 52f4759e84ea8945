/*
 * Loads the objects linked to a master object within one reference, asking the server for links of
 * that single owner. Every load path defers to the base loader and then calls `Sort`. `Sort`
 * orders the list by the system Order field when the reference supports ordering and no other sort
 * was requested. When this loader is the reference's own `Objects` loader, it also keeps objects
 * added through `LinkInfo`, both when cleared and when set, and its converter drops objects that
 * `LinkInfo` reports as removed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.RPC.Client;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
	internal class ObjectListLoader : ObjectLoader
	{
		public ObjectListLoader(Reference.RootReferenceObject @object, LoadSettingsFilter filter) : base(@object, filter, true)
		{
		}

		/// <summary>
		/// Sorting after the base load lets the Order field override the server's row order.
		/// </summary>
		public override void LoadNext(LoadSettings loadSettings, int count, int offset = 0)
		{
			base.LoadNext(loadSettings, count, offset);
			Sort(loadSettings);
		}

		public override async ValueTask LoadNextAsync(LoadSettings loadSettings, int count, int offset = 0,
			CancellationToken token = default)
		{
			await base.LoadNextAsync(loadSettings, count, offset, token).ConfigureAwait(false);
			Sort(loadSettings);
		}

		public override void LoadChunk(Action<ChunkObjectsArgs> onPartLoaded, LoadSettings loadSettings, int count,
			int offset = 0)
		{
			base.LoadChunk(onPartLoaded, loadSettings, count, offset);
			Sort(loadSettings);
		}

		public override async IAsyncEnumerable<ChunkObjectsArgs> LoadChunkAsync(LoadSettings loadSettings, int count,
			int offset = 0, [EnumeratorCancellation] CancellationToken token = default)
		{
			await foreach (var part in base.LoadChunkAsync(loadSettings, count, offset, token).ConfigureAwait(false))
				yield return part;

			// Reached only if the consumer enumerates every chunk; stopping early skips the sort.
			Sort(loadSettings);
		}

		protected override ResponseReader<DynamicDataSet> GetReader(ObjectLoadSettings settings,
			ClientCallContext context = null)
		{
			var owner = Object.MasterObject;
			var serverReference = Object.Reference.Connection.Server;
			// The query is scoped to the single owner, passing its id and its reference id each in
			// a one-element collection.
			return serverReference.GetLinkedObjects(Object.Reference.Id, false, settings, new[] { owner.Id },
				new List<int>(1) { owner.Reference.Id }, context);  
		}

		protected override ValueTask<ResponseReader<DynamicDataSet>> GetReaderAsync(ObjectLoadSettings settings,
			ClientCallContext context = null)
		{
			var owner = Object.MasterObject;
			var serverReference = Object.Reference.Connection.Server;
			return serverReference.GetLinkedObjectsAsync(Object.Reference.Id, false, settings, new[] { owner.Id },
				new List<int>(1) { owner.Reference.Id }, context);
		}

		protected override int LoadCount(ObjectLoadSettings settings)
		{
			var owner = Object.MasterObject;
			var serverReference = Object.Reference.Connection.Server;
			return serverReference.GetLinkedObjectsCount(Object.Reference.Id, false, settings, new[] { owner.Id },
				new List<int>(1) { owner.Reference.Id });
		}

		protected override ValueTask<int> LoadCountAsync(ObjectLoadSettings settings, CancellationToken token)
		{
			var owner = Object.MasterObject;
			var serverReference = Object.Reference.Connection.Server;
			return serverReference.GetLinkedObjectsCountAsync(Object.Reference.Id, false, settings, new[] { owner.Id },
				new List<int>(1) { owner.Reference.Id }, token);
		}

		protected override ObjectLoadSettings CreateLoadSettings(LoadSettings loadSettings, int count, int offset)
		{
			var settings = base.CreateLoadSettings(loadSettings, count, offset);

			// Links of a deleted master object would otherwise be filtered out as deleted too.
			if (Object.MasterObject._baseObject.ObjectInfo.Deleted)
				settings.LoadDeleted = DeletedLoadSettings.Load;

			// In prototype mode, objects in the Prototype state are requested as well.
			if (loadSettings._prototypeMode)
				settings.AddState(ReferenceDataObject.States.Prototype);

			return settings;
		}

		protected override async ValueTask<ObjectLoadSettings> CreateLoadSettingsAsync(LoadSettings loadSettings,
			int count, int offset, CancellationToken token)
		{
			var settings = await base.CreateLoadSettingsAsync(loadSettings, count, offset, token).ConfigureAwait(false);

			if (Object.MasterObject._baseObject.ObjectInfo.Deleted)
				settings.LoadDeleted = DeletedLoadSettings.Load;

			if (loadSettings._prototypeMode)
				settings.AddState(ReferenceDataObject.States.Prototype);

			return settings;
		}

		public override void Clear()
		{
			List<ReferenceObject> addedObjects = null;

			// Added links live only in `LinkInfo`, so they are captured before `base.Clear` and
			// restored after it; other loaders end with `_objects` set to null.
			if (ReferenceEquals(this, Object.Reference.Objects._loader))
				addedObjects = Object.Reference.LinkInfo.GetAddedObjects();

			base.Clear();

			_objects = addedObjects;
		}

		public void SetObjects(List<ReferenceObject> objects, LoadSettings loadSettings)
		{
			// Note that `objects` is the caller's list and gets the added objects appended to it.
			lock (_syncRoot)
			{
				var addedObjects = Object.Reference.LinkInfo.GetAddedObjects();

				if (!addedObjects.IsNullOrEmpty())
					objects.AddRange(addedObjects);

				_objects = objects;

				State = LoadState.Loaded;

				Sort(loadSettings);
			}
		}

		/// <summary>
		/// Always false, so adding objects does not require this list to be loaded first.
		/// </summary>
		public override bool CheckLoadedOnAdd => false;

		public void Sort(LoadSettings loadSettings)
		{
			if (State == LoadState.NotLoaded)
				return;

			// Sorting is skipped when several sort fields are set, because a single Order key
			// cannot reproduce a multi-field order.
			if (_objects.IsNullOrEmpty() || loadSettings.SortFields.Count > 1 ||
			    !Object.Reference.ParameterGroup.SupportsOrder)
				return;

			// A single sort field is only overridden when it is itself the Order parameter.
			if (loadSettings.SortFields.Count == 1 &&
			    loadSettings.SortFields[0].Parameter.SystemType != Model.Structure.SystemParameterType.Order)
				return;

			// `&&` binds tighter than `||`: a fully loaded list is always sorted, while a partly
			// loaded one is sorted only when it contains locally added objects.
			if (State == LoadState.Loaded || State == LoadState.PartLoaded &&
			    !Object.Reference.LinkInfo.GetAddedObjects().IsNullOrEmpty())
			{
				// Ascending by Order, e.g. objects with Order 3, 1, 2 end up as 1, 2, 3.
				_objects.Sort((first, second) => first.SystemFields.Order.Value.CompareTo(second.SystemFields.Order));
			}
		}

		protected override ObjectConverter CreateConverter(LoadSettings loadSettings, CancellationToken token = default)
		{
			// Only the reference's main loader applies the prototype and removed-link handling in
			// `Converter`.
			return ReferenceEquals(this, Object.Reference.Objects._loader) ? new Converter(Object, loadSettings, token) : base.CreateConverter(loadSettings, token);
		}

		private sealed class Converter : ObjectConverter
		{
			public Converter(ReferenceObject parentObject, LoadSettings loadSettings, CancellationToken token) : base(
				parentObject, loadSettings,
				token)
			{
			}

			protected sealed override ReferenceObject ConvertObject(DynamicDataSet dataSet, ObjectsMapping table,
				int row)
			{
				var obj = base.ConvertObject(dataSet, table, row);

				// Objects loaded while the reference is in prototype mode are flagged as
				// prototypes.
				if (obj is not null && obj.Reference.PrototypeMode && !obj.IsPrototype)
					obj._baseObject.ObjectInfo.Prototype = true;

				// Returning null for a link removed locally but not yet on the server keeps it out
				// of the loaded list.
				return _parentObject.Reference.LinkInfo.IsObjectRemoved(obj) ? null : obj;
			}
		}
	}
}
