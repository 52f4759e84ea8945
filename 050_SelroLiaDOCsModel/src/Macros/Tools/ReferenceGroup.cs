/*
 * Shows a parameter group as a tool node. The Reference and ReferenceInfo constructors both reduce
 * to the ParameterGroup one, which takes the name, Guid and icon from it.
 */
using System;

using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Macros.Tools
{
	public class ReferenceGroup : GuidTool
	{
		public ReferenceGroup(Reference reference)
		: this(reference.ParameterGroup)
		{ }

		public ReferenceGroup(ReferenceInfo referenceInfo)
		: this(referenceInfo.Description)
		{ }

		public ReferenceGroup(ParameterGroup parameterGroup)
			: base(parameterGroup.Name, parameterGroup.Name, parameterGroup.Guid)
		{
			ParameterGroup = parameterGroup ?? throw new ArgumentNullException(nameof(parameterGroup));
			Icon = ParameterGroup.Icon;
		}

		public ParameterGroup ParameterGroup
		{
			get;
		}

		/// <summary>
		/// Claims children without building them; the first read of Children adds one
		/// ClassObjectTool per base class of the group.
		/// </summary>
		public override bool HasChildren
		{
			get { return true; }
		}

		protected override void FillChildren()
		{
			foreach (var @class in ParameterGroup.Classes.BaseClasses)
			{
				Children.Add(new ClassObjectTool(@class));
			}
		}
	}
}
