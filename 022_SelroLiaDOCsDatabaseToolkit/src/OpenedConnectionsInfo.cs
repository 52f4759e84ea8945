/*
 * Captures a read-only summary of one group of open database connections and renders it as
 * localized multi-line text. The application name and the client address go through a check that
 * replaces a placeholder marker with the localized undefined text, while the user name is stored
 * as given.
 */
using System;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.DatabaseToolkit
{
	public sealed class OpenedConnectionsInfo
	{
		private const string _undefinedValue = "%%undef##";

		public OpenedConnectionsInfo(string applicationName, string userName, string clientAddress, bool isActive, int connectionsCount)
		{
			this.ApplicationName = GetLocalizedUndefinedValue(applicationName);
			this.UserName = userName;
			this.ClientAddress = GetLocalizedUndefinedValue(clientAddress);
			this.IsActive = isActive;
			this.ConnectionsCount = connectionsCount;
		}

		public string ApplicationName { get; }

		public string UserName { get; }

		public string ClientAddress { get; }

		public bool IsActive { get; }

		public int ConnectionsCount { get; }

		/// <summary>
		/// The first line holds the application name, each later line starts with "* ", and the
		/// final line with the count has no trailing line break.
		/// </summary>
		public override string ToString()
		{
			var result = new System.Text.StringBuilder();
			result.AppendLine(String.Format(Texts.OpenedDatabaseConnectionApplicationName, this.ApplicationName))
				.Append("* ")
				.AppendLine(String.Format(Texts.OpenedDatabaseConnectionUserName, this.UserName))
				.Append("* ")
				.AppendLine(String.Format(Texts.OpenedDatabaseConnectionClientAddress, this.ClientAddress))
				.Append("* ")
				.AppendLine(String.Format(Texts.OpenedDatabaseConnectionState, this.IsActive ? Texts.OpenedDatabaseConnectionStateActive : Texts.OpenedDatabaseConnectionStateIdle))
				.Append("* ")
				.Append(String.Format(Texts.OpenedDatabaseConnectionConnectionsCount, this.ConnectionsCount));
			return result.ToString();
		}

		/// <summary>
		/// Matches the marker ordinally and ignoring case, so the marker in any casing is replaced;
		/// null and every other value are returned unchanged.
		/// </summary>
		private string GetLocalizedUndefinedValue(string potentiallyUndefinedValue)
		{
			if (!string.Equals(potentiallyUndefinedValue, _undefinedValue, StringComparison.OrdinalIgnoreCase))
			{
				return potentiallyUndefinedValue;
			}

			return ServerResources.Strings.Texts.UndefinedValue;
		}
	}
}
