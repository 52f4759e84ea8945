using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Licensing;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.RPC.Client;
using Messages = SelroLia.DOCs.Resources.Strings.Messages;
using Strings = SelroLia.DOCs.Resources.Strings.Texts;

namespace SelroLia.DOCs.Model.Access
{
	/// <summary>
	/// Группа доступа к системе.
	/// </summary>
	public class AccessGroup : StateGuidDomainObject, IEnumerable<AccessGroupCommand>
	{
		private readonly List<AccessGroupCommand> _commands = new List<AccessGroupCommand>();
		private AccessType _type;
		private SelroLia.DOCs.Data.AccessGroup _source;
		private SelroLia.DOCs.Data.AccessGroup _backup;

		/// <summary>
		/// Создаёт новый объект группы доступа и регистрирует его на сервере.
		/// </summary>
		/// <param name="connection">Подключение к серверу.</param>
		/// <exception cref="ArgumentNullException">Параметр <paramref name="connection"/> не определён.</exception>
		/// <exception cref="InvalidOperationException">Нет лицензии на создание групп доступа.</exception>
		public AccessGroup(ServerConnection connection)
		{
			Connection = connection ?? throw new ArgumentNullException(nameof(connection));

			if (!Connection.HasLicense(LicenseFunction.Configuration))
				throw new InvalidOperationException(Messages.NoLicenseToEditAccesses);

			_source = new SelroLia.DOCs.Data.AccessGroup
			{
				Key = new GuidKey(Guid.NewGuid())
			};

			IsAdded = true;
		}

		internal AccessGroup(AccessGroup source)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));

			Connection = source.Connection;

			Source = source.ToServerGroup();
			Source.Key = new GuidKey
			{
				Guid = Guid.NewGuid()
			};

			IsAdded = true;
		}

		internal AccessGroup(ServerConnection connection, SelroLia.DOCs.Data.AccessGroup source)
		{
			Connection = connection;
			Source = source;
		}

		/// <summary>
		/// Подключение к серверу.
		/// </summary>
		public ServerConnection Connection { get; }

		/// <summary>
		/// Setting the source rebuilds the command list from its allowed and forbidden ids, so any
		/// unsaved command states are replaced by what the new source holds.
		/// </summary>
		internal SelroLia.DOCs.Data.AccessGroup Source
		{
			get => _source;
			set
			{
				_source = value;
				// A type id outside these four cases leaves the previous type in place, and the
				// commands are then rebuilt against that previous type.
				switch ((AccessTypeID)_source.TypeId)
				{
					case AccessTypeID.Object:
						_type = AccessType.Object;
						break;
					case AccessTypeID.Reference:
						_type = AccessType.Reference;
						break;
					case AccessTypeID.Link:
						_type = AccessType.Link;
						break;
					case AccessTypeID.System:
						_type = AccessType.System;
						break;
				}

				CopyTypeCommands();
			}
		}

		/// <summary>
		/// Идентификатор группы доступа.
		/// </summary>
		public override int Id => ((PrimaryKey)Source.Key).Id;

		/// <summary>
		/// Глобальный уникальный идентификатор группы доступа.
		/// </summary>
		public override Guid Guid => Source.Key.Guid;

		/// <summary>
		/// Имя группы доступа.
		/// </summary>
		public string Name
		{
			get => IsTemporary ? Strings.TemporaryAccessGroupName : Source.Name;
		    set
			{
				if (Source.Name != value)
				{
					IsModified = true;
					Source.Name = value;
				}
			}
		}

		/// <summary>
		/// Тип группы доступа.
		/// </summary>
		public AccessType Type
		{
			get => _type;
		    set
			{
				if (value == null)
					throw new ArgumentNullException(nameof(value));

				// Types are compared by reference, so an equal but separate instance counts as a
				// change and rebuilds the command list.
				if (!ReferenceEquals(value, _type))
				{
					IsModified = true;
					_source.TypeId = value.Id;
					_type = value;
					// The new type's commands are read from the source lists, so states for ids
					// the new type also has are kept and all others are dropped.
					CopyTypeCommands();
				}
			}
		}

		private void CopyTypeCommands()
		{
			_commands.Clear();

			if (Type is null)
				return;

			foreach (var command in Type.Commands)
			{
				var state = AccessCommandState.NotSet;

				// An id present in both lists is treated as allowed, because the allowed list is
				// checked first.
				if (_source.AllowedCommands.Contains(command.Id))
					state = AccessCommandState.Allowed;
				else if (_source.ForbiddenCommands.Contains(command.Id))
					state = AccessCommandState.Forbidden;

				_commands.Add(new AccessGroupCommand(command, state));
			}
		}

		/// <summary>
		/// Признак, что группа доступа является временной.
		/// </summary>
		public bool IsTemporary
		{
			get => Source.Temporary;
		    set
			{
				if (Source.Temporary != value)
				{
					IsModified = true;
					Source.Temporary = value;
				}
			}
		}

		/// <summary>
		/// Признак, что объект изменён.
		/// </summary>
		public override bool IsModified
		{
			get => base.IsModified;
		    internal set
			{
				// The first modification opens an edit session, which checks the licence and
				// read-only status and takes a backup; these checks can throw from any property
				// setter.
				if (value && !Changing)
					BeginChanges();

				base.IsModified = value;
			}
		}

		/// <summary>
		/// Выставляет признак, что группа доступа изменена.
		/// </summary>
		public void SetIsModifiedOn()
		{
			IsModified = true;
		}

		/// <summary>
		/// Устанавливает состояние команды в группе доступа.
		/// </summary>
		/// <param name="command">Команда.</param>
		/// <param name="state">Состояние команды.</param>
		/// <returns>Возвращает <b>true</b>, если состояние было изменено.</returns>
		public bool SetCommandState(AccessCommand command, AccessCommandState state)
		{
			if (command == null)
				throw new ArgumentNullException(nameof(command));

			var groupCommand = GetGroupCommand(command);

			if (groupCommand == null)
			{
				if (state == AccessCommandState.NotSet)
					return false;

				IsModified = true;
				groupCommand = new AccessGroupCommand(command, state);
				_commands.Add(groupCommand);
			}
			else
			{
				if (groupCommand.State == state)
					return false;

				IsModified = true;

				// NotSet is represented by the command being absent from the list, so it is
				// removed rather than stored.
				if (state == AccessCommandState.NotSet)
					_commands.Remove(groupCommand);
				else
					groupCommand.State = state;
			}

			return true;
		}

		/// <summary>
		/// Возвращает признак, что команда разрешена.
		/// </summary>
		/// <param name="command">Команда.</param>
		public bool IsAllowed(AccessCommand command)
		{
			return GetCommandState(command) == AccessCommandState.Allowed;
		}

		/// <summary>
		/// Возвращает признак, что команда запрещена.
		/// </summary>
		/// <param name="command">Команда.</param>
		public bool IsForbidden(AccessCommand command)
		{
			// Only an explicit Forbidden state counts as forbidden; NotSet does not.
			return GetCommandState(command) == AccessCommandState.Forbidden;
		}

		/// <summary>
		/// Возвращает состояние команды в группе доступа.
		/// </summary>
		/// <param name="command">Команда.</param>
		public AccessCommandState GetCommandState(AccessCommand command)
		{
			var groupCommand = GetGroupCommand(command);
			return groupCommand == null ? AccessCommandState.NotSet : groupCommand.State;
		}

		/// <summary>
		/// Возвращает признак, что группа доступа может быть изменена текущим пользователем.
		/// </summary>
		public bool CanEdit
		{
			get => Source.SystemType != SystemObjectType.ReadOnly &&
			       Connection.HasLicense(LicenseFunction.Configuration);
		}

		/// <summary>
		/// Возвращает признак, что группа доступа может быть удалена текущим пользователем.
		/// </summary>
		public bool CanDelete
		{
			get => Source.SystemType == SystemObjectType.NotSystem &&
			       Connection.HasLicense(LicenseFunction.Configuration);
		}

		/// <summary>
		/// Преобразует группу в строку.
		/// </summary>
		/// <returns>Возвращает имя группы.</returns>
		public override string ToString()
		{
			return Name;
		}

		internal AccessGroupCommand GetGroupCommand(AccessCommand command)
		{
			if (command == null)
				throw new ArgumentNullException(nameof(command));

			return _commands.FirstOrDefault(c => c.Command == command);
		}

		internal SelroLia.DOCs.Data.AccessGroup ToServerGroup()
		{
			// The clone's command lists are rebuilt from the in-memory states, so NotSet commands
			// appear in neither list.
			var source = _source.Clone();

			source.AllowedCommands.Clear();
			source.ForbiddenCommands.Clear();

			foreach (var command in _commands)
			{
				switch (command.State)
				{
					case AccessCommandState.Allowed:
						source.AllowedCommands.Add(command.Command.Id);
						break;
					case AccessCommandState.Forbidden:
						source.ForbiddenCommands.Add(command.Command.Id);
						break;
				}
			}

			return source;
		}

		/// <summary>
		/// Начинает изменения.
		/// </summary>
		/// <exception cref="InvalidOperationException">Пользователь на имеет прав на редактирование группы доступа.</exception>
		public void BeginChanges()
		{
			// New groups count as changing through IsAdded, so no backup is ever taken for them.
			if (Changing)
				return;

			if (!Connection.HasLicense(LicenseFunction.Configuration))
				throw new InvalidOperationException(Messages.NoLicenseToEditAccesses);

			if (Source.SystemType == SystemObjectType.ReadOnly)
				throw new InvalidOperationException(string.Format(Messages.EditReadOnlySystemObjectError, ToString()));

			_backup = Source.Clone();
		}

		/// <summary>
		/// Принимает изменения.
		/// </summary>
		/// <returns>Возвращает <b>true</b>, если группа доступа была изменена.</returns>
		/// <exception cref="InvalidOperationException">Не определён тип группы доступа.</exception>
		public bool EndChanges()
		{
			if (!Changing)
				return false;

			if (Type == null)
				throw new InvalidOperationException(Messages.UnknownAccessTypeError);

			// Nothing is sent to the server when no change is recorded; the session stays open
			// because the backup is not cleared on this path.
			var changed = IsChanged;

			if (changed)
			{
				if (IsDeleted)
				{
					// A group that was never saved has nothing to delete on the server; changed
					// stays true, so it is still removed from the local cache.
					if (!IsAdded)
						changed = Connection.Server.DeleteAccessGroup(Id);

					_backup = null;

					if (changed)
						Connection.Data.RemoveAccessGroup(this);
				}
				else
				{
					var source = ToServerGroup();
					// The server returns the stored key, which replaces the locally generated one
					// before the saved copy becomes the source.
					source.Key = Connection.Server.SaveAccessGroup(source);
					EndChanges(source);
				}
			}

			return changed;
		}

		public async Task<bool> EndChangesAsync(CancellationToken cancellationToken)
		{
			if (!Changing)
				return false;

			if (Type == null)
				throw new InvalidOperationException(Messages.UnknownAccessTypeError);

			var changed = IsChanged;

			// This mirrors EndChanges: the cancellation token is not passed to the server calls,
			// so it does not stop a save or delete.
			if (!changed)
				return changed;

			if (IsDeleted)
			{
				if (!IsAdded)
					changed = await Connection.Server.DeleteAccessGroupAsync(Id).ConfigureAwait(false);

				_backup = null;

				if (changed)
					Connection.Data.RemoveAccessGroup(this);
			}
			else
			{
				var source = ToServerGroup();
				source.Key = await Connection.Server.SaveAccessGroupAsync(source).ConfigureAwait(false);
				EndChanges(source);
			}

			return changed;
		}

		/// <summary>
		/// The source is assigned to the field directly instead of through the Source property, so
		/// the command list is not rebuilt from the saved data.
		/// </summary>
		internal void EndChanges(SelroLia.DOCs.Data.AccessGroup data)
		{
			_source = data;

			ResetState();
			_backup = null;

			// The group is registered in the local cache after every save, including the first
			// save of a new group.
			Connection.Data.AddAccessGroup(this);
		}

		/// <summary>
		/// Отменяет изменения.
		/// </summary>
		public void CancelChanges()
		{
			if (!Changing)
				return;

			if (IsChanged)
			{
				// Cancelling an unsaved new group marks it deleted instead of restoring a backup,
				// since it has none.
				if (IsAdded)
				{
					IsDeleted = true;
				}
				else
				{
					// Going through the Source property rebuilds the command list from the backup.
					Source = _backup; // Сбрасывает состояние
					ResetState();
				}
			}

			_backup = null;
		}

		/// <summary>
		/// Удаляет группу доступа.
		/// </summary>
		/// <exception cref="InvalidOperationException">Системную группу нельзя удалить.</exception>
		public void Delete()
		{
			if (Source.SystemType != SystemObjectType.NotSystem)
				throw new InvalidOperationException(string.Format(Messages.RemoveSystemObjectError, ToString()));

			if (!Connection.HasLicense(LicenseFunction.Configuration))
				throw new InvalidOperationException(Messages.NoLicenseToEditAccesses);

			IsDeleted = true;

			// When no edit session is open, the delete is committed at once; on failure the
			// session is cancelled so the group is not left half-edited.
			if (!Changing)
			{
				try
				{
					BeginChanges();
					EndChanges();
				}
				catch
				{
					CancelChanges();
					throw;
				}
			}
		}

		internal void SetDeleted()
		{
			IsDeleted = true;
		}

		/// <summary>
		/// Признак, что начаты изменения.
		/// </summary>
		public bool Changing => IsAdded || _backup != null;

		/// <summary>
		/// Определяет и возвращает перечислитель команд по умолчанию.
		/// </summary>
		public IEnumerator<AccessGroupCommand> GetEnumerator()
		{
			return new Enumerator(this);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Возвращает все группы доступа, зарегистрированные на сервере.
		/// </summary>
		/// <param name="connection">Подключение к серверу.</param>
		public static List<AccessGroup> GetGroups(ServerConnection connection)
		{
			if (connection == null)
				throw new ArgumentNullException(nameof(connection));

			// Zero is passed for all three arguments of GetAccessGroups; the result is wrapped
			// as-is and is not added to the local cache.
			var groups = connection.Server.GetAccessGroups(0, 0, 0);
			var result = new List<AccessGroup>(groups.Count);

			foreach (var group in groups)
				result.Add(new AccessGroup(connection, group));

			return result;
		}

		public static async ValueTask<List<AccessGroup>> GetGroupsAsync(ServerConnection connection, CancellationToken token = default)
		{
			if (connection == null)
				throw new ArgumentNullException(nameof(connection));

			var groups = await connection.Server.GetAccessGroupsAsync(0, 0, 0, token).ConfigureAwait(false);
			var result = new List<AccessGroup>(groups.Count);

			foreach (var group in groups)
				result.Add(new AccessGroup(connection, group));

			return result;
		}

		/// <summary>
		/// Находит группу доступа по её идентификатору.
		/// </summary>
		/// <param name="connection">Подключение к серверу.</param>
		/// <param name="id">Идентификатор группы доступа.</param>
		public static AccessGroup Find(ServerConnection connection, int id)
		{
			if (connection == null)
				throw new ArgumentNullException(nameof(connection));

			var group = connection.Data.GetAccessGroup(id);

			if (group == null)
			{
				// Only the numeric id is used for the lookup, with an empty Guid in the key.
				var source = connection.Server.GetAccessGroup(new GuidKey(id, Guid.Empty));

				if (source != null)
				{
					group = new AccessGroup(connection, source);
					// Groups loaded from the server are cached so later lookups return the same
					// instance.
					connection.Data.AddAccessGroup(group);
				}
			}

			return group;
		}

		/// <summary>
		/// Находит группу доступа по её глобальному уникальному идентификатору.
		/// </summary>
		/// <param name="connection">Подключение к серверу.</param>
		/// <param name="guid">Глобальный уникальный идентификатор группы доступа.</param>
		public static AccessGroup Find(ServerConnection connection, Guid guid)
		{
			if (connection == null)
				throw new ArgumentNullException(nameof(connection));

			var group = connection.Data.GetAccessGroup(guid);

			if (group == null)
			{
				var source = connection.Server.GetAccessGroup(new GuidKey(guid));

				if (source != null)
				{
					group = new AccessGroup(connection, source);
					connection.Data.AddAccessGroup(group);
				}
			}

			return group;
		}

		/// <summary>
		/// Находит группу доступа по её имени.
		/// </summary>
		/// <param name="connection">Подключение к серверу.</param>
		/// <param name="name">Имя группы доступа.</param>
		public static AccessGroup Find(ServerConnection connection, string name)
		{
			if (connection == null)
				throw new ArgumentNullException(nameof(connection));

			// Empty or whitespace names return null without touching the cache or the server.
			if (string.IsNullOrWhiteSpace(name))
				return null;

			var group = connection.Data.GetAccessGroup(name);

			if (group == null)
			{
				var source = connection.Server.FindAccessGroup(name);

				if (source != null)
				{
					group = new AccessGroup(connection, source);
					connection.Data.AddAccessGroup(group);
				}
			}

			return group;
		}

		/// <summary>
		/// Enumerates every command of the group's type, not only those with a state set; with no
		/// type it yields nothing.
		/// </summary>
		private sealed class Enumerator : IEnumerator<AccessGroupCommand>
		{
			private readonly AccessGroup _owner;
			private IEnumerator<AccessCommand> _enumerator;

			public Enumerator(AccessGroup owner)
			{
				_owner = owner;

				if (owner.Type != null)
					_enumerator = owner.Type.Commands.GetEnumerator();
			}

			public AccessGroupCommand Current
			{
				get
				{
					if (_enumerator == null)
						return null;

					var command = _owner.GetGroupCommand(_enumerator.Current);

					if (command == null)
						command = new AccessGroupCommand(_enumerator.Current, AccessCommandState.NotSet);

					return command;
				}
			}

			public void Dispose()
			{
				if (_enumerator is not null)
				{
					_enumerator.Dispose();
					_enumerator = null;
				}
			}

			object IEnumerator.Current => Current;

		    public bool MoveNext() => _enumerator?.MoveNext() ?? false;

		    public void Reset() => _enumerator?.Reset();
		}
	}
}
