/*
 * Reference that holds kit parameters. Its constructor is private, so instances come only through
 * the nested Factory, whose constructor is internal to this assembly. Every class maps to a
 * SetOfReportsParameter bound to this reference.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Reporting.ReportsKit
{
	public class SetOfReportsParameters : SpecialReference<SetOfReportsParameter>
	{
		private SetOfReportsParameters( ParameterGroup masterGroup )
			: base( masterGroup )
		{
		}

		protected override SetOfReportsParameter CreateReferenceObjectForClass( ClassObject classObject )
		{
			return new SetOfReportsParameter( this );
		}

		public class Factory : SpecialReferenceFactory<SetOfReportsParameters, ClassTree>
		{
			internal Factory()
			{
			}

			public override SetOfReportsParameters CreateReference( ParameterGroup masterGroup )
			{
				return new SetOfReportsParameters( masterGroup );
			}

			public override ClassTree CreateClassTree( ParameterGroup masterGroup )
			{
				return new ClassTree( masterGroup );
			}
		}
	}
}
