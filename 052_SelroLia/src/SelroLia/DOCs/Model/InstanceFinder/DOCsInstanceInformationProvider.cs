/*
 * Finds installed product instances from their configuration keys, splits them into clients and
 * servers by product name, and turns each record into a text-table row. Server records start from
 * registry subsystems. More are added for running processes that listen on a port some registry
 * record declares but are not that record's running service. Services linked to each server's
 * service are also turned into records. All server records are built between
 * ServerConfigurationInfo.BeginRefresh and EndRefresh and returned sorted by key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.DataStructures;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Common.Helpers.TextTables;
using SelroLia.DOCs.Common.Helpers.TextTables.Extensions;
using SelroLia.DOCs.Model.InstanceFinder.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.InstanceFinder
{
	public static class DOCsInstanceInformationProvider
	{
		/// <summary>
		/// Unanchored match. Group 4 is the optional "\sServer" part before the final space and two
		/// digits, so a name with " Server 17" sets it and a name ending in " 17" without it does
		/// not. Group 2 allows one extra space plus up to five characters after the product name.
		/// </summary>
		private static readonly Regex _docsNameTemplate = new Regex( @"(T-FLEX DOCs|T-FLEX Офис)((\s.{1,5}))?(\sServer)?\s\d\d", RegexOptions.Compiled );
		/// <summary>
		/// Case-insensitive substring test on service names, used to spot database-server services
		/// among a server's linked services.
		/// </summary>
		private static readonly Regex _sqlServerNameTemplate = new Regex( "SQL|Oracle|Postgre", RegexOptions.Compiled | RegexOptions.IgnoreCase );
		/// <summary>
		/// Both tables come from GetInfos, with one row per record shaped by FormatClient or
		/// FormatServer.
		/// </summary>
		public static void GetTables( out DataTable clients, out DataTable servers )
        {
			GetInfos( out var clientsInfos, out var serversInfos );
			clients = clientsInfos.Select( FormatClient ).ToDataTable( );
			servers = serversInfos.Select( FormatServer ).ToDataTable( );
        }
		public static void GetInfos( out List<ClientConfigurationInfo> clients, out List<ServerConfigurationInfo> servers )
		{
			// Products whose name does not match _docsNameTemplate end up in neither list.
			SeparateDocsServersAndClients( ConfigurationKeyInfo.GetAllProductsKeys().ToArray( ), out var clientsKeys, out var serversKeys );

			clients = GetClientsInfos( clientsKeys );
			servers = GetServersInfos( serversKeys );
		}
		private static List<ClientConfigurationInfo> GetClientsInfos( List<ConfigurationKeyInfo> clientsKeys ) => clientsKeys.Select( x => new ClientConfigurationInfo( x ) ).ToList( );
		private static List<ServerConfigurationInfo> GetServersInfos( List<ConfigurationKeyInfo> serversKeys )
		{
			ServerConfigurationInfo.BeginRefresh();
			var servers = GetServersInfosFromRegistry( serversKeys );
			// Maps each port declared in the registry to the key of the first record with that
			// port, so when records share a port only the first key is kept.
			var allServerPorts = servers
				.GroupBy( x => x.Port )
				.ToDictionary( 
					x => x.Key
					, x => x.First( ).Key );
			// Only endpoints in the LISTENING state are considered; established connections are
			// ignored.
			var ports = NetworkConnectionsHelper.GetAllTcpConnections( )
				.Where( x => x.State == NetworkConnectionsHelper.MibTcpState.LISTENING )
				.ToArray( );
			var openedPortsByProcess = ports
				.GroupBy( x => x.ProcessId )
				.ToDictionary( 
					x => x.Key
					, x => x.ToArray( ) );
			// PIDs of registry services that are running; these processes already have a record.
			var allKnownService = servers
				.Where( x => x.ServiceInfo.State == ServiceState.Running )
				.Select( x => x.ServiceInfo.Pid )
				.ToHashSet( );
			// Processes listening on a registry-declared port that are not the running service of
			// any registry record.
			var unknownProcesses = ports
				.Where( x => allServerPorts.ContainsKey( x.LocalPort ) )
				.Select( x => x.ProcessId )
				.Distinct( )
				.Where( x => !allKnownService.Contains( x ) )
				.ToArray( );
			// PIDs that resolve to a service get a record built from that service.
			var unknownInfoServices = unknownProcesses
				.Select( x => x )
				.Select( ServiceInfo.GetServiceInfoFromPid )
				.Where( x => x != null )
				.ToArray();
			// The PIDs left here have no service and get records built from the process alone.
			unknownProcesses = unknownProcesses
				.Except( unknownInfoServices
					.Select( x => x.Pid ) )
				.ToArray( );
			// Indexing by Pid cannot miss here: every PID came from a listening connection on a
			// port in allServerPorts; its other ports, not claimed in the registry, are skipped.
			servers.AddRange( unknownInfoServices
				.Select( x => new ServerConfigurationInfo( 
					openedPortsByProcess[x.Pid]
						.Select( j => allServerPorts.GetDictValueOrDefault( j.LocalPort ) )
						.SkipNulls( )
						.Distinct( )
						.ToArray( )
					, x
					, openedPortsByProcess[x.Pid]
						.Select( j => (int)j.LocalPort )
						.Distinct( )
						.ToArray( ) 
					, false
				) ) );
			// The process object is taken from the first connection that carries one; First throws
			// if none of that PID's connections has a Process.
			servers.AddRange( unknownProcesses
				.Select( x => new ServerConfigurationInfo(
					openedPortsByProcess[x]
						.Select( j => allServerPorts.GetDictValueOrDefault( j.LocalPort ) )
						.SkipNulls( )
						.Distinct( )
						.ToArray( ), 
					openedPortsByProcess[x].First( j => j.Process != null ).Process,
					openedPortsByProcess[x]
						.Select( j => (int)j.LocalPort )
						.Distinct( )
						.ToArray( ) 
			) ) );
			// Links configuration keys and service names both ways; one service can be tied to
			// several keys and a key to several services.
			var confKeyToServiceMap = new TwoDirectionMultiMap<ConfigurationKeyInfo, string>( );
			var invalidPathChars = Path.GetInvalidPathChars( )
				.ToHashSet( );
			foreach ( var server in servers )
			{
				// Captures the current server so each collected service name is recorded against
				// that server's key.
				void addConfKeyToServiceMap( ServiceInfo x ) => confKeyToServiceMap.TryAdd( server.Key, x.ServiceName );
				if ( server.ServiceInfo != null )
				{
					// Expands the server's service through linked services in both directions,
					// using the service name as the uniqueness key, and drops services without a
					// name.
					var services = server.ServiceInfo.FlattenManyUnique( ( Func<ServiceInfo, IEnumerable<ServiceInfo>> ) ( x =>
						x.GetLinkedServices( false )
							.Concat( x.GetLinkedServices( true ) )
							.SkipNulls( )
							.Select( ( Func<string, ServiceInfo> ) ( y => new ServiceInfo( y ) ) ) ),
							( Func<ServiceInfo, string> ) ( x => x.ServiceName ) )
						.Where( x => x.ServiceName != null )
						.ToArray( );
					// Executable folders of linked database services, lowercased so the later
					// lookup ignores case. Paths with invalid characters are filtered first so
					// Path.GetDirectoryName is not handed characters it rejects, and empty folders
					// are dropped.
					var sqlServerBinCatalogs = services
						.Where( x => _sqlServerNameTemplate.IsMatch( x.ServiceName ) )
						.Select( x => x.ServiceExePath )
						.SkipNulls( )
						.Where( x => x.All( c => !invalidPathChars.Contains( c ) ) )
						.Select( Path.GetDirectoryName )
						.SkipNulls( )
						.Where( x => x != string.Empty )
						.Select( x => x.ToLowerInvariant( ) )
						.ToHashSet( );
					// Adds every service whose executable lives in one of those folders, even if
					// it is not linked to the server's service.
					var t = ServiceInfo.FindServices( x => x.ServiceExePath != null
						&& x.ServiceExePath.All( c => !invalidPathChars.Contains( c ) )
						&& sqlServerBinCatalogs.Contains( Path.GetDirectoryName( x.ServiceExePath )?.ToLowerInvariant( ) ) );
					// Merging can repeat a service, so duplicates by name are removed before
					// recording them.
					services = services
						.Concat( t )
						.Distinct( x => x.ServiceName )
						.ToArray( );
					services.ForEach( addConfKeyToServiceMap );
				}
			}

			var knownServices = servers.Select( x => x.ServiceInfo?.ServiceName ).SkipNulls( ).ToHashSet();
			// Each mapped service that is not already some record's own service becomes a new
			// record listing every key that referenced it. Its ports are the listening ports of
			// its PID, or a single -1 when that PID has none.
			servers.AddRange( confKeyToServiceMap.T2Keys
				.Except( knownServices )
				.Select( x => new ServiceInfo( x ) )
				.Select( x => new ServerConfigurationInfo( confKeyToServiceMap[x.ServiceName].ToArray( ), x, ( openedPortsByProcess.GetDictValueOrDefault( x.Pid )?.Select( y => (int)y.LocalPort ) ?? new[] { -1 } ).Distinct( ).ToArray( ), true ) ) );

			// Closes the refresh opened at the start; all record construction above happens
			// between the two calls.
			ServerConfigurationInfo.EndRefresh();
			var comparer = new ConfigurationKeyInfoComparer( );
			servers.Sort( ( x, y ) => comparer.Compare( x.Key, y.Key ) );
			return servers;
		}
		/// <summary>
		/// A null or empty type list means all five types, in the fixed order below, and the result
		/// keeps that type order.
		/// </summary>
		public static List<ServerConfigurationInfo> GetServersInfosFromRegistry( List<ConfigurationKeyInfo> serversKeys, ServerConfigurationTypes[] serverConfigurationTypes = null )
		{
			var servers = new List<ServerConfigurationInfo>( );
			if ( serverConfigurationTypes.IsNullOrEmpty( ) )
			{
				servers.AddRange( GetServerInfos( serversKeys, ServerConfigurationTypes.ApplicationServer ) );
				servers.AddRange( GetServerInfos( serversKeys, ServerConfigurationTypes.EventsServer ) );
				servers.AddRange( GetServerInfos( serversKeys, ServerConfigurationTypes.FileServer ) );
				servers.AddRange( GetServerInfos( serversKeys, ServerConfigurationTypes.CachingFileServer ) );
				servers.AddRange( GetServerInfos( serversKeys, ServerConfigurationTypes.FileConversionService ) );
			}
			else
			{
				serverConfigurationTypes.ForEach( x => servers.AddRange( GetServerInfos( serversKeys, x ) ) );
			}
			return servers;
		}
		public static void SeparateDocsServersAndClients( ConfigurationKeyInfo[] allDocs, out List<ConfigurationKeyInfo> clients, out List<ConfigurationKeyInfo> servers )
		{
			clients = new List<ConfigurationKeyInfo>( );
			servers = new List<ConfigurationKeyInfo>( );
			foreach ( var product in allDocs )
			{
				var resultMatch = _docsNameTemplate.Match( product.ProductName );
				if ( resultMatch.Success )
				{
					if ( resultMatch.Groups[ 4 ].Success )
					{
						servers.Add( product );
					}
					else
					{
						clients.Add( product );
					}
				}
			}
		}
		/// <summary>
		/// The subsystem subkey is opened only to test that it exists and is disposed at once. The
		/// records are created lazily, when the caller enumerates the result.
		/// </summary>
		private static IEnumerable<ServerConfigurationInfo> GetServerInfos( List<ConfigurationKeyInfo> keys, ServerConfigurationTypes type )
        {
			var subSystemName = GetSubSystemName(type);
			keys = keys
				.Where( x =>
				{
					var subsystem = x.Key.OpenSubKey( subSystemName );
					subsystem?.Dispose( );
					return subsystem != null;
				} )
				.ToList( );
			return keys
				.Select( x => new ServerConfigurationInfo(x, subSystemName, type) );
		}
		/// <summary>
		/// Maps a server type to its registry subkey name; any value outside the five cases throws.
		/// </summary>
		private static string GetSubSystemName( ServerConfigurationTypes type )
		{
			switch ( type )
			{
				case ServerConfigurationTypes.ApplicationServer:
					return "Server";
				case ServerConfigurationTypes.EventsServer:
					return "EventService";
				case ServerConfigurationTypes.FileServer:
					return "FileServer";
				case ServerConfigurationTypes.CachingFileServer:
					return "CachingFileServer";
				case ServerConfigurationTypes.FileConversionService:
					return "FileConversionService";
				default:
					throw new ArgumentOutOfRangeException( nameof( type ), type, null );
			}
		}
		/// <summary>
		/// Port and Service headers come from the shared Strings resources; the other headers come
		/// from this module's Texts.
		/// </summary>
		private static DataRow FormatServer(ServerConfigurationInfo server )
		{
			return new DataRow
			{
				Values =
				{
					{ Texts.ProductName, server.Key.ProductName },
					{ Texts.InstanceName, server.Key.InstanceName },
					{ Strings.Texts.Port, server.Port },
					{ Texts.SQL_Server, server.SqlServer },
					{ Texts.DataBase, server.Database },
					{ Texts.InstalledVersion, server.Key.Version },
					{ Texts.ExeVersion, server.Process.ExeVersion },
					{ Texts.Language, server.Key.Language },
					{ Strings.Texts.Service, server.ServiceInfo?.ServiceName },
					{ Texts.SetupPath, server.Key.SetupDirectory },
					{ Texts.ExePath, server.Process.ServiceExePath }
				}
			};
		}
		/// <summary>
		/// Clients get only the four columns read from their configuration key.
		/// </summary>
		private static DataRow FormatClient(ClientConfigurationInfo client )
		{
			return new DataRow
			{
				Values =
				{
					{ Texts.ProductName, client.Key.ProductName },
					{ Texts.InstalledVersion, client.Key.Version },
					{ Texts.Language, client.Key.Language },
					{ Texts.SetupPath, client.Key.SetupDirectory }
				}
			};
		}
	}
}
