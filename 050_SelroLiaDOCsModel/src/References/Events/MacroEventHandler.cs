using System;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References.Macros;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Events
{
	/// <summary>
	/// Класс обработчика события, определенного с помощью макроса.
	/// </summary>
	/// <seealso cref="SelroLia.DOCs.Model.References.Events.ParameterGroupEventHandler" />
	public class MacroEventHandler
		: ParameterGroupEventHandler
	{
		/// <summary>
		/// A null tuple means the macro was never looked up. A tuple holding null means it was
		/// looked up and not found, so a failed lookup is not repeated on every read.
		/// </summary>
		private Tuple<Macro> _macro;

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="MacroEventHandler" />.
		/// </summary>
		/// <param name="group">Параметрическая группа, к которой привязано данное событие.</param>
		/// <param name="event">Событие группы.</param>
		/// <param name="macro">Макрос, обрабатывающий данное событие.</param>
		public MacroEventHandler(ParameterGroup group, ParameterGroupEvent @event, Macro macro)
			: base(group, @event)
		{
			Macro = macro;
		}

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="MacroEventHandler" />.
		/// </summary>
		/// <param name="classObject">Класс объекта, к которому привязано данное событие.</param>
		/// <param name="event">Событие класса.</param>
		/// <param name="macro">Макрос, обрабатывающий данное событие.</param>
		public MacroEventHandler(SelroLia.DOCs.Model.Classes.ClassObject classObject, ParameterGroupEvent @event, Macro macro)
			:base(classObject, @event)
		{
			Macro = macro;
		}

		/// <summary>
		/// Macro is not set here. It is resolved lazily from HandlerId on first access.
		/// </summary>
		internal MacroEventHandler(SelroLia.DOCs.Data.ParameterGroupEventHandler source, EventHandlerCollection owner)
			: base(source, owner)
		{
		}

		/// <summary>
		/// Возвращает или задает макрос, обрабатывающий данное событие.
		/// </summary>
		/// <value>Макрос, обрабатывающий данное событие.</value>
		/// <exception cref="System.ArgumentNullException"><paramref name="value"/> равно <see langword="null" />.</exception>
		public Macro Macro
		{
			get
			{
				// The macro is looked up again only if it was never loaded or the cached one
				// reports IsNotActual. A missing Macros collection is cached as "not found".
				if (_macro == null || _macro.Item1?.IsNotActual == true)
					_macro = new Tuple<Macro>(Owner.ParameterGroup.Connection.References.Macros?.Find(HandlerId));
				
				return _macro.Item1;
			}
			set
			{
				if (value == null)
					throw new ArgumentNullException(nameof(value));

				IsModified = true;
				_macro = new Tuple<Macro>(value);
				// The getter finds the macro again by HandlerId, so HandlerId must follow the
				// assigned macro.
				HandlerId = value.Guid;
			}
		}

		/// <summary>
		/// Возвращает задачу, представляющую асинхронную операцию получения бизнес-объекта <see cref="Macro" />.
		/// </summary>
		/// <param name="token">Токен для отмены операции.</param>
		/// <returns>Задача, представляющая асинхронную операцию получения бизнес-объекта <see cref="Macro" />.</returns>
		public async Task<Macro> GetMacroAsync(CancellationToken token = default)
		{
			// This uses the same cache and the same reload rule as the Macro getter, so the two
			// stay consistent.
			if (_macro == null || _macro.Item1?.IsNotActual == true)
			{
				var macros = await Owner.ParameterGroup.Connection.References.GetMacrosAsync(token).ConfigureAwait(false);
				var macro = macros == null
					? null
					: await macros.FindAsync(HandlerId, token).ConfigureAwait(false);
				_macro = new Tuple<Macro>(macro);
			}

			return _macro.Item1;
		}

		/// <summary>
		/// Возвращает имя обработчика.
		/// </summary>
		/// <value>Имя обработчика.</value>
		public override string HandlerName
		{
			get
			{
				var name = Macro?.Name;
				// A missing macro and a macro with no name both give UnknownEventHandler.
				if (name == null)
					return SelroLia.DOCs.Resources.Strings.Texts.UnknownEventHandler;

				return (string)name;
			}
		}

		/// <summary>
		/// Возвращает признак того, что обработчик является макросом.
		/// </summary>
		/// <value>
		/// Всегда равно <see langword="true" /> в данном классе.
		/// </value>
		public sealed override bool IsMacro
		{
			get
			{
				return true;
			}
		}

		internal override void RaiseEvent(MacroContext context)
		{
			var macro = Macro;

			if (macro == null)
				return;

			// The re-entry guard applies only to system events (negative Id) that have a reference
			// object, because the key is built from that object.
			bool isSystemEvent = Event.IsSystem && context.ReferenceObject != null;
			var systemEventKey = 0;

			if (isSystemEvent)
			{
				// Генерируем системный ключ события для механизма защиты от зацикливания.
				systemEventKey = GetSystemEventKey(context);

				// If this key is already running on the connection, the same handler is already
				// working on the same object, link or parameter further up the stack. The call is
				// skipped so that changes made by the macro do not set it off again without end.
				// The key is removed in the finally block, so the event can fire again once this
				// run ends.
				if (!context.Connection.Data.TryInsertRunningSystemEventKey(systemEventKey))
					return;
			}

			try
			{
				context.Handler = this;
				macro.Run(
					context,
					EntryPoint);
			}
			catch (MacroInvocationException ex)
			{
				// A MacroInvocationException with no inner exception is rethrown unchanged.
				// Otherwise its cause is rewrapped with the macro name, event and group.
				if (ex.InnerException == null)
					throw;
				else
					throw new MacroInvocationException((string)macro.Name, Event, Owner.ParameterGroup,
						ex.InnerException);
			}
			finally
			{
				// This runs even when the macro throws, so the handler is cleared and the running
				// key is always released.
				context.Handler = null;

				if (isSystemEvent)
					context.Connection.Data.RemoveRunningSystemEventKey(systemEventKey);
			}
		}

		/// <summary>
		/// The key is built from the handler Id, the reference Id and the link Guid, or the object
		/// Guid if there is no link. For example, Id 5, reference 12 and object guid G give
		/// "[5][12][G]". A parameter change adds "[parameterId]". The string's hash code is the
		/// stored key.
		/// </summary>
		private int GetSystemEventKey(MacroContext context)
		{
			string itemStr = "[{0}]";
			var key = new System.Text.StringBuilder()
				.AppendFormat(itemStr, Id)
				.AppendFormat(itemStr, context.ReferenceObject.Reference.Id);
			// Using the link Guid keeps events on different hierarchy links of the same object
			// apart.
			var linkId = context.HierarchyLink == null ? context.ReferenceObject.Guid : context.HierarchyLink.Guid;
			key.AppendFormat(itemStr, linkId);

			var keyStr = key.ToString();

			// Other change types add nothing to the key.
			if (context.ModelChangedArgs != null)
			{
				switch (context.ModelChangedArgs.Type)
				{
					case ObjectChangeType.Parameter:
						keyStr = $"{keyStr}[{context.ChangedParameter.ParameterInfo.Id}]";
						break;
					case ObjectChangeType.Link:
						keyStr = $"{keyStr}[{context.ChangedLink.LinkGroup.Id}]";
						break;
				}
			}

			return keyStr.GetHashCode();
		}

		internal override SelroLia.DOCs.Data.EventType GetEventType()
		{
			return SelroLia.DOCs.Data.EventType.Macro;
		}

		/// <summary>
		/// True only before the first lookup. A lookup that found no macro counts as loaded.
		/// </summary>
		internal bool NeedMacroLoad()
		{
			return _macro == null;
		}

		internal void SetLoadedMacro(Macro value)
		{
			_macro = new Tuple<Macro>(value);
		}
	}
}
