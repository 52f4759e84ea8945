/*
 * Binds the data-exchange rules reference to its system id and makes every record a
 * MasterDataBindingReferenceObject. No connection constructor exists, so instances are built only
 * by the nested Factory, from a master parameter group.
 */
using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.MasterDataBindings
{
	/// <summary>
	/// Справочник правил обмена данными (шаблонов обработки данных).
	/// </summary>
	public class MasterDataBindingReference : SpecialReference<MasterDataBindingReferenceObject>
	{
		/// <summary>
		/// Taken from SystemParameterGroups instead of a guid written in this file.
		/// </summary>
		public static readonly Guid ReferenceId = SystemParameterGroups.MasterDataBindings;

		private MasterDataBindingReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		/// <summary>
		/// The class object is ignored, so every record is a MasterDataBindingReferenceObject.
		/// </summary>
		protected override MasterDataBindingReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			return new MasterDataBindingReferenceObject(this);
		}

		public class Factory : SpecialReferenceFactory<MasterDataBindingReference, ClassTree>
		{
			internal Factory()
			{
			}

			public override MasterDataBindingReference CreateReference(ParameterGroup masterGroup)
			{
				return new MasterDataBindingReference(masterGroup);
			}

			public override ClassTree CreateClassTree(ParameterGroup masterGroup)
			{
				// The reference's classes are the plain class tree.
				return null;
			}
		}
	}
}
