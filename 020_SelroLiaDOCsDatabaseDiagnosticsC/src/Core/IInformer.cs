/*
 * Declares the output channel handed to diagnostics sessions. It offers plain and coloured writes,
 * a running note tied to an object name, and printouts of about, argument and settings
 * information.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core
{
	public interface IInformer
	{
		string ObjectNameForRunningNote { get; set; }
		DateTime LastWorkingOutputTimeStamp { get; set; }
		bool SilentMode { get; set; }
		Color DefaultColor { get; set; }
		/// <summary>
		/// Every member returns an informer, so calls can be chained.
		/// </summary>
		IInformer SetInformer(object informer);
		IInformer WriteLine();
		IInformer WriteLine(string message, Color color);
		IInformer WriteLine(string message);
		IInformer Write(string message, Color color);
		IInformer Write(string message);
		IInformer WriteAboutInfo();
		IInformer WriteArgumentsInfo(bool closeApp);
		IInformer WriteParsedArgumentsInfo(List<string> switches, string configurationFilePath);
		IInformer WriteRunningNote();
		IInformer EraseRunningNote();
		IInformer ClearObjectNameForRunningNote();
		IInformer WriteSettingsInfo(DatabaseDiagnosticsSessionSettings settings);
	}
}
