using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References.Events;
using SelroLia.DOCs.Model.Undo;

namespace SelroLia.DOCs.Model.References
{
	public partial class Reference
	{
		/// <summary>
		/// The undo manager bound to this reference (UndoManager.SetReference); objects of the
		/// reference record their undo actions in it.
		/// </summary>
		internal UndoManager UndoManager { get; set; }

		/// <summary>
		/// Whether a change event would reach a handler of this reference; the event arguments
		/// decide which group event they stand for.
		/// </summary>
		internal bool CanRaiseObjectChanged(ObjectChangedEventArgs args)
		{
			return args != null && args.CanRaiseObjectChanged(this);
		}

		/// <summary>
		/// Dispatches a change of an object or a hierarchy link of this reference to the handlers of
		/// the group event the arguments stand for.
		/// </summary>
		internal void RaiseObjectChanged(ObjectChangedEventArgs args)
		{
			if (args == null)
				return;

			if (args.CanRaiseObjectChanged(this))
				args.RaiseObjectChanged(this);
		}

		internal bool CanRaiseEvent(ParameterGroupEvent groupEvent, ObjectChangedEventArgs args)
		{
			var eventHandlers = ParameterGroup.EventHandlers;

			return eventHandlers != null && eventHandlers.CanRaiseEvent(groupEvent, CreateEventContext(args));
		}

		internal void RaiseEvent(ParameterGroupEvent groupEvent, ObjectChangedEventArgs args)
		{
			ParameterGroup.EventHandlers?.RaiseEvent(groupEvent, CreateEventContext(args), this);
		}

		/// <summary>
		/// Called before the handlers of an event of this reference run; false stops the event.
		/// </summary>
		internal virtual bool OnEventRaising(ParameterGroupEvent groupEvent, ref MacroContext context)
		{
			return true;
		}

		/// <summary>
		/// Called after every handler of an event of this reference has run.
		/// </summary>
		internal virtual void OnEventRaised(ParameterGroupEvent groupEvent, MacroContext context)
		{
		}

		/// <summary>
		/// The access filter of this reference instance, added to every load of its objects for
		/// users other than the system and administrators; null when there is none. With clone the
		/// caller gets a copy of its own.
		/// </summary>
		internal SelroLia.DOCs.Model.Search.Filter GetAccessFilterInternal(bool clone = true)
		{
			return clone ? _accessFilter?.Clone() : _accessFilter;
		}

		private static MacroContext CreateEventContext(ObjectChangedEventArgs args)
		{
			var hierarchyLink = args.HierarchyLink;

			return hierarchyLink != null
				? new MacroContext(hierarchyLink.ChildObject, hierarchyLink, args)
				: new MacroContext(args.Object, args);
		}
	}
}
