using System;
using System.Runtime.InteropServices;

using Microsoft.Win32;

using SelroLia.PdmFramework.Login;

namespace SelroLia.DOCs.FileConversionWorker
{
	/// <summary>
	/// Инициализатор Pdm-библиотеки.
	/// </summary>
	internal class PdmFrameworkLibInitializer
	{
		/// <summary>
		/// Settings key for DOCs Server. It's prohibited to initialize PDM-library via T-FLEX DOCs Server settings key for security reasons.
		/// </summary>
		private const string _selroLiaServer = "T-FLEX DOCs Server";
		/// <summary>
		/// Initialization is attempted once: after a success later calls return true, after a
		/// failure they return false without retrying.
		/// </summary>
		private bool _isInitialize;
		private bool _isError;

		/// <summary>
		/// Initialize pdm library files.
		/// </summary>
		/// <param name="docsClientRegistryKeyName">Registry key name to get pdm library installation directory.</param>
		/// <param name="connection">DOCs connection string value.</param>
		public bool Initialize(string docsClientRegistryKeyName, string connection)
		{
			if (_isInitialize)
			{
				return true;
			}

			if (IsError)
			{
				return false;
			}

			_isInitialize = InitializeLibraries(docsClientRegistryKeyName, connection);
			_isError = _isInitialize is false;

			return _isInitialize;
		}

		/// <summary>
		/// Is library initialize.
		/// </summary>
		public bool IsInitialize => _isInitialize;

		/// <summary>
		/// Has error while initializing.
		/// </summary>
		public bool IsError => _isError;

		/// <summary>
		/// Returns false without throwing when the key names the server installation or no library
		/// directory is found.
		/// </summary>
		private static bool InitializeLibraries(string docsClientRegistryKeyName, string connection)
		{
			// The check is a case-sensitive substring match on the key name.
			if (docsClientRegistryKeyName.Contains(_selroLiaServer))
			{
				return false;
			}

			string pdmFrameworkDirectory = GetPdmFrameworkDirectory(docsClientRegistryKeyName);

			if (string.IsNullOrEmpty(pdmFrameworkDirectory))
			{
				return false;
			}

			LoginGateway.PdmFrameworkLibraryDirectory = pdmFrameworkDirectory;
			LoginGateway.SetObjectPreviewConnection(connection);

			return true;
		}

		private static string GetPdmFrameworkDirectory(string docsClientRegistryKeyName)
		{
			if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				throw new NotSupportedException();
			}

			// On a 64-bit OS the key is read from the 32-bit registry view path.
			string subKey = Environment.Is64BitOperatingSystem
				? $@"SOFTWARE\WOW6432Node\{docsClientRegistryKeyName}"
				: $@"SOFTWARE\{docsClientRegistryKeyName}";

			// A missing key yields an empty string, which the caller treats as failure.
			RegistryKey? key = Registry.LocalMachine.OpenSubKey(subKey);

			if (key is null)
			{
				return string.Empty;
			}

			string? value = key.GetValue("ProgramFolder")?.ToString();

			if (!string.IsNullOrEmpty(value))
			{
				return value;
			}

			return string.Empty;
		}
	}
}
