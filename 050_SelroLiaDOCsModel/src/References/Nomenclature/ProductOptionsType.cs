using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
	/// <summary>
	/// Класс объекта справочника "Опции".
	/// </summary>
	public class ProductOptionsType : ClassObject
	{
		internal ProductOptionsType(ProdutOptionsTypes owner) : base(owner)
		{
		}

		/// <summary>
		/// Дерево классов, которому принадлежит текущий класс (только для чтения).
		/// </summary>
		public new ProdutOptionsTypes Classes => (ProdutOptionsTypes)base.Classes;

		/// <summary>
		/// Проверяет, принадлежит ли класс объектов разделу "Опция".
		/// </summary>
		public bool IsOption => IsInherit(ProdutOptionsTypes.Keys.Option);
	}
}
