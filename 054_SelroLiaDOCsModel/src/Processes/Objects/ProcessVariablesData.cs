/*
 * Holds a process's variable collection on a given server connection and serializes it as a
 * "Variables" XML element. Each read starts from a new empty collection on the stored connection,
 * so earlier contents never survive a read. An empty collection writes nothing.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

using SelroLia.DOCs.Model.Processes.Variables;

namespace SelroLia.DOCs.Model.Processes.Objects
{
	internal sealed class ProcessVariablesData : AdapterData
	{
		private const string _variablesString = "Variables";

		private ProcessVariableCollection _variables;

		public ProcessVariablesData(ServerConnection connection)
		{
			Connection = connection ?? throw new ArgumentNullException($"{nameof(connection)}");
			_variables = new ProcessVariableCollection(connection);
		}

		public ServerConnection Connection
		{
			get;
		}

		public ProcessVariableCollection Variables
		{
			get => _variables;
			internal set
			{
				// Assigning null has no effect; the existing collection is kept.
				if (value != null)
					_variables = value;
			}
		}

		protected override void ReadXmlCore(XmlReader reader)
		{
			_variables = new ProcessVariableCollection(Connection);
			DataAdapterXmlHelper.Read(_variablesString, reader, _variables);
		}

		protected override void WriteXmlCore(XmlWriter writer)
		{
			if (!_variables.IsEmpty)
				DataAdapterXmlHelper.Write(_variablesString, writer, _variables);
		}
	}
}
