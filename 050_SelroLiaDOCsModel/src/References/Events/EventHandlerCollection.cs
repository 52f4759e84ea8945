/*
 * Holds the event handlers of one parameter group, builds them from data rows, keeps them ordered,
 * and runs the matching ones when an event is raised. The data constructor or InitializeAsync must
 * run first, since most members read ParameterGroup or the handler list they set up. Raising goes
 * through GetHandlers, which caches one handler list per event and per event-and-class pair, and
 * then skips disabled handlers and client-only ones on a system connection. Adding and removing
 * require the macro development license, and Sort with a new handler, the deletion callbacks and
 * both removal methods clear the cache after changing the list.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Licensing;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References.Macros;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.Resources.Strings;
using ClassObject = SelroLia.DOCs.Model.Classes.ClassObject;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;

namespace SelroLia.DOCs.Model.References.Events
{
	using Messages = SelroLia.DOCs.Resources.Strings.Messages;
    /// <summary>
    /// Read-only as an IList: Add, Insert, Clear and the indexer setter throw
    /// NotSupportedException, while Remove and RemoveAt delete through the server after a license
    /// check.
    /// </summary>
    public class EventHandlerCollection : IList<ParameterGroupEventHandler>
    {
        /// <summary>
        /// Keys are (eventId, null) for group-level lookups and (eventId, classId) for class-level
        /// ones. The cache is cleared when handlers are added or removed.
        /// </summary>
        private readonly ConcurrentDictionary<(Int32, Int32?), List<ParameterGroupEventHandler>> _handlersByEvent = new ConcurrentDictionary<(Int32, Int32?), List<ParameterGroupEventHandler>>();
        /// <summary>
        /// Null after the parameterless constructor until InitializeAsync calls InitializeHandlers;
        /// members that read it fail before then.
        /// </summary>
        private List<ParameterGroupEventHandler> _handlers;

        internal EventHandlerCollection()
        {
        }

        internal EventHandlerCollection(ParameterGroup parameterGroup, List<Data.ParameterGroupEvent> userEvents, List<Data.ParameterGroupEventHandler> source)
        {
            ParameterGroup = parameterGroup;
            Events = new EventCollection(this, userEvents);
            InitializeHandlers(source);

            // Sort makes no macro lookup for an empty list either, so skipping it here only saves
            // the empty sort.
            if (_handlers.Count > 0)
            {
                Sort(null);
            }
        }

        public EventCollection Events { get; private set; }
        public ParameterGroup ParameterGroup { get; private set; }

        public void RaiseEvent(UserEvent userEvent, MacroContext context)
        {
            // The public overloads pass no reference, so neither the OnEventRaising veto nor the
            // OnEventRaised callback takes place for them.
            RaiseEvent(userEvent, context, null);
        }

        public void RaiseEvent(UIEvent uiEvent, MacroContext context)
        {
            RaiseEvent(uiEvent, context, null);
        }

        public void RaiseEvent(SpecialReferenceEvent specialEvent, MacroContext context)
        {
            RaiseEvent(specialEvent, context, null);
        }

        /// <summary>
        /// Returns the cached list instance, so every caller for the same key shares one list. A
        /// null context throws here, which makes RaiseEvent and CanRaiseEvent throw for one too.
        /// </summary>
        private List<ParameterGroupEventHandler> GetHandlers(ParameterGroupEvent groupEvent, MacroContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            // Group-level handlers apply when there is no current object, when that object belongs
            // to another reference (its reference Id differs from the group Id), or when the group
            // has no classes.
            if (context.ReferenceObject == null || context.ReferenceObject.Reference.Id != ParameterGroup.Id || !ParameterGroup.SupportsClasses)
            {
                // A null class id keeps group keys apart from the class keys.
                return _handlersByEvent.GetOrAdd((groupEvent.Id, (Int32?)null), eventId => ParameterGroup.GetEventHandlers(groupEvent));
            }

            // Class-level lists come from the object's class, so two classes raising the same
            // event get separate cache entries. As with any ConcurrentDictionary.GetOrAdd, the
            // factory may run more than once under contention, but only one result is stored.
            ClassObject classObject = context.ReferenceObject.Class;
            // Example: event 5, class 2 gives the key (5, 2).
            return _handlersByEvent.GetOrAdd((groupEvent.Id, (Int32?)classObject.Id), classId => classObject.GetEventHandlers(groupEvent));
        }

        /// <summary>
        /// Answers whether RaiseEvent would run at least one handler, using the same skip rules,
        /// but it runs nothing and does not consult the reference veto.
        /// </summary>
        internal Boolean CanRaiseEvent(ParameterGroupEvent groupEvent, MacroContext context)
        {
            if (groupEvent == null)
            {
                return false;
            }

            List<ParameterGroupEventHandler> handlers = GetHandlers(groupEvent, context);
            if (handlers.Count == 0)
            {
                return false;
            }

            foreach (ParameterGroupEventHandler eventHandler in handlers)
            {
                if (eventHandler.Disabled)
                {
                    continue;
                }

                // This client-only check is repeated in RaiseEvent, and the two must stay in step
                // or CanRaiseEvent will misreport.
                if (eventHandler.RunOnlyOnClient && ParameterGroup.Connection.IsSystem)
                {
                    continue;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs each enabled handler from GetHandlers in the order of the returned list. No
        /// exception is caught, so a handler that throws stops the rest and OnEventRaised is never
        /// called.
        /// </summary>
        internal void RaiseEvent(ParameterGroupEvent groupEvent, MacroContext context, Reference reference)
        {
            if (groupEvent == null)
            {
                return;
            }

            if (context != null && groupEvent is UserEvent userEvent)
            {
                // Example: a button with EditObject true sets the flag to false, while no button
                // (null) or EditObject false sets it to true. This runs before the handler check,
                // so the context changes even when no handler exists.
                context.CheckCurrentObjectIsChanging = userEvent.Button?.EditObject != true;
            }

            List<ParameterGroupEventHandler> handlers = GetHandlers(groupEvent, context);
            if (handlers.Count == 0)
            {
                return;
            }

            // Может завершить раньше, если кто-то (например, в клиенте или макросам) придет запрет
            if (reference != null && !reference.OnEventRaising(groupEvent, ref context))
            {
                return;
            }

            // The context used from here on is the one OnEventRaising may have replaced through
            // its ref parameter, and OnEventRaised receives that same context.
            foreach (ParameterGroupEventHandler eventHandler in handlers)
            {
                if (eventHandler.Disabled)
                {
                    continue;
                }

                if (eventHandler.RunOnlyOnClient && ParameterGroup.Connection.IsSystem)
                {
                    continue;
                }

                eventHandler.RaiseEvent(context);
            }

            reference?.OnEventRaised(groupEvent, context);
        }

        #region HandlerOperations

        /// <summary>
        /// The shorter overloads pass an empty entry point and priority 0.
        /// </summary>
        public MacroEventHandler AddHandler(ParameterGroupEvent groupEvent, Macro macro)
        {
            return AddHandler(groupEvent, macro, string.Empty, 0);
        }

        public Task<MacroEventHandler> AddHandlerAsync(ParameterGroupEvent groupEvent, Macro macro, CancellationToken token = default)
        {
            return AddHandlerAsync(groupEvent, macro, string.Empty, 0, token);
        }

        public MacroEventHandler AddHandler(ParameterGroupEvent groupEvent, Macro macro, Int32 priority)
        {
            return AddHandler(groupEvent, macro, string.Empty, priority);
        }

        public Task<MacroEventHandler> AddHandlerAsync(ParameterGroupEvent groupEvent, Macro macro, Int32 priority, CancellationToken token = default)
        {
            return AddHandlerAsync(groupEvent, macro, string.Empty, priority, token);
        }

        /// <summary>
        /// Checks the arguments and the license, then saves a new handler and returns it, or null
        /// when Save reports failure. This method neither adds the handler to this list nor clears
        /// the cache itself; in this class, Sort with a non-null handler does both.
        /// </summary>
        public MacroEventHandler AddHandler(ParameterGroupEvent groupEvent, Macro macro, String entryPoint, Int32 priority)
        {
            if (groupEvent == null)
            {
                throw new ArgumentNullException(nameof(groupEvent));
            }

            if (macro == null)
            {
                throw new ArgumentNullException(nameof(macro));
            }

            if (!ParameterGroup.Connection.HasLicense(LicenseFunction.MacroDevelopment))
            {
                throw new InvalidOperationException(Messages.NoLicenseToEditEventHandlers);
            }

            var handler = new MacroEventHandler(ParameterGroup, groupEvent, macro)
            {
                EntryPoint = entryPoint,
                Priority = priority
            };

            return handler.Save() ? handler : null;
        }

        /// <summary>
        /// Because this method is async, the argument and license exceptions are stored in the
        /// returned task instead of being thrown at the call.
        /// </summary>
        public async Task<MacroEventHandler> AddHandlerAsync(ParameterGroupEvent groupEvent, Macro macro, String entryPoint, Int32 priority, CancellationToken token = default)
        {
            if (groupEvent == null)
            {
                throw new ArgumentNullException(nameof(groupEvent));
            }

            if (macro == null)
            {
                throw new ArgumentNullException(nameof(macro));
            }

            if (!ParameterGroup.Connection.HasLicense(LicenseFunction.MacroDevelopment))
            {
                throw new InvalidOperationException(Messages.NoLicenseToEditEventHandlers);
            }

            var handler = new MacroEventHandler(ParameterGroup, groupEvent, macro)
            {
                EntryPoint = entryPoint,
                Priority = priority
            };

            return await handler.SaveAsync(token).ConfigureAwait(false) ? handler : null;
        }

        /// <summary>
        /// System handlers take a provider in place of a macro. The license check, the save and the
        /// null result on failure work as they do for macro handlers.
        /// </summary>
        public SystemEventHandler AddHandler(ParameterGroupEvent groupEvent, ISystemEventHandlerProvider provider, String entryPoint = "", Int32 priority = 0)
        {
            if (groupEvent == null)
            {
                throw new ArgumentNullException(nameof(groupEvent));
            }

            if (provider == null)
            {
                throw new ArgumentNullException(nameof(provider));
            }

            if (!ParameterGroup.Connection.HasLicense(LicenseFunction.MacroDevelopment))
            {
                throw new InvalidOperationException(Messages.NoLicenseToEditEventHandlers);
            }

            var handler = new SystemEventHandler(ParameterGroup, groupEvent, provider)
            {
                EntryPoint = entryPoint,
                Priority = priority
            };

            return handler.Save() ? handler : null;
        }

        public async Task<SystemEventHandler> AddHandlerAsync(ParameterGroupEvent groupEvent, ISystemEventHandlerProvider provider, String entryPoint = "", Int32 priority = 0, CancellationToken token = default)
        {
            if (groupEvent == null)
            {
                throw new ArgumentNullException(nameof(groupEvent));
            }

            if (provider == null)
            {
                throw new ArgumentNullException(nameof(provider));
            }

            if (!ParameterGroup.Connection.HasLicense(LicenseFunction.MacroDevelopment))
            {
                throw new InvalidOperationException(Messages.NoLicenseToEditEventHandlers);
            }

            var handler = new SystemEventHandler(ParameterGroup, groupEvent, provider)
            {
                EntryPoint = entryPoint,
                Priority = priority
            };

            return await handler.SaveAsync(token).ConfigureAwait(false) ? handler : null;
        }

        /// <summary>
        /// Null rows are first removed from the caller's own list. Rows of a type other than Macro
        /// or System produce no handler, and handlers whose Event is null are dropped. The field is
        /// replaced, not appended to.
        /// </summary>
        private void InitializeHandlers(List<Data.ParameterGroupEventHandler> source)
        {
            if (source == null)
            {
                _handlers = new List<ParameterGroupEventHandler>();
                return;
            }

            source.RemoveAll(x => x == null);
            // The capacity is only an upper bound, since rows can still be dropped below.
            _handlers = new List<ParameterGroupEventHandler>(source.Count);

            foreach (Data.ParameterGroupEventHandler handlerRow in source)
            {
                ParameterGroupEventHandler handler = null;

                switch (handlerRow.Type)
                {
                    case EventType.Macro:
                    {
                        handler = new MacroEventHandler(handlerRow, this);
                        break;
                    }
                    case EventType.System:
                    {
                        handler = new SystemEventHandler(handlerRow, this);
                        break;
                    }
                }

                if (handler?.Event != null)
                {
                    _handlers.Add(handler);
                }
            }
        }

        /// <summary>
        /// Async counterpart of the data constructor; unlike that constructor, it sorts even when
        /// there are no handlers.
        /// </summary>
        internal async ValueTask InitializeAsync(ParameterGroup parameterGroup, List<Data.ParameterGroupEvent> userEvents, List<Data.ParameterGroupEventHandler> source, CancellationToken token = default)
        {
            ParameterGroup = parameterGroup;
            Events = new EventCollection(this, userEvents);
            InitializeHandlers(source);

            await SortAsync(null, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Optionally appends a new handler and clears the cache. It then resolves the macros of
        /// the macro handlers that still need one with a single Find call keyed by HandlerId, and
        /// finally sorts the whole list with the handler type's default comparer.
        /// </summary>
        internal void Sort(ParameterGroupEventHandler newHandler)
        {
            if (newHandler != null)
            {
                _handlers.Add(newHandler);
                _handlersByEvent.Clear();
            }

            var macroEventHandlers = _handlers.OfType<MacroEventHandler>().Where(h => h.NeedMacroLoad()).ToList();

            Guid[] macroIds = macroEventHandlers.Select(h => h.HandlerId).ToArray();
            if (macroIds.Length > 0)
            {
                List<ReferenceObject> loadedMacros = ParameterGroup.Connection.References.Macros.Find(macroIds);
                var handlers = new Dictionary<Guid, Macro>(loadedMacros.Count);

                foreach (Macro macro in loadedMacros.OfType<Macro>())
                {
                    // Indexing rather than Add means a duplicate Guid among the results overwrites
                    // the earlier entry instead of throwing.
                    handlers[macro.Guid] = macro;
                }

                foreach (MacroEventHandler macroEventHandler in macroEventHandlers)
                {
                    // When Find did not return a macro, handlerMacro stays null, and null is what
                    // SetLoadedMacro receives.
                    handlers.TryGetValue(macroEventHandler.HandlerId, out Macro handlerMacro);
                    macroEventHandler.SetLoadedMacro(handlerMacro);
                }
            }

            _handlers.Sort();
        }
       
        /// <summary>
        /// Uses the same add-and-clear step as Sort. Its FindAsync request covers the HandlerId of
        /// every macro handler in the list, not only those that still need loading.
        /// </summary>
        internal async ValueTask SortAsync(ParameterGroupEventHandler newHandler, CancellationToken token = default)
        {
            if (newHandler != null)
            {
                _handlers.Add(newHandler);
                _handlersByEvent.Clear();
            }

            Guid[] macroIds = _handlers.OfType<MacroEventHandler>().Select(h => h.HandlerId).ToArray();
            if (macroIds.Length > 0)
            {
                await ParameterGroup.Connection.References.Macros.FindAsync(macroIds, token: token).ConfigureAwait(false);
            }

            _handlers.Sort();
        }

        /// <summary>
        /// Clears the cache as well, because cached lists may still hold the removed handlers.
        /// </summary>
        internal void OnEventDeleted(UserEvent userEvent)
        {
            _handlers.RemoveAll(h => h.Event == userEvent);
            _handlersByEvent.Clear();
        }

        /// <summary>
        /// Handlers with no class can never match a real class here, so group-level handlers
        /// survive a class deletion.
        /// </summary>
        internal void OnClassDeleted(ClassObject classObject)
        {
            _handlers.RemoveAll(h => h.Class == classObject);
            _handlersByEvent.Clear();
        }

        #endregion

        #region Implementation of IList<ParameterGroupEventHandler>

        public Int32 IndexOf(ParameterGroupEventHandler item)
        {
            return _handlers.IndexOf(item);
        }

        public void Insert(Int32 index, ParameterGroupEventHandler item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Goes through Remove, so it needs the license and a successful server delete. An index
        /// out of range throws from the indexer before any of that.
        /// </summary>
        public void RemoveAt(Int32 index)
        {
            Remove(this[index]);
        }

        public ParameterGroupEventHandler this[Int32 index]
        {
            get => _handlers[index];
            set => throw new NotSupportedException();
        }

        #endregion

        #region Implementation of ICollection<ParameterGroupEventHandler>

        public void Add(ParameterGroupEventHandler item)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Compares by instance; the Int32 overload below compares by handler Id.
        /// </summary>
        public Boolean Contains(ParameterGroupEventHandler item)
        {
            return _handlers.Contains(item);
        }

        public Boolean Contains(Int32 eventHandlerId)
        {
            return _handlers.Exists(h => h.Id == eventHandlerId);
        }

        public void CopyTo(ParameterGroupEventHandler[] array, Int32 arrayIndex)
        {
            _handlers.CopyTo(array, arrayIndex);
        }

        public Int32 Count
        {
            get { return _handlers.Count; }
        }

        public Boolean IsReadOnly
        {
            // Reports read-only because Add, Insert, Clear and the setter throw, although Remove
            // still deletes handlers.
            get { return true; }
        }

        public Boolean Remove(ParameterGroupEventHandler item)
        {
            if (!ParameterGroup.Connection.HasLicense(LicenseFunction.MacroDevelopment))
            {
                throw new InvalidOperationException(Messages.NoLicenseToEditEventHandlers);
            }

            // Order matters here: the server is asked to delete only when the item is in this
            // list, and the local list and cache change only after the server confirms. The
            // license check above throws even for a null item.
            if (item == null || !_handlers.Contains(item) || !ParameterGroup.Connection.Server.DeleteEventHandler(item.Id, null))
            {
                return false;
            }

            _handlers.Remove(item);
            _handlersByEvent.Clear();
            return true;
        }

        public async ValueTask<Boolean> RemoveAsync(ParameterGroupEventHandler item, CancellationToken token = default)
        {
            if (!ParameterGroup.Connection.HasLicense(LicenseFunction.MacroDevelopment))
            {
                throw new InvalidOperationException(Messages.NoLicenseToEditEventHandlers);
            }

            // Mirrors Remove: the server is called only for an item this list contains, and a
            // false from the server leaves the list and cache unchanged.
            Boolean result = (item != null && _handlers.Contains(item));
            if (result)
            {
                result = await ParameterGroup.Connection.Server.DeleteEventHandlerAsync(item.Id, token).ConfigureAwait(false);
            }

            if (!result)
            {
                return false;
            }

            _handlers.Remove(item);
            _handlersByEvent.Clear();
            return true;
        }

        #endregion

        #region Implementation of IEnumerable<ParameterGroupEventHandler> / IEnumerable

        /// <summary>
        /// Enumerates the live list, so a change made through Sort, Remove or the deletion
        /// callbacks during enumeration makes the enumerator throw InvalidOperationException.
        /// </summary>
        public IEnumerator<ParameterGroupEventHandler> GetEnumerator()
        {
            return _handlers.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
