/*
 * Class tree of output-document types whose every class object is a ReportType. Keys holds the
 * fixed class GUIDs the model tests against.
 */
using System;

using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References.Reporting
{
	public class ReportTypes : SpecialClassTree<ReportType>
	{
		#region Construction

		internal ReportTypes( ParameterGroup group )
			: base ( group )
		{
		}

		#endregion

		/// <summary>
		/// The class Guid is not used; each class becomes a ReportType owned by this tree.
		/// </summary>
		protected override ReportType CreateClassObject( Guid classGuid )
		{
			return new ReportType( this );
		}

		public static class Keys
		{
			public static readonly Guid OutputDocument = new Guid("15b1d6a1-24f9-4f08-b17a-00fcf86c1f71");
			public static readonly Guid Report = new Guid("343ce867-e9d0-4139-bf54-b3577a1936f2");
			public static readonly Guid SetOfReports = new Guid("b415b727-eeb9-43a3-a48c-50ee57dad996");
			public static readonly Guid TechnologyDocument = new Guid("a0665439-199b-4564-9351-21bb6ada8cbf");
		}
	}
}
