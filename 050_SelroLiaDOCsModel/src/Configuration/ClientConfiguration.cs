using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Model.Configuration
{
	/// <summary>
	/// A configuration of the Windows client.
	/// </summary>
	public class ClientConfiguration : BaseConfiguration
	{
		internal ClientConfiguration(ServerConnection connection, Data.ClientConfiguration source)
			: base(connection, source)
		{
		}

		/// <summary>
		/// The configuration the server gives users with no configuration of their own.
		/// </summary>
		internal static ClientConfiguration CreateDefault(ServerConnection connection)
		{
			return new ClientConfiguration(connection, connection.Server.GetDefaultConfiguration());
		}

		/// <summary>
		/// The registry key (under the user's key) the client keeps the settings of this
		/// configuration in: the product's key, with the configuration's registry name below it.
		/// </summary>
		public string RegistryKey => string.IsNullOrEmpty(Source.RegistryName)
			? ProductConfiguration.RegistryKey
			: ProductConfiguration.RegistryKey + @"\" + Source.RegistryName;
	}
}
