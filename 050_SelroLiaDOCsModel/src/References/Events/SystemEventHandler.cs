using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Events
{
	/// <summary>
	/// Класс обработчика события, определенного C# классом.
	/// </summary>
	public class SystemEventHandler
		: ParameterGroupEventHandler
	{
		#region Constructors

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="SystemEventHandler" />.
		/// </summary>
		/// <param name="group">Параметрическая группа, к которой привязано данное событие.</param>
		/// <param name="event">Событие группы.</param>
		/// <param name="provider">Поставщик исполняемого кода, обрабатывающий данное событие.</param>
		public SystemEventHandler(ParameterGroup group, ParameterGroupEvent @event, ISystemEventHandlerProvider provider)
			: base(group, @event)
		{
			Provider = provider;
			// The Provider setter sets IsModified to true. It is reset afterwards so that a newly
			// built handler starts unmodified, which means these two lines must stay in this
			// order.
			IsModified = false;
		}

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="SystemEventHandler" />.
		/// </summary>
		/// <param name="classObject">Класс объекта, к которому привязано данное событие.</param>
		/// <param name="event">Событие класса.</param>
		/// <param name="provider">Поставщик исполняемого кода, обрабатывающий данное событие.</param>
		public SystemEventHandler(SelroLia.DOCs.Model.Classes.ClassObject classObject, ParameterGroupEvent @event, ISystemEventHandlerProvider provider)
			: base(classObject, @event)
		{
			Provider = provider;
			IsModified = false;
		}

		/// <summary>
		/// The provider is not set here. It is resolved from HandlerId on first access.
		/// </summary>
		internal SystemEventHandler(SelroLia.DOCs.Data.ParameterGroupEventHandler source, EventHandlerCollection owner)
			: base(source, owner)
		{
		}

		#endregion

		#region Properties

		/// <summary>
		/// Возвращает или задает поставщика исполняемого кода, обрабатывающего данное событие.
		/// </summary>
		/// <value>Поставщик исполняемого кода, обрабатывающий данное событие.</value>
		/// <exception cref="System.ArgumentNullException"><paramref name="value"/> равно <see langword="null" />.</exception>
		/// <exception cref="System.ArgumentException"><paramref name="value"/> не поддерживает параметрическую группу данного события.</exception>
		public ISystemEventHandlerProvider Provider
		{
			get
			{
				// The provider is looked up by HandlerId and the group's Guid. Only a non-null
				// result is cached, so a failed lookup is tried again on every read.
				return _provider ?? (_provider = ReferenceCatalog.GetSystemEventHandler(HandlerId, Owner.ParameterGroup.Guid));
			}
			set
			{
				if (value == null)
					throw new ArgumentNullException(nameof(value));

				// The group is checked before any state changes, so a rejected provider leaves the
				// handler as it was. The exception message is the parameter name.
				if (!value.SupportsParameterGroup(Owner.ParameterGroup.Guid))
					throw new ArgumentException(nameof(value));

				IsModified = true;
				_provider = value;
				// HandlerId is kept in step with the provider so that the lazy lookup finds it
				// again.
				HandlerId = value.Guid;
			}
		}

		/// <summary>
		/// Возвращает имя обработчика.
		/// </summary>
		/// <value>Имя обработчика.</value>
		public override string HandlerName
		{
			get
			{
				// When no provider is found, Provider is read twice and the lookup runs both
				// times.
				if (Provider != null)
				{
					return Provider.HandlerName;
				}

				return SelroLia.DOCs.Resources.Strings.Texts.UnknownEventHandler;
			}
		}

		/// <summary>
		/// Возвращает признак того, что обработчик является системным.
		/// </summary>
		/// <value>
		/// <see langword="true" />, если обработчик является системным, иначе <see langword="false" />. Всегда равно <see langword="true" /> в данном классе.
		/// </value>
		public sealed override bool IsSystem
		{
			get
			{
				return true;
			}
		}

		#endregion

		#region Methods

		internal override void RaiseEvent(MacroContext context)
		{
			// Without a provider nothing runs. Unlike the macro handler, there is no re-entry
			// guard and context.Handler is not set.
			Provider?.Run(context, EntryPoint, Data.AsArray<object>());
		}

		internal override SelroLia.DOCs.Data.EventType GetEventType()
		{
			return SelroLia.DOCs.Data.EventType.System;
		}

		#endregion

		ISystemEventHandlerProvider _provider;
	}
}
