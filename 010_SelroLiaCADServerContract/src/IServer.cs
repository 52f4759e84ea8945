/*
 * Defines the session-based duplex contract that a client uses to drive a CAD application.
 * Creating or opening a document returns an integer handle, and later calls pass that handle to
 * act on the document. Every operation can fail with a FaultData fault. The callback contract lets
 * the server call ServerExited on the client. CallPluginRestService passes a Request to a named
 * plugin and returns a Response.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using SelroLia.CAD.Server.Contract.Rest;

namespace SelroLia.CAD.Server.Contract
{
    /// <summary>
    /// A session is required because the callback contract makes the channel duplex, and the
    /// handles returned here are meaningful only within that session.
    /// </summary>
    [ServiceContract(
        Namespace = "http://SelroLia.CAD.Server",
        CallbackContract = typeof(IServerCallback),
        SessionMode = SessionMode.Required )]
    public interface IServer
    {
        [OperationContract]
        [FaultContract( typeof( FaultData ) )]
        Version GetVersion();

        [OperationContract]
        [FaultContract( typeof( FaultData ) )]
        int GetActiveDocument();

        /// <summary>
        /// The returned handle is the value that CloseDocument, SaveDocument, Print and the other
        /// handle-taking operations expect.
        /// </summary>
        [OperationContract]
        [FaultContract( typeof( FaultData ) )]
        int CreateNewDocument( string prototype );

        [OperationContract]
        [FaultContract( typeof( FaultData ) )]
        int OpenDocument( string fileName, bool visible, bool readOnly );

        [OperationContract]
        [FaultContract( typeof( FaultData ) )]
        int OpenAsDocument( string fileName, bool visible, bool readOnly );

        [OperationContract]
        [FaultContract( typeof( FaultData ) )]
        void CloseDocument( int handle );

        [OperationContract]
        [FaultContract( typeof( FaultData ) )]
        void SaveDocument( int handle, string fileName );

        [OperationContract]
        [FaultContract( typeof( FaultData ) )]
        void Print( int handle, bool showDialog );

        [OperationContract]
        [FaultContract( typeof( FaultData ) )]
        void ExportDocument( int handle, string fileName, string exportToClassName, List<string> properties );

        /// <summary>
        /// These values are plain strings, with no names attached.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(FaultData))]
        List<string> GetDocumentVariablesValues(int handle);

        [OperationContract]
        [FaultContract(typeof(FaultData))]
        void SetDocumentVariablesValues(int handle, List<string> values);
        
        [OperationContract]
        [FaultContract( typeof( FaultData ) )]
        List<String> GetCaeStudies( int handle );
        
        [OperationContract]
        [FaultContract( typeof( FaultData ) )]
        Boolean SolveCaeStudy( int handle, String name );

        [OperationContract]
        [FaultContract(typeof(FaultData))]
        Boolean CreateCaeStudyReport(int handle, String name, String path);

        /// <summary>
        /// The outcome is reported in Response.Status as one of the ResponseStatus values, not as a
        /// fault.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(FaultData))]
        Response CallPluginRestService(string pluginName, Request request);
    }

    /// <summary>
    /// The client implements this interface, and the server calls it back over the session's duplex
    /// channel.
    /// </summary>
    public interface IServerCallback
    {
        [OperationContract]
        [FaultContract( typeof( FaultData ) )]
        void ServerExited();
    }
}
