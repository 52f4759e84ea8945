/*
 * Defines the extra attributes a project-resources class type gets, chosen by the kind of resource
 * reference its base type is. Each attribute is registered in the inherited collection under a
 * string-constant name. The typed properties look it up by that same name and return null when it
 * was never added. Three Guid attribute subclasses carry a fixed localized caption and create
 * fresh instances of their own type.
 */
using System;
using System.Resources;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Structure.Builders;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.References.ProjectResources;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.ProjectResources
{
    public class ResourceTypeAttributes : ClassObjectAttributes
    {
        public const string ResourceLinkAttribute = "ResourceLink";
        public const string CalendarLinkAttribute = "CalendarLink";
        public const string CalendarChangesLinkAttribute = "CalendarChangesLink";

        /// <summary>
        /// For an existing class object, attributes come from its Base; if Base is not a
        /// ProjectResourcesType the cast gives null and nothing is added.
        /// </summary>
        public ResourceTypeAttributes(ProjectResourcesType classObject) : base(classObject) => CreateAttributes(classObject.Base as ProjectResourcesType);

        /// <summary>
        /// From a builder, attributes are created only for a class being newly added; otherwise
        /// only what the base constructor provides is present.
        /// </summary>
        public ResourceTypeAttributes(ClassObjectBuilder classObjectBuilder) : base(classObjectBuilder)
        {
            if (classObjectBuilder.IsAdded)
                CreateAttributes(classObjectBuilder.Base as ProjectResourcesType);
        }

        /// <summary>
        /// For example, an expendable base gets only ResourceLink, a non-expendable base gets
        /// ResourceLink plus both calendar links, and a base of neither kind gets none.
        /// </summary>
        private void CreateAttributes(ProjectResourcesType baseType)
        {
            if (baseType != null)
            {
                if (baseType.IsExpendableResourcesReference || baseType.IsNonExpendableResourcesReference)
                    AddAttribute(ResourceLinkAttribute, new ResourceLinkAttribute());
            }

            if (baseType != null
                && baseType.IsNonExpendableResourcesReference)
            {
                AddAttribute(CalendarLinkAttribute, new CalendarLinkAttribute());
                AddAttribute(CalendarChangesLinkAttribute, new CalendarChangesLinkAttribute());
            }
        }

        /// <summary>
        /// The explicit cast assumes whatever is stored under this name is a ResourceLinkAttribute;
        /// the same holds for the two calendar properties below.
        /// </summary>
        public ResourceLinkAttribute ResourceLink => TryGetAttribute(ResourceLinkAttribute, out ClassObjectAttribute attribute) ? (ResourceLinkAttribute)attribute : null;

        public CalendarLinkAttribute CalendarLink => TryGetAttribute(CalendarLinkAttribute, out ClassObjectAttribute attribute) ? (CalendarLinkAttribute)attribute : null;

        public CalendarChangesLinkAttribute CalendarChangesLink => TryGetAttribute(CalendarChangesLinkAttribute, out ClassObjectAttribute attribute) ? (CalendarChangesLinkAttribute)attribute : null;
    }

    public class ResourceLinkAttribute : GuidAttribute
    {
        /// <summary>
        /// Returns a new instance of this subclass rather than a plain GuidAttribute.
        /// </summary>
        protected override GuidAttribute CreateInstance() => new ResourceLinkAttribute();

        /// <summary>
        /// The caption is fixed to a resource string; assigning it throws NotSupportedException.
        /// </summary>
        public override string Caption { get => Texts.LinkWithResourceText; set => throw new NotSupportedException(); }
    }

    public class CalendarLinkAttribute : GuidAttribute
    {
        protected override GuidAttribute CreateInstance() => new CalendarLinkAttribute();

        public override string Caption { get => Texts.LinkWithCalendarText; set => throw new NotSupportedException(); }
    }

    public class CalendarChangesLinkAttribute : GuidAttribute
    {
        protected override GuidAttribute CreateInstance() => new CalendarChangesLinkAttribute();

        public override string Caption { get => Texts.LinkWithCalendarChangesText; set => throw new NotSupportedException(); }
    }
}
