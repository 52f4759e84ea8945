/*
 * Maps each ShortcutType value to a display text from the resource strings.
 */
using System;

using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.NavigationPanel
{
	using Messages = SelroLia.DOCs.Resources.Strings.Messages;
	public static class ShortcutTypeExtension
	{
		public static string GetText(this ShortcutType type)
		{
			switch (type)
			{
				case ShortcutType.Reference:
					return Texts.Reference;

				case ShortcutType.ReferenceObject:
					return Texts.ReferenceObject;

				case ShortcutType.WorkingPage:
					return Texts.WorkPageText;

				case ShortcutType.SystemWindow:
					return Texts.SystemWindowText;

				case ShortcutType.Macro:
					return Texts.DisplayNameMacros;

				case ShortcutType.SearchQuery:
					return Texts.SearchQueryText;

				case ShortcutType.ProcessMonitor:
					return Texts.ProcessMonitorText;

				// Any value not listed, such as an integer cast to the enum, throws
				// ArgumentException.
				default:
					throw new ArgumentException(Messages.UnknownShortcutType);
			}
		}
	}
}
