using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Licensing;

namespace SelroLia.DOCs.Model.Configuration
{
	/// <summary>
	/// A configuration of the clients (a Windows client or web configuration): its name and the
	/// licences it grants the users connected under it.
	/// </summary>
	public abstract class BaseConfiguration
	{
		protected BaseConfiguration(ServerConnection connection, Data.ClientConfiguration source)
		{
			Connection = connection ?? throw new ArgumentNullException(nameof(connection));
			Source = source ?? throw new ArgumentNullException(nameof(source));
		}

		public ServerConnection Connection { get; }

		internal Data.ClientConfiguration Source { get; }

		public Guid Guid => Source.Guid;

		public string Name => Source.Name;

		public string Comment => Source.Comment;

		/// <summary>
		/// The configurator the configuration was made by.
		/// </summary>
		public Guid ConfiguratorGuid => Source.ConfiguratorGuid;

		/// <summary>
		/// The Windows client configuration, or null for a web configuration.
		/// </summary>
		public ClientConfiguration AsClientConfiguration => this as ClientConfiguration;

		/// <summary>
		/// The licences (modules and module sets of the product edition) the configuration grants.
		/// </summary>
		public List<ModuleLicense> GetAvailableLicenses()
		{
			return ModuleLicense.GetLicenses(Source.Licenses).ToList();
		}

		/// <summary>
		/// Only administrators change configurations.
		/// </summary>
		public bool CanEdit => Connection.IsAdministrator;

		/// <summary>
		/// Saves the configuration on the server.
		/// </summary>
		public void Save()
		{
			if (!CanEdit)
				throw new InvalidOperationException(SelroLia.DOCs.Resources.Strings.Messages.NoRightsForOperation);

			Connection.Server.SaveClientConfiguration(Source);
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
