/*
 * Wraps a report-generator record whose parameters name a module and a class, and turns it into a
 * runnable IReportGenerator. Typed properties read the record's parameters by fixed GUID keys, and
 * GetCommands follows a to-many link to the generator's command records. CreateGenerator either
 * returns a proxy that runs generation through the connection's viewer service, or loads the named
 * assembly and instantiates the class in-process. The choice depends on the stand-alone flag and
 * on whether the instance is for actual generation.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.References.Reporting
{
	public class ReportGenerator : SpecialReferenceObject<ReportGeneratorReference>
	{
		#region Fields

		/// <summary>
		/// GUID keys of this object's parameters and links; the commands link key has the same
		/// value as ReportGeneratorReference.Groups.ReportGeneratorCommands.
		/// </summary>
		internal static class Fields
		{
			public static readonly Guid Name = new Guid( "91d6e9c8-54a3-4252-b156-4fef62ad7851" );
			public static readonly Guid ModuleName = new Guid( "557aa69c-222e-4812-9ae7-7007893750fa" );
			public static readonly Guid GeneratorClassName = new Guid( "62b0eec0-de89-4479-915c-92c6546ba266" );
			public static readonly Guid SupportsTemplateProperties = new Guid( "db4563ae-80b7-4665-98c7-6c51062abedd" );
			public static readonly Guid CustomizableDesign = new Guid( "c4d49c36-0a59-471b-b110-e89172adfd86" );
			public static readonly Guid StandAlone = new Guid( "3f147799-ff2d-4379-8db3-0946c0687294" );
			public static readonly Guid RefreshPositions = new Guid( "bb180aa8-c60d-409c-b9c4-f2051992935f" );
			public static readonly Guid OperationTimeout = new Guid( "b6d4b05e-e9f8-41bd-847e-2829087c73c7" );
			public static readonly Guid ReportGeneratorCommands = new Guid( "93b48e2a-1d5d-455e-ab69-3517e309029a" );
		}

		#endregion

		#region Construction

		internal ReportGenerator( ReportGeneratorReference reference )
			: base( reference )
		{
		}

		#endregion

		#region Properties

		public StringParameter Name
		{
			get { return (StringParameter)this[Fields.Name]; }
		}

		public StringParameter ModuleName
		{
			get { return (StringParameter)this[Fields.ModuleName]; }
		}

		public StringParameter GeneratorClassName
		{
			get { return (StringParameter)this[Fields.GeneratorClassName]; }
		}

		public BooleanParameter SupportsTemplateProperties
		{
			get { return (BooleanParameter)this[Fields.SupportsTemplateProperties]; }
		}

		public BooleanParameter CustomizableDesign
		{
			get { return (BooleanParameter)this[Fields.CustomizableDesign]; }
		}

		public BooleanParameter StandAlone
		{
			get { return (BooleanParameter)this[Fields.StandAlone]; }
		}

		public BooleanParameter RefreshPositions
		{
			get { return (BooleanParameter)this[Fields.RefreshPositions]; }
		}

		public Int32Parameter OperationTimeout
		{
			get { return (Int32Parameter)this[Fields.OperationTimeout]; }
		}

		/// <summary>
		/// The cast is lazy, so a linked object that is not a ReportGeneratorCommand fails only
		/// when the sequence is enumerated.
		/// </summary>
		public IEnumerable<ReportGeneratorCommand> GetCommands()
		{
			return Links.ToMany[Fields.ReportGeneratorCommands].Objects.Cast<ReportGeneratorCommand>();
		}

		#endregion

		#region Methods

		/// <summary>
		/// Out-of-process generation is used only when the record is stand-alone and forGeneration
		/// is true; every other case, including stand-alone generators requested for other
		/// purposes, loads the class locally.
		/// </summary>
		public SelroLia.Reporting.IReportGenerator CreateGenerator( Boolean forGeneration )
		{
			if ( StandAlone && forGeneration )
			{
				// The stored timeout is taken as minutes, so a value of 5 gives the proxy a
				// five-minute operation timeout.
				return new ReportGeneratorProxy( Reference.Connection, ModuleName, GeneratorClassName, TimeSpan.FromMinutes( OperationTimeout ) );
			}
			else
			{
				var assembly = System.Reflection.Assembly.Load( ModuleName );

				if ( assembly == null )
					return null;

				// Passing true makes GetType throw when the class name is not found in the
				// assembly, rather than returning null.
				var type = assembly.GetType( GeneratorClassName, true );

				// A constructor taking a ServerConnection is preferred and receives this
				// reference's connection; otherwise the parameterless constructor is used.
				if ( type.GetConstructor( new Type[] { typeof( ServerConnection ) } ) != null )
				{
					return (SelroLia.Reporting.IReportGenerator)Activator.CreateInstance( type, new Object[] { Reference.Connection } );
				}
				else
				{
					return  (SelroLia.Reporting.IReportGenerator)Activator.CreateInstance( type );
				}
			}
		}

		#endregion
	}
}
