/*
 * Represents one command record linked to a report generator, exposing its name, identifier and
 * icon as typed parameters read by GUID key.
 */
using System;

using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.References.Reporting
{
	public class ReportGeneratorCommand : SpecialReferenceObject<ReportGeneratorCommands>
	{
		#region Fields

		/// <summary>
		/// GUID keys used to look up this command's parameters through the indexer.
		/// </summary>
		internal static class Fields
		{
			public static readonly Guid Name = new Guid( "5f1c4c4e-4bdd-4002-b7ae-3620852b39aa" );
			public static readonly Guid Identifier = new Guid( "6de1ba53-2117-48fa-bd94-d00342db0505" );
			public static readonly Guid Icon = new Guid( "a71f2d5-4dd4-4ca1-aab9-0a669d2747ae" );
		}

		#endregion

		#region Construction

		internal ReportGeneratorCommand( ReportGeneratorCommands reference )
			: base( reference )
		{
		}

		#endregion

		#region Properties

		public StringParameter Name
		{
			get { return (StringParameter)this[Fields.Name]; }
		}

		public StringParameter Identifier
		{
			get { return (StringParameter)this[Fields.Identifier]; }
		}

		public IconParameter Icon
		{
			get { return (IconParameter)this[Fields.Icon]; }
		}

		#endregion
	}
}
