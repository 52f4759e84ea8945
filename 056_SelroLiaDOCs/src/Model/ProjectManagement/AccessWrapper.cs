/*
 * Holds one project element's access value with its own and parent Guid, plus an IsModified flag.
 * The Guid-based constructor and SetAccess store a known access and clear the flag. The
 * element-based constructor and SetModified set it.
 */
using System;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.ProjectManagement;

namespace SelroLia.DOCs.Model.ProjectManagement
{
    internal class AccessWrapper
    {
        private Types.ProjectAccesses _access;

        public AccessWrapper(Guid id, Guid parentId, Types.ProjectAccesses access)
        {
            Id = id;
            ParentId = parentId;
            Access = access;
            IsModified = false;
        }

        /// <summary>
        /// Takes only the identifiers from the element; Access keeps its default, and IsModified
        /// starts true.
        /// </summary>
        public AccessWrapper(ProjectElement projectElement)
        {
            if (projectElement == null)
                throw new ArgumentNullException(nameof(projectElement));
            Id = projectElement.SystemFields.Guid;
            // An element without a parent gets Guid.Empty as ParentId.
            ParentId = projectElement.Parent != null ? projectElement.Parent.SystemFields.Guid : Guid.Empty;
            IsModified = true;
        }

        public Guid Id { get; private set; }
        public Guid ParentId { get; private set; }
        public bool IsModified { get; private set; }

        public Types.ProjectAccesses Access { get => _access; private set { _access = value; } }

        /// <summary>
        /// Storing an access clears IsModified, even when the wrapper was built from an element.
        /// </summary>
        public void SetAccess(Types.ProjectAccesses access)
        {
            Access = access;
            IsModified = false;
        }

        public void SetModified()
        {
            IsModified = true;
        }

        /// <summary>
        /// Moving to another parent leaves IsModified and Access untouched.
        /// </summary>
        public void SetParent(Guid parentId)
        {
            ParentId = parentId;
        }
    }
}
