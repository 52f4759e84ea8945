/*
 * Class object of a products classifier entry. It offers shortcuts that tell whether its class
 * inherits from one of the four classes whose GUIDs are listed in ProductsClassifierTypes.Keys.
 */
namespace SelroLia.DOCs.Model.References.Nomenclature
{                                                                                                    
	/// <summary>
	/// Представляет класс объекта справочника классификатора изделий.
	/// </summary>
	public class ProductsClassifierType : Model.Classes.ClassObject
	{
		internal ProductsClassifierType( ProductsClassifierTypes owner )
			: base( owner )
		{
		}
		/// <summary>
		/// The cast relies on the owner being a ProductsClassifierTypes, which is what
		/// CreateClassObject passes when it builds this type.
		/// </summary>
		public new ProductsClassifierTypes Classes => ( ProductsClassifierTypes )base.Classes;
		/// <summary>
		/// These flags use IsInherit, so a class derived from the keyed class also counts.
		/// </summary>
		public bool IsProject => IsInherit( ProductsClassifierTypes.Keys.Project );
		public bool IsProduct => IsInherit( ProductsClassifierTypes.Keys.Product );
		public bool IsProductModification => IsInherit( ProductsClassifierTypes.Keys.ProductModification );
		public bool IsProductConfiguration => IsInherit( ProductsClassifierTypes.Keys.ProductConfiguration );
	}
}
