/*
 * Describes one server, with its version, service name, start time and uptime, plus its databases.
 * In XML it becomes a "Server" element whose databases are repeated Database children, each a
 * ToolkitDatabaseInformation. Clone copies the scalars and passes Databases through
 * CloneHelper.Clone.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.DatabaseToolkit
{
	[Serializable]
	[DataContract]
	[XmlRoot("Server")]
	public class ToolkitServerInformation : ToolkitBaseItem, ICloneable
	{
		[DataMember(Order = 100, EmitDefaultValue = false)]
		[XmlAttribute("Name")]
		public virtual string ServerName { get; set; }

		[DataMember(Order = 101, EmitDefaultValue = false)]
		[XmlAttribute("Version")]
		public virtual string Version { get; set; }

		[DataMember(Order = 102, EmitDefaultValue = false)]
		[XmlAttribute("ServiceName")]
		public virtual string ServiceName { get; set; }

		[DataMember(Order = 103, EmitDefaultValue = false)]
		[XmlAttribute("Started")]
		public virtual DateTime Started { get; set; }

		/// <summary>
		/// DaysRunning is stored on its own and is not computed from Started here, so whoever fills
		/// the object keeps the two consistent.
		/// </summary>
		[DataMember(Order = 104, EmitDefaultValue = false)]
		[XmlAttribute("DaysRunning")]
		public virtual double DaysRunning { get; set; }

		[DataMember(Order = 105, EmitDefaultValue = false)]
		[XmlElement(typeof(ToolkitDatabaseInformation), ElementName = "Database")]
		public virtual ObservableCollection<ToolkitDatabaseInformation> Databases { get; set; }

		public override string ToString()
		{
			return $"{ServerName} as {ServiceName}, Uptime: {DaysRunning} from {Started}, Version: {Version}";
		}

		/// <summary>
		/// The cast yields null Databases if CloneHelper returns a different collection type.
		/// </summary>
		public override object Clone()
		{
			return new ToolkitServerInformation
			{
				ServerName = ServerName,
				Version = Version,
				ServiceName = ServiceName,
				Started = Started,
				DaysRunning = DaysRunning,
				Databases = CloneHelper.Clone(Databases, false) as ObservableCollection<ToolkitDatabaseInformation>
			};
		}
	}
}
