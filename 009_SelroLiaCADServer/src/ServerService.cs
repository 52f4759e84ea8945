/*
 * Finds or launches the CAD host process and then opens a duplex WCF named-pipe channel to its
 * server contract. Connect(connection, startIfAbsent) first runs WaitForProcess, which treats an
 * existing named event as proof that the host is running. Otherwise it locates the newest
 * registered install through FindInstalledCAD and ScanRegistryKeyForInstalledCAD, starts the
 * executable, and waits for that event to be signalled. Only after that does the private Connect
 * build the endpoint and wrap the channel in a ServerProxy.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Discovery;
using System.Threading;
using SelroLia.CAD.Server.Contract;

namespace SelroLia.CAD.Server
{
    class ServerService
    {
        /// <summary>
        /// Returns null only when the host is not running and startIfAbsent is false; launch or
        /// lookup failures surface as ApplicationException.
        /// </summary>
        internal static ServerProxy Connect( Connection connection, bool startIfAbsent )
        {
            if ( !WaitForProcess( startIfAbsent ) )
                return null;

            return Connect( connection );
        }

        private static bool WaitForProcess( bool startIfAbsent )
        {
            bool createdNew;
            // The named event is the cross-process marker: if another process already created it,
            // createdNew is false and the host is assumed to be up.
            using ( EventWaitHandle waitHandle = new EventWaitHandle( false, EventResetMode.ManualReset, "SelroLia.CAD.Server.StartEvent", out createdNew ) )
            {
                if ( !createdNew )
                    return true;

                // This handle was just created, so no host exists; without permission to start
                // one, the caller gets null.
                if ( !startIfAbsent )
                    return false;

                string path = FindInstalledCAD();

                if ( path == null )
                    throw new ApplicationException( "T-FLEX CAD не найден" );

                string fileName = Path.Combine( path, "SelroLiaCad.exe" );
                // Falls back to the second executable name when the first is absent from the
                // install folder; the second file's existence is not checked.
                if ( !File.Exists( fileName ) )
                    fileName = Path.Combine( path, "JalratixCad.exe" );

                waitHandle.Reset();

                DateTime startTime = DateTime.Now;

                using ( Process process = Process.Start( fileName ) )
                {
                    TimeSpan timeout = TimeSpan.FromMinutes( 2 );
                    TimeSpan waitInterval = TimeSpan.FromSeconds( 1 );

                    // Polls once a second so a crashed process or the two-minute limit is noticed;
                    // e.g. a start that has not signalled after 121 seconds throws even though the
                    // process is alive.
                    while ( !waitHandle.WaitOne( waitInterval, false ) )
                    {
                        if ( process.HasExited || DateTime.Now - startTime > timeout )
                            throw new ApplicationException( "Ошибка запуска T-FLEX CAD" );
                    }
                }
            }
            return true;
        }

        private static String FindInstalledCAD()
        {
            string path = null;
            Version version = null;

            // A 64-bit process sees the 32-bit registry view only through Wow6432Node, so both
            // views are scanned. Path and version carry over, so the newest install from either
            // view wins.
            if ( IntPtr.Size == 8 )
            {
                using ( RegistryKey companyKey = Registry.LocalMachine.OpenSubKey( @"SOFTWARE\Wow6432Node\IxviVel", RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.ExecuteKey ) )
                {
                    ScanRegistryKeyForInstalledCAD( ref path, ref version, companyKey );
                }
            }

            using ( RegistryKey companyKey = Registry.LocalMachine.OpenSubKey( @"SOFTWARE\IxviVel", RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.ExecuteKey ) )
            {
                ScanRegistryKeyForInstalledCAD( ref path, ref version, companyKey );
            }

            return path;
        }

        /// <summary>
        /// Walks company\product\version subkeys, keeping the highest parseable SetupProductVersion
        /// whose SetupHelpPath folder contains the proxy DLL; path and version stay unchanged if
        /// nothing qualifies.
        /// </summary>
        private static void ScanRegistryKeyForInstalledCAD( ref string path, ref Version version, RegistryKey companyKey )
        {
            if ( companyKey == null )
                return;

            foreach ( string productKeyName in companyKey.GetSubKeyNames() )
            {
                using ( RegistryKey productKey = companyKey.OpenSubKey( productKeyName ) )
                {
                    foreach ( string versionKeyName in productKey.GetSubKeyNames() )
                    {
                        using ( RegistryKey versionKey = productKey.OpenSubKey( versionKeyName ) )
                        {
                            object setupProductVersion = versionKey.GetValue( "SetupProductVersion" );
                            if ( setupProductVersion == null )
                                continue;

                            Version productVersion;
                            if ( !Version.TryParse( setupProductVersion.ToString(), out productVersion ) )
                                continue;

                            // The comparison is strict, so an equal version found later does not
                            // replace the earlier one. A newer entry that fails the checks below
                            // leaves the older result in place.
                            if ( version == null || productVersion > version )
                            {
                                object setupHelpPath = versionKey.GetValue( "SetupHelpPath" );
                                if ( setupHelpPath == null )
                                    continue;

                                string helpPath = setupHelpPath.ToString();
                                if ( !File.Exists( Path.Combine( helpPath, "SelroLia.CAD.Server.Proxy.dll" ) ) )
                                    continue;

                                path = helpPath;
                                version = productVersion;
                            }
                        }
                    }
                }
            }
        }

        private static ServerProxy Connect( Connection connection )
        {
            // Дескриптор

            NetNamedPipeBinding binding = new NetNamedPipeBinding();
            binding.ReceiveTimeout = TimeSpan.MaxValue;
            // The quota is 200 × 1024 × 1024 = 209,715,200 bytes, applied to every reader and
            // buffer limit so large transfers are not rejected.
            binding.ReaderQuotas.MaxArrayLength = 200 * 1024 * 1024;
            binding.ReaderQuotas.MaxBytesPerRead = 200 * 1024 * 1024;
            binding.ReaderQuotas.MaxStringContentLength = 200 * 1024 * 1024;
            binding.MaxBufferPoolSize = 200 * 1024 * 1024;
            binding.MaxBufferSize = 200 * 1024 * 1024;
            binding.MaxReceivedMessageSize = 200 * 1024 * 1024;

            // DynamicEndpoint resolves the service address through WCF discovery for the IServer
            // contract rather than a fixed pipe URI.
            DynamicEndpoint endpoint = new DynamicEndpoint( ContractDescription.GetContract( typeof( IServer ) ), binding );

            ServerCallback callback = new ServerCallback( connection );

            ServerClient serverClient = new ServerClient( new InstanceContext( callback ), endpoint );
            // Both Faulted and Closed go to the same callback handler, so any end of the channel
            // reaches the connection.
            serverClient.InnerChannel.Faulted += callback.ServerCallbackFaulted;
            serverClient.InnerChannel.Closed += callback.ServerCallbackFaulted;
            serverClient.InnerChannel.OperationTimeout = TimeSpan.FromHours( 2 );

            // Spins in 10 ms steps while the channel reports Opening, so the proxy is not handed a
            // channel that is still opening.
            while ( serverClient.InnerChannel.State == CommunicationState.Opening )
            {
                Thread.Sleep( 10 );
            }

            return new ServerProxy( serverClient.Channel, connection );
        }
    }
}
