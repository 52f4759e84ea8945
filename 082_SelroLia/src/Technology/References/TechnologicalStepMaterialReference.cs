/*
 * Defines the reference that stores step materials and its nested factory, which creates the
 * reference and its TechnologyStepMaterialTypeTree from a parameter group. Because the constructor
 * is private, the factory is the creator.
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
    /// Материал технологического перехода
    /// </summary>
    public class TechnologicalStepMaterialReference : SpecialReference<TechnologicalStepMaterial>
    {
        private TechnologicalStepMaterialReference(ParameterGroup masterGroup) :
            base(masterGroup)
        { }

        /// <summary>
        /// This replaces the base Classes with the step-material tree type; the as-cast returns
        /// null if the tree is of another type.
        /// </summary>
        public new TechnologyStepMaterialTypeTree Classes { get { return base.Classes as TechnologyStepMaterialTypeTree; } }

        protected override TechnologicalStepMaterial CreateReferenceObjectForClass(ClassObject classObject)
        {
            // The class object plays no part here: each created object is a
            // TechnologicalStepMaterial bound to this reference.
            return new TechnologicalStepMaterial(this);
        }

        internal class Factory : SpecialReferenceFactory<TechnologicalStepMaterialReference, TechnologyStepMaterialTypeTree>
        {
            public Factory()
            { }

            public override TechnologicalStepMaterialReference CreateReference(ParameterGroup masterGroup)
            {
                return new TechnologicalStepMaterialReference(masterGroup);
            }

            public override TechnologyStepMaterialTypeTree CreateClassTree(ParameterGroup masterGroup)
            {
                return new TechnologyStepMaterialTypeTree(masterGroup);
            }
        }
    }
}
