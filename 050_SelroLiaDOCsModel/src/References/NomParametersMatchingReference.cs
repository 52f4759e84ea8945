/*
 * Hooks the list of nomenclature parameter matches into the reference model: only its Factory
 * builds it, from a master group, and every class maps to the same object type.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References
{
	/// <summary>
	/// Список соответствия параметров настройки синхронизации номенклатуры.
	/// </summary>
	public class NomParametersMatchingReference : SpecialReference<NomParametersMatchingReferenceObject>
	{
		private NomParametersMatchingReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		/// <summary>
		/// The class is not checked or used, so any class, null included, yields a matching object.
		/// </summary>
		protected override NomParametersMatchingReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			return new NomParametersMatchingReferenceObject(this);
		}

		public class Factory : SpecialReferenceFactory<NomParametersMatchingReference, ClassTree>
		{
			internal Factory()
			{
			}

			public override NomParametersMatchingReference CreateReference(ParameterGroup masterGroup)
			{
				return new NomParametersMatchingReference(masterGroup);
			}

			public override ClassTree CreateClassTree(ParameterGroup masterGroup)
			{
				// This list has no class tree of its own.
				return null;
			}
		}
	}
}
