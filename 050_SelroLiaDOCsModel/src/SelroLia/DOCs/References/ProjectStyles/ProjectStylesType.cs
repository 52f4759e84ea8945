/*
 * Class node of the project style tree, typed to its owning ProjectStylesTypes and able to tell
 * whether it inherits the ProjectStyle class.
 */
using System;
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.References.ProjectStyles
{
	#nullable enable
	public class ProjectStylesType : ClassObject
	{
		public new ProjectStylesTypes Classes => (ProjectStylesTypes) base.Classes;

		public Boolean IsProjectStyle => IsInherit(ProjectStylesTypes.Keys.ProjectStyle);

		internal ProjectStylesType(ProjectStylesTypes owner)
			: base(owner)
		{
		}
	}
}
