/*
 * Updates the built-in administrator user record: it can bind the record to the Windows account
 * running the process and can replace its password, each independently. The constructor hashes the
 * password up front with the nested encryptor. Run loads the users parameter-group tree and finds
 * the SID, password and SID-only parameters. It requests only those it will change, loads the
 * administrator record with AccessRightsMode.None, sets the values and saves the record.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class SetupAdminAccountAction : SetupAction
	{
		public SetupAdminAccountAction(bool linkAccount, string password)
		{
			_linkAccount = linkAccount;
			// A null password leaves the stored password untouched; any other value is kept only
			// as its hash.
			_password = password == null ? null : PasswordEncryptor.Encrypt(password);
		}


		/// <summary>
		/// Осуществляет подстановку Windows-учётки в учётку администратора.
		/// </summary>
		protected override void Run(DatabaseSession session)
		{
			ParameterGroupsGateway parameterGroupsContext = new ParameterGroupsGateway(session.Database, DefaultSession);
			ParameterGroupCollection buildInParameterGroups = parameterGroupsContext.GetParameterGroupTree(new GuidKey(0, SystemParameterGroups.Users), LoadChildParameterGroupsMode.All, true);
			ReferenceGateway usersReferenceContext = new ReferenceGateway(parameterGroupsContext, buildInParameterGroups.GetMasterGroup());

			DataLoadSettings loadSettings = new DataLoadSettings();

			ParameterGroup userParameters = buildInParameterGroups.Find(SystemObjects.UserParameters);
			ParameterInfo sidParameter = userParameters.Parameters.Find(SystemObjects.UserSidField);
			ParameterInfo passwordParameter = userParameters.Parameters.Find(SystemObjects.PasswordField);
			ParameterInfo sidOnlyParameter = userParameters.Parameters.Find(SystemObjects.UserSidOnlyField);

			// Each parameter changed below is added to the load settings so that the record comes
			// back with it; the later First lookups rely on its presence.
			if (_linkAccount)
				loadSettings.LoadParameters.Parameters.Add(((PrimaryKey)sidParameter.Key).Id);

			if (_password != null)
			{
				loadSettings.LoadParameters.Parameters.Add(((PrimaryKey)passwordParameter.Key).Id);
				loadSettings.LoadParameters.Parameters.Add(((PrimaryKey)sidOnlyParameter.Key).Id);
			}

			ReferenceDataObject admin = usersReferenceContext.GetRecord(new GuidKey(0, SystemObjects.AdiministratorObject), loadSettings, false, SelroLia.DOCs.DatabaseObjects.AccessRightsMode.None);

			if (_linkAccount)
			{
				Parameter sidValue = admin.Parameters.First(p => p.ParameterId == ((PrimaryKey)sidParameter.Key).Id);
				// The SID string of the current process identity is stored, and the identity is
				// disposed right after reading.
				using (WindowsIdentity currentUser = WindowsIdentity.GetCurrent())
					sidValue.Value = currentUser.User.Value;
			}

			if (_password != null)
			{
				admin.Parameters.First(p => p.ParameterId == ((PrimaryKey)passwordParameter.Key).Id).Value = _password;
				// Setting a password also clears the SID-only flag on the same record.
				admin.Parameters.First(p => p.ParameterId == ((PrimaryKey)sidOnlyParameter.Key).Id).Value = false;
			}

			usersReferenceContext.UpdateRecord(admin, null, true, null);
		}


		public override string ToString()
		{
			return Properties.Resources.SettingAdministrator;
		}


		#region Data

		private bool _linkAccount;
		private string _password;

		#endregion

		#region Classes

		/// <summary>
		/// Turns a password into the hex string stored in the password parameter.
		/// </summary>
		private class PasswordEncryptor
		{
			public static string Encrypt(string password)
			{
				MD5CryptoServiceProvider csp = new MD5CryptoServiceProvider();

				// The password becomes bytes through the system's default encoding before hashing;
				// each of the 16 hash bytes then yields two lowercase hex digits, so the result
				// has 32 characters.
				byte[] bytes = csp.ComputeHash(Encoding.Default.GetBytes(password));

				StringBuilder hex = new StringBuilder();
				for (int i = 0; i < bytes.Length; i++)
				{
					hex.Append(bytes[i].ToString("x2"));
				}

				return hex.ToString();
			}
		}

		#endregion
	}
}
