/*
 * Stores, for a procedure or one of its states, which dialogs objects use plus per-object event
 * handlers and parameter values keyed by object Guid, and moves them to and from XML. Reading
 * clears all three stores, then reads dialog usage, the "Handler" entries under "EventHandlers",
 * and the "ParameterHandlers" list, in that order; writing follows the same order. Event handlers
 * are kept only for objects FindObject can resolve from the procedure or state, so unresolved
 * entries are dropped on read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

using SelroLia.DOCs.Model.Processes.Dialogs;
using SelroLia.DOCs.Model.Processes.Events.Handlers;
using SelroLia.DOCs.Model.Processes.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.Search.Path;

namespace SelroLia.DOCs.Model.Processes.Objects
{
	internal sealed class ProcedureEventHandlersData : AdapterData
	{
		#region Fields

		private const string _dialogUsingString = "DialogUsing";
		private const string _eventHandlersString = "EventHandlers";
		private const string _parameterHandlersString = "ParameterHandlers";

		private ObjectDialogUsingCollection _dialogUsing;

		#endregion

		public ProcedureEventHandlersData(ProcedureReferenceObject procedure, DialogDataCollection dialogs)
		{
			if (dialogs == null)
				throw new ArgumentNullException($"{nameof(dialogs)}");

			Procedure = procedure ?? throw new ArgumentNullException($"{nameof(procedure)}");
			// Connection comes from the procedure's reference, so a procedure is needed even when
			// the data is built for a state.
			Connection = procedure.Reference.Connection;
			_dialogUsing = new ObjectDialogUsingCollection(dialogs);
		}

		public ProcedureEventHandlersData(StateObject state, DialogDataCollection dialogs)
			: this(state?.OwnerProcedure, dialogs)
		{
			State = state;
		}

		public ServerConnection Connection
		{
			get;
		}

		public ProcedureReferenceObject Procedure
		{
			get;
		}

		public StateObject State
		{
			get;
		}

		public ObjectDialogUsingCollection DialogUsing
		{
			get => _dialogUsing;
			internal set
			{
				if (value != null)
					_dialogUsing = value;
			}
		}

		public Dictionary<Guid, ObjectProcessEventHandlerCollection> EventHandlers { get; } =
			new Dictionary<Guid, ObjectProcessEventHandlerCollection>();

		public Dictionary<Guid, ObjectParameterValueCollection> ParameterHandlers { get; } =
			new Dictionary<Guid, ObjectParameterValueCollection>();

		internal ObjectProcessEventHandlerCollection GetEventHandlers(ReferenceObject ro)
		{
			// Returns null rather than an empty collection when nothing is stored for the object's
			// Guid; GetParameters behaves the same way.
			return EventHandlers.TryGetValue(ro.Guid, out var value) ? value : null;
		}

		internal ObjectParameterValueCollection GetParameters(ReferenceObject ro)
		{
			return ParameterHandlers.TryGetValue(ro.Guid, out var value) ? value : null;
		}

		internal void AddEventHandlers(ObjectProcessEventHandlerCollection value)
		{
			EventHandlers[value.ReferenceObject.Guid] = value;
		}

		internal void AddParameters(ObjectParameterValueCollection value)
		{
			ParameterHandlers[value.ObjectGuid] = value;
		}

		internal ReferenceObject FindObject(Guid objectGuid, string path)
		{
			// The procedure and state are matched by Guid directly; any other object is reached
			// through its path, parsed against the procedure reference's parameter group.
			if (objectGuid == Procedure.Guid)
				return Procedure;

			if (State != null && objectGuid == State.Guid)
				return State;

			ReferencePath referencePath;

			if (ReferencePath.TryParse(path, Procedure.Reference.ParameterGroup, out referencePath))
			{
				ObjectValue value;

				if (State == null)
				{
					value = Procedure.GetObjectValue(referencePath, false);
				}
				else
				{
					// For a state, the path is cut down to the part below the state reference's
					// parameter group and is resolved from the state, not from the procedure.
					referencePath = referencePath.GetSubpath(State.Reference.ParameterGroup);
					value = State.GetObjectValue(referencePath, false);
				}

				// A single object matches only if its Guid equals objectGuid; for a collection,
				// the first item with that Guid is returned, or null if none matches.
				if (value.IsObject)
				{
					var co = ((ReferenceObjectValue)value).Object;

					if (co.Guid == objectGuid)
						return co;
				}
				else if (value.IsCollection)
				{
					return ((ListObjectValueCollection)value).OfType<ReferenceObjectValue>()
						.Where(o => o.Object.Guid == objectGuid)
						.Select(o => o.Object)
						.FirstOrDefault();
				}
			}

			return null;
		}

		protected override void ReadXmlCore(XmlReader reader)
		{
			_dialogUsing.Clear();
			EventHandlers.Clear();
			ParameterHandlers.Clear();

			DataAdapterXmlHelper.Read(_dialogUsingString, reader, _dialogUsing);

			if (reader.Name == _eventHandlersString)
			{
				// ReadInnerXml moves the reader past each Handler element, so the loop continues
				// only while the reader lands on another Handler start element.
				if (reader.ReadToFollowing("Handler"))
				{
					do
					{
						var path = reader.GetAttribute("Path");
						// A missing or unparsable Object attribute leaves Guid.Empty; such
						// entries, and ones with empty inner XML, are skipped after the reader has
						// already passed them.
						Guid.TryParse(reader.GetAttribute("Object"), out var objectGuid);

						var inner = reader.ReadInnerXml();

						if (objectGuid != Guid.Empty && !string.IsNullOrEmpty(inner))
						{
							var ro = FindObject(objectGuid, path);

							if (ro != null)
							{
								var handlers = new ObjectProcessEventHandlerCollection(ro);
								DataAdapterXmlHelper.Read(inner, handlers);
								AddEventHandlers(handlers);
							}
						}
					}
					while (reader.Name == "Handler" && reader.NodeType == XmlNodeType.Element);
				}

				reader.ReadEndElement();
			}

			var values = DataAdapterXmlHelper.ReadList(_parameterHandlersString, reader, "Handler",
				() => new ObjectParameterValueCollection(this)).Where(p => p.ObjectGuid != Guid.Empty && p.HaveData);

			foreach (var handlers in values)
				ParameterHandlers[handlers.ObjectGuid] = handlers;
		}

		protected override void WriteXmlCore(XmlWriter writer)
		{
			if (_dialogUsing.Count > 0)
				DataAdapterXmlHelper.Write(_dialogUsingString, writer, _dialogUsing);

			var existHandlers = EventHandlers.Values.Where(h => h?.ExistData == true).ToArray();

			DataAdapterXmlHelper.WriteList(_eventHandlersString, writer, existHandlers, h => h.ExistData);

			var haveParameters = ParameterHandlers.Values.Where(p => p?.HaveData == true).ToArray();

			DataAdapterXmlHelper.WriteList(_parameterHandlersString, writer, haveParameters);
		}
	}
}
