namespace SelroLia.DOCs.Model.FilePreview.CADService
{
	using System;
	using System.IO;

	using SelroLia.DOCs.Model.FilePreview.Contract;
	using SelroLia.DOCs.Model.FilePreview.Service;

	/// <summary>
	/// Represents provider, that providense methods for using SelroLiaCAD.
	/// </summary>
	public class CadDocumentProvider
	{
		#region private methods

		/// <summary>
		/// Private so that instances come only from Connect, which also binds the CAD service.
		/// </summary>
		private CadDocumentProvider(ServerConnection connection, FilePreviewType filePreviewType)
		{
			Connection = connection ?? throw new ArgumentNullException(nameof(connection));
			FilePreview = filePreviewType ?? throw new ArgumentNullException(nameof(filePreviewType));
		}

		#endregion

		#region public methods

		/// <summary>
		/// Returns a new provider that can work with documents of type SelroLiaCAD using the file extension.
		/// </summary>
		/// <param name="connection">Connection to DOCs.</param>
		/// <param name="extension">File extension, that can be opened using FilePreview.</param>
		/// <param name="integrationRule">Integration rule.</param>
		/// <param name="context">Context.</param>
		/// <returns>Provider.</returns>
		public static CadDocumentProvider Connect(ServerConnection connection, string extension, string integrationRule = null, object context = null)
		{
			if (connection == null)
			{
				throw new ArgumentNullException(nameof(connection));
			}
			if (String.IsNullOrEmpty(extension))
			{
				throw new ArgumentException(nameof(extension));
			}

			// Only the extension selects the preview type here. Both identifiers are passed empty.
			var filePreviewType = connection.FilePreviewers.GetFilePreviewType(Guid.Empty, Guid.Empty, extension);
			return Connect(connection, filePreviewType, integrationRule, context);
		}
		/// <summary>
		/// Returns a new provider that can work with documents of type SelroLiaCAD using the preview type.
		/// </summary>
		/// <param name="connection">Connection to DOCs.</param>
		/// <param name="filePreviewType">CAD Preview type.</param>
		/// <param name="integrationRule">Integration rule.</param>
		/// <param name="context">Context.</param>
		/// <returns>Provider.</returns>
		public static CadDocumentProvider Connect(ServerConnection connection, FilePreviewType filePreviewType, string integrationRule = null, object context = null)
		{
			// This context is the default for OpenDocument and OpenVirtualDocument calls that pass
			// none of their own.
			CadDocumentProvider provider = new CadDocumentProvider(connection, filePreviewType)
			{
				Context = context,
			};

			string integrationPrefix = default;
			if (!string.IsNullOrEmpty(integrationRule))
			{
				// Spaces become underscores only in the callback context, so "My rule" is sent as
				// "My_rule". SetIntegrationRule below still gets the unchanged rule.
				integrationPrefix = integrationRule.Replace(' ', '_');
			}

			ServiceCallbackOwnerInfo owner = new ServiceCallbackOwnerInfo(connection.ConnectionParameters)
			{
				Type = filePreviewType,
				Async = false,
				Context = integrationPrefix,
			};
			// This may yield null. The provider is still returned, and IsActive reports whether a
			// service was obtained.
			provider.Service = connection.ViewerService.GetCADService(owner);

			// Must run after Service is assigned, because SetIntegrationRule does nothing while
			// the provider is inactive.
			provider.SetIntegrationRule(integrationRule);
			return provider;
		}

		/// <summary>
		/// Activation state, if false then the provider is unable to work with SelroLiaCAD documents
		/// </summary>
		public bool IsActive => Service != null;

		/// <summary>
		/// Default context for opening documents. It is set once, in Connect.
		/// </summary>
		public object Context { get; private set; }

		public ServerConnection Connection { get; private set; }
		public FilePreviewType FilePreview { get; private set; }

		internal CADServiceProxy Service { get; private set; }

		/// <summary>
		/// Opens the document.
		/// </summary>
		/// <param name="path">The path to the file that is opened.</param>
		/// <param name="readOnly">Indicates whether the document is opened for reading only.</param>
		/// <param name="context">Context</param>
		/// <returns>Document.</returns>
		public CadDocument OpenDocument(string path, bool readOnly, object context = null)
		{
			if (!IsActive)
			{
				throw new InvalidOperationException("CAD Service not available");
			}
			// Checks run in this order: service available, file exists, then the read-only
			// attribute against edit mode.
			if (File.Exists(path) == false)
			{
				throw new FileNotFoundException(string.Format(Resources.Strings.Messages.SpecifiedFileNotFoundException, path));
			}
			if (readOnly == false && (File.GetAttributes(path) & FileAttributes.ReadOnly) != 0)
			{
				throw new InvalidOperationException(Resources.Strings.Messages.CantOpenReadOnlyFileInEditModeException);
			}
			string extension = Path.GetExtension(path);
			// A path without an extension yields null rather than an exception.
			if (String.IsNullOrEmpty(extension))
			{
				return default;
			}
			var filePreviewType = Connection.FilePreviewers.GetFilePreviewType(Guid.Empty, Guid.Empty, extension);
			// A file of a different preview type yields null, except on a web server, where this
			// check is skipped.
			if (FilePreview.Equals(filePreviewType) == false && !ServerConnection.IsWebServer)
			{
				return default;
			}

			// A per-call context takes precedence over the provider's context.
			var cadDocumentData = Service.Open(path, readOnly, context ?? Context);
			if (cadDocumentData != null)
			{
				return new CadDocument(cadDocumentData)
				{
					Service = Service,
				};
			}

			return default;
		}
		/// <summary>
		/// Opens the document of the reference object.
		/// </summary>
		/// <param name="referenceObject">The reference object whose document is opened.</param>
		/// <param name="readOnly">Indicates whether the document is opened for reading only.</param>
		/// <param name="context">Context</param>
		/// <returns>Document.</returns>
		public CadDocument OpenVirtualDocument(References.ReferenceObject referenceObject, bool readOnly, object context = null)
		{
			if (referenceObject == null)
			{
				throw new ArgumentNullException(nameof(referenceObject));
			}

			References.Files.FileObject.SetOpenDocumentContext(referenceObject, string.Empty);

			var cadDocumentData = Service.OpenVirtual(referenceObject.Guid, readOnly, context ?? Context);
			if (cadDocumentData != null)
			{
				return new CadDocument(cadDocumentData)
				{
					Service = Service,
				};
			}

			return default;
		}

		/// <summary>
		/// Registers the library.
		/// </summary>
		/// <param name="path">The path to the library file.</param>
		/// <returns>Path to the file.</returns>
		public string RegisterLibrary(string path)
		{
			// Unlike OpenDocument, this returns null instead of throwing while inactive.
			if (!IsActive)
			{
				return null;
			}

			return Service.OpenLibrary(path);
		}

		private void SetIntegrationRule(string integrationRule)
		{
			if (string.IsNullOrEmpty(integrationRule))
			{
				return;
			}
			if (!IsActive)
			{
				return;
			}

			Service.SetIntegrationRule(integrationRule);
		}

		/// <summary>
		/// Throws InvalidOperationException when no service was obtained.
		/// </summary>
		public RestResponse CallPluginRestService(string pluginName, RestRequest restRequest)
		{
			if (!IsActive)
			{
				throw new InvalidOperationException("CAD Service not available");
			}
			return Service.CallPluginRestService(pluginName, restRequest);
		}

		#endregion
	}
}
