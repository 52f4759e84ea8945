/*
 * Adds Visual Basic import references to the VisualBasicSettings attached to an activity, creating
 * settings when the activity has none. Each import pairs a namespace with an assembly taken from
 * NamespaceInfo. An import that already matches an existing entry under the import reference's
 * equality is not added twice.
 */
using System;
using System.Activities;
using System.Collections.Generic;

using SelroLia.DOCs.Model.Macros.Flowchart.Classes;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Managers
{
	using Microsoft.VisualBasic.Activities;

	public static class ActivitySettingsManager
	{
		/// <summary>
		/// Returns false without touching the activity when the same import is already present, and
		/// returns true after adding it and storing the settings.
		/// </summary>
		public static bool AddNamespace(Activity activity, NamespaceInfo namespaceInfo)
		{
			if (activity == null)
			{
				throw new ArgumentNullException(nameof(activity));
			}

			if (namespaceInfo == null)
			{
				throw new ArgumentNullException(nameof(namespaceInfo));
			}

			var import = new VisualBasicImportReference
			{
				Import = namespaceInfo.Namespace,
				Assembly = namespaceInfo.Assembly
			};

			var settings = VisualBasic.GetSettings(activity);

			if (settings == null)
			{
				settings = new VisualBasicSettings();
			}
			else if (settings.ImportReferences.Contains(import))
			{
				return false;
			}

			settings.ImportReferences.Add(import);
			VisualBasic.SetSettings(activity, settings);
			return true;
		}

		public static void AddNamespaces(Activity activity, IEnumerable<NamespaceInfo> namespaces)
		{
			if (activity == null)
			{
				throw new ArgumentNullException(nameof(activity));
			}

			if (namespaces == null)
			{
				throw new ArgumentNullException(nameof(namespaces));
			}

			var settings = VisualBasic.GetSettings(activity);

			if (settings == null)
			{
				settings = new VisualBasicSettings();
			}

			// Each import is checked against the list as it grows, so repeats within the input are
			// added once.
			foreach (var namespaceInfo in namespaces)
			{
				var import = new VisualBasicImportReference
				{
					Import = namespaceInfo.Namespace,
					Assembly = namespaceInfo.Assembly
				};

				if (!settings.ImportReferences.Contains(import))
				{
					settings.ImportReferences.Add(import);
				}
			}

			// Runs even when nothing was added, which attaches empty settings to an activity that
			// had none.
			VisualBasic.SetSettings(activity, settings);
		}
	}
}
