/*
 * Base class of every search-query object; it checks edit rights before changes begin, before
 * deletion and before saving. ValidateAccess chooses the check by class: filters and filter groups
 * need the filter-edit command, queries need the search-condition edit command, and folders check
 * all their descendants. The command checked, and the message of the resulting
 * AccessDeniedException, depend on whether the object is in the private folder. When the object is
 * being moved, the new parent's location decides instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Access;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Resources.Strings;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Search
{
    public abstract class SearchQueryReferenceObject : SpecialReferenceObject<SearchQueryReference>
    {
        protected SearchQueryReferenceObject(SearchQueryReference reference) : base(reference)
        {
        }

        public new SearchQueryType Class => (SearchQueryType)base.Class;

        public StringParameter Caption => (StringParameter)this[Fields.Caption];

        protected override bool OnBeginingChanges()
        {
            // The access check runs before the base hook, so a denied user gets an exception
            // before editing starts.
            ValidateAccess();

            return base.OnBeginingChanges();
        }

        protected override bool OnDeleting()
        {
            ValidateAccess();
            return base.OnDeleting();
        }

        protected override bool OnSaving()
        {
            // Saving checks this object and also the new parent, so moving an object under a
            // folder also validates that folder's own contents against its location.
            ValidateAccess();

            if (NewParent is SearchQueryReferenceObject searchQueryReferenceObject)
                searchQueryReferenceObject.ValidateAccess();

            return base.OnSaving();
        }

        /// <summary>
        /// Classes are tested in the order folder, filter, filters group, query, and an object of
        /// none of these classes passes unchecked. For a folder, both rights are evaluated once and
        /// passed down.
        /// </summary>
        private void ValidateAccess()
        {
            if (Class.IsFolder)
            {
                ValidateFolderObjectsOnSetParent(Children.OfType<SearchQueryReferenceObject>(), GetAllowEditFilter(), GetAllowEditSearchQuery());
            }
            else if (Class.IsFilter)
            {
                ValidateFilterAccess(this, GetAllowEditFilter());
            }
            else if (Class.IsFiltersGroup)
            {
                ValidateFiltersGroupAccess(this, GetAllowEditFilter());
            }
            else if (Class.IsQuery)
            {
                ValidateSearchQueryAccess(this, GetAllowEditSearchQuery());
            }
        }

        private bool GetIsInPrivateFolder()
        {
            // A pending new parent's location takes precedence; for example, moving a common
            // filter into the private folder makes the personal-filter command the one checked.
            return NewParent?.IsInPrivateFolder ?? IsInPrivateFolder;
        }

        private bool GetAllowEditFilter()
        {
            AccessCommand accessCommand = GetIsInPrivateFolder() ? AccessType.System.EditPersonalFilters : AccessType.System.EditCommonFilters;

            return SelroLia.DOCs.Model.AccessRights.IsCommandAllowed(Reference.Connection, accessCommand);
        }

        private bool GetAllowEditSearchQuery()
        {
            AccessCommand accessCommand = GetIsInPrivateFolder() ? AccessType.System.EditPersonalSearchConditions : AccessType.System.EditCommonSearchConditions;

            return SelroLia.DOCs.Model.AccessRights.IsCommandAllowed(Reference.Connection, accessCommand);
        }

        /// <summary>
        /// Uses two passes: first the filters, filter groups and queries directly at this level,
        /// then recursion into subfolders, so a denial at a shallower level is raised before any
        /// deeper one. The rights computed for the folder being validated are reused for every
        /// descendant.
        /// </summary>
        private void ValidateFolderObjectsOnSetParent(IEnumerable<SearchQueryReferenceObject> objects, bool allowEditFilters, bool allowEditSearchTerms)
        {
            foreach (SearchQueryReferenceObject searchQueryReferenceObject in objects)
            {
                if (searchQueryReferenceObject.Class.IsFilter)
                {
                    ValidateFilterAccess(searchQueryReferenceObject, allowEditFilters);
                }
                else if (searchQueryReferenceObject.Class.IsFiltersGroup)
                {
                    ValidateFiltersGroupAccess(searchQueryReferenceObject, allowEditFilters);
                }
                else if (searchQueryReferenceObject.Class.IsQuery)
                {
                    ValidateSearchQueryAccess(searchQueryReferenceObject, allowEditSearchTerms);
                }
            }

            foreach (SearchQueryReferenceObject searchQueryReferenceObject in objects)
            {                
                if (searchQueryReferenceObject.Class.IsFolder)
                {
                    ValidateFolderObjectsOnSetParent(searchQueryReferenceObject.Children.OfType<SearchQueryReferenceObject>(), allowEditFilters, allowEditSearchTerms);
                }
            }
        }

        /// <summary>
        /// Returns silently for objects that are not filters or when editing is allowed. This class
        /// re-check is repeated in the two methods below for their own kinds.
        /// </summary>
        private void ValidateFilterAccess(SearchQueryReferenceObject ro, bool allowEditFilters)
        {
            if (!ro.Class.IsFilter || allowEditFilters)
                return;

            ThrowAccessDeniedException();
        }

        private void ValidateFiltersGroupAccess(SearchQueryReferenceObject ro, bool allowEditFilters)
        {
            if (!ro.Class.IsFiltersGroup || allowEditFilters)
                return;

            ThrowAccessDeniedException();
        }

        private void ValidateSearchQueryAccess(SearchQueryReferenceObject ro, bool allowEditSearchTerms)
        {
            if (!ro.Class.IsQuery || allowEditSearchTerms)
                return;

            ThrowAccessDeniedException();
        }

        /// <summary>
        /// The message depends on the location of the object doing the validation, not the
        /// descendant that failed, which matches how the rights were chosen.
        /// </summary>
        private void ThrowAccessDeniedException()
        {
            if (GetIsInPrivateFolder())
            {
                throw new AccessDeniedException(Strings.Messages.NoRightsToEditPersonalFilter, Common.FaultType.User);
            }
            else
            {
                throw new AccessDeniedException(Strings.Messages.NoRightsToEditCommonFilter, Common.FaultType.User);
            }
        }

        /// <summary>
        /// The caption is used as the object's text representation.
        /// </summary>
        protected override String ToStringBase()
        {
            return Caption.Value;
        }

        internal static class Fields
        {
            public static readonly System.Guid Caption = new System.Guid("f714299e-2438-4915-bc9a-5fa6d46c6358");
        }
    }
}
