using SelroLia.DOCs.Model.References;

namespace SelroLia.Model.Technology.Types
{
	/// <summary>
	/// Реализует обёртку для изменения параметровдля некоторых редакторов некоторым образом. Изменения применяются
	/// только при вызове Flush
	/// </summary>
	public interface IParameterChangingManager
	{
        /// <summary>
        /// Name, Expression and Value are buffered. Parameter is get-only and is affected only
        /// through Flush.
        /// </summary>
        string Name { get; set; }

        string Expression { get; set; }
		
		string Value { get; set; }

		/// <summary>
		/// Параметр, который необходимо изменить
		/// </summary>
		ReferenceObject Parameter { get; }

		/// <summary>
		/// Применить все изменения
		/// </summary>
		void Flush();
	}
}
