/*
 * Connects a procedure reference object to its extended data (variables, parameter values, event
 * handlers and a run dialog), which is kept as XML text in the procedure's VariablesData field.
 * The overrides give the base adapter a manager built from the procedure's connection, version and
 * edit date, load data by parsing that field, and save data by serializing back into it. Most
 * public members forward to the manager. GetExtendedData(ReferenceObject) exports the part of the
 * data tied to one object and its table rows, and SetExtendedData(string, map) imports such XML,
 * remapping object GUIDs and merging variables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.Processes.Dialogs;
using SelroLia.DOCs.Model.Processes.Events.Handlers;
using SelroLia.DOCs.Model.Processes.Parameters;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Resources;

namespace SelroLia.DOCs.Model.Processes.Objects
{
	internal sealed class ProcedureExtendedDataAdapter : ExtendedDataAdapter, IProcedureExtendedDataAdapter
	{
		#region Constructors

		internal ProcedureExtendedDataAdapter(ProcedureReferenceObject procedure)
			: base(procedure)
		{
			if (procedure == null)
				throw new ArgumentNullException("procedure");

			// Cached connection used to build the variable collections in the export and import
			// methods below.
			Connection = procedure.Reference.Connection;
		}

		#endregion

		#region Properties

		public sealed override IEnumerable<ProcessEventHandlerCollection> Handlers
		{
			// Handlers are looked up in the manager with the procedure itself as the owning
			// object.
			get { return ExtendedDataManager.GetHandlers(Procedure); }
		}

		internal ProcedureExtendedData Data
		{
			// The cast holds for data made by CreateExtendedData or GetExtendedData below; any
			// other BaseExtendedData in the manager would throw InvalidCastException here.
			get { return (ProcedureExtendedData)ExtendedDataManager.Data; }
		}

		public DialogData RunDialog
		{
			get { return ExtendedDataManager.RunDialog; }
		}

		public Guid RunDialogGuid
		{
			get { return ExtendedDataManager.RunDialogGuid; }
			set { ExtendedDataManager.RunDialogGuid = value; }
		}

		#endregion

		#region Methods

		internal sealed override ExtendedDataManager CreateExtendedDataManager()
		{
			// The manager is seeded with the procedure's version and edit date as they are at
			// creation time.
			return new ProcedureExtendedDataManager(Procedure.Reference.Connection, Procedure.SystemFields.Version, Procedure.SystemFields.EditDate);
		}

		internal sealed override BaseExtendedData GetExtendedData()
		{
			string procedureData = Procedure.VariablesData.Value;

			ProcedureExtendedData data = new ProcedureExtendedData(Procedure);
			// A null or empty field gives a fresh, empty ProcedureExtendedData instead of an
			// error.
			if (!String.IsNullOrEmpty(procedureData))
			{
				try
				{
					// Root.CreateReader returns a reader positioned before the root, so Read()
					// moves it onto the root element before ReadXml runs.
					XmlReader xmlReader = XDocument.Parse(procedureData).Root.CreateReader();
					xmlReader.Read();
					((IXmlSerializable)data).ReadXml(xmlReader);
				}
				catch (Exception x)
				{
					// Any parse or read failure, including a document with no root, is rethrown
					// with the raw XML text attached.
					throw new XmlDataException(procedureData, x);
				}
			}

			return data;
		}

		internal sealed override Guid GetKey()
		{
			return Procedure.Guid;
		}

		internal sealed override int GetVersion()
		{
			return Procedure.SystemFields.Version;
		}

		internal sealed override DateTime GetEditDate()
		{
			return Procedure.SystemFields.EditDate;
		}

		internal override void Dispose()
		{
			// The null-conditional check makes a second Dispose call do nothing further, because
			// Procedure is already null by then.
			Procedure?.ClearExtendedDataAdapter();
			Procedure = null;
		}
		
		internal sealed override BaseExtendedData CreateExtendedData()
		{
			return new ProcedureExtendedData(Procedure);
		}

		internal sealed override String SerializeExtendedData(BaseExtendedData data)
		{
			ProcedureExtendedData extendedData = data as ProcedureExtendedData;
			// Null, or data of any other derived type, is rejected with InvalidOperationException
			// before serialization.
			if (!(data is ProcedureExtendedData))
			{
				throw new InvalidOperationException();
			}
			return XmlSerializerManager.Serialize(extendedData, Procedure.Reference.Connection, true, true);
		}

		internal sealed override void SetExtendedData(BaseExtendedData data)
		{
			// Writes to the same field GetExtendedData parses, so a save followed by a load
			// round-trips through XML.
			Procedure.VariablesData.Value = SerializeExtendedData(data);
		}

		public void RemoveVariable(ProcessVariable variable)
		{
			ExtendedDataManager.RemoveVariable(variable);
		}

		public void ReplaceVariableEntries(ProcessVariable variable, String oldName)
		{
			ExtendedDataManager.ReplaceVariableEntries(variable, oldName);
		}
		
		public void RemoveDialog(DialogData dialogData)
		{
			ExtendedDataManager.RemoveDialog(dialogData);
		}

		public ObjectParameterValueCollection[] GetParameters()
		{
			// Returns the parameter array held by the current data, not a copy made here.
			return Data.Parameters.Data;
		}

		public void CopyData(Dictionary<Guid, ReferenceObject> map)
		{
			ExtendedDataManager.CopyData(map);
		}

		public void ChangeData(Dictionary<Guid, Guid> map)
		{
			// The stored text is rewritten only while there are no unsaved in-memory changes. When
			// IsModified is true, the map is not applied.
			if (!IsModified && Procedure.VariablesData.Value != null)
				Procedure.VariablesData.Value = ChangeData(Procedure.VariablesData.Value, map);
		}

		/// <summary>
		/// Plain text substitution of GUID strings in the default hyphenated form, one map entry at
		/// a time. A value that equals another key can be replaced again: with A→B and B→C, A ends
		/// as C if A→B is enumerated first.
		/// </summary>
		static string ChangeData(string data, Dictionary<Guid, Guid> map)
		{
			foreach (KeyValuePair<Guid, Guid> entry in map)
			{
				data = data.Replace(entry.Key.ToString(), entry.Value.ToString());
			}

			return data;
		}

		/// <summary>
		/// Depth-first, pre-order walk that adds ro and then every object reached through
		/// one-to-many links marked as tables. A null ro adds nothing.
		/// </summary>
		internal static void GetObjectWithAllListObjects(ReferenceObject ro, List<ReferenceObject> objects)
		{
			if (ro == null)
				return;

			objects.Add(ro);

			foreach (ReferenceObject childRo in from o in ro.Links.ToMany where o.IsTableOneToMany from child in o.Objects select child)
			{
				GetObjectWithAllListObjects(childRo, objects);
			}
		}

		internal string GetExtendedData(ReferenceObject ro)
		{
			// A null object exports as an empty string, not as an empty XML document.
			if (ro == null)
				return String.Empty;

			List<ReferenceObject> objects = new List<ReferenceObject>();
			GetObjectWithAllListObjects(ro, objects);

			Dictionary<ReferenceObject, IEnumerable<ProcessEventHandlerCollection>> objectHandlers = new Dictionary<ReferenceObject, IEnumerable<ProcessEventHandlerCollection>>();
			List<ObjectParameterValueCollection> objectParameterValues = new List<ObjectParameterValueCollection>();
			Dictionary<String, ProcessVariable> variables = new Dictionary<String, ProcessVariable>();

			foreach (ReferenceObject linkObject in objects)
			{
				// Handlers and parameter values are gathered for each object in the walk and stay
				// keyed to the object they came from.
				IEnumerable<ProcessEventHandlerCollection> linkHandlers = ExtendedDataManager.GetHandlers(linkObject);
				objectHandlers.Add(linkObject, linkHandlers);

				ObjectParameterValueCollection values = ExtendedDataManager.GetParameterValuesInternal(linkObject);
				objectParameterValues.Add(values);

				// A variable is exported if a variable handler refers to it or if a parameter
				// value names it.
				ProcessVariable[] handlerVariables = linkHandlers.SelectMany(o => o).OfType<ProcessEventVariableHandler>().Select(o => o.Variable).ToArray();
				String[] parameterVariableNames = values.SelectMany(o => o).OfType<ParameterVariableValue>().Select(o => o.VariableName).ToArray();

				// Union removes repeated instances, and the dictionary then keeps the first
				// variable seen under each name.
				foreach (ProcessVariable variable in ExtendedDataManager.Variables.OfType<ProcessVariable>().Where(o => parameterVariableNames.Contains(o.Name)).ToArray().Union(handlerVariables))
				{
					if (!variables.ContainsKey(variable.Name))
					{
						variables.Add(variable.Name, variable);
					}
				}
			}

			ProcedureExtendedData extendedData = new ProcedureExtendedData(Procedure);

			// The variable collection is replaced only when at least one variable was found.
			// Clones are added so the exported data shares no variable instances with the manager.
			if (variables.Count != 0)
			{
				extendedData.Variables.Variables = new ProcessVariableCollection(Connection);
			}
			foreach (ProcessVariable variable in variables.Values)
			{
				extendedData.Variables.Variables.Add(variable.Clone());
			}

			// Objects with no parameter values are dropped, and Parameters.Data is set only if any
			// remain.
			objectParameterValues = objectParameterValues.Where(o => o.Count > 0).ToList();
			if (objectParameterValues.Count != 0)
			{
				extendedData.Parameters.Data = objectParameterValues.ToArray();
			}

			// Each object that has at least one handler collection gets its own
			// ObjectProcessEventHandlerCollection, filled in the loop below.
			Dictionary<ObjectProcessEventHandlerCollection, IEnumerable<ProcessEventHandlerCollection>> handlers = objectHandlers
				.Where(o => o.Value.Any())
				.ToDictionary(o => new ObjectProcessEventHandlerCollection(o.Key), o => o.Value);

			if (handlers.Count != 0)
			{
				foreach (KeyValuePair<ObjectProcessEventHandlerCollection, IEnumerable<ProcessEventHandlerCollection>> pair in handlers)
				{
					foreach (ProcessEventHandlerCollection handler in pair.Value)
					{
						pair.Key.Add(handler);
					}
				}

				extendedData.Events.Data = handlers.Keys.ToArray();
			}

			// Serialized with the exported object's connection rather than the procedure's.
			return XmlSerializerManager.Serialize(extendedData, ro.Reference.Connection, true, true);
		}

		internal void SetExtendedData(string data, Dictionary<Guid, ReferenceObject> map)
		{
			// Null or empty input returns without touching the manager.
			if (String.IsNullOrEmpty(data))
				return;

			List<String> excludingVariableNames = new List<String>();
			XElement element = XDocument.Parse(data).Root;

			XElement eventsElement = null;
			XElement parametersElement = null;
			XElement variablesElement = null;

			XElement containerVariablesElement = null;
			XElement eventsDataElement = null;
			XElement objectEventsElement = null;

			ProcessVariableCollection variables = null;
			List<ObjectProcessEventHandlerCollection> objectHandlers = null;
			List<ObjectParameterValueCollection> objectParameterValues = null;

			// Each of the Events, Parameters and Variables sections is optional. A missing or
			// empty element leaves its result null, so the matching merge step below is skipped.
			if (element != null)
			{
				eventsElement = element.Element("Events");
				parametersElement = element.Element("Parameters");
				variablesElement = element.Element("Variables");
			}

			if (variablesElement != null && !variablesElement.IsEmpty)
			{
				containerVariablesElement = variablesElement.Element("Variables");

				if (containerVariablesElement != null && !containerVariablesElement.IsEmpty)
				{
					variables = new ProcessVariableCollection(Connection);
					// The reader is passed as created, positioned before the element. The
					// parameter and handler readers below are first advanced with Read().
					variables.ReadXml(containerVariablesElement.CreateReader());
				}
			}

			if (parametersElement != null && !parametersElement.IsEmpty)
			{
				objectParameterValues = new List<ObjectParameterValueCollection>();

				foreach (XElement valuesElement in parametersElement.Elements("ObjectParameterValueCollection"))
				{
					ObjectParameterValueCollection values = new ObjectParameterValueCollection(Procedure.Reference.Connection);

					XmlReader xmlReader = valuesElement.CreateReader();
					xmlReader.Read();
					((IXmlSerializable)values).ReadXml(xmlReader);

					objectParameterValues.Add(values);
				}
			}

			if (eventsElement != null && !eventsElement.IsEmpty)
			{
				eventsDataElement = eventsElement.Element("EventsData");

				if (eventsDataElement != null && !eventsDataElement.IsEmpty)
				{
					objectEventsElement = eventsDataElement.Element("ObjectHandlers");

					if (objectEventsElement != null && !objectEventsElement.IsEmpty)
					{
						objectHandlers = new List<ObjectProcessEventHandlerCollection>();

						foreach (XElement objectElement in objectEventsElement.Elements("Object"))
						{
							XAttribute pathAttr = objectElement.Attribute("Path");
							// The target GUID comes from MasterObject when Path is missing or
							// empty, and otherwise from Object.
							XAttribute guidAttr = pathAttr == null || String.IsNullOrEmpty(pathAttr.Value) ? objectElement.Attribute("MasterObject") : objectElement.Attribute("Object");

							Guid objectGuid;
							// Entries whose GUID is missing, cannot be parsed or is not a key in
							// map are skipped.
							if (guidAttr != null && Guid.TryParse(guidAttr.Value, out objectGuid))
							{
								if (map.ContainsKey(objectGuid))
								{
									ObjectProcessEventHandlerCollection handlers = new ObjectProcessEventHandlerCollection(map[objectGuid]);

									XmlReader xmlReader = objectElement.CreateReader();
									xmlReader.Read();
									((IXmlSerializable)handlers).ReadXml(xmlReader);

									objectHandlers.Add(handlers);
								}
							}
						}
					}
				}
			}

			// New names are cloned into the manager. If a name already exists with a different
			// IsArray or Type, the current variable is kept and the name is excluded. For example,
			// an imported scalar "Count" meeting an existing array "Count" excludes "Count". A
			// matching name and shape simply reuses the existing variable.
			if (variables != null)
			{
				foreach (ProcessVariable variable in variables.OfType<ProcessVariable>())
				{
					if (!ExtendedDataManager.Variables.OfType<ProcessVariable>().Any(o => o.Name == variable.Name))
					{
						ExtendedDataManager.Variables.Add(variable.Clone());
					}
					else
					{
						ProcessVariable currentVariable = (ProcessVariable)ExtendedDataManager.Variables.Find(variable.Name);
						if (currentVariable.IsArray != variable.IsArray
							|| currentVariable.Type != variable.Type)
						{
							excludingVariableNames.Add(variable.Name);
						}
					}
				}
			}

			if (objectParameterValues != null)
			{
				foreach (ObjectParameterValueCollection currentValues in objectParameterValues)
				{
					// Values are applied only to objects present in map, using the object mapped
					// from the stored GUID.
					if (map.ContainsKey(currentValues.ObjectGuid))
					{
						ReferenceObject referenceObject = map[currentValues.ObjectGuid];

						foreach (ParameterValueCollection valuesByParameter in currentValues)
						{
							// The parameter is resolved on the target object by name and by
							// whether it supports many values.
							ProcessParameterInfo parameter = ParametersProvider.GetParameter(referenceObject, valuesByParameter.Parameter).FirstOrDefault(o => o.SupportManyValues == valuesByParameter.SupportManyValues);

							foreach (ParameterValue value in valuesByParameter)
							{
								ParameterVariableValue variableValue = value as ParameterVariableValue;

								// Only values that refer to excluded variables are dropped.
								// Constants and variables that are compatible or newly added pass
								// through.
								if (variableValue == null || !excludingVariableNames.Contains(variableValue.VariableName))
								{
									ExtendedDataManager.SetParameterValue(referenceObject, parameter, value);
								}
							}
						}
					}
				}
			}

			if (objectHandlers != null)
			{
				foreach (ObjectProcessEventHandlerCollection handlers in objectHandlers)
				{
					foreach (ProcessEventHandlerCollection handlerCollection in handlers)
					{
						foreach (ProcessEventHandler value in handlerCollection)
						{
							ProcessEventVariableHandler variableHandler = value as ProcessEventVariableHandler;

							if (variableHandler == null || !excludingVariableNames.Contains(variableHandler.Variable.Name))
							{
								// Handlers are appended to the manager's collection for the mapped
								// object and event. Handlers of excluded variables are skipped by
								// the check above.
								ExtendedDataManager.GetHandlers(handlers.ReferenceObject, handlerCollection.Event).Add(value);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Clears parameter values, dialogs and handlers for ro itself only. Its table rows are not
		/// walked here.
		/// </summary>
		public void RemoveExtendedData(ReferenceObject ro)
		{
			foreach (var values in GetParameterValues(ro))
			{
				values.Clear();
			}

			var dialogs = GetDialogs(ro);
			dialogs.Clear();

			foreach (var handlers in GetHandlers(ro))
			{
				handlers.Clear();
			}
		}

		public void ReplaceExtendedData(ProcedureReferenceObject prototype, Dictionary<Guid, Guid> replaceMap)
		{
			// A prototype that is being changed and already has an adapter supplies its current
			// in-memory data; otherwise its stored field text is used.
			string data = prototype.Changing && prototype.IsExtendedDataAdapterInitialized
				? ((ProcedureExtendedDataAdapter)prototype.ExtendedDataAdapter).GetCurrentExtendedData()
				: prototype.VariablesData.Value;

			// A null source skips the replacement, and null is still written to this procedure's
			// field below.
			if (data != null)
			foreach (var entry in replaceMap)
			{
				data = data.Replace(entry.Key.ToString(), entry.Value.ToString());
			}

			Procedure.VariablesData.Value = data;
		}
		
		internal override void UnregisterExtendedDataManager()
		{
			// Unregisters under the procedure's Guid, the same key GetKey returns.
			ExtendedDataAdapter.UnregisterExtendedDataManager(Procedure.Guid);
		}
		#endregion
	}
}
