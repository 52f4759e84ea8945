using System;
using System.Security.Cryptography;
using System.Text;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.FluentAPI;
using SelroLia.DOCs.Database.Select;

using History = SelroLia.DOCs.DatabaseObjects.Fields.UsersPasswordHistory;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	/// <summary>
	/// History of the passwords set for users (table UsersPasswordHistory). Only a hash of each
	/// password is kept, separately for passwords and master passwords. A new password is refused
	/// when the user has already had it.
	/// </summary>
	public sealed class UsersPasswordHistoryGateway : Gateway
	{
		private const string PasswordUsedBeforeMessage = "The password has already been used.";

		public UsersPasswordHistoryGateway(Gateway parentGateway)
			: base(parentGateway)
		{
		}

		/// <summary>
		/// Result of <see cref="CheckRequirements"/>: whether the password may be set and, if not,
		/// why.
		/// </summary>
		public sealed class CheckResult
		{
			public bool PasswordMeetsSecurityRequirements { get; set; }

			public string ResonMessage { get; set; }
		}

		public CheckResult CheckRequirements(int userId, string password, bool masterPassword = false)
		{
			bool usedBefore = SelectQueryBuilder.Create(SystemTables.UsersPasswordHistory, Database)
				.WithTerm(History.UserId, "=", userId)
				.WithTerm(History.PasswordHash, "=", ComputeHash(password))
				.WithTerm(History.MasterPassword, "=", masterPassword)
				.SetSelectMode(SelectMode.CheckExistence)
				.ExecuteScalar<bool>(false);

			return usedBefore
				? new CheckResult { PasswordMeetsSecurityRequirements = false, ResonMessage = PasswordUsedBeforeMessage }
				: new CheckResult { PasswordMeetsSecurityRequirements = true };
		}

		public void AddUserPasswordEvent(int userId, string password, bool masterPassword = false)
		{
			InsertQueryBuilder.Create(SystemTables.UsersPasswordHistory, Database)
				.WithSetFieldValue(History.UserId, userId)
				.WithSetFieldValue(History.PasswordHash, ComputeHash(password))
				.WithSetFieldValue(History.EventTime, DateTimeOffset.Now)
				.WithSetFieldValue(History.MasterPassword, masterPassword)
				.ExecuteNonQuery();
		}

		/// <summary>
		/// Records as the user's password the master password stored in the user's row, after the
		/// password was set from it.
		/// </summary>
		public void AddUserPasswordEvernFromMasterPassword(int userId, ParameterGroup usersGroup, ParameterInfo masterPasswordParameterInfo)
		{
			object masterPassword = SelectQueryBuilder.Create(usersGroup, Database)
				.AddField(masterPasswordParameterInfo)
				.WithTerm(SystemFields.Id, OperationType.Equal, userId)
				.ExecuteScalar();

			AddUserPasswordEvent(userId, masterPassword as string ?? string.Empty);
		}

		private static string ComputeHash(string password)
		{
			using (var sha256 = SHA256.Create())
			{
				byte[] hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(password ?? string.Empty));
				return BitConverter.ToString(hash).Replace("-", string.Empty);
			}
		}
	}
}
