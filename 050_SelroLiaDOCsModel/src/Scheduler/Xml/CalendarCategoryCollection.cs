/*
 * The root list of category descriptions, serialized under a CalendarCategories XML element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Scheduler.Xml
{
	[XmlRoot( "CalendarCategories" )]
	public class CalendarCategoryCollection : List<CalendarCategoryDescription>
	{
	}
}
