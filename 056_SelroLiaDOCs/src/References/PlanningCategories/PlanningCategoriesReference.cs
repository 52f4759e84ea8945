/*
 * Defines the special reference that holds planning categories, with fixed GUIDs for the reference
 * itself and for predefined system categories. The nested Factory builds the reference and its
 * class tree from a master parameter group. It also adds the expression-operand link to the
 * required load settings. When objects are created, CreateReferenceObjectForClass turns only
 * classes of type PlanningCategoriesType into PlanningCategory instances.
 */
using System;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.PlanningCategories
{
    public class PlanningCategoriesReference : SpecialReference<PlanningCategory>
    {
        /// <summary>
        /// These are fixed identifiers of predefined category objects. PlanningCategoriesHelper
        /// looks up the plan and actual categories by these values.
        /// </summary>
        public static readonly Guid PlanCategoryGuid = new Guid("194abf31-4cbb-45c3-80bb-af753d8e4441");

        public static readonly Guid ActualCategoryGuid = new Guid("75b36bd3-b0ab-4d52-80d8-c6af0af60cc7");

        public static readonly Guid ForecastCategoryGuid = new Guid("1c96b54d-2d80-4069-ae3a-39ecc80d5b23");

        public static readonly Guid BalanceCategoryGuid = new Guid("6bb70e37-5b8f-4ce1-9b5d-17e9c3eec8fa");

        public static readonly Guid WorktimeFundCategoryGuid = new Guid("849ff16c-f8fa-4810-928e-2f1b423d09ee");

        public static readonly Guid PlanOverdraftCategoryGuid = new Guid("5d4dc09f-5575-48eb-8a22-b53fde7a9aaf");

        public static readonly Guid ActualOverdraftCategoryGuid = new Guid("e8babba9-29ec-4db7-a90c-102839764473");

        public static readonly Guid ManualPlanOverdraftCategoryGuid = new Guid("812824fe-a38c-445c-9ce2-e9c14db3f602");

        public static readonly Guid ManualActualOverdraftCategoryGuid = new Guid("331e4113-93d4-46ea-a9b8-9e701c696c9c");
        
        public static readonly Guid PlanDowntimeCategoryGuid = new Guid("b330cdc9-53d2-4578-9cda-18fc0629fa35");

        public static readonly Guid ActualDowntimeCategoryGuid = new Guid("40284c89-f889-42fa-90da-fcae4055e14b");
        
        /// <summary>
        /// Catalog identifier of this reference. The public constructor uses it, and so does
        /// PlanningCategoriesHelper when locating the reference in the connection's reference
        /// catalog.
        /// </summary>
        public static readonly Guid ReferenceId = new Guid("35118503-e2a2-4c68-a095-b54446c0edb6");

        public class Factory : SpecialReferenceFactory<PlanningCategoriesReference, PlanningCategoriesTypes>
        {
            /// <summary>
            /// The constructor is internal, so only code in this assembly can create the factory.
            /// </summary>
            internal Factory()
            {
            }

            public override void LoadRequiredParameters(LoadSettings settings, bool oneToOneLink)
            {
                base.LoadRequiredParameters(settings, oneToOneLink);
                // This runs after the base setup, so the expression-operand link is added on top
                // of the standard required parameters.
                settings.CheckLink(PlanningCategory.RelationKeys.ExpressionOperands, false);
            }
            public override PlanningCategoriesReference CreateReference(ParameterGroup masterGroup)
            {
                return new PlanningCategoriesReference(masterGroup);
            }

            public override PlanningCategoriesTypes CreateClassTree(ParameterGroup masterGroup)
            {
                return new PlanningCategoriesTypes(masterGroup);
            }
        }

        public PlanningCategoriesReference(ServerConnection connection) :
            base(connection, ReferenceId)
        {
        }

        private PlanningCategoriesReference(ParameterGroup masterGroup)
            : base(masterGroup)
        {
        }

        /// <summary>
        /// Hides the base property to expose the class tree typed as PlanningCategoriesTypes. The
        /// cast holds because the factory's CreateClassTree builds that type.
        /// </summary>
        public new PlanningCategoriesTypes Classes
        {
            get { return (PlanningCategoriesTypes)base.Classes; }
        }

        protected override PlanningCategory CreateReferenceObjectForClass(Model.Classes.ClassObject classObject)
        {
            PlanningCategoriesType systemTaskType = classObject as PlanningCategoriesType;
            // A class of any other type yields null, so no PlanningCategory is created for it.
            if (systemTaskType == null)
                return null;

            return new PlanningCategory(this);
        }
    }
}
