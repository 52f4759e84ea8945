/*
 * Class tree of printing profile types in which every class built is a PrintingProfileType owned
 * by this tree. TimeChartPrintingProfile looks up the class with the fixed key through Find.
 */
using System;

namespace SelroLia.DOCs.Model.References.PrintingProfiles
{
	using Model.Classes;
	using Model.Structure;

	public class PrintingProfileTypes : SpecialClassTree<PrintingProfileType>
	{
		public class Keys
		{
			public static readonly Guid TimeChartPrintingProfile = new Guid("98755e88-3f36-4e32-a7c6-7d01d79e48ca");
		}

		#region Constructors

		internal PrintingProfileTypes(ParameterGroup group)
			: base(group)
		{
		}

		#endregion

		#region Properties

		public PrintingProfileType TimeChartPrintingProfile
		{
			get { return Find(Keys.TimeChartPrintingProfile); }
		}

		#endregion

		#region Methods

		/// <summary>
		/// classGuid is not used, so the Guid never picks a different subtype.
		/// </summary>
		protected override PrintingProfileType CreateClassObject(Guid classGuid)
		{
			return new PrintingProfileType(this);
		}
		#endregion
	}

}
