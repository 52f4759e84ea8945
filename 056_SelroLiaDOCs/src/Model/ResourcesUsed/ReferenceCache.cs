/*
 * Keeps one Reference per parameter group Guid for a server connection, so objects, link
 * navigation and load settings share one reference instead of each using their own. GetCleared
 * moves objects into the cached reference when they belong to another one. Link lookups and static
 * load settings resolve their targets through the same dictionary. Entries are created lazily on
 * first request and are not removed here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.ResourcesUsed;

namespace SelroLia.DOCs.Model.ResourcesUsed
{
    /// <summary>
    /// Кэш ссылок. Используется внутри данной сборки.
    /// </summary>
    internal sealed class ReferenceCache
    {
        #region Поля

        /// <summary>
        /// Calendar working-time relation Guids that are skipped when static references are
        /// assigned, so those relations keep their default loading.
        /// </summary>
        private static readonly Guid[] _ignoreLinksForLoadingInStaticReference = new Guid[]
        {
            SelroLia.DOCs.Model.References.Calendar.CalendarReferenceObject.LinkedGroups.CalendarLinkToWorkingTime,
            SelroLia.DOCs.Model.References.Calendar.CalendarReferenceObject.LinkedGroups.WorkingTimes
        };

        private readonly ServerConnection _connection;
        /// <summary>
        /// Keyed by parameter group Guid, and shared by both GetReference overloads, so an entry
        /// stored by one is returned by the other for the same group.
        /// </summary>
        private readonly Dictionary<Guid, Reference> _references = new Dictionary<Guid, Reference>();

        #endregion

        #region Конструктор

        public ReferenceCache(ServerConnection connection)
        {
            _connection = connection;
        }

        #endregion

        #region Метод GetCleared

        /// <summary>
        /// Возвращает список объектов с подменой ссылок на ссылки кэша.
        /// </summary>
        /// <typeparam name="T">Тип объекта.</typeparam>
        /// <param name="source">Исходный список.</param>
        /// <returns>Новый список с очищенными от избыточных загрузок ссылками.</returns>
        public List<T> GetCleared<T>(ICollection<T> source)
            where T : ReferenceObject
        {
            // Each element goes through the single-object overload, so null elements stay null and
            // the result keeps the source order and count.
            return source.Select(GetCleared).ToList();
        }

        /// <summary>
        /// Возвращает объект с подменой ссылки на ссылку кэша.
        /// </summary>
        /// <param name="source">Исходный объект.</param>
        /// <typeparam name="T">Тип объекта.</typeparam>
        /// <returns>Новый объект с очищенной от избыточных загрузок ссылкой.</returns>
        public T GetCleared<T>(T source)
            where T : ReferenceObject
        {
            if (source == null)
                return null;

            DOCs.Model.References.Reference cachedReference = GetReference(source.Reference);

            // An object already in the cached reference is returned unchanged. Otherwise the
            // result of CopyAllTo on the cached reference is cast back to T.
            return cachedReference == source.Reference ? source : (T)source.CopyAllTo(cachedReference);
        }

        private DOCs.Model.References.Reference GetReference(DOCs.Model.References.Reference reference)
        {
            // The first reference seen for a group is cached as is if it has no LinkInfo. A
            // reference reached through a link is replaced by a fresh one from the group's
            // ReferenceInfo, so the cached entry is not bound to that link.
            return _references.GetOrAdd(reference.ParameterGroup.Guid, () => reference.LinkInfo == null ?
                reference :
                reference.ParameterGroup.ReferenceInfo.CreateReference());
        }

        public Reference GetReference(Guid guid)
        {
            return _references.GetOrAdd(guid, () => _connection.ReferenceCatalog.Find(guid).CreateReference());
        }

        public void SetStaticReferencesInLoadSettings(LoadSettings settings)
        {            
            foreach (RelationLoadSettings relSettings in settings.Relations)
            {
                DOCs.Model.Structure.ParameterGroup relationGroup = relSettings.MasterGroup;

                // Only relations whose master group is a reference and which are not in the ignore
                // list get a static reference.
                if (relationGroup.IsReference && !_ignoreLinksForLoadingInStaticReference.Contains(relSettings.Relation.Guid))
                {
                    relSettings.StaticReference = GetReference(relationGroup.Guid);
                    relSettings.StaticReferenceSettings = StaticReferenceLoadSettings.LoadReference;
                }

                // Recurses with the relation's own settings, so nested relations at every depth
                // get the same treatment.
                SetStaticReferencesInLoadSettings(relSettings);
            }
        }

        public ReferenceObject GetLinkedObject(ReferenceObject source, Guid toOneLinkGuid)
        {
            OneToOneLink link = source.Links.ToOne.Find(toOneLinkGuid);

            if (link == null)
                return null;

            // The target reference comes from the cache by slave group, so objects linked from
            // many sources share one reference.
            Reference targetReference = GetReference(link.LinkGroup.SlaveGroup.Guid);

            return link.GetObjectFromReference(targetReference);
        }

        public List<ReferenceObject> GetLinkedObjects(ReferenceObject source, Guid toManyLinkGuid)
        {
            OneToManyLink link = source.Links.ToMany.Find(toManyLinkGuid) as OneToManyLink;

            // Yields an empty list rather than null, including when the found link is not a
            // OneToManyLink.
            if (link == null)
                return new List<ReferenceObject>(0);

            Reference targetReference = GetReference(link.LinkGroup.SlaveGroup.Guid);            

            return link.GetObjectsFromReference(targetReference);
        }

        #endregion
    }
}
