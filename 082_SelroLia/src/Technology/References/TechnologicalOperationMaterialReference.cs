/*
 * Defines the reference that holds operation materials and a nested factory that builds this
 * reference together with its TechnologyOperationMaterialTypeTree from a parameter group. The
 * constructor is private, so new references come from the Factory, and each object the reference
 * creates is a TechnologicalOperationMaterial bound to it.
 */
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.Technology.References
{
    using Model.Technology.References.TypeTrees;
    using SelroLia.DOCs.Model.References.TypeTrees;

    /// <summary>
    /// Материал технологической операции
    /// </summary>
    public class TechnologicalOperationMaterialReference : SpecialReference<TechnologicalOperationMaterial>
    {
        private TechnologicalOperationMaterialReference(ParameterGroup masterGroup) :
            base(masterGroup)
        { }

        /// <summary>
        /// This hides the base Classes with the specific tree type; the as-cast yields null if the
        /// base tree is of any other type.
        /// </summary>
        public new TechnologyOperationMaterialTypeTree Classes { get { return base.Classes as TechnologyOperationMaterialTypeTree; } }

        protected override TechnologicalOperationMaterial CreateReferenceObjectForClass(ClassObject classObject)
        {
            // The class object is ignored, so every class in this reference produces the same
            // wrapper type, tied to this reference.
            return new TechnologicalOperationMaterial(this);
        }

        internal class Factory : SpecialReferenceFactory<TechnologicalOperationMaterialReference, TechnologyOperationMaterialTypeTree>
        {
            public Factory()
            { }

            public override TechnologicalOperationMaterialReference CreateReference(ParameterGroup masterGroup)
            {
                return new TechnologicalOperationMaterialReference(masterGroup);
            }

            public override TechnologyOperationMaterialTypeTree CreateClassTree(ParameterGroup masterGroup)
            {
                return new TechnologyOperationMaterialTypeTree(masterGroup);
            }
        }
    }
}
