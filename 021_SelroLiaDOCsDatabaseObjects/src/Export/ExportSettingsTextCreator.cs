/*
 * Builds a multi-line text summary of an export gateway's settings: a heading, then one bullet
 * line per setting showing a caption and its value. The private GetString overloads turn the mode
 * enums into localized text, while boolean flags are formatted directly. The StringBuilder comes
 * from CacheStringBuilder, which also produces the final string from it.
 */
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.DatabaseObjects.Export
{
	internal static class ExportSettingsTextCreator
	{
		private const int _captionOffset = -40;

		public static string GetExportSettingsInfo(this ExportGateway exportGateway)
		{
			var sb = CacheStringBuilder.GetBuilder();

			// {0,-40} left-aligns the caption in a 40-character field so the values line up. For
			// example, a 10-character caption gets 30 trailing spaces before "- value".
			sb.AppendLine(Strings.Texts.ExportSettings + ":")
				.AppendLine(string.Format(" * {0,-40}- {1}", Strings.Texts.References, exportGateway.ObjectsMode.GetString()))
				.AppendLine(string.Format(" * {0,-40}- {1}", Strings.Texts.UserDialogs, exportGateway.DialogsMode.GetString()))
				.AppendLine(string.Format(" * {0,-40}- {1}", Strings.Texts.LinkedReferences, exportGateway.LinkedObjectsMode.GetString()))

				.AppendLine(string.Format(" * {0,-40}- {1}", Strings.Texts.ExportPrototypes, exportGateway.IncludePrototypes))
				.AppendLine(string.Format(" * {0,-40}- {1}", Strings.Texts.ExportStructureAndTypes, exportGateway.IncludeStructure))
				.AppendLine(string.Format(" * {0,-40}- {1}", Strings.Texts.ExportSigningParameters, exportGateway.IncludeSigningParameters))
				.AppendLine(string.Format(" * {0,-40}- {1}", Strings.Texts.ExportViewSettings, exportGateway.IncludeViews))
				.AppendLine(string.Format(" * {0,-40}- {1}", Strings.Texts.ExportMacroses, exportGateway.IncludeMacros))
				.AppendLine(string.Format(" * {0,-40}- {1}", Strings.Texts.ExportAcesses, exportGateway.IncludeAccesses))
				.AppendLine(string.Format(" * {0,-40}- {1}", Strings.Texts.ExportObjectStages, exportGateway.IncludeObjectStages))
				.AppendLine(string.Format(" * {0,-40}- {1}", Strings.Texts.ExportRevisionNamingRules, exportGateway.IncludeRevisionNamingRules))
				.AppendLine(string.Format(" * {0,-40}- {1}", Strings.Texts.ExportConfigurators, exportGateway.IncludeConfigurators))
				.AppendLine(string.Format(" * {0,-40}- {1}", Strings.Texts.ExportCoordinates, exportGateway.IncludeCoordinates));

			// The builder must not be used after this call, because CacheStringBuilder makes the
			// string from it.
			return CacheStringBuilder.GetString(sb);
		}

		/// <summary>
		/// Any value other than All, Specified or SpecifiedAndChildren, undefined values included,
		/// is shown as exporting references without objects.
		/// </summary>
		private static string GetString(this ExportObjectsMode exportObjectsMode)
		{
			switch (exportObjectsMode)
			{
				case ExportObjectsMode.All:
					return Strings.Texts.ExportAllReferenceObjects;
				case ExportObjectsMode.Specified:
					return Strings.Texts.ExportSpecifiedObjects;
				case ExportObjectsMode.SpecifiedAndChildren:
					return Strings.Texts.ExportSpecifiedAndNestedObjects;
				default:
					return Strings.Texts.ExportReferencesWithoutObjects;
			}
		}

		/// <summary>
		/// Any value that is not matched, undefined values included, is shown as not exported.
		/// </summary>
		private static string GetString(this ExportDialogsMode exportDialogsMode)
		{
			switch (exportDialogsMode)
			{
				case ExportDialogsMode.ClientDialogs:
					return Strings.Texts.OnlyClientDialogs;
				case ExportDialogsMode.WebDialogs:
					return Strings.Texts.OnlyWebClientDialogs;
				case ExportDialogsMode.All:
					return Strings.Texts.AllDialogs;
				default:
					return Strings.Texts.NotExport;
			}
		}

		/// <summary>
		/// Dependencies is shown as linked reference objects only, All as all reference objects,
		/// and DependenciesWithStructure as all objects plus the reference structure. Anything else
		/// is shown as linked references not being exported.
		/// </summary>
		private static string GetString(this ExportLinkedObjectsMode exportLinkedObjectsMode)
		{
			switch (exportLinkedObjectsMode)
			{
				case ExportLinkedObjectsMode.Dependencies:
					return Strings.Texts.ExportOnlyLinkedReferenceObjects;
				case ExportLinkedObjectsMode.All:
					return Strings.Texts.ExportAllReferenceObjects;
				case ExportLinkedObjectsMode.DependenciesWithStructure:
					return Strings.Texts.ExportAllReferenceObjectsAndReferenceStrucrure;
				default:
					return Strings.Texts.NotExportLinkedReferences;
			}
		}
	}
}
