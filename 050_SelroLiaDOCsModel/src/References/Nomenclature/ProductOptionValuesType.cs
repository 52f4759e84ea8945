using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
	/// <summary>
	/// Класс объекта справочника "Значения опций".
	/// </summary>
	public class ProductOptionValuesType : ClassObject
	{
		internal ProductOptionValuesType(ProductOptionValuesTypes owner) : base(owner)
		{
		}

		/// <summary>
		/// Дерево классов, которому принадлежит текущий класс (только для чтения).
		/// </summary>
		public new ProductOptionValuesTypes Classes => (ProductOptionValuesTypes)base.Classes;

		/// <summary>
		/// Проверяет, принадлежит ли класс объектов разделу "Значение опции".
		/// </summary>
		public bool IsValue => IsInherit(ProductOptionValuesTypes.Keys.Value);
	}
}
