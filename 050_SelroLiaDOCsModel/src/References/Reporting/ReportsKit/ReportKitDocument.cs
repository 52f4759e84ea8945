/*
 * Wraps a report kit document entry: its name, a filter stored as XML, and the linked output
 * report. Fields and Groups hold the Guids that locate these parameters and the link group.
 * ReportKitDocuments is the reference that creates these entries. Its Factory builds the reference
 * and its ClassTree from a master parameter group.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Reporting.ReportsKit
{
	public class ReportKitDocument : SpecialReferenceObject<ReportKitDocuments>
	{
		internal ReportKitDocument( ReportKitDocuments reference )
			: base( reference )
		{
		}

		public StringParameter Name
		{
			get { return (StringParameter)ParameterValues[Fields.Name]; }
		}

		private StringParameter FilterXml
		{
			get { return (StringParameter)ParameterValues[Fields.FilterXml]; }
		}

		public Filter GetFilter()
		{
			// A null or empty XML value means no filter, so callers must handle null.
			if ( string.IsNullOrEmpty( this.FilterXml.Value ) )
				return null;

			// Deserialized against the owning reference's connection on every call.
			return Filter.Deserialize( this.FilterXml.Value, this.Reference.Connection );
		}

		public OutputDocument Report
		{
			get
			{
				// Checking Find first returns null when the link group is absent, instead of
				// indexing a missing group; a linked object that is not an OutputDocument fails
				// the cast.
				return this.Links.ToOne.LinkGroups.Find( Groups.Report ) != null ? (OutputDocument)this.Links.ToOne[Groups.Report].LinkedObject : null;
			}
		}

		internal static class Fields
		{
			public static readonly Guid Name = new Guid( "23d811e2-c238-45ed-b814-b761c696f212" );
			public static readonly Guid FilterXml = new Guid( "a3ef5116-034d-4670-a991-ac7b8de0adc7" );
		}

		internal static class Groups
		{
			public static readonly Guid Report = new Guid( "594b7120-3e21-4bc8-9f1c-6e00026688cf" );
		}
	}

	public class ReportKitDocuments : SpecialReference<ReportKitDocument>
	{
		internal ReportKitDocuments( ParameterGroup masterGroup )
			: base( masterGroup )
		{
		}

		protected override ReportKitDocument CreateReferenceObjectForClass( ClassObject classObject )
		{
			// Creates the same object type for every class.
			return new ReportKitDocument( this );
		}

		internal class Factory : SpecialReferenceFactory<ReportKitDocuments, ClassTree>
		{
			public override ReportKitDocuments CreateReference( ParameterGroup masterGroup )
			{
				return new ReportKitDocuments( masterGroup );
			}

			public override ClassTree CreateClassTree( ParameterGroup masterGroup )
			{
				return new ClassTree( masterGroup );
			}
		}
	}
}
