/*
 * Sets or clears a user's access entries on an AccessManager. Set rewrites the user's existing
 * entries to the new group, or adds one entry when none was rewritten; Clear removes only the
 * directly assigned entries of one access type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Access;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Macros.ObjectModel.Types.Extensions
{
    public static class AccessManagerExtensions
    {
        public static void Set(this AccessManager manager, UserReferenceObject user, AccessGroup accessGroup, AccessDirection accessDirection = AccessDirection.Entity)
        {
            if (manager == null)
                throw new ArgumentNullException("manager");

            // Collects the user's entries whose group differs from the target; e.g. with entries
            // for groups A and B, setting B collects only A, so A is rewritten to B and B is left
            // as is.
            var pkToRemove = new List<AccessInfo>();

            foreach (var info in manager.ToArray())
            {
                if (info.Owner == user && info.Access.Id != accessGroup.Id)
                    pkToRemove.Add(info);
            }

            foreach (var info in pkToRemove)
            {
                manager.SetAccess(info.PrimaryKey, user, accessGroup, info.Access, info.Link, manager.CommandType, manager.AccessTypeID, accessDirection, info.AccessDirection, info.StartDate, info.EndDate);
            }

            // When nothing was rewritten, SetAccess is called with primary key 0 and no previous
            // access, link or dates.
            if (!pkToRemove.Any())
                manager.SetAccess(0, user, accessGroup, null, (ParameterGroup)null, manager.CommandType, manager.AccessTypeID, accessDirection, null);
        }

        public static void Clear(this AccessManager manager, AccessType type)
        {
            if (manager == null)
                throw new ArgumentNullException("manager");
            if (type == null)
                throw new ArgumentNullException("type");

            // Only entries of the given type that are owned here, not inherited, are removed; the
            // ToArray snapshot keeps RemoveAccess from altering the sequence being enumerated.
            foreach (var info in manager.Where(a => a.Access.Type == type && a.InheritedFrom == AccessInheritedFrom.Own).ToArray())
                manager.RemoveAccess(info.PrimaryKey, info.Owner, info.Access, info.Access.Type, info.Link, info.AccessDirection);
        }
    }
}
