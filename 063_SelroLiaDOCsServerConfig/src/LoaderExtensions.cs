/*
 * Extension methods that read and write TasksConfig and ServerConfiguration through IConfiguration
 * nodes. ServerConfiguration.Load first resets the object with Clear and then reads each value,
 * using the freshly cleared property as the fallback. The nested Tasks, ServiceAuthorization,
 * AutoUpdate and FullTextSearchConnectionSettings nodes are read only when they exist but are
 * always created on save. Passwords pass through as Base64 of the already-encrypted bytes, so
 * these methods never decrypt anything.
 */
using System;
using System.Linq;

using Microsoft.Win32;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Configuration;
using SelroLia.DOCs.Common.Encryption;
using SelroLia.DOCs.Common.Enums;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;

using System.Globalization;

namespace SelroLia.DOCs.ServerConfig
{
	public static class LoaderExtensions
	{
		#region Выполняемые задания

		/// <summary>
		/// A null node leaves the config untouched; any value that is missing or fails to parse
		/// keeps its current setting.
		/// </summary>
		public static void Load(this TasksConfig config, IConfiguration tasksKey)
		{
			if (tasksKey == null)
				return;

			TaskType taskType;
			// Tasks is stored as the flags enum's text, such as "Backup, Shrink", and
			// Enum.TryParse accepts that comma-separated form.
			if (Enum.TryParse(tasksKey.GetValue("Tasks", config.Tasks.ToString()).ToString(), out taskType))
				config.Tasks = taskType;

			DateTime timeOfDay;
			// NoCurrentDateDefault gives a time-only string such as "23:00:00" the date
			// 0001-01-01, matching the dateless form that TimeOfDay keeps; the result is written
			// straight to the field.
			if (
				DateTime.TryParse(
					tasksKey.GetValue("TimeOfDay", config._timeOfDay.ToString("T")).ToString(),
					CultureInfo.InvariantCulture,
					DateTimeStyles.NoCurrentDateDefault,
					out timeOfDay))
				config._timeOfDay = timeOfDay;

			config.BackupPath = tasksKey.GetValue("BackupPath", string.Empty).ToString();

			config.BackupFormat = tasksKey.GetValue("BackupFormat", string.Empty).ToString();
			config.BackupCompression = tasksKey.GetValue("BackupCompression", false);
			config.BackupCompressionOption = tasksKey.GetValue("BackupCompressionOption", string.Empty).ToString();

			// The stored day list replaces the whole Days array only when it is present. Every
			// entry is cleared first, so days missing from the list end up false.
			string[] days = tasksKey.GetValue("Days", (string[])null);
			if (days != null)
			{
				for (int i = 0; i < config.Days.Length; i++)
					config.Days[i] = false;

				foreach (string day in days)
				{
					DayOfWeek dayValue;
					// Each name is mapped through DayOfWeek, where Sunday is 0. For example,
					// "Monday" sets Days[1].
					if (Enum.TryParse(day, out dayValue))
						config.Days[(int)dayValue] = true;
				}
			}
		}

		public static void Save(this TasksConfig config, IConfiguration tasksKey)
		{
			tasksKey.SetValue("Tasks", config.Tasks.ToString());
			// The time is written in the invariant "T" pattern, for example "23:00:00", which the
			// invariant-culture parse in Load reads back.
			tasksKey.SetValue("TimeOfDay", config._timeOfDay.ToString("T", CultureInfo.InvariantCulture));

			tasksKey.SetValue("BackupPath", config.BackupPath ?? string.Empty);
			tasksKey.SetValue("BackupFormat", config.BackupFormat ?? string.Empty);

			tasksKey.SetValue("BackupCompression", config.BackupCompression);
			tasksKey.SetValue("BackupCompressionOption", config.BackupCompressionOption ?? string.Empty);

			// Saves the names of the checked days, in enum order; for the default weekdays this is
			// "Monday" through "Friday".
			var  days = AdvancedEnumsExtensions.EnumHelper<DayOfWeek>.AllValues.Where(day => config.Days[(int)day]).Select(day => day.ToString());
			tasksKey.SetValue("Days", days.ToArray());
		}
		#endregion //Выполняемые задания

		#region Настройки службы
		public static void Load(this ServerConfiguration config, IConfiguration settingsKey)
		{
			// Resets to defaults first, so values that are absent from the store end up at the
			// Clear defaults instead of keeping what was loaded earlier.
			config.Clear();

			if (settingsKey == null)
				return;

			config.Platform = settingsKey.GetValue("Platform", config.Platform);
			config.StartMode = settingsKey.GetValue("StartMode", config.StartMode);
			config.Port = settingsKey.GetValue("Port", config.Port);
			config.HttpEnabled = settingsKey.GetValue("HttpEnabled", false);
			config.HttpPort = settingsKey.GetValue("HttpPort", config.HttpPort);
			config.NetworkDiscovery = settingsKey.GetValue("NetworkDiscovery", true);

			config.Server = settingsKey.GetValue("Server", config.Server);
			config.Database = settingsKey.GetValue("Database", config.Database);
			config.DatabasePort = settingsKey.GetValue("DatabasePort", config.DatabasePort);
			config.QueryTimeout = settingsKey.GetValue("QueryTimeout", config.QueryTimeout);

			config.UseWindowsIdentity = settingsKey.GetValue("UseWindowsIdentity", config.UseWindowsIdentity);

			config.Login = settingsKey.GetValue("Login", config.Login);

			config.TokenSeed = settingsKey.GetValue("TokenSeed", config.TokenSeed);

			config.SaveMailFileAttachmentsOnDisk = settingsKey.GetValue("SaveMailAttachmentsOnDisk", false);
			// The folder is read only when saving attachments to disk is on; otherwise the
			// property keeps its current value, which Clear does not reset.
			if (config.SaveMailFileAttachmentsOnDisk)
				config.MailFileAttachmentsFolder = settingsKey.GetValue("MailAttachmentsFolder", config.MailFileAttachmentsFolder);

			config.ClearOldMailAttachments = settingsKey.GetValue("ClearOldMailAttachments", false);
			// The date is read as a string and converted by ValuesHelper, falling back to the
			// current value; it is loaded only when clearing old attachments is on.
			if (config.ClearOldMailAttachments)
				config.OldMailAttachmentsDate = ValuesHelper.GetDateTimeValue(settingsKey.GetValue<string>("OldMailAttachmentsDate", null), config.OldMailAttachmentsDate);

			IConfiguration tasksKey = settingsKey.GetNode("Tasks");
			if (tasksKey != null)
				config.Tasks.Load(tasksKey);

			IConfiguration authorizationKey = settingsKey.GetNode("ServiceAuthorization");
			if (authorizationKey != null)
				config.AuthorizationSettings.Load(authorizationKey);

			IConfiguration autoUpdateKey = settingsKey.GetNode("AutoUpdate");
			if (autoUpdateKey != null)
				config.AutoUpdate.Load(autoUpdateKey);

			// The stored Base64 becomes the encrypted bytes again, so the Password and
			// AdminPassword getters can decrypt them later.
			config._password = RestorePassword(settingsKey.GetValue("Password", string.Empty));
			config._adminPassword = RestorePassword(settingsKey.GetValue("AdminPassword", string.Empty));

			config.FullTextSearchingEnabled = settingsKey.GetValue("FullTextSearchingEnabled", config.FullTextSearchingEnabled);

			IConfiguration fullTextSearchConnectionSettingsKey = settingsKey.GetNode("FullTextSearchConnectionSettings");
			if (fullTextSearchConnectionSettingsKey != null)
				config.FullTextSearchConnectionSettings.Load(fullTextSearchConnectionSettingsKey);

			config.SPN = settingsKey.GetValue("SPN", config.SPN);

			config.LdapUrl = settingsKey.GetValue("LdapUrl", config.LdapUrl);
		}

		private static byte[] RestorePassword(string password)
		{
			// An empty or null string means no password.
			if (password == null || password.Length == 0)
				return null;

			try
			{
				return Convert.FromBase64String(password);
			}
			catch (FormatException)
			{
				// Text that is not valid Base64 yields no password instead of an exception.
				return null;
			}
		}

		public static void Save(this ServerConfiguration config, IConfiguration settingsKey)
		{
			// ServiceName is computed from the product settings and instance name; Load does not
			// read it back.
			settingsKey.SetValue("ServiceName", ServerConfiguration.ServiceName);

			settingsKey.SetValue("Platform", config.Platform);
			settingsKey.SetValue("StartMode", config.StartMode);
			settingsKey.SetValue("Port", config.Port);
			settingsKey.SetValue("HttpEnabled", config.HttpEnabled);
			settingsKey.SetValue("HttpPort", config.HttpPort);
			settingsKey.SetValue("NetworkDiscovery", config.NetworkDiscovery);

			settingsKey.SetValue("Server", config.Server);
			settingsKey.SetValue("Database", config.Database);
			settingsKey.SetValue("DatabasePort", config.DatabasePort);
			settingsKey.SetValue("QueryTimeout", config.QueryTimeout);

			settingsKey.SetValue("UseWindowsIdentity", config.UseWindowsIdentity);

			settingsKey.SetValue("Login", config.Login ?? string.Empty);

			settingsKey.SetValue("Password", config._password == null ? string.Empty : Convert.ToBase64String(config._password));

			// The admin password is written only when SetAdminPassword is on; otherwise an empty
			// string is stored, which the next Load turns into no admin password.
			settingsKey.SetValue("AdminPassword", config.SetAdminPassword && config._adminPassword != null ? Convert.ToBase64String(config._adminPassword) : string.Empty);

			settingsKey.SetValue("SaveMailAttachmentsOnDisk", config.SaveMailFileAttachmentsOnDisk);
			settingsKey.SetValue("MailAttachmentsFolder", config.MailFileAttachmentsFolder ?? string.Empty);
			settingsKey.SetValue("ClearOldMailAttachments", config.ClearOldMailAttachments);
			settingsKey.SetValue("OldMailAttachmentsDate", config.OldMailAttachmentsDate);

			settingsKey.SetValue("TokenSeed", config.TokenSeed);

			// GetOrCreateNode makes sure each nested node exists before the nested Save writes
			// into it.
			IConfiguration tasksKey = settingsKey.GetOrCreateNode("Tasks");
			config.Tasks.Save(tasksKey);

			IConfiguration authorizationKey = settingsKey.GetOrCreateNode("ServiceAuthorization");
			config.AuthorizationSettings.Save(authorizationKey);

			IConfiguration autoUpdateKey = settingsKey.GetOrCreateNode("AutoUpdate");
			config.AutoUpdate.Save(autoUpdateKey);

			settingsKey.SetValue("FullTextSearchingEnabled", config.FullTextSearchingEnabled);

			IConfiguration fullTextSearchConnectionSettingsKey = settingsKey.GetOrCreateNode("FullTextSearchConnectionSettings");

			config.FullTextSearchConnectionSettings.Save(fullTextSearchConnectionSettingsKey);

			settingsKey.SetValue("SPN", config.SPN);

			settingsKey.SetValue("LdapUrl", config.LdapUrl);
		}
		#endregion //Настройки службы
	}
}
