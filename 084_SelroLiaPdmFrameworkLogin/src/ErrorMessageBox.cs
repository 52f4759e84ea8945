using System;
using System.Windows;

namespace SelroLia.PdmFramework.Login
{
	/// <summary>
	/// Shows an error over a window of the library: the given text (or the exception's message)
	/// with the exception's details below it.
	/// </summary>
	internal static class ErrorMessageBox
	{
		public static void Show( Window owner, Exception exception, string error = null, string caption = null )
		{
			var text = string.IsNullOrEmpty( error ) ? exception?.Message : error;
			if ( exception != null && !string.IsNullOrEmpty( error ) && error != exception.Message )
			{
				text += Environment.NewLine + Environment.NewLine + exception.Message;
			}

			MessageBox.Show( owner, text ?? string.Empty, caption ?? owner?.Title ?? string.Empty, MessageBoxButton.OK, MessageBoxImage.Error );
		}
	}
}
