/*
 * Reference of technological elements, built with its class tree by the nested factory from one
 * master parameter group; each element class yields a TechnologicalElement exposing its type's
 * system name.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Technology.References
{
	/// <summary>
	/// Справочник "Технологические элементы" (структура технологического элемента).
	/// </summary>
	public class TechnologicalElementsReference : SpecialReference<TechnologicalElement>
	{
		/// <summary>
		/// Private, so only code inside this class, such as its Factory, can construct it.
		/// </summary>
		private TechnologicalElementsReference(ParameterGroup masterGroup)
			: base(masterGroup)
		{ }

		new public TechnologicalElementTypes Classes
		{
			get { return (TechnologicalElementTypes)base.Classes; }
		}

		protected override TechnologicalElement CreateReferenceObjectForClass(ClassObject classObject)
		{
			// Any other class type yields null.
			if (!(classObject is TechnologicalElementType))
				return null;

			return new TechnologicalElement(this);
		}

		public class Factory : SpecialReferenceFactory<TechnologicalElementsReference, TechnologicalElementTypes>
		{
			public override TechnologicalElementsReference CreateReference(ParameterGroup masterGroup)
			{
				return new TechnologicalElementsReference(masterGroup);
			}

			public override TechnologicalElementTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new TechnologicalElementTypes(masterGroup);
			}
		}
	}
}
