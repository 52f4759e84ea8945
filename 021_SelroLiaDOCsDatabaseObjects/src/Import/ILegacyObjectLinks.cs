/*
 * Public contract for tracking objects by Guid during import, registering their links, and writing
 * those links into a reference data object.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.DatabaseObjects.Import
{
    public interface ILegacyObjectLinks
    {
        bool Exists(Guid objectGuid);
        void Register(Guid objectGuid);
        /// <summary>
        /// The three overloads differ in whether source and destination group Guids are given, and
        /// whether the linked source object is named by Guid or by integer id.
        /// </summary>
        void RegisterLink(Guid sourceGroupGuid, Guid destGroupGuid, Guid objectGuid, int linkId, Guid sourceLikedObjectGuid);
        void RegisterLink(Guid sourceGroupGuid, Guid destGroupGuid, Guid objectGuid, int linkId, int sourceLikedObjectId);
        void RegisterLink(Guid objectGuid, int linkId, Guid sourceLikedObjectGuid);
        IEnumerable<Guid> GetObjectsWithLinks();
        void FillLegacyLinks(DatabaseGateway database, ReferenceDataObject dataObject, ImportContext context);
    }
}
