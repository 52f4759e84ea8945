/*
 * Defines a report whose settings live in parameters and links of a special reference object,
 * looked up by the fixed GUIDs in Fields. These settings include its name, content type, open and
 * overwrite flags, content reference, menu, filter and open type, plus its template file,
 * generator and allowed object and result classes. The filter string holds either a serialized
 * filter or the GUID of a saved search query object. Each public Generate overload builds a
 * ReportGenerationContext from a reference, an object with a link, or a list of objects, and
 * passes it to the abstract Generate(context) that subclasses implement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Reporting;
using SelroLia.DOCs.Model.References.Search;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;

namespace SelroLia.DOCs.Model.References.Reporting
{
	public abstract class OutputDocument : SpecialReferenceObject<ReportReference>
	{
		/// <summary>
		/// Keys used with the indexer, ParameterValues and Links; changing a value makes the
		/// matching property read a different stored parameter or link.
		/// </summary>
		public static class Fields
		{
			public static readonly Guid Name = new("9c71181c-dd40-4d4b-86b7-a689b91f3dda");
			public static readonly Guid Reference = new("8acca726-48ae-4027-9536-2a1bd2248522");
			public static readonly Guid ObjectList = new("9956a8e5-4cac-4cb4-a015-45d4c2dcd31d");
			public static readonly Guid Type = new("58aafd5e-be16-46d3-bf0a-974e80071869");
			public static readonly Guid OpenFile = new("da0ddf20-7f5e-4b74-9c69-a183d567a815");
			public static readonly Guid OverwriteReportFile = new("620424ed-8e9f-4c86-967e-1aeba119b9c2");
			public static readonly Guid Menu = new("5cff6ede-f965-470a-b33b-1041f5fe8b46");
			public static readonly Guid OpenType = new("965c8efa-5141-4bfe-8291-dfbba91ec7d6");
			public static readonly Guid Filter = new("abc6763f-5284-4dd4-b3e4-1556e393aba9");

			public static readonly Guid TemplateFile = new("9ba636ae-1016-4c7a-97e9-739b8bd68f28");
			public static readonly Guid ReportGenerator = new("5a603550-6a00-4975-893b-b2a694b6b28c");
			public static readonly Guid ReportObjectTypes = new("27df8431-667d-4a76-9875-6de78ac2b0d3");
			public static readonly Guid ReportObjectTypes_Type = new("111db3ac-085a-4f22-873b-8c0adf467496");
			public static readonly Guid ReportResultTypes = new("fe586561-7c02-463b-9dfe-50c842df0758");
			public static readonly Guid ReportResultTypes_ReportType = new("3fae1068-25e3-49c3-9ac9-b073e2168e91");
		}

		/// <summary>
		/// Created on first use by the FileReference property at the end of the class.
		/// </summary>
		private FileReference _fileReference;
		/// <summary>
		/// Both arrays are filled on first read of their properties and kept; this class never
		/// clears them, so later link changes are not picked up.
		/// </summary>
		private Guid[] _contentReferenceObjectClassGuids;
		private Guid[] _contentReferenceReportClassGuids;

		internal OutputDocument(ReportReference reference)
			: base(reference)
		{
		}

		public new ReportType Class => base.Class as ReportType;

		public StringParameter Name => (StringParameter)this[Fields.Name];

		public SelroLia.Reporting.ReportContentType ContentType => (SelroLia.Reporting.ReportContentType)this[Fields.Type].GetInt32();

		public bool OpenFile => this[Fields.OpenFile].GetBoolean();

		public bool OverwriteReportFile => this[Fields.OverwriteReportFile].GetBoolean();

		public StringParameter ContentReference => (StringParameter)this[Fields.Reference];

		/// <summary>
		/// Returns Guid.Empty when the stored string is not a GUID; SetFilter and SetFilterObject
		/// compare filters against this value.
		/// </summary>
		public Guid ContentReferenceGuid => Guid.TryParse(ContentReference.Value, out var result) ? result : Guid.Empty;

		public StringParameter ObjectList => (StringParameter)this[Fields.ObjectList];

		public ReferencePath ContentReferencePath
		{
			get
			{
				// A non-empty ObjectList takes precedence over ContentReference; in either case an
				// unparsable string gives null.
				if (string.IsNullOrEmpty(ObjectList))
					return ReferencePath.TryParse(ContentReference, Reference.Connection, out var path) ? path : null;
				return ReferencePath.TryParse(ObjectList, Reference.Connection, out var path1) ? path1 : null;
			}
		}

		public StringParameter MenuName => (StringParameter)this[Fields.Menu];

		public StringParameter FilterXml => (StringParameter)ParameterValues[Fields.Filter];

		public SelroLia.Reporting.OpenReportType OpenType => (SelroLia.Reporting.OpenReportType)((Int32Parameter)this[Fields.OpenType]).Value;

		public virtual bool HasTemplateProperties => false;

		public virtual bool AllowCustomizeDesign => false;

		/// <summary>
		/// A report can run only when a generator object is linked.
		/// </summary>
		public virtual bool CanExecute => Generator != null;

		public abstract bool ValidateLicense (bool throwOnError);

		public virtual void EditTemplateProperties (IWin32Window owner)
		{
			throw new NotSupportedException();
		}

		[Obsolete("Use CustomizeDesign(IntPtr owner)")]
		public virtual void CustomizeDesign (IWin32Window owner)
		{
			// Forwards the window handle to the nint overload, or IntPtr.Zero when owner is null.
			CustomizeDesign (owner?.Handle ?? IntPtr.Zero);
		}

		public virtual void CustomizeDesign (nint owner)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Non-virtual entry point that dispatches to whatever CustomizeDesign(nint) override the
		/// subclass provides.
		/// </summary>
		public void CustomizeDesign_Core (nint owner)
		{
			CustomizeDesign (owner);
		}

		public Guid[] ContentReferenceObjectClassGuids
		{
			get
			{
				if (_contentReferenceObjectClassGuids == null)
				{
					var classes = new List<Guid>();
					foreach (var objectType in Links.ToMany[Fields.ReportObjectTypes].Objects)
					{
						// The stored type is split on '^' and only the last segment is parsed, so
						// "X^Y" contributes Y. Entries whose last segment is not a GUID are
						// skipped.
						var guids = objectType.ParameterValues[Fields.ReportObjectTypes_Type].GetString().Split('^');
						if (guids.Length != 0 && Guid.TryParse(guids.Last(), out var guid))
							classes.Add(guid);
					}
					_contentReferenceObjectClassGuids = classes.ToArray();
				}
				return _contentReferenceObjectClassGuids;
			}
		}

		public Guid[] ContentReferenceReportClassGuids
		{
			get
			{
				if (_contentReferenceReportClassGuids == null)
				{
					var classes = new List<Guid>();
					foreach (var objectType in Links.ToMany[Fields.ReportResultTypes].Objects)
					{
						// Result types whose stored value is not a GUID are skipped.
						if (Guid.TryParse(objectType.ParameterValues[Fields.ReportResultTypes_ReportType].GetString(), out var guid))
							classes.Add(guid);
					}
					_contentReferenceReportClassGuids = classes.ToArray();
				}
				return _contentReferenceReportClassGuids;
			}
		}

		public FileObject TemplateFile => (FileObject)Links.ToOne[Fields.TemplateFile].LinkedObject;

		public ReportGenerator Generator => (ReportGenerator)Links.ToOne[Fields.ReportGenerator].LinkedObject;

		public Filter GetFilter ()
		{
			var filterObject = GetFilterObject();
			// A saved search object's filter wins; otherwise the same string is deserialized as
			// filter XML.
			return filterObject != null ? filterObject.Filter : Filter.Deserialize(FilterXml.Value, Reference.Connection);
		}

		public ReferenceFilterObject GetFilterObject ()
		{
			// Gives null when the string is not a GUID, or when the found object is not a
			// ReferenceFilterObject.
			return Guid.TryParse(FilterXml.Value, out var guid) ? new SearchQueryReference(Reference.Connection).Find(guid) as ReferenceFilterObject : null;
		}

		public void SetFilter (Filter filter)
		{
			// Null clears the stored filter, so GetFilter then deserializes an empty string.
			if (filter == null)
				FilterXml.Value = string.Empty;
			else
			{
				// The filter must be rooted in the content reference, otherwise ArgumentException.
				if (filter.MasterGroup == null || filter.MasterGroup.Guid != ContentReferenceGuid)
					throw new ArgumentException();

				// The mode is switched to Guid only for Serialize and restored in finally, so the
				// caller's filter keeps its mode even if serialization throws.
				var serializationMode = filter.SerializationMode;
				try
				{
					filter.SerializationMode = SelroLia.DOCs.Model.Configuration.ObjectSerializationMode.Guid;
					FilterXml.Value = filter.Serialize();
				}
				finally
				{
					filter.SerializationMode = serializationMode;
				}
			}
		}

		public void SetFilterObject (ReferenceFilterObject filterObject)
		{
			if (filterObject == null)
				FilterXml.Value = string.Empty;
			else
			{
				if (filterObject.Filter.MasterGroup == null || filterObject.Filter.MasterGroup.Guid != ContentReferenceGuid)
					throw new ArgumentException();

				// Stores the object's GUID instead of XML; GetFilterObject recognizes this form
				// because it parses as a GUID.
				FilterXml.Value = filterObject.Guid.ToString();
			}
		}

		public bool CanGenerateForClass (ClassObject classObject, bool throwOnError = false)
		{
			// An empty allowed list permits every class. Otherwise the class must be listed, or
			// IsInherit must return true for some listed GUID; FirstOrDefault yields Guid.Empty
			// when none match. For example, with list {A}, class B deriving from A passes through
			// IsInherit(A).
			if (ContentReferenceObjectClassGuids.Length > 0 && !ContentReferenceObjectClassGuids.Contains(classObject.Guid) && ContentReferenceObjectClassGuids.FirstOrDefault(classObject.IsInherit) == Guid.Empty)
			{
				if (!throwOnError)
					return false;

				throw new InvalidOperationException(string.Format(SelroLia.DOCs.Resources.Strings.Messages.CantGenerateReportForClassError, this, classObject));
			}
			return true;
		}

		public ReportGenerationContext Generate ()
		{
			// Resolves the content reference by ContentReferenceGuid in the connection's catalog
			// and throws if it is absent.
			var reference = Reference.Connection.ReferenceCatalog.Find(ContentReferenceGuid)?.CreateReference();
			if (reference == null)
				throw new InvalidOperationException(string.Format(SelroLia.DOCs.Resources.Strings.Messages.ContentReferenceNotFoundError, ContentReferenceGuid));
			return Generate (reference);
		}

		public ReportGenerationContext Generate (Reference reference)
		{
			// The context is returned after generation so callers can read its results.
			var context = ReportGenerationContexelreRio.CreateContext (reference);
			Generate (context);
			return context;
		}

		public ReportGenerationContext Generate (ReferenceObject obj, ComplexHierarchyLink link)
		{
			// Always uses the Objects content type, regardless of the stored ContentType.
			var context = ReportGenerationContexelreRio.CreateContext (obj, link, SelroLia.Reporting.ReportContentType.Objects);
			Generate (context);
			return context;
		}

		/// <summary>
		/// Content type defaults to All when not given.
		/// </summary>
		public ReportGenerationContext Generate (List<ReferenceObjectWithLink> objects, SelroLia.Reporting.ReportContentType contentType = SelroLia.Reporting.ReportContentType.All)
		{
			var context = ReportGenerationContexelreRio.CreateContext (objects, contentType);
			Generate (context);
			return context;
		}

		public abstract void Generate (ReportGenerationContext context);

		public abstract void InitializeContext (ReportGenerationContext context, bool generating);

		/// <summary>
		/// Created on first access and reused for the object's lifetime.
		/// </summary>
		protected FileReference FileReference => _fileReference ?? (_fileReference = new FileReference (Reference.Connection));
	}
}
