/*
 * Products classifier entry that ties one product option to a chosen set of its values and a
 * default value. It has parameters for the hidden, not-editable and group flags. OnLinkChanged
 * keeps the links consistent. Changing the option clears the value set, and removing values pulls
 * the default back into the set. Before changes are applied, ValidateIsNotEmpty demands an option
 * and at least one value.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
    public class ProductsClassifierOptionsReferenceObject : SpecialReferenceObject<ProductsClassifierOptionsReference>
    {
        /// <summary>
        /// Keeps the links in step whenever one of them changes.
        /// </summary>
        protected override void OnLinkChanged( LinkInfo link, ReferenceObject addedObject, ReferenceObject removedObject )
        {
            // Replacing the option drops every selected value, since values picked for the old
            // option no longer fit. Setting Option therefore leaves the entry invalid until values
            // are added again.
            if (link.LinkGroup.Guid == RelationKeys.OptionLink)
            {
                ((OneToManyLink)Links.ToMany[RelationKeys.OptionsValuesLink]).RemoveAll();
            }
            else if (link.LinkGroup.Guid == RelationKeys.OptionsValuesLink)
            {
                // A default of null is left alone. A default no longer in the set moves to the
                // first remaining value, or to null if none is left. With values {A, B} and
                // default B, removing B sets the default to A.
                if (DefaultOptionValue != null && !OptionValues.Contains(DefaultOptionValue))
                    DefaultOptionValue = OptionValues.AsList.FirstOrDefault();
            }

            // Base handling runs after the fix-ups above, so it sees the corrected links.
            base.OnLinkChanged(link, addedObject, removedObject);
        }
        
        /// <summary>
        /// Runs the throwing form of the check first, so an entry with no option or no values stops
        /// the apply before the base runs.
        /// </summary>
        protected override bool OnApplyingChanges( bool endChanges )
        {
            ValidateIsNotEmpty();

            return base.OnApplyingChanges( endChanges );
        }

	    protected override string ToStringBase()
	    {
		    // Null when no option is linked.
		    return Option?.ToString();
	    }

	    /// <summary>
	    /// Checks the option first and then the values, so a missing option is reported even when
	    /// the values are missing too. With throwOnError false it returns false instead of
	    /// throwing.
	    /// </summary>
	    internal bool ValidateIsNotEmpty( bool throwOnError = true )
	    {
		    if ( Option == null )
		    {
			    if ( !throwOnError )
				    return false;

			    throw new InvalidOperationException(Strings.Messages.ProductOptionEmptyError);
		    }

		    if ( OptionValues.IsNullOrEmptyReadOnlyCollection() )
		    {
			    if ( !throwOnError )
				    return false;

			    // The message names the entry through ToString, which is the linked option's text.
			    throw new InvalidOperationException(string.Format(Strings.Messages.ProductOptionValuesEmptyError, ToString()));
		    }

		    return true;
	    }

        internal ProductsClassifierOptionsReferenceObject( ProductsClassifierOptionsReference reference ) : base( reference )
        {
        }

        public new ProductsClassifierOptionsType Class => (ProductsClassifierOptionsType)base.Class;

        public BooleanParameter IsHidden
		{
			get { return (BooleanParameter)this[ FieldKeys.IsHidden ]; }
		}

        public BooleanParameter IsNotEditable
        {
            get { return (BooleanParameter)this[FieldKeys.IsNotEditable]; }
        }

        public StringParameter OptionGroup
        {
            get { return (StringParameter)this[FieldKeys.OptionGroup]; }
        }

        public ProductOptionsReferenceObject Option
        {
            get { return GetObject(RelationKeys.OptionLink) as ProductOptionsReferenceObject; }
            set { SetLinkedObject(RelationKeys.OptionLink, value); }
        }

        public ProductOptionValuesReferenceObject DefaultOptionValue
        {
            get { return GetObject(RelationKeys.DefaultOptionValueLink) as ProductOptionValuesReferenceObject; }
            set { SetLinkedObject(RelationKeys.DefaultOptionValueLink, value); }
        }

        /// <summary>
        /// Null if the link's collection is not typed for option values. The validation above
        /// counts a null collection as empty.
        /// </summary>
        public ReferenceObjectCollection<ProductOptionValuesReferenceObject> OptionValues
        {
            get { return Links.ToMany[RelationKeys.OptionsValuesLink].Objects as ReferenceObjectCollection<ProductOptionValuesReferenceObject>; }
        }

        /// <summary>
        /// Adding or removing a value raises OnLinkChanged for this link, which may move the
        /// default value.
        /// </summary>
        public ReferenceObject AddOptionValue(ProductOptionValuesReferenceObject newLinkedObject)
        {
            return AddLinkedObject(RelationKeys.OptionsValuesLink, newLinkedObject);
        }

        public bool RemoveOptionValue(ProductOptionValuesReferenceObject linkedObject)
        {
            return RemoveLinkedObject(RelationKeys.OptionsValuesLink, linkedObject);
        }

        /// <summary>
        /// Guids of the flag and group parameters read through the indexer.
        /// </summary>
        public class FieldKeys
        {
            public FieldKeys()
            {
            }

            public static readonly Guid IsHidden = new Guid("1f8725dc-24e0-42fe-ba94-b8a6afdbab37");
            public static readonly Guid IsNotEditable = new Guid("6948e260-0ba9-43d2-9ae8-35137f1878e0");
            public static readonly Guid OptionGroup = new Guid("c7dbb8f5-d9d7-46f5-b4bb-5d630c8bc4c4");
        }
        /// <summary>
        /// Guids of the link groups that OnLinkChanged compares against.
        /// </summary>
        public class RelationKeys
        {
            public RelationKeys()
            {
            }

            public static readonly Guid OptionLink = new Guid("e02798e7-50c3-4cce-b330-21bfa7bb5354");
            public static readonly Guid OptionsValuesLink = new Guid("0385c239-99df-44ab-8d23-e209593c1669");
            public static readonly Guid DefaultOptionValueLink = new Guid("d370208a-bc3c-4e50-b0b8-0be0ad2b00cb");
        }
    }
}
