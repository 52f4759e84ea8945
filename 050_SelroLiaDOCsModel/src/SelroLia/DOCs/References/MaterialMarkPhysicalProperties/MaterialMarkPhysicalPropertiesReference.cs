/*
 * Builds the material mark physical properties reference. A nested factory creates both the
 * reference and its class tree from one master parameter group. The reference then makes a
 * MaterialMarkPhysicalPropertiesReferenceObject only for rows whose class is a
 * MaterialMarkPhysicalPropertiesType.
 */
namespace SelroLia.DOCs.References.MaterialMarkPhysicalProperties
{
    using SelroLia.DOCs.Model;
    using SelroLia.DOCs.Model.Classes;
    using SelroLia.DOCs.Model.References;
    using SelroLia.DOCs.Model.Structure;

    public class MaterialMarkPhysicalPropertiesReference : SpecialReference<MaterialMarkPhysicalPropertiesReferenceObject>
    {
        public class Factory : SpecialReferenceFactory<MaterialMarkPhysicalPropertiesReference, MaterialMarkPhysicalPropertiesTypes>
        {
            /// <summary>
            /// Internal, so only this assembly can create the factory. The reference's own
            /// constructor is private, which leaves this factory as its only creator.
            /// </summary>
            internal Factory()
            {
            }

            public override MaterialMarkPhysicalPropertiesReference CreateReference(ParameterGroup masterGroup) => new MaterialMarkPhysicalPropertiesReference(masterGroup);

            public override MaterialMarkPhysicalPropertiesTypes CreateClassTree(ParameterGroup masterGroup) => new MaterialMarkPhysicalPropertiesTypes(masterGroup);
        }

        private MaterialMarkPhysicalPropertiesReference(ParameterGroup masterGroup)
            : base(masterGroup)
        {
        }

        /// <summary>
        /// The cast throws InvalidCastException if the base class tree is of another type.
        /// </summary>
        public new MaterialMarkPhysicalPropertiesTypes Classes => (MaterialMarkPhysicalPropertiesTypes)base.Classes;

        /// <summary>
        /// Returns null for any other class, so such rows get no typed object here.
        /// </summary>
        protected override MaterialMarkPhysicalPropertiesReferenceObject CreateReferenceObjectForClass(ClassObject classObject) =>
            classObject is MaterialMarkPhysicalPropertiesType
                ? new MaterialMarkPhysicalPropertiesReferenceObject(this)
                : null;
    }
}
