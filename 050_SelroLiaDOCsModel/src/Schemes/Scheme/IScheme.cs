using System.Collections.Generic;

namespace SelroLia.DOCs.Model.Schemes.Scheme
{
	/// <summary>
	/// Схема: фигуры и соединители между ними.
	/// </summary>
	public interface IScheme
	{
		IEnumerable<ISchemeItem> GetContent();

		ISchemeShape AddShape();

		ISchemeConnector AddConnector();
	}
}
