/*
 * Holds the settings for one diagnostics run in a form that both a data-contract serializer and
 * XmlSerializer can read and write. They cover a name, the target database, the list of diagnostic
 * procedures to run, output and interruption flags, logging settings and an integration-test flag.
 * Nested objects and the list are created by initializers, so a newly constructed instance can be
 * filled in or written out at once. Each data member uses EmitDefaultValue = false, so nulls and
 * false flags are left out of data-contract output.
 */
namespace SelroLia.DOCs.DatabaseDiagnosticsCommon
{
	// Properties.Resources, not the namespace SelroLia.DOCs.Resources (058), which the name finds first.
	using Resources = SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties.Resources;

	using Database.Setup;

	using NLog.Extensions;

	using Properties;

	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;
	using System.Xml;
	using System.Xml.Serialization;

	[Serializable]
	[DataContract]
	public class DatabaseDiagnosticsSessionSettings
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual String Name
		{
			get;
			set;
		}

		/// <summary>
		/// Взаимодействие с БД
		/// </summary>
		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual SetupDatabaseInfo TargetDatabase
		{
			get;
			set;
		} = new SetupDatabaseInfo();

		/// <summary>
		/// In XML the list becomes one DiagnosticProcedures element, and every entry is named
		/// Diagnostics whatever its runtime type.
		/// </summary>
		[DataMember(Order = 3, EmitDefaultValue = false)]
		[XmlArray("DiagnosticProcedures")]
		// Для обратной совместимости требуем непременное наличие тэга "Diagnostics"
		[XmlArrayItem("Diagnostics")]
		public virtual List<DatabaseDiagnosticsSettings> DiagnosticProceduresSettings
		{
			get;
			set;
		} = new List<DatabaseDiagnosticsSettings>();

		/// <summary>
		/// This is not a data member, so only the XML form carries the comment. Each read looks the
		/// text up in resources under Resources.Culture and creates it in a new XmlDocument.
		/// </summary>
		[XmlAnyElement("NecessaryDiagnosticProceduresComment")]
		public XmlComment NecessaryDiagnosticProceduresComment
		{
			get
			{
				return new XmlDocument().CreateComment(Resources.NecessaryDiagnosticProceduresComment);
			}
		}

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual Boolean OutputOnlyErrors
		{
			get;
			set;
		}

		/// <summary>
		/// This flag is true for new instances. Under EmitDefaultValue = false, a data contract
		/// writes it only while it stays true.
		/// </summary>
		[DataMember(Order = 5, EmitDefaultValue = false)]
		public virtual Boolean AllowCtrlCAppBreaking
		{
			get;
			set;
		} = true;

		[DataMember(Order = 6, EmitDefaultValue = false)]
		public virtual Boolean AllowVersionMismatch
		{
			get;
			set;
		}

		/// <summary>
		/// Настройки логгирования
		/// </summary>
		[DataMember(Order = 7, EmitDefaultValue = false)]
		public virtual LoggingSettings LoggingSettings
		{
			get;
			set;
		} = new LoggingSettings();

		[DataMember(Order = 8, EmitDefaultValue = false)]
		public virtual Boolean IntegrationTests
		{
			get;
			set;
		}
	}
}
