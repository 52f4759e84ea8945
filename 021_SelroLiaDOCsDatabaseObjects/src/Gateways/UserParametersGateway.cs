/*
 * Maintains one user's password fields in the user parameters group: it changes the password,
 * checks for and sets a master password, and replaces the password with the master password. Each
 * public method opens its own database session and refuses the call unless the caller is working
 * on their own user or is an administrator. It then finds the needed field descriptors in the
 * parameter group and runs an update or select filtered by the user id. Methods that write also
 * add a password history entry before committing.
 */
using System;
using System.Data;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	/// <summary>
	/// Gateway that reads and updates the password fields of a single user row, matched on the
	/// system id field.
	/// </summary>
	public sealed class UserParametersGateway : Gateway
	{
		public UserParametersGateway(DatabaseGateway database, ClientSessionData session)
			: base(database, session)
		{
		}

		public UserParametersGateway(Gateway parentGateway)
			: base(parentGateway)
		{
		}

		#region api

		/// <summary>
		/// Returns true only when the update changed a row; false means the id matched no row or,
		/// when the old-password term applies, the stored password differed from oldPassword. The
		/// requirement check runs before the access check.
		/// </summary>
		public bool ChangePassword(int userId, string oldPassword, string newPassword, DateTime? expirationDate)
		{
			using (var session = new DatabaseSession(Database, nameof(ChangePassword), true, IsolationLevel.Unspecified))
			{
				var passwordHistoryGateway = new UsersPasswordHistoryGateway(this);

				var checkResult = passwordHistoryGateway.CheckRequirements(userId, newPassword);

				if (!checkResult.PasswordMeetsSecurityRequirements)
				{
					throw Fault.Build(FaultType.PasswordNotMeetsSecurityRequirements, checkResult.ResonMessage, checkResult.ResonMessage);
				}

				if (userId != Session.UserId && !Session.Access.IsAdministrator)
				{
					throw Fault.Build(FaultType.AccessDenied);
				}

				var parameterGroupsGateway = new ParameterGroupsGateway(this);
				
				var paramsGroup = parameterGroupsGateway.GetParameterGroup(SystemObjects.UserParameters, true, true);
				var passwordParameterInfo = paramsGroup.Parameters.Find(SystemObjects.PasswordField);
				var userSidOnlyParameterInfo = paramsGroup.Parameters.Find(SystemObjects.UserSidOnlyField);
				var passwordExpirationDateParameterInfo = paramsGroup.Parameters.Find(SystemObjects.PasswordExpirationDateField);

				var query = UpdateQueryBuilder.Create(paramsGroup, Database);

				query.SetFieldValue(passwordParameterInfo, query.Escape(newPassword));
				query.SetFieldValue(userSidOnlyParameterInfo, query.Escape(false));
				query.SetFieldValue(passwordExpirationDateParameterInfo, query.Escape(expirationDate, passwordExpirationDateParameterInfo));
				
				query.Where.AddTerm(SystemFields.Id, OperationType.Equal, userId);

				// Non-administrators have already been rejected unless the user is their own, so
				// this term applies to anyone changing their own password. Only an administrator
				// changing another user's password skips the old-password match.
				if (userId == Session.UserId || !Session.Access.IsAdministrator)
				{
					query.Where.AddTerm(passwordParameterInfo, OperationType.Equal, query.Escape(oldPassword));
				}

				// On false no history entry is written, yet the session is still committed and
				// false is returned rather than a fault.
				bool result = query.ExecuteNonQuery() > 0;
				
				if (result)
				{
					passwordHistoryGateway.AddUserPasswordEvent(userId, newPassword);
				}

				session.Commit();
				return result;
			}
		}

		public bool IsMasterPasswordExists(int userId)
		{
			using (Database.CreateSession(nameof(IsMasterPasswordExists), true, IsolationLevel.Unspecified))
			{
				if (userId != Session.UserId && !Session.Access.IsAdministrator)
				{
					throw Fault.Build(FaultType.AccessDenied);
				}

				var parameterGroupsGateway = new ParameterGroupsGateway(this);
				
				var paramsGroup = parameterGroupsGateway.GetParameterGroup(SystemObjects.UserParameters, true, true);
				var masterPasswordParameterInfo = paramsGroup.Parameters.Find(SystemObjects.MasterPasswordField);

				var query = SelectQueryBuilder.Create(paramsGroup, Database)
					.AddField(masterPasswordParameterInfo)
					.WithTerm(SystemFields.Id, OperationType.Equal, userId);

				// No row makes ExecuteScalar return null, which becomes an empty string; a
				// database null also turns into an empty string, so both count as no master
				// password.
				var result = query.ExecuteScalar() ?? string.Empty;

				return !string.IsNullOrEmpty(result.ToString());
			}
		}
		
		public bool SetMasterPassword(int userId, string masterPassword)
		{
			using (var session = Database.CreateSession(nameof(SetMasterPassword), true, IsolationLevel.Unspecified))
			{
				var passwordHistoryGateway = new UsersPasswordHistoryGateway(this);

				var checkResult = passwordHistoryGateway.CheckRequirements(userId, masterPassword, true);

				if (!checkResult.PasswordMeetsSecurityRequirements)
				{
					throw Fault.Build(FaultType.PasswordNotMeetsSecurityRequirements, checkResult.ResonMessage, checkResult.ResonMessage);
				}

				if (userId != Session.UserId && !Session.Access.IsAdministrator)
				{
					throw Fault.Build(FaultType.AccessDenied);
				}

				var parameterGroupsGateway = new ParameterGroupsGateway(this);
				
				var paramsGroup = parameterGroupsGateway.GetParameterGroup(SystemObjects.UserParameters, true, true);
				var masterPasswordParameterInfo = paramsGroup.Parameters.Find(SystemObjects.MasterPasswordField);

				var query = UpdateQueryBuilder.Create(paramsGroup, Database);

				query.SetFieldValue(masterPasswordParameterInfo, query.Escape(masterPassword));

				// No current master password is matched, so the master password of any row with
				// this id is overwritten.
				query.Where.AddTerm(SystemFields.Id, OperationType.Equal, userId);

				bool result = (query.ExecuteNonQuery() > 0);

				if (result)
				{
					passwordHistoryGateway.AddUserPasswordEvent(userId, masterPassword, true);
				}
				
				session.Commit();

				return result;
			}
		}

		public bool SetPasswordFromMasterPassword(int userId)
		{
			using (var session = Database.CreateSession(nameof(SetPasswordFromMasterPassword), true, IsolationLevel.Unspecified))
			{
				if (userId != Session.UserId && !Session.Access.IsAdministrator)
				{
					throw Fault.Build(FaultType.AccessDenied);
				}

				var parameterGroupsGateway = new ParameterGroupsGateway(this);
				
				var paramsGroup = parameterGroupsGateway.GetParameterGroup(SystemObjects.UserParameters, true, true);
				var userSidOnlyParameterInfo = paramsGroup.Parameters.Find(SystemObjects.UserSidOnlyField);
				var passwordParameterInfo = paramsGroup.Parameters.Find(SystemObjects.PasswordField);
				var masterPasswordParameterInfo = paramsGroup.Parameters.Find(SystemObjects.MasterPasswordField);

				// Returns false, with no update, when the master password is null or empty; the
				// call repeats the access check.
				if (IsMasterPasswordExists(userId) == false)
					return false;

				var query = UpdateQueryBuilder.Create(paramsGroup, Database);

				// The value is the formatted master password column name, not an escaped literal,
				// so the update copies the stored master password into the password column inside
				// the database.
				query.SetFieldValue(passwordParameterInfo, query.Database.Naming.GetFieldName(masterPasswordParameterInfo.FieldName));
				query.SetFieldValue(userSidOnlyParameterInfo, query.Escape(false));

				query.Where.AddTerm(SystemFields.Id, OperationType.Equal, userId);

				bool result = (query.ExecuteNonQuery() > 0);

				var passwordHistoryGateway = new UsersPasswordHistoryGateway(this);
				// The history entry is built from the group and the master password field
				// descriptor, not from a password string, since the new value is never read into
				// memory here.
				passwordHistoryGateway.AddUserPasswordEvernFromMasterPassword(userId, paramsGroup, masterPasswordParameterInfo);
				
				session.Commit();

				return result;
			}
		}
		
		#endregion // api
	}
}
