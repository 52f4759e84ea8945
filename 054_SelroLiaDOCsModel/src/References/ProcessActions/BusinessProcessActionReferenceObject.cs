/*
 * Process-action subtype that adds no members; it inherits all behaviour from
 * ProcessActionReferenceObject.
 */
namespace SelroLia.DOCs.Model.References.ProcessActions
{
	/// <summary>
	/// Объект справочника "Действия процессов".
	/// </summary>
	public class BusinessProcessActionReferenceObject : ProcessActionReferenceObject
	{
		#region Инфраструктура

		/// <summary>
		/// Internal, so only code in this assembly can create instances.
		/// </summary>
		internal BusinessProcessActionReferenceObject(ProcessActionsReference reference) : base(reference) { }

		#endregion // Инфраструктура
	}
}
