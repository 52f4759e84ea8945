/*
 * Class tree of nomenclature categories. It exposes the link category class, found by its fixed
 * GUID, and creates a CategoriesType for every class GUID, ignoring the GUID itself.
 */
namespace SelroLia.DOCs.References.Nomenclature.Categories
{
    using SelroLia.DOCs.Model.Classes;
    using SelroLia.DOCs.Model.Structure;

    public class CategoriesTypes : SpecialClassTree<CategoriesType>
    {
        public class Keys
        {
            public static readonly System.Guid LinkCategory = new System.Guid("05354c16-8045-404b-b1a7-d6afc4a84727");
        }

        internal CategoriesTypes(ParameterGroup group)
            : base(group)
        {
        }

        public CategoriesType LinkCategory => this.Find(CategoriesTypes.Keys.LinkCategory);

        protected override CategoriesType CreateClassObject(System.Guid classGuid)
        {
            return new CategoriesType(this);
        }
    }
}
