using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Which server application answered a connection (ConnectionResult.Server). The server names
	/// itself DocsServer or, in ApplicationServer, DatabaseServer: both are the full server. Demo is
	/// a demonstration server.
	/// </summary>
	[DataContract]
	public enum ServerType
	{
		[EnumMember]
		DocsServer = 0,
		[EnumMember]
		DatabaseServer = DocsServer,
		[EnumMember]
		Demo = 1
	}
}
