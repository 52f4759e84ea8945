/*
 * Copies or moves a user's pending design-context changes on the server without applying them
 * first, for either hierarchy links or reference objects. Each entry point returns early on empty
 * input and runs the class's validation checks. It then turns its input into a map from id to move
 * flag, resolves the reference, the current design context and the filter date, and makes one
 * server call. The object path also checks uniqueness before the call and passes the events the
 * server returns on to the reference when the reference can dispatch them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data.DesignContexts;
using SelroLia.DOCs.Data.DesignContexts.Events;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.DesignContexts.Actions;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.DesignContexts;
using SelroLia.DOCs.Model.References.Nomenclature.DesignContexts;
using SelroLia.DOCs.Model.References.Nomenclature.DesignContexts.Events;
using SelroLia.DOCs.Model.References.Nomenclature.DesignContexts.Rules;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Resources.Extensions;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
    /// <summary>
    /// Контекст проекта.
    /// </summary>
    public partial class DesignContextObject : SpecialReferenceObject<DesignContextsReference>
    {
        /// <summary>
        /// Осуществляет перемещение/копирование, если пользователь внес изменения в 
        /// связь, без предварительного применения этих изменений.
        /// </summary>
        /// <param name="links">Связи и признак перемещения для каждой из них.</param>
        /// <param name="token">Токен задачи на отмену.</param>
        internal async ValueTask CopyMoveCurrentLinks(Dictionary<ComplexHierarchyLink, bool> links, CancellationToken token = default)
        {
            // When the extension reports the dictionary null or empty, nothing is validated and
            // the server is not called.
            if (links.IsNullOrEmpty())
            {
                return;
            }

            // All validations run before any id is collected, so an exception here leaves the
            // server untouched.
            ValidateCopyMoveChangesInCustomContext();
            ValidateHierarchyLinksForMoveChanges(links.Keys, true);
            ValidateCanEditInStructureType(this, links.Keys);

            // Dictionary.Add throws on a repeated key, so two distinct links that share an Id make
            // the method fail before the server call.
            Dictionary<int, bool> copyMoveLinkIds = new Dictionary<int, bool>();
            links.ForEach(l => copyMoveLinkIds.Add(l.Key.Id, l.Value));

            Reference reference = GetReference(links.Keys);
            int currentDesignContextId = GetObjectDesignContextId(this);
            // Only the date part of the configured filter date is sent, so a time of 14:30 becomes
            // midnight of that day. When the settings or the filter date are null, today's date is
            // used instead.
            DateTime filterDate = reference.ConfigurationSettings?.FilterDate?.Date ?? DateTime.Today;

            // The returned value is discarded here, unlike in CopyMoveCurrentObjects, which makes
            // the same call with the same argument types. ConfigureAwait(false) lets the
            // continuation run without the captured synchronization context.
            await Reference.Connection.Server.CopyMoveDesignContextChangesAsync(
                reference.Id, copyMoveLinkIds, currentDesignContextId, filterDate, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Осуществляет перемещение/копирование, если пользователь внес изменения в 
        /// состав проекта, без предварительного применения этих изменений.
        /// </summary>
        /// <param name="objects">Объекты и признак перемещения для каждого из них.</param>
        /// <param name="token">Токен задачи на отмену.</param>
        internal async ValueTask CopyMoveCurrentObjects(Dictionary<ReferenceObject, bool> objects, CancellationToken token = default)
        {
            if (objects.IsNullOrEmpty())
            {
                return;
            }

            ValidateCopyMoveChangesInCustomContext();
            ValidateReferenceObjectsForMoveChanges(objects.Keys, true);
            ValidateParentsForCopyMove(objects.Keys, true);
            ValidateLockState(objects.Keys, true);
            ValidateCanEditInStructureType(this, objects.Keys);

            Dictionary<int, bool> copyMoveObjectsIds = new Dictionary<int, bool>();
            objects.ForEach(o => copyMoveObjectsIds.Add(o.Key.Id, o.Value));

            Reference reference = GetReference(objects.Keys, false, true);
            int currentDesignContextId = GetObjectDesignContextId(this);

            // Uniqueness is checked against the current design context id, so this check must come
            // after that lookup.
            CheckUnique(objects.Keys, currentDesignContextId);

            DateTime filterDate = reference.ConfigurationSettings?.FilterDate?.Date ?? DateTime.Today;

            var designContextEvents = await Reference.Connection.Server.CopyMoveDesignContextChangesAsync(
                reference.Id, copyMoveObjectsIds, currentDesignContextId, filterDate, token).ConfigureAwait(false);

            // Events are passed on only when the reference implements
            // IDesignContextEventDispatcher and the server returned at least one event; otherwise
            // they are dropped.
            if (reference is IDesignContextEventDispatcher dispatcher && designContextEvents.Any())
            {
                // Each server event is converted by ConvertDesignContextEvent, and the whole batch
                // is dispatched in a single call.
                await dispatcher.DispatchAsync(designContextEvents.Select(ConvertDesignContextEvent).ToArray(), token).ConfigureAwait(false);
            }
        }
    }
}
