/*
 * Source data read by path, giving either nested objects or a string value.
 */
using System.Collections.Generic;

namespace SelroLia.Reporting.Odt
{
	internal interface ISourceObject
	{
		IEnumerable<ISourceObject> GetObjects(string path);
		string GetParameterValue(string path);
	}
}
