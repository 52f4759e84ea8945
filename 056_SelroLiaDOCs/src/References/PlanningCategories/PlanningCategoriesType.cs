/*
 * Supplies the class tree for planning categories. PlanningCategoriesTypes creates and looks up
 * class objects, and each PlanningCategoriesType reports whether it inherits from the
 * planning-category class identified by Keys.PlanningCategory.
 */
using System;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.PlanningCategories
{
    public class PlanningCategoriesType : ClassObject
    {
        public PlanningCategoriesTypes Classes
        {
            get { return (PlanningCategoriesTypes)base.Classes; }
        }

        public bool IsPlanningCategory
        {
            get { return IsInherit(PlanningCategoriesTypes.Keys.PlanningCategory); }
        }

        internal PlanningCategoriesType(PlanningCategoriesTypes owner)
            : base(owner)
        {
        }

    }

    public class PlanningCategoriesTypes : SpecialClassTree<PlanningCategoriesType>
    {
        public class Keys
        {
             public static readonly Guid PlanningCategory = new Guid("b0e068a4-179c-41b0-b2da-3d79f9ea0ab8");
        }

        public PlanningCategoriesType PlanningCategory
        {
            get { return Find(Keys.PlanningCategory); }
        }

        protected override PlanningCategoriesType CreateClassObject(Guid classGuid)
        {
            // The classGuid argument is not used here: every class in the tree is created as a
            // PlanningCategoriesType owned by this tree.
            return new PlanningCategoriesType(this);
        }

        internal PlanningCategoriesTypes(ParameterGroup group)
            : base(group)
        {
        }
    }
}
