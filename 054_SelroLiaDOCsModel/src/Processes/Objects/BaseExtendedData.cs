/*
 * Holds a procedure's extended configuration in five sections: events, variables, parameters,
 * dialogs and variable templates. Each section is created lazily from Procedure or Connection on
 * first access. ReadXml resets the sections, then reads optional child elements in a fixed order:
 * Events, Variables, Parameters, DialogsData, VariableTemplates. When UseStaticData is false, only
 * Variables is read and written, and the other sections are skipped on read and left out on write.
 * After loading, begin and end formulas on the variables become formula handlers on the
 * procedure's wizard events, and dialog layouts get their application attribute renamed.
 */
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Processes.Dialogs.Serialization;
using SelroLia.DOCs.Model.Processes.Events;
using SelroLia.DOCs.Model.Processes.Events.Handlers;
using SelroLia.DOCs.Model.Processes.Events.Serialization;
using SelroLia.DOCs.Model.Processes.Parameters.Serialization;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.References.Procedures;

#pragma warning disable CS1591

namespace SelroLia.DOCs.Model.Processes.Objects
{
	/// <summary>
	/// Представляет расширенные данные процесса.
	/// </summary>
#pragma warning disable CS0618 // Тип или член устарел
	public abstract class BaseExtendedData : IXmlSerializable
#pragma warning restore CS0618 // Тип или член устарел
	{
#pragma warning disable CS0618 // Тип или член устарел
		internal BaseExtendedData()
#pragma warning restore CS0618 // Тип или член устарел
		{
		}

		/// <summary>
		/// Only Procedure is set here, so Connection stays null until a derived class assigns it.
		/// The lazy getters below pass whatever Connection holds at their first access.
		/// </summary>
		internal BaseExtendedData(ProcedureReferenceObject procedure)
		{
			Procedure = procedure;
		}

		/// <summary>
		/// Возвращает соединение с сервером, в рамках которого работает объект.
		/// </summary>
		[XmlIgnore]
		public ServerConnection Connection { get; protected set; }

		/// <summary>
		/// Возвращает объект процесса, для котрого задется расширенная конфигурация.
		/// </summary>
		[XmlIgnore]
		public ProcedureReferenceObject Procedure { get; protected set; }

		/// <summary>
		/// Получает значение, показывающее, используется ли статичная настройка.
		/// </summary>
		protected virtual bool UseStaticData => true;

		#region Events

		private EventsData _events;

		public EventsData Events
		{
			get => _events ?? (_events = UseStaticData ? new EventsData(Procedure) : new EventsData());
			set => _events = value;
		}
		#endregion

		#region Variables

		private VariablesData _variables;

		public VariablesData Variables
		{
			get => _variables ?? (_variables = new VariablesData(Connection));
			set => _variables = value;
		}
		#endregion

		#region Parameters
		
		private ParametersData _parameters;

		public ParametersData Parameters
		{
			get => _parameters ?? (_parameters = new ParametersData(Connection));
			set => _parameters = value;
		}
		#endregion
		
		#region DialogsData

		private DialogsData _dialogsData;

		public DialogsData DialogsData
		{
			get => _dialogsData ?? (_dialogsData = new DialogsData(Connection));
			set => _dialogsData = value;
		}

		#endregion

		#region VariableTemplates

		private VariablesTemplateCollection _variableTemplates;

		public VariablesTemplateCollection VariableTemplates
		{
			get => _variableTemplates ?? (_variableTemplates = new VariablesTemplateCollection());
			set => _variableTemplates = value;
		}
		#endregion

		XmlSchema IXmlSerializable.GetSchema() => null;

		#region Chapters
		/// <summary>
		/// Explicit interface members forward to protected virtual methods so derived classes can
		/// extend reading and writing.
		/// </summary>
		void IXmlSerializable.ReadXml(XmlReader reader) => ReadXml(reader);

		/// <summary>
		/// Выполняет инициализацию объекта на основе данных, полученных из указанного <see cref="XmlReader"/>.
		/// </summary>
		/// <param name="reader">Объект для считыавния.</param>
		protected virtual void ReadXml(XmlReader reader)
		{
			// Each read starts from fresh sections so data from a previous load does not linger.
			// With UseStaticData false, only Variables is reset, and the other sections keep their
			// current or lazily created values.
			if (UseStaticData)
			{
				_events = new EventsData(Procedure);
			}

			_variables = new VariablesData(Connection);
			if (UseStaticData)
			{
				_parameters = new ParametersData(Connection);
				_dialogsData = new DialogsData(Connection);
				_variableTemplates = new VariablesTemplateCollection();
			}

			// The emptiness flag must be taken before ReadStartElement moves past the element. An
			// empty root leaves all sections freshly reset.
			bool isEmptyElement = reader.IsEmptyElement;
			reader.ReadStartElement();

			if (isEmptyElement)
			{
				return;
			}

			// Each section is optional but is matched only in this order, because each check looks
			// at the reader's current node. An empty section element is just consumed.
			if (reader.Name == "Events")
			{
				if (reader.IsEmptyElement)
				{
					reader.ReadStartElement();
				}
				else if (!UseStaticData)
				{
					reader.Skip();
				}
				else
				{
					((IXmlSerializable) _events).ReadXml(reader);
				}
			}

			if (reader.Name == "Variables")
			{
				if (reader.IsEmptyElement)
				{
					reader.ReadStartElement();
				}
				else
				{
					((IXmlSerializable) _variables).ReadXml(reader);
				}
			}

			if (reader.Name == "Parameters")
			{
				if (reader.IsEmptyElement)
				{
					reader.ReadStartElement();
				}
				else if (!UseStaticData)
				{
					reader.Skip();
				}
				else
				{
					((IXmlSerializable) _parameters).ReadXml(reader);
				}
			}

			if (reader.Name == "DialogsData")
			{
				if (reader.IsEmptyElement)
				{
					reader.ReadStartElement();
				}
				else if (!UseStaticData)
				{
					reader.Skip();
				}
				else
				{
					((IXmlSerializable) _dialogsData).ReadXml(reader);
				}
			}

			// Templates are stored as serialized XML text inside the element rather than as child
			// elements, so the content is read as a string and deserialized separately.
			if (reader.Name == "VariableTemplates")
			{
				bool isEmpty = reader.IsEmptyElement;
				reader.ReadStartElement();

				if (!isEmpty)
				{
					if (UseStaticData)
					{
						VariableTemplates = XmlSerializerManager.Deserialize<VariablesTemplateCollection>(reader.ReadString(), Connection, true);

						foreach (var template in VariableTemplates)
						{
							template.Connection = Connection;
						}

						reader.ReadEndElement();
					}
					else
					{
						// The text is still read and the end tag consumed so the reader stays
						// aligned, even though the templates are discarded.
						reader.ReadString();
						reader.ReadEndElement();
					}
				}
			}

			// Moves formulas kept on the variables into event handlers. For example, a non-null
			// BeginFormula becomes a formula handler on the procedure's
			// BeginEditVariablesProcessWizardEvent entry, and BeginFormula is then cleared.
			if (Variables.Variables != null)
			{
				if (Variables.Variables.BeginFormula != null || Variables.Variables.EndFormula != null)
				{
					// This goes through the Events getter, so with UseStaticData false the
					// handlers may land in a lazily created EventsData that has no procedure.
					var wizardHandlers = Events.Data.FirstOrDefault(h => h.ReferenceObject == Procedure);
					if (wizardHandlers == null)
					{
						wizardHandlers = new ObjectProcessEventHandlerCollection(Procedure);
						var wizardHandlerCollection = Events.Data.ToList();
						wizardHandlerCollection.Add(wizardHandlers);
						Events.Data = wizardHandlerCollection.ToArray();
					}

					if (Variables.Variables.BeginFormula != null)
					{
						// First throws InvalidOperationException if the collection has no entry
						// for this event.
						var beginProcessWizardHandlers =
							wizardHandlers.First(h => h.Event == ProcessEventsProvider.BeginEditVariablesProcessWizardEvent);
						var beginFormulaHandler = new ProcessEventFormulaHandler(Connection, beginProcessWizardHandlers.Event,
							Variables.Variables.BeginFormula);
						beginFormulaHandler.BeginChanges();
						beginProcessWizardHandlers.Add(beginFormulaHandler);
						beginFormulaHandler.EndChanges();

						Variables.Variables.BeginFormula = null;
					}

					if (Variables.Variables.EndFormula != null)
					{
						var endProcessWizardHandlers =
							wizardHandlers.First(h => h.Event == ProcessEventsProvider.FinishProcessWizardEvent);
						var endFormulaHandler = new ProcessEventFormulaHandler(Connection, endProcessWizardHandlers.Event,
							Variables.Variables.EndFormula);
						endFormulaHandler.BeginChanges();
						endProcessWizardHandlers.Add(endFormulaHandler);
						endFormulaHandler.EndChanges();

						Variables.Variables.EndFormula = null;
					}

					// The changed flag is cleared so handlers produced by the migration are not
					// reported as edits made after loading.
					wizardHandlers.SetChanged(false);
				}
			}

			if (DialogsData?.Dialogs != null)
			{
				foreach (var dialog in DialogsData.Dialogs)
				{
					// This is a plain text replacement of the attribute, including its leading
					// space. Each dialog is then marked unchanged so the rewrite does not count as
					// an edit.
					dialog.LayoutXml = dialog.LayoutXml.Replace(" application=\"CustomizePropertyPage\"", " application=\"ProcessesCustomizePropertyPage\"");
					dialog.SetChanged(false);
				}
			}
		}

		void IXmlSerializable.WriteXml(XmlWriter writer) => WriteXml(writer);

		/// <summary>
		/// Сериализует текущий объект в элемент <see cref="XmlWriter"/> для сохранения состояния объекта.
		/// </summary>
		/// <param name="writer">Объект записи.</param>
		protected virtual void WriteXml(XmlWriter writer)
		{
			// Writes the sections in the order ReadXml expects; when UseStaticData is false, only
			// Variables is written.
			if (UseStaticData)
			{
				writer.WriteStartElement("Events");
				((IXmlSerializable) Events).WriteXml(writer);
				writer.WriteEndElement();
			}
			
			writer.WriteStartElement("Variables");
			((IXmlSerializable) Variables).WriteXml(writer);
			writer.WriteEndElement();

			if (UseStaticData)
			{
				writer.WriteStartElement("Parameters");
				((IXmlSerializable) Parameters).WriteXml(writer);
				writer.WriteEndElement();

				writer.WriteStartElement("DialogsData");
				((IXmlSerializable) DialogsData).WriteXml(writer);
				writer.WriteEndElement();

				writer.WriteStartElement("VariableTemplates");
				// The finally closes the element even if serializing the templates throws, which
				// keeps the writer's element nesting balanced.
				try
				{
					writer.WriteString(XmlSerializerManager.Serialize(VariableTemplates, Connection, true, true));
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
