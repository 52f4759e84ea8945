/*
 * Class tree for project styles, which holds the ProjectStyle class key and looks that class up by
 * it.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.ProjectStyles
{
	#nullable enable
	public class ProjectStylesTypes : SpecialClassTree<ProjectStylesType>
	{
		public new class Keys
		{
			public static readonly Guid ProjectStyle = new Guid(0xB38433CF, 0x1D5E, 0x456A, 0xA0, 0x69, 0x09, 0x6B, 0xFC, 0xDA, 0x9E, 0xCD);
		}

		public ProjectStylesType ProjectStyle => this.Find(Keys.ProjectStyle);

		internal ProjectStylesTypes(ParameterGroup group)
			: base(group)
		{
		}

		/// <summary>
		/// Every class Guid yields a plain ProjectStylesType; the Guid does not select a subtype.
		/// </summary>
		protected override ProjectStylesType CreateClassObject(Guid classGuid)
			=> new ProjectStylesType(this);
	}
}
