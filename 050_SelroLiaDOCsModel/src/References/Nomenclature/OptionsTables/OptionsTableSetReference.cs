/*
 * Wraps the OptionsTableSet table: the reference binds through its fixed ReferenceId, creates an
 * OptionsTableSetReferenceObject only for OptionsTableSetType classes, and its nested Factory
 * rebuilds the reference and its class tree from a master parameter group.
 */
using System;
using SelroLia.DOCs.Model.Metadata;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References.Nomenclature.OptionsTables
{
	public class OptionsTableSetReference : SpecialReference<OptionsTableSetReferenceObject>
	{
		public static readonly Guid ReferenceId = new Guid("b967a2e0-f7c4-4d4c-9335-cef17956eaa3"); // OptionsTableSet

		public OptionsTableSetReference(ServerConnection connection)
			: base(connection, ReferenceId)
		{
		}

		private OptionsTableSetReference(ParameterGroup masterGroup)
			: base(masterGroup)
		{
		}

		/// <summary>Классификатор справочника OptionsTableSet</summary>
		public new OptionsTableSetTypes Classes
		{
			get { return (OptionsTableSetTypes)base.Classes; }
		}

		protected override OptionsTableSetReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			// Class objects of any other type give null, so no object is built for them.
			var type = classObject as OptionsTableSetType;
			if (type == null)
				return null;

			return new OptionsTableSetReferenceObject(this);
		}

		public class Factory : SpecialReferenceFactory<OptionsTableSetReference, OptionsTableSetTypes>
		{
			internal Factory()
			{
			}

			/// <summary>
			/// Unlike the factories of the other references here, this one overrides IsStatic to
			/// return true.
			/// </summary>
			public override bool IsStatic
			{
				get { return true; }
			}

			public override OptionsTableSetReference CreateReference(ParameterGroup masterGroup)
			{
				return new OptionsTableSetReference(masterGroup);
			}

			public override OptionsTableSetTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new OptionsTableSetTypes(masterGroup);
			}
		}
	}
}
