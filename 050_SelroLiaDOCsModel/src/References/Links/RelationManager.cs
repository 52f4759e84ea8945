/*
 * Keeps one link object per link group of the owning object, in an array whose slots line up by
 * index with LinkGroups. A slot stays null until its link is first requested through Find. Find
 * then builds the link with CreateLinkInstance and caches it. Subclasses supply both the group
 * list and that factory. The owner is stored as a DesktopObject and exposed as a reference object
 * or as a hierarchy link, whichever cast succeeds. CopyTo moves links into another manager group
 * by group, matching groups between the two lists.
 */
namespace SelroLia.DOCs.Model.References.Links
{
    using SelroLia.DOCs.Model.Structure;
    using SelroLia.DOCs.Resources;

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Strings = SelroLia.DOCs.Resources.Strings;

    public abstract partial class RelationManager<T> : IEnumerable<T>
        where T : LinkInfo
    {
        #region Свойства

        public ReferenceObject Owner
        {
            get { return OwnerDesktopObject as ReferenceObject; }
        }

        public ComplexHierarchyLink OwnerHierarchyLink
        {
            get { return OwnerDesktopObject as ComplexHierarchyLink; }
        }

        /// <summary>
        /// Only links built so far are checked; null slots for never-requested groups count as
        /// unchanged.
        /// </summary>
        public bool IsModified
        {
            get { return Links.Any(link => link != null && link.IsChanged); }
        }

        #endregion

        #region Конструктор

        protected RelationManager(DesktopObject owner)
        {
            OwnerDesktopObject = owner;
        }

        #endregion

        #region Абстрактные методы

        public abstract ParameterGroupCollection LinkGroups { get; }

        protected abstract T CreateLinkInstance(ParameterGroup linkGroup, RelationManager<T> relationManager);

        #endregion

        #region Внутреннее

        /// <summary>
        /// Sized from LinkGroups.Count on first access, so slot i belongs to LinkGroups[i]; the
        /// length is fixed from then on.
        /// </summary>
        private T[] _links;

        internal T[] Links
        {
            get { return _links ?? (_links = new T[LinkGroups.Count]); }
        }

        internal DesktopObject OwnerDesktopObject { get; }

        internal void CopyTo(RelationManager<T> targetRelationManager, CopyReferenceObjectsContext context)
        {
            var leftLinkGroups = LinkGroups;
            var rightLinkGroups = targetRelationManager.LinkGroups;

            // A group is looked up in the target's own list, so its index there can differ, for
            // example source index 2 may map to target index 0.
            for (var index = 0; index < Links.Length; index++)
            {
                if (!rightLinkGroups.Contains(leftLinkGroups[index]))
                    continue;

                if (context?.SkipCopy(leftLinkGroups[index]) == true)
                    continue;

                // When the owner is a hierarchy link rather than a reference object, Owner is null
                // and this check never skips.
                if (Owner?.CanCopy(leftLinkGroups[index]) == false)
                    continue;

                // With a context the indexer is used, so a link not yet built is created and
                // copied; without one only the stored slot is read, and an empty slot clears the
                // matching target slot.
                var link = context != null ? this[leftLinkGroups[index]] : Links[index];
                if (link is null)
                {
                    targetRelationManager.Links[rightLinkGroups.IndexOf(leftLinkGroups[index])] = null;
                }
                else
                {
                    context?.RaiseProcess($"{Strings.Texts.LinkCopyingText} {link}");
                    // The target indexer builds the target link on demand if that slot is still
                    // empty.
                    link.CopyTo(targetRelationManager[link.LinkGroup], context);
                }
            }
        }

        private T Find(Guid linkGroupGuid, bool throwOnError)
        {
            var linkGroup = LinkGroups.Find(linkGroupGuid);
            if (linkGroup is null)
            {
                if (throwOnError)
                    throw new ArgumentException(string.Format(Strings.Messages.ObjectNotContainsLinkError, OwnerDesktopObject, linkGroupGuid), nameof(linkGroupGuid));

                return null;
            }

            return Find(linkGroup, throwOnError);
        }

        private T Find(int linkGroupId, bool throwOnError)
        {
            var linkGroup = LinkGroups.Find(linkGroupId);
            if (linkGroup is null)
            {
                if (throwOnError)
                    throw new ArgumentException(string.Format(Strings.Messages.ObjectNotContainsLinkError, OwnerDesktopObject, linkGroupId), nameof(linkGroupId));

                return null;
            }

            return Find(linkGroup, throwOnError);
        }

        /// <summary>
        /// Both throwOnError modes end here, but a null group throws regardless of the flag.
        /// </summary>
        private T Find(ParameterGroup linkGroup, bool throwOnError)
        {
            if (linkGroup is null)
                throw new ArgumentNullException(nameof(linkGroup));

            var index = LinkGroups.IndexOf(linkGroup);
            if (index < 0)
            {
                if (throwOnError)
                    throw new ArgumentException(string.Format(Strings.Messages.ObjectNotContainsLinkError, OwnerDesktopObject, linkGroup), nameof(linkGroup));

                return null;
            }

            var link = Links[index];
            // First request for a group creates its link and stores it, so later calls return the
            // same instance.
            if (link is null)
                Links[index] = link = CreateLinkInstance(linkGroup, this);
            return link;
        }

        #endregion
    }
}
