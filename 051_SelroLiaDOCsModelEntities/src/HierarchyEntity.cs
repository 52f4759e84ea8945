using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.Model.Entities.Internal;
using SelroLia.DOCs.Model.Entities.Path;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;
using ParameterInfo = SelroLia.DOCs.Model.Structure.ParameterInfo;

namespace SelroLia.DOCs.Model.Entities
{
    /// <summary>
    /// Associations of two objects.
    /// </summary>
    public sealed class HierarchyEntity : BaseEntity
    {
        private readonly Entity _parent;

        internal HierarchyEntity(HierarchyEntityMapping table, int row, Entity parent, Entity child) : base(table, row)
        {
            // The parent may be null when it was not loaded, and Parent then throws. The child is
            // stored as given, without that check.
            _parent = parent;
            Child = child;
        }

        #region Reference annotation
		
        /// <inheritdoc />
        public sealed override ParameterGroup ReferenceGroup => _table.ParameterGroup.MasterGroup;
		
        #endregion

        #region Structure

        /// <inheritdoc />
        protected sealed override ParameterGroupManager Structure => _table.ParameterGroup;

        #endregion

        #region Cast

        /// <inheritdoc />
        public override string ToString()
        {
            // This goes through Parent, so it throws InvalidOperationException when the parent was
            // not loaded.
            return string.Format(Texts.ComplexHierarchyLinkName, Parent, Child);
        }

        #endregion

        #region Core properties

        /// <summary>
        /// Parent entity id.
        /// </summary>
		public int ParentId
        {
            // This is read from the mapping row, so it works even when the Parent entity was not
            // loaded.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetTable().GetParentId(_row); }
        }

		/// <summary>
		/// Child entity id.
		/// </summary>
        public int ChildId
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetTable().GetChildId(_row); }
        }
        

        /// <summary>
        /// Is the link primary?
        /// </summary>
        public bool IsPrimary => this.Get<bool>(SystemParameterType.IsPrimary);

        #endregion

        #region Service properties

        /// <summary>
        /// Identifier of the author who created the link.
        /// </summary>
        public int AuthorId => this.Get<int>(SystemParameterType.Author);

        /// <summary>
        /// Link's author.
        /// </summary>
        public User Author => this.FindUser<User>(AuthorId);

        /// <summary>
        /// Date and time of link creation.
        /// </summary>
        public DateTime CreationDate => this.Get<DateTime>(SystemParameterType.CreationDate);

        /// <summary>
        /// Identifier of the author of the last link change.
        /// </summary>
        public int EditorId => this.Get<int>(SystemParameterType.Editor);

        ///<summary> 
        ///Author of the last link change. 
        ///</summary> 
        public User Editor => this.FindUser<User>(EditorId);

        ///<summary> 
        /// Date and time of the last change to the link. 
        ///</summary> 
        public DateTime EditDate => this.Get<DateTime>(SystemParameterType.EditDate);

        /// <summary>
        /// Start date of the link.
        /// </summary>
        public DateTime? StartDate => this.Get<DateTime?>(SystemParameterType.StartDate);

        /// <summary>
        /// Date of expiry of the link.
        /// </summary>
        public DateTime? EndDate => this.Get<DateTime?>(SystemParameterType.EndDate);

        /// <summary>
        /// Design version ID.
        /// </summary>
        public int DesignContextId => this.Get<int>(SystemParameterType.DesignContextId);

        /// <summary>
        /// Original object id.
        /// </summary>
		public int OriginalId => this.Get<int>(SystemParameterType.OriginalId);

		/// <summary>
		/// Deleted in design version.
		/// </summary>
        public bool DeletedInDesignContext => this.Get<bool>(SystemParameterType.DeletedInDesignContext);

        /// <summary>
        /// Conflict with original version.
        /// </summary>
        public ConflictWithOriginal ConflictWithOriginal => (ConflictWithOriginal)this.Get<int>(SystemParameterType.ConflictWithOriginal);

        #endregion
        #region Key Entities 

        /// <summary> 
        ///Parent entity. 
        ///</summary> 
        ///<exception cref="T:System.InvalidOperationException">Parent not loaded</exception> 
        public Entity Parent => _parent ?? throw new InvalidOperationException("Parent not loaded");

        /// <summary>
        /// Child entity.
        /// </summary>
		public Entity Child { get; }				

        #endregion
        #region CheckedOut

        /// <inheritdoc />
        /// <see cref="Entity.IsCheckedOut" />
        public sealed override bool IsCheckedOut { get { return false; } }

        /// <inheritdoc />
        /// <see cref="Entity.IsCheckedOutByCurrentUser" />
        public sealed override bool IsCheckedOutByCurrentUser { get { return false; } }

        #endregion
        #region Blocking

        /// <inheritdoc />
        public sealed override ReferenceObjectLockState LockState => ReferenceObjectLockState.None;

        #endregion

        #region Operation with ReferencePath

        /// <summary>
        /// Gets the value of the entity using the specified reference path.
        /// </summary>
        /// <param name="path">Reference path for evaluating.</param>
        /// <param name="settings">Path evaluation settings.</param>
        /// <param name="throwOnError">Throw exception on error.</param>
        /// <returns>Object value.</returns>
        /// <exception cref="ArgumentNullException">Path argument is null or undefined.</exception>
        /// <exception cref="ArgumentException">Path argument does not match the type of the object.</exception>
        public sealed override ObjectValue GetObjectValue(ReferencePath path, PathCalculationSettings settings, bool throwOnError = false)
        {
            if (path == null)
            {
                if (throwOnError)
                    throw new ArgumentNullException(nameof(path));

                return ObjectValue.Null;
            }

            ParameterGroup masterGroup = path.MasterGroup;
            // A reference-type master group must match this link's ReferenceGroup, and any other
            // group must match ParameterGroup itself. A path from another group, or an empty path,
            // yields ObjectValue.Null unless throwOnError is set.
            if ((masterGroup.IsReference ? masterGroup.Id != ReferenceGroup.Id : masterGroup.Id != ParameterGroup.Id) ||
                path.Count == 0)
            {
                if (throwOnError)
                    throw new ArgumentException(masterGroup.Name);

                return ObjectValue.Null;
            }

            // Evaluation starts at the first path element with this link as the source object.
            return PathValueCalculation.Get(path[0], 0, settings, null, this);
        }

        #endregion

        #region Obsolete

        /// <summary>
        /// Not supported.
        /// </summary>
        /// <param name="entities">Entity arrays.</param>
        [Obsolete("Not supported", true)]
        public bool TryGetStructureTypesEntities(out IReadOnlyList<Entity> entities)
        {
            // The Obsolete error flag turns any call into a compile error. This throw only runs if
            // it is reached by reflection.
            throw new NotSupportedException();
        }

        #endregion

        #region ==

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override int GetHashCode() => Id;

        /// <inheritdoc />
        public sealed override bool Equals(object obj)
        {
            // Two links are equal only when they share both the parameter group and Id.
            // GetHashCode uses Id alone, so equal links always hash alike, and same-Id links from
            // different groups only collide.
            HierarchyEntity entity = obj as HierarchyEntity;
            return entity != null
                   && entity._table.ParameterGroup.Id == _table.ParameterGroup.Id
                   && entity.Id == Id;
        }

        /// <summary>
        /// Checks that the objects are equal.
        /// </summary>
        /// <param name="obj1">First object.</param>
        /// <param name="obj2">Second object.</param>
        /// <returns>True if the objects are equal.</returns>
        public static bool operator ==(HierarchyEntity obj1, HierarchyEntity obj2)
        {
            // The static object.Equals makes two nulls equal and a single null unequal before the
            // override runs.
            return Equals(obj1, obj2);
        }
        /// <summary>
        /// Checks that the objects are not equal.
        /// </summary>
        /// <param name="obj1">First object.</param>
        /// <param name="obj2">Second object.</param>
        /// <returns>True if the objects are not equal.</returns>
        public static bool operator !=(HierarchyEntity obj1, HierarchyEntity obj2)
        {
            return !Equals(obj1, obj2);
        }

        #endregion

        #region Internal

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private HierarchyEntityMapping GetTable()
        {
            // The cast holds because the only constructor passes a HierarchyEntityMapping to the
            // base.
            return (HierarchyEntityMapping)_table;
        }

        #endregion

        #region Load From Server

        /// <inheritdoc />
        protected sealed override DynamicData LoadParameterCore(ParameterInfo parameterInfo)
        {
            HierarchyEntityMapping table = GetTable();
            // The value is fetched from the server by the master group id and this row's id. Each
            // call is a server round trip.
            return table.ParameterGroup.Connection.Server.GetHierarchyLinkParameterValue(
                    table.ParameterGroup.MasterGroup.Id, table.GetId(_row), EntityParameterManager.GetParameterId(parameterInfo))
                ;
        }

        /// <inheritdoc />
        protected sealed override bool TryGetSystemValue(SystemParameterType systemType, out object value)
        {
            // Author and ModificationAuthor yield User objects here, not the integer ids. System
            // types not listed, such as creation time or the main-link flag, return false with a
            // null value.
            switch (systemType)
            {
                case SystemParameterType.HierarchyLinkId:
                    value = Id;
                    return true;
                case SystemParameterType.Author:
                    value = Author;
                    return true;
                case SystemParameterType.Editor:
                    value = Editor;
                    return true;
                case SystemParameterType.StartDate:
                    value = StartDate;
                    return true;
                case SystemParameterType.EndDate:
                    value = EndDate;
                    return true;
                case SystemParameterType.DesignContextId:
                    value = DesignContextId;
                    return true;
                case SystemParameterType.OriginalId:
                    value = OriginalId;
                    return true;
                case SystemParameterType.DeletedInDesignContext:
                    value = DeletedInDesignContext;
                    return true;
                case SystemParameterType.ConflictWithOriginal:
                    value = ConflictWithOriginal;
                    return true;
                default:
                    value = null;
                    return false;
            }
        }

        #endregion

    }
}
