/*
 * Entry of the products classifier actions reference. It stores an action code and an all-values
 * flag as parameters keyed by FieldKeys. It keeps a selected option and value, and a changed
 * option with its values, through links keyed by RelationKeys. Single links are read with
 * GetObject and written with SetLinkedObject. The changed values form a to-many link edited
 * through the Add and Remove helpers.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
    public class ProductsClassifierActionReferenceObject : SpecialReferenceObject<ProductsClassifierActionsReference>
    {
        internal ProductsClassifierActionReferenceObject(ProductsClassifierActionsReference reference) : base(reference)
        {
        }

        public new ProductsClassifierActionsType Class => (ProductsClassifierActionsType)base.Class;

        /// <summary>
        /// The cast assumes the parameter found under ActionType is stored as an Int32Parameter;
        /// any other parameter type throws InvalidCastException.
        /// </summary>
        public Int32Parameter Action => (Int32Parameter)this[FieldKeys.ActionType];

        public BooleanParameter AllValues => (BooleanParameter)this[FieldKeys.AllValues];

        /// <summary>
        /// Reinterprets the stored integer as the enum without checking it, so the parameter's
        /// numbers must line up with the OptionActionType members.
        /// </summary>
        public OptionActionType OptionActionType => (OptionActionType)Action.Value;
        
        public ProductOptionsReferenceObject SelectedOption
        {
            // The as cast yields null both when nothing is linked and when the linked object is of
            // another type.
            get => GetObject(RelationKeys.SelectedOptionLink) as ProductOptionsReferenceObject;
            set => SetLinkedObject(RelationKeys.SelectedOptionLink, value);
        }
        
        public ProductOptionValuesReferenceObject SelectedOptionValue
        {
            get => GetObject(RelationKeys.SelectedOptionValueLink) as ProductOptionValuesReferenceObject;
            set => SetLinkedObject(RelationKeys.SelectedOptionValueLink, value);
        }

        public ProductOptionsReferenceObject ChangingOption
        {
            get => GetObject(RelationKeys.ChangingOptionLink) as ProductOptionsReferenceObject;
            set => SetLinkedObject(RelationKeys.ChangingOptionLink, value);
        }

        public ReferenceObjectCollection<ProductOptionValuesReferenceObject> ChangingOptionValues
        {
            // Null if the link's collection is not a ReferenceObjectCollection of option values;
            // callers should check before enumerating.
            get => Links.ToMany[RelationKeys.ChangingOptionValuesLink].Objects as ReferenceObjectCollection<ProductOptionValuesReferenceObject>;
        }

        /// <summary>
        /// Both helpers work on the same to-many link that ChangingOptionValues reads, so changes
        /// show up in that collection.
        /// </summary>
        public ReferenceObject AddChangingOptionValue(ProductOptionValuesReferenceObject newLinkedObject)
        {
            return AddLinkedObject(RelationKeys.ChangingOptionValuesLink, newLinkedObject);
        }

        public bool RemoveChangingOptionValue(ProductOptionValuesReferenceObject linkedObject)
        {
            return RemoveLinkedObject(RelationKeys.ChangingOptionValuesLink, linkedObject);
        }

        /// <summary>
        /// Shows the action by the name that the parameter's value list gives to the current
        /// integer value, not by the number itself.
        /// </summary>
        protected override string ToStringBase()
        {
            return Action.ParameterInfo.ValueList.GetName(Action.Value);
        }


        /// <summary>
        /// Guids of the parameters read through the indexer above.
        /// </summary>
        public class FieldKeys
        {
            public FieldKeys()
            {
            }

            public static readonly Guid ActionType = new Guid("36f1ac56-3e8b-4b22-8380-9924611773c0");
            public static readonly Guid AllValues = new Guid("176e7e46-fe93-47a4-a271-ceb4b8b5f7dd");
        }
        /// <summary>
        /// Guids of the link groups behind the option and option-value properties.
        /// </summary>
        public class RelationKeys
        {
            public RelationKeys()
            {
            }

            public static readonly Guid SelectedOptionLink = new Guid("a64253df-5026-4579-9ba9-6fd2420b745e");
            public static readonly Guid SelectedOptionValueLink = new Guid("63ba2d89-b997-4c61-b267-58ec81193b3b");
            public static readonly Guid ChangingOptionLink = new Guid("4ed4d131-20a2-4fe2-a25b-e1fc1b39aaf5");
            public static readonly Guid ChangingOptionValuesLink = new Guid("f2cbcde2-db30-4a4a-a32a-64aba4be23e3");
        }

    }
}
