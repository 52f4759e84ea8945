/*
 * Class node of the substitutes class tree. Its inheritance checks against the two key classes
 * decide which object the substitutes reference creates for it.
 */
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References.Nomenclature.Substitutes
{
	public class NomenclatureSubstitutesType : ClassObject
	{
		#region Свойства

		/// <summary>
		/// Narrows the base tree to the typed substitutes tree. The cast throws if the node belongs
		/// to a tree of another type.
		/// </summary>
		public new NomenclatureSubstitutesTypes Classes
		{
			get { return ((NomenclatureSubstitutesTypes)base.Classes); }
		}

		/// <summary>
		/// Определяет, наследуется ли класс от КлассСсылочныхОбъектовАналоговНоменклатуры.
		/// </summary>
		public bool IsNomenclatureAnalogueReferenceObject
		{
			get { return (IsInherit(NomenclatureSubstitutesTypes.Keys.NomenclatureAnalogueReferenceObject)); }
		}

		/// <summary>
		/// Определяет, наследуется ли класс от КлассСсылочныхОбъектовЭквивалентовНоменклатуры.
		/// </summary>
		public bool IsNomenclatureEquivalentReferenceObject
		{
			get { return IsInherit(NomenclatureSubstitutesTypes.Keys.NomenclatureEquivalentReferenceObject); }
		}

		#endregion


		#region Конструкторы

		/// <summary>
		/// Created by the tree's CreateClassObject for every class in it.
		/// </summary>
		internal NomenclatureSubstitutesType(NomenclatureSubstitutesTypes owner) : base(owner)
		{
		}

		#endregion
	}
}
