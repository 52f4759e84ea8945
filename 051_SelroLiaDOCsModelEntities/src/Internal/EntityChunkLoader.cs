/*
 * Streams an entity load as a sequence of parts. Each part read from the server response becomes
 * its own EntitySet through an EntityConverter, is initialized with the root object, and is handed
 * to the caller numbered from 1. The synchronous Load repeats these steps itself. Every async
 * overload goes through LoadPartsAsync: the two callback overloads drain it, and the enumerable
 * overload first builds the server settings from the filter and paging values.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search;
using DataLoadSettings = SelroLia.DOCs.Data.EntityLoadSettings;

namespace SelroLia.DOCs.Model.Entities.Internal
{
	/// <summary>
	/// Loads entities part by part: every part the server sends becomes an entity set of its own,
	/// built as EntitySet.Find builds a whole load (configuration settings from the filter, the
	/// settings' links and hierarchy direction), and is handed over as soon as it is read.
	/// </summary>
	internal static class EntityChunkLoader
	{
		public static void Load(EntityLoadSettings loadSettings, DataLoadSettings settings,
			Action<ChunkEntitiesArgs> onPartLoaded, Filter filter, ReferenceObject rootObject, ObjectIterator iterator)
		{
			// Parts are pulled from this response one MoveNext at a time, so it stays open for the
			// whole loop; using disposes it even when a handler throws.
			using var response = loadSettings.Connection.Server.GetEntities(settings, EntityLoader.CreateContext());

			int part = 0;
			while (response.MoveNext())
			{
				// The synchronous path has no cancellation token, so the converter gets default.
				var entitySet = ReadPart(loadSettings, settings, filter, iterator, response.Current, default);
				// Init runs before the handler is called, so the handler always receives a set
				// already initialized with the root object.
				entitySet.Init(rootObject: rootObject);

				// The pre-increment makes numbering 1-based: the first part is handed over as 1,
				// the third as 3.
				onPartLoaded(new ChunkEntitiesArgs(++part, entitySet));
			}
		}

		public static async ValueTask LoadAsync(EntityLoadSettings loadSettings, DataLoadSettings settings,
			Action<ChunkEntitiesArgs> onPartLoaded, Filter filter, ReferenceObject rootObject, ObjectIterator iterator,
			CancellationToken token)
		{
			// The handler runs synchronously, so the next part is read only after it returns.
			await foreach (var args in LoadPartsAsync(loadSettings, settings, filter, rootObject, iterator, token).ConfigureAwait(false))
				onPartLoaded(args);
		}

		public static async ValueTask LoadAsync(EntityLoadSettings loadSettings, DataLoadSettings settings,
			Func<ChunkEntitiesArgs, ValueTask> onPartLoaded, Filter filter, ReferenceObject rootObject, ObjectIterator iterator,
			CancellationToken token)
		{
			// Each part's handler is awaited before the next part is read.
			await foreach (var args in LoadPartsAsync(loadSettings, settings, filter, rootObject, iterator, token).ConfigureAwait(false))
				await onPartLoaded(args).ConfigureAwait(false);
		}

		public static async IAsyncEnumerable<ChunkEntitiesArgs> LoadAsync(EntityLoadSettings loadSettings, Filter filter,
			ReferenceObject rootObject, int offset, int count, MacroContext formulaContext, ObjectIterator iterator,
			bool onlyChildren, [EnumeratorCancellation] CancellationToken token)
		{
			// Only this overload builds the data load settings itself, from the filter, root
			// object, formula context, offset and count; the other overloads receive them
			// ready-made.
			DataLoadSettings settings = await FillLoadSettings.CreateLoadSettingsAsync(loadSettings, filter, rootObject,
				formulaContext, false, token, false, iterator, offset, count, false, onlyChildren).ConfigureAwait(false);

			await foreach (var args in LoadPartsAsync(loadSettings, settings, filter, rootObject, iterator, token).ConfigureAwait(false))
				yield return args;
		}

		private static async IAsyncEnumerable<ChunkEntitiesArgs> LoadPartsAsync(EntityLoadSettings loadSettings,
			DataLoadSettings settings, Filter filter, ReferenceObject rootObject, ObjectIterator iterator,
			[EnumeratorCancellation] CancellationToken token)
		{
			// The token goes into the request context as well, so the server call can observe
			// cancellation, not only the per-part check below.
			using var response = await loadSettings.Connection.Server
				.GetEntitiesAsync(settings, EntityLoader.CreateContext(token)).ConfigureAwait(false);

			int part = 0;
			while (await response.MoveNextAsync().ConfigureAwait(false))
			{
				// Cancellation is checked per part; parts already handed over stay with the caller.
				token.ThrowIfCancellationRequested();

				var entitySet = ReadPart(loadSettings, settings, filter, iterator, response.Current, token);
				await entitySet.InitAsync(rootObject: rootObject).ConfigureAwait(false);

				// The yield suspends until the consumer asks for more, so the next part is not
				// read while the consumer is still busy with this one.
				yield return new ChunkEntitiesArgs(++part, entitySet);
			}
		}

		private static EntitySet ReadPart(EntityLoadSettings loadSettings, DataLoadSettings settings, Filter filter,
			ObjectIterator iterator, DynamicDataSet part, CancellationToken token)
		{
			// The converter is told whether a filter applies; without a filter the configuration
			// settings are null. Links and hierarchy direction always come from the entity load
			// settings.
			var converter = new EntityConverter(loadSettings, settings, iterator, filter != null, false,
				loadSettings.HierarchyDirection, loadSettings.GetLinks(), filter?.GetConfigurationSettings(), token);

			return converter.ReadPart(part);
		}
	}
}
