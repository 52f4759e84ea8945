/*
 * Binds the materials reference to its special-reference identifier, either through a server
 * connection or from a master parameter group via the nested factory. It hands out a
 * MaterialReferenceObject only for MaterialType classes. The factory names the six parameters
 * loaded with each object, and it builds both the reference and its MaterialTypes tree from the
 * same master group.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Materials
{
    /// <summary>
    /// Справочник материалов и материальных активов.
    /// </summary>
    public class MaterialReference : SpecialReference<MaterialReferenceObject>
    {
        /// <inheritdoc />
        [Obsolete]
        public MaterialReference() : base(SpecialReference.Materials)
        { }
        /// <inheritdoc />
        public MaterialReference(ServerConnection connection) : base(connection, SpecialReference.Materials)
        { }
        /// <summary>
        /// Called only by Factory.CreateReference below.
        /// </summary>
        private MaterialReference(ParameterGroup masterGroup) : base(masterGroup)
        { }

        /// <inheritdoc />
        protected override MaterialReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
        {
            // Any class that is not a MaterialType yields null instead of an object.
            return classObject is MaterialType ? new MaterialReferenceObject(this) : null;
        }

        /// <inheritdoc />
        public new MaterialTypes Classes => base.Classes as MaterialTypes;
        internal class Factory : SpecialReferenceFactory<MaterialReference, MaterialTypes>
        {
            /// <summary>
            /// Adds the same six parameters whatever the value of oneToOneLink.
            /// </summary>
            public override void LoadRequiredParameters(LoadSettings settings, bool oneToOneLink)
            {
                settings.AddParameters(MaterialReferenceObject.Fields.Name,
                    MaterialReferenceObject.Fields.Description, MaterialReferenceObject.Fields.Denotation1,
                    MaterialReferenceObject.Fields.Denotation2, MaterialReferenceObject.Fields.Denotation3,
                    MaterialReferenceObject.Fields.Denotation4);
            }

            /// <summary>
            /// Passes the group on to the private constructor, which has no other caller in this
            /// class.
            /// </summary>
            public override MaterialReference CreateReference(ParameterGroup masterGroup)
            {
                return new MaterialReference(masterGroup);
            }

            public override MaterialTypes CreateClassTree(ParameterGroup masterGroup)
            {
                return new MaterialTypes(masterGroup);
            }
        }
    }
}
