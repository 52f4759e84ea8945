/*
 * The serializable form of one calendar setting, stored mostly as XML attributes. It carries the
 * setting's type name, ids and display options and, for mail-folder settings, the account, the
 * folder and the mail-field names of each parameter. Calculation settings for start, end, header,
 * comment and all-day are written as child elements. Each Guid attribute has a read-only companion
 * ending in "Specified", which XmlSerializer checks. It returns false for Guid.Empty, so that
 * attribute is left out.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Scheduler.Xml
{
	[XmlRoot( "CalendarSettingDescription", IsNullable = false )]
	public class CalendarSettingDescription
	{
		public CalendarSettingDescription()
		{
			// Only Duration is set here to match its DefaultValue; the other strings start as
			// null.
			Duration = "";
		}

		[XmlAttribute]
		[DefaultValue( "" )]
		public string Name { get; set; }

		/// <summary>
		/// Holds the setting's class name; for example CalendarReminderSetting writes
		/// "CalendarReminderSetting".
		/// </summary>
		[XmlAttribute]
		[DefaultValue( "" )]
		public string Type { get; set; }

		[XmlAttribute]
		[DefaultValue( "" )]
		public string Data { get; set; }

		[XmlAttribute( "Id" )]
		public Guid Id { get; set; }

		[XmlAttribute]
		[DefaultValue( false )]
		public bool Editable { get; set; }

		[XmlAttribute]
		[DefaultValue( 0 )]
		public int AllDay { get; set; }

		[XmlAttribute]
		[DefaultValue( 0 )]
		public int Color { get; set; }

		[XmlAttribute]
		[DefaultValue( 0 )]
		public int Label { get; set; }

		[XmlAttribute]
		[DefaultValue( 0 )]
		public int Status { get; set; }

		[XmlAttribute]
		[DefaultValue( "" )]
		public string Duration { get; set; }

		[XmlAttribute( "Reference" )]
		public Guid Reference { get; set; }

		/// <summary>
		/// XmlSerializer omits the Reference attribute when this is false, which happens whenever
		/// the Guid is empty.
		/// </summary>
		[XmlIgnore]
		public bool ReferenceSpecified => Reference != Guid.Empty;

		[XmlAttribute]
		[DefaultValue( "" )]
		public string Filter { get; set; }

		[XmlAttribute( "RootReferenceObject" )]
		public Guid RootReferenceObject { get; set; }

		[XmlIgnore]
		public bool RootReferenceObjectSpecified => RootReferenceObject != Guid.Empty;

		/// <summary>
		/// The property is named AccountGuid but is written as the MailAccountGuid attribute.
		/// CalendarMailFolderSettingFactory copies it onto the setting.
		/// </summary>
		[XmlAttribute( "MailAccountGuid" )]
		public Guid AccountGuid { get; set; }

		[XmlIgnore]
		public bool AccountGuidSpecified => AccountGuid != Guid.Empty;

		[XmlAttribute( "MailFolderGuid" )]
		public Guid MailFolderGuid { get; set; }

		[XmlIgnore]
		public bool MailFolderGuidSpecified => MailFolderGuid != Guid.Empty;

		/// <summary>
		/// Copied onto mail-folder settings by CalendarMailFolderSettingFactory.
		/// </summary>
		[XmlAttribute( "IsTaskFolder" )]
		[DefaultValue( false )]
		public bool IsTaskFolder { get; set; }
		/// <summary>
		/// Holds a mail field name. CalendarMailFolderSettingFactory builds the start-time
		/// parameter only when this is non-empty.
		/// </summary>
		[XmlAttribute]
		[DefaultValue( "" )]
		public string StartTimeParameter { get; set; }
		[XmlAttribute]
		[DefaultValue( "" )]
		public string EndTimeParameter { get; set; }
		[XmlAttribute]
		[DefaultValue( "" )]
		public string HeaderParameter { get; set; }
		[XmlAttribute]
		[DefaultValue( "" )]
		public string CommentParameter { get; set; }
		[XmlAttribute]
		[DefaultValue( "" )]
		public string AllDayParameter { get; set; }
		/// <summary>
		/// Stored as a child element rather than an attribute, unlike the parameter names above.
		/// </summary>
		[XmlElement]
		[DefaultValue( "" )]
		public string StartTimeSettings { get; set; }
		[XmlElement]
		[DefaultValue( "" )]
		public string EndTimeSettings { get; set; }
		[XmlElement]
		[DefaultValue( "" )]
		public string HeaderSettings { get; set; }
		[XmlElement]
		[DefaultValue( "" )]
		public string CommentSettings { get; set; }
		[XmlElement]
		[DefaultValue( "" )]
		public string AllDaySettings { get; set; }
	}
}
