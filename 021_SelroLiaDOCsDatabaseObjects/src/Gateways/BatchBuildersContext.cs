/*
 * Extends the builders context with a Batch that travels along when a context is copied.
 * Constructors pass the builder parts to the base, and those given a batch store it. Assign copies
 * the base state, then takes the source's Batch when the source is also a batch context. If no
 * Batch is set after that, Assign creates one from the Database. Clone creates a copy of the same
 * runtime type through reflection.
 */
using System;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Cache.References;
using SelroLia.DOCs.DatabaseObjects.Import;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	internal class BatchBuildersContext : BuildersContext
	{
		#region Конструкторы

		/// <summary>
		/// This constructor sets no Batch itself, so any value comes from base construction, Assign
		/// or ResetBatch.
		/// </summary>
		public BatchBuildersContext( BuildersContext source ) : base( source )
		{
		}

		public BatchBuildersContext( BuildersContext source, Batch batch, ImportContext importContext ) : base( source, importContext )
		{
			// The base constructor runs first, and then a null batch throws, so constructors that
			// take a batch never leave it null.
			this.Batch = batch ?? throw new ArgumentNullException( nameof( batch ) );
		}

		public BatchBuildersContext( BuildersContext source, Batch batch, ParameterGroupsGateway parameterGroupsGateway, ImportContext importContext ) :
			base( source, parameterGroupsGateway, importContext )
		{
			this.Batch = batch ?? throw new ArgumentNullException( nameof( batch ) );
		}

		public BatchBuildersContext( BuildersContext source, Batch batch, ParameterGroupsGateway parameterGroupsGateway, ParameterGroupCollection parameterGroups, ImportContext importContext ) :
			base( source, parameterGroupsGateway, parameterGroups, importContext )
		{
			this.Batch = batch ?? throw new ArgumentNullException( nameof( batch ) );
		}

		public BatchBuildersContext( BuildersContext source, ImportContext importContext ) : base( source, importContext )
		{
		}

		public BatchBuildersContext( BuildersContext source, ReferenceGateway referenceGateway, ImportContext importContext ) : base( source, referenceGateway, importContext )
		{
		}

		public BatchBuildersContext( BuildersContext source, ReferenceGateway referenceGateway, ParameterGroup parameterGroup, ImportContext importContext ) : base( source, referenceGateway, parameterGroup, importContext )
		{
		}

		public BatchBuildersContext( BuildersContext source, ParameterGroupsGateway parameterGroupsGateway, ImportContext importContext ) : base( source, parameterGroupsGateway, importContext )
		{
		}

		public BatchBuildersContext( BuildersContext source, ParameterGroupCollection parameterGroups, ImportContext importContext ) : base( source, parameterGroups, importContext )
		{
		}

		public BatchBuildersContext( BuildersContext source, ParameterGroupCollection parameterGroups, ParameterGroup parameterGroup, ImportContext importContext ) : base( source, parameterGroups, parameterGroup, importContext )
		{
		}

		public BatchBuildersContext( BuildersContext source, ParameterGroup parameterGroup, ImportContext importContext ) : base( source, parameterGroup, importContext )
		{
		}

		public BatchBuildersContext( BuildersContext source, ParameterGroupsGateway parameterGroupsGateway, ParameterGroupCollection parameterGroups, ParameterGroup parameterGroup, ImportContext importContext ) :
			base( source, parameterGroupsGateway, parameterGroups, parameterGroup, importContext )
		{
		}

		/// <summary>
		/// Builds from separate parts instead of copying a source context; an omitted queryContext
		/// reaches the base as null.
		/// </summary>
		public BatchBuildersContext( DatabaseGateway database,
			ReferenceDataCache dataCache,
			Batch batch,
			ReferenceGateway referenceGateway,
			ParameterGroupsGateway parameterGroupsGateway,
			ParameterGroupCollection parameterGroups,
			ParameterGroup parameterGroup,
			ImportContext importContext,
			QueryContext queryContext = null ) :
			base( database, dataCache, referenceGateway, parameterGroupsGateway, parameterGroups, parameterGroup, importContext, queryContext )
		{
			this.Batch = batch ?? throw new ArgumentNullException( nameof( batch ) );
		}

		#endregion
		#region Свойства

		/// <summary>
		/// The private setter means only the constructors, ResetBatch and Assign change it.
		/// </summary>
		public Batch Batch { get; private set; }

		#endregion
		#region Методы

		public void ResetBatch()
		{
			// Replaces the batch with a new one for the current Database; contexts that share the
			// old instance keep it.
			this.Batch = new Batch( Database );
		}



		public override object Clone()
		{
			// The runtime type needs a public constructor that accepts this context.
			// The copy shares the same Batch instance, which Assign copies.
			return Activator.CreateInstance( GetType(), new object[] { this } );
		}

		public override void Assign( object source )
		{
			// Assigning a context to itself returns early and changes nothing.
			if ( ReferenceEquals( this, source ) )
				return;
			base.Assign( source );
			// For a plain BuildersContext source, the cast gives null and this context keeps its
			// own Batch.
			BatchBuildersContext context = source as BatchBuildersContext;
			if ( context != null )
			{
				Batch = context.Batch;
			}
			// Example: assigning a plain BuildersContext to a context whose Batch is null gives it
			// new Batch(Database), so Batch is never null once Assign returns.
			if ( Batch == null )
			{
				Batch = new Batch( Database );
			}
		}
		
		#endregion
	}
}
