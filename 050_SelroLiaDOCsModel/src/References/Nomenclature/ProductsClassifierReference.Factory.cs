/*
 * Reference for the products classifier, whose entries are found by denotation and split into four
 * kinds by class. CreateReferenceObjectForClass picks the concrete entry type from the class's
 * flags, and any other class throws. Find and FindAsync run the base single-object search on the
 * Denotation parameter. The nested Factory builds the reference and its class tree from one master
 * group.
 */
using System;
using System.Threading;
using System.Data.SqlTypes;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Expressions;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.References.Nomenclature.ConfigurationsManager;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
	public class ProductsClassifierReference : SpecialReference<ProductsClassifierReferenceObject>
	{
		#region Methods

		/// <summary>
		/// Searches on the parameter that the Denotation key points to in this reference's group.
		/// The async form below does the same and also passes on the cancellation token.
		/// </summary>
		public sealed override ProductsClassifierReferenceObject Find( string denotation )
		{
			return FindOne( ParameterGroup.Parameters.Find( ProductsClassifierReferenceObject.FieldKeys.Denotation ), denotation );
		}

		public override ValueTask<ProductsClassifierReferenceObject> FindAsync( string denotation, CancellationToken token = default )
		{
			return FindOneAsync( ParameterGroup.Parameters.Find( ProductsClassifierReferenceObject.FieldKeys.Denotation ), denotation, token );
		}

		#endregion

		private ProductsClassifierReference( ParameterGroup masterGroup )
			: base( masterGroup )
		{
		}

		public new ProductsClassifierTypes Classes => (ProductsClassifierTypes)base.Classes;

		/// <summary>
		/// The checks run in a fixed order: project, product, modification, configuration. A class
		/// that passes several flags gets the first match, so reordering them changes which type is
		/// built.
		/// </summary>
		protected override ProductsClassifierReferenceObject CreateReferenceObjectForClass( ClassObject classObject )
		{
			// A class outside this tree fails at once with an ArgumentException naming this
			// reference and the class.
			if ( !( classObject is ProductsClassifierType classItem ) )
				throw new ArgumentException( string.Format( Strings.Messages.ClassNotSupportedError, GetType().Name, classObject ), nameof( classObject ) );

			if ( classItem.IsProject )
				return new Project(this);

			if ( classItem.IsProduct )
				return new Product(this);

			if ( classItem.IsProductModification )
				return new ProductModification(this);

			if ( classItem.IsProductConfiguration )
				return new ProductConfiguration(this);

			// Reached by a tree class that passes none of the four flags; it gets the same
			// exception as a foreign class.
			throw new ArgumentException( string.Format( Strings.Messages.ClassNotSupportedError, GetType().Name, classObject ), nameof( classObject ) );
		}

		#region Factory

		/// <summary>
		/// Builds the reference and its ProductsClassifierTypes tree; its constructor is internal.
		/// </summary>
		public class Factory : SpecialReferenceFactory<ProductsClassifierReference, ProductsClassifierTypes>
		{
			internal Factory()
			{
			}

			public override ProductsClassifierReference CreateReference( ParameterGroup masterGroup )
			{
				return new ProductsClassifierReference(masterGroup);
			}

			public override ProductsClassifierTypes CreateClassTree( ParameterGroup masterGroup )
			{
				return new ProductsClassifierTypes(masterGroup);
			}
		}

		#endregion
	}
}
