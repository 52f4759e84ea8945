/*
 * Builder for project management types on top of ClassObjectBuilder. It re-exposes the base
 * builder's attributes, class set and class with their project-specific types. When a new type is
 * built from a base type flagged IsDerivedFromDirectPeChild, the base's Link attribute value is
 * copied into the new type.
 */
namespace SelroLia.DOCs.Model.ProjectManagement
{
    using SelroLia.DOCs.Model.Classes;
    using SelroLia.DOCs.Model.Structure.Builders;
    using SelroLia.DOCs.References.ProjectManagement;

    public class ProjectManagementTypeBuilder : ClassObjectBuilder
    {
        public ProjectManagementTypeBuilder(ProjectManagementType type) : base(type)
        {
        }

        public ProjectManagementTypeBuilder(ProjectManagementTypes types) : base(types)
        {
        }

        public ProjectManagementTypeBuilder(ProjectManagementTypes types, ProjectManagementType baseType) : base(types, baseType)
        {
            if (baseType.IsDerivedFromDirectPeChild)
            {
                Attributes.Link.Value = baseType.Attributes.Link.Value;
            }
        }

        /// <summary>
        /// Cast with as, so these return null if the base builder holds objects of another type.
        /// </summary>
        public new TaskTypeAttributes Attributes => base.Attributes as TaskTypeAttributes;

        public new ProjectManagementTypes Classes => base.Classes as ProjectManagementTypes;

        public new ProjectManagementType Class => base.Class as ProjectManagementType;
    }
}
