/*
 * Reports changes to reference objects for the object cache: one method for a single object and
 * one for a batch, both for adds or updates and for deletions, each given the database gateway and
 * the reference id.
 */
using SelroLia.DOCs.Database;

using System.Collections.Generic;

namespace SelroLia.DOCs.DatabaseObjects.Cache
{
    /// <summary>
    /// Методы для роботы с кэшем объектов
    /// </summary>
    public interface ICachedObjectsActions
    {
        void ReferenceObjectAddedOrUpdated(DatabaseGateway database, int referenceId, int objectId);

        void ReferenceObjectsAddedOrUpdated(DatabaseGateway database, int referenceId, IEnumerable<int> objectIds);

        void ReferenceObjectDeleted(DatabaseGateway database, int referenceId, int objectId);

        void ReferenceObjectsDeleted(DatabaseGateway database, int referenceId, IEnumerable<int> objectIds);
    }
}
