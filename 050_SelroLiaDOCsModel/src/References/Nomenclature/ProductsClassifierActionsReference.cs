/*
 * Reference holding classifier action entries. The base reference calls
 * CreateReferenceObjectForClass to create one entry per class. The nested Factory is the only way
 * to build the reference and its class tree, both from the same master parameter group.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
    public class ProductsClassifierActionsReference : SpecialReference<ProductsClassifierActionReferenceObject>
    {
        private ProductsClassifierActionsReference(ParameterGroup masterGroup) : base(masterGroup)
        {
        }

        public new ProductsClassifierActionsTypes Classes => (ProductsClassifierActionsTypes)base.Classes;

        /// <summary>
        /// Unlike the products classifier reference, a class of the wrong type gives null here
        /// instead of an exception, so the base has to cope with a missing object.
        /// </summary>
        protected override ProductsClassifierActionReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
        {
            if (!(classObject is ProductsClassifierActionsType))
            {
                return null;
            }

            return new ProductsClassifierActionReferenceObject(this);
        }

        /// <summary>
        /// Builds the reference and its class tree from one master group; its constructor is
        /// internal, so only this assembly creates it.
        /// </summary>
        public class Factory : SpecialReferenceFactory<ProductsClassifierActionsReference, ProductsClassifierActionsTypes>
        {
            internal Factory()
            {
            }

            public override ProductsClassifierActionsReference CreateReference(ParameterGroup masterGroup)
            {
                return new ProductsClassifierActionsReference(masterGroup);
            }

            public override ProductsClassifierActionsTypes CreateClassTree(ParameterGroup masterGroup)
            {
                return new ProductsClassifierActionsTypes(masterGroup);
            }
        }
    }
}
