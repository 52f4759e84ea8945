/*
 * The serializable form of one calendar category: its id, display text, visibility and setting
 * descriptions. The constructor sets Text and Visible to the same defaults their DefaultValue
 * attributes declare, so XmlSerializer omits those attributes while they are unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Scheduler.Xml
{
	[XmlRoot( "CalendarCategoryDescription", IsNullable = false )]
	public class CalendarCategoryDescription
	{
		public CalendarCategoryDescription()
		{
			Text = "";
			Visible = true;
		}

		/// <summary>
		/// Left null when no settings are stored. CalendarCategoryFactory then builds a category
		/// with no settings.
		/// </summary>
		[XmlArrayItem( "CalendarSettingDescription" )]
		[DefaultValue( null )]
		public List<CalendarSettingDescription> Settings { get; set; }

		[XmlElement( "Id", IsNullable = false )]
		public Guid Id { get; set; }

		[XmlAttribute]
		[DefaultValue( "" )]
		public string Text { get; set; }

		[XmlAttribute]
		[DefaultValue( true )]
		public bool Visible { get; set; }
	}
}
