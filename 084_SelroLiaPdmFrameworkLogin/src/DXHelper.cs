using System;
using System.Linq;
using System.Windows;

namespace SelroLia.PdmFramework.Login
{
	/// <summary>
	/// Keeps a window of this library in the plain WPF look when its host applies a DevExpress theme
	/// to all windows (the theme manager's ThemeName set to "None" on the window).
	/// </summary>
	internal static class DXHelper
	{
		public static void DisableDXStyling( DependencyObject element )
		{
			// The library does not reference DevExpress: the theme manager is used only when the
			// host has loaded it.
			var themeManager = AppDomain.CurrentDomain.GetAssemblies()
				.Select( a => a.GetType( "DevExpress.Xpf.Core.ThemeManager", false ) )
				.FirstOrDefault( t => t != null );

			themeManager?.GetMethod( "SetThemeName", new[] { typeof( DependencyObject ), typeof( string ) } )?.Invoke( null, new object[] { element, "None" } );
		}
	}
}
