namespace SelroLia.DOCs.Model.Access
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Data;
	using SelroLia.DOCs.Model.Licensing;
	using SelroLia.DOCs.Model.Macros;
	using SelroLia.DOCs.Model.References;
	using SelroLia.DOCs.Model.References.Events;
	using SelroLia.DOCs.Model.References.Nomenclature;
	using SelroLia.DOCs.Model.References.Users;
	using SelroLia.DOCs.Model.Structure;
	using SelroLia.DOCs.Model.Stages;
	using SelroLia.DOCs.RPC.Client;
	using DataTransferObjects = SelroLia.DOCs.Data;
	using Strings = SelroLia.DOCs.Resources.Strings.Messages;
	using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;
	using ParameterGroupEvent = SelroLia.DOCs.Model.References.Events.ParameterGroupEvent;

    /// <summary>
    /// Represents a manager of access rights, working with access rights on reference, reference object or stage.
    /// </summary>
	public class AccessManager : IEnumerable<AccessInfo>
	{
		private bool _isInherit;
		private bool _isModified;
        private bool _wasInherit;
		private List<AccessInfo> _ownAccess;
        private List<AccessInfo> _ownAccessCopy;
		private List<AccessInfo> _deletedAccess;
		private IEnumerable<AccessInfo> _inheritAccess;
        private List<AccessInfo> _inheritAccessOriginal;
		private readonly Dictionary<int, int> _keysConverter = new Dictionary<int, int>();
		private int _parentAccessObjectId;
		private ReferenceObject _parentAccessObject;
		private AccessManager _inheritAccessManager;
		private readonly AccessRightsLoadOptions _options;
		private ServerConnection _connection;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessManager"/> class.
        /// </summary>
        /// <param name="connection">The object that represents a connection to the DOCs server.</param>
        /// <param name="reference">The reference object. Null for server access.</param>
        /// <param name="obj">The reference object. Null for reference or server access.</param>
        /// <param name="stage">The stage. Null if access being processed is not stage access.</param>
        /// <param name="commandType">The access command type.</param>
        /// <param name="accessType">The access type.</param>
        /// <param name="options">The access load options.</param>
        private AccessManager(ServerConnection connection, ReferenceInfo reference, ReferenceObject obj, Stage stage, AccessCommandType commandType, AccessTypeID accessType, AccessRightsLoadOptions options = ((AccessRightsLoadOptions)0))
		{
			Connection = connection;
			CommandType = commandType;
			AccessTypeID = accessType;
			Reference = reference;
			Object = obj;
			Stage = stage;
			_options = options;
			_ownAccess = new List<AccessInfo>(12);
            _ownAccessCopy = _ownAccess;
			_inheritAccess = new List<AccessInfo>(12);
			// Duplicates are allowed only for object rights loaded for a concrete object; the same
			// command and type with object id 0 is the catalogue-wide default.
			AllowDuplicates = (commandType == AccessCommandType.Object) && (accessType == AccessTypeID.Object) && ObjectId != 0;
		}

		#endregion

		#region Private methods

		private void Initialize(bool getParentObjectId)
		{
			var inhAccess = (List<AccessInfo>)_inheritAccess;

			var rights = Connection.Server.GetAccess(ReferenceId, ObjectId, StageId, AccessTypeID, false, getParentObjectId, _options) ?? throw new InvalidOperationException(Strings.AccessRightsLoadError);

			_wasInherit = _isInherit = rights.Inherit;
			_parentAccessObjectId = rights.ParentAccessObjectId;

			// Entries whose group id is missing from this dictionary are dropped without error;
			// ToDictionary throws if the server sends two groups with the same id.
			var groups = rights.Groups.Select(g => new AccessGroup(Connection, g)).ToDictionary(g => g.Id);

			var links = Reference?.Description.GetLinks();

			foreach (var accessObject in rights.Objects)
			{
				if (groups.TryGetValue(accessObject.GroupId, out var group))
				{
					UserReferenceObject owner = null;

					if (accessObject.UserId > 0)
					{
						// An entry whose user id is not found among users is skipped, as is one
						// whose link id does not match a link of the reference.
						owner = Connection.References.Users?.Find(accessObject.UserId);

						if (owner is null)
							continue;
					}

					ParameterGroup link = null;

					if (accessObject.LinkId > 0)
					{
						if (links != null)
							link = links.Find(accessObject.LinkId);

						if (link is null)
							continue;
					}

					AccessInfo aa;

					_ownAccess.Add(aa = new AccessInfo(owner, group, link,
					                                   accessObject.CalculateInheritedFrom(),
					                                   accessObject.xAccessObjectID,
					                                   accessObject.xReferenceID,
					                                   accessObject.AccessDirection,
					                                   CommandType,
					                                   accessObject.AccessTypeID,
					                                   accessObject.StartDate,
					                                   accessObject.EndDate,
					                                   accessObject.PrimaryKey)
					               {
						               StageID = StageId,
					               });

                    var inhFrom = accessObject.CalculateInheritedFrom();

					// Entries inherited from a stage or stage transition keep their own stage id;
					// all others take the stage id of this manager.
					if (inhFrom == AccessInheritedFrom.Stage || inhFrom == AccessInheritedFrom.StageTransition)
                    {
						aa.StageID = accessObject.StageId;
	                }

					aa.IsAdded = false;

					// The clone is taken before the temporary-group key reset below, so the
					// inherit list keeps the server group keys.
					inhAccess.Add((AccessInfo)aa.Clone());

					// When rights come from the parent, temporary groups on the own entries get
					// their key reset so that saving them makes new groups instead of reusing the
					// parent's.
					if (IsInherit)
						if (aa.Access.IsTemporary)
							aa.ResetAccessGroupKey();
				}
			}

			// This snapshot is kept so that SetInherit can restore or copy the loaded inherited
			// rights after the live list has been changed.
			_inheritAccessOriginal = CloneHelper.Clone(inhAccess, false) as List<AccessInfo>;

			ParseOwnAccesses(IsInherit, IsInherit);
		}

		private async Task InitializeAsync(bool getParentObjectId, CancellationToken token)
		{
			var inhAccess = (List<AccessInfo>)_inheritAccess;

			var rights = await Connection.Server.GetAccessAsync(ReferenceId, ObjectId, StageId, AccessTypeID, false, getParentObjectId, _options, token).ConfigureAwait(false) ?? throw new InvalidOperationException(Strings.AccessRightsLoadError);

			_wasInherit = _isInherit = rights.Inherit;
			_parentAccessObjectId = rights.ParentAccessObjectId;

			var groups = rights.Groups.Select(g => new AccessGroup(Connection, g)).ToDictionary(g => g.Id);

			var description = Reference is null ? null : await Reference.GetDescriptionAsync(token).ConfigureAwait(false);

			var links = description?.GetLinks();

			foreach (var accessObject in rights.Objects)
			{
				if (groups.TryGetValue(accessObject.GroupId, out var group))
				{
					UserReferenceObject owner = null;

					if (accessObject.UserId > 0)
					{
						var users = Connection.References.Users;

						if (users != null)
							owner = await users.FindAsync(accessObject.UserId, token).ConfigureAwait(false);

						if (owner is null)
							continue;
					}

					ParameterGroup link = null;

					if (accessObject.LinkId > 0)
					{
						if (links != null)
							link = links.Find(accessObject.LinkId);

						if (link is null)
							continue;
					}

					AccessInfo aa;

					_ownAccess.Add(aa = new AccessInfo(owner, group, link,
					                                   accessObject.CalculateInheritedFrom(),
					                                   accessObject.xAccessObjectID,
					                                   accessObject.xReferenceID,
					                                   accessObject.AccessDirection,
					                                   CommandType,
					                                   accessObject.AccessTypeID,
					                                   accessObject.StartDate,
					                                   accessObject.EndDate,
					                                   accessObject.PrimaryKey)
					               {
						               StageID = StageId,
					               });

					var inhFrom = accessObject.CalculateInheritedFrom();

					if (inhFrom == AccessInheritedFrom.Stage || inhFrom == AccessInheritedFrom.StageTransition)
					{
						aa.StageID = accessObject.StageId;
					}

					aa.IsAdded = false;

					inhAccess.Add((AccessInfo)aa.Clone());

					if (IsInherit)
						if (aa.Access.IsTemporary)
							aa.ResetAccessGroupKey();
				}
			}

			_inheritAccessOriginal = CloneHelper.Clone(_inheritAccess, false) as List<AccessInfo>;

			ParseOwnAccesses(IsInherit, IsInherit);
		}

		public AccessInfo MakeInheritedFrom(AccessInfo access, AccessTypeID editorTypeID, AccessInheritedFrom from, bool inherited)
		{
			var newAccess = (AccessInfo)access.Clone();
			newAccess.InheritedFrom = from;

			// When the key has to be reset, the clone reuses a key already mapped in
			// _keysConverter; otherwise its key is set to 0 and marked for generation, and the old
			// key is recorded as mapping to 0.
			if (access.MustResetPrimaryKey(editorTypeID, inherited, Stage != null && StageId != 0))
			{
				int primaryKey;
				if (access.PrimaryKey > 0)
					if (_keysConverter.TryGetValue(access.PrimaryKey, out primaryKey))
						newAccess.PrimaryKey = primaryKey;
					else
					{
						newAccess.PrimaryKey = 0;
						newAccess.AutoGeneratePK = true;
						ReplacePrimaryKey(access.PrimaryKey, newAccess.PrimaryKey, false);
					}
			}

			return newAccess;
		}

		private void ParseOwnAccesses(bool? isInherit, bool? isAdded)
		{
			if (_ownAccess == null) return;

			_ownAccess.ForEach(a =>
			{
				// Only entries that CanBeEditable accepts are touched; negative keys count as not yet
				// saved, and when isAdded is not given the primary key sign decides IsAdded.
				if (a.CanBeEditable(AccessTypeID, isInherit.HasValue && isInherit.Value, Stage != null && StageId != 0))
				{
					a.Editable = true;

					// Both halves test HasValue on isAdded, so the block runs only when isAdded is
					// given.
					if (isAdded.HasValue && isAdded.HasValue)
					{
						a.IsAdded = isAdded.Value;

						if (a.MustResetPrimaryKey(AccessTypeID, IsInherit, Stage != null && StageId != 0))
						{
							var primaryKey = a.PrimaryKey;

							if (primaryKey > 0)
							{
								a.AutoGeneratePK = true;
								a.PrimaryKey = 0;
								ReplacePrimaryKey(primaryKey, a.PrimaryKey, false);
							}
						}
					}

					if (a.PrimaryKey < 0)
					{
						a.IsAdded = true;
					}
					else if (!isAdded.HasValue)
					{
						a.IsAdded = false;
					}

					// Both halves test HasValue on isInherit; entries are cleared of their
					// inherited origin only when isInherit is true.
					if (isInherit.HasValue && isInherit.HasValue && isInherit.Value)
					{
						a.InheritedFrom = AccessInheritedFrom.Own;
					}
				}
			});
			
		}

		private void PrepareToSave()
		{
			if (_ownAccess == null) return;

			// The return value of CanBeEditable is discarded.
			_ownAccess.ForEach(a => a.CanBeEditable(AccessTypeID, IsInherit, Stage != null && StageId != 0));
		}

		private void ReplacePrimaryKeys()
		{
			if (_ownAccess == null) return;

			// Each pair rewrites every own entry whose key equals the old key; a chain such as 5→0
			// then 0→7 is applied in dictionary order.
			foreach (var keyPair in _keysConverter)
			{
				foreach (var access in _ownAccess)
				{
					if (access.PrimaryKey == keyPair.Key)
					{
						access.PrimaryKey = keyPair.Value;
					}
				}
			}
		}

		#endregion

		#region Public methods
		/// <summary>
        /// Replaces the primary key of an access with a new one.
        /// </summary>
        /// <param name="oldKey">The old primary key.</param>
        /// <param name="newKey">The new primary key.</param>
        /// <param name="replaceInList">
        /// Use <c>false</c> if there is no need in replacing the key in list, but only <see cref="_keysConverter"/> should be
        /// filled with the pair,
        /// otherwise <c>true</c>.
        /// </param>
		public void ReplacePrimaryKey(int oldKey, int newKey, bool replaceInList = true)
		{
			// The mapping is always recorded, even when there is no own list, so a later
			// ReplacePrimaryKeys or MakeInheritedFrom can use it.
			_keysConverter[oldKey] = newKey;

			if (_ownAccess == null) return;

			if (replaceInList)
				foreach (var access in _ownAccess)
					if (access.PrimaryKey == oldKey)
						access.PrimaryKey = newKey;
		}

        /// <summary>
        /// Sets the value indicating whether this access inherit from parent.
        /// </summary>
        /// <param name="inherit">If set to <c>true</c> the access inherit from parent.</param>
        /// <param name="copyInheritAccess">If set to <c>true</c> the access copied from parent.</param>
		public void SetInherit(bool inherit, bool copyInheritAccess)
		{
			if (Object == null)
			{
				throw new InvalidOperationException(Strings.CanNotInheritNotObjectAccessError);
			}

			if (IsInherit == inherit) return;

			if (Reference.Description.CheckAccess == AccessRightsMode.Disabled)
			{
				throw new InvalidOperationException(string.Format(Strings.ReferenceDoesNotSupportObjectAccessError, Reference));
			}

			if (inherit)
			{
				_inheritAccess = InheritAccess is { } access ? access : (IEnumerable<AccessInfo>)CloneHelper.Clone(_inheritAccessOriginal, false);
			}
			else
			{
				if (copyInheritAccess)
				{
					// The ?? binds to the whole LINQ chain, so the list is rebuilt from
					// _inheritAccessOriginal only when _ownAccessCopy is null; the constructor
					// sets the copy to the own list, so an existing copy wins.
					_ownAccess = _ownAccessCopy ?? _inheritAccessOriginal
						.Select(a =>
						{
							// Temporary groups are wrapped in a new AccessGroup so the own entry
							// does not share the inherited temporary group; the anonymous pair
							// then passes only the original entry to the AccessInfo constructor.
							var access = a.Access.IsTemporary ? new AccessGroup(a.Access) : a.Access;
							return new { a, Access = access };
						})
						.Select(a => new AccessInfo(a.a))
						.ToList();

                    _ownAccessCopy = _ownAccess;
                }
				else
				{
					_ownAccess = new List<AccessInfo>();
                    _ownAccessCopy = null;
                }

				// Keys remapped earlier through ReplacePrimaryKey are applied to the freshly built
				// own list here.
				ReplacePrimaryKeys();
			}

			_isInherit = inherit;

			// Leaving inheritance passes isAdded true, so editable entries are flagged as added
			// and may have their keys reset; turning it on passes null and leaves the flags alone.
			ParseOwnAccesses(null, inherit ? (bool?)null : true);
			IsModified = true;
		}

		#region Access Info Find and Copy
		public static bool ExistsAccessInfo(List<AccessInfo> accesses, int? primaryKey, UserReferenceObject owner, AccessGroup group, ParameterGroup link, AccessCommandType? commandType, AccessTypeID? accessTypeID, AccessDirection? accessDirection, int? stageID)
		{
			if (primaryKey != null && primaryKey != 0)
				return accesses != null && accesses.Exists(a => a.PrimaryKey == primaryKey);

			return accesses != null && accesses.Exists(a =>
				{
					if (a.Owner == owner)
						if (group == null || a.Access.Type != null && a.Access.Type.Equals(group.Type))
							if (group == null || a.Access.Id == group.Id)
								if (a.Link == link)
									if (accessDirection != null && a.AccessDirection != accessDirection) 
										return false;
									else
										if (commandType != null && a.CommandType != commandType)
											return false;
										else
											if (accessTypeID != null && a.AccessTypeID != accessTypeID)
												return false;
											else
												if (stageID != null && a.StageID != stageID)
													return false;
												else
													return true;
					return false;
				});
		}

		public static AccessInfo FindAccessInfo(List<AccessInfo> accesses, int? primaryKey, UserReferenceObject owner, AccessGroup group, ParameterGroup link, AccessCommandType? commandType, AccessTypeID? accessTypeID, AccessDirection? accessDirection, int? stageID, int currentObjectId)
		{
			if (primaryKey != null && primaryKey != 0)
				return accesses?.Find(a => a.PrimaryKey == primaryKey);

			return accesses?.Find(a =>
			{
				if (a.Owner == owner)
					if (group == null || a.Access.Type != null && a.Access.Type.Equals(group.Type))
						if (group == null || a.Access.Id == group.Id)
							if (a.Link == link)
								if (accessDirection != null && a.AccessDirection != accessDirection)
									return false;
								else
									if (commandType != null && a.CommandType != commandType)
										return false;
									else
										if (accessTypeID != null && a.AccessTypeID != accessTypeID)
											return false;
										else
											if (stageID != null && a.StageID != stageID)
												return false;
											else
												return currentObjectId == 0 || a.Access.Source.Objects == null || a.Access.Source.Objects.Contains(currentObjectId);
				return false;
			});
		}

		public static List<AccessInfo> FindAllAccessInfo(List<AccessInfo> accesses, UserReferenceObject owner, AccessGroup group, ParameterGroup link, AccessCommandType? commandType, AccessTypeID? accessTypeID, AccessDirection? accessDirection, int? stageID)
		{
			return accesses?.FindAll(a =>
			{
				if (a.Owner == owner)
					if (group == null || a.Access.Type != null && a.Access.Type.Equals(group.Type))
						if (group == null || a.Access.Id == group.Id)
							if (a.Link == link)
								if (accessDirection != null && a.AccessDirection != accessDirection)
									return false;
								else
									if (commandType != null && a.CommandType != commandType)
										return false;
									else
										if (accessTypeID != null && a.AccessTypeID != accessTypeID)
											return false;
										else
											if (stageID != null && a.StageID != stageID)
												return false;
											else
												return true;
				return false;
			});
		}
		#endregion

        /// <summary>
        /// Sets the specified access.
        /// </summary>
        /// <param name="owner">The access owner.</param>
        /// <param name="group">The access group.</param>
        /// <param name="startDate">The access start date. Defines user's access for a limited time. Optional.</param>
        /// <param name="endDate">The access end date. Defines user's access for a limited time. Optional.</param>
		public void SetAccess(UserReferenceObject owner, AccessGroup group, DateTime? startDate = null, DateTime? endDate = null)
		{
			SetAccess(0,
			          owner,
			          group,
			          null,
			          null,
			          CommandType,
			          AccessTypeID,
			          AccessDirection.Default,
			          null,
			          startDate,
			          endDate);
		}
		/// <summary>
        /// Sets the specified access.
        /// </summary>
        /// <param name="primaryKey">The access primary key.</param>
        /// <param name="owner">The access owner.</param>
        /// <param name="group">The access group.</param>
        /// <param name="oldGroup">The access old group.</param>
        /// <param name="link">The link<see cref="ParameterGroup" />.</param>
        /// <param name="commandType">The access command type.</param>
        /// <param name="accessTypeID">The access type.</param>
        /// <param name="accessDirection">The access direction.</param>
        /// <param name="oldAccessDirection">The old access direction.</param>
        /// <param name="startDate">The access start date. Defines user's access for a limited time. Optional.</param>
        /// <param name="endDate">The access end date. Defines user's access for a limited time. Optional.</param>
		public void SetAccess(int primaryKey, UserReferenceObject owner, AccessGroup group, AccessGroup oldGroup, ParameterGroup link, AccessCommandType commandType, AccessTypeID accessTypeID,
								AccessDirection accessDirection, AccessDirection? oldAccessDirection, DateTime? startDate = null, DateTime? endDate = null)
		{
			if (group == null)
			{
				throw new ArgumentNullException(nameof(group));
			}

			if (IsInherit)
			{
				throw new InvalidOperationException(Strings.CanNotChangeInheritAccessError);
			}

			// Если заполнить тип не подходящим способом, то появится ошибка (возможно)
			ValidateAccessType(link, nameof(group), group.Type); 

			// The lookup uses the old group and old direction when given, so an edit finds the
			// entry as it was before the change.
			var accessInfo = FindAccessInfo(_ownAccess, primaryKey, owner, oldGroup ?? group, link, commandType, accessTypeID, (oldAccessDirection ?? accessDirection), StageId, ObjectId);
			var needDeleteAccessInfo = true;

			if (accessInfo != null)
			{
				if (_deletedAccess == null)
					_deletedAccess = new List<AccessInfo>();

				// If the found entry has the same group, or the old group when one is given, it is
				// updated in place; otherwise it is removed and a new entry is built below.
				if (oldGroup != null && accessInfo.Access == oldGroup ||
				    accessInfo.Access == group)
				{
					// With unchanged direction, group and dates there is nothing to change, so it
					// returns without setting IsModified.
					if (accessInfo.AccessDirection == accessDirection)
					{
                        if (oldGroup == null || @group == oldGroup)
                            if (accessInfo.StartDate == startDate && accessInfo.EndDate == endDate)
                                return;
                    }

					// Only saved entries, which have positive keys, switch to a modify; unsaved
					// ones stay as adds.
					if (accessInfo.PrimaryKey > 0)
					{
						accessInfo.IsAdded = false;
						accessInfo.IsModified = true;
					}

					needDeleteAccessInfo = false;
				}

				// Removing a saved entry queues it in _deletedAccess once, so Save sends a delete
				// for it; unsaved entries are simply dropped.
				if (!accessInfo.IsAdded && needDeleteAccessInfo)
				{
					if (!ExistsAccessInfo(_deletedAccess, primaryKey, owner, oldGroup ?? group, link, commandType, accessTypeID, (oldAccessDirection ?? accessDirection), StageId))
					{
						accessInfo.IsAdded = true;
						if (accessInfo.PrimaryKey > 0)
							_deletedAccess.Add(accessInfo);
					}

					_ownAccess.Remove(accessInfo);
					accessInfo = null;
				}
			}

			// Проверка: удаляли ли мы уже этот доступ?
			if (needDeleteAccessInfo && _deletedAccess != null && _deletedAccess.Count > 0)
			{
				var accInfosToDelete = FindAllAccessInfo(_deletedAccess, owner, oldGroup ?? group, link, commandType, accessTypeID, accessDirection, StageId);
				if (accInfosToDelete != null && accInfosToDelete.Count > 0)
					accInfosToDelete.ForEach(a => _deletedAccess.Remove(a));
			}

			var createNewAccessInfo = accessInfo == null; // При обновлении не создаем новый

			if (accessInfo == null)
			{
				accessInfo = new AccessInfo(owner, group, link)
				{
					AccessDirection = accessDirection,
					InheritedFrom = AccessInheritedFrom.Own,
					CommandType = commandType,
					AccessTypeID = accessTypeID,
					PrimaryKey = primaryKey,
					AutoGeneratePK = (primaryKey == 0),
					Editable = true,
					IsAdded = true,
					IsModified = true,
					StageID = StageId,
					StartDate = startDate,
					EndDate = endDate,
				};

				// A temporary group that already has an id gets its key reset so it is saved as a
				// new group for this entry.
				if (accessInfo.Access.IsTemporary)
					if (accessInfo.Access.Id != 0)
						accessInfo.ResetAccessGroupKey();
				
			}
			else
			{
				accessInfo.Access = group;
				accessInfo.AccessDirection = accessDirection;
				accessInfo.CommandType = commandType;
				accessInfo.IsModified = true;
				accessInfo.Editable = true;
				accessInfo.AccessTypeID = accessTypeID;
				accessInfo.InheritedFrom = AccessInheritedFrom.Own;
				accessInfo.StartDate = startDate;
				accessInfo.EndDate = endDate;
			}

            if (createNewAccessInfo)
            {
				// A new entry is not added if an equal one already exists, unless AllowDuplicates
				// is set; IsModified is still set.
				if (AllowDuplicates || !ExistsAccessInfo(_ownAccess, accessInfo.PrimaryKey, owner, group, link, accessInfo.CommandType, accessTypeID, accessDirection, StageId))
					_ownAccess.Add(accessInfo);
            }

            IsModified = true;
		}

		/// <summary>
		/// Removes the access from current manager.
		/// </summary>
		/// <param name="owner">The access owner.</param>
		/// <param name="type">The access type.</param>
		/// <param name="accessDirection">The direction access type.</param>
		/// <remarks>
		/// In order to search by primary key, use the correspponding method 
		/// overload (<see cref="RemoveAccess(int?, UserReferenceObject, AccessGroup, AccessType, ParameterGroup, AccessDirection?)" />).
		/// </remarks>
		public void RemoveAccess(UserReferenceObject owner, AccessType type, AccessDirection accessDirection)
		{
			RemoveAccess(null, owner, null, type, null, accessDirection);
		}

        /// <summary>
        /// Removes the access from current manager.
        /// </summary>
        /// <param name="primaryKey">The access primary key. Optional.</param>
        /// <param name="owner">The access owner.</param>
        /// <param name="group">The access group. Optional if <paramref name="primaryKey" /> is set.</param>
        /// <param name="type">The access type. Optional if <paramref name="group" /> is set.</param>
        /// <param name="link">The link. Optional if <paramref name="primaryKey" /> or <paramref name="group" /> is set.</param>
        /// <param name="accessDirection">The access direction. Optional.</param>
        /// <exception cref="ArgumentException">Extended properties are specified that were not supported and cause exception.</exception>
        /// <exception cref="InvalidOperationException">This instance refers to inherited rights.</exception>
		/// <remarks>If <paramref name="primaryKey" /> is set, then other parameters are ignored.</remarks>
		public void RemoveAccess(int? primaryKey, UserReferenceObject owner, AccessGroup group, AccessType type, ParameterGroup link, AccessDirection? accessDirection)
		{
			// The null test inside is always false here; the inherit and type checks run only when
			// a type is given.
			if (type != null)
			{
				if (type == null)
				{
					throw new ArgumentNullException(nameof(type));
				}

				if (IsInherit)
				{
					throw new InvalidOperationException(Strings.CanNotDeleteInheritAccessError);
				}

				ValidateAccessType(link, nameof(type), type);
			}

			List<AccessInfo> accessesToRemove = new List<AccessInfo>();

			// With a non-zero key, a key match is tried first; if none is found the search falls
			// back to the other fields, and the loop below then keeps only entries whose key
			// matches.
			if (primaryKey != null && primaryKey != 0)
			{
				AccessInfo accInfo = FindAccessInfo(_ownAccess, primaryKey, owner, group,
					link, type?.Type, type?.AccessTypeID, accessDirection, StageId, ObjectId);
				if (accInfo != null)
					accessesToRemove.Add(accInfo);
			}
			if (accessesToRemove.Count == 0)
			{
				accessesToRemove = FindAllAccessInfo(_ownAccess, owner, group,
					link, type?.Type, type?.AccessTypeID, accessDirection, StageId);
			}

			if (accessesToRemove != null && accessesToRemove.Count > 0)
			{
				foreach (AccessInfo accInfo in accessesToRemove)
				{
					if (primaryKey != null && primaryKey != 0)
						if (accInfo.PrimaryKey != primaryKey)
							continue;

					// Only entries loaded from the server with positive keys are queued for
					// deletion; added ones just leave the list.
					if (!accInfo.IsAdded)
					{
						_deletedAccess = _deletedAccess ?? new List<AccessInfo>();
						if (accInfo.PrimaryKey > 0)
							_deletedAccess.Add(accInfo);
					}

					_ownAccess.Remove(accInfo);
				}
			}
		}
		
		private void ValidateAccessType(ParameterGroup link, string paramName, AccessType type)
		{
			if (type == null)
			{
				return;
			}

			if (link != null)
			{
				if (type.Type != AccessCommandType.Link)
				{
					throw new ArgumentException(string.Format(Strings.LinkIsNotSupportedError, link), nameof(link));
				}

				if (link.CheckAccess == AccessRightsMode.Disabled)
				{
					throw new ArgumentException(string.Format(Strings.LinkDoesNotSupportAccessError, link), nameof(link));
				}
			}
			// Without a stage the command type must fit the scope: Global needs no object, Object
			// and Link need a reference, Reference needs none; stage rights accept only Object.
			if (Stage == null)
			{
				switch (type.Type)
				{
					case AccessCommandType.System:
						if (Object != null)
						{
							throw new ArgumentException(string.Format(Strings.ItemNotSupportedError, type), paramName);
						}
						break;
					case AccessCommandType.Object:
						if (Reference == null)
						{
							throw new ArgumentException(string.Format(Strings.ItemNotSupportedError, type), paramName);
						}
						break;
					case AccessCommandType.Reference:
						if (Reference != null)
						{
							throw new ArgumentException(string.Format(Strings.ItemNotSupportedError, type), paramName);
						}
						break;
					case AccessCommandType.Link:
						if (Reference == null)
						{
							throw new ArgumentException(string.Format(Strings.ItemNotSupportedError, type), paramName);
						}
						if (link == null)
						{
							throw new ArgumentNullException(nameof(link));
						}
						// The link must belong to this reference's own links.
						if (!Reference.Description.GetLinks().Contains(link))
						{
							throw new ArgumentException(string.Format(Strings.LinkIsNotSupportedError, link), nameof(link));
						}
						break;
					default:
						throw new InvalidOperationException();
				}
			}
			else
			{
				if (type.Type != AccessCommandType.Object)
				{
					throw new ArgumentException(string.Format(Strings.ItemNotSupportedError, type), paramName);
				}
			}
		}
		#endregion

		#region Save

        /// <summary>
        /// Saves this instance.
        /// </summary>
        /// <returns><c>true</c> if changes are saved; otherwise, <c>false</c>.</returns>
		public bool Save()
		{
			// Editing needs the configuration licence or, for a catalogue, that catalogue's
			// licence; this check runs before the unmodified early return.
			if (!Connection.HasLicense(LicenseFunction.Configuration))
			{
				if (Reference is null || !Connection.HasLicense(Reference.GetLicense()))
				{
					throw new InvalidOperationException(Strings.NoLicenseToEditAccesses);
				}
			}

			if (!IsModified) return false;

			if (Stage != null)
			{
				if (Stage.Id == 0 || Stage.IsDeleted)
				{
					throw new InvalidOperationException(Strings.CanNotChangeAccessForUnsavedStageError);
				}
			}

			if (Object != null)
			{
				if (Object.Guid == DesignContextsReference.DefaultContextGuid)
				{
					throw new InvalidOperationException(Strings.MainContextAccessForbidden);
				}
			}

			bool updated = false;
			int writes = 0;
			// Inherited rights are saved by clearing own rights on the server only when
			// inheritance was turned on in this session; the own list is then dropped.
			if (IsInherit)
			{
				if (!_wasInherit)
				{
					Connection.Server.ClearAccess(ReferenceId, ObjectId);
					updated = true;
				}
				else
				{
					updated = true;
				}

				_ownAccess = null;
			}
			else
			{
				PrepareToSave();
				List<DataTransferObjects.AccessObject> accessObjects = new List<DataTransferObjects.AccessObject>(_ownAccess.Count);
				Dictionary<Guid, AccessGroup> groups = new Dictionary<Guid, AccessGroup>();

				foreach (AccessInfo access in _ownAccess)
				{
					// Changed groups are collected once per Guid and sent along with the entries,
					// even if no entry changed.
					if (access.Access.IsChanged && !groups.ContainsKey(access.Access.Guid))
                        groups.Add(access.Access.Guid, access.Access);

					if (access.Editable)
					{
						if (access.IsAdded || access.IsModified)
						{
							DataTransferObjects.AccessObject ao = new DataTransferObjects.AccessObject
							{
								AccessDirection = access.AccessDirection,
								AccessTypeID = access.AccessTypeID,
								PrimaryKey = access.PrimaryKey,
								InheritedFrom = access.InheritedFrom,
								StartDate = access.StartDate,
								EndDate = access.EndDate,
							};

							if (access.Owner != null)
							{
								ao.UserId = access.Owner.SystemFields.Id;
							}

							ao.GroupGuid = access.Access.Guid;
							// A group not yet saved is sent by Guid only, without an id.
							if (!access.Access.IsAdded)
								ao.GroupId = access.Access.Id;

							if (access.Link != null)
							{
								ao.LinkId = access.Link.Id;
							}

							accessObjects.Add(ao);
						}
					}
				}

				if (_deletedAccess != null)
				{
					foreach (AccessInfo access in _deletedAccess)
					{
						accessObjects.Add(new DataTransferObjects.AccessObject
						{
							UserId = access.Owner?.Id ?? 0,
							GroupId = access.Access.Id,
							LinkId = access.Link?.Id ?? 0,
							Delete = true,
							AccessDirection = access.AccessDirection,
							AccessTypeID = access.Access.Type.AccessTypeID,
							InheritedFrom = access.InheritedFrom,
							PrimaryKey = access.PrimaryKey,
							StartDate = access.StartDate,
							EndDate = access.EndDate,
						});
					}
				}

				if (accessObjects.Count > 0 || groups.Count > 0)
				{
					List<DataTransferObjects.AccessGroup> saveGroups = groups.Values.Select(g => g.ToServerGroup()).ToList();
					// Delete entries sort ahead of the rest so the server removes old rows before
					// it writes new or changed ones; the comparer returns -1 when only x is a
					// delete, 1 when only y is, otherwise 0.
					accessObjects.Sort((x, y) => y.Delete ? x.Delete ? 0 : 1 : x.Delete ? -1 : 0);

					writes = accessObjects.Count;
					foreach (DataTransferObjects.GuidKey key in
						Connection.Server.SetAccess(ReferenceId, ObjectId, StageId,
							accessObjects.ToArray(), saveGroups.ToArray()))
					{
						// The server returns the keys of saved groups; each is matched by Guid to
						// finish its changes locally.
						DataTransferObjects.AccessGroup group = saveGroups.Find(g => g.Key.Guid == key.Guid);

						if (group != null)
						{
							groups[key.Guid].EndChanges(group);
						}
					}

					foreach (AccessInfo access in _ownAccess)
						access.IsAdded = false;

					updated = true;
				}
			}

			_deletedAccess = null;
			_wasInherit = IsInherit;
			IsModified = false;

			if (updated && Reference != null)
			{
				// Ссылка на изменение прав доступа ссылок - поиск по описанию объекта (а не по описанию ссылки) при вызове обработчика события.
				MacroContext context = Object != null ? new MacroContext(Object) : new MacroContext(Reference.Description);
				Reference.Description.EventHandlers.RaiseEvent(ParameterGroupEvent.AccessChanged, context, null);
			}

			// Returns true also when nothing was written, so an inherit-only change or a change
			// only to counters still counts as success.
			return updated || writes == 0;
		}

		public async ValueTask<bool> SaveAsync(CancellationToken token = default)
		{
			if (!Connection.HasLicense(LicenseFunction.Configuration))
			{
				if (Reference is null || !Connection.HasLicense(Reference.GetLicense()))
				{
					throw new InvalidOperationException(Strings.NoLicenseToEditAccesses);
				}
			}

			if (!IsModified) return false;

			if (Stage != null)
			{
				if (Stage.Id == 0 || Stage.IsDeleted)
				{
					throw new InvalidOperationException(Strings.CanNotChangeAccessForUnsavedStageError);
				}
			}

			if (Object != null)
			{
				// This checks the main context by reference equality, whereas Save compares the
				// object's Guid.
				if (Object == Connection.References.DesignContexts?.MainContext)
				{
					throw new InvalidOperationException(Strings.MainContextAccessForbidden);
				}
			}

			bool updated = false;
			int writes = 0;
			if (IsInherit)
			{
				if (!_wasInherit)
				{
					await Connection.Server.ClearAccessAsync(ReferenceId, ObjectId, token).ConfigureAwait(false);
					updated = true;
				}
				else
				{
					updated = true;
				}

				_ownAccess = null;
			}
			else
			{
				PrepareToSave();
				List<DataTransferObjects.AccessObject> accessObjects = new List<DataTransferObjects.AccessObject>(_ownAccess.Count);
				Dictionary<Guid, AccessGroup> groups = new Dictionary<Guid, AccessGroup>();

				foreach (AccessInfo access in _ownAccess)
				{
					if (access.Access.IsChanged && !groups.ContainsKey(access.Access.Guid))
						groups.Add(access.Access.Guid, access.Access);

					if (access.Editable)
					{
						if (access.IsAdded || access.IsModified)
						{
							DataTransferObjects.AccessObject ao = new DataTransferObjects.AccessObject
							{
								AccessDirection = access.AccessDirection,
								AccessTypeID = access.AccessTypeID,
								PrimaryKey = access.PrimaryKey,
								InheritedFrom = access.InheritedFrom,
								StartDate = access.StartDate,
								EndDate = access.EndDate,
							};

							if (access.Owner != null)
							{
								ao.UserId = access.Owner.SystemFields.Id;
							}

							ao.GroupGuid = access.Access.Guid;
							if (!access.Access.IsAdded)
								ao.GroupId = access.Access.Id;

							if (access.Link != null)
							{
								ao.LinkId = access.Link.Id;
							}

							accessObjects.Add(ao);
						}
					}
				}

				if (_deletedAccess != null)
				{
					foreach (AccessInfo access in _deletedAccess)
					{
						accessObjects.Add(new DataTransferObjects.AccessObject
						{
							UserId = access.Owner?.Id ?? 0,
							GroupId = access.Access.Id,
							LinkId = access.Link?.Id ?? 0,
							Delete = true,
							AccessDirection = access.AccessDirection,
							AccessTypeID = access.Access.Type.AccessTypeID,
							InheritedFrom = access.InheritedFrom,
							PrimaryKey = access.PrimaryKey,
							StartDate = access.StartDate,
							EndDate = access.EndDate,
						});
					}
				}

				if (accessObjects.Count > 0 || groups.Count > 0)
				{
					List<DataTransferObjects.AccessGroup> saveGroups = groups.Values.Select(g => g.ToServerGroup()).ToList();
					accessObjects.Sort((x, y) => y.Delete ? x.Delete ? 0 : 1 : x.Delete ? -1 : 0);

					writes = accessObjects.Count;
					foreach (DataTransferObjects.GuidKey key in
						await Connection.Server.SetAccessAsync(ReferenceId, ObjectId, StageId,
							accessObjects.ToArray(), saveGroups.ToArray(), token).ConfigureAwait(false))
					{
						DataTransferObjects.AccessGroup group = saveGroups.Find(g => g.Key.Guid == key.Guid);

						if (group != null)
						{
							groups[key.Guid].EndChanges(group);
						}
					}

					foreach (AccessInfo access in _ownAccess)
						access.IsAdded = false;

					updated = true;
				}
			}

			_deletedAccess = null;
			_wasInherit = IsInherit;
			IsModified = false;

			if (updated && Reference != null)
			{
				// Ссылка на изменение прав доступа ссылок - поиск по описанию объекта (а не по описанию ссылки) при вызове обработчика события.
				MacroContext context = Object != null ? new MacroContext(Object) : new MacroContext(Reference.Description);
				Reference.Description.EventHandlers.RaiseEvent(ParameterGroupEvent.AccessChanged, context, null);
			}

			return updated || writes == 0;
		}
		#endregion

        /// <summary>
        /// Gets an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// An <see cref="IEnumerator{T}"/> that can be used to iterate through the collection.
        /// </returns>
		public IEnumerator<AccessInfo> GetEnumerator()
		{
			if (!IsInherit)
			{
				// While not inherited this enumerates the own list; after a save with inheritance
				// on, the own list is null, so enumeration needs IsInherit to stay true.
				var ownAccess = _ownAccess.GetEnumerator();
				return ownAccess;
			}

			return _inheritAccess.GetEnumerator();
		}

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="IEnumerator"/> object that can be used to iterate through the collection.
        /// </returns>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#region StaticManagers
        /// <summary>
        /// Gets the system access.
        /// </summary>
        /// <param name="connection">The object that represents a connection to the DOCs server.</param>
        /// <returns>The system access.</returns>
		public static AccessManager GetSystemAccess(ServerConnection connection)
		{
			if (connection == null)
			{
				throw new ArgumentNullException(nameof(connection));
			}

			AccessManager accessManager = new AccessManager(connection, null, null, null, AccessCommandType.Reference, AccessTypeID.System, options: AccessRightsLoadOptions.IncludeDefaultIfAccessRightsEmpty);

			accessManager.Initialize(false);

			return accessManager;
		}

		public static async Task<AccessManager> GetSystemAccessAsync(ServerConnection connection, CancellationToken token = default)
		{
			if (connection == null)
			{
				throw new ArgumentNullException(nameof(connection));
			}

			// Like GetSystemAccess, this loads with the default-if-empty option.
			AccessManager accessManager = new AccessManager(connection, null, null, null, AccessCommandType.Reference, AccessTypeID.System, AccessRightsLoadOptions.IncludeDefaultIfAccessRightsEmpty);

			await accessManager.InitializeAsync(false, token).ConfigureAwait(false);

			return accessManager;
		}

        /// <summary>
        /// Gets the reference access.
        /// </summary>
        /// <param name="reference">The reference.</param>
        /// <returns>The reference access.</returns>
		public static AccessManager GetReferenceAccess(ReferenceInfo reference)
		{
			if (reference == null)
			{
				throw new ArgumentNullException(nameof(reference));
			}

			AccessManager accessManager = new AccessManager(reference.Connection, reference, null, null, AccessCommandType.All, AccessTypeID.Reference, AccessRightsLoadOptions.None);

			accessManager.Initialize(false);

			return accessManager;
		}

		public static async Task<AccessManager> GetReferenceAccessAsync(ReferenceInfo reference, CancellationToken token = default)
		{
			if (reference == null)
			{
				throw new ArgumentNullException(nameof(reference));
			}

			AccessManager accessManager = new AccessManager(reference.Connection, reference, null, null, AccessCommandType.All, AccessTypeID.Reference, AccessRightsLoadOptions.None);

			await accessManager.InitializeAsync(false, token).ConfigureAwait(false);

			return accessManager;
		}

        /// <summary>
        /// Gets the reference access.
        /// </summary>
        /// <param name="reference">The reference.</param>
        /// <returns>The reference access.</returns>
		public static AccessManager GetReferenceObjectAccess(ReferenceInfo reference)
		{
			if (reference == null)
			{
				throw new ArgumentNullException(nameof(reference));
			}

			AccessManager accessManager = new AccessManager(reference.Connection, reference, null, null, AccessCommandType.Object, AccessTypeID.Object, AccessRightsLoadOptions.IncludeDefaultIfAccessRightsEmpty);

			accessManager.Initialize(false);

			return accessManager;
		}

		public static async Task<AccessManager> GetReferenceObjectAccessAsync(ReferenceInfo reference, CancellationToken token = default)
		{
			if (reference == null)
			{
				throw new ArgumentNullException(nameof(reference));
			}

			AccessManager accessManager = new AccessManager(reference.Connection, reference, null, null, AccessCommandType.Object, AccessTypeID.Object, AccessRightsLoadOptions.IncludeDefaultIfAccessRightsEmpty);

			await accessManager.InitializeAsync(false, token).ConfigureAwait(false);

			return accessManager;
		}

        /// <summary>
        /// Gets the reference access.
        /// </summary>
        /// <param name="reference">The reference.</param>
        /// <returns>The reference access.</returns>
		public static AccessManager GetAllReferenceAccesses(ReferenceInfo reference)
		{
			if (reference == null)
			{
				throw new ArgumentNullException(nameof(reference));
			}

			AccessManager accessManager = new AccessManager(reference.Connection, reference, null, null, AccessCommandType.All, AccessTypeID.All, AccessRightsLoadOptions.IncludeDefaultIfAccessRightsEmpty);

			accessManager.Initialize(false);

			return accessManager;
		}

		public static async Task<AccessManager> GetAllReferenceAccessesAsync(ReferenceInfo reference, CancellationToken token = default)
		{
			if (reference == null)
			{
				throw new ArgumentNullException(nameof(reference));
			}

			AccessManager accessManager = new AccessManager(reference.Connection, reference, null, null, AccessCommandType.All, AccessTypeID.All, AccessRightsLoadOptions.IncludeDefaultIfAccessRightsEmpty);

			await accessManager.InitializeAsync(false, token).ConfigureAwait(false);

			return accessManager;
		}

        /// <summary>
        /// Gets the reference access.
        /// </summary>
        /// <param name="referenceObject">The object that represents a connection to the DOCs server.</param>
        /// <param name="options">The access load options.</param>
        /// <returns>The reference access.</returns>
		public static AccessManager GetReferenceObjectAccess(ReferenceObject referenceObject, AccessRightsLoadOptions options = 0)
		{
			if (referenceObject == null)
			{
				throw new ArgumentNullException(nameof(referenceObject));
			}

			if (!referenceObject.Reference.ParameterGroup.IsReference)
			{
				throw new ArgumentException(string.Format(Strings.IsReferenceValidationError, referenceObject.Reference), nameof(referenceObject));
			}

			if (referenceObject.BaseObject.IsAdded && !referenceObject.BaseObject.IsDeleted)
			{
				throw new ArgumentException(Strings.ObjectSavedInStorageValidationError, nameof(referenceObject));
			}

			AccessManager accessManager = new AccessManager(referenceObject.Reference.Connection, referenceObject.Reference.ParameterGroup.ReferenceInfo, referenceObject, null, AccessCommandType.Object, AccessTypeID.Object, options);

			accessManager.Initialize(true);

			return accessManager;
		}

		public static async Task<AccessManager> GetReferenceObjectAccessAsync(ReferenceObject referenceObject, AccessRightsLoadOptions options = AccessRightsLoadOptions.None, CancellationToken token = default)
		{
			if (referenceObject == null)
			{
				throw new ArgumentNullException(nameof(referenceObject));
			}

			if (!referenceObject.Reference.ParameterGroup.IsReference)
			{
				throw new ArgumentException(string.Format(Strings.IsReferenceValidationError, referenceObject.Reference), nameof(referenceObject));
			}

			if (referenceObject.BaseObject.IsAdded && !referenceObject.BaseObject.IsDeleted)
			{
				throw new ArgumentException(Strings.ObjectSavedInStorageValidationError, nameof(referenceObject));
			}

			AccessManager accessManager = new AccessManager(referenceObject.Reference.Connection, referenceObject.Reference.ParameterGroup.ReferenceInfo, referenceObject, null, AccessCommandType.Object, AccessTypeID.Object, options);

			await accessManager.InitializeAsync(true, token).ConfigureAwait(false);

			return accessManager;
		}

        /// <summary>
        /// Gets the stage access.
        /// </summary>
        /// <param name="stage">The stage.</param>
        /// <returns>The stage access.</returns>
		public static AccessManager GetStageAccess(Stage stage)
		{
			if (stage == null)
			{
				throw new ArgumentNullException(nameof(stage));
			}

			AccessManager accessManager = new AccessManager(stage.Connection, null, null, stage, AccessCommandType.Object, AccessTypeID.Object, options: AccessRightsLoadOptions.IncludeDefaultIfAccessRightsEmpty);

			// A stage not yet saved has no rights to load, so the manager starts empty.
			if (stage.Id > 0)
			{
				accessManager.Initialize(false);
			}

			return accessManager;
		}

		public static async Task<AccessManager> GetStageAccessAsync(Stage stage, CancellationToken token = default)
		{
			if (stage is null)
			{
				throw new ArgumentNullException(nameof(stage));
			}

			AccessManager manager = new AccessManager(stage.Connection, null, null, stage, AccessCommandType.Object, AccessTypeID.Object, options: AccessRightsLoadOptions.IncludeDefaultIfAccessRightsEmpty);

			if (stage.Id > 0)
			{
				await manager.InitializeAsync(false, token).ConfigureAwait(false);
			}

			return manager;
		}
		#endregion

		#region Properties
        /// <summary>
        /// Gets or sets the value indicating whether to allow access duplicates. For internal use only.
        /// </summary>
	    public bool AllowDuplicates { get; set; }

        /// <summary>
        /// Gets the <see cref="AccessManager.Connection">server connection</see> associated with the current instance.
        /// </summary>
		public ServerConnection Connection
		{
			[System.Diagnostics.DebuggerStepThrough]
			get => _connection;
			private set => _connection = value;
		}

        /// <summary>
        /// Gets the <see cref="ReferenceInfo">reference</see> associated with the current instance or <c>null</c> if this is server access.
        /// </summary>
		public ReferenceInfo Reference { get; private set; }

        /// <summary>
        /// Gets the <see cref="ReferenceObject">reference object</see> associated with the current instance or <c>null</c> if this is
        /// reference or server access.
        /// </summary>
		public ReferenceObject Object { get; private set; }

        /// <summary>
        /// Gets the <see cref="Stage">stage</see> associated with the current instance or null if this is not stage access.
        /// </summary>
		public Stage Stage { get; private set; }

        /// <summary>
        /// Gets or sets the value indicating whether the access is modified.
        /// </summary>
        /// <value>The <c>true</c> value means that this is a modified access.</value>
		public bool IsModified
		{
			get
			{
				// The manager counts as modified when the flag is set, when any own group changed
				// while not inherited, or when deletes are pending.
				if (!_isModified)
				{
					if (IsInherit || _ownAccess?.Any(a => a.Access.IsChanged) != true)
						return _deletedAccess?.Count > 0;
				}

				return true;
			}
			set => _isModified = value;
		}

        /// <summary>
        /// Gets or sets the value indicating whether the access is inherited.
        /// </summary>
        /// <value>The <c>true</c> value means that access is inherited. Any change of the property will lead to
        /// corresponding calling of the <see cref="SetInherit(bool, bool)" /> method.</value>
		public bool IsInherit
		{
			[System.Diagnostics.DebuggerStepThrough]
			get => _isInherit;
            // Setting the property copies the inherited rights into the own list when inheritance
            // is turned off.
            set => SetInherit(value, true);
		}

        /// <summary>
        /// Gets the reference object identifier.
        /// </summary>
		public int ReferenceId => Reference?.Id ?? 0;

        /// <summary>
        /// Gets the object identifier.
        /// </summary>
		public int ObjectId => Object?.SystemFields.Id ?? 0;

        /// <summary>
        /// Determines whether there is at least one of parent access object is set.
        /// </summary>
        /// <value>The <c>true</c> value means that parent access object is set for this access; otherwise <c>false</c>.</value>
		public bool HasParentAccessObject
		{
			[System.Diagnostics.DebuggerStepThrough]
			get => Object != null && _parentAccessObjectId != 0;
		}

        /// <summary>
        /// Gets the parent access object.
        /// </summary>
		public ReferenceObject ParentAccessObject
		{
			get
			{
				if (_parentAccessObjectId > 0 && Object != null)
				{
					_parentAccessObject = Object.Reference.Find(_parentAccessObjectId, true);

					// Negating the id after the lookup makes the "> 0" test fail on later reads,
					// so the parent is looked up once and then served from _parentAccessObject;
					// HasParentAccessObject still sees a non-zero id. For example 42 becomes -42
					// after the first read.
					_parentAccessObjectId = -_parentAccessObjectId;
				}

				return _parentAccessObject;
			}
		}

        /// <summary>
        /// Gets the stage identifier.
        /// </summary>
		public int StageId => Stage?.Id ?? 0;

        /// <summary>
        /// Gets the access command type.
        /// </summary>
        public AccessCommandType CommandType { get; }

        /// <summary>
        /// Gets the access type.
        /// </summary>
        public AccessTypeID AccessTypeID { get; }

        /// <summary>
        /// Gets the access manager that associated with the objects inherited from.
        /// </summary>
		public AccessManager InheritAccess
		{
			get
			{
				if (_inheritAccessManager == null && Object != null)
				{
					if (HasParentAccessObject)
					{
                        // The parent lookup can return null, in which case nothing is cached and
                        // the lookup is tried again on the next read.
                        if (ParentAccessObject != null)
						    _inheritAccessManager = GetReferenceObjectAccess(ParentAccessObject, _options | AccessRightsLoadOptions.InheritedMode);
					}
					else
					{
						// Without a parent object, rights are inherited from the catalogue-wide
						// object rights.
						_inheritAccessManager = GetReferenceObjectAccess(Reference);
					}
				}

				return _inheritAccessManager;
			}
		}
		#endregion
	}
}
