using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.FileServerClient;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Entities.Internal;
using SelroLia.DOCs.Model.Entities.Path;
using SelroLia.DOCs.Model.Internal.Connection;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Credentials;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.FileServers;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Stages;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources;
using ClassObject = SelroLia.DOCs.Model.Classes.ClassObject;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;
using ParameterInfo = SelroLia.DOCs.Model.Structure.ParameterInfo;
namespace SelroLia.DOCs.Model.Entities
{
    using Strings = SelroLia.DOCs.Resources.Strings;

    /// <summary>
    /// Represents an object in the system.
    /// </summary>
	public sealed class Entity : BaseEntity
	{
        private ClassObject _class;

		/// <summary>
        /// Constructs an <see cref="Entity" /> object.
		/// </summary>
		internal Entity(EntityMapping table, int row)
			: base(table, row)
		{

		}

        #region BaseEntity + DomainObject

        public override sealed ParameterGroup ReferenceGroup => _table.ParameterGroup;

        /// <summary>
        /// The class supplies the parameter structure for this object.
        /// </summary>
        protected sealed override ParameterGroupManager Structure => Class;

        public override string ToString()
        {
            // When the default visible parameter cannot be read, the text falls back to the group
            // name and Id. For example, group "Parts" with Id 42 gives "Parts [42]".
            if (!TryGetParameter(ReferenceGroup.DefaultVisibleParameter, out object value))
                value = null;

            return value?.ToString() ?? $"{ParameterGroup.Name} [{Id}]";
        }

        #endregion

        #region Системные поля

        /// <summary>
        /// Gets the revision number of the object.
        /// </summary>
        public int Version
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => GetTable().GetVersion(_row);
        }

        /// <summary>
        /// Gets the object class identifier.
        /// </summary>
        public int ClassId
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => GetTable().GetClass(_row);
        }

        /// <summary>
        /// Gets the class for an object.
        /// </summary>
        public ClassObject Class
        {
            // The class is resolved once and cached. A null result is not cached, so it is looked
            // up again on each call.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => _class ?? (_class = GetTable().FindClass(_row));
        }

        /// <summary>
        /// Gets the identifier of the user who created the object.
        /// </summary>
        /// <seealso cref="SelroLia.DOCs.Model.Entities.Entity.Author" />
        public int AuthorId => this.Get<int>(SystemParameterType.Author);
        
        /// <summary>
        /// Gets the user who created the object.
        /// </summary>
        /// <seealso cref="SelroLia.DOCs.Model.Entities.Entity.AuthorId" />
        /// <seealso cref="SelroLia.DOCs.Model.Entities.Entity.CreationDate" />
        public User Author => this.FindUser<User>(AuthorId);

        /// <summary>
        /// Gets the identifier of the user or user group that owns the object.
        /// </summary>
        /// <seealso cref="SelroLia.DOCs.Model.Entities.Entity.Owner" />
        public int OwnerId => this.Get<int>(SystemParameterType.Owner);

        /// <summary>
        /// Gets the user or user group that owns the object.
        /// </summary>
        /// <seealso cref="SelroLia.DOCs.Model.Entities.Entity.OwnerId" />
        public UserReferenceObject Owner => this.FindUser<UserReferenceObject>(OwnerId);

        /// <summary>
        /// Gets the identifier of the user to whom the user is acting on behalf of.
        /// </summary>
        public int OnBehalfOfId => this.Get<int>(SystemParameterType.OnBehalfOf);

        /// <summary>
        /// Gets the user to whom the user is acting on behalf of.
        /// </summary>
        public UserReferenceObject OnBehalfOf => this.FindUser<UserReferenceObject>(OnBehalfOfId);

        /// <summary>
        /// Gets the identifier of the stored credentials to access the external information source.
        /// </summary>
        public int CredentialId => this.Get<int>(SystemParameterType.CredentialId);

        /// <summary>
        /// Gets the stored credentials to access the external information source.
        /// </summary>
        public CredentialsReferenceObject Credential => FindCredential(CredentialId);

        /// <summary>
        /// Gets the creation date of the object.
        /// </summary>
        /// <seealso cref="SelroLia.DOCs.Model.Entities.Entity.Author" />
        public DateTime CreationDate => this.Get<DateTime>(SystemParameterType.CreationDate);

        /// <summary>
        /// Gets the stage edit date of the object
        /// </summary>
        public DateTime StageEditDate => this.Get<DateTime>(SystemParameterType.StageEditDate);

		/// <summary>
		/// Gets the identifier of the user who edited the object last time.
		/// </summary>
		/// <seealso cref="SelroLia.DOCs.Model.Entities.Entity.Editor" />
        /// <seealso cref="SelroLia.DOCs.Model.Entities.Entity.Author" />
        /// <seealso cref="SelroLia.DOCs.Model.Entities.Entity.CreationDate" />
        public int EditorId => this.Get<int>(SystemParameterType.Editor);

        /// <summary>
		/// Gets the user modified the object last time.
		/// </summary>
		/// <seealso cref="SelroLia.DOCs.Model.Entities.Entity.EditorId" />
		/// <seealso cref="SelroLia.DOCs.Model.Entities.Entity.EditDate" />
        public User Editor => this.FindUser<User>(EditorId);

        /// <summary>
        /// Gets the last edit date of the object.
        /// </summary>
        /// <seealso cref="SelroLia.DOCs.Model.Entities.Entity.Editor" />
        public DateTime EditDate => this.Get<DateTime>(SystemParameterType.EditDate);

        /// <summary>
        /// Gets the value indicating whether the object is deleted.
        /// </summary>
        public bool Deleted => this.Get<bool>(SystemParameterType.Deleted);

		/// <summary>
		/// Gets the identifier of a workspace where the object is checked out.
		/// </summary>
		/// <seealso cref="SelroLia.DOCs.Model.Entities.Entity.ClientView" />
		public int ClientViewId => this.Get<int>(SystemParameterType.ClientView);

        /// <summary>
        /// Gets the workspace where the object is checked out.
        /// </summary>
        /// <seealso cref="SelroLia.DOCs.Model.Entities.Entity.ClientViewId" />
        public ClientView ClientView
        {
            get
            {
                int clientViewId = ClientViewId;
                // A workspace Id of zero or below means the object is not in any workspace, and no
                // lookup is made.
                if (clientViewId <= 0)
                    return null;

                return ParameterGroup.Connection.Data.GetClientView(clientViewId);
            }
        }

        /// <summary>
        /// Gets the position of the object in the parent collection.
        /// </summary>
        public int? Order
        {
            get
            {
                // Null means the group has no ordering, which is different from a position of 0.
                if (!ParameterGroup.SupportsOrder)
                    return null;

                return this.Get<int>(SystemParameterType.Order);
            }
        }

		/// <summary>
		/// Gets the scheme stage the object stays at.
		/// </summary>
		public SchemeStage Stage
		{
			get
			{
				int stageId = this.Get<int>(SystemParameterType.Stage);
				// A stage Id of zero or below means no stage.
				if (stageId <= 0)
					return null;

                Scheme scheme = Class.Scheme;
				// A class without a scheme cannot resolve a stage.
				if (scheme == null)
					return null;

                // A stage Id that is missing from the scheme also gives null.
                return scheme.Stages.FirstOrDefault(s => s.Id == stageId);
			}
		}

        /// <summary>
        /// Marked as an error, so any use fails to compile.
        /// </summary>
        [Obsolete("Not supported", true)]
		public bool IsLinkedToNomenclature => false;

        [Obsolete("Not supported", true)]
		public int LinkedObjectId => 0;

        /// <summary>
		/// Gets the object version GUID
		/// </summary>
		public Guid LogicalObjectGuid => this.Get<Guid>(SystemParameterType.LogicalObjectGuid);

		/// <summary>
		/// Gets the object revision name
		/// </summary>
		public string RevisionName => this.Get<string>(SystemParameterType.RevisionName);

        /// <summary>
        /// Gets the name of the last actual revision used as a base for the current one.
        /// </summary>
        public string LastRevisionName => this.Get<string>(SystemParameterType.LastRevisionName);

        /// <summary>
        /// Gets the name of the source revision for this one.
        /// </summary>
        public string SourceRevisionName => this.Get<string>(SystemParameterType.SourceRevisionName);

		/// <summary>
		/// Gets the value indicating whether the revision of the object is actual.
		/// </summary>
		public bool IsActualRevision => this.Get<bool>(SystemParameterType.IsActualRevision);

        /// <summary>
        /// Gets the object start date in design context.
        /// </summary>
        public DateTime? StartDate => this.Get<DateTime?>(SystemParameterType.StartDate);

        /// <summary>
        /// Gets the object end date in design context.
        /// </summary>
        public DateTime? EndDate => this.Get<DateTime?>(SystemParameterType.EndDate);

        /// <summary>
        /// Gets the object design context identifier.
        /// </summary>
        public int DesignContextId => this.Get<int>(SystemParameterType.DesignContextId);

        /// <summary>
        /// Returns the original object Id.
        /// </summary>
        public int OriginalId => this.Get<int>(SystemParameterType.OriginalId);

        /// <summary>
        /// Gets the value indicating whether the object was deleted in design context.
        /// </summary>
        public bool DeletedInDesignContext => this.Get<bool>(SystemParameterType.DeletedInDesignContext);

        /// <summary>
        /// Returns the result of object comparison to the original one.
        /// </summary>
        public ConflictWithOriginal ConflictWithOriginal => (ConflictWithOriginal)this.Get<int>(SystemParameterType.ConflictWithOriginal);

        /// <summary>
        /// Returns master server Id.
        /// </summary>
        public int MasterServerId => this.Get<int>(SystemParameterType.MasterServer);

        /// <summary>
        /// Returns master server.
        /// </summary>
        public ReferenceObject MasterServer => FindMasterDataServer(MasterServerId);

		/// <summary>
		/// Gets the parent object ID.
		/// </summary>
        /// <seealso cref="SelroLia.DOCs.Model.Entities.Entity.Parent" />
		internal int ParentId => _table.GetParameter<int>(ParameterId.Parent, _row);

        /// <summary>
        /// Gets the master object ID.
        /// </summary>
        /// <seealso cref="SelroLia.DOCs.Model.Entities.Entity.Master" />
        internal int MasterId => _table.GetParameter<int>(ParameterId.Master, _row);

        /// <summary>
        /// Gets the master object.
        /// </summary>
        /// <seealso cref="SelroLia.DOCs.Model.Entities.Entity.Parent" />
        /// <seealso cref="SelroLia.DOCs.Model.Entities.Entity.MasterEntity" />
        /// <seealso cref="SelroLia.DOCs.Model.Entities.Entity.MasterHierarchyEntity" />
        public BaseEntity Master => GetSpecialLinkBaseEntityCore(LinkEntityKeys.Master);

		/// <summary>
		/// Gets the master object represented as an entity.
		/// </summary>
		/// <seealso cref="SelroLia.DOCs.Model.Entities.Entity.Parent" />
		/// <seealso cref="SelroLia.DOCs.Model.Entities.Entity.Master" />
		/// <seealso cref="SelroLia.DOCs.Model.Entities.Entity.MasterHierarchyEntity" />
		public Entity MasterEntity => Master as Entity;

		/// <summary>
		/// Gets the master object represented as hierarchy entity.
		/// </summary>
	    /// <seealso cref="SelroLia.DOCs.Model.Entities.Entity.Parent" />
	    /// <seealso cref="SelroLia.DOCs.Model.Entities.Entity.Master" />
	    /// <seealso cref="SelroLia.DOCs.Model.Entities.Entity.MasterEntity" />
		public HierarchyEntity MasterHierarchyEntity => Master as HierarchyEntity;

		/// <summary>
		/// Gets the value indicating whether the current detail object is a master object for some other objects 
		/// and thereby obtaining the properties of the master.
		/// </summary> 
        public bool IsMaster => ParameterGroup.IsReference;

		/// <summary>
		/// Gets the parent objects collection.
		/// </summary>
		/// <seealso cref="SelroLia.DOCs.Model.Entities.Entity.Parent" />
		public EntityCollection Parents
		{
            get => GetParents();
			// Setting the collection replaces the cached parent link that the getters reuse.
			internal set => SetLink(LinkEntityKeys.Parents, value);
		}

		/// <summary>
		/// Gets the parent object, that corresponds to the selected object in a tree-like data structure.
		/// </summary>
		/// <seealso cref="SelroLia.DOCs.Model.Entities.Entity.Parents" />
		public Entity Parent
		{
			get
			{
                // Groups without a hierarchy have no parent.
                switch (_table.HierarchyType)
				{
                    case ReferenceHierarchyType.Simple:
						return GetSimpleParent();

					case ReferenceHierarchyType.Complex:
						return GetComplexParent();

					default:
						return null;
				}
			}
		}

		/// <summary>
		/// Gets the child objects collection.
		/// </summary>
		/// <seealso cref="SelroLia.DOCs.Model.Entities.Entity.Parent" />
		public EntityCollection Children
		{
			get => GetChildren();
			internal set => SetLink(LinkEntityKeys.Children, value);
		}

		/// <summary>
		/// Gets the value indicating whether the child objects exist.
		/// </summary>
		/// <seealso cref="SelroLia.DOCs.Model.Entities.Entity.Children" />
		public bool HasChildren
		{
			get
			{
				// Objects without a hierarchy never have children, and no load is attempted.
				if (_table.HierarchyType == ReferenceHierarchyType.None)
					return false;

				// The value cached in the table row is used first. Only a miss falls back to the
				// loading path.
				if (!GetTable().TryGetHasChildren(_row, out bool value))
					return LoadHasChildren();

				return value;
			}
		}

        /// <summary>
        /// Gets the value indicating whether an object is checked out.
        /// </summary>
        public sealed override bool IsCheckedOut => ClientViewId != 0;

        /// <summary>
        /// Gets the value indicating whether an object is checked out in the current workspace.
        /// </summary>
        public sealed override bool IsCheckedOutByCurrentUser
        {
            get
            {
                int clientViewId = ClientViewId;
                // The zero test keeps an object that is not checked out from matching when the
                // connection's own workspace Id is also 0.
                return clientViewId != 0 && clientViewId == ParameterGroup.Connection.ClientView.Id;
            }
        }

        /// <summary>
        /// Gets the current object lock state.
        /// </summary>
        public sealed override ReferenceObjectLockState LockState
        {
            get
            {
                // The checks are ordered from broadest to narrowest. Each later check assumes the
                // earlier ones passed, so reordering them changes the reported state.
                if (!IsCheckedOut)
                    return ReferenceObjectLockState.None;

                if (!IsCheckedOutByCurrentUser)
                    return ReferenceObjectLockState.LockedByOtherUser;

                // Groups without desktop support stop at a plain lock. Only desktop groups tell a
                // new file apart from a checked-out revision.
                if (!ParameterGroup.SupportsDesktop)
                    return ReferenceObjectLockState.LockedByCurrentUser;

                // A revision number below 2, such as 1, is reported as a new file. Version 2 and
                // above count as a checkout of an existing revision.
                if (Version < 2)
                    return ReferenceObjectLockState.CheckedOutForAdd;
                else
                    return ReferenceObjectLockState.CheckedOutForEdit;
            }
        }

        #endregion

        #region

        /// <summary>
        /// Gets the calculated value by the path in the current object.
        /// </summary>
        /// <param name="path">The path to compute.</param>
        /// <param name="settings">The path compute settings.</param>
        /// <param name="throwOnError">Cause exceptions on error instead of returning <see cref="ObjectValue.Null"/>.</param>
        /// <returns>Calculated value or <see cref="ObjectValue.Null"/> on error.</returns>
        public sealed override ObjectValue GetObjectValue(ReferencePath path, PathCalculationSettings settings, bool throwOnError = false)
        {
            // Forwards with no selected hierarchy entity.
            return GetObjectValue(path, settings, null, throwOnError);
        }

        /// <summary>
        /// Gets the calculated value by the path in the current object.
        /// </summary>
        /// <param name="path">The path to compute.</param>
        /// <param name="hierarchyEntity">The selected hierarchy entity. If <see langword="null"/>, then the current path will be used as is.</param>
        /// <param name="throwOnError">Cause exceptions on error instead of returning <see cref="ObjectValue.Null"/>.</param>
        /// <returns>Calculated value or <see cref="ObjectValue.Null"/> on error.</returns>
        public ObjectValue GetObjectValue(ReferencePath path, HierarchyEntity hierarchyEntity, bool throwOnError = false)
        {
            // Forwards with no calculation settings.
            return GetObjectValue(path, null, hierarchyEntity, throwOnError);
        }

        /// <summary>
        /// Gets the calculated value by the path in the current object.
        /// </summary>
        /// <param name="path">The path to compute.</param>
        /// <param name="settings">The path compute settings.</param>
        /// <param name="hierarchyEntity">The selected hierarchy entity. If <see langword="null"/>, then the current path will be used as is.</param>
        /// <param name="throwOnError">Cause exceptions on error instead of returning <see cref="ObjectValue.Null"/>.</param>
        /// <returns>Calculated value or <see cref="ObjectValue.Null"/> on error.</returns>
        public ObjectValue GetObjectValue(ReferencePath path, PathCalculationSettings settings, HierarchyEntity hierarchyEntity, bool throwOnError = false)
        {
            // A null path gives ObjectValue.Null unless throwOnError is set.
            if (path == null)
            {
                if (!throwOnError)
                    return ObjectValue.Null;

                throw new ArgumentNullException(nameof(path));
            }

            // The path must start at this object's parameter group and have at least one step.
            // Otherwise the result is ObjectValue.Null, or an exception when throwOnError is set.
            if (path.MasterGroup.Id != ParameterGroup.Id || path.Count == 0)
            {
                if (!throwOnError)
                    return ObjectValue.Null;

				throw new ArgumentException(nameof (path));
            }

            // Evaluation starts at the first step, index 0, with this object as the source.
            return PathValueCalculation.Get(path[0], 0, settings, this, hierarchyEntity);
        }

        /// <summary>
        /// Gets the calculated value by the path in the current object.
        /// </summary>
        /// <param name="path">The path to compute.</param>
        /// <param name="hierarchyEntity">The selected hierarchy entity. If <see langword="null"/>, then the current path will be used as is.</param>
        /// <param name="throwOnError">Cause exceptions on error instead of returning <see cref="ObjectValue.Null"/>.</param>
        /// <returns>Calculated value or <see cref="ObjectValue.Null"/> on error.</returns>
        public ObjectValue GetObjectValue(string path, HierarchyEntity hierarchyEntity, bool throwOnError = false)
        {
            // The text is parsed against this object's group. throwOnError is passed on to the
            // parse, and a failed parse returns ObjectValue.Null.
            if (!ReferencePath.Parse(path, ParameterGroup.Connection, ParameterGroup, out ReferencePath referencePath, throwOnError))
                return ObjectValue.Null;

            return GetObjectValue(referencePath, hierarchyEntity, throwOnError);
        }

        /// <summary>
        /// Obsolete method.
        /// </summary>
        [Obsolete("NotSupported", true)]
        public Entity GetLinkedEntity() => null;

        public bool TryGetStartProductEntity(out Entity productEntity)
        {
            return TryGetSpecialLinkEntityCore(LinkEntityKeys.StartProduct, out productEntity);
        }

        public bool TryGetEndProductEntity(out Entity productEntity)
        {
            return TryGetSpecialLinkEntityCore(LinkEntityKeys.EndProduct, out productEntity);
        }

        /// <summary>
        /// Returns the full file path on the local machine.
        /// </summary>
        /// <returns>File path on local machine.</returns>
        public string GetFileLocalPath()
        {
            string name = this.GetParameter<string>(FileReferenceObject.FieldKeys.Name);
            string path = this.GetParameter<string>(FileReferenceObject.FieldKeys.Path);
            var fileServerId = this.GetParameter<int>(FileReferenceObject.FieldKeys.FileServerId);
            // A file server Id of 0 or an empty name means there is no file to locate, so the
            // result is null.
            if (fileServerId == 0 || name.Length == 0)
                return null;

            FileServerObject fileServer = ParameterGroup.Connection.References.FileServers.Find(fileServerId);
            // The connection is chosen from both the file server and the file path.
            FileServerConnection connection = _table.EntitySet.GetFileServer(fileServer, path);

            // Whether the current user holds the checkout is passed on when the local path is
            // built.
            return connection.GetFilePath(path, IsCheckedOutByCurrentUser);
        }

        public async ValueTask<string> GetFileLocalPathAsync(CancellationToken token = default)
        {
            string name = this.GetParameter<string>(FileReferenceObject.FieldKeys.Name);
            string path = this.GetParameter<string>(FileReferenceObject.FieldKeys.Path);
            var fileServerId = this.GetParameter<int>(FileReferenceObject.FieldKeys.FileServerId);
            if (fileServerId == 0 || name.Length == 0)
                return null;

            FileServerObject fileServer = await ParameterGroup.Connection.References.FileServers.FindAsync(fileServerId, token).ConfigureAwait(false);
            FileServerConnection connection = await _table.EntitySet.GetFileServerAsync(fileServer, path, token).ConfigureAwait(false);

            return connection.GetFilePath(path, IsCheckedOutByCurrentUser);
        }

        /// <summary>
        /// Returns the full path of the file head revision on the local machine to be locked if necessary.
        /// </summary>
        /// <param name="checkIsActual">The head revision will be locked if it is not already locked and the object is checked out to the current folder.</param>
        /// <returns>File path on local machine.</returns>
        public string GetFileHeadRevision(bool checkIsActual = false)
        {
            // Objects that are not files have no file, so the result is null.
            if (!TryGetServerFileVersion(out int serverFileVersion))
                return null;

            // A server file version of 0 can only come from the stored value or from Version. Such
            // a file is served from the local path, with no file server involved.
            if (serverFileVersion == 0)
                return GetFileLocalPath();

            (string _, string path) = GetFileNameAndPath();

            var fileServerId = this.GetParameter<int>(FileReferenceObject.FieldKeys.FileServerId);
            FileServerObject fileServer = ParameterGroup.Connection.References.FileServers.Find(fileServerId);
            FileServerConnection connection = _table.EntitySet.GetFileServer(fileServer, path);
            // The storage name is read from the file server's Storage parameter. That parameter
            // must be a Parameter<string>, or the cast throws.
            string storage = ((Parameters.Parameter<string>)fileServer.Storage).Value;
            // When checkIsActual is set and the working copy already matches serverFileVersion,
            // the working path is returned and no head revision is fetched.
            if (checkIsActual && connection.IsActual(storage, Id, path, serverFileVersion))
                return connection.GetWorkingPath(path);

            // Otherwise the head revision for that version is obtained and saved locally.
            return connection.GetHeadRevision(storage, Id, path, serverFileVersion, IsActualRevision);
        }

        public async ValueTask<string> GetFileHeadRevisionAsync(bool checkIsActual = false, CancellationToken token = default)
        {
            if (!TryGetServerFileVersion(out int serverFileVersion))
                return null;

            if (serverFileVersion == 0)
            {
                return await GetFileLocalPathAsync(token).ConfigureAwait(false);
            }

            (_, string path) = GetFileNameAndPath();

            var fileServerId = this.GetParameter<int>(FileReferenceObject.FieldKeys.FileServerId);
            // The file server collection is obtained asynchronously before the server is looked up
            // in it.
            FileServerObject fileServer = await (await ParameterGroup.Connection.References.GetFileServersAsync(token).ConfigureAwait(false)).FindAsync(fileServerId, token).ConfigureAwait(false);
            FileServerConnection connection = await _table.EntitySet.GetFileServerAsync(fileServer, path, token).ConfigureAwait(false);

            string storage = ((Parameters.Parameter<string>)fileServer.Storage).Value;
            if (checkIsActual && await connection.IsActualAsync(storage, Id, path, serverFileVersion, token: token).ConfigureAwait(false))
                return connection.GetWorkingPath(path);

            return await connection.GetHeadRevisionAsync(storage, Id, path, serverFileVersion, IsActualRevision, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets a reference object stream.
        /// </summary>
        /// <returns>A read-only stream.</returns>
        public Stream LoadFileAsStream()
        {
            // Objects that are not files give Stream.Null, an empty stream, rather than null.
            if (!TryGetServerFileVersion(out int serverFileVersion))
                return Stream.Null;

            // Version 0 is read from the working folder. No file server connection is made.
            if (serverFileVersion == 0)
            {
                string workingFolder = ParameterGroup.Connection.WorkingFolder;
                return GetLocalFileStream(workingFolder);
            }

            (string name, string path) = GetFileNameAndPath();
            var fileServerId = this.GetParameter<int>(FileReferenceObject.FieldKeys.FileServerId);
            FileServerObject fileServer = ParameterGroup.Connection.References.FileServers.Find(fileServerId);
            FileServerConnection connection = _table.EntitySet.GetFileServer(fileServer, path);
            // The stream is requested by file name, while the head revision methods pass the path.
            FileLoadParameters fileParameters = new FileLoadParameters(((Parameters.Parameter<string>)fileServer.Storage).Value, Id, name, serverFileVersion);

            return connection.GetFileAsStream(fileParameters);
        }

        public async ValueTask<Stream> LoadFileAsStreamAsync(CancellationToken token = default)
        {
            if (!TryGetServerFileVersion(out int serverFileVersion))
                return Stream.Null;

            if (serverFileVersion == 0)
            {
                // The working folder is obtained asynchronously here. The synchronous method reads
                // the WorkingFolder property.
                string workingFolder = await ParameterGroup.Connection.GetWorkingFolderAsync(token).ConfigureAwait(false);
                return GetLocalFileStream(workingFolder);
            }

            (string name, string path) = GetFileNameAndPath();
            var fileServerId = this.GetParameter<int>(FileReferenceObject.FieldKeys.FileServerId);
            FileServerObject fileServer = await (await ParameterGroup.Connection.References.GetFileServersAsync(token).ConfigureAwait(false)).FindAsync(fileServerId, token).ConfigureAwait(false);
            FileServerConnection connection = await _table.EntitySet.GetFileServerAsync(fileServer, path, token).ConfigureAwait(false);
            FileLoadParameters fileParameters = new FileLoadParameters(((Parameters.Parameter<string>)fileServer.Storage).Value, Id, name, serverFileVersion);

            return await connection.GetFileAsStreamAsync(fileParameters, token).ConfigureAwait(false);
        }

        #endregion

        #region Object model

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override int GetHashCode()
        {
            // The hash uses Id alone. Every revision of one object shares a hash, which is still
            // consistent with Equals because equal entities always have the same Id.
            return Id;
	    }

        public sealed override bool Equals(object obj)
        {
            var entity = obj as Entity;
            // Two entities are equal only when parameter group, Id and Version all match. For
            // example, Id 42 at Version 3 and Id 42 at Version 4 are different entities.
            return entity != null && entity._table.ParameterGroup.Id == _table.ParameterGroup.Id && entity.Id == Id && entity.Version == Version;
        }

        public static bool operator ==(Entity obj1, Entity obj2)
        {
            // The static object.Equals returns true for two nulls and false for one null, and
            // otherwise calls the sealed Equals override.
            return Equals(obj1, obj2);
        }

        public static bool operator !=(Entity obj1, Entity obj2)
        {
            return !Equals(obj1, obj2);
        }

        #endregion

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private EntityMapping GetTable()
        {
            return (EntityMapping)_table;
        }

        protected sealed override DynamicData LoadParameterCore(ParameterInfo parameterInfo)
        {
            EntityMapping table = GetTable();
            // Loads one parameter value from the server for this exact object Id and revision.
            return table.ParameterGroup.Connection.Server.GetObjectParameterValue(table.ParameterGroup.Id, table.GetId(_row), table.GetVersion(_row), EntityParameterManager.GetParameterId(parameterInfo), null);
        }

        /// <summary>
        /// Id-type system fields resolve to their objects, such as ClientView, Author and Class.
        /// Id, Version, DesignContextId and OriginalId stay numbers. Any other type returns false.
        /// </summary>
        protected sealed override bool TryGetSystemValue(SystemParameterType systemType, out object value)
        {
            switch (systemType)
            {
                case SystemParameterType.ObjectId:
                    value = Id;
                    return true;

                case SystemParameterType.Version:
                    value = Version;
                    return true;

                case SystemParameterType.ClientView:
                    value = ClientView;
                    return true;

                case SystemParameterType.Author:
                    value = Author;
                    return true;

                case SystemParameterType.Editor:
                    value = Editor;
                    return true;

                case SystemParameterType.Class:
                    value = Class;
                    return true;

                case SystemParameterType.Parent:
                    value = Parent;
                    return true;

                case SystemParameterType.Stage:
                    value = Stage;
                    return true;

                case SystemParameterType.Owner:
                    value = Owner;
                    return true;

                case SystemParameterType.OnBehalfOf:
                    value = OnBehalfOf;
                    return true;

                case SystemParameterType.CredentialId:
                    value = Credential;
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

                case SystemParameterType.StageEditDate:
                    value = StageEditDate;
                    return true;

                case SystemParameterType.MasterServer:
                    value = MasterServer;
                    return true;

                default:
                    value = null;
                    return false;
            }
        }

        private Entity GetSimpleParent()
        {
            // A collection that is already set decides the result. A simple collection gives its
            // parent, and any other kind gives null without loading anything.
            EntityCollection collection = GetEntityCollection(LinkEntityKeys.Parents);
            if (collection is SimpleParentsEntityCollection simpleCollection)
                return simpleCollection.Get();
            else if (collection != null)
                return null;

            // A parent Id of 0 means there is no parent.
            int parentId = this.Get<int>(SystemFields.ParentId);
            if (parentId == 0)
                return null;

            EntitySet entitySet = GetTable().EntitySet;
            // An entity already loaded in the same set is returned as is and is not stored in
            // Parents.
            Entity parent = entitySet.FindLoadedEntity(parentId);
            if (parent != null)
                return parent;

            EntityLoadSettings masterLoadSettings = entitySet.LoadSettings;
            // The filter selects exactly the parent's Id and is disposed after the load.
            using (Filter filter = new Filter(masterLoadSettings.MasterGroup))
            {
                filter.Terms.AddTerm(masterLoadSettings.MasterGroup[SystemParameterType.ObjectId], ComparisonOperator.Equal, parentId);
                SelroLia.DOCs.Data.EntityLoadSettings entityLoadSettings = FillLoadSettings.CreateLoadSettings(masterLoadSettings, filter, null, null, false, false, null, 0, 1);
                // Hierarchy-table links are left out of this load.
                EntitySet loadedEntitySet = EntityLoader.Find(masterLoadSettings, entityLoadSettings, entitySet.ConfigurationSettings, null, GetLinksWithoutHierarchy(masterLoadSettings));
                loadedEntitySet.Init(true, null, null, null);
                parent = loadedEntitySet.GetFirstEntity();
                // The loaded parent is stored in Parents, so the next call is answered by the
                // collection check above.
                Parents = SimpleParentsEntityCollection.Create(parent);
                return parent;
            }
        }

        private Entity GetComplexParent()
        {
            // Reading Parents may load the parent links from the server.
            var references = Parents.Hierarchy;
            if (references.Count > 0)
            {
                // The primary hierarchy link is preferred. Without one, the first link is used.
                HierarchyEntity reference =
                    references.FirstOrDefault(l => l.IsPrimary) ??
                    references[0];

                return reference.Parent;
            }

            return null;
        }

        internal EntityCollection GetParents(EntitySetCache cache = null)
        {
            switch (_table.HierarchyType)
            {
                case ReferenceHierarchyType.Simple:
                    // Each call wraps the simple parent in a new collection.
                    return SimpleParentsEntityCollection.Create(GetSimpleParent());

                case ReferenceHierarchyType.Complex:
                    return GetComplexParents(cache);

                default:
                    return null;
            }
        }

        private EntityCollection GetComplexParents(EntitySetCache cache = null)
        {
            EntityCollection parentCollection = GetEntityCollection(LinkEntityKeys.Parents);
            if (parentCollection != null)
                return parentCollection;

            EntitySet entitySet = GetTable().EntitySet;

            // Another loaded copy of the same object that already holds parents can lend its
            // collection. The predicate excludes this instance. The borrowed collection is not
            // stored here, so later calls repeat the lookup.
            if (cache != null && cache.TryFind(entitySet, Id, out Entity cachedEntity, entity => !ReferenceEquals(this, entity) && entity.HasEntityCollection(LinkEntityKeys.Parents)))
                return cachedEntity.GetEntityCollection(LinkEntityKeys.Parents);

            EntityLoadSettings settings = entitySet.LoadSettings;
            SelroLia.DOCs.Data.EntityLoadSettings entityLoadSettings = FillLoadSettings.CreateLoadSettings(settings, null, null, null, false);
            // Only this object is loaded.
            entityLoadSettings.ObjectIds = new[] { Id };
            entityLoadSettings.InheritanceLevel = -1;
            EntitySet loadedEntitySet = EntityLoader.Find(settings, entityLoadSettings, entitySet.ConfigurationSettings, null, GetLinksWithoutHierarchy(settings));
            loadedEntitySet.Init(true, null, cache, null);
            // Storing the result in Parents lets later calls return early at the first check.
            Parents = parentCollection = ComplexParentsEntityCollection.Create(loadedEntitySet.GetLoadedHierarchyEntities().TakeReadOnlyList());
            return parentCollection;
        }

        internal EntityCollection GetChildren(EntitySetCache cache = null)
        {
            // Objects without a hierarchy get an empty collection, not null. GetParents returns
            // null in the same case.
            if (_table.HierarchyType == ReferenceHierarchyType.None)
                return EntityCollection.Empty;

            EntityCollection childCollection = GetEntityCollection(LinkEntityKeys.Children);
            if (childCollection != null)
                return childCollection;

            EntitySet entitySet = GetTable().EntitySet;

            // Children are borrowed from another cached copy in the same way as parents, and are
            // likewise not stored on this entity.
            if (cache != null && cache.TryFind(entitySet, Id, out Entity cachedEntity, entity => !ReferenceEquals(this, entity) && entity.HasEntityCollection(LinkEntityKeys.Children)))
                return cachedEntity.GetEntityCollection(LinkEntityKeys.Children);

            EntityLoadSettings settings = entitySet.LoadSettings;
            SelroLia.DOCs.Data.EntityLoadSettings entityLoadSettings = FillLoadSettings.CreateLoadSettings(settings, null, null, null, false);
            entityLoadSettings.ObjectIds = new[] { Id };
            entityLoadSettings.InheritanceLevel = 1;
            EntitySet loadedEntitySet = EntityLoader.Find(settings, entityLoadSettings, entitySet.ConfigurationSettings, null, GetLinksWithoutHierarchy(settings));
            loadedEntitySet.Init(true, null, cache, null);

            // A simple hierarchy yields the child entities themselves. A complex hierarchy yields
            // the hierarchy link entities.
            EntityCollection value = _table.HierarchyType == ReferenceHierarchyType.Simple
                ? SimpleChildrenEntityCollection.Create(loadedEntitySet.GetEntitiesCore())
                : ComplexChildrenEntityCollection.Create(loadedEntitySet.GetLoadedHierarchyEntities().TakeReadOnlyList());
            // The collection is stored, so the next call returns it without loading.
            SetLink(LinkEntityKeys.Children, value);
            return value;
        }

        private static IReadOnlyCollection<EntityLinkLoadSettings> GetLinksWithoutHierarchy(EntityLoadSettings loadSettings)
        {
            var links = loadSettings.GetLinks();

            // The original collection, which may be null, is returned unchanged when it has no
            // hierarchy links, so nothing is allocated. Otherwise a filtered copy is returned.
            if (links == null || !links.Any(l => l.LinkGroup.IsHierarchyTable))
                return links;

            List<EntityLinkLoadSettings> result = new List<EntityLinkLoadSettings>(links.Count);
            foreach (var link in links)
            {
                if (!link.LinkGroup.IsHierarchyTable)
                    result.Add(link);
            }

            return result;
        }

        private bool LoadHasChildren()
        {
            // Children that are already loaded answer the question directly by their count.
            EntityCollection children = GetEntityCollection(LinkEntityKeys.Children);

            if (children != null)
                return children.Count > 0;

            // A HasChildren value stored earlier is reused before the server is asked.
            if (this.TryGetParameterCore(LinkEntityKeys.HasChildren, out bool hasChildren))
                return hasChildren;

            ObjectLoadSettings loadSettings = new ObjectLoadSettings
            {
                LoadDeleted = _table.EntitySet.LoadSettings.LoadDeleted ? DeletedLoadSettings.NotLoad : DeletedLoadSettings.Load
            };
            // This server query runs only when neither of the above is available.
            hasChildren = ChildObjectsInfoLoader.LoadHasChildren(ParameterGroup.Connection, Id, ParameterGroup.Id, loadSettings);
            // The result is stored so that the next call is answered at the previous check.
            AppendParameter(LinkEntityKeys.HasChildren, hasChildren);
            return hasChildren;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool TryGetServerFileVersion(out int serverFileVersion)
        {
            // Only classes that are file types with IsFile set have a server file version. Every
            // other class returns false with a version of 0.
            if (Class is FileType fileType && fileType.IsFile)
            {
                // An object checked out by the current user uses the stored server file version.
                // Any other object uses its own revision number. For example, an object at Version
                // 5 that is not checked out yields 5.
                serverFileVersion = IsCheckedOutByCurrentUser ? _table.GetParameter<int>(ParameterId.ServerFileVersion, _row) : Version;
                return true;
            }

            serverFileVersion = 0;
            return false;
        }

        internal Stream GetLocalFileStream(string workingFolder)
        {
            (_, string filePath) = GetFileNameAndPath();
            // Path.Combine returns filePath unchanged when filePath is rooted, so the working
            // folder then has no effect.
            var fileInfo = new FileInfo(System.IO.Path.Combine(workingFolder, filePath));
            if (!fileInfo.Exists)
            {
                // возвращать MemoryStream с default size, чтобы объект нельзя было залочить не скачав файл
                return new MemoryStream();
            }

            // The caller owns the returned file stream and must dispose it.
            Stream stream = fileInfo.OpenRead();

            return stream;
        }

        internal (string FileName, string FilePath) GetFileNameAndPath()
        {
            string name = this.GetParameter<string>(FileReferenceObject.FieldKeys.Name);
            string path = this.GetParameter<string>(FileReferenceObject.FieldKeys.Path);
            // A path equal to the name, ignoring case, is rejected. String.Compare treats two
            // nulls as equal, so a missing name and a missing path also throw here.
            if (string.Compare(path, name, StringComparison.OrdinalIgnoreCase) == 0)
                throw new InvalidOperationException(Strings.Messages.WrongFilePath);

            return (name, path);
        }
	}
}
