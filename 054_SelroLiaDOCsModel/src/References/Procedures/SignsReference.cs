/*
 * Reference that holds sign rows. Its nested Factory builds it, together with a SignsTypes class
 * tree, from a master parameter group. It creates a SignReferenceObject only for SignsType classes
 * and returns null for any other class. Classes returns null when the base tree is not a
 * SignsTypes.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Procedures
{
	public class SignsReference : SpecialReference<SignReferenceObject>
	{
		private SignsReference( ParameterGroup group )
			: base( group )
		{
		}

		protected override SignReferenceObject CreateReferenceObjectForClass( ClassObject classObject )
		{
			SignReferenceObject signObject = null;

			if ( classObject is SignsType )
				signObject = new SignReferenceObject( this );

			return signObject;
		}

		public SignsTypes Classes
		{
			get
			{
				return base.Classes as SignsTypes;
			}
		}

		internal class Factory : SpecialReferenceFactory<SignsReference, SignsTypes>
		{
			public Factory()
				: base()
			{
			}

			public override SignsReference CreateReference( ParameterGroup masterGroup )
			{
				return new SignsReference( masterGroup);
			}

			public override SignsTypes CreateClassTree( ParameterGroup masterGroup )
			{
				return new SignsTypes( masterGroup );
			}
		}
	}
}
