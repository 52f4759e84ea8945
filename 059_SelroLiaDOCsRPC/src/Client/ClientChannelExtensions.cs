/*
 * Extension checks that classify a client or channel by its ServiceState, plus a server-name
 * lookup. The range checks depend on the declared order of the ServiceState members, so reordering
 * them changes every result here.
 */
using System;
using System.Runtime.CompilerServices;

using JetBrains.Annotations;

using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.RPC.Client
{
	[PublicAPI]
	public static class ClientChannelExtensions
	{
		public static bool IsServiceExists(this ServiceClient client)
		{
			bool exists = client != null;

			if (exists)
			{
				ServiceState state = client.Channel.State;
				// Any state ordered at or before Watchdog counts as existing; a null client never
				// does.
				exists = state <= ServiceState.Watchdog;
			}

			return exists;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool IsNotAvailable(this ClientChannel channel)
		{
			// A null or disposed channel is unavailable without its state being read; otherwise
			// any state from Closing through Broken, both inclusive, is.
			bool result = channel == null || channel.IsDisposed;

			if (!result)
			{
				ServiceState state = channel.State;
				result = state >= ServiceState.Closing && state <= ServiceState.Broken;
			}

			return result;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool IsNotAvailable(this ServiceState state)
		{
			return state >= ServiceState.Closing && state <= ServiceState.Broken;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool IsClosed(this ClientChannel channel)
		{
			bool result = channel == null || channel.IsDisposed;

			if (!result)
			{
				ServiceState state = channel.State;
				// Unlike IsNotAvailable, only Closing and Closed count here, not the states up to
				// Broken.
				result = state is ServiceState.Closing or ServiceState.Closed;
			}

			return result;
		}

		[PublicAPI]
		public static string GetServerName(this ServiceClient client)
		{
			if (client == null)
			{
				throw new ArgumentNullException(nameof(client));
			}

			// A name in the settings takes precedence over the channel's info name.
			return client.Settings.Name ?? client.Channel.Info.Name;
		}
	}
}
