/*
 * Modal dialog that changes the current user's password. OK only lets the window close once the
 * new password matches its repeat and ConnectCallback.ChangePassword accepts the old and new
 * passwords; otherwise a message is shown and the dialog stays open.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using SelroLia.DOCs.Common.Connection;

namespace SelroLia.PdmFramework.Login
{
	/// <summary>
	/// Окно для смены пароля
	/// </summary>
	public partial class ChangePasswordWindow : Window
	{
		public ChangePasswordWindow()
		{
			DXHelper.DisableDXStyling( this );

			InitializeComponent();
		}

		/// <summary>
		/// Must be set by the caller before OK is pressed, because the closing handler calls it to
		/// perform the change.
		/// </summary>
		internal IConnectCallback ConnectCallback
		{
			get; set;
		}

		private void OnBtOkClick( object sender, RoutedEventArgs e )
		{
			DialogResult = true;
		}

		private void OnBtCancelClick( object sender, RoutedEventArgs e )
		{
			DialogResult = false;
		}
		private void OnWindowLoaded( object sender, RoutedEventArgs e )
		{
			_oldPasswordBox.Focus();
		}

		private void OnWindowClosing( object sender, CancelEventArgs e )
		{
			if ( DialogResult is true )
			{
                // Closing is held back by default and allowed below only when the server reports
                // success; Cancel sets DialogResult to false and skips every check.
                e.Cancel = true;

				// Case-sensitive comparison of the new password with its repeat.
				if ( string.Compare( _newPasswordBox.Password, _reNewPasswordBox.Password ) == 0 )
				{
                    try
                    {
                        e.Cancel = !ConnectCallback.ChangePassword( _oldPasswordBox.Password, _newPasswordBox.Password );
                    }
                    catch ( Exception ex )
                    {
                        ErrorMessageBox.Show( this, ex );
                        e.Cancel = true;
                        return;
                    }

                    // A false result from ChangePassword is reported as a wrong old password.
                    if ( e.Cancel )
                    {
                        MessageBox.Show( this, SelroLia.DOCs.Resources.Strings.Messages.InvalidOldPasswordError );
                    }
				}
				else
				{
					MessageBox.Show( this, SelroLia.DOCs.Resources.Strings.Messages.NotEqualPasswordsError );
				}
			}
		}
	}
}
