/*
 * Reference of task resource links. Its nested Factory builds the reference and its
 * ResourceLinkTypes tree from a parameter group, and each object is created as a subclass chosen
 * by the resource kind of its class.
 */
using System;
using SelroLia.DOCs.Common.DataStructures.Intervals;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References.Resources;
using SelroLia.DOCs.Resources.Strings;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Projects
{
	public class ResourceLinkReference : SpecialReference<ResourceLinkReferenceObject>
	{
		private ResourceLinkReference(SelroLia.DOCs.Model.Structure.ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		protected override ResourceLinkReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			var type = classObject as ResourceLinkType;
			if (type == null)
				return null;

			// Checked in this order, and the first match wins: labour, then material, then base
			// resource, which yields a SpendingResourceLinkObject. A ResourceLinkType matching
			// none of these throws ArgumentException, while a class that is not a ResourceLinkType
			// gives null.
			if (type.IsLabourResource)
				return new LabourResourceLinkObject(this);
			if (type.IsMaterialResource)
				return new MaterialResourceLinkObject(this);
			if (type.IsBaseResource)
				return new SpendingResourceLinkObject(this);

			throw new ArgumentException(string.Format(Strings.Messages.ClassNotSupportedError, GetType().Name, classObject), nameof(classObject));;
		}

        public ResourceLinkTypes Classes => base.Classes as ResourceLinkTypes;

        internal class Factory : SpecialReferenceFactory<ResourceLinkReference, ResourceLinkTypes>
		{
			public override ResourceLinkReference CreateReference(SelroLia.DOCs.Model.Structure.ParameterGroup masterGroup)
			{
				return new ResourceLinkReference(masterGroup);
			}

			public override ResourceLinkTypes CreateClassTree(SelroLia.DOCs.Model.Structure.ParameterGroup masterGroup)
			{
				return new ResourceLinkTypes(masterGroup);
			}
        }
	}
}
