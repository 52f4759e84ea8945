/*
 * Writes a diagnostics session's settings summary and a colored help screen of command-line
 * switches, building on the console output base class. WriteSettingsInfo first resolves and caches
 * a logger from the IoC container, then sends each line through WriteString. WriteString always
 * logs the line and prints the formatted text only when SilentMode is off. WriteArgumentsInfo
 * prints the usage screen when not silent and can then end the process through AppTerminateHelper.
 */
using System;
using System.IO;
using System.Reflection;
using Autofac;
using ConsoleCommons.Helpers;
using Microsoft.Extensions.Logging;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.DatabaseDiagnosticsCommon;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties;
using SelroLia.DOCs.IoC;
using SelroLia.DOCs.Server.Common;
using SelroLia.DOCs.ServerResources.Attributes;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.DatabaseDiagnostics.Helpers
{
	// Properties.Resources of 020, not the namespace SelroLia.DOCs.Resources (058), which the name finds first.
	using Resources = SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties.Resources;

	/// <summary>
	/// Представляет инструментарий для вывода текста в консоль.
	/// </summary>
	[System.Diagnostics.CodeAnalysis.SuppressMessage( "Style", "IDE0060:Remove unused parameter", Justification = "<Ожидание>" )]
	class OutputHelper : global::ConsoleCommons.Helpers.OutputHelper
	{
		/// <inheritdoc />
		public void WriteSettingsInfo( DatabaseDiagnosticsSessionSettings settings )
		{
			// The logger is resolved once and cached in _logger, and WriteString depends on it.
			// This line must therefore run before any WriteString call, and a null result stops
			// output with an InvalidOperationException.
			_logger ??= DOCsIoC.GetRequired<ILogger>() ?? throw new InvalidOperationException( Resources.UndefinedLogger );

			WriteString( Texts.ConfigurationValue, settings.Name );

			// разделение блоков информации отступом в консоли
			WriteString( string.Empty );

			WriteString( Texts.DatabaseDiagnosticsDatabaseForDiagnosticsValue, settings.TargetDatabase.DatabaseName );
			WriteString( Texts.ServerValue, settings.TargetDatabase.Server, settings.TargetDatabase.Port, settings.TargetDatabase.Platform );

			// Exactly one credential line is written: either the Windows-authentication note or
			// the configured user name.
			if( settings.TargetDatabase.UseWindowsIdentity )
			{
				WriteString( Texts.WindowsAuthorizationText );
			}
			else
			{
				WriteString( Texts.UserNameValue, settings.TargetDatabase.User );
			}

			WriteString( Texts.DatabaseNameValue, settings.TargetDatabase.DatabaseName );
			WriteString( Texts.DatabaseFolderValue, settings.TargetDatabase.DatabaseFolder );

			// разделение блоков информации отступом в консоли
			WriteString( string.Empty );

			WriteString( Texts.DatabaseDiagnosticsDiagnosticProceduresText );
			// Each procedure goes on its own line; the "{0}{1}" template joins a four-space indent
			// to the localized description, e.g. "    " plus the description text.
			settings.DiagnosticProceduresSettings.ForEach( x => WriteString( "{0}{1}", "    ", x.Type.GetLocalizedDescription() ) );

			// разделение блоков информации отступом в консоли
			WriteString( string.Empty );

			WriteString( Texts.OptionsText );
			// These option templates take the indent as their first argument and the checkable
			// mark of the flag as their second.
			WriteString( Texts.DatabaseDiagnosticsOutputOnlyErrorsValue, "    ", settings.OutputOnlyErrors.AsCheckable() );
			WriteString( Texts.AllowCtrlCAppBreakingValue, "    ", settings.AllowCtrlCAppBreaking.AsCheckable() );
			WriteString( Texts.AllowVersionMismatchValue, "    ", settings.AllowVersionMismatch.AsCheckable() );

			// разделение блоков информации отступом в консоли
			WriteString( Environment.NewLine );
		}

		/// <summary>
		/// Запись строки в консоль.
		/// </summary>
		/// <param name="value">Строка.</param>
		/// <param name="args">Аргументы.</param>
		void WriteString( string value, params object[] args )
		{
			// Logging happens even in silent mode, so the log keeps the settings when the console
			// shows nothing. The same value and args go to the logger as a message template and to
			// string.Format for the console.
			_logger.LogInformation( value, args );

			if( !SilentMode )
			{
				WriteLn( string.Format( value, args ) );
			}
		}

		/// <inheritdoc />
		public override void WriteArgumentsInfo( bool closeApp )
		{
			if( !SilentMode )
			{
				// Only the file name of the executing assembly is kept, without its folder, and it
				// is shown in brackets as the program name.
				string consoleExecutableFileName = Path.GetFileName( Assembly.GetExecutingAssembly().Location );

				WriteLine();
				WriteLn( ServerResources.Strings.Texts.ConsoleAppArgsText, ConsoleColor.White );
				Write( $"[{consoleExecutableFileName}]", ConsoleColor.Gray );
				Write( ServerResources.Strings.Texts.SettingsFilePathText, ConsoleColor.White );
				// The switch names are upper-cased before they are placed into the usage template,
				// so the help text shows them as NEW, INFO, GO, SILENT and ?.
				WriteLn( string.Format( ServerResources.Strings.Texts.ConsoleAppArgsTexts, "new".ToUpper(), "info".ToUpper(), "go".ToUpper(), "silent".ToUpper(), "?".ToUpper() ), ConsoleColor.Cyan );

				WriteArgumentsInfoOption( "new".ToUpper(), Texts.ConsoleAppNewArgDescription );
				WriteArgumentsInfoOption( "info".ToUpper(), Texts.ConsoleAppInfoArgDescription );
				WriteArgumentsInfoOption( "go".ToUpper(), Texts.DatabaseDiagnosticsConsoleAppGoArgDescription );
				WriteArgumentsInfoOption( "silent".ToUpper(), Texts.ConsoleAppSilentArgDescription );
				WriteArgumentsInfoOption( "?".ToUpper(), Texts.ConsoleAppHelpArgDescription );

				WriteLine();
			}

			// This check sits outside the silent-mode block, so closeApp ends the process with
			// exit code 0 even when nothing was printed.
			if( closeApp )
			{
				// выход
				DI.Container.Resolve<AppTerminateHelper>().Quit( 0, true );
			}
		}

		/// <summary>
		/// Запись информации об аргументах консольного приложения.
		/// </summary>
		/// <param name="optionName">Имя опции консольного приложения.</param>
		/// <param name="description">Описание опции.</param>
		void WriteArgumentsInfoOption( string optionName, string description )
		{
			// PadRight(10) aligns the description column, so "SILENT" becomes "SILENT" plus four
			// spaces after the two-space indent. A name longer than ten characters is not cut and
			// pushes its description right.
			Write( "  " + optionName.PadRight( 10 ), ConsoleColor.Cyan );
			WriteLn( description, ConsoleColor.Gray );
		}

		/// <summary>
		/// Stays null until WriteSettingsInfo first resolves it.
		/// </summary>
		ILogger _logger;
	}
}
