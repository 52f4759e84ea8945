/*
 * Search filter for processes whose variables come from a ProcessVariableCollection and are left
 * out of serialization.
 */
using System;
using System.Xml.Serialization;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Configuration.Variables;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Search.Processes
{
	[Serializable]
	public class ProcessFilter : Filter, IXmlSerializable
	{
		public ProcessFilter()
		{
		}

		public ProcessFilter(ServerConnection connection)
			: base(connection)
		{
		}

		public ProcessFilter(ParameterGroup masterGroup)
			: base(masterGroup)
		{
		}

		public ProcessFilter(ReferenceInfo referenceInfo)
			: base(referenceInfo)
		{
		}

		public ProcessFilter(Filter source)
			: base(source)
		{
		}

		protected override bool SerializeVariables
		{
			get
			{
				return false;
			}
		}

		protected override VariableCollection CreateVariables()
		{
			return new ProcessVariableCollection(Connection);
		}

		public new static ProcessFilter Deserialize(string xml, ServerConnection connection)
		{
			try
			{
				// XML that fails to deserialize as a ProcessFilter with InvalidOperationException
				// is read as a plain Filter and copied into a new ProcessFilter.
				return XmlSerializerManager.Deserialize<ProcessFilter>(xml, connection, true);
			}
			catch (InvalidOperationException)
			{
				return new ProcessFilter(XmlSerializerManager.Deserialize<Filter>(xml, connection, true));
			}
		}

		public override Filter Clone()
		{
			// Cloning goes through the copy constructor, so the copy stays a ProcessFilter.
			return new ProcessFilter(this);
		}
	}
}
