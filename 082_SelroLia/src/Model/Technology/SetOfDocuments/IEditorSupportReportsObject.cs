using SelroLia.DOCs.Model.Meta.Types;
using SelroLia.Model.Technology.Common.Interfaces;

namespace SelroLia.Model.Technology.SetOfDocuments
{
	/// <summary>
	/// Обертка для ISupportReports специальная для редактора наборов документов.
	/// Временная сущность, ассоциированная с ISupportReports, т.е. ISupportReports.IEditorSupportReportsObject == self.
	/// Дополняет как поле для предпросмотра, так и значительное количество кэшируемых значений.
	/// Путем вызова Save из интерфейса необходимо сохранить все изменения из данной обертки. 
	/// </summary>
	public interface IEditorSupportReportsObject
	{
		ISupportReports TechnologicalObject { get; set; }

		IFileObject File { get; set; }

		int Order { get; set; }

		/// <summary>
		/// The value is nullable and holds three states. Null is distinct from false.
		/// </summary>
		bool? this[IReport report] { get; set; }

		string GetText();

		/// <summary>
		/// Set and get by report name as well as through the IReport indexer.
		/// </summary>
		void SetValueForReport(string reportName, bool? value);

		bool? GetValueForReport(string reportName);
	}
}
