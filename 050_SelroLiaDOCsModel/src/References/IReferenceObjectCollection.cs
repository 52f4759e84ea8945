/*
 * Read-only list of reference objects under a parent that loads its items on request. Items can be
 * loaded all at once, a page at a time by count and offset, with load settings, or chunk by chunk
 * through a callback or an async stream. CountLoaded gives how many items are in memory, GetCount
 * gives the full count, and Reload loads the list again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace SelroLia.DOCs.Model.References
{
    public interface IReferenceObjectCollection
        : IReadOnlyList<ReferenceObject>
    {
        ReferenceObject Parent { get; }

        int CountLoaded { get; }

        int GetCount();

        ValueTask<int> GetCountAsync(
            CancellationToken token = default);

        void Load();

        ValueTask LoadAsync(
            CancellationToken token = default);

        /// <summary>
        /// Loads one page of count items starting at offset, which defaults to 0, and returns a
        /// bool.
        /// </summary>
        bool Load(
            int count,
            int offset = default);

        ValueTask<bool> LoadAsync(
            int count,
            int offset = default,
            CancellationToken token = default);

        bool Load(
            LoadSettings loadSettings,
            int count,
            int offset = default);

        ValueTask<bool> LoadAsync(
            LoadSettings loadSettings,
            int count,
            int offset = default,
            CancellationToken token = default);

        /// <summary>
        /// Calls onPartLoaded once for each loaded chunk; count defaults to -1 and offset to 0.
        /// </summary>
        bool Load(
            Action<ChunkObjectsArgs> onPartLoaded,
            int count = -1,
            int offset = default,
            LoadSettings loadSettings = default);

        /// <summary>
        /// Async form that yields each chunk as a stream item instead of calling back.
        /// </summary>
        IAsyncEnumerable<ChunkObjectsArgs> LoadAsync(
            int count = -1,
            int offset = default,
            LoadSettings loadSettings = default,
            CancellationToken token = default);

        List<ComplexHierarchyLink> GetLoadedHierarchyLinks();

        void Reload();

        ValueTask ReloadAsync(
            CancellationToken token = default);

        ReadOnlyCollection<ReferenceObject> GetObjects();

        ValueTask<ReadOnlyCollection<ReferenceObject>> GetObjectsAsync(
            CancellationToken token = default);
    }
}
