/*
 * Holds the export/import data grouped per reference. A context keyed by reference Guid creates
 * each reference's data bucket on first access, and a container gathers several such contexts.
 * Each bucket keeps key lists for parameter groups, parameters and classes alongside dialogs,
 * catalogs, settings and class-group settings. The context also carries maps from object keys to
 * Guid keys, a Guid-to-identify map, an append-mode override and the import file name.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Catalogs;
using SelroLia.DOCs.Data.Dialogs;
using SelroLia.DOCs.ServerSetup.Configuration;

namespace SelroLia.DOCs.DatabaseObjects.Import
{
    /// <summary>
    /// Контекст данных в целом по экспорту/импорту.
    /// </summary>
    internal sealed class ExternalReferenceDataContext : IEnumerable<KeyValuePair<Guid, ExternalReferenceData>>
    {
        /// <summary>
        /// Содержит ссылку на переопределение режима добавления объектов в справочники, если
        /// оно ранее было загружено из пакета при экспорте/импорте.
        /// </summary>
        public AppendModeOverride AppendOverride;

        /// <summary>
        /// Maps ObjectKey to GuidKey for parameter groups; the next three maps do the same for
        /// parameters, classes and catalogs.
        /// </summary>
        public Dictionary<ObjectKey, GuidKey> OldGroupToKey;
        public Dictionary<ObjectKey, GuidKey> OldParameterToKey;
        public Dictionary<ObjectKey, GuidKey> OldClassToKey;
        public Dictionary<ObjectKey, GuidKey> OldCatalogToKey;
        
        public Dictionary<Guid, ImportIdentify> GuidToIds;
        public String ImportFileName = null;

        public ExternalReferenceData this[Guid referenceGuid]
        {
            get
            {
                ExternalReferenceData referenceData;
                // Reading an unknown Guid adds an empty entry, so the getter never returns null
                // and later enumeration includes every Guid that was read.
                if (!_data.TryGetValue(referenceGuid, out referenceData))
                    _data.Add(referenceGuid, referenceData = new ExternalReferenceData());
                return referenceData;
            }
        }

        private readonly Dictionary<Guid, ExternalReferenceData> _data = new Dictionary<Guid, ExternalReferenceData>();

        public IEnumerator<KeyValuePair<Guid, ExternalReferenceData>> GetEnumerator()
        {
            return _data.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Данные одного справочника при экспорте/импорте.
    /// </summary>
    sealed class ExternalReferenceData
    {
        public List<GuidKey> ParameterGroups = new List<GuidKey>();
        public List<GuidKey> Parameters = new List<GuidKey>();
        public List<GuidKey> Classes = new List<GuidKey>();
        public List<ParameterGroupDialogData> Dialogs = new List<ParameterGroupDialogData>();
        public List<Catalog> Catalogs = new List<Catalog>();
        public List<Settings> Settings = new List<Settings>();
        public List<ClassGroupSettings> ClassGroupSettings = new List<ClassGroupSettings>();

        public Boolean IsEmpty
        {
            get
            {
                // Only dialogs, catalogs, settings and class-group settings are counted, so a
                // bucket holding only parameter groups, parameters or classes still reports empty.
                int count = Dialogs.Count;
                count += Catalogs.Count;
                count += Settings.Count;
                count += ClassGroupSettings.Count;
                return count == 0;
            }
        }
    }

    public sealed class ExternalDataContainer
    {
        internal List<ExternalReferenceDataContext> ReferenceData = new List<ExternalReferenceDataContext>();
    }
}
