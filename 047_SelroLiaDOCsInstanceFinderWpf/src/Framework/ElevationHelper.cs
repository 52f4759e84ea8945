/*
 * Makes sure the process runs with administrator rights. TryElevate returns true only when the
 * user already is an administrator; otherwise it asks first (unless askUser is false) and calls
 * RestartWithElevation, then returns false whether or not a restart happened.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Model.InstanceFinder.Resources;

namespace SelroLia.DOCs.InstanceFinder.Wpf.Framework
{
	public static class ElevationHelper
	{
		public static bool TryElevate(bool askUser = true)
		{
			if (WindowsHelper.IsUserAdministrator())
			{
				return true;
			}
			if (askUser)
			{
				switch (MessageBox.Show(Texts.ElevationQuestionText, Texts.ElevationQuestionCaption, MessageBoxButton.YesNo, MessageBoxImage.Question))
				{
				case MessageBoxResult.Yes:
				{
					RestartWithElevation();
					break;
				}
				default:
					throw new ArgumentOutOfRangeException();
				case MessageBoxResult.No:
					break;
				}
			}
			else
			{
				RestartWithElevation();
			}
			return false;
		}

		public static void RestartWithElevation()
		{
			ProcessStartInfo startInfo = new ProcessStartInfo(Assembly.GetEntryAssembly().Location)
			{
				Verb = "runas"
			};
			Process process = new Process
			{
				StartInfo = startInfo
			};
			try
			{
				process.Start();
			}
			catch (Win32Exception)
			{
				// If Start throws Win32Exception, for example because the elevation prompt was
				// declined, this application stays running; it shuts down only after the elevated
				// copy has started.
				return;
			}
			Application.Current.Shutdown();
		}
	}
}
