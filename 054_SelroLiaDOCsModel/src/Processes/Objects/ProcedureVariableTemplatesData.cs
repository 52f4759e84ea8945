/*
 * Keeps a procedure's variable templates and moves them to and from a list of "VariablesTemplate"
 * elements inside "VariableTemplates". Each read replaces the collection with a new one filled
 * from that list. Every template is created with this object's connection, which the constructor
 * requires to be non-null.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

using SelroLia.DOCs.Model.Processes.Variables;

namespace SelroLia.DOCs.Model.Processes.Objects
{
	internal sealed class ProcedureVariableTemplatesData : AdapterData
	{
		private const string _variableTemplatesString = "VariableTemplates";

		private VariablesTemplateCollection _variableTemplates;

		public ProcedureVariableTemplatesData(ServerConnection connection)
		{
			Connection = connection ?? throw new ArgumentNullException($"{nameof(connection)}");
			_variableTemplates = new VariablesTemplateCollection();
		}

		public ServerConnection Connection
		{
			get;
		}

		public VariablesTemplateCollection VariableTemplates
		{
			get => _variableTemplates;
			internal set
			{
				// A null assignment is ignored, so VariableTemplates stays non-null after
				// construction and after every read.
				if (value != null)
					_variableTemplates = value;
			}
		}

		protected override void ReadXmlCore(XmlReader reader)
		{
			_variableTemplates = new VariablesTemplateCollection();
			List<VariablesTemplate> variableTemplates = DataAdapterXmlHelper.ReadList(_variableTemplatesString, reader, "VariablesTemplate", () => new VariablesTemplate(Connection));
			_variableTemplates.AddRange(variableTemplates);
		}

		protected override void WriteXmlCore(XmlWriter writer)
		{
			DataAdapterXmlHelper.WriteList(_variableTemplatesString, writer, _variableTemplates);
		}
	}
}
