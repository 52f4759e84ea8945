using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Licensing;

namespace SelroLia.DOCs.Model.References.Events
{
	using Messages = SelroLia.DOCs.Resources.Strings.Messages;

	/// <summary>
	/// Представляет обработчик события объекта Parameter Group (справочника).
	/// </summary>
	public abstract class ParameterGroupEventHandler : IComparable<ParameterGroupEventHandler>
	{
		private Guid _handlerId;
		private string _entryPoint;
		private byte[] _data;
		private int _priority;
		private bool _runOnlyOnClient;
		private bool _isModified;
		private bool _disabled;

		/// <summary>
		/// Возвращает имя обработчика.
		/// </summary>
		public abstract string HandlerName { get; }

		/// <summary>
		/// Создаёт объект обработчика события.
		/// </summary>
		/// <param name="context">Текущий контекст работы макросов.</param>
		internal abstract void RaiseEvent(MacroContext context);

		/// <summary>
		/// Возвращает тип события.
		/// </summary>
		/// <returns>Тип события.</returns>
		internal abstract Data.EventType GetEventType();

		/// <summary>
		/// Rebuilds a handler from server data. Event is looked up by id in the owner's event list
		/// and is null when no event matches.
		/// </summary>
		internal ParameterGroupEventHandler(Data.ParameterGroupEventHandler source, EventHandlerCollection owner)
		{
			Owner = owner;
			Id = source.Id;
			Event = Owner.Events.FirstOrDefault(e => e.Id == source.EventId);
			_handlerId = source.HandlerId;
			_entryPoint = source.EntryPoint;
			_data = source.Data;
			_priority = source.Priority;
			_runOnlyOnClient = source.RunOnlyOnClient;
			_disabled = source.Disabled;

			// A ClassId of zero or less marks a handler of the group itself, so Class stays null.
			if (source.ClassId > 0)
			{
				Class = owner.ParameterGroup.Classes.Find(source.ClassId);
			}
		}

		/// <summary>
		/// Creates a new handler for the group itself. Id stays 0, so IsModified reports true until
		/// the first save.
		/// </summary>
		internal ParameterGroupEventHandler(ParameterGroup group, ParameterGroupEvent @event)
		{
			if (group == null)
				throw new ArgumentNullException(nameof(group));

			if (group.EventHandlers == null)
				throw new ArgumentException(string.Format(Messages.IsNotaReferenceOrObjectsList, group), nameof(group));

			Owner = group.EventHandlers;
			Event = @event ?? throw new ArgumentNullException(nameof(@event));
		}

		/// <summary>
		/// Creates a new handler for a class. The owner collection is taken from the class's main
		/// group.
		/// </summary>
		internal ParameterGroupEventHandler(ClassObject classObject, ParameterGroupEvent @event)
		{
			Class = classObject ?? throw new ArgumentNullException(nameof(classObject));
			Event = @event ?? throw new ArgumentNullException(nameof(@event));
			Owner = classObject.MainGroup.EventHandlers;
		}

		/// <summary>
		/// Возвращает коллекцию обработчиков объекта Parameter Group.
		/// </summary>
		public EventHandlerCollection Owner { get; }

		/// <summary>
		/// Получает идентификатор обработчика.
		/// </summary>
		public int Id { get; private set; }

		/// <summary>
		/// Возвращает класс, для которого создаётся обработчик.
		/// Если обработчик создаётся не для класса, а для самого справочника,
		/// то свойство вернёт <see langword="null" />.
		/// </summary>
		public ClassObject Class { get; }

		/// <summary>
		/// Получает событие, на которое реагирует обработчик.
		/// </summary>
		public ParameterGroupEvent Event { get; }

		/// <summary>
		/// Получает или устанавливает уникальный идентификатор данного обработчика события.
		/// </summary>
		public Guid HandlerId
		{
			get => _handlerId;

			protected set
			{
				// Assigning an equal value returns early, so no license check and no modified
				// flag.
				if (_handlerId == value)
					return;

				// The flag is set before the field, so a missing license throws and leaves the old
				// value in place.
				IsModified = true;
				_handlerId = value;
			}
		}

		public bool IsModified
		{
			// A handler that was never saved (Id 0) always counts as modified, whatever the flag
			// says.
			get => Id == 0 || _isModified;

			protected set
			{
				// Only setting true needs the macro-development license. Clearing the flag is
				// always allowed.
				if (value && !Owner.ParameterGroup.Connection.HasLicense(LicenseFunction.MacroDevelopment))
					throw new InvalidOperationException(Messages.NoLicenseToEditEventHandlers);

				_isModified = value;
			}
		}

		/// <summary>
		/// Получает или устанавливает метод, реагирующий на событие.
		/// </summary>
		public string EntryPoint
		{
			get => _entryPoint;

			set
			{
				if (_entryPoint == value)
					return;

				IsModified = true;
				_entryPoint = value;
			}
		}

		/// <summary>
		/// Под этим свойством нужно понимать массив байтов файла обработчика события.
		/// </summary>
		public byte[] Data
		{
			get => _data;

			set
			{
				// This compares references: a new array with the same bytes still counts as a
				// change.
				if (_data == value)
					return;

				IsModified = true;
				_data = value;
			}
		}

		/// <summary>
		/// Возвращает признак того, что реакция на событие записана через макросы.
		/// </summary>
		public virtual bool IsMacro { get; } = false;

		/// <summary>
		/// Возвращает признак того, что событие системное.
		/// </summary>
		public virtual bool IsSystem { get; } = false;

		/// <summary>
		/// Получает или задает приоритет обработчика для указанного события. 
		/// Для одного события может быть определено несколько обработчиков. 
		/// Они выполняются в порядке убывания приоритета.
		/// </summary>
		public int Priority
		{
			get => _priority;

			set
			{
				if (_priority == value)
					return;

				IsModified = true;
				_priority = value;
			}
		}

		/// <summary>
		/// Возвращает или устанавливает значение, указывающее, что данное событие 
		/// будет выполняться только на клиенте.
		/// </summary>
		public bool RunOnlyOnClient
		{
			get => _runOnlyOnClient;

			set
			{
				if (_runOnlyOnClient == value)
					return;

				IsModified = true;
				_runOnlyOnClient = value;
			}
		}

		/// <summary>
		/// Получает или задает значение, определяющее активность данного обработчика.
		/// </summary>
		public bool Disabled
		{
			get => _disabled;

			set
			{
				if (_disabled == value)
					return;

				IsModified = true;
				_disabled = value;
			}
		}

		/// <summary>
		/// Сохраняет данные обработчика на сервере и возвращает признак успешного выполнения операции.
		/// </summary>
		/// <returns><see langword="True" /> - если сохранение данных обработчика выполнено успешно.</returns>
		public bool Save()
		{
			Data.ParameterGroupEventHandler handlerData = GetHandlerData();

			int id = Owner.ParameterGroup.Connection.Server.SaveEventHandler(handlerData, null);
			return PostSave(id);
		}

		/// <summary>
		/// Сохраняет данные обработчика на сервере. 
		/// Возвращаемый объект <see cref="ValueTask{TResult}"/> будет выполнен, 
		/// когда сохранение данных обработчика завершится.
		/// Результат операции - сохранён объект или нет.
		/// </summary>
		/// <param name="token">Токен отмены операции.</param>
		/// <returns>Объект, для работы с результатом сохранения данных обработчика на сервере.</returns>
		public async ValueTask<bool> SaveAsync(CancellationToken token = default)
		{
			Data.ParameterGroupEventHandler handlerData = GetHandlerData();

			int id = await Owner.ParameterGroup.Connection.Server.SaveEventHandlerAsync(handlerData, token).ConfigureAwait(false);
			return PostSave(id);
		}

		private Data.ParameterGroupEventHandler GetHandlerData()
		{
			// The license is checked on every save, even when nothing has changed.
			if (!Owner.ParameterGroup.Connection.HasLicense(LicenseFunction.MacroDevelopment))
				throw new InvalidOperationException(Messages.NoLicenseToEditEventHandlers);

			Data.ParameterGroupEventHandler handlerData = new Data.ParameterGroupEventHandler
			{
				Id = Id,
				GroupId = Owner.ParameterGroup.Id,
			};

			if (Class != null)
			{
				handlerData.ClassId = Class.Id;
			}

			handlerData.Type = GetEventType();
			handlerData.EventId = Event.Id;
			handlerData.HandlerId = _handlerId;
			// A null entry point is sent as an empty string.
			handlerData.EntryPoint = _entryPoint ?? string.Empty;
			handlerData.Priority = _priority;
			handlerData.RunOnlyOnClient = _runOnlyOnClient;
			handlerData.Disabled = _disabled;
			handlerData.Data = _data;

			return handlerData;
		}

		private bool PostSave(int id)
		{
			if (id > 0)
			{
				// Id is read before it is overwritten. A handler saved for the first time (Id 0)
				// is passed to Sort, while an already saved one passes null.
				Owner.Sort(Id > 0 ? null : this);
				Id = id;
				IsModified = false;
				return true;
			}

			// Only reached when the server returns an id of zero or less. Id and the modified flag
			// keep their previous values.
			return false;
		}

		/// <summary>
		/// Equality uses only Id, so any two unsaved handlers (both Id 0) are equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			return obj is ParameterGroupEventHandler eventHandler && this.Id == eventHandler.Id;
		}

		public override int GetHashCode()
		{
			// The hash changes when the first save assigns an Id, so an unsaved handler should not
			// be kept in a hash-based collection across a save.
			return this.Id;
		}

		public override string ToString()
		{
			return string.Format("{0}: {1}", Event, HandlerName);
		}

		/// <summary>
		/// Сравнивает текущий обработчик события в заданном порядке с другим объектом того же типа.
		/// Возвращаемое значение указывает, меньше, равен или больше ли последний по порядку по сравнению с другим объектом.
		/// </summary>
		/// <param name="other">Объект для сравнения с этим экземпляром.</param>
		/// <returns>Произведенное целое число со знаком указывает на относительный порядок объектов, сравнение по Priority и sys% - событиям.</returns>
		public int CompareTo(ParameterGroupEventHandler other)
		{
			// Null sorts first: any handler is greater than null.
			if (other == null)
			{
				return 1;
			}

			// Системные события идут после
			// пользовательских.

			if (Event.IsSystem != other.Event.IsSystem)
			{
				if (Event.IsSystem)
                {
					return 1;
                }
				else
                {
					return -1;
                }
			}

			// Различные события
			// сравниваем по имени.

			if (Event.Id != other.Event.Id)
			{
				return string.Compare(Event.Name, other.Event.Name);
			}

			// Обработчики события сравниваем по приоритету
			// выполнения.

			if (Class == other.Class)
			{
				// The arguments are reversed to sort by descending priority. For example, priority
				// 10 comes before 5 because 5.CompareTo(10) is -1.
				int comparisonResult = other.Priority.CompareTo(Priority);

				if (comparisonResult != 0)
					return comparisonResult;

				// Equal priorities are ordered by handler name.
				return string.Compare(HandlerName, other.HandlerName);
			}

			// Если один из обработчиков - для справочника,
			// то он идёт после обработчиков для классов.

			if (Class == null)
			{
				return 1;
			}

			if (other.Class == null)
			{
				return -1;
			}

			// Обработчики для классов сравниваем по 
			// степени наследования от класса.
			// Чем ближе класс к объекту, тем выше он
			// в списке.

			if (other.Class.IsInherit(Class))
			{
				return 1;
			}
			else if (Class.IsInherit(other.Class))
			{
				return -1;
			}

			// Если ни один класс не является
			// наследником второго, сравниваются
			// их названия.

			return Class.CompareTo(other.Class);
		}
	}
}
