using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using SelroLia.DOCs.Model.Licensing;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Macros;
using SelroLia.DOCs.Model.References.UserDialogs;
using SelroLia.DOCs.Model.Structure;
using SelroLia.Reporting;

namespace SelroLia.DOCs.Model.References.Reporting
{
	using Messages = SelroLia.DOCs.Resources.Strings.Messages;

	/// <summary>
	/// A report: a template file that the linked generator fills for the chosen objects. The file
	/// is written to the report's folder (or the temporary folder), named by the report's file name
	/// formula, and kept in DOCs when the report has a default folder, attached to the object by
	/// the auto-attach link.
	/// </summary>
	public class Report : OutputDocument
	{
		/// <summary>
		/// Parameter and link keys of a report, besides those of <see cref="OutputDocument.Fields"/>.
		/// </summary>
		public new static class Fields
		{
			/// <summary>
			/// The class of the user dialog asked before generation.
			/// </summary>
			public static readonly Guid UserDialogType = new("e3a5ede0-05cf-46d1-aa6e-1fff14e06d6b");

			/// <summary>
			/// The report file name; parts in braces are formulas.
			/// </summary>
			public static readonly Guid ReportFileName = new("240bd002-10f3-4987-b14e-82cf255bf574");

			/// <summary>
			/// Link to the folder generated files are kept in.
			/// </summary>
			public static readonly Guid DefaultFolder = new("1eb67d88-4ad7-4059-9a62-29cd882952bf");

			/// <summary>
			/// The link group of the reported object the generated file is attached by.
			/// </summary>
			public static readonly Guid AutoAttachLink = new("0906cdd5-b4e2-4f0a-b880-951ca6b3fbbe");

			/// <summary>
			/// The generator's settings of the template.
			/// </summary>
			public static readonly Guid TemplateProperties = new("7c94eb70-c50b-4951-8d80-92bb3c106645");

			public static readonly Guid ReportGenerationCode = new("0b2fb19c-c2fa-4e9b-907f-48ce097becf7");

			public static readonly Guid ReportGenerationCodeReferences = new("75eda56c-6b05-4f85-a1a3-184354506280");

			public static readonly Guid DebugMode = new("d864f143-020b-4cf0-8720-d9d8f69662d3");

			/// <summary>
			/// The macro run after the report's objects are loaded, and its entry point.
			/// </summary>
			public static readonly Guid MacroExtraLoadingName = new("b17df0a9-c93a-497f-9603-4d1fb1af842f");

			public static readonly Guid MacroExtraLoadingEntryPoint = new("a59d123f-11e0-43e8-856d-3a8270a27aff");
		}

		internal Report(ReportReference reference)
			: base(reference)
		{
		}

		#region Properties

		public StringParameter ReportFileName => (StringParameter)this[Fields.ReportFileName];

		public FolderObject DefaultFolder => Links.ToOne[Fields.DefaultFolder].LinkedObject as FolderObject;

		public GuidParameter AutoAttachLink => (GuidParameter)this[Fields.AutoAttachLink];

		public ByteArrayParameter TemplateProperties => (ByteArrayParameter)this[Fields.TemplateProperties];

		public StringParameter ReportGenerationCode => (StringParameter)this[Fields.ReportGenerationCode];

		public StringParameter ReportGenerationCodeReferences => (StringParameter)this[Fields.ReportGenerationCodeReferences];

		public BooleanParameter DebugMode => (BooleanParameter)this[Fields.DebugMode];

		public StringParameter MacroExtraLoadingName => (StringParameter)this[Fields.MacroExtraLoadingName];

		public StringParameter MacroExtraLoadingEntryPoint => (StringParameter)this[Fields.MacroExtraLoadingEntryPoint];

		/// <summary>
		/// The current user's dialog of the report's dialog class, or null when the report asks
		/// none.
		/// </summary>
		public UserDialogObject UserDialog
		{
			get
			{
				var dialogType = this[Fields.UserDialogType].GetGuid();
				if (dialogType == Guid.Empty)
					return null;

				var connection = Reference.Connection;
				return connection.References.UserDialogs.Find(connection.ClientView.GetUser(), dialogType.ToString());
			}
		}

		public override bool HasTemplateProperties => Generator?.SupportsTemplateProperties.Value ?? false;

		public override bool AllowCustomizeDesign => Generator?.CustomizableDesign.Value ?? false;

		#endregion

		#region Licence

		/// <summary>
		/// Technology documents need the technology reports licence, other reports the reports
		/// licence.
		/// </summary>
		public override bool ValidateLicense(bool throwOnError)
		{
			var function = Class != null && Class.IsInherit(ReportTypes.Keys.TechnologyDocument)
				? LicenseFunction.GenerateTechReports
				: LicenseFunction.CreateReports;

			if (Reference.Connection.HasLicense(function))
				return true;

			if (throwOnError)
				throw new InvalidOperationException(Messages.NoLicenseToCreateReports);

			return false;
		}

		#endregion

		#region Generation

		public override void Generate(ReportGenerationContext context)
		{
			Generate(context, null, null);
		}

		/// <summary>
		/// Generates the report; the file kept in DOCs is attached to <paramref name="attachTo"/> by
		/// <paramref name="linkGroup"/> (by default to the first reported object by the report's
		/// auto-attach link).
		/// </summary>
		public void Generate(ReportGenerationContext context, ReferenceObject attachTo, ParameterGroup linkGroup)
		{
			if (context == null)
				throw new ArgumentNullException(nameof(context));

			ValidateLicense(true);

			InitializeContext(context, true);

			var generator = CreateGenerator(true);

			if (string.IsNullOrEmpty(context.ReportFilePath))
				context.ReportFilePath = GetReportFilePath(context, generator);
			else if (!context.UpdateOutputDocument && File.Exists(context.ReportFilePath))
				CheckFileNotLocked(context.ReportFilePath);

			generator.Generate(context);

			// The second pass of a set of reports only updates the file kept in the first.
			if (!context.UpdateOutputDocument)
				KeepReportFile(context, attachTo, linkGroup);
		}

		/// <summary>
		/// Fills the context with the report's settings; values the caller set stay. When
		/// generating, the template file is fetched and named in the context.
		/// </summary>
		public override void InitializeContext(ReportGenerationContext context, bool generating)
		{
			if (context == null)
				throw new ArgumentNullException(nameof(context));

			context.ReportId = Id;

			if (context.ContentType == ReportContentType.Unknown)
				context.ContentType = ContentType;

			context.OverwriteReportFile ??= OverwriteReportFile;
			context.OpenFile ??= OpenFile;

			if (context.UserDialogTypeGuid == Guid.Empty)
				context.UserDialogTypeGuid = this[Fields.UserDialogType].GetGuid();

			context.TemplateProperties ??= TemplateProperties.Value;

			if (string.IsNullOrEmpty(context.ReportGenerationCode))
			{
				context.ReportGenerationCode = ReportGenerationCode.Value;
				context.ReportGenerationCodeReferences = ReportGenerationCodeReferences.Value;
			}

			context.DebugMode |= DebugMode.Value;

			if (string.IsNullOrEmpty(context.MacroExtraLoading.name))
				context.MacroExtraLoading = (MacroExtraLoadingName.Value, MacroExtraLoadingEntryPoint.Value);

			var folder = context.DefaultFolderObject ?? DefaultFolder;
			if (folder != null && string.IsNullOrEmpty(context.DefaultFolder))
				context.DefaultFolder = folder.LocalPath;

			if (!generating)
				return;

			if (context.ContentFilter == null && !string.IsNullOrEmpty(FilterXml.Value))
				context.ContentFilter = GetFilter();

			if (string.IsNullOrEmpty(context.TemplateFilePath))
			{
				var template = TemplateFile ?? throw new InvalidOperationException(Messages.ReportTemplateFileIsNullError);

				template.GetHeadRevision();
				context.TemplateFilePath = template.LocalPath;
			}
		}

		/// <summary>
		/// The generator of the report, loaded into this process or, for a stand-alone generator
		/// when generating, run in the viewer process.
		/// </summary>
		internal IReportGenerator CreateGenerator(bool forGeneration)
		{
			var generatorObject = Generator ?? throw new InvalidOperationException(string.Format(Messages.ReportGeneratorIsNullError, this));

			IReportGenerator generator;
			try
			{
				generator = generatorObject.CreateGenerator(forGeneration);
			}
			catch (Exception e)
			{
				throw new InvalidOperationException(string.Format(Messages.ReportGeneratorCreationError, generatorObject, e.Message), e);
			}

			return generator ?? throw new InvalidOperationException(string.Format(Messages.ReportGeneratorCreatingError, generatorObject.GeneratorClassName.Value));
		}

		/// <summary>
		/// The folder is the caller's, else the report's default folder, else the temporary one;
		/// the name is the caller's, else the report's file name, else the report's name, with its
		/// formulas worked out and the generator's extension (else the template's). An existing
		/// file that may not be overwritten gets a new name "name (n).ext".
		/// </summary>
		private string GetReportFilePath(ReportGenerationContext context, IReportGenerator generator)
		{
			var folderPath = context.ReportFolderPath;
			if (string.IsNullOrEmpty(folderPath))
				folderPath = (context.DefaultFolderObject ?? DefaultFolder)?.LocalPath;
			if (string.IsNullOrEmpty(folderPath))
				folderPath = Path.GetTempPath();

			var fileName = !string.IsNullOrWhiteSpace(context.ReportFileName) ? context.ReportFileName
				: !string.IsNullOrWhiteSpace(ReportFileName.Value) ? ReportFileName.Value
				: Name.Value;

			fileName = ReportFileNameGenerator.GetNameTransformedByMacro(context, fileName);
			fileName = Path.GetInvalidFileNameChars().Aggregate(fileName, (name, c) => name.Replace(c, '_'));

			var extension = generator.DefaultReportFileExtension;
			if (string.IsNullOrEmpty(extension))
				extension = Path.GetExtension(context.TemplateFilePath);
			if (!string.IsNullOrEmpty(extension))
			{
				extension = "." + extension.TrimStart('.');
				if (!fileName.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
					fileName += extension;
			}

			Directory.CreateDirectory(folderPath);

			var path = Path.Combine(folderPath, fileName);
			if (!File.Exists(path))
				return path;

			if (context.OverwriteReportFile == true || ServerConnection.Callback?.CanOverwriteFile(path) == true)
			{
				CheckFileNotLocked(path);
				return path;
			}

			var baseName = Path.GetFileNameWithoutExtension(fileName);
			for (var number = 1; ; number++)
			{
				path = Path.Combine(folderPath, $"{baseName} ({number}){extension}");
				if (!File.Exists(path))
					return path;
			}
		}

		private static void CheckFileNotLocked(string path)
		{
			try
			{
				using (File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
				{
				}
			}
			catch (IOException e)
			{
				throw new InvalidOperationException(string.Format(Messages.ReportFileIsLockedError, path), e);
			}
		}

		/// <summary>
		/// Keeps the generated file in the report's (or the caller's) folder in DOCs and attaches it
		/// to the object. A preview is kept only when it is being saved.
		/// </summary>
		private void KeepReportFile(ReportGenerationContext context, ReferenceObject attachTo, ParameterGroup linkGroup)
		{
			if (context.IsPreview && !context.IsPreviewSaving)
				return;

			var folder = context.DefaultFolderObject ?? DefaultFolder;
			if (folder == null)
				return;

			if (!Reference.Connection.HasLicense(LicenseFunction.EditFiles))
				throw new InvalidOperationException(Messages.NoLicenseForAfterCreateReportActions);

			if (!File.Exists(context.ReportFilePath))
				throw new FileNotFoundException(string.Format(Messages.ReportFileNotFound, context.ReportFilePath), context.ReportFilePath);

			var fileObject = FileReference.FindByPath(context.ReportFilePath) as FileReferenceObject
				?? folder.Reference.AddFile(context.ReportFilePath, folder) as FileReferenceObject;

			context.ReportFileObject = fileObject;

			attachTo ??= context.Objects.FirstOrDefault()?.ReferenceObject;
			if (fileObject == null || attachTo == null)
				return;

			if (linkGroup == null)
			{
				var linkGuid = AutoAttachLink.Value;
				if (linkGuid == Guid.Empty)
					return;

				var group = attachTo.Reference.ParameterGroup;
				linkGroup = group.OneToOneLinks.Find(linkGuid) ?? group.OneToManyLinks.Find(linkGuid);
				if (linkGroup == null)
					return;
			}

			void Attach(ReferenceObject referenceObject)
			{
				if (linkGroup.IsLinkToOne)
					referenceObject.SetLinkedObject(linkGroup, fileObject);
				else if (referenceObject.Links.ToMany[linkGroup.Guid].Objects.All(o => o != fileObject))
					referenceObject.AddLinkedObject(linkGroup.Guid, fileObject);
			}

			if (attachTo.Changing)
				Attach(attachTo);
			else
				attachTo.Modify(Attach);
		}

		#endregion

		#region Template

		/// <summary>
		/// Lets the generator edit the template properties; changed properties are saved.
		/// </summary>
		public override void EditTemplateProperties(IWin32Window owner)
		{
			var generator = CreateGenerator(false);
			var context = CreateDesignContext();

			var data = TemplateProperties.Value;
			if (!generator.EditTemplateProperties(ref data, context, owner))
				return;

			this.Modify(report => report.TemplateProperties.Value = data);
		}

		/// <summary>
		/// Opens the template's design in a customizable generator; changed properties are saved.
		/// </summary>
		public override void CustomizeDesign(nint owner)
		{
			if (CreateGenerator(false) is not ICustomizableReportGenerator generator)
				throw new InvalidOperationException(string.Format(Messages.ReportGeneratorIsNotCustomizableError, Generator));

			var context = CreateDesignContext();
			if (string.IsNullOrEmpty(context.TemplateFilePath))
				throw new InvalidOperationException(Messages.ReportTemplateFileIsNullError);

			var data = TemplateProperties.Value;
			if (!generator.CustomizeDesign(ref data, context, owner))
				return;

			this.Modify(report => report.TemplateProperties.Value = data);
		}

		/// <summary>
		/// A context over the report's data reference with the template fetched, for the design of
		/// the template.
		/// </summary>
		private ReportGenerationContext CreateDesignContext()
		{
			var reference = Reference.Connection.ReferenceCatalog.Find(ContentReferenceGuid)?.CreateReference();
			var context = reference != null ? ReportGenerationContexelreRio.CreateContext(reference) : new ReportGenerationContext((Reference)null);

			InitializeContext(context, false);

			var template = TemplateFile;
			if (template != null)
			{
				template.GetHeadRevision();
				context.TemplateFilePath = template.LocalPath;
			}

			return context;
		}

		#endregion

		#region Extra loading macro

		/// <summary>
		/// Checks that the macro has the entry point the report runs after loading its objects: a
		/// method that takes the objects (a read-only collection) and the load settings.
		/// </summary>
		public static bool ValidateMacroExtraLoading(Macro macro, string entryPoint, bool throwOnError)
		{
			if (macro == null)
			{
				if (throwOnError)
					throw new InvalidOperationException(Messages.MacroIsNotSpecified);
				return false;
			}

			if (string.IsNullOrEmpty(entryPoint))
			{
				if (throwOnError)
					throw new InvalidOperationException(Messages.EntryPointNotSetWarning);
				return false;
			}

			var method = (macro.GetEntryPoints() ?? Enumerable.Empty<Events.IEntryPoint>()).FirstOrDefault(e => e.Name == entryPoint);
			var parameters = method?.GetParameters();

			var valid = parameters != null
				&& parameters.Length == 2
				&& parameters[0].Type.IsAssignableFrom(typeof(ReadOnlyCollection<ReferenceObject>))
				&& parameters[1].Type.IsAssignableFrom(typeof(LoadSettings));

			if (!valid && throwOnError)
				throw new InvalidOperationException(SelroLia.DOCs.Resources.Strings.Texts.NoEntryPoints);

			return valid;
		}

		#endregion
	}
}
