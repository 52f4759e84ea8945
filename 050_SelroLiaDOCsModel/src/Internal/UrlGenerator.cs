/*
 * Builds hyperlinks to objects in the docs scheme from a server address, a link type and object
 * info. The address comes from the caller when one is given. Otherwise it comes from a global
 * parameter identified by a fixed Guid, and failing that from the connection parameters. The
 * synchronous and asynchronous methods differ only in how the global parameter and its value are
 * fetched.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Model.References.GlobalParameters;

namespace SelroLia.DOCs.Model.Internal
{
	internal static class UrlGenerator
	{
		private static readonly Guid _globalParameterExternalServerAddress = new Guid( "6cce25b3-cb25-4c0b-879a-b06e24c920f4" );

		internal static string GetHyperlink( ServerConnection connection, string hyperlinkType, string objectInfo, string serverAddress = null )
		{
			// A blank or whitespace-only address counts as not given.
			if ( string.IsNullOrWhiteSpace( serverAddress ) )
			{
				// A missing global parameter gives a null value, which GetServerAddress treats
				// like an empty address.
				GlobalParameter globalParameter = connection.References.GlobalParameters.Find( _globalParameterExternalServerAddress );
				SelroLia.DOCs.Model.Parameters.Parameter externalAddress = globalParameter?.Value;

				serverAddress = GetServerAddress( externalAddress, connection );
			}

			return CreateHyperlink( serverAddress, hyperlinkType, objectInfo );
		}

		internal static async ValueTask<string> GetHyperlinkAsync( ServerConnection connection, string hyperlinkType, string objectInfo, string serverAddress = null, CancellationToken token = default )
		{
			if ( string.IsNullOrWhiteSpace( serverAddress ) )
			{
				GlobalParameter globalParameter = await ( await connection.References.GetGlobalParametersAsync( token ).ConfigureAwait( false ) ).FindAsync( _globalParameterExternalServerAddress, token ).ConfigureAwait( false );
				// The value is awaited only when the parameter exists.
				SelroLia.DOCs.Model.Parameters.Parameter externalAddress = globalParameter is null ? null : await globalParameter.GetValueAsync( token ).ConfigureAwait( false );

				serverAddress = GetServerAddress( externalAddress, connection );
			}

			return CreateHyperlink( serverAddress, hyperlinkType, objectInfo );
		}

		private static string GetServerAddress( SelroLia.DOCs.Model.Parameters.Parameter externalAddress, ServerConnection connection )
		{
			string address = externalAddress?.GetString();

			if ( string.IsNullOrWhiteSpace( address ) )
			{
				address = connection.ConnectionParameters.GetServerAddress();

				// For a system connection the host is replaced by this machine's name, keeping
				// only the text after the last colon. So "srv:5000" becomes the machine name
				// followed by ":5000", and an address with no colon is appended whole after the
				// colon.
				if ( connection.IsSystem )
					address = Environment.MachineName + ":" + address.Split( ':' ).Last();
			}

			return address;
		}

		private static string CreateHyperlink( string serverAddress, string hyperlinkType, string objectInfo )
		{
			// The parts are joined as they are, without escaping, and objectInfo follows "/?"
			// unchanged.
			return "docs://" + serverAddress + "/" + hyperlinkType + "/?" + objectInfo;
		}
	}
}
