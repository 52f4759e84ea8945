/*
 * Represents one server task on the client: its identity, name, comment, enabled flag, owning
 * user, trigger, action and execution statistics. Trigger and action are first held as
 * placeholders that carry only a type name and XML, and are turned into real objects on first read
 * of Trigger or Action. BeginChanges stores a data snapshot in editData, IsModified compares the
 * current state against it, and CancelChanges restores it. Save and SaveAsync build a data record,
 * send it through Connection.Server and then apply the returned key. Delete only flags tasks that
 * were never saved, and asks the server for the rest.
 */
using System;
using System.Threading.Tasks;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Internal.Connection;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.RPC.Client;

using Strings = SelroLia.DOCs.Resources.Strings.Messages;
using RequestHandler = SelroLia.DOCs.RPC.Client.RequestHandler;

namespace SelroLia.DOCs.Model.Notification.ServerTasks
{
	public class ServerTask
	{
		/// <summary>
		/// Set once by the constructor; the User getter and GetUserAsync look it up on demand.
		/// </summary>
		private readonly int userId;

		private Guid guid;
		private Trigger? trigger;
		private TaskAction? action;

		/// <summary>
		/// Snapshot taken by BeginChanges; null outside an edit. IsModified compares against it and
		/// CancelChanges restores from it.
		/// </summary>
		private SelroLia.DOCs.Data.ServerTask? editData;

		private SelroLia.DOCs.Model.References.Users.User? user;

		/// <summary>
		/// ChangeEditData wraps the trigger and action as unparsed placeholders, so no XML is
		/// deserialized until Trigger or Action is read.
		/// </summary>
		internal ServerTask(ServerConnection connection, SelroLia.DOCs.Data.ServerTask source)
		{
			this.Connection = connection ?? throw new ArgumentNullException(nameof(connection));

			this.Id = source.Id;
			this.guid = source.Guid;
			this.userId = source.UserId;
			this.LastSuccessExecuteTime = source.LastSuccessExecuteTime;
			this.LastExecuteTime = source.LastExecuteTime;
			this.LastExecuteResult = source.LastExecuteResult;
			this.ExecuteCount = source.ExecuteCount;
			this.ChangeEditData(source);
		}

		/// <summary>
		/// Reads one row of the mapping table; trigger and action stay unparsed, as in the other
		/// internal constructor.
		/// </summary>
		internal ServerTask(ServerConnection connection, ServerTaskMapping table, Int32 row)
		{
			this.Connection = connection ?? throw new ArgumentNullException(nameof(connection));

			this.Id = table.GetId(row);
			this.guid = table.GetGuid(row);
			this.Name = table.GetName(row);
			this.Comment = table.GetComment(row);
			this.Enabled = table.GetEnabled(row);
			this.userId = table.GetUserId(row);

			this.trigger = new TriggerSource(connection, table.GetTriggerType(row), table.GetTriggerXml(row));
			this.action = new ActionSource(connection, table.GetActionType(row), table.GetActionXml(row));

			this.LastSuccessExecuteTime = table.GetLastSuccessExecuteTime(row);
			this.LastExecuteTime = table.GetLastExecuteTime(row);
			this.LastExecuteResult = table.GetLastExecuteResult(row);
			this.ExecuteCount = table.GetExecuteCount(row);
		}

		[Obsolete("Use ServerTask(ServerConnection connection)")]
		public ServerTask()
			: this(ServerGateway.Connection)
		{
		}

		/// <summary>
		/// A new task gets a fresh Guid and the current user as owner. Id keeps its default of 0,
		/// so IsAdded stays true until a save assigns an Id, and Trigger and Action return null
		/// until they are assigned.
		/// </summary>
		public ServerTask(ServerConnection connection)
		{
			this.Connection = connection ?? throw new ArgumentNullException(nameof(connection));

			this.guid = Guid.NewGuid();
			this.Enabled = true;

			this.user = this.Connection.ClientView.GetUser();
			this.userId = this.user.Id;
		}

		public ServerConnection Connection { get; }

		/// <summary>
		/// Идентификатор задания
		/// </summary>
		public Int32 Id
		{
			get; private set;
		}

		/// <summary>
		/// Глобальный уникальный идентификатор задания
		/// </summary>
		public Guid Guid
		{
			get { return this.guid; }
		}

		/// <summary>
		/// Имя задания
		/// </summary>
		public String? Name { get; set; }

		/// <summary>
		/// Описание задания
		/// </summary>
		public String? Comment { get; set; }

		/// <summary>
		/// Признак активности задания
		/// </summary>
		public Boolean Enabled { get; set; }

		/// <summary>
		/// Получает пользователя, которому принадлежит учетная запись 
		/// для входа на сервер задания
		/// </summary>
		public User User
		{
			get
			{
				// Reloads when nothing is cached yet or the cached user reports IsNotActual.
				if (this.user == null || this.user.IsNotActual)
				{
					this.user = (User)this.Connection.References.Users.Find(this.userId);
				}
				return this.user;
			}
		}

		/// <summary>
		/// Asynchronous form of the User getter, with the same reload rule.
		/// </summary>
		public async ValueTask<User> GetUserAsync(
			System.Threading.CancellationToken token = default)
		{
			if (this.user == null || this.user.IsNotActual)
			{
				var reference = await this.Connection.References.Users
					.FindAsync(this.userId, token)
					.ConfigureAwait(false);
				
				this.user = (User)reference;
			}
			return this.user;
		}

		/// <summary>
		/// Получает или задает описание триггера задания
		/// </summary>
		public Trigger Trigger
		{
			get
			{
				// The first read replaces the placeholder with the deserialized trigger, and later
				// reads return that same instance. If CreateTrigger throws, the placeholder stays
				// in place and the next read tries again.
				if (this.trigger is TriggerSource ts)
				{
					this.trigger = ts.CreateTrigger();
				}
				return this.trigger!;
			}
			set
			{
				this.trigger = value;
			}
		}

		/// <summary>
		/// Получает или задает действие, запускаемое при срабатывании триггера
		/// </summary>
		public TaskAction Action
		{
			get
			{
				// Same lazy replacement as Trigger, using ActionSource.CreateHandler.
				if (this.action is ActionSource actionSource)
				{
					this.action = actionSource.CreateHandler();
				}
				return this.action!;
			}
			set
			{
				this.action = value;
			}
		}

		/// <summary>
		/// Время последнего успешного выполнения задания
		/// </summary>
		public DateTime LastSuccessExecuteTime { get; }

		/// <summary>
		/// Время последней попытки выполнения (независимо от того, успешной или не успешной)
		/// </summary>
		public DateTime LastExecuteTime { get; }

		/// <summary>
		/// Время возможного будущего выполнения (приблизительное)
		/// </summary>
		public DateTime NextExecuteTime
		{
			// Reading Trigger here forces deserialization; the placeholder's own GetExecuteTime
			// throws NotSupportedException.
			get { return this.Trigger.GetExecuteTime(this.LastExecuteTime); }
		}

		/// <summary>
		/// Описание результатов последней попытки выполнения задания 
		/// (в том числе, контекст ошибки, если последняя попытка была не успешной)
		/// </summary>
		public String? LastExecuteResult { get; }

		/// <summary>
		/// Количество попыток выполнения задания
		/// </summary>
		public Int32 ExecuteCount
		{
			get;
			private set;
		}

		public Boolean IsAdded
		{
			get
			{
				// A task with Id 0 or below has not been saved; PostSave copies the server's Id
				// from the returned key.
				return this.Id <= 0;
			}
		}

		public Boolean IsModified
		{
			get
			{
				var data = this.editData;
				// Without a snapshot this is always false, even after edits, so change tracking
				// for an existing task needs BeginChanges first.
				if (data == null)
					return false;
				// Null is compared as empty because CreateData stores a null Name or Comment as an
				// empty string.
				if ((this.Name ?? String.Empty) != data.Name
					|| (this.Comment ?? String.Empty) != data.Comment
					|| this.Enabled != data.Enabled)
				{
					return true;
				}
				// A placeholder is compared by its raw strings. A materialized trigger is
				// serialized again, so the result depends on the serialized text exactly matching
				// the stored XML.
				if (this.trigger is TriggerSource triggerSource)
				{
					if (triggerSource.TypeName != data.TriggerType
						|| triggerSource.Xml != data.TriggerXml)
					{
						return true;
					}
				}
				else
				{
					var triggerType = this.trigger!.GetType();
					var triggerTypeName = triggerType.AssemblyQualifiedName;
					var triggerXml = XmlSerializerManager.Serialize(this.trigger!, triggerType,
						this.Connection);

					if (triggerTypeName != data.TriggerType || triggerXml != data.TriggerXml)
					{
						return true;
					}
				}
				// The action is checked the same way as the trigger.
				if (this.action is ActionSource actionSource)
				{
					if (actionSource.TypeName != data.ActionType
						|| actionSource.Xml != data.ActionXml)
					{
						return true;
					}
				}
				else
				{
					var actionType = action!.GetType();
					var actionTypeName = actionType.AssemblyQualifiedName;
					var actionXml = XmlSerializerManager.Serialize(action!, actionType,
						this.Connection);

					if (actionTypeName != data.ActionType || actionXml != data.ActionXml)
					{
						return true;
					}
				}
				return false;
			}
		}

		public Boolean IsDeleted
		{
			get;
			private set;
		}

		public Boolean IsChanged
		{
			get
			{
				return
					this.IsModified
						|| this.IsDeleted
						|| this.IsAdded;
			}
		}

		public Boolean Changing
		{
			get
			{
				// A new task always counts as being edited; an existing task only counts between
				// BeginChanges and a save or cancel.
				return this.IsAdded || this.editData != null;
			}
		}

		public void BeginChanges()
		{
			// Repeated calls keep the first snapshot.
			if (this.Changing)
				return;
			this.editData = this.CreateData();
		}

		public void CancelChanges()
		{
			if (!this.Changing)
				return;
			// A new task has nothing to restore, so cancelling it marks it deleted. An existing
			// task gets its snapshot values back, and trigger and action become placeholders
			// again, which drops any materialized instances.
			if (this.IsChanged)
			{
				if (this.IsAdded)
				{
					this.IsDeleted = true;
				}
				else
				{
					this.ChangeEditData(this.editData!);
				}
			}
			this.editData = null;
		}

		/// <summary>
		/// Merges a server copy of the same task: only Id, Enabled, ExecuteCount and the deleted
		/// flag are copied. Name, Comment, trigger and action are kept.
		/// </summary>
		internal void Update(ServerTask actualTask)
		{
			if (actualTask == null)
				throw new ArgumentNullException(nameof(actualTask));
			if (this == actualTask)
				return;

			if (this.guid != actualTask.guid)
				throw new InvalidOperationException(nameof(actualTask));

			this.Id = actualTask.Id;
			this.Enabled = actualTask.Enabled;
			this.ExecuteCount = actualTask.ExecuteCount;
			// The deleted flag can go from false to true here, but never back.
			if (!this.IsDeleted)
			{
				this.IsDeleted = actualTask.IsDeleted;
			}
		}

		private void ChangeEditData(SelroLia.DOCs.Data.ServerTask source)
		{
			this.Name = source.Name;
			this.Comment = source.Comment;
			this.Enabled = source.Enabled;
			this.trigger = new TriggerSource(this.Connection, source.TriggerType, source.TriggerXml);
			this.action = new ActionSource(this.Connection, source.ActionType, source.ActionXml);
		}

		/// <summary>
		/// Placeholders pass their stored type name and XML through unchanged, while materialized
		/// objects are serialized with their assembly-qualified type name. It throws before
		/// building anything if trigger or action is null or the task is deleted.
		/// </summary>
		private SelroLia.DOCs.Data.ServerTask CreateData()
		{
			if (this.trigger == null)
				throw new InvalidOperationException(Strings.TriggerIsNullError);
			if (this.action == null)
				throw new InvalidOperationException(Strings.ActionIsNullError);
			if (this.IsDeleted)
				throw new InvalidOperationException(Strings.EditDeletedTaskError);

			var data = new SelroLia.DOCs.Data.ServerTask
			{
				Guid = this.guid,
				Name = this.Name ?? String.Empty,
				Comment = this.Comment ?? String.Empty,
				Enabled = this.Enabled,
				UserId = this.userId,
			};

			if (this.trigger is TriggerSource triggerSource)
			{
				data.TriggerType = triggerSource.TypeName!;
				data.TriggerXml = triggerSource.Xml!;
			}
			else
			{
				var triggerType = this.trigger.GetType();
				data.TriggerType = triggerType.AssemblyQualifiedName;
				data.TriggerXml = XmlSerializerManager.Serialize(this.trigger, triggerType,
						this.Connection);
			}
			if (this.action is ActionSource actionSource)
			{
				data.ActionType = actionSource.TypeName;
				data.ActionXml = actionSource.Xml;
			}
			else
			{
				var actionType = this.action!.GetType();
				data.ActionType = actionType.AssemblyQualifiedName;
				data.ActionXml = XmlSerializerManager.Serialize(this.action, actionType,
					this.Connection);
			}

			return data;
		}

		/// <summary>
		/// The snapshot is cleared even when no key comes back. A null key leaves Id and Guid
		/// unchanged and makes the save report false.
		/// </summary>
		private Boolean PostSave(GuidKey key)
		{
			this.editData = null;

			if (key != null)
			{
				this.Id = key.Id;
				this.guid = key.Guid;
			}

			return key != null;
		}

		public Boolean Save()
		{
			// Needs no BeginChanges; CreateData throws before any server call if the task is not
			// in a savable state.
			var data = this.CreateData();

			var key = this.Connection.Server.SaveServerTask(data);

			return this.PostSave(key);
		}

		public async ValueTask<bool> SaveAsync(
			System.Threading.CancellationToken token = default)
		{
			var data = this.CreateData();
			var key = await this.Connection.Server.SaveServerTaskAsync(data, token)
				.ConfigureAwait(false);
			
			return this.PostSave(key);
		}

		public Boolean Delete()
		{
			// Deleting twice reports success, and a task never saved is only flagged locally.
			if (this.IsDeleted)
				return true;

			if (this.IsAdded)
			{
				this.IsDeleted = true;
				return true;
			}

			var result = this.Connection.Server.DeleteServerTask(this.Id,
				new ModelCallContext(new RequestHandler(3, 50), (FaultCallback?)null));
			// The deleted flag is set only when the server reports success.
			if (result)
			{
				this.IsDeleted = true;
			}

			return result;
		}

		/// <summary>
		/// Asynchronous form of Delete, with the same local shortcuts; the token is passed along in
		/// the call context.
		/// </summary>
		public async ValueTask<bool> DeleteAsync(
			System.Threading.CancellationToken token = default)
		{
			if (this.IsDeleted)
				return true;

			if (this.IsAdded)
			{
				this.IsDeleted = true;
				return true;
			}

			var result = await this.Connection.Server.DeleteServerTaskAsync(this.Id,
				new ModelCallContext(token, new RequestHandler(3, 50), (FaultCallback?)null))
				.ConfigureAwait(false);
			
			if (result)
			{
				this.IsDeleted = true;
			}

			return result;
		}

		internal void SetIsDeleted()
		{
			this.IsDeleted = true;
		}

		public override Int32 GetHashCode()
		{
			// Hashing and equality both derive from Guid, so two instances with the same Guid
			// compare equal.
			return this.Guid.GetHashCode();
		}

		public override Boolean Equals(Object obj)
		{
			ServerTask? task = obj as ServerTask;
			return task != null && GetHashCode() == task.GetHashCode();
		}

		public override String? ToString()
		{
			return this.Name;
		}

		/// <summary>
		/// Placeholder trigger that holds the stored type name and XML until CreateTrigger builds
		/// the real trigger. Name returns the type name, and GetExecuteTime is not supported.
		/// </summary>
		private sealed class TriggerSource : SelroLia.DOCs.Model.Notification.ServerTasks.Trigger
		{
			private readonly ServerConnection _connection;

			internal String? TypeName
			{
				get;
			}

			internal String? Xml
			{
				get;
			}

			public TriggerSource(ServerConnection connection, String? type, String? xml)
			{
				_connection = connection;
				this.TypeName = type;
				this.Xml = xml;
			}

			public Trigger CreateTrigger()
			{
				try
				{
					// Type.GetType is called with throwOnError, so an unknown type name fails
					// here. Any failure is rethrown as InvalidOperationException with the XML in
					// its message.
					return (Trigger)XmlSerializerManager.Deserialize(this.Xml!,
						System.Type.GetType(this.TypeName!, throwOnError: true)!,
						_connection);
				}
				catch (Exception ex)
				{
					throw new InvalidOperationException(
						String.Format(Strings.DeserializationErrorFormat, Xml), ex);
				}
			}

			public override string? Name
			{
				get { return this.TypeName; }
			}

			public override DateTime GetExecuteTime(DateTime lastExecuteTime)
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Placeholder action counterpart of TriggerSource; Execute is not supported, so an action
		/// has to be built by CreateHandler before it can run.
		/// </summary>
		internal sealed class ActionSource : SelroLia.DOCs.Model.Notification.ServerTasks.TaskAction
		{
			private readonly ServerConnection _connection;

			internal String? TypeName
			{
				get;
			}

			internal String? Xml
			{
				get;
			}

			public ActionSource(ServerConnection connection, String? type, String? xml)
			{
				_connection = connection;
				this.TypeName = type;
				this.Xml = xml;
			}

			public TaskAction CreateHandler()
			{
				try
				{
					var task = (TaskAction)XmlSerializerManager.Deserialize(this.Xml!,
						System.Type.GetType(this.TypeName!, throwOnError: true)!,
						_connection);

					// The deserialized action is given the connection through RaiseDeserialized
					// before it is returned.
					task.RaiseDeserialized(_connection);
					
					return task;
				}
				catch (Exception ex)
				{
					throw new InvalidOperationException(
						String.Format(Strings.DeserializationErrorFormat, Xml), ex);
				}
			}

			public override string? Name
			{
				get
				{
					return this.TypeName;
				}
			}

			public override TaskActionResult Execute(SelroLia.DOCs.Model.Macros.MacroContext context)
			{
				throw 
					new NotSupportedException();
			}
		}
	}
}
