/*
 * Specialised reference for nomenclature substitutes, identified by a fixed ReferenceId. It
 * creates an equivalent or an analogue object depending on the class it is asked for. It is built
 * only through the nested Factory, because the constructor is private.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

#nullable enable

namespace SelroLia.DOCs.Model.References.Nomenclature.Substitutes
{
	public class NomenclatureSubstitutesReference : SpecialReference<NomenclatureSubstituteReferenceObject>
	{
		public static readonly Guid ReferenceId = new Guid("1eb3df3d-4e2d-45af-a733-87eb2cb4177e");

		public new NomenclatureSubstitutesTypes Classes
		{
			get { return (NomenclatureSubstitutesTypes)base.Classes; }
		}

		/// <summary>
		/// Equivalent is checked first, so a class inheriting from both key classes yields an
		/// equivalent object. Classes from another tree, or inheriting from neither, yield null.
		/// </summary>
		protected override NomenclatureSubstituteReferenceObject? CreateReferenceObjectForClass(ClassObject? classObject)
		{
			if (classObject is not NomenclatureSubstitutesType substitutesType)
			{
				return (null);
			}

			if (substitutesType.IsNomenclatureEquivalentReferenceObject)
			{
				return (new NomenclatureEquivalentReferenceObject(this));
			}

			if (substitutesType.IsNomenclatureAnalogueReferenceObject)
			{
				return (new NomenclatureAnalogueReferenceObject(this));
			}

			return (null);
		}

		#region Вложенные объекты

		/// <summary>
		/// The constructor is internal, so only this assembly can make a factory. It builds the
		/// reference and its class tree from the same master group.
		/// </summary>
		public class Factory : SpecialReferenceFactory<NomenclatureSubstitutesReference, NomenclatureSubstitutesTypes>
		{
			internal Factory()
			{
			}

			public override NomenclatureSubstitutesReference CreateReference(ParameterGroup masterGroup)
			{
				return (new NomenclatureSubstitutesReference(masterGroup));
			}

			public override NomenclatureSubstitutesTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return (new NomenclatureSubstitutesTypes(masterGroup));
			}
		}

		#endregion


		#region Конструкторы

		private NomenclatureSubstitutesReference(ParameterGroup masterGroup)
			: base(masterGroup)
		{
		}

		#endregion
	}
}
