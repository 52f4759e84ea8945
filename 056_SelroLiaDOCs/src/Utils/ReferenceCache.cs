using System;
using System.Collections.Generic;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Builders;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Objects;
using SelroLia.DOCs.Model.References.Owners;
using SelroLia.DOCs.Model.References.Spreadsheet;
using SelroLia.DOCs.Model.References.Tables;
using SelroLia.DOCs.Model.References.Words;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.References.Calendar;
using SelroLia.DOCs.Model.References.Links.Extensions;


namespace SelroLia.DOCs.Utils
{
    public static class ReferenceCache
    {
        #if !SERVER
        /// <summary>
        /// Создает хранилище объектов и возвращает его.
        /// </summary>
        /// <param name="connection">Соединение.</param>
        /// <returns>Созданное хранилище объектов.</returns>
        public static ReferencesStorage Create(ServerConnection connection)
        {
            // This version of the storage settings has no file caches to switch on: its defaults.
            var settings = ReferencesStorageSettings.Default;
            var storage = new ReferencesStorage(connection, settings);
            
            return storage;
        }

        /// <summary>
        /// Удаляет хранилище объектов.
        /// </summary>
        /// <param name="storage">Хранилище объектов для удаления.</param>
        public static void DeleteCache(ReferencesStorage storage)
        {
            storage.Dispose();
        }
        #endif

        private static readonly Guid[] _ignoreLinksForLoadingInStaticReference = new[]
            {
                CalendarReferenceObject.LinkedGroups.CalendarLinkToWorkingTime,
                CalendarReferenceObject.LinkedGroups.WorkingTimes,
            };

        public static void SetStaticReferencesInLoadSettings(this ReferencesStorage storage, LoadSettings settings)
        {
            settings.SetStaticReferences(storage, _ignoreLinksForLoadingInStaticReference);
        }

        public static ReferenceObject GetLinkedObject(this ReferencesStorage storage, ReferenceObject source, Guid toOneLinkGuid)
        {
            if (!source.TryGetLinkedObject(toOneLinkGuid, out var result, storage))
            {
                return null;
            }
            return result;
        }
        
        public static List<ReferenceObject> GetLinkedObjects(this ReferencesStorage storage, ReferenceObject source, Guid toManyLinkGuid)
        {
            if (!source.TryGetLinkedObjects(toManyLinkGuid, out var result, storage))
            {
                return new List<ReferenceObject>();
            }
            return result;
        }
    }
}
