using SelroLia.Model.Technology.Common.Interfaces;
using SelroLia.DOCs.Model.References.Reporting;

namespace SelroLia.Model.Technology.SetOfDocuments
{
	/// <summary>
	/// Обертка для Report
	/// </summary>
	public interface IReport
	{
		/// <summary>
		/// Identity is an int here, while ISupportReports is identified by a Guid.
		/// </summary>
		int Id { get; }

		/// <summary>
		/// Может ли данный отчет генерироваться для данного класса объекта
		/// </summary>
		bool CanGenerateForClass(IClassObject classObject);

		/// <summary>
		/// Получить название отчета
		/// </summary>
		string GetName();

		string GetFormNumber();

		/// <summary>
		/// Returns the Report that the factory's CreateReport wrapped.
		/// </summary>
		Report GetCoreObject();
	}
}
