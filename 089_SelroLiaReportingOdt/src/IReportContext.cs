/*
 * Groups the source objects and the template path that a report needs.
 */
using System.Collections.Generic;

namespace SelroLia.Reporting.Odt
{
	internal interface IReportContext
	{
		ICollection<ISourceObject> Objects { get;}
		string TemplatePath { get;}
	}
}
