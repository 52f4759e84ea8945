/*
 * Loads a reference's objects from the server into one list, either whole pages (LoadNext) or part
 * by part (LoadChunk), and keeps State at PartLoaded or Loaded. Each load builds settings, opens a
 * response reader, lets an ObjectConverter turn the parts into objects, merges them into _objects
 * through SetLoadedObjects, then decides the state in SetState. When offsets are shifted, a page
 * read at offset N is placed at index N, and gaps are padded with null placeholders that later
 * pages fill in. The synchronous methods serialize on _syncRoot; the async ones take no lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Internal.Connection;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.RPC.Client;

namespace SelroLia.DOCs.Model.Internal.Loaders;

internal class ObjectLoader : ObjectLoaderBase
{
    /// <summary>
    /// Stays null until the first merge or AddObject, and may hold null placeholders for positions
    /// not yet loaded; CheckStateObjectLoad reports Loaded only when no such null remains.
    /// </summary>
    protected List<ReferenceObject> _objects;

    /// <summary>
    /// When true, a page read at a positive offset is stored at that index, padded with nulls; when
    /// false, pages are merged by SetLoadedObjectsCore alone.
    /// </summary>
    private readonly bool _shiftOffset;
    protected readonly object _syncRoot = new();

    public ObjectLoader(ReferenceObject @object, LoadSettingsFilter filter, bool shiftOffset = true) :
        base(@object, filter)
    {
        _shiftOffset = shiftOffset;
    }

    public override int CountLoaded => _objects?.Count ?? 0;

    public override void LoadNext(LoadSettings loadSettings, int count, int offset = 0)
    {
        // This check skips the lock when loading has already finished; the check inside the lock
        // is repeated because another thread may have completed loading while this one waited.
        if(State == LoadState.Loaded)
            return;
        lock (_syncRoot)
        {
            if (State == LoadState.Loaded)
                return;
            var settings = CreateLoadSettings(loadSettings, count, offset);
            using var converter = CreateConverter(loadSettings);
            using var reader = GetReader(settings, new ModelCallContext(ConnectionTimeouts.Load));
            // The returned part count is what SetState tests: zero parts marks the loader Loaded
            // without merging anything.
            var partCount = converter.Read(reader);
            PostLoad(converter, loadSettings, partCount, count, offset);
        }
    }

    public override async ValueTask LoadNextAsync(LoadSettings loadSettings, int count, int offset = 0, CancellationToken token = default)
    {
        if(State == LoadState.Loaded)
            return;
        var settings = await CreateLoadSettingsAsync(loadSettings, count, offset, token).ConfigureAwait(false);
        using var converter = CreateConverter(loadSettings, token);
        using var reader = await GetReaderAsync(settings, new ModelCallContext(ConnectionTimeouts.Load, token)).ConfigureAwait(false);
        var partCount = await converter.ReadAsync(reader).ConfigureAwait(false);
        PostLoad(converter, loadSettings, partCount, count, offset);
    }

    public override void LoadChunk(Action<ChunkObjectsArgs> onPartLoaded, LoadSettings loadSettings, int count, int offset = 0)
    {
        if(onPartLoaded is null)
            throw new ArgumentNullException(nameof(onPartLoaded));

        if(State == LoadState.Loaded)
            return;
        lock(_syncRoot)
        {
            if(State == LoadState.Loaded)
                return;
            var settings = CreateLoadSettings(loadSettings, count, offset);
            using var converter = CreateConverter(loadSettings);
            using var reader = GetReader(settings, new ModelCallContext(ConnectionTimeouts.Load));
            var partCount = 0;

            // Each part is merged as soon as it arrives, and ChunkRead advances offset by the part
            // size so the next part lands right after it.
            while(reader.MoveNext())
                ChunkRead(converter, reader, loadSettings, onPartLoaded, ref partCount, ref offset);

            SetState(converter, loadSettings, partCount, count);
        }
    }

    public override async IAsyncEnumerable<ChunkObjectsArgs> LoadChunkAsync(LoadSettings loadSettings, int count, int offset = 0, [EnumeratorCancellation] CancellationToken token = default)
    {
        if(State == LoadState.Loaded)
            yield break;

        var settings = await CreateLoadSettingsAsync(loadSettings, count, offset, token).ConfigureAwait(false);
        using var converter = CreateConverter(loadSettings, token);
        using var reader = await GetReaderAsync(settings, new ModelCallContext(ConnectionTimeouts.Load)).ConfigureAwait(false);
        var partCount = 0;

        while(await reader.MoveNextAsync().ConfigureAwait(false))
        {
            token.ThrowIfCancellationRequested();
            // No callback is passed because each part is handed to the caller by yield instead.
            yield return ChunkRead(converter, reader, loadSettings, null, ref partCount, ref offset);
        }

        SetState(converter, loadSettings, partCount, count);
    }

    private ChunkObjectsArgs ChunkRead(ObjectConverter converter, ResponseReader<DynamicDataSet> reader, LoadSettings loadSettings,
        Action<ChunkObjectsArgs> onPartLoaded, ref int partCount, ref int offset)
    {
        var loadedObjects = converter.ReadPart(reader);
        SetLoadedObjects(loadedObjects, loadSettings, offset);
        partCount++;
        var args = new ChunkObjectsArgs(partCount, new(loadedObjects));
        onPartLoaded?.Invoke(args);
        // Example: offset 0 and two parts of 100 objects place the second part at index 100, and
        // offset ends at 200.
        offset += loadedObjects.Count;
        return args;
    }

    private void PostLoad(ObjectConverter converter, LoadSettings loadSettings, int partCount, int count, int offset)
    {
        SetState(converter, loadSettings, partCount, count, () =>
        {
            var loadedObjects = converter.GetObjects();
            SetLoadedObjects(loadedObjects, loadSettings, offset);
        });
    }

    private void SetState(ObjectConverter converter, LoadSettings loadSettings,
        int partCount, int count, Action setLoadedObjects = null)
    {
        // After cancellation neither the state nor the list is touched, so PostLoad's merge is
        // skipped too.
        if(converter.Token.IsCancellationRequested)
            return;
        if(partCount == 0)
        {
            State = LoadState.Loaded;
            OnEmptySetState(loadSettings);
            return;
        }

        // For LoadNext this merges the whole converted result at once; chunk loads pass no action
        // because each part was already merged.
        setLoadedObjects?.Invoke();
        if(CheckStateObjectLoad(converter, count))
        {
            State = LoadState.Loaded;
            OnLoad(loadSettings);
        }
        else
        {
            State = LoadState.PartLoaded;
        }
    }

    protected virtual void OnEmptySetState(LoadSettings loadSettings)
    {
    }

    protected virtual bool CheckStateObjectLoad(ObjectConverter converter, int count)
    {
        // Loaded requires an unlimited count (zero or less) or a count above the converter's
        // CountLoaded, plus no null gaps; e.g. count 50 with 30 loaded gives Loaded, with 50
        // loaded gives PartLoaded.
        return (count <= 0 || count > converter.CountLoaded) &&
            _objects.All(obj => obj is not null);
    }

    public override int GetCount(LoadSettings loadSettings)
    {
        // The count uses the same filter-based settings, built with -1 as count and 0 as offset.
        var settings = CreateLoadSettings(loadSettings, -1, 0);
        return LoadCount(settings);
    }

    public override async ValueTask<int> GetCountAsync(LoadSettings loadSettings, CancellationToken token = default)
    {
        var settings = await CreateLoadSettingsAsync(loadSettings, -1, 0, token).ConfigureAwait(false);
        return await LoadCountAsync(settings, token).ConfigureAwait(false);
    }

    private void SetLoadedObjects(List<ReferenceObject> loadedObjects, LoadSettings loadSettings, int offset)
    {
        if(Object.Reference.IsSlave) // особый случай
        {
            // On a first load, or while only partly loaded, the list is replaced wholesale;
            // otherwise only objects not already present are appended, since Except also drops
            // duplicates.
            if(_objects.IsNullOrEmpty() || State == LoadState.PartLoaded)
            {
                _objects = loadedObjects;
            }
            else
            {
                _objects.AddRange(loadedObjects.Except(_objects));
            }

            return;
        }
        if(_objects.IsNullOrEmpty())
        {
            if(_shiftOffset && offset > 0)
            {
                // Example: empty list, offset 20, 10 objects loaded gives 20 nulls followed by the
                // 10 objects, 30 entries in all.
                _objects = Enumerable.Repeat((ReferenceObject)null, offset).Concat(loadedObjects).ToList();
                return;
            }
            _objects = loadedObjects;
        }
        else
        {
            if(_shiftOffset && offset > 0)
            {
                if(_objects.Count == offset)
                {
                    // The page continues exactly where the list ends, so no padding or overlap
                    // handling is needed.
                    _objects.AddRange(loadedObjects);
                }
                else if(_objects.Count < offset)
                {
                    // Example: 10 entries, offset 20, 5 loaded appends 10 nulls then the 5
                    // objects, giving 25 entries.
                    _objects.AddRange(Enumerable.Repeat((ReferenceObject)null, offset - _objects.Count).Concat(loadedObjects));
                }
                else
                {
                    // The list already reaches past the offset, so the page overlaps existing
                    // entries.
                    SetLoadedObjectsCore(loadedObjects, offset);
                }
            }
            else
            {
                SetLoadedObjectsCore(loadedObjects, offset);
            }
        }
    }

    private void SetLoadedObjectsCore(List<ReferenceObject> loadedObjects, int offset)
    {
        // posThr is the end of the overlap between the existing list and the new page, capped at
        // the list length.
        var posThr = _objects.Count > offset + loadedObjects.Count
            ? offset + loadedObjects.Count
            : _objects.Count;
        for(var index = offset; index < posThr; index++)
        {
            // Only null placeholders are filled; objects already in a slot are kept, not
            // overwritten.
            if(_objects[index] is null)
                _objects[index] = loadedObjects[index - offset];
        }

        // remain is how many existing entries start at the offset; loaded objects beyond them are
        // appended. Example: 25 entries, offset 20, 10 loaded fills null slots 20 to 24 from
        // loaded 0 to 4, then appends loaded 5 to 9, giving 30 entries. An offset beyond the list
        // makes remain negative, so nothing is appended.
        var remain = _objects.Count - offset;
        if(remain >= 0 && loadedObjects.Count > remain)
        {
            _objects.AddRange(loadedObjects.Skip(remain));
        }
    }

    protected virtual ObjectConverter CreateConverter(LoadSettings loadSettings,
        CancellationToken token = default)
        => new(Object, loadSettings, token);

    protected virtual ResponseReader<DynamicDataSet> GetReader(ObjectLoadSettings settings, ClientCallContext context)
        => Object.Reference.Connection.Server.GetObjects(Object.Reference.Id, settings, context);

    protected virtual ValueTask<ResponseReader<DynamicDataSet>> GetReaderAsync(ObjectLoadSettings settings, ClientCallContext context)
        => Object.Reference.Connection.Server.GetObjectsAsync(Object.Reference.Id, settings, context);

    protected virtual int LoadCount(ObjectLoadSettings settings)
        => Object.Reference.Connection.Server.GetObjectsCount(Object.Reference.Id, settings);

    protected virtual ValueTask<int> LoadCountAsync(ObjectLoadSettings settings, CancellationToken token)
        => Object.Reference.Connection.Server.GetObjectsCountAsync(Object.Reference.Id, settings, token);

    public virtual void OnLoad(LoadSettings loadSettings)
    {
    }

    public override List<ReferenceObject> RecursiveLoad(int maxCount, LoadSettings loadSettings)
    {
        // Clearing first makes this a fresh load from offset 0 limited to maxCount; a new list is
        // returned so callers do not share _objects.
        Clear();
        LoadNext(loadSettings, maxCount);
        return _objects is not null ? new(_objects) : new();
    }

    public override async ValueTask<List<ReferenceObject>> RecursiveLoadAsync(int maxCount, LoadSettings loadSettings, CancellationToken token = default)
    {
        Clear();
        await LoadNextAsync(loadSettings, maxCount, 0, token).ConfigureAwait(false);
        return _objects is null ? new() : new(_objects);
    }

    public override bool Contains(ReferenceObject item)
        => _objects is not null && _objects.Contains(item);

    public override void Clear()
    {
        base.Clear();
        if(_objects is null)
            return;
        List<ReferenceObject> partialObjects = null;
        // Every remaining object is cleared, but only partial ones stay in the list; with none,
        // _objects becomes null.
        foreach(var obj in _objects.Where(obj => obj is not null))
        {
            ClearObject(obj);
            if(obj._baseObject.ObjectInfo.Partial)
            {
                (partialObjects ??= new()).Add(obj);
            }
        }

        _objects = partialObjects;
    }

    public override void CopyTo(Array array, int arrayIndex)
    {
        if(_objects is null)
            return;
        ((ICollection)_objects).CopyTo(array, arrayIndex);
    }

    public override void Replace(ReferenceObject oldObject, ReferenceObject newObject)
    {
        // Only the first match is replaced; an unknown oldObject leaves the list unchanged.
        var i = IndexOf(oldObject);
        if(i >= 0)
        {
            _objects[i] = newObject;
        }
    }

    public override ReferenceObject GetObject(int index)
    {
        // An index past the end gives null rather than an exception, the same value a placeholder
        // slot holds.
        if(_objects is null || index >= _objects.Count)
            return null;
        return _objects[index];
    }

    public override int IndexOf(ReferenceObject item)
        => _objects?.IndexOf(item) ?? -1;

    public virtual bool CheckLoadedOnAdd => true;

    public override void AddObject(ReferenceObject ro)
    {
        // Unless CheckLoadedOnAdd is overridden to false, a non-partial object is not added while
        // loading is incomplete.
        if(CheckLoadedOnAdd && State != LoadState.Loaded && !ro._baseObject.ObjectInfo.Partial)
            return;
        (_objects ??= new()).Add(ro);
    }

    public override bool RemoveObject(ReferenceObject @object)
        => _objects?.Remove(@object) ?? false;

    public override List<ReferenceObject> GetObjects(bool notNull = false)
    {
        // The live list is returned, not a copy; it is null when nothing is loaded and notNull is
        // false.
        return _objects == null && notNull ? new() : _objects;
    }

    public override void SetObjects(List<ReferenceObject> objects)
    {
        // A null list resets through base.Clear; any other list is adopted as is and marked Loaded
        // with no gap check.
        _objects = objects;
        if(_objects is null)
        {
            base.Clear();
        }
        else
        {
            State = LoadState.Loaded;
        }
    }

    public override void CopyTo(ObjectLoaderBase target)
    {
        // Only a fully loaded source copies into another ObjectLoader, with each object copied
        // against the target's reference; the target then becomes Loaded through SetObjects.
        if(State != LoadState.Loaded || target is not ObjectLoader oLoader)
            return;
        var loadedObjects = _objects?.Select(x => x.CopyTo(target.Object.Reference)).ToList();
        oLoader.SetObjects(loadedObjects);
    }
}
