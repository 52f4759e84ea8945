/*
 * Loads the desktop objects for a server connection in one pass, either blocking or awaited. It
 * asks the server for a reader of desktop objects, filtered by the optional client view ids, and
 * passes that reader to a converter that builds reference objects from it. Load and LoadAsync
 * return an empty list when the converter's token reports cancellation or when nothing was read.
 * Of those two exits, only the zero-count one sets State to Loaded. Every other ObjectLoaderBase
 * member throws NotSupportedException, so callers must use the two load methods directly.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Model.Internal.Connection;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
    /// <summary>
    /// The results are handed back to the caller and never stored in the loader, which is why the
    /// collection-style members below cannot work.
    /// </summary>
    internal class DesktopLoader : ObjectLoaderBase
    {
        private readonly ServerConnection _connection;
        /// <summary>
        /// Passed unchanged to the server on every load; it may be null.
        /// </summary>
        private readonly int[] _clientViewIds;

        /// <summary>
        /// The base receives two nulls, so none of the base state built from those arguments is
        /// available here.
        /// </summary>
        public DesktopLoader(ServerConnection connection, int[] clientViewIds = null)
            : base(null, null)
        {
            // The connection is the only required dependency; a null here fails at construction
            // instead of at the first load.
            _connection = connection ?? throw new ArgumentNullException(nameof(connection));
            _clientViewIds = clientViewIds;
        }

        public List<ReferenceObject> Load()
        {
            using AnyReferenceObjectConverter converter = new AnyReferenceObjectConverter(_connection);
            // Both the reader and the converter are disposed when the method returns, after
            // GetObjects has produced the list.
            using var reader = _connection.Server.GetDesktopObjects(_clientViewIds, new ModelCallContext(ConnectionTimeouts.Load));

            int count = converter.Read(reader);

            // Cancellation is checked before the count, so a cancelled read returns an empty list
            // and leaves State unchanged even if no rows came back.
            if (converter.Token.IsCancellationRequested)
            {
                return new List<ReferenceObject>();
            }

            // An empty result is final, so the loader marks itself Loaded. A non-empty result
            // returns the converter's objects and does not touch State here.
            if (count == 0)
            {
                State = LoadState.Loaded;

                return new List<ReferenceObject>();
            }

            return converter.GetObjects();
        }

        /// <summary>
        /// The same token is given to both the converter and the call context, so it can stop the
        /// server call and the conversion.
        /// </summary>
        public async Task<List<ReferenceObject>> LoadAsync(CancellationToken token = default)
        {
            using AnyReferenceObjectConverter converter = new AnyReferenceObjectConverter(_connection, null, null, token);

            var reader = await _connection.Server.GetDesktopObjectsAsync(_clientViewIds, new ModelCallContext(ConnectionTimeouts.Load, token)).ConfigureAwait(false);

            // The reader only exists after the await, so it is disposed through this block rather
            // than a using declaration on the awaited call.
            using (reader)
            {
                int count = await converter.ReadAsync(reader).ConfigureAwait(false);

                if (converter.Token.IsCancellationRequested)
                {
                    return new List<ReferenceObject>();
                }

                if (count == 0)
                {
                    State = LoadState.Loaded;

                    return new List<ReferenceObject>();
                }

                return converter.GetObjects();
            }
        }

        /// <summary>
        /// From here down, every member throws, including CountLoaded when read. This loader
        /// supports only the single full load done by Load and LoadAsync.
        /// </summary>
        public override int GetCount(LoadSettings loadSettings)
        {
            throw new NotSupportedException();
        }

        public override ValueTask<int> GetCountAsync(LoadSettings loadSettings, CancellationToken token = default)
        {
            throw new NotSupportedException();
        }

        public override void CopyTo(ObjectLoaderBase target)
        {
            throw new NotSupportedException();
        }

        public override void LoadNext(LoadSettings loadSettings, int count, int offset = 0)
        {
            throw new NotSupportedException();
        }

        public override ValueTask LoadNextAsync(LoadSettings loadSettings, int count, int offset = 0, CancellationToken token = default)
        {
            throw new NotSupportedException();
        }

        public override void LoadChunk(Action<ChunkObjectsArgs> onPartLoaded, LoadSettings loadSettings, int count, int offset = 0)
        {
            throw new NotSupportedException();
        }

        public override IAsyncEnumerable<ChunkObjectsArgs> LoadChunkAsync(LoadSettings loadSettings, int count, int offset = 0, CancellationToken token = default)
        {
            throw new NotSupportedException();
        }

        public override int CountLoaded => throw new NotSupportedException();

        public override List<ReferenceObject> RecursiveLoad(int maxCount, LoadSettings loadSettings)
        {
            throw new NotSupportedException();
        }

        public override ValueTask<List<ReferenceObject>> RecursiveLoadAsync(int maxCount, LoadSettings loadSettings, CancellationToken token = default)
        {
            throw new NotSupportedException();
        }

        public override bool Contains(ReferenceObject item)
        {
            throw new NotSupportedException();
        }

        public override void CopyTo(Array array, int arrayIndex)
        {
            throw new NotSupportedException();
        }

        public override void Replace(ReferenceObject oldObject, ReferenceObject newObject)
        {
            throw new NotSupportedException();
        }

        public override ReferenceObject GetObject(int index)
        {
            throw new NotSupportedException();
        }

        public override int IndexOf(ReferenceObject item)
        {
            throw new NotSupportedException();
        }

        public override void AddObject(ReferenceObject @object)
        {
            throw new NotSupportedException();
        }

        public override bool RemoveObject(ReferenceObject @object)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Unlike the converter's GetObjects used in Load, this override keeps no objects and
        /// always throws.
        /// </summary>
        public override List<ReferenceObject> GetObjects(bool notNull = false)
        {
            throw new NotSupportedException();
        }

        public override void SetObjects(List<ReferenceObject> objects)
        {
            throw new NotSupportedException();
        }
    }
}
