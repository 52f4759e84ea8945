/*
 * Wraps one object of the products classifier reference. Its parameters and linked objects are
 * read through GUID-keyed lookups on the indexer and the Links collections. Classifier rules are
 * enforced in the base class's link-change, save, delete, move and begin-edit hooks. Most link
 * accessors return an empty sequence or null when the relation is absent instead of throwing. A
 * new object picks up an option table set from its nearest ancestor with options management
 * enabled. Deletion is refused while applicability intervals refer to the object; otherwise it
 * removes the option table sets of the whole subtree and the deletable serial numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
	using Messages = SelroLia.DOCs.Resources.Strings.Messages;
	using Search = SelroLia.DOCs.Model.Search;
	/// <summary>
	/// Реализует доступ к данным справочника классификатора изделий.
	/// Представляет объект справочника классификатора изделий.
	/// </summary>
	public abstract class ProductsClassifierReferenceObject : SpecialReferenceObject<ProductsClassifierReference>
	{
		#region Constructor

		internal ProductsClassifierReferenceObject( ProductsClassifierReference reference )
			: base( reference )
		{
		}

		#endregion

		#region Reference

		/// <summary>
		/// GUIDs of the parameters read through the object's indexer; the typed properties below
		/// cast the returned parameter to the matching parameter class.
		/// </summary>
		public class FieldKeys
		{
			public static readonly Guid Name = new Guid( "b15be7f0-42ed-4fbb-9512-818a827c82ab" );
			public static readonly Guid Denotation = new Guid( "b30dfe93-bf95-43a5-b2d5-acbf057498da" );
			public static readonly Guid Image = new Guid( "12023db0-06db-4b5f-a33c-b1ca853b9abb" );
			public static readonly Guid SpecificStructure = new Guid( "e8b5ddc7-6be6-4152-b928-fdb1add872cf" );
			public static readonly Guid OptionsManagement = new Guid( "a5dbc3a4-eb23-4988-8299-f20c5d33c741" );
		}

		/// <summary>
		/// GUIDs of the link groups looked up in Links.ToOne and Links.ToMany. Instances and
		/// SerialProductNumbers hold the same GUID, so the obsolete Instances accessors reach the
		/// same relation as SerialProductNumbers.
		/// </summary>
		public class RelationKeys
		{
			public static readonly Guid DesignStructure = new Guid( "a02e8182-6681-48dc-af02-e898ea94b0be" );

			[Obsolete( "Use ProjectOptionValue" )]
			public static readonly Guid Options = new Guid( "ec3a7e16-8cdd-4003-ac06-e78448340787" );

			[Obsolete( "Not supported" )]
			public static readonly Guid OptionActions = new Guid( "68596009-075c-4674-99ef-5554443e0086" );

			[Obsolete( "Use SerialProductNumbers" )]
			public static readonly Guid Instances = new Guid( "bbe0955d-6334-4161-8045-c8c89d22e3d5" );

			public static readonly Guid Specifications = new Guid( "2e45705c-cb8b-4712-8fad-1d0618fbd7eb" );
			public static readonly Guid SpecificationRequirements = new Guid( "db9ea4a9-1743-4727-ac2a-76441e29500a" );
			public static readonly Guid DesignProductNumbers = new Guid( "d8a24d1f-ebd5-4e5c-a459-0769632e109d" );
			public static readonly Guid SerialProductNumbers = new Guid( "bbe0955d-6334-4161-8045-c8c89d22e3d5" );
			public static readonly Guid ProductVersions = new Guid( "5b54a7ad-3980-4bbf-a6bb-6436ce2775ae" );
			public static readonly Guid MadeBaseOnOptionSet = new Guid( "c406b836-b2dc-4639-8d44-4208c5ad3eb1" );
			public static readonly Guid ProjectOptionValue = new Guid( "6229bd93-30ba-4c13-8448-d6b451d1aab9" );
			public static readonly Guid OptionSet = new Guid( "5e8bce4a-a0ca-44be-8af8-37b13eca5de8" );
		}

		#endregion

		#region Properties

		public new ProductsClassifierType Class => (ProductsClassifierType)base.Class;

		/// <summary>
		/// Yields null both for a root object and for a parent that is not a classifier object,
		/// which ends the upward walk in GetFirstParentWithOptionsManagment.
		/// </summary>
		public ProductsClassifierReferenceObject Parent => base.Parent as ProductsClassifierReferenceObject;

		public Parameters.StringParameter Name => (Parameters.StringParameter)this[FieldKeys.Name];
		public Parameters.StringParameter Denotation => (Parameters.StringParameter)this[FieldKeys.Denotation];
		public Parameters.ImageParameter Image => (Parameters.ImageParameter)this[FieldKeys.Image];
		public Parameters.BooleanParameter SpecificStructure => (Parameters.BooleanParameter)this[FieldKeys.SpecificStructure];

		public bool OptionsManagement
		{
			get => ( ( Parameters.BooleanParameter )this[ FieldKeys.OptionsManagement ] ).Value;
			set => ( ( Parameters.BooleanParameter )this[ FieldKeys.OptionsManagement ] ).Value = value;
		}

		public NomenclatureReferenceObject DesignStructure
		{
			// Null when the one-to-one link is missing, has no linked object, or links something
			// other than a nomenclature object.
			get => Links
				.ToOne
				.Find( RelationKeys.DesignStructure )
				?.LinkedObject as NomenclatureReferenceObject;
			set => SetLinkedObject( RelationKeys.DesignStructure, value );
		}

		/// <summary>
		/// Falls back to an empty sequence when the relation is not present on this object, so
		/// callers can enumerate without a null check.
		/// </summary>
		public IEnumerable< OptionsTables.ProjectOptionValuesReferenceObject > ProjectOptionValues
			=> ProjectOptionValueLink?.GetLinkedObjects< OptionsTables.ProjectOptionValuesReferenceObject >( ) ?? Enumerable.Empty<OptionsTables.ProjectOptionValuesReferenceObject>( );

		[Obsolete( "Use ProjectOptionValueLink" )]
		public Links.OneToManyTable OptionsObjectList => Links.ToMany.Find( RelationKeys.Options ) as Links.OneToManyTable;

		[Obsolete( "Use ProjectOptionValues" )]
		public IEnumerable< ProductsClassifierOptionsReferenceObject > Options => this.GetStorageLinkedObjects< ProductsClassifierOptionsReferenceObject >( RelationKeys.Options ) ?? Enumerable.Empty<ProductsClassifierOptionsReferenceObject>( );

		[Obsolete( )]
		public Links.OneToManyTable OptionActionsObjectList => Links.ToMany.Find( RelationKeys.OptionActions ) as Links.OneToManyTable;

		[Obsolete( )]
		public IEnumerable< ProductsClassifierActionReferenceObject > OptionActions => this.GetStorageLinkedObjects< ProductsClassifierActionReferenceObject >( RelationKeys.OptionActions ) ?? Enumerable.Empty<ProductsClassifierActionReferenceObject>( );

		[Obsolete( "Use SerialProductNumbersLink" )]
		public Links.OneToManyLink InstancesLink => Links.ToMany.Find( RelationKeys.Instances ) as Links.OneToManyLink;

		[Obsolete( "Use SerialProductNumbers" )]
		public IEnumerable< ProductsInstancesReferenceObject > Instances => this.GetStorageLinkedObjects< ProductsInstancesReferenceObject >( RelationKeys.Instances );

		/// <summary>
		/// The link is checked first so that objects without the specifications relation give an
		/// empty sequence rather than going to storage.
		/// </summary>
		public IEnumerable< ReferenceObject > Specifications => ProductsSpecificationsLink != null
			? this.GetStorageLinkedObjects< ReferenceObject >( RelationKeys.Specifications )
			: Enumerable.Empty<ReferenceObject>( );

		public ReferenceObject SpecificationRequirements
		{
			get => TryGetObject( RelationKeys.SpecificationRequirements, out var value ) ? value : null;
			// If the relation is absent, the assignment is silently skipped.
			set => Links.ToOne.Find( RelationKeys.SpecificationRequirements )?.SetLinkedObject( value );
		}

		public Links.OneToManyLink ProductsSpecificationsLink => Links.ToMany.Find( RelationKeys.Specifications ) as Links.OneToManyLink;
		public Links.OneToManyLink DesignProductNumbersLink => Links.ToMany.Find( RelationKeys.DesignProductNumbers ) as Links.OneToManyLink;
		public Links.OneToManyLink SerialProductNumbersLink => Links.ToMany.Find( RelationKeys.SerialProductNumbers ) as Links.OneToManyLink;
		public Links.OneToManyLink ProductVersionsLink => Links.ToMany.Find( RelationKeys.ProductVersions ) as Links.OneToManyLink;

		public OptionsTables.OptionsTableSetReferenceObject LinkedOptionTableSet
		{
			get => GetObject( RelationKeys.MadeBaseOnOptionSet ) as OptionsTables.OptionsTableSetReferenceObject;
			set => SetLinkedObject( RelationKeys.MadeBaseOnOptionSet, value );
		}

		internal Links.OneToOneLink LinkedOptionTableSetLink => Links.ToOne.Find( RelationKeys.MadeBaseOnOptionSet );

		public Links.OneToManyLink ProjectOptionValueLink => Links.ToMany.Find( RelationKeys.ProjectOptionValue ) as Links.OneToManyLink;

		public Links.OneToManyLink OptionSetLink => Links.ToMany.Find( RelationKeys.OptionSet ) as Links.OneToManyLink;

		/// <summary>
		/// Unlike the storage-based accessors, this one filters GetObjects by type, so linked
		/// objects of other types are dropped.
		/// </summary>
		public IEnumerable< OptionsTables.OptionsTableSetReferenceObject > OptionSets => OptionSetLink != null
			? GetObjects( RelationKeys.OptionSet ).OfType< OptionsTables.OptionsTableSetReferenceObject >( )
			: Enumerable.Empty<OptionsTables.OptionsTableSetReferenceObject>( );

		public IEnumerable< ConfigurationsManager.ProductsDesignNumbersReferenceObject > DesignProductNumbers => DesignProductNumbersLink != null
			? this.GetStorageLinkedObjects< ConfigurationsManager.ProductsDesignNumbersReferenceObject >( RelationKeys.DesignProductNumbers )
			: Enumerable.Empty<ConfigurationsManager.ProductsDesignNumbersReferenceObject>( );

		public IEnumerable< ProductsInstancesReferenceObject > SerialProductNumbers => SerialProductNumbersLink != null
			? this.GetStorageLinkedObjects< ProductsInstancesReferenceObject >( RelationKeys.SerialProductNumbers )
			: Enumerable.Empty<ProductsInstancesReferenceObject>( );

		public IEnumerable< ConfigurationsManager.ProductsVersionsReferenceObject > ProductVersions => ProductVersionsLink != null
			? this.GetStorageLinkedObjects< ConfigurationsManager.ProductsVersionsReferenceObject >( RelationKeys.ProductVersions )
			: Enumerable.Empty<ConfigurationsManager.ProductsVersionsReferenceObject>( );

		#endregion

		#region Methods

		/// <summary>
		/// Checks only the argument: it throws on null or on an object whose parameter group is not
		/// the applicability-in-products group, and returns true otherwise.
		/// </summary>
		public bool IncludedInApplicabilityInterval( ReferenceObject productsInterval )
		{
			if( productsInterval == null )
				throw new ArgumentNullException( "productsInterval" );

			if( productsInterval.Reference.ParameterGroup.Guid != Common.SystemParameterGroups.ApplicabilityInProducts )
				throw new ArgumentException( string.Format( Messages.ObjectIsNotApplicabilityInterval, productsInterval ) );

			return true;
		}

		public override bool CanChangeLink( Links.LinkInfo link, ReferenceObject addObject, ReferenceObject removeObject )
		{
			// A pending NewParent takes precedence over the current Parent, so the rule is checked
			// against the parent the object is being moved to.
			var parent = ( NewParent ?? Parent ) as ProductsClassifierReferenceObject;

			// When the parent is being edited, its editable copy is used so that unsaved link
			// values on the parent count.
			if( ( parent?.EditableObject is ProductsClassifierReferenceObject editParent ) )
			{
				parent = editParent;
			}

			// A child may only link the design structure its parent already has. For example, if
			// the parent links N, adding N returns true, adding M returns false, and removing N
			// returns false.
			if( link.LinkGroup.Guid == RelationKeys.DesignStructure )
			{
				var designStructure = parent?.DesignStructure;

				if( designStructure != null )
				{
					if( addObject != null )
					{
						return designStructure == addObject;
					}
					else if( removeObject != null )
					{
						return designStructure != removeObject;
					}
				}
			}

			// Same rule as for the design structure, applied to the specification requirements
			// link.
			if( link.LinkGroup.Guid == RelationKeys.SpecificationRequirements )
			{
				var specRequirement = parent?.SpecificationRequirements;

				if( specRequirement != null )
				{
					if( addObject != null )
					{
						return specRequirement == addObject;
					}
					else if( removeObject != null )
					{
						return specRequirement != removeObject;
					}
				}
			}

			// Reached when the link group is neither of the two above, when the parent has no such
			// link, or when neither an added nor a removed object is given.
			return base.CanChangeLink( link, addObject, removeObject );
		}

		protected override bool OnApplyingChanges( bool endChanges )
		{
			// Only direct children of the classifier type are checked, not deeper descendants.
			var children = Children.OfType< ProductsClassifierReferenceObject >( );

			// System connections skip the lock check and save regardless of child locks.
			if( !Reference.Connection.IsSystem )
			{
				var lockedChildren = children.Where( child => child.LockState == ReferenceObjectLockState.LockedByOtherUser );

				if( lockedChildren.Any( ) )
				{
					var error = new System.Text.StringBuilder( );

					// The message starts with one line naming this object, followed by one line
					// per locked child with the client view that holds the lock.
					error.AppendLine( string.Format( Messages.CanNotSaveObjectByLockedChildrenError, ToString( ) ) );

					foreach( var lockedChild in lockedChildren )
					{
						error.AppendLine( string.Format( Messages.ObjectLockedByUserErrorFormat, lockedChild.ToString( ), lockedChild.SystemFields.ClientView ) );
					}

					throw new InvalidOperationException( error.ToString( ) );
				}
			}

			return base.OnApplyingChanges( endChanges );
		}

		protected override bool OnDeleting( )
		{
			var applicabilityReference = Reference.Connection.References.ProductsApplicability;

			using( var filter = new Search.Filter( applicabilityReference.ParameterGroup.ReferenceInfo ) )
			{
				// Matches intervals whose start product or end product is this object's Guid; the
				// second term is joined with Or.
				filter.Terms.AddTerm
				(
					applicabilityReference.ParameterGroup[ IntervalReferenceObject.FieldKeys.StartProductGuid ],
					Search.ComparisonOperator.Equal,
					Guid
				);

				filter.Terms.AddTerm
				(
					applicabilityReference.ParameterGroup[ IntervalReferenceObject.FieldKeys.EndProductGuid ],
					Search.ComparisonOperator.Equal,
					Guid
				).LogicalOperator = Search.LogicalOperator.Or;

				// The configuration settings are cleared only for the scope of this search, so
				// that the check sees matching intervals without the reference's configuration
				// filtering.
				using( applicabilityReference.ClearAndHoldUseConfigurationSettings( ) )
				{
					if( applicabilityReference.Find( filter ).Count > 0 )
					{
						throw new InvalidOperationException( Messages.CannotDeleteUsedProductsError );
					}
				}

				// Option table sets are deleted only after the usage check has passed, and before
				// base.OnDeleting runs.
				DeleteLinkedOptionsTableSets( this );
			}

			return base.OnDeleting( );
		}

		protected override void OnDelete( )
		{
			base.OnDelete( );

			// Runs after the base deletion, and only for serial product numbers that report
			// CanDelete; the others are left in place.
			ReferenceObjectDeleteSet.Delete( SerialProductNumbers?.Where( instance => instance.CanDelete ) );
		}

		protected override void OnMoved( )
		{
			// The classifier reference is refreshed before the base handler runs, so it sees the
			// tree after the move.
			Reference.Connection.References.ProductsClassifier.Refresh( );

			base.OnMoved( );
		}

		/// <summary>
		/// GUID of the stage that a new object's inherited option table set must have.
		/// </summary>
		private Guid _stageGuid = new Guid( "a5ea2e1c-d441-42fd-8f92-49840351d6c1" );

		protected override void OnBeginChanges( bool isAdded )
		{
			base.OnBeginChanges( isAdded );
			// Applies only to new objects; editing an existing object never changes its linked
			// option table set.
			if( IsNew )
			{
				var parent = GetFirstParentWithOptionsManagment( this );
				if( parent == null )
				{
					return;
				}
				// Candidates are the option sets of the nearest ancestor with options management
				// enabled.
				var childOptionTableSets = parent.OptionSetLink.GetLinkedObjects< OptionsTables.OptionsTableSetReferenceObject >( );
				// The first non-empty last revision name among the ancestor's sets is used. If one
				// is found, only sets whose revision name equals it are kept; for example, with
				// last revision names "", "B", "B", only sets with revision "B" remain.
				var lastRevisionName = parent.OptionSetLink.GetLinkedObjects< OptionsTables.OptionsTableSetReferenceObject >( )
					.Select( o => o.SystemFields.LastRevisionName )
					.Where( n => !n.IsNullOrEmpty( ) )
					.FirstOrDefault( );
				if( lastRevisionName != null )
				{
					childOptionTableSets = childOptionTableSets.Where( o => o.SystemFields.RevisionName == lastRevisionName );
				}
				// Among the remaining sets, the first one whose stage has _stageGuid is linked. If
				// none matches, LinkedOptionTableSet is left as it was.
				var linkedTableSet = childOptionTableSets.FirstOrDefault( o => o.SystemFields.Stage?.Guid == _stageGuid );
				if( linkedTableSet != null )
				{
					LinkedOptionTableSet = linkedTableSet;
				}
			}
		}

		/// <summary>
		/// Удаляет объекты связей с таблицами опций и значениями опций.
		/// Используется в <see cref="OnDeleting"/>
		/// </summary>
		protected static void DeleteLinkedOptionsTableSets( ProductsClassifierReferenceObject obj )
		{
			List< OptionsTables.OptionsTableSetReferenceObject > tableSetsToDelete = new List< OptionsTables.OptionsTableSetReferenceObject >( );

			if( !obj.OptionSets.IsNullOrEmpty( ) )
			{
				tableSetsToDelete.AddRange( obj.OptionSets );
			}

			// The descendants are walked level by level. Each pass adds the option sets of the
			// current level and then replaces the level with its classifier children, until a
			// level is empty.
			var children = obj.Children.OfType< ProductsClassifierReferenceObject >( );

			while( !children.IsNullOrEmpty( ) )
			{
				tableSetsToDelete.AddRange
				(
					children
						.Where( ch => !ch.OptionSets.IsNullOrEmpty( ) )
						.SelectMany( ch => ch.OptionSets )
				);

				children = children.SelectMany( ch => ch.Children.OfType< ProductsClassifierReferenceObject >( ) );
			}

			// Every collected set, from this object and all classifier descendants, is passed in a
			// single delete call.
			ReferenceObjectDeleteSet.DeleteDesktopObjects( tableSetsToDelete );
		}

		private static ProductsClassifierReferenceObject GetFirstParentWithOptionsManagment( ProductsClassifierReferenceObject obj )
		{
			// The search starts at the parent, so the object's own OptionsManagement flag is not
			// considered. It returns null when no ancestor has the flag set.
			for( var parent = obj.Parent; parent != null; parent = parent.Parent )
			{
				if( parent.OptionsManagement )
				{
					return parent;
				}
			}
			return null;
		}

		#endregion
	}
}
