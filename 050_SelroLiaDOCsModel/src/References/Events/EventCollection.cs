/*
 * Holds the events of one parameter group as a read-only list: the group's system events first,
 * then user events from data rows in name order. Lookups accept a string that is tried as a Guid
 * first and otherwise matched by name, ignoring case. Refresh rebuilds the system part and keeps
 * the user events already held. Every mutating IList member throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Model.References.Events
{
    public class EventCollection : IList<ParameterGroupEvent>
    {
        /// <summary>
        /// System events come first and user events follow; GetSystemEvents, GetUserEvents and
        /// Refresh rely on the IsSystem flag, not on position.
        /// </summary>
        internal List<ParameterGroupEvent> _events;

        internal EventCollection(EventHandlerCollection handlers, List<Data.ParameterGroupEvent> userEvents)
        {
            Handlers = handlers;

            // The system event list is taken from the parameter group that the handler collection
            // was given, so Handlers must already carry its ParameterGroup.
            _events = ParameterGroupEvent.GetSystemEvents(Handlers.ParameterGroup);

            if (userEvents != null)
            {
                // User events are appended sorted by name; a null row list leaves only the system
                // events.
                foreach (Data.ParameterGroupEvent userEvent in userEvents.OrderBy(e => e.Name))
                {
                    _events.Add(new UserEvent(this, userEvent));
                }
            }
        }

        internal void Refresh()
        {
            // The filter stays bound to the old list instance, so AddRange below still reads the
            // previous user events after _events is replaced.
            IEnumerable<ParameterGroupEvent> userEvents = _events.Where(e => !e.IsSystem);

            _events = ParameterGroupEvent.GetSystemEvents(Handlers.ParameterGroup);
            _events.AddRange(userEvents);
        }

        public EventHandlerCollection Handlers { get; private set; }

        public List<ParameterGroupEvent> GetSystemEvents()
        {
            return _events.Where(e => e.IsSystem).ToList();
        }

        public List<ParameterGroupEvent> GetUserEvents()
        {
            return _events.Where(e => !e.IsSystem).ToList();
        }

        /// <summary>
        /// Searches only user events: a string that parses as a Guid is matched by Guid, and any
        /// other string by name ignoring case, for example "save" matches an event named "Save".
        /// Null or empty input returns null.
        /// </summary>
        public ParameterGroupEvent GetUserEvent(String @event)
        {
            if (String.IsNullOrEmpty(@event))
            {
                return null;
            }

            IEnumerable<ParameterGroupEvent> events = _events.Where(e => !e.IsSystem);
            return Guid.TryParse(@event, out Guid eventGuid)
                ? events.FirstOrDefault(e => e.Guid == eventGuid)
                : events.FirstOrDefault(e => String.Compare(e.Name, @event, true) == 0);
        }

        /// <summary>
        /// Same lookup rules as GetUserEvent, but system events are searched as well and are found
        /// first because they lead the list.
        /// </summary>
        public ParameterGroupEvent Find(String @event)
        {
            if (String.IsNullOrEmpty(@event))
            {
                return null;
            }

            return Guid.TryParse(@event, out Guid eventGuid)
                ? _events.FirstOrDefault(e => e.Guid == eventGuid)
                : _events.Find(e => String.Compare(e.Name, @event, true) == 0);
        }

        #region Implementation of IList<ParameterGroupEvent>

        public Int32 IndexOf(ParameterGroupEvent item)
        {
            return _events.IndexOf(item);
        }

        public void Insert(Int32 index, ParameterGroupEvent item)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(Int32 index)
        {
            // Forwards to Remove, which throws NotSupportedException, so RemoveAt ends the same
            // way after any index check by the list.
            Remove(_events[index]);
        }

        public ParameterGroupEvent this[Int32 index]
        {
            get => _events[index];
            set => throw new NotSupportedException();
        }

        #endregion

        #region Implementation of ICollection<ParameterGroupEvent>

        public void Add(ParameterGroupEvent item)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        public Boolean Contains(ParameterGroupEvent item)
        {
            return _events.Contains(item);
        }

        public void CopyTo(ParameterGroupEvent[] array, Int32 arrayIndex)
        {
            _events.CopyTo(array, arrayIndex);
        }

        public Int32 Count
        {
            get { return _events.Count; }
        }

        /// <summary>
        /// Reports true to match the NotSupportedException thrown by Add, Insert, Clear, Remove and
        /// the indexer setter.
        /// </summary>
        public Boolean IsReadOnly
        {
            get { return true; }
        }

        public Boolean Remove(ParameterGroupEvent item)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Implementation of IEnumerable<ParameterGroupEvent> / IEnumerable

        public IEnumerator<ParameterGroupEvent> GetEnumerator()
        {
            return _events.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
