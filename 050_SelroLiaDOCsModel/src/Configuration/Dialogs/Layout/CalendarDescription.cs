/*
 * Describes a calendar control that carries two link Guids. Its root element is a Control element
 * typed Calendar, and CopyFrom takes both Guids from another CalendarDescription.
 */
using System;
using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
	public class CalendarDescription : ItemDescription
	{
		internal const string CalendarTypeString = "Calendar";

		public Guid CalendarLinkId { get; set; }
		public Guid CalendarChangesLinkId { get; set; }

		protected override XElement GetXmlElementInstance()
		{
			return new XElement(ControlString, new XAttribute(TypeString, CalendarTypeString));
		}

		public override void CopyFrom(Description description)
		{
			base.CopyFrom(description);

			// When the source is of another type, only the base part is copied.
			if (!(description is CalendarDescription calendarDescription)) return;

			CalendarChangesLinkId = calendarDescription.CalendarChangesLinkId;
			CalendarLinkId = calendarDescription.CalendarLinkId;
		}
	}
}
