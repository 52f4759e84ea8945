/*
 * Updates the built-in administrator user. It can bind the account to the current Windows SID and
 * set a new password, and it always sets the activity status to 0. The administrator row is looked
 * up by name with version 1 in the Users group. The update then targets the row with the same
 * ObjectId, Key and version in the user-parameters group.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using static SelroLia.DOCs.DatabaseObjects.SystemObjects;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Действие для настройки пароля администратора
	/// </summary>
	public class SetupAdminAccountAction : SetupAction
	{
		private readonly bool _linkAccount;
		private readonly string _password;

		public SetupAdminAccountAction(bool linkAccount, string password)
		{
			_linkAccount = linkAccount;
			// Only the MD5 hash of the password is kept and written; a null password leaves the
			// stored password untouched.
			_password = password == null ? null : Md5Helper.GetMD5Hash(password);
		}

		/// <inheritdoc />
		public override string ActionComment => ServerResources.Strings.Texts.SettingAdministrator;

		/// <inheritdoc />
		protected override void Run(DatabaseSession session)
		{
			// Both ids stay -1 if no administrator row is read, and the update then filters on
			// those values.
			int operatorsId = -1, operatorKey = -1;
			var parameterGroups = new ParameterGroupsGateway(session.Database, DefaultSession)
				.GetParameterGroupTree(SystemParameterGroups.Users, LoadChildParameterGroupsMode.All);
			// UserParameters, taken from the Users tree, holds the SID and password fields, while
			// the Users group itself is where the administrator is searched for by name.
			var parameterGroup = parameterGroups.Find(UserParameters);
			var userParameterGroup = parameterGroups.Find(SystemParameterGroups.Users);
			var userSidField = parameterGroup.Parameters.Find(UserSidField);
			var passwordField = parameterGroup.Parameters.Find(PasswordField);
			var userSidOnlyField = parameterGroup.Parameters.Find(UserSidOnlyField);

			var query = SelectQueryBuilder.Create(userParameterGroup, Database)
				.AddField(SystemFields.ObjectId)
				.AddField(SystemFields.Key);
			query
				.WithTerm(SystemFields.Name, "=", query.Escape(AdiministratorObject))
				.WithTerm(SystemFields.Version, "=", 1);

			using (var reader = query.ExecuteReader())
			{
				if (reader.Read())
				{
					operatorsId = ValuesHelper.GetInt32Value(reader[0], -1);
					operatorKey = ValuesHelper.GetInt32Value(reader[1], -1);
				}
			}

			var fieldValues = UpdateQueryBuilder.Create(parameterGroup, Database);

			if (_linkAccount)
			{
				var sid = WindowsHelper.GetSid();
				fieldValues.SetFieldValue(userSidField, fieldValues.Escape(sid));
			}

			if (_password != null)
			{
				fieldValues.SetFieldValue(passwordField, fieldValues.Escape(_password));
				// Setting a password also writes false into the user-SID-only field.
				fieldValues.SetFieldValue(userSidOnlyField, fieldValues.Escape(false));
			}

			fieldValues.SetFieldValue(SystemFields.ActivityStatus, 0);

			fieldValues
				.WithTerm(SystemFields.ObjectId, "=", operatorsId)
				.WithTerm(SystemFields.Key, "=", operatorKey)
				.WithTerm(SystemFields.Version, "=", 1)
				.ExecuteNonQuery();
		}
	}
}
