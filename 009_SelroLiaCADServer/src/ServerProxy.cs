/*
 * Wraps the IServer channel. Each operation is forwarded unchanged, and a server fault carrying
 * FaultData is rethrown as an ApplicationException whose message joins the fault's messages.
 * Connection and Model.Document call it for every server operation. Other exceptions from the
 * channel, such as communication errors, pass through unchanged. IsAvailable reports whether the
 * channel can still be used.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.ServiceModel;
using SelroLia.CAD.Server.Contract;
using Contract = SelroLia.CAD.Server.Contract;

namespace SelroLia.CAD.Server
{
    class ServerProxy : IServer
    {
        /// <summary>
        /// Channel returned by ServerClient; it is cast to ICommunicationObject for state checks.
        /// </summary>
        IServer _server;

        /// <summary>
        /// Connection that owns this proxy, set once at construction.
        /// </summary>
        public Connection Connection { get; private set; }

        internal ServerProxy( IServer server, Connection connection )
        {
            _server = server;
            Connection = connection;
        }

        public bool IsAvailable
        {
            // Created counts as available because a new channel stays in Created until it is
            // opened, so a fresh proxy reports true. Faulted, Closing and Closed report false.
            get { return ( (ICommunicationObject)_server ).State == CommunicationState.Opened || ( (ICommunicationObject)_server ).State == CommunicationState.Created; }
        }

        static string ConvertFault( FaultException<FaultData> ex )
        {
            // Joins the messages with Environment.NewLine: ["Not found", "Handle 3"] become those
            // two texts on separate lines.
            return string.Join( Environment.NewLine, ex.Detail.Messages.ToArray() );
        }

        /// <summary>
        /// Every operation below follows this pattern: forward the call and convert only
        /// FaultException&lt;FaultData&gt;, so server-reported errors reach the caller as one
        /// exception type.
        /// </summary>
        public Version GetVersion()
        {
            try
            {
                return _server.GetVersion();
            }
            catch ( FaultException<FaultData> fault )
            {
                throw new ApplicationException( ConvertFault( fault ) );
            }
        }

        public int GetActiveDocument()
        {
            try
            {
                // Returns the raw handle; Connection treats 0 as no document.
                return _server.GetActiveDocument();
            }
            catch ( FaultException<FaultData> fault )
            {
                throw new ApplicationException( ConvertFault( fault ) );
            }
        }

        public int CreateNewDocument( string prototype )
        {
            try
            {
                return _server.CreateNewDocument( prototype );
            }
            catch ( FaultException<FaultData> fault )
            {
                throw new ApplicationException( ConvertFault( fault ) );
            }
        }

        public int OpenDocument( string fileName, bool visible, bool readOnly )
        {
            try
            {
                return _server.OpenDocument( fileName, visible, readOnly );
            }
            catch ( FaultException<FaultData> fault )
            {
                throw new ApplicationException( ConvertFault( fault ) );
            }
        }
        /// <summary>
        /// Takes the same parameters as OpenDocument and differs only in which server operation it
        /// calls.
        /// </summary>
        public int OpenAsDocument(string fileName, bool visible, bool readOnly)
        {
            try
            {
                return _server.OpenAsDocument(fileName, visible, readOnly);
            }
            catch (FaultException<FaultData> fault)
            {
                throw new ApplicationException(ConvertFault(fault));
            }
        }

        public void CloseDocument( int handle )
        {
            try
            {
                _server.CloseDocument( handle );
            }
            catch ( FaultException<FaultData> ex )
            {
                throw new ApplicationException( ConvertFault( ex ) );
            }
        }

        public void Print( int handle, bool showDialog )
        {
            try
            {
                _server.Print( handle, showDialog );
            }
            catch ( FaultException<FaultData> ex )
            {
                throw new ApplicationException( ConvertFault( ex ) );
            }
        }

        public void SaveDocument( int handle, string fileName )
        {
            try
            {
                // fileName is null for a plain save coming from Document.Save.
                _server.SaveDocument( handle, fileName );
            }
            catch ( FaultException<FaultData> ex )
            {
                throw new ApplicationException( ConvertFault( ex ) );
            }
        }

        public void ExportDocument( int handle, string fileName, string exportToClassName, List<string> properties )
        {
            try
            {
                // properties is null when the export context never created its property list.
                _server.ExportDocument( handle, fileName, exportToClassName, properties );
            }
            catch ( FaultException<FaultData> ex )
            {
                throw new ApplicationException( ConvertFault( ex ) );
            }
        }

        public List<String> GetDocumentVariablesValues( Int32 handle )
        {
            try
            {
                // Each string has the form "name=value" and is parsed by
                // Document.GetVariablesValues.
                return _server.GetDocumentVariablesValues( handle );
            }
            catch ( FaultException<FaultData> fault )
            {
                throw new ApplicationException( ConvertFault( fault ) );
            }
        }

        public void SetDocumentVariablesValues( Int32 handle, List<String> values )
        {
            try
            {
                // Receives strings that Document.SetVariablesValues built as "name=value".
                _server.SetDocumentVariablesValues( handle, values );
            }
            catch ( FaultException<FaultData> ex )
            {
                throw new ApplicationException( ConvertFault( ex ) );
            }
        }

        public List<String> GetCaeStudies( Int32 handle )
        {
            try
            {
                return _server.GetCaeStudies( handle );
            }
            catch ( FaultException<FaultData> fault )
            {
                throw new ApplicationException( ConvertFault( fault ) );
            }
        }

        public bool SolveCaeStudy( Int32 handle, String name )
        {
            try
            {
                // The boolean result goes back unchanged to Document.SolveCaeStudy.
                return _server.SolveCaeStudy( handle, name );
            }
            catch ( FaultException<FaultData> fault )
            {
                throw new ApplicationException( ConvertFault( fault ) );
            }
        }

        public bool CreateCaeStudyReport( Int32 handle, String name, String path )
        {
            try
            {
                return _server.CreateCaeStudyReport( handle, name, path );
            }
            catch ( FaultException<FaultData> fault )
            {
                throw new ApplicationException( ConvertFault( fault ) );
            }
        }

        public Contract.Rest.Response CallPluginRestService( string pluginName, Contract.Rest.Request request )
        {
            try
            {
                // May return null; both Connection overloads handle that case.
                return _server.CallPluginRestService( pluginName, request );
            }
            catch ( FaultException<FaultData> fault )
            {
                throw new ApplicationException( ConvertFault( fault ) );
            }
        }
    }
}
