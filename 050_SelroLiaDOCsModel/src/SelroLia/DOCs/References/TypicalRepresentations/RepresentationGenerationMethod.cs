using SelroLia.DOCs.Model.ClientSession;
using SelroLia.DOCs.Resources;

namespace SelroLia.DOCs.References.TypicalRepresentations
{
	/// <summary>
	/// Определяет метод генерации типового представления.
	/// </summary>
	public enum RepresentationGenerationMethod
	{
		/// <summary>
		/// Представление не генерируется
		/// </summary>
		No,

		/// <summary>
		/// Локальная генерация типового представления посредством запуска макроса, заданного для типа файлов.
		/// </summary>
		LocalGeneration,

		/// <summary>
		/// Генерация типового представления службой конвертации файлов.
		/// </summary>
		ConversionService
	}
}
