using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;

using Microsoft.Win32;

namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// Product settings kept in the registry.
	/// </summary>
	/// <remarks>
	/// The setup writes each installed product under
	/// HKLM\SOFTWARE\IxviVel\&lt;product name&gt;\&lt;language key&gt; (values SetupProductVersion,
	/// SetupDirectory, SetupInstanceName, ...; one subkey per service: Server, FileServer,
	/// CachingFileServer, EventService, FileConversionService). An instance has a language key of
	/// its own ("Rus_Test"), and a program finds its key by the SetupDirectory it runs from.
	/// </remarks>
	public static partial class ProductConfiguration
	{
		private const string CompanyName = "IxviVel";
		private const string MajorVersion = "18";
		private const string SetupDirectoryValueName = "SetupDirectory";
		private const string SetupInstanceNameValueName = "SetupInstanceName";
		private const string SetupPlatformNameValueName = "SetupPlatformName";
		private const string SetupDefaultsKeyName = "SetupDefaults";

		private static readonly Lazy<string> _languageKey = new Lazy<string>(FindLanguageKey, LazyThreadSafetyMode.PublicationOnly);

		/// <summary>
		/// Language part of the product's registry keys ("Rus", "Eng", "Ger").
		/// </summary>
		public static string RegistryLanguageKeyName => "Rus";

		/// <summary>
		/// "Vendor\Product" name of the product (vendor key, then the server product name and major version): the registry
		/// key under SOFTWARE and the folder of its data under the application data folders.
		/// </summary>
		public static string ProductKey => CompanyName + @"\" + GetDefaultProductName();

		/// <summary>
		/// The product's key under HKEY_LOCAL_MACHINE (without the hive name).
		/// </summary>
		public static string LocalMachineRegistryKey => @"SOFTWARE\" + ProductKey + @"\" + _languageKey.Value;

		/// <summary>
		/// The product's key under HKEY_CURRENT_USER (without the hive name).
		/// </summary>
		public static string RegistryKey => LocalMachineRegistryKey;

		/// <summary>
		/// Name under which the product is registered, the same for all its instances.
		/// </summary>
		public static string GetDefaultProductName() => ServerServiceName.ApplicationServer + " " + MajorVersion;

		/// <summary>
		/// Name of the installed instance; empty for the default instance.
		/// </summary>
		public static string GetSetupInstanceName() => ReadLocalMachineValue(LocalMachineRegistryKey, SetupInstanceNameValueName) ?? string.Empty;

		/// <summary>
		/// Name of the product as the setup shows it (service descriptions, setup pages).
		/// </summary>
		public static string GetSetupPlatformName() => ReadLocalMachineValue(LocalMachineRegistryKey, SetupPlatformNameValueName) ?? ProductDetails.FullName;

		/// <summary>
		/// A default the setup wrote for the programs (subkey SetupDefaults of the product's key);
		/// <paramref name="defaultValue"/> when the setup wrote none or it can't be read as
		/// <typeparamref name="T"/>.
		/// </summary>
		public static T GetSetupDefaultValue<T>(string name, T defaultValue)
		{
			string text = ReadLocalMachineValue(LocalMachineRegistryKey + @"\" + SetupDefaultsKeyName, name);
			if (string.IsNullOrEmpty(text))
				return defaultValue;

			try
			{
				Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
				if (type.IsEnum)
					return (T)Enum.Parse(type, text, true);
				if (type == typeof(bool) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int flag))
					return (T)(object)(flag != 0);
				return (T)TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
			}
			catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is NotSupportedException || ex is InvalidCastException)
			{
				return defaultValue;
			}
		}

		public static string GetApplicationServerServiceName() => ServerServiceName.ApplicationServer;

		public static string GetFileServerServiceName() => ServerServiceName.FileServer;

		public static string GetCachingFileServerServiceName() => ServerServiceName.CachingFileServer;

		public static string GetEventServiceName() => ServerServiceName.EventService;

		public static string GetFileConversionServiceName() => ProductDetails.Name + " File Conversion Service";

		/// <summary>
		/// Name of the file describing the client update in the auto-update package folder.
		/// </summary>
		public static string GetUpdateClientConfigurationFileName() => "UpdateClientConfiguration.json";

		/// <summary>
		/// Client configuration the setup chose for new connections; <see cref="Guid.Empty"/> when none.
		/// </summary>
		public static Guid DefaultClientConfiguration => GetSetupDefaultValue("ClientConfiguration", Guid.Empty);

		/// <summary>
		/// Culture of the product's language.
		/// </summary>
		public static CultureInfo UICulture
		{
			get
			{
				switch (RegistryLanguageKeyName)
				{
					case "Eng":
						return CultureInfo.GetCultureInfo("en-US");
					case "Ger":
						return CultureInfo.GetCultureInfo("de-DE");
					default:
						return CultureInfo.GetCultureInfo("ru-RU");
				}
			}
		}

		/// <summary>
		/// Makes the current thread take its resources in the product's language.
		/// </summary>
		public static void SetCurrentThreadCulture()
		{
			Thread.CurrentThread.CurrentUICulture = UICulture;
		}

		/// <summary>
		/// Product name as the CAD system knows it.
		/// </summary>
		public static string SelroLiaCadProductName => ProductDetails.FullName;

		/// <summary>
		/// Product language as the CAD system names it ("Russian", "English", "German").
		/// </summary>
		public static string SelroLiaCadLanguage
		{
			get
			{
				switch (RegistryLanguageKeyName)
				{
					case "Eng":
						return "English";
					case "Ger":
						return "German";
					default:
						return "Russian";
				}
			}
		}

		/// <summary>
		/// UTC time this build was made (the date the build wrote into the assembly).
		/// </summary>
		public static DateTime BuildTime { get; } = ReadBuildTime();

		/// <summary>
		/// True when the stream holds a package (a ZIP container) rather than a plain file. The
		/// stream is put back to where it was.
		/// </summary>
		public static bool IsPackageStream(Stream stream)
		{
			if (stream == null || !stream.CanSeek)
				return false;

			long position = stream.Position;
			try
			{
				byte[] signature = new byte[4];
				int read = 0;
				while (read < signature.Length)
				{
					int count = stream.Read(signature, read, signature.Length - read);
					if (count == 0)
						break;
					read += count;
				}
				return read == 4 && signature[0] == (byte)'P' && signature[1] == (byte)'K' && signature[2] == 3 && signature[3] == 4;
			}
			finally
			{
				stream.Position = position;
			}
		}

		private static DateTime ReadBuildTime()
		{
			foreach (AssemblyMetadataAttribute attribute in typeof(ProductConfiguration).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>())
			{
				if (attribute.Key == "BuildTime"
					&& DateTime.TryParse(attribute.Value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime time))
					return time;
			}
			return File.GetLastWriteTimeUtc(typeof(ProductConfiguration).Assembly.Location);
		}

		/// <summary>
		/// The language key whose SetupDirectory is the folder the program runs from; the plain
		/// language key when the setup registered none there.
		/// </summary>
		private static string FindLanguageKey()
		{
			string ownDirectory = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
			try
			{
				using (RegistryKey productKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\" + ProductKey))
				{
					if (productKey != null)
					{
						foreach (string name in productKey.GetSubKeyNames())
						{
							using (RegistryKey languageKey = productKey.OpenSubKey(name))
							{
								string directory = languageKey?.GetValue(SetupDirectoryValueName) as string;
								if (!string.IsNullOrEmpty(directory) && string.Equals(directory.TrimEnd('\\', '/'), ownDirectory, StringComparison.OrdinalIgnoreCase))
									return name;
							}
						}
					}
				}
			}
			catch (Exception ex) when (ex is System.Security.SecurityException || ex is UnauthorizedAccessException || ex is IOException)
			{
			}
			return RegistryLanguageKeyName;
		}

		private static string ReadLocalMachineValue(string keyName, string valueName)
		{
			try
			{
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName))
					return key?.GetValue(valueName)?.ToString();
			}
			catch (Exception ex) when (ex is System.Security.SecurityException || ex is UnauthorizedAccessException || ex is IOException)
			{
				return null;
			}
		}
	}
}
