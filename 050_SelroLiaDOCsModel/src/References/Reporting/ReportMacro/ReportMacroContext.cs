/*
 * Context passed to compiled report macros, exposing the report generation context: generated
 * objects, their parameters, kit parameters, author details and connection details. The
 * constructors bind the base context in one of three ways: to the first generated object, to a
 * parameter group, or to an explicit object and hierarchy link with a signature.
 * ChangeContextObjects moves the same context to another object, link or signature between
 * evaluations. GetValue and GetString find an object by id among the generation context's objects
 * and read one of its parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Signatures;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Properties;
using SelroLia.Reporting;
using SelroLia.DOCs.Model.References.UserDialogs;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.References.Reporting.ReportsKit;
using SetOfReportsParameter = SelroLia.Reporting.SetOfReportsParameter;

namespace SelroLia.DOCs.Model.References.Reporting.ReportMacro
{
	public class ReportMacroContext : MacroContext
	{
		/// <summary>
		/// Source for every report parameter property below; each constructor sets it.
		/// </summary>
		private readonly ReportGenerationContext _reportContext;

		/// <summary>
		/// The base gets the first object's ReferenceObject, or null when Objects is empty; a null
		/// generationContext fails with NullReferenceException when Objects is read.
		/// </summary>
		public ReportMacroContext( ReportGenerationContext generationContext )
			: base( generationContext.Objects.Select( o => o.ReferenceObject ).FirstOrDefault() )
		{
			_reportContext = generationContext;
		}

		public ReportMacroContext( ReportGenerationContext generationContext, ParameterGroup parameterGroup )
			: base( parameterGroup )
		{
			_reportContext = generationContext ?? throw new ArgumentNullException( nameof(generationContext) );
		}

		/// <summary>
		/// Only this constructor and the three-argument ChangeContextObjects set Signature; the
		/// other constructors leave it null.
		/// </summary>
		public ReportMacroContext( ReportGenerationContext generationContext, ReferenceObject referenceObject, ComplexHierarchyLink hierarchyLink, Signatures.Signature signature )
			: base( referenceObject, hierarchyLink )
		{
			_reportContext = generationContext ?? throw new ArgumentNullException( nameof(generationContext) );

			this.Signature = signature;
		}

		public Signatures.Signature Signature { get; protected set; }

		/// <summary>
		/// Passes the current Signature, possibly null, together with this context to the delegate.
		/// </summary>
		internal T CreateSignature<T>( SignatureAccessor.CreateInstanceDelegate<T> signatureCreator )
			where T : SignatureAccessor
		{
			return signatureCreator( Signature, this );
		}

		/// <summary>
		/// Null when no object has that id or the named value is not a parameter.
		/// </summary>
		public object GetValue( int objectId, string parameter )
		{
			return GetParameter( objectId, parameter )?.Value;
		}

		/// <summary>
		/// An empty string in the same cases where GetValue gives null.
		/// </summary>
		public string GetString( int objectId, string parameter )
		{
			return GetParameter( objectId, parameter )?.GetString() ?? string.Empty;
		}

		private Parameters.Parameter GetParameter( int objectId, string parameter )
		{
			// Searches Objects by BaseObject.Id, not ObjectsInfo; with duplicate ids the first
			// match wins.
			var product = _reportContext.Objects.Select( o => o.ReferenceObject )
				.FirstOrDefault( ro => ro.BaseObject.Id == objectId );

			if( product is null )
			{
				return null;
			}

			ObjectValue objectValue = product.GetObjectValue( parameter, false );

			// Only parameter values yield a Parameter; any other object value kind gives null.
			return objectValue.IsParameter ? ((ParameterObjectValue) objectValue).Parameter : null;
		}

		internal void ChangeContextObjects( ReferenceObject referenceObject )
		{
			// Resets the hierarchy link to null and keeps the current Signature.
			this.ChangeContextObjects( referenceObject, null );
		}

		internal void ChangeContextObjects( ReferenceObject referenceObject, ComplexHierarchyLink hierarchyLink, Signatures.Signature signature )
		{
			// The null check runs first, so a null referenceObject throws before Signature
			// changes.
			this.ChangeContextObjects( referenceObject, hierarchyLink );
			this.Signature = signature;
		}

		internal void ChangeContextObjects( ReferenceObject referenceObject, ComplexHierarchyLink hierarchyLink )
		{
			// Throws before HierarchyLink is touched, leaving the context unchanged.
			this.ReferenceObject = referenceObject ?? throw new ArgumentNullException( nameof(referenceObject) );
			this.HierarchyLink = hierarchyLink;
		}

		public List<SetOfReportsParameter> GetKitParameters()
		{
			// ReportMacroParameterAccessor writes values into the entries of the returned list.
			return _reportContext.SetOfReportsParameters;
		}

		// Report params:

		public int[] ObjectsIds
		{
			// Builds a new array on each read, in ObjectsInfo order.
			get { return _reportContext.ObjectsInfo.Select( oi => oi.ObjectId ).ToArray(); }
		}

		public int ReferenceId
		{
			get { return _reportContext.ReferenceId; }
		}

		public int ReportId
		{
			get { return _reportContext.ReportId; }
		}

		/// <summary>
		/// Report output type
		/// </summary>
		public ReportContentType ContentType
		{
			get { return _reportContext.ContentType; }
		}

		public string ReportFilePath
		{
			get { return _reportContext.ReportFilePath; }
		}

		public string TemplateFilePath
		{
			get { return _reportContext.TemplateFilePath; }
		}

		public string AuthorFullName
		{
			get { return _reportContext.AuthorInfo.AuthorFullName; }
		}

		public string AuthorFirstName
		{
			get { return _reportContext.AuthorInfo.AuthorFirstName; }
		}

		public string AuthorLastName
		{
			get { return _reportContext.AuthorInfo.AuthorLastName; }
		}

		public string AuthorPatronymic
		{
			get { return _reportContext.AuthorInfo.AuthorPatronymic; }
		}

		public string AuthorShortName
		{
			get { return _reportContext.AuthorInfo.AuthorShortName; }
		}

		public string UserName
		{
			// Deserializes ConnectionParametersData on every read, as Server and
			// WindowsAuthentication also do.
			get { return ConnectionParameters.Deserialize( _reportContext.ConnectionParametersData ).UserName; }
		}

		public string Server
		{
			get { return ConnectionParameters.Deserialize( _reportContext.ConnectionParametersData ).Server; }
		}

		public bool WindowsAuthentication
		{
			get { return ConnectionParameters.Deserialize( _reportContext.ConnectionParametersData ).WindowsAuthentication; }
		}

		public bool RefreshPositons
		{
			get { return _reportContext.RefreshPositons; }
		}

		public UserDialogObject UserDialog
		{
			get { return _reportContext.UserDialog; }
		}
	}
}
