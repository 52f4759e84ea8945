/*
 * Wraps an underlying data object. It lists its formats, tests for one, and fetches data by format
 * name.
 */
using System.Collections.Generic;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.UI
{
	public interface IDataObject
	{
		object Adaptee { get; }

		IEnumerable<string> GetDataFormats();
		bool Contains(string dataFormat);

		object Get(string dataFormat);
	}
}
