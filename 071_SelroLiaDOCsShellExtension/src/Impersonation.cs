using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Microsoft.Win32.SafeHandles;
using System.Security.Permissions;

namespace SelroLia.DOCs.ShellExtension
{
    /// <summary>
    /// Позволяет выполнить перевыделение пользователей.
    /// </summary>
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public sealed class Impersonation : IDisposable
	{
		/// <summary>
		/// Logon type 9 keeps the local identity and uses the given credentials only for outbound
		/// network access, which is what share access needs.
		/// </summary>
		private const int LOGON32_LOGON_NEW_CREDENTIALS = 9;
		private SafeAccessTokenHandle _handle;
		private WindowsImpersonationContext _context;
		private bool _logged = false;

		[DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword,
			int dwLogonType, int dwLogonProvider, out SafeAccessTokenHandle phToken);

		/// <summary>
		/// Возвращает имя домена пользователя.
		/// </summary>
		public string Domain { get; private set; }
		/// <summary>
		/// Возвращает имя пользователя.
		/// </summary>
		public string UserName { get; private set; }
		/// <summary>
		/// Возвращает пароль пользователя.
		/// </summary>
		public string Password { get; private set; }
		/// <summary>
		/// Возвращает признак, установлен ли пользователь.
		/// </summary>
		public bool IsEmpty
		{
			get { return (string.IsNullOrEmpty(Domain) && string.IsNullOrEmpty(UserName) && string.IsNullOrEmpty(Password)); }
		}

		/// <summary>
		/// Выполняем перевыделение пользователя.
		/// </summary>
		/// <param name="settings">Параметры выделения.</param>
		public Impersonation(ImpersonationSettings settings)
		{
			InternalImpersonation(settings.Server, settings.User, settings.Password);
		}

		/// <summary>
		/// Выполняем перевыделение пользователя.
		/// </summary>
		/// <param name="domain">Домен, где находиться пользователь.</param>
		/// <param name="username">Имя пользователя.</param>
		/// <param name="password">Пароль пользователя.</param>
		public Impersonation(string domain, string username, string password)
		{
			InternalImpersonation(domain, username, password);
		}

		private void InternalImpersonation(string domain, string username, string password)
		{
			Domain = domain;
			UserName = username;
			Password = password;

			// With domain, user and password all empty no logon is attempted, and delegates later
			// run under the current identity.
			if (IsEmpty) return;
			LogonUser();
		}

		/// <summary>
		/// Выполняем перевыделение пользователя.
		/// </summary>
		public void Impersonate()
		{
			if (IsEmpty) return;

			CheckLogonStatus();
			// The returned context must be kept so Dispose can undo the impersonation; the handle
			// stays owned by this instance.
			_context = WindowsIdentity.Impersonate(_handle.DangerousGetHandle());
		}

		/// <summary>
		/// Выполняем данный делегат от имени пользователя.
		/// </summary>
		/// <param name="action">Делегат, что необходимо выполнить.</param>
		public void RunImpersonated(Action action)
		{
			if (IsEmpty) { action(); return; }

			CheckLogonStatus();
			// The handle is not consumed here, so the same logon can be reused for many delegates
			// until Dispose.
			WindowsIdentity.RunImpersonated(_handle, action);
		}

		/// <summary>
		/// Выполняем данный делегат от имени пользователя.
		/// </summary>
		/// <typeparam name="T">Тип возвращаемого значения.</typeparam>
		/// <param name="func">Выполняемый делегат.</param>
		public T RunImpersonated<T>(Func<T> func)
		{
			// With no credentials the delegate runs under the current identity and the caller
			// gets the delegate's result.
			if (IsEmpty) return func();

			CheckLogonStatus();
			return WindowsIdentity.RunImpersonated(_handle, func);
		}

		private void LogonUser()
		{
			// Provider 0 selects the default logon provider; the token lands in _handle even when
			// the call fails.
			_logged = LogonUser(UserName, Domain, Password, LOGON32_LOGON_NEW_CREDENTIALS, 0, out _handle);
			CheckLogonStatus();
		}

		private void CheckLogonStatus()
		{
			if (!_logged)
			{
				// The error code is read at once after the failed call; any P/Invoke in between
				// could overwrite it.
				var code = Marshal.GetLastWin32Error();
				throw new InvalidOperationException(string.Format("{0}: код ошибки: {1}", nameof(LogonUser), code));
			}
        }

        #region IDisposable

        public void Dispose()
		{
			// An empty instance never logged on, so _handle may be null and must not be touched.
			if (IsEmpty) return;

			if (_context != null) _context.Dispose();
			// Disposing the token after the context means impersonation is ended before its token
			// is closed.
			_handle.Dispose();

			Domain = null;
			UserName = null;
			Password = null;
        }
        #endregion
	}
}
