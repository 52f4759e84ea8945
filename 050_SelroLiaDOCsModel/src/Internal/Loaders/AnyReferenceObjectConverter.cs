/*
 * Turns server result sets into ReferenceObject lists when the rows can belong to different
 * references. A set named as the system link table is not turned into objects: it is kept in
 * LinksTable and an empty list is returned, while every other set goes to the base converter. The
 * overridden hooks GetReferenceId and ConvertObject/ConvertObjectAsync resolve a row's reference
 * through a delegate, cache it per reference id with its read action, and build the object under
 * that reference's root. Dispose releases the ReferencesStorage only when this converter created
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Internal.Loaders;

internal sealed class AnyReferenceObjectConverter : ObjectConverter
{
    private readonly Func<int, Reference> _getReference;
    private readonly ReferencesStorage _storage;
    /// <summary>
    /// Cache keyed by reference id, so _getReference and GetRelationReadAction run once per id; the
    /// TryGetValue check before Add keeps Add from throwing on a duplicate key.
    /// </summary>
    private readonly Dictionary<int, (Reference, ObjectReadAction)> _references = new();

    public AnyReferenceObjectConverter(ServerConnection connection, LoadSettings? loadSettings = null,
        Func<int, Reference> getReference = null, CancellationToken token = default)
        : base(null, loadSettings, token)
    {
        // With no resolver supplied, the converter builds and owns its own storage; only on this
        // path is _storage non-null, which Dispose relies on.
        if (getReference is null)
        {
            var storageSettings = new ReferencesStorageSettings(false, false, false, false, true, null, true, false);
            _storage = new ReferencesStorage(connection, storageSettings);
            _getReference = referenceId => _storage.Get(referenceId, true);
        }
        else
        {
            _getReference = getReference;
        }
    }

    public DynamicDataTable LinksTable { get; private set; }

    protected override List<ReferenceObject> Convert(DynamicDataSet part)
    {
        var converted = ConvertCore(part);
        // A null from ConvertCore means the set is not the link table, so the base conversion
        // handles it.
        return converted ?? base.Convert(part);
    }

    protected override async ValueTask<List<ReferenceObject>> ConvertAsync(DynamicDataSet part)
    {
        var converted = ConvertCore(part);
        converted ??= await base.ConvertAsync(part).ConfigureAwait(false);
        return converted;
    }

    /// <summary>
    /// Returns an empty list rather than null for the link table, so the callers skip base
    /// conversion and yield no objects for it.
    /// </summary>
    private List<ReferenceObject>? ConvertCore(DynamicDataSet part)
    {
        if (part.Name == SystemDataSetTables.LinkDataTable)
        {
            LinksTable = part.Find(SystemDataSetTables.LinkDataTable);
            return new List<ReferenceObject>();
        }

        return null;
    }

    /// <summary>
    /// Reads the reference id from the first table's name: "42" gives 42, while a missing table, an
    /// empty name or a non-numeric name gives 0.
    /// </summary>
    protected sealed override int GetReferenceId(DynamicDataSet part)
    {
        var name = part.Tables.FirstOrDefault()?.Name;

        return string.IsNullOrEmpty(name) || !int.TryParse(name, out var referenceId)
            ? 0
            : referenceId;
    }

    protected override ReferenceObject ConvertObject(DynamicDataSet dataSet, ObjectsMapping table, int row)
    {
        Reference reference;
        ObjectReadAction readAction;
        if (_references.TryGetValue(table.ReferenceId, out var value))
        {
            (reference, readAction) = value;
        }
        else
        {
            reference = _getReference(table.ReferenceId);
            readAction = GetRelationReadAction(reference);

            _references.Add(table.ReferenceId, (reference, readAction));
        }

        // The cache keeps the main reference, so each row checks its own Prototype flag and, when
        // set, builds under the reference's Prototypes root instead.
        var state = table.GetState(row);
        if (state.HasFlag(ReferenceDataObject.States.Prototype))
            reference = reference.Prototypes;

        return CreateObject(table, row, readAction, reference.Root);
    }

    protected override async ValueTask<ReferenceObject> ConvertObjectAsync(DynamicDataSet dataSet,
        ObjectsMapping table, int row)
    {
        Reference reference;
        ObjectReadAction readAction;
        if (_references.TryGetValue(table.ReferenceId, out var value))
        {
            (reference, readAction) = value;
        }
        else
        {
            reference = _getReference(table.ReferenceId);
            // Unlike the sync path, the async path loads the parameter group's classes before
            // computing the read action, and only on the first sight of an id.
            if (!reference.ParameterGroup.IsClassesLoaded)
                await reference.ParameterGroup.GetClassesAsync(Token).ConfigureAwait(false);

            readAction = GetRelationReadAction(reference);

            _references.Add(table.ReferenceId, (reference, readAction));
        }

        var state = table.GetState(row);
        if (state.HasFlag(ReferenceDataObject.States.Prototype))
            reference = reference.Prototypes;

        return CreateObject(table, row, readAction, reference.Root);
    }

    public override void Dispose()
    {
        // Null-conditional because the storage exists only when no resolver was passed to the
        // constructor.
        _storage?.Dispose();
        base.Dispose();
    }
}
