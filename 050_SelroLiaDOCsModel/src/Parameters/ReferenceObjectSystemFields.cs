/*
 * Exposes the system fields of a reference object, such as identity, authorship, dates, stage,
 * revisions, design contexts, activity dates, structure types and instance data, on top of one
 * BaseObject, reading raw values from its ObjectInfo and RevisionInfo. Getters that return related
 * objects resolve an id through the connection's references and cache the result in a private
 * field. Many setters follow one sequence: check that the reference's ParameterGroup supports the
 * field, call SuperObject.ValidateChanging, return early on an unchanged value, write ObjectInfo,
 * set IsModified, then call RaiseParameterChanged with the old value. FillParameterValues
 * registers lazy getters per SystemParameterType under the same group flags. Reset,
 * ResetClientView, ResetStage and CheckStage let callers drop cached lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Access;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Credentials;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Signatures;
using SelroLia.DOCs.Model.Stages;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.References.StructureTypes;
using SelroLia.DOCs.Model.Internal;
using SignatureCollection = SelroLia.DOCs.Model.Signatures.SignatureCollection;
using Strings = SelroLia.DOCs.Resources.Strings;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;

namespace SelroLia.DOCs.Model.Parameters
{
	/// <summary>
	/// Системные поля объекта справочника.
	/// </summary>
	public sealed class ReferenceObjectSystemFields : SystemFieldCollection
	{
        /// <summary>
        /// The object whose ObjectInfo and RevisionInfo hold every value shown here; apart from the
        /// lookup caches below, this class keeps no field values of its own.
        /// </summary>
        private readonly BaseObject _baseObject;

        /// <summary>
        /// Caches of resolved related objects, each filled lazily by its getter. Author, Owner,
        /// OnBehalfOf, Credential, Editor and MasterServer compare the cached object with the
        /// current id on every read. ClientView and Stage are kept until Reset, ResetClientView,
        /// ResetStage or CheckStage clears them.
        /// </summary>
        private User _author;
        private UserReferenceObject _owner;
        private UserReferenceObject _onBehalfOf;
        private CredentialsReferenceObject _credential;
        private User _editor;
        private ClientView _clientView;
        private SchemeStage _stage;
        private SignatureCollection _signatures;
        private ReferenceObject _masterServer;

        /// <summary>
        /// Internal, so instances are created only within this assembly; the BaseObject is stored
        /// without a null check, and every member dereferences it.
        /// </summary>
        internal ReferenceObjectSystemFields
			(
				BaseObject baseObject
			)
		{
            _baseObject = baseObject;
		}

		/// <summary>
		/// Идентификатор объекта.
		/// </summary>
		public int Id => _baseObject.Id;

		/// <summary>
		/// Глобально уникальный идентификатор объекта.
		/// </summary>
		public Guid Guid => _baseObject.Guid;

		/// <summary>
		/// Имя автора.
		/// </summary>
		public string AuthorName => Author?.ToString();

		/// <summary>
		/// Идентификатор автора.
		/// </summary>
		public int AuthorId => _baseObject.ObjectInfo.AuthorId;

        /// <summary>
        /// Автор объекта.
        /// </summary>
        public User Author
		{
			get
			{
				// Looks the user up again when nothing is cached, when the cached user is no
				// longer actual, or when AuthorId differs from the cached user's id.
				if (_author == null || _author.IsNotActual || _author.SystemFields.Id != _baseObject.ObjectInfo.AuthorId)
				{
					// The lookup result is cast with as, so a users-reference object that is not a
					// User yields null, just like an id that is not found.
					_author = _baseObject.Reference.Connection.References.Users.Find(_baseObject.ObjectInfo.AuthorId) as User;

					if (_author == null)
                    {
                        // An author that cannot be resolved is written back as id 0 without
                        // setting IsModified; while _author stays null, each read repeats the
                        // lookup, now with id 0.
                        _baseObject.ObjectInfo.AuthorId = 0;
                    }
				}

				return _author;
			}
			set
			{
                // Only administrators may change the author, and only on objects that are newly
                // added or whose ObjectInfo is partial; both checks run before ValidateChanging
                // and before the null check on value.
                if (!_baseObject.Reference.Connection.IsAdministrator)
                {
                    throw new AccessDeniedException(Strings.Messages.ChangeAuthorAccessDeniedError, FaultType.AccessDenied);
                }

                if (!_baseObject.IsAdded && !_baseObject.ObjectInfo.Partial)
                {
                    throw new InvalidOperationException(Strings.Messages.ChangeAuthorAllowedOnlyForAddedObjectsError);
                }

                _baseObject.SuperObject.ValidateChanging();

                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                // Reading Author here may trigger a lookup; the resolved previous user is what
                // handlers of the change event receive.
                User oldValue = Author;

                if (oldValue == value)
                {
                    return;
                }

                _author = value;
                // From here on, AuthorId and the getter's id comparison read this stored id.
                _baseObject.ObjectInfo.AuthorId = _author.Id;
                _baseObject.IsModified = true;

                // The event carries the ParameterValue that the group maps to
                // SystemParameterType.Author, plus the previous user, so handlers can compare old
                // and new values.
                _baseObject.SuperObject.RaiseParameterChanged(_baseObject.SuperObject.ParameterValues[_baseObject.Reference.ParameterGroup[SystemParameterType.Author]], oldValue);
			}
		}

		/// <summary>
		/// Идентификатор владельца объекта.
		/// </summary>
		public int OwnerId => _baseObject.ObjectInfo.OwnerId;

		/// <summary>
		/// Владелец объекта.
		/// </summary>
		public UserReferenceObject Owner
		{
			get
			{
				// Same cache rule as Author, but compared through the cached object's Id, with no
				// cast, and with no reset of OwnerId when nothing is found.
				if (_owner == null || _owner.IsNotActual || _owner.Id != _baseObject.ObjectInfo.OwnerId)
				{
					_owner = _baseObject.Reference.Connection.References.Users.Find(_baseObject.ObjectInfo.OwnerId);
				}

				return _owner;
			}
		}

		/// <summary>
		/// Идентификатор объекта-пользователя, от имени которого была создана ссылка.
		/// </summary>
		public int OnBehalfOfId => _baseObject.SuperObject.IsNew ? 0 : _baseObject.ObjectInfo.OnBehalfOf;

        /// <summary>
        /// Объект-пользователь, от имени которого была создана ссылка.
        /// </summary>
        public UserReferenceObject OnBehalfOf
		{
			get
			{
				// Unlike OnBehalfOfId, which reports 0 for new objects, this getter does not check
				// IsNew and resolves whatever ObjectInfo.OnBehalfOf holds.
				if (_onBehalfOf == null || _onBehalfOf.IsNotActual || _onBehalfOf.Id != _baseObject.ObjectInfo.OnBehalfOf)
				{
					_onBehalfOf = _baseObject.Reference.Connection.References.Users.Find(_baseObject.ObjectInfo.OnBehalfOf);
				}

				return _onBehalfOf;
			}
		}

		/// <summary>
		/// Идентификатор настроек доступа к отчёту.
		/// </summary>
		public int CredentialId => _baseObject.ObjectInfo.CredentialId;

        /// <summary>
        /// Настройки доступа к отчёту.
        /// </summary>
        public CredentialsReferenceObject Credential
		{
			get
			{
				// New objects return null before the cache is consulted; for saved objects the
				// cache rule matches Owner's, using the credentials reference.
				if (_baseObject.SuperObject.IsNew)
				{
					return null;
				}

				if (_credential == null || _credential.IsNotActual || _credential.Id != _baseObject.ObjectInfo.CredentialId)
				{
					_credential = _baseObject.Reference.Connection.References.Credentials.Find(_baseObject.ObjectInfo.CredentialId);
				}

				return _credential;
			}
		}

		/// <summary>
		/// Дата создания объекта.
		/// </summary>
		public DateTime CreationDate
		{
			get => _baseObject.ObjectInfo.CreationDate;
			set
			{
	            // Same administrator and added-or-partial preconditions as the author setter.
	            if (!_baseObject.Reference.Connection.IsAdministrator)
	            {
	                throw new AccessDeniedException(Strings.Messages.ChangeCreateDateAccessDeniedError, FaultType.AccessDenied);
	            }

                if (!_baseObject.IsAdded && !_baseObject.ObjectInfo.Partial)
                {
                    throw new InvalidOperationException(Strings.Messages.ChangeCreateDateAllowedOnlyForAddedObjectsError);
                }

                DateTime oldValue = CreationDate;

                // Here the unchanged-value check comes before ValidateChanging, so assigning the
                // current date returns without that validation running.
                if (oldValue == value)
                {
                    return;
                }

                _baseObject.SuperObject.ValidateChanging();

                _baseObject.ObjectInfo.CreationDate = value;
                _baseObject.IsModified = true;

                // The old date is boxed into the event so handlers see both values.
                _baseObject.SuperObject.RaiseParameterChanged(_baseObject.SuperObject.ParameterValues[_baseObject.Reference.ParameterGroup[SystemParameterType.CreationDate]], oldValue);
			}
		}

        /// <summary>
        /// Имя редактора объекта.
        /// </summary>
        public string EditorName => Editor?.ToString();
            
        /// <summary>
		/// Идентификатор редактора объекта.
		/// </summary>
		public int EditorId => _baseObject.ObjectInfo.EditorId;

		/// <summary>
		/// Редактор объекта.
		/// </summary>
		public User Editor
		{
			get
			{
				// Mirrors Author: a value that is missing or not a User is cached as null, and
				// EditorId is set to 0 in ObjectInfo without marking the object modified.
				if (_editor == null || _editor.IsNotActual || _editor.Id != _baseObject.ObjectInfo.EditorId)
				{
                    _editor = _baseObject.Reference.Connection.References.Users.Find(_baseObject.ObjectInfo.EditorId) as User;

                    if (_editor == null)
                    {
                        _baseObject.ObjectInfo.EditorId = 0;
                    }
				}

				return _editor;
			}
		}

		/// <summary>
		/// Дата последнего редактирования объекта.
		/// </summary>
		public DateTime EditDate => _baseObject.ObjectInfo.EditDate;

		/// <summary>
		/// Дата назначения объекта на стадию.
		/// </summary>
		public DateTime StageEditDate => _baseObject.ObjectInfo.StageEditDate;

		/// <summary>
		/// Версия.
		/// </summary>
		public int Version => _baseObject.ObjectInfo.Version;

		/// <summary>
		/// Получает значение, удалён ли документ в мусорную корзину.
		/// </summary>
		public bool Deleted => _baseObject.ObjectInfo.Deleted;

		/// <summary>
		/// Идентификатор клиентского представления объекта.
		/// </summary>
		public int ClientViewId => _baseObject.ObjectInfo.ClientViewId;

        /// <summary>
        /// Клиентское представление объекта.
        /// </summary>
        public ClientView ClientView
		{
			get
			{
				// Loaded once through Connection.Data.GetClientView when the id is positive. Later
				// id changes are not noticed until Reset or ResetClientView clears the cache, and
				// an id of 0 or below yields null.
				if (_clientView == null && _baseObject.ObjectInfo.ClientViewId > 0)
				{
					_clientView = _baseObject.Reference.Connection.Data.GetClientView(_baseObject.ObjectInfo.ClientViewId);
				}

				return _clientView;
			}
		}

		/// <summary>
		/// Номер объекта в родительском объекте.
		/// </summary>
		public int? Order
		{
			// Null unless the group supports ordering and the object has a parent, so root objects
			// report no order even when ObjectInfo holds one.
			get => _baseObject.Reference.ParameterGroup.SupportsOrder && _baseObject.Parent != null ? _baseObject.ObjectInfo.Order : new int?();
			set
			{
				ParameterGroup parameterGroup = _baseObject.Reference.ParameterGroup;

				// Unsupported ordering throws before the null check, and a null value is rejected
				// instead of clearing the order.
				if (!parameterGroup.SupportsOrder)
				{
					throw new NotSupportedException();
				}

				if (value == null)
				{
					throw new ArgumentNullException(nameof(value));
				}

				// Order is read through the getter, so the setter relies on the object having a
				// parent; without one, the getter returns null and Value throws
				// InvalidOperationException.
				int oldValue = Order.Value;

				if (oldValue == value)
				{
					return;
				}

				// Reference objects hand reordering to Reference.SetObjectsOrder with the new
				// position and do not mark themselves modified or raise the event here.
				// One-to-many table rows store the number locally and go through the usual change
				// path, and any other group kind is refused.
				if (parameterGroup.IsReference)
				{
					_baseObject.Reference.SetObjectsOrder(_baseObject.SuperObject, value.Value);
				}
				else if (parameterGroup.IsTableOneToMany)
				{
					_baseObject.SuperObject.ValidateChanging();

					_baseObject.ObjectInfo.Order = value.Value;
					_baseObject.IsModified = true;

					// The event is looked up through the same parameterGroup captured above.
					_baseObject.SuperObject.RaiseParameterChanged(_baseObject.SuperObject.ParameterValues[parameterGroup[SystemParameterType.Order]], oldValue);
				}
				else
				{
					throw new InvalidOperationException(Strings.Messages.ChangeOrderDisallowError);
				}
			}
		}

        /// <summary>
        /// Идентификатор стадии, в которой находится объект.
        /// </summary>
        public int StageId => _baseObject.ObjectInfo.StageId;

        /// <summary>
        /// Стадия, в которой находится объект.
        /// </summary>
        public SchemeStage Stage
        {
            get
            {
                // Resolved once from the stages of the class's scheme. A class without a scheme,
                // or a StageId absent from it, sets StageId to 0, so the lookup is not repeated on
                // later reads.
                if (_stage == null && _baseObject.ObjectInfo.StageId > 0)
                {
                    _stage = _baseObject.SuperObject.Class.Scheme?.Stages.FirstOrDefault(s => s.Id == _baseObject.ObjectInfo.StageId);

                    if (_stage == null)
                    {
                        _baseObject.ObjectInfo.StageId = 0;
                    }
                }

                return _stage;
            }
        }
        
		/// <summary>
		/// Получает значение, привязан ли объект к номенклатуре.
		/// </summary>
		[Obsolete("Use direct link to reference if exists")]
		public bool IsLinkedToNomenclature => _baseObject.Reference.ParameterGroup.SupportsNomenclature && _baseObject.ObjectInfo.LinkedObjectId > 0;

		/// <summary>
		/// Получает или задает глобально уникальный идентификатор логического объекта.
		/// </summary>
		public Guid LogicalObjectGuid
		{
			// Objects without RevisionInfo report Guid.Empty.
			get => _baseObject.RevisionInfo?.LogicalObjectGuid ?? Guid.Empty;

			set
			{
				if (!_baseObject.Reference.ParameterGroup.SupportsRevisions)
				{
					throw new InvalidOperationException(string.Format(Strings.Messages.ReferenceNotSupportRevisionsError, _baseObject.Reference));
				}

				_baseObject.SuperObject.ValidateChanging();

				// Guid.Empty is refused with ArgumentNullException, since the getter uses it to
				// mean that there is no logical object.
				if (value == Guid.Empty)
				{
					throw new ArgumentNullException(nameof(value));
				}

				// RevisionInfo is dereferenced directly, so this setter relies on RevisionInfo
				// existing whenever the group supports revisions.
				if (_baseObject.RevisionInfo.LogicalObjectGuid == value)
				{
					return;
				}

				// The previous GUID is kept in OldLogicalObjectGuid and
				// IsModifiedLogicalObjectGuid flags the change; revision fields raise no
				// parameter-changed event.
				_baseObject.RevisionInfo.OldLogicalObjectGuid = _baseObject.RevisionInfo.LogicalObjectGuid;
				_baseObject.RevisionInfo.LogicalObjectGuid = value;
				_baseObject.RevisionInfo.IsModifiedLogicalObjectGuid = true;
				_baseObject.IsModified = true;
			}
		}

		/// <summary>
		/// Получает или задает имя версии (ревизии) объекта.
		/// </summary>
		public string RevisionName
		{
			get => _baseObject.RevisionInfo?.RevisionName;

			set
			{
				if (!_baseObject.Reference.ParameterGroup.SupportsRevisions)
				{
					throw new InvalidOperationException(string.Format(Strings.Messages.ReferenceNotSupportRevisionsError, _baseObject.Reference));
				}

				_baseObject.SuperObject.ValidateChanging();

				// Null is refused in every case, while an empty name is accepted only for a
				// revisions container. Example: setting "" on a container stores it, but on an
				// ordinary revision it throws ArgumentNullException.
				if (value == null || (value.Length == 0 && !IsRevisionsContainer))
				{
					throw new ArgumentNullException(nameof(value));
				}

				if (_baseObject.RevisionInfo.RevisionName == value)
				{
					return;
				}

				_baseObject.RevisionInfo.RevisionName = value;
				// The per-field flag marks the name as changed separately from the object's
				// general IsModified.
				_baseObject.RevisionInfo.IsModifiedRevisionName = true;
				_baseObject.IsModified = true;
			}
		}

		/// <summary>
		/// Получает значение имени версии (ревизии), которая находится в промышленной версии.
		/// </summary>
		public string LastRevisionName
		{
			get => _baseObject.RevisionInfo?.LastRevisionName;
			// Internal setter; it accepts null, sets only the general IsModified with no per-field
			// flag, and raises no event.
			internal set
			{
				if (!_baseObject.Reference.ParameterGroup.SupportsRevisions)
				{
					throw new InvalidOperationException(string.Format(Strings.Messages.ReferenceNotSupportRevisionsError, _baseObject.Reference));
				}
				
				_baseObject.SuperObject.ValidateChanging();

				if (_baseObject.RevisionInfo.LastRevisionName == value)
				{
					return;
				}

				_baseObject.RevisionInfo.LastRevisionName = value;
				_baseObject.IsModified = true;
			}
		}

		/// <summary>
		/// Получает или задает имя версии, которая перед этой была промышленной.
		/// </summary>
		public string SourceRevisionName
		{
			get => _baseObject.RevisionInfo?.SourceRevisionName;

			// Same rules as the LastRevisionName setter: internal, null allowed, no per-field flag
			// and no event.
			internal set
			{
				if (!_baseObject.Reference.ParameterGroup.SupportsRevisions)
				{
					throw new InvalidOperationException(string.Format(Strings.Messages.ReferenceNotSupportRevisionsError, _baseObject.Reference));
				}

				_baseObject.SuperObject.ValidateChanging();

				if (_baseObject.RevisionInfo.SourceRevisionName == value)
				{
					return;
				}

				_baseObject.RevisionInfo.SourceRevisionName = value;
				_baseObject.IsModified = true;
			}
		}

		/// <summary>
		/// Получает или задает значение, является ли данная версия актуальной. В каждом логическом объекте может быть только одна актуальная версия объекта.
		/// Только администраторы системы могут устанавливать это значение.
		/// <para>Если вы попытаетесь установить значение актуальности для версии пользователем, не являющимся администратором, то будет сгенерировано исключение <see cref="AccessDeniedException"/>.
		/// Этот же класс исключения будет сгенерирован при попытке установить актуальность версии для удалённого объекта.</para>
		/// </summary>
		public bool IsActualRevision
		{
			// False when the object has no RevisionInfo.
			get => _baseObject.RevisionInfo?.IsActualRevision ?? false;

			set
			{
				if (!_baseObject.Reference.ParameterGroup.SupportsRevisions)
				{
					throw new InvalidOperationException(string.Format(Strings.Messages.ReferenceNotSupportRevisionsError, _baseObject.Reference));
				}

				// Новые локальные версии, созданные под другим DesignContext, должны быть актуальны.
				if (_baseObject.SuperObject.IsNew && DesignContextId > 0)
				{
					// This branch runs before the administrator check and only updates the local
					// flag, without contacting the server or setting IsModified.
					_baseObject.RevisionInfo.IsActualRevision = value;
					return;
				}

				if (!_baseObject.Reference.Connection.IsAdministrator)
				{
					throw new AccessDeniedException(Strings.Messages.ChangeActualRevisionAccessDeniedError, FaultType.AccessDenied);
				}

				// For saved objects an unchanged value returns before any server call.
				if (_baseObject.RevisionInfo.IsActualRevision == value)
				{
					return;
				}

				// The change goes to the server at once through SetRevisionActuality instead of
				// waiting for a save; the local flag follows only when the server returns true, so
				// a false result leaves the property unchanged and throws nothing.
				if (_baseObject.Reference.Connection.Server.SetRevisionActuality(_baseObject.Reference.Id, _baseObject.Id, value))
				{
					_baseObject.RevisionInfo.IsActualRevision = value;
				}
			}
		}

		/// <summary>
		/// Получает или задает дату начала действия объекта.
		/// </summary>
		public DateTime? StartDate
		{
			get => _baseObject.ObjectInfo.StartDate;
			set
			{
				if (!_baseObject.Reference.ParameterGroup.SupportsActivityDates)
				{
					throw new InvalidOperationException(string.Format(Strings.Messages.ReferenceNotSupportActivityDates, _baseObject.Reference));
				}

                // Complex hierarchies carry no activity dates, which matches FillParameterValues
                // registering StartDate and EndDate only for other hierarchy types.
                if (_baseObject.Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Complex)
                {
                    throw new InvalidOperationException(string.Format(Strings.Messages.ComplexHierarchyReferenceDoesNotContainParameterError, Strings.Texts.StartDateText));
                }
                
				_baseObject.SuperObject.ValidateChanging();

				DateTime? oldValue = StartDate;

				// Nullable.Equals treats two nulls as equal, so clearing an already empty date
				// does nothing, while a null and a date count as different.
				if (Nullable.Equals(oldValue, value))
				{
					return;
				}

				_baseObject.ObjectInfo.StartDate = value;
				_baseObject.IsModified = true;

				_baseObject.SuperObject.RaiseParameterChanged(_baseObject.SuperObject.ParameterValues[_baseObject.Reference.ParameterGroup[SystemParameterType.StartDate]], oldValue);
			}
		}

		/// <summary>
		/// Получает или задает дату окончания действия объекта.
		/// </summary>
		public DateTime? EndDate
		{
			get => _baseObject.ObjectInfo.EndDate;
			set
			{
				if (!_baseObject.Reference.ParameterGroup.SupportsActivityDates)
				{
					throw new InvalidOperationException(string.Format(Strings.Messages.ReferenceNotSupportActivityDates, _baseObject.Reference));
				}

                // Same rules as StartDate, with the end-date text in the complex-hierarchy
                // message.
                if (_baseObject.Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Complex)
                {
                    throw new InvalidOperationException(string.Format(Strings.Messages.ComplexHierarchyReferenceDoesNotContainParameterError, Strings.Texts.EndDateText));
                }

                _baseObject.SuperObject.ValidateChanging();

				DateTime? oldValue = EndDate;

				if (Nullable.Equals(oldValue, value))
				{
					return;
				}

				_baseObject.ObjectInfo.EndDate = value;
				_baseObject.IsModified = true;

				_baseObject.SuperObject.RaiseParameterChanged(_baseObject.SuperObject.ParameterValues[_baseObject.Reference.ParameterGroup[SystemParameterType.EndDate]], oldValue);
			}
		}

		internal SignatureCollection Signatures
		{
			get
			{
				// Null for groups without signature support; otherwise one collection per
				// instance, created on first access for the SuperObject and discarded by Reset.
				if (!_baseObject.Reference.ParameterGroup.SupportsSignature)
				{
					return null;
				}

				return _signatures ?? (_signatures = new SignatureCollection(_baseObject.SuperObject));
			}
		}

		/// <summary>
		/// Идентификатор дизайн контекста.
		/// </summary>
		public int DesignContextId
		{
			get => _baseObject.ObjectInfo.DesignContextId;
			set
			{
				// The design-context fields share one pattern: the group must support design
				// contexts, ValidateChanging runs before the equality check, and a real change
				// raises the event with the old value.
				if (!_baseObject.Reference.ParameterGroup.SupportsDesignContexts)
				{
					throw new InvalidOperationException(string.Format(Strings.Messages.ReferenceNotSupportDesignContexts, _baseObject.Reference));
				}

				_baseObject.SuperObject.ValidateChanging();

				int oldValue = DesignContextId;

				if (oldValue == value)
				{
					return;
				}

				_baseObject.ObjectInfo.DesignContextId = value;
				_baseObject.IsModified = true;

				_baseObject.SuperObject.RaiseParameterChanged(_baseObject.SuperObject.ParameterValues[_baseObject.Reference.ParameterGroup[SystemParameterType.DesignContextId]], oldValue);
			}
		}

		/// <summary>
		/// Идентификатор оригинального объекта.
		/// </summary>
		public int OriginalId
		{
			get => _baseObject.ObjectInfo.OriginalId;
			set
			{
				// Same sequence as DesignContextId, for the id of the source object.
				if (!_baseObject.Reference.ParameterGroup.SupportsDesignContexts)
				{
					throw new InvalidOperationException(string.Format(Strings.Messages.ReferenceNotSupportDesignContexts, _baseObject.Reference));
				}

				_baseObject.SuperObject.ValidateChanging();

				int oldValue = OriginalId;

				if (oldValue == value)
				{
					return;
				}

				_baseObject.ObjectInfo.OriginalId = value;
				_baseObject.IsModified = true;

				_baseObject.SuperObject.RaiseParameterChanged(_baseObject.SuperObject.ParameterValues[_baseObject.Reference.ParameterGroup[SystemParameterType.OriginalId]], oldValue);
			}
		}

		/// <summary>
		/// Получает или задает признак удалённого объекта в дизайн контексте.
		/// </summary>
		public bool DeletedInDesignContext
		{
			get => _baseObject.ObjectInfo.DeletedInDesignContext;
			set
			{
				if (!_baseObject.Reference.ParameterGroup.SupportsDesignContexts)
				{
					throw new InvalidOperationException(string.Format(Strings.Messages.ReferenceNotSupportDesignContexts, _baseObject.Reference));
				}

				_baseObject.SuperObject.ValidateChanging();

				bool oldValue = DeletedInDesignContext;

				if (oldValue == value)
				{
					return;
				}

				_baseObject.ObjectInfo.DeletedInDesignContext = value;
				_baseObject.IsModified = true;

				_baseObject.SuperObject.RaiseParameterChanged(_baseObject.SuperObject.ParameterValues[_baseObject.Reference.ParameterGroup[SystemParameterType.DeletedInDesignContext]], oldValue);
			}
		}

		/// <summary>
		/// Получает или задает конфликт объекта дизайн контекста.
		/// </summary>
		public ConflictWithOriginal ConflictWithOriginal
		{
			get => _baseObject.ObjectInfo.ConflictWithOriginal;
			set
			{
				if (!_baseObject.Reference.ParameterGroup.SupportsDesignContexts)
				{
					throw new InvalidOperationException(string.Format(Strings.Messages.ReferenceNotSupportDesignContexts, _baseObject.Reference));
				}

				_baseObject.SuperObject.ValidateChanging();

				ConflictWithOriginal oldValue = ConflictWithOriginal;

				if (oldValue == value)
				{
					return;
				}

				_baseObject.ObjectInfo.ConflictWithOriginal = value;
				_baseObject.IsModified = true;

				_baseObject.SuperObject.RaiseParameterChanged(_baseObject.SuperObject.ParameterValues[_baseObject.Reference.ParameterGroup[SystemParameterType.ConflictWithOriginal]], oldValue);
			}
		}
		
		/// <summary>
		/// Идентификатор сервера мастер-данных.
		/// </summary>
		public int MasterServerId => _baseObject.ObjectInfo.MasterServerId;

        /// <summary>
        /// Сервер мастер-данных.
        /// </summary>
        public ReferenceObject MasterServer
		{
			get
            {
                int masterServerId = _baseObject.ObjectInfo.MasterServerId;

                // An id of 0 or below means there is no master server, and null is returned
                // without touching the cache.
                if (masterServerId <= 0)
                {
                    return null;
                }

                if (_masterServer == null || _masterServer.IsNotActual || _masterServer.Id != masterServerId)
                {
                    // When the connection has no master-data servers reference, the conditional
                    // access yields null and nothing is cached, so the next read tries again.
                    _masterServer = _baseObject.Reference.Connection.References.MasterDataServers?.Find(masterServerId);
                }

                return _masterServer;
            }
        }

        /// <summary>
        /// Является ли элемент контейнером ревизий.
        /// </summary>
        public bool IsRevisionsContainer
        {
            get => _baseObject.RevisionInfo?.IsRevisionsContainer ?? false;
            set
            {
                if (!_baseObject.Reference.ParameterGroup.SupportsRevisions)
                {
                    throw new InvalidOperationException(string.Format(Strings.Messages.ReferenceNotSupportRevisionsError, _baseObject.Reference));
                }

                // Смена объекта справочникам на контейнер ревизий доступна только для элементов, которые ещё не отправлены на сервер
                if (!_baseObject.SuperObject.IsNew)
                {
                    // The assignment is silently ignored instead of rejected; for new objects the
                    // change is neither marked modified nor announced.
                    return;
                }

                _baseObject.RevisionInfo.IsRevisionsContainer = value;
            }
        }
 
        /// <inheritdoc cref="ObjectInfo.StructureTypeId"/>
        public int StructureTypeId => _baseObject.ObjectInfo.StructureTypeId;

        /// <inheritdoc cref="ObjectInfo.StructureTypeId"/>
        public StructureTypesReferenceObject StructureType
		{
			get
			{
                // Uses the same condition as GetStructureTypeAsync and as the StructureTypeId
                // registration in FillParameterValues.
                if (!ObjectHaveStructureTypeSystemParameter())
                {
                    return null;
                }

                StructureTypesReference structureTypeReference = _baseObject.Reference.Connection.References.StructureTypes;

				// No cache: every read searches the structure-types reference, and a missing
				// reference yields null.
				return structureTypeReference?.Find(StructureTypeId);
			}
		}

		/// <summary>
		/// Asynchronous twin of StructureType. It returns null without awaiting when the group
		/// lacks the parameter or the connection has no structure-types reference, and
		/// ConfigureAwait(false) avoids resuming on the caller's context.
		/// </summary>
		public async ValueTask<StructureTypesReferenceObject> GetStructureTypeAsync(CancellationToken token = default(CancellationToken))
		{
            StructureTypesReference structureTypeReference = _baseObject.Reference.Connection.References.StructureTypes;

			return ObjectHaveStructureTypeSystemParameter()
                && structureTypeReference != null
                    ? await structureTypeReference.FindAsync(StructureTypeId, token).ConfigureAwait(false)
				    : null;
        }

		private bool ObjectHaveStructureTypeSystemParameter()
		{
			var parameterGroup = _baseObject.Reference.ParameterGroup;

            // True only when the group supports structure types and its hierarchy is not complex.
            return parameterGroup.SupportsStructureTypes && parameterGroup.HierarchyType != ReferenceHierarchyType.Complex;
        }

		/// <inheritdoc cref="ObjectInfo.InstanceGroupGuid"/>
		public Guid InstanceGroupGuid
		{
			get => _baseObject.ObjectInfo.InstanceGroupGuid;
			set
			{
				// Instance fields require both the objects-instances implementation and
				// structure-type support, the same pair FillParameterValues uses to register them.
				if (!_baseObject.Reference.ParameterGroup.IsObjectsInstancesImpl || !_baseObject.Reference.ParameterGroup.SupportsStructureTypes)
				{
					throw new InvalidOperationException(string.Format(Strings.Messages.ReferenceNotSupportsInstancesAndStructureTypesErrorMessage, _baseObject.Reference));
				}

				_baseObject.SuperObject.ValidateChanging();

				Guid oldValue = InstanceGroupGuid;

				if (oldValue == value)
				{
					return;
				}

				_baseObject.ObjectInfo.InstanceGroupGuid = value;
				_baseObject.IsModified = true;

				_baseObject.SuperObject.RaiseParameterChanged(_baseObject.SuperObject.ParameterValues[_baseObject.Reference.ParameterGroup[SystemParameterType.InstanceGroupGuid]], oldValue);
			}
		}

		/// <summary>
		/// Тип сопоставления экземпляров.
		/// </summary>
		public InstancesMappingType InstanceMappingType
		{
			get => _baseObject.ObjectInfo.InstanceMappingType;
			set
			{
				if (!_baseObject.Reference.ParameterGroup.IsObjectsInstancesImpl || !_baseObject.Reference.ParameterGroup.SupportsStructureTypes)
				{
					throw new InvalidOperationException(string.Format(Strings.Messages.ReferenceNotSupportsInstancesAndStructureTypesErrorMessage, _baseObject.Reference));
				}

				_baseObject.SuperObject.ValidateChanging();

				InstancesMappingType oldValue = InstanceMappingType;

				if (oldValue == value)
				{
					return;
				}

				_baseObject.ObjectInfo.InstanceMappingType = value;
				_baseObject.IsModified = true;

				_baseObject.SuperObject.RaiseParameterChanged(_baseObject.SuperObject.ParameterValues[_baseObject.Reference.ParameterGroup[SystemParameterType.InstanceMappingType]], oldValue);
			}
		}

		/// <summary>
		/// Последовательные номера экземпляров.
		/// </summary>
		public string InstanceSequenceNumbers
		{
			get => _baseObject.ObjectInfo.InstanceSequenceNumbers;
			set
			{
				if (!_baseObject.Reference.ParameterGroup.IsObjectsInstancesImpl || !_baseObject.Reference.ParameterGroup.SupportsStructureTypes)
				{
					throw new InvalidOperationException(string.Format(Strings.Messages.ReferenceNotSupportsInstancesAndStructureTypesErrorMessage, _baseObject.Reference));
				}

				_baseObject.SuperObject.ValidateChanging();

				string oldValue = InstanceSequenceNumbers;

				// Strings are compared by value with ==, so equal text, including two nulls,
				// counts as unchanged.
				if (oldValue == value)
				{
					return;
				}

				_baseObject.ObjectInfo.InstanceSequenceNumbers = value;
				_baseObject.IsModified = true;

				_baseObject.SuperObject.RaiseParameterChanged(_baseObject.SuperObject.ParameterValues[_baseObject.Reference.ParameterGroup[SystemParameterType.InstanceSequenceNumbers]], oldValue);
			}
		}

		/// <summary>
		/// Отображать в спецификации всех объектов с такой группой сходства.
		/// </summary>
		public bool IsStandaloneProduct
		{
			get => _baseObject.ObjectInfo.IsStandaloneProduct;
			set
			{
				// Unlike the other instance fields, this one needs only SupportsObjectsInstances.
				if (!_baseObject.Reference.ParameterGroup.SupportsObjectsInstances)
				{
					throw new InvalidOperationException(string.Format(Strings.Messages.ReferenceNotSupportsObjectInstances, _baseObject.Reference));
				}

				_baseObject.SuperObject.ValidateChanging();

				bool currentValue = IsStandaloneProduct;

				if (currentValue == value)
				{
					return;
				}

				_baseObject.ObjectInfo.IsStandaloneProduct = value;
				_baseObject.IsModified = true;

                _baseObject.SuperObject.RaiseParameterChanged(_baseObject.SuperObject.ParameterValues[_baseObject.Reference.ParameterGroup[SystemParameterType.IsStandaloneProduct]], currentValue);
			}
		}

		internal void CheckStage()
		{
			// Drops the cached stage when ObjectInfo now names another stage, so the next Stage
			// read resolves it again; a matching or empty cache is left alone.
			if (_stage != null && _stage.Id != _baseObject.ObjectInfo.StageId)
			{
				_stage = null;
			}
		}

		protected override void FillParameterValues(Dictionary<SystemParameterType, Func<object>> parameterValues)
		{
            // Each entry is a closure over this instance, so a read returns the value current at
            // that moment instead of a snapshot. Dictionary.Add throws on a repeated key, and each
            // key below is added at most once.
            parameterValues.Add(SystemParameterType.ObjectId, () => Id);
            parameterValues.Add(SystemParameterType.Guid, () => Guid);
            parameterValues.Add(SystemParameterType.Author, () => Author);
            parameterValues.Add(SystemParameterType.CreationDate, () => CreationDate);
            parameterValues.Add(SystemParameterType.Editor, () => Editor);
            parameterValues.Add(SystemParameterType.EditDate, () => EditDate);
            parameterValues.Add(SystemParameterType.ClientView, () => ClientView);
            parameterValues.Add(SystemParameterType.Version, () => Version);
            parameterValues.Add(SystemParameterType.Stage, () => Stage);
            parameterValues.Add(SystemParameterType.StageEditDate, () => StageEditDate);
            parameterValues.Add(SystemParameterType.MasterServer, () => MasterServer);

            // One-to-many table rows get no OnBehalfOf or credential entries.
            if (!_baseObject.Reference.ParameterGroup.IsTableOneToMany)
            {
                parameterValues.Add(SystemParameterType.OnBehalfOf, () => OnBehalfOf);
                parameterValues.Add(SystemParameterType.CredentialId, () => Credential);
            }

            // Parent is exposed only for simple hierarchies.
            if (_baseObject.Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Simple)
            {
                parameterValues.Add(SystemParameterType.Parent, () => _baseObject.SuperObject.Parent);
            }

            if (_baseObject.Reference.ParameterGroup.SupportsClasses)
            {
                parameterValues.Add(SystemParameterType.Class, () => _baseObject.SuperObject.Class);
            }

            if (_baseObject.Reference.ParameterGroup.SupportsOrder)
            {
                parameterValues.Add(SystemParameterType.Order, () => Order);
            }

            // Deleted and the revision fields are gated by flags of the ReferenceGroup; the other
            // entries use the ParameterGroup.
            if (_baseObject.Reference.ParameterGroup.ReferenceGroup.SupportsRecycleBin)
            {
                parameterValues.Add(SystemParameterType.Deleted, () => Deleted);
            }

            if (_baseObject.Reference.ParameterGroup.SupportsOwner)
            {
                parameterValues.Add(SystemParameterType.Owner, () => Owner);
            }

            if (_baseObject.Reference.ParameterGroup.ReferenceGroup.SupportsRevisions)
            {
                parameterValues.Add(SystemParameterType.LogicalObjectGuid, () => LogicalObjectGuid);
                parameterValues.Add(SystemParameterType.RevisionName, () => RevisionName);
                parameterValues.Add(SystemParameterType.LastRevisionName, () => LastRevisionName);
                parameterValues.Add(SystemParameterType.IsActualRevision, () => IsActualRevision);
                parameterValues.Add(SystemParameterType.SourceRevisionName, () => SourceRevisionName);
                parameterValues.Add(SystemParameterType.IsRevisionsContainer, () => IsRevisionsContainer);
            }

            if (_baseObject.Reference.ParameterGroup.SupportsDesignContexts
                && _baseObject.Reference.ParameterGroup.HierarchyType != ReferenceHierarchyType.Complex)
            {
                parameterValues.Add(SystemParameterType.DesignContextId, () => DesignContextId);
                parameterValues.Add(SystemParameterType.OriginalId, () => OriginalId);
                parameterValues.Add(SystemParameterType.DeletedInDesignContext, () => DeletedInDesignContext);
                parameterValues.Add(SystemParameterType.ConflictWithOriginal, () => ConflictWithOriginal);
            }

            if (_baseObject.Reference.ParameterGroup.SupportsActivityDates && _baseObject.Reference.ParameterGroup.HierarchyType != ReferenceHierarchyType.Complex)
            {
                parameterValues.Add(SystemParameterType.StartDate, () => StartDate);
                parameterValues.Add(SystemParameterType.EndDate, () => EndDate);
            }
            
            if (_baseObject.Reference.ParameterGroup.SupportsStructureTypes && _baseObject.Reference.ParameterGroup.HierarchyType != ReferenceHierarchyType.Complex)
            {
                parameterValues.Add(SystemParameterType.StructureTypeId, () => StructureTypeId);
            }

			// Instance fields need both structure types and the instances implementation, while
			// IsStandaloneProduct below needs only SupportsObjectsInstances.
			if (_baseObject.Reference.ParameterGroup.SupportsStructureTypes && _baseObject.Reference.ParameterGroup.IsObjectsInstancesImpl)
			{
				parameterValues.Add(SystemParameterType.InstanceGroupGuid, () => InstanceGroupGuid);
				parameterValues.Add(SystemParameterType.InstanceSequenceNumbers, () => InstanceSequenceNumbers);
				parameterValues.Add(SystemParameterType.InstanceMappingType, () => InstanceMappingType);
			}

			if (_baseObject.Reference.ParameterGroup.SupportsObjectsInstances)
			{
				parameterValues.Add(SystemParameterType.IsStandaloneProduct, () => IsStandaloneProduct);
			}
        }

		/// <summary>
		/// Clears the author, editor, client view, stage and signature caches. The owner,
		/// on-behalf-of, credential and master-server caches are kept, and their getters revalidate
		/// them by id and IsNotActual.
		/// </summary>
		internal override void Reset()
		{
            _author = null;
            _editor = null;
            _clientView = null;
            _stage = null;
            _signatures = null;
		}

        /// <summary>
        /// Forces the next ClientView read to load again, because its getter never compares ids.
        /// </summary>
        internal void ResetClientView()
        {
            _clientView = null;
        }

        /// <summary>
        /// Forces the next Stage read to search the scheme again.
        /// </summary>
        internal void ResetStage()
        {
            _stage = null;
        }

        /// <summary>
        /// Replaces all revision data in one call, bypassing the capability checks and
        /// ValidateChanging that the setters use. It requires RevisionInfo and lastRevisionName to
        /// be non-null.
        /// </summary>
        internal void ResetRevisionData(Guid logicalObjectGuid, string revisionName, string sourceRevisionName, string lastRevisionName)
        {
            _baseObject.RevisionInfo.OldLogicalObjectGuid = _baseObject.RevisionInfo.LogicalObjectGuid;
            _baseObject.RevisionInfo.LogicalObjectGuid = logicalObjectGuid;
            _baseObject.RevisionInfo.RevisionName = revisionName;
            _baseObject.RevisionInfo.SourceRevisionName = sourceRevisionName;
            // The object counts as the last revision when the culture-sensitive string CompareTo
            // finds the names equal, and LastRevisionName is then stored as null. Example: last
            // "B" with revision "B" gives true and null; last "C" with revision "B" gives false
            // and "C".
            _baseObject.RevisionInfo.IsLastRevision = lastRevisionName.CompareTo(revisionName) == 0;
            _baseObject.RevisionInfo.LastRevisionName = _baseObject.RevisionInfo.IsLastRevision ? null : lastRevisionName;
            // Both per-field flags are set, matching what the RevisionName and LogicalObjectGuid
            // setters would set on a change.
            _baseObject.RevisionInfo.IsModifiedRevisionName = true;
            _baseObject.RevisionInfo.IsModifiedLogicalObjectGuid = true;
            _baseObject.IsModified = true;
        }
    }
}
