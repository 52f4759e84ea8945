using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using SelroLia.DOCs.Model.Processes.Variables;

namespace SelroLia.DOCs.Model.Processes.Objects
{
	/// <summary>
	/// The variables section of a procedure's or process's extended data: the variables with their
	/// begin and end formulas, written inside the section's element.
	/// </summary>
	[Serializable]
	public sealed class VariablesData : IXmlSerializable
	{
		private const string _variablesString = "Variables";

		public VariablesData()
		{
		}

		public VariablesData(ServerConnection connection)
		{
			Connection = connection ?? throw new ArgumentNullException(nameof(connection));
		}

		[XmlIgnore]
		public ServerConnection Connection { get; }

		/// <summary>
		/// The variables; null until read or set.
		/// </summary>
		public ProcessVariableCollection Variables { get; set; }

		/// <summary>
		/// A copy with its own copy of the variables, so edits to one do not reach the other.
		/// </summary>
		public VariablesData Clone()
		{
			var copy = Connection == null ? new VariablesData() : new VariablesData(Connection);
			copy.Variables = (ProcessVariableCollection)Variables?.Clone();
			return copy;
		}

		#region IXmlSerializable Members

		XmlSchema IXmlSerializable.GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Reads the section's element the reader stands on; the variables replace those held.
		/// </summary>
		void IXmlSerializable.ReadXml(XmlReader reader)
		{
			Variables = new ProcessVariableCollection(Connection);
			DataAdapterXmlHelper.Read(_variablesString, reader, Variables);
		}

		void IXmlSerializable.WriteXml(XmlWriter writer)
		{
			if (Variables != null)
				((IXmlSerializable)Variables).WriteXml(writer);
		}

		#endregion
	}
}
