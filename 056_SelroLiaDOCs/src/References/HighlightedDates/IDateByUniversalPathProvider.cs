using System;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Model;

namespace SelroLia.DOCs.References.HighlightedDates
{
	/// <summary>
	/// Представляет интерфейс для получения даты по Универсальному пути.
	/// </summary>
	public interface IDateByUniversalPathProvider
	{
		/// <summary>
		/// Вычисляет дату по указанному Универсальному пути на основе переданного контекста.
		/// Исходный процесс определяется указателем в Универсальный путь, от которого далее вычисляется итоговый процесс по пути.
		/// </summary>
		/// <param name="pathXml">XML-представление Универсального пути.</param>
		/// <param name="projectElementId">Идентификатор элемента проекта Universe.</param>
		/// <param name="cancellationToken">Токен для отмены операции.</param>
		/// <returns>Значение, представляющее вычисленную дату.</returns>
		ValueTask<DateTime?> GetDate(
			string pathXml,
			Guid projectElementId,
			ServerConnection connection,
			CancellationToken cancellationToken);
	}

	/// <summary>
	/// Which date of an element a value applies to; NotSet is zero, the default of an unset field.
	/// </summary>
	public enum ParameterType
	{
		NotSet = 0,
		/// <summary>
		/// Spaced by ten like DataSourceType.
		/// </summary>
		Start = 10,
		End = 20
	}
}
