/*
 * Defines the reference for technological process materials and a nested factory that creates both
 * the reference and its TechnologyProcessMaterialTypeTree for a given parameter group. With the
 * constructor private, the factory is the way to obtain the reference.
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
    /// Материал технологического процесса
    /// </summary>
    public class TechnologicalProcessMaterialReference : SpecialReference<TechnologicalProcessMaterial>
    {
        private TechnologicalProcessMaterialReference(ParameterGroup masterGroup) :
            base(masterGroup)
        { }

        /// <summary>
        /// This narrows the inherited Classes to the process-material tree; it returns null when
        /// the base tree is not that type.
        /// </summary>
        public new TechnologyProcessMaterialTypeTree Classes { get { return base.Classes as TechnologyProcessMaterialTypeTree; } }

        protected override TechnologicalProcessMaterial CreateReferenceObjectForClass(ClassObject classObject)
        {
            // Whatever class object is passed in, each new object is a
            // TechnologicalProcessMaterial tied to this reference.
            return new TechnologicalProcessMaterial(this);
        }

        internal class Factory : SpecialReferenceFactory<TechnologicalProcessMaterialReference, TechnologyProcessMaterialTypeTree>
        {
            public Factory()
            { }

            public override TechnologicalProcessMaterialReference CreateReference(ParameterGroup masterGroup)
            {
                return new TechnologicalProcessMaterialReference(masterGroup);
            }

            public override TechnologyProcessMaterialTypeTree CreateClassTree(ParameterGroup masterGroup)
            {
                return new TechnologyProcessMaterialTypeTree(masterGroup);
            }
        }
    }
}
