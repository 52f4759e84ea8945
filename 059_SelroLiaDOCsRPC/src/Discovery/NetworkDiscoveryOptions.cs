/*
 * Bundles the ServiceInfo and ServerSettings that discovery needs with a free-form string map; the
 * constructor rejects null for either object, and ToString shows Info.Name.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.RPC.Discovery
{
	public sealed class NetworkDiscoveryOptions
	{
		public NetworkDiscoveryOptions(ServiceInfo info, ServerSettings settings)
		{
			Info = info ?? throw new ArgumentNullException(nameof(info));
			Settings = settings ?? throw new ArgumentNullException(nameof(settings));
		}

		/// <summary>
		/// Created empty for each instance and has no setter, so callers add entries after
		/// construction.
		/// </summary>
		public Dictionary<string, string> Extensions { get; } = new Dictionary<string, string>();

		public ServiceInfo Info { get; }

		public ServerSettings Settings { get; }

		public override string ToString()
		{
			return Info.Name;
		}
	}
}
