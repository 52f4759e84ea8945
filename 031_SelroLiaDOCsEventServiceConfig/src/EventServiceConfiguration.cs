/*
 * Holds the event service settings and lets them be serialized either as a data contract or as
 * XML. New instances get their defaults from the Clear extension method. Static members work out
 * where the settings live and what the installed service is called: a registry path and a config
 * file in the all-users application data folder. Loading and saving go through the extension
 * methods, which use those locations.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Configuration;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Common.Enums;

namespace SelroLia.DOCs.EventServiceConfig
{
	[Serializable]
	[DataContract]
	[XmlRoot("EventServiceConfiguration"), XmlType("EventServiceConfiguration")]
	public class EventServiceConfiguration
	{
		/// <summary>
		/// A new instance starts with Clear's defaults (port 21321, 60-minute delay, automatic
		/// start) instead of zeroes and false.
		/// </summary>
		public EventServiceConfiguration()
		{
			this.Clear();
		}

		[XmlIgnore]
		internal static string RootKey
		{
			get
			{
				// Settings sit in an EventService subkey under the product's local-machine
				// registry key.
				return ProductConfiguration.LocalMachineRegistryKey + @"\EventService";
			}
		}

		internal static string ConfigFilePath
		{
			get
			{
				return Path.Combine(PathHelper.GetProductAppDataFolder(PathHelper.AppDataFolderType.AllUsers), "EventService.config");
			}
		}

		[XmlIgnore]
		public static string InstanceName
		{
			get
			{
				return ProductConfiguration.GetSetupInstanceName();
			}
		}

		[XmlIgnore]
		public static string ServiceName
		{
			get
			{
				// The service name carries the setup instance name when there is one: a base name
				// "Svc" with instance "A" gives "Svc (A)", and an empty instance gives plain
				// "Svc".
				string result = ProductConfiguration.GetEventServiceName();
				if (!string.IsNullOrEmpty(EventServiceConfiguration.InstanceName))
					result = result + " (" + EventServiceConfiguration.InstanceName + ")";

				return result;
			}
		}

		/// <summary>
		/// With EmitDefaultValue set to false, a zero port, delay or thread count, a false flag and
		/// a null path are left out of data-contract output.
		/// </summary>
		[DataMember(Order = 1, EmitDefaultValue = false)]
		[XmlAttribute("startMode")]
		public virtual ServiceStartMode StartMode { get; set; }

		/// <summary>
		/// This has no XmlAttribute, so XmlSerializer writes it as a child element rather than an
		/// attribute.
		/// </summary>
		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual ServiceAuthorizationSettings AuthorizationSettings { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		[XmlAttribute("port")]
		public virtual int ServerPort { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		[XmlAttribute("delay")]
		public virtual int DelayMinutes { get; set; }

		[DataMember(Order = 5, EmitDefaultValue = false)]
		[XmlAttribute("threads")]
		public virtual int TaskThreadCount { get; set; }

		[DataMember(Order = 6, EmitDefaultValue = false)]
		[XmlAttribute("transactions")]
		public virtual bool UseTransactions { get; set; }

		[DataMember(Order = 7, EmitDefaultValue = false)]
		[XmlAttribute("install")]
		public virtual bool InstallServer { get; set; }

		[DataMember(Order = 8, EmitDefaultValue = false)]
		[XmlAttribute("start")]
		public virtual bool StartServer { get; set; }

		[DataMember(Order = 9, EmitDefaultValue = false)]
		[XmlAttribute("uninstall")]
		public virtual bool UninstallServer { get; set; }

		[DataMember(Order = 10, EmitDefaultValue = false)]
		[XmlAttribute("path")]
		public virtual string SystemWorkingFolderPath { get; set; }
	}
}
