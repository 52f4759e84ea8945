/*
 * Keeps, for one reference object, a set of process event handler collections and tracks whether
 * any of them has changed. The list is built lazily from the events the provider returns for the
 * object, one wrapper per event, and Replace swaps entries by event Guid. Change state combines a
 * local flag with each child's flag. ReadXml fills the existing wrappers from XML, and WriteXml
 * emits either a Handler element or an Object/Events pair, depending on the schema the writer
 * reports.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search.Path;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
	internal sealed class ObjectProcessEventHandlerCollection : ICollection<ProcessEventHandlerCollection>,
		IXmlSerializable
	{
		#region Constructors

		public ObjectProcessEventHandlerCollection(ReferenceObject ro)
		{
			ReferenceObject = ro ?? throw new ArgumentNullException(nameof(ro));
		}

		/// <summary>
		/// The new instance's Handlers getter first builds wrappers from the provider. Each source
		/// entry then replaces the wrapper with the same event Guid. Replace goes through Add, so a
		/// copied entry whose event rejects the object throws.
		/// </summary>
		internal ObjectProcessEventHandlerCollection(ObjectProcessEventHandlerCollection source)
		{
			if (source == null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			ReferenceObject = source.ReferenceObject;

			foreach (ProcessEventHandlerCollection handlers in source)
			{
				Replace(new ProcessEventHandlerCollection(handlers));
			}

			// Add set the flag during copying, so it is reset here. IsChanged can still report
			// true if a copied child reports changed.
			_isChanged = false;
		}

		#endregion

		#region ICollection<ProcessEventHandlerCollection> Members

		public int Count => Handlers.Count;

		public bool IsReadOnly => ((ICollection<ProcessEventHandlerCollection>)Handlers).IsReadOnly;

		#endregion

		/// <summary>
		/// Double-checked locking guards only the first creation of the list; later Add, Remove and
		/// Clear calls on it take no lock.
		/// </summary>
		internal List<ProcessEventHandlerCollection> Handlers
		{
			get
			{
				if (_handlers == null)
				{
					lock (_handlersSync)
					{
						if (_handlers == null)
						{
							_handlers = CreateHandlers();
						}
					}
				}

				return _handlers;
			}
		}

		public ReferenceObject ReferenceObject { get; }

		public bool IsChanged
		{
			get => _isChanged || Handlers.Any(h => h.IsChanged);
			// The flag only ever latches to true here, because once it is set, assignments are
			// ignored. Only SetChanged(false) can clear it.
			private set
			{
				if (_isChanged)
				{
					return;
				}

				_isChanged = value;
			}
		}

		internal bool ExistData => Count > 0 && this.Any(h => h != null && h.ExistData);

		#region ICollection<ProcessEventHandlerCollection> Members

		public void Add(ProcessEventHandlerCollection item)
		{
			if (item == null)
			{
				throw new ArgumentNullException(nameof(item));
			}

			// Add checks only that the event accepts the object. It does not look for an existing
			// entry with the same event Guid, so duplicates are possible unless the caller goes
			// through Replace.
			if (!item.Event.IsAllow(ReferenceObject))
			{
				throw new InvalidOperationException("item.Event.IsAllow(ReferenceObject)");
			}

			Handlers.Add(item);
			IsChanged = true;
		}

		public bool TryAdd(ProcessEventHandlerCollection item)
		{
			if (item == null)
			{
				throw new ArgumentNullException(nameof(item));
			}

			if (!item.Event.IsAllow(ReferenceObject))
			{
				return false;
			}

			Handlers.Add(item);
			IsChanged = true;
			return true;
		}

		public void Clear()
		{
			Handlers.Clear();
			// Dropping the list means the next access rebuilds it from the provider. If the
			// provider returns 3 events, Count is 3 again right after Clear.
			_handlers = null;
			IsChanged = true;
		}

		public bool Contains(ProcessEventHandlerCollection item)
		{
			// A null item returns false without searching the list.
			return item != null && Handlers.Contains(item);
		}

		public void CopyTo(ProcessEventHandlerCollection[] array, int arrayIndex)
		{
			Handlers.CopyTo(array, arrayIndex);
		}

		public bool Remove(ProcessEventHandlerCollection item)
		{
			// The change flag is set only when an item was actually removed.
			bool result = Handlers.Remove(item);

			if (result)
			{
				IsChanged = true;
			}

			return result;
		}

		void ICollection<ProcessEventHandlerCollection>.Add(ProcessEventHandlerCollection item)
		{
			Add(item);
		}

		void ICollection<ProcessEventHandlerCollection>.Clear()
		{
			Clear();
		}

		bool ICollection<ProcessEventHandlerCollection>.Contains(ProcessEventHandlerCollection item)
		{
			return Contains(item);
		}

		void ICollection<ProcessEventHandlerCollection>.CopyTo(ProcessEventHandlerCollection[] array, int arrayIndex)
		{
			CopyTo(array, arrayIndex);
		}

		int ICollection<ProcessEventHandlerCollection>.Count => Count;

		bool ICollection<ProcessEventHandlerCollection>.IsReadOnly => IsReadOnly;

		bool ICollection<ProcessEventHandlerCollection>.Remove(ProcessEventHandlerCollection item)
		{
			return Remove(item);
		}

		#endregion

		public ObjectProcessEventHandlerCollection Clone()
		{
			return new ObjectProcessEventHandlerCollection(this);
		}

		#region IEnumerable<ProcessEventHandlerCollection> Members

		public IEnumerator<ProcessEventHandlerCollection> GetEnumerator()
		{
			return Handlers.GetEnumerator();
		}

		IEnumerator<ProcessEventHandlerCollection> IEnumerable<ProcessEventHandlerCollection>.GetEnumerator()
		{
			return GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		internal void Replace(ProcessEventHandlerCollection collection)
		{
			if (collection == null)
			{
				throw new ArgumentNullException(nameof(collection));
			}

			// Entries are matched by event Guid, and only the first match is removed before the
			// new collection is added.
			ProcessEventHandlerCollection coll = this.FirstOrDefault(h => h.Event.Guid == collection.Event.Guid);

			if (coll != null)
			{
				Remove(coll);
			}

			Add(collection);
		}

		internal bool TryReplace(ProcessEventHandlerCollection collection)
		{
			if (collection == null)
			{
				throw new ArgumentNullException(nameof(collection));
			}

			ProcessEventHandlerCollection coll = this.FirstOrDefault(h => h.Event.Guid == collection.Event.Guid);

			// The old entry is removed even if TryAdd then refuses the new one, so a false result
			// leaves no entry for that event.
			if (coll != null)
			{
				Remove(coll);
			}

			return TryAdd(collection);
		}

		/// <summary>
		/// Passing true marks only this level. Passing false clears this level and every child,
		/// which is what makes IsChanged return false again.
		/// </summary>
		internal void SetChanged(bool value)
		{
			if (value)
			{
				_isChanged = true;
				return;
			}

			_isChanged = false;

			foreach (ProcessEventHandlerCollection handler in this)
			{
				handler.SetChanged(value);
			}
		}

		public override string ToString()
		{
			return ReferenceObject?.ToString();
		}

		#region Private Members

		internal const string HandlerString = "Handler";
		private const string ReferenceString = "Reference";
		private const string MasterObjectString = "MasterObject";
		internal const string PathString = "Path";
		internal const string ObjectString = "Object";
		private const string EventString = "Event";
		private const string EventsString = "Events";
		private const string GuidString = "Guid";

		private List<ProcessEventHandlerCollection> _handlers;
		private readonly object _handlersSync = new object();
		private bool _isChanged;

		private List<ProcessEventHandlerCollection> CreateHandlers()
		{
			var events = ProcessEventsProvider.GetEvents(ReferenceObject);
			var wrappers = new List<ProcessEventHandlerCollection>(events.Length);

			foreach (var e in events)
			{
				wrappers.Add(new ProcessEventHandlerCollection(ReferenceObject.Reference.Connection, e, ReferenceObject));
			}

			return wrappers;
		}

		/// <summary>
		/// The recursion climbs to the master object and starts the path from the master's
		/// parameter group. On the way back down it appends each detail level's link group, so the
		/// path runs master-first. For example, if C's master is B and B's master is A, the path is
		/// A's group, then B's link group, then C's link group, and A is returned.
		/// </summary>
		private static ReferenceObject BuildPath(ReferenceObject ro, ref ReferencePath path)
		{
			if (!ro.IsMaster)
			{
				var returnValue = BuildPath(ro.MasterObject, ref path);
				path.AddGroup(ro.Reference.LinkInfo.LinkGroup);
				return returnValue;
			}

			path = new ReferencePath(ro.Reference.ParameterGroup);
			return ro;
		}

		#endregion

		#region IXmlSerializable Members

		XmlSchema IXmlSerializable.GetSchema()
		{
			return null;
		}

		void IXmlSerializable.ReadXml(XmlReader reader)
		{
			// An empty element leaves the current wrappers as they are.
			if (reader.IsEmptyElement)
			{
				return;
			}

			// With the new schema the reader must sit on Events and descend to its first Event.
			// With the old schema it must sit on Object and move forward to Events and then to
			// Event.
			if (DataAdapterXmlHelper.IsNewSchema(reader))
			{
				if (reader.Name != EventsString || !reader.ReadToDescendant(EventString))
				{
					return;
				}
			}
			else if (reader.Name != ObjectString || !reader.ReadToFollowing(EventsString) || !reader.ReadToFollowing(EventString))
			{
				return;
			}

			do
			{
				var eventGuid = reader.GetGuidAttribute(GuidString);

				if (eventGuid == Guid.Empty)
				{
					// Inside a do-while, continue jumps to the loop condition, so the reader still
					// advances to the next Event sibling.
					continue;
				}

				// An exact event Guid match is preferred. Otherwise the entry is matched through
				// its base event's Guid. Events with no matching wrapper are skipped.
				var collection = Handlers.FirstOrDefault(h => h.Event.Guid == eventGuid) ?? Handlers.FirstOrDefault(h => h.Event.BaseEvent != null && h.Event.BaseEvent.Guid == eventGuid);

				if (collection == null)
				{
					continue;
				}

				DataAdapterXmlHelper.ReadSubtree(reader, collection);
			} while (reader.ReadToNextSibling(EventString));
		}

		void IXmlSerializable.WriteXml(XmlWriter writer)
		{
			if (ReferenceObject == null)
			{
				return;
			}

			var handlers = Handlers.Where(h => h != null).ToArray();

			if (handlers.Length == 0)
			{
				return;
			}

			var ro = ReferenceObject;
			ReferencePath path = null;

			// The path is built only for detail objects and stays null for a master. Each later
			// use of it is guarded by the same IsMaster test.
			if (!ro.IsMaster)
			{
				ro = BuildPath(ro, ref path);
			}

			if (DataAdapterXmlHelper.IsNewSchema(writer))
			{
				// The new schema writes one Handler element with an optional Path and the object's
				// own Guid, followed directly by each child's output.
				writer.WriteStartElement(HandlerString);

				try
				{
					if (!ReferenceObject.IsMaster)
					{
						writer.WriteAttribute(PathString, path.Serialize(ObjectSerializationMode.Guid, false));
					}

					writer.WriteAttribute(ObjectString, ReferenceObject.Guid);

					foreach (ProcessEventHandlerCollection hcoll in handlers)
					{
						// An exception from one child's output is caught so the rest are still
						// written, and the finally block keeps the element closed.
						try
						{
							((IXmlSerializable)hcoll).WriteXml(writer);
						}
						catch
						{
						}
					}
				}
				finally
				{
					writer.WriteEndElement();
				}
			}
			else
			{
				writer.WriteStartElement(ObjectString);

				try
				{
					// Here ro is the master, which is the object itself when it is a master. The
					// old schema records the master's parameter group and Guid, and adds Path and
					// Object only for detail objects.
					writer.WriteAttribute(ReferenceString, ro.Reference.ParameterGroup.Guid);
					writer.WriteAttribute(MasterObjectString, ro.Guid);

					if (!ReferenceObject.IsMaster)
					{
						writer.WriteAttribute(PathString, path.Serialize(ObjectSerializationMode.Guid, false));
						writer.WriteAttribute(ObjectString, ReferenceObject.Guid);
					}

					writer.WriteStartElement(EventsString);

					try
					{
						foreach (ProcessEventHandlerCollection hcoll in handlers)
						{
							try
							{
								((IXmlSerializable)hcoll).WriteXml(writer);
							}
							catch
							{
							}
						}
					}
					finally
					{
						// The nested finally blocks close Events and then Object, so the elements
						// stay balanced even when writing fails partway.
						writer.WriteEndElement();
					}
				}
				finally
				{
					writer.WriteEndElement();
				}
			}
		}

		#endregion
	}
}
