/*
 * Implements IReportGenerator by sending generation to an external viewer service over the server
 * connection instead of running it locally. Generate serializes the context, calls GenerateReport
 * on a service callback and copies the deserialized result back into the same context.
 * Template-property editing is not supported through this path.
 */
using System;
using System.Windows.Forms;

using SelroLia.DOCs.Model.FilePreview.Service;

namespace SelroLia.DOCs.Model.References.Reporting
{
	using Resources = SelroLia.DOCs.Resources;
	public class ReportGeneratorProxy : SelroLia.Reporting.IReportGenerator
	{
		#region Fields

		ServerConnection _connection;
		String _moduleName;
		String _className;
		TimeSpan _operationTimeout;

		#endregion

		#region Construction

		public ReportGeneratorProxy( ServerConnection connection, String moduleName, String className, TimeSpan operationTimeout )
		{
			_connection = connection;
			_moduleName = moduleName;
			_className = className;
			_operationTimeout = operationTimeout;
		}

		#endregion

		#region IReportGenerator Members

		public void Generate( SelroLia.Reporting.IReportGenerationContext context )
		{
			// When no report path is set yet, the template path is the file that previews are
			// closed for.
			var reportFilePath = String.IsNullOrEmpty( context.ReportFilePath ) ? context.TemplateFilePath : context.ReportFilePath;

			// The previewer for the "grb" extension supplies the preview type sent with the
			// callback request; its error message is reused if no callback is available.
			var filePreviewType = _connection.FilePreviewers.GetFilePreviewer( "grb" ).GetFilePreviewType();

			var serviceCallbackOwnerInfo = new ServiceCallbackOwnerInfo( context.ConnectionParametersData )
				{
					Type = filePreviewType,
				};

			// The timeout is set on the connection's shared viewer service before the callback is
			// obtained, so it also applies to any later use of that service.
			_connection.ViewerService.OperationTimeout = _operationTimeout;

			var callback = _connection.ViewerService.GetCallback( serviceCallbackOwnerInfo );

			if ( callback == null )
				throw new ProgramNotInstalledException( filePreviewType.ErrorMessage );

			var requestData = context.Serialize( context );

			Byte[] resultData;
			try
			{
				// Open previews of the target path are closed before generation starts.
				callback.CloseFilePreviews( reportFilePath );
				resultData = callback.GenerateReport( _moduleName, _className, requestData );
			}
			catch ( Exception error )
			{
				// Any service failure is rethrown as InvalidOperationException, with the localized
				// prefix followed by the original message and the original exception kept as
				// inner.
				throw new InvalidOperationException( Resources.Strings.Messages.ReportGenerationError + error.Message, error );
			}

			// The deserialized result overwrites the caller's context, so output such as the
			// report path is seen through the object that was passed in.
			context.CopyFrom( context.Deserialize( resultData ) );
		}

		/// <summary>
		/// Null means this proxy declares no default extension.
		/// </summary>
		public String DefaultReportFileExtension
		{
			get { return null; }
		}

		public Boolean EditTemplateProperties( ref Byte[] data, SelroLia.Reporting.IReportGenerationContext context, IWin32Window owner )
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
