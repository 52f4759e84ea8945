/*
 * Answers what access the user has to a project element by walking from that element up through
 * its parents and merging the access granted at each level. Each element's access and parent id
 * are cached the first time they are looked up or added. The user's Guid hierarchy is built once
 * in the constructor and reused for every access calculation. SetModified makes the next walk
 * recompute a cached entry, and ChangeParent redirects the walk. Administrators skip the walk and
 * the cache.
 */
namespace SelroLia.DOCs.Model.ProjectManagement
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;

    using Common.Extensions;

    using Model.References;
    using Model.References.Users;

    using Types;

    using SelroLia.DOCs.References.ProjectManagement;
    using SelroLia.DOCs.References.ProjectManagementAccess;

    internal class ProjectsAccessesCollection
    {
        /// <summary>
        /// Keyed by element Guid; each wrapper holds that element's computed access and the id of
        /// its parent.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, AccessWrapper> _collection = new ConcurrentDictionary<Guid, AccessWrapper>();

        /// <summary>
        /// Stops the upward walk if parent links form a cycle; because of the pre-increment, at
        /// most 999 levels are visited.
        /// </summary>
        private const int MaxIterationCount = 1000;

        private readonly List<Guid> _userHierarchy;

        public ProjectsAccessesCollection(User user)
        {
            _userHierarchy = GetHierarchy(user);
        }

        public ProjectAccesses GetAccess(ProjectManager manager, Guid elementId)
        {
            if (manager.Project.Reference.Connection.IsAdministrator)
            {
                return ProjectAccesses.Unlimited;
            }

            int iterationCounter = 0;
            Guid initialElement = elementId;

            var access = ProjectAccesses.ReadOnly;

            // The walk ends at an empty parent Guid, at the iteration cap, or when an element
            // cannot be loaded; in each case the access merged so far is returned.
            while (elementId != Guid.Empty && (++iterationCounter) < MaxIterationCount)
            {
                if (!_collection.TryGetValue(elementId, out AccessWrapper wrapper))
                {
                    var element = manager.GetProjectElement(elementId);

                    if (element == null)
                    {
                        break;
                    }

                    wrapper = GetOrAdd(element);
                }
                else if (wrapper.IsModified)
                {
                    // The entry is marked modified, so the element is reloaded and its access
                    // recomputed in place on the same wrapper.
                    var element = manager.GetProjectElement(elementId);

                    if (element == null)
                    {
                        break;
                    }

                    wrapper.SetAccess(GetAccess(element));
                }

                // ReadOnly is the starting value and adds nothing, so only stronger grants are
                // merged.
                if (wrapper.Access != ProjectAccesses.ReadOnly)
                {
                    access = access.Add(wrapper.Access);

                    if (access.IsSet(ProjectAccesses.Unlimited))
                    {
                        return access;
                    }

                    // Children access on an ancestor opens everything below it. For example, when
                    // C is queried and its parent B holds Children, the walk reaches B, B differs
                    // from C, and Unlimited is returned. On the queried element itself, Children
                    // is only merged.
                    if (wrapper.Access.IsSet(ProjectAccesses.Children) && initialElement != elementId)
                    {
                        return ProjectAccesses.Unlimited;
                    }
                }

                elementId = wrapper.ParentId;
            }

            return access;
        }

        /// <summary>
        /// Ids that are not cached are ignored, because their access is computed fresh on first
        /// lookup.
        /// </summary>
        public void SetModified(Guid elementId)
        {
            if (_collection.TryGetValue(elementId, out AccessWrapper wrapper))
            {
                wrapper.SetModified();
            }
        }

        public void ChangeParent(Guid elementId, Guid newParentId)
        {
            if (_collection.TryGetValue(elementId, out AccessWrapper wrapper))
            {
                wrapper.SetParent(newParentId);
            }
        }

        private ProjectAccesses GetAccess(ProjectElement projectElement)
        {
            return (projectElement.Accesses.Reference as ProjectManagementAccessReference).GetAccesses(_userHierarchy);
        }

        private List<Guid> GetHierarchy(User user)
        {
            return user.FlattenManyUnique<ReferenceObject, Guid>(x => x.Parents, x => x.SystemFields.Guid).Select(x => x.SystemFields.Guid).ToList();
        }

        private AccessWrapper GetOrAdd(ProjectElement projectElement)
        {
            // Under contention the factory may run more than once, but only one wrapper is stored
            // and returned.
            return _collection.GetOrAdd(projectElement.SystemFields.Guid, _ =>
            {
                var wrapper = new AccessWrapper(projectElement);
                wrapper.SetAccess(GetAccess(projectElement));
                return wrapper;
            });
        }

        #region Adding and removing

        public void Add(ProjectElement projectElement)
        {
            GetOrAdd(projectElement);
        }

        public void Clear()
        {
            // After this, every element is reloaded and its access recomputed on the next
            // GetAccess.
            _collection.Clear();
        }

        #endregion
    }
}
