/*
 * Turns a mail-folder setting XML string into a MailFolderSetting. The base classes load the XML
 * and fill in the common fields, the filter and the calculated columns. This parser then adds the
 * mail-specific values, each read from an attribute of the root element.
 */
using System;

using SelroLia.DOCs.ServerSetup.Actions.Convert.Entities;

namespace SelroLia.DOCs.ServerSetup.Actions.Convert.Parsers
{
	internal class MailFolderSettingParser : ParserBaseWithParameters
	{
		public override SettingBase Parse(string str)
		{
			// CreateInstance makes base.Parse return a MailFolderSetting, and the type test throws
			// ArgumentException if it does not. A missing attribute leaves its property null, and
			// "True"/"False" arrive lowercased.
			if (!(base.Parse(str) is MailFolderSetting setting))
				throw new ArgumentException(nameof(str));

			setting.Account = GetAccount();
			setting.Folder = GetFolder();
			setting.IsTaskFolder = GetIsTaskFolder();
			setting.StartTimeField = GetStartTimeField();
			setting.EndTimeField = GetEndTimeField();
			setting.HeaderField = GetHeaderField();
			setting.CommentField = GetCommentField();
			setting.AllDayField = GetAllDayField();

			return setting;
		}

		private string GetIsTaskFolder() => GetCleanAttributeValue("IsTaskFolder");
		private string GetFolder() => GetCleanAttributeValue("Folder");
		private string GetAccount() => GetCleanAttributeValue("Account");
		protected override SettingBase CreateInstance() => new MailFolderSetting();
		private string GetAllDayField() => GetCleanAttributeValue("AllDayField");
		private string GetCommentField() => GetCleanAttributeValue("CommentField");
		private string GetHeaderField() => GetCleanAttributeValue("HeaderField");
		private string GetEndTimeField() => GetCleanAttributeValue("EndTimeField");
		private string GetStartTimeField() => GetCleanAttributeValue("StartTimeField");
	}
}
