/*
 * Style sets reference, identified by ReferenceId, which the processor looks up in the reference
 * catalog. Its factory builds the reference and its class tree from a parameter group. Objects are
 * created only for classes that are StyleSetType.
 */
using System;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.StyleSets
{
	public class StyleSetsReference : SpecialReference<StyleSetObject>
	{
		public static readonly Guid ReferenceId = new Guid("a4515680-da88-4693-ba85-69c10f8a0896");

		public class Factory : SpecialReferenceFactory<StyleSetsReference, StyleSetTypes>
		{
			internal Factory()
			{
			}

			public override StyleSetsReference CreateReference(ParameterGroup masterGroup)
			{
				return new StyleSetsReference(masterGroup);
			}

			public override StyleSetTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new StyleSetTypes(masterGroup);
			}
		}

		public StyleSetsReference(ServerConnection connection) : base(connection, ReferenceId)
		{
		}

		private StyleSetsReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		public new StyleSetTypes Classes => (StyleSetTypes)base.Classes;

		protected override StyleSetObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			// Any other class yields null rather than an object of the wrong kind, and every
			// StyleSetType gets a plain StyleSetObject.
			var classStyleSet = classObject as StyleSetType;
			if (classStyleSet == null)
			{
				return null;
			}
			var isStyleSetObject = classStyleSet.IsStyleSetObject;

			return new StyleSetObject(this);
		}
	}
}
