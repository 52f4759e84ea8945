/*
 * Pairs a client name with its FileAuthTokenData so both travel as one serialized data contract,
 * with the client serialized first.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.AuthenticationService.Contract
{
	[DataContract]
	public class FileAuthToken
	{
		public FileAuthToken(string client, FileAuthTokenData authTokenData)
		{
			Client = client;
			AuthTokenData = authTokenData;
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual string Client { get; set; }
		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual FileAuthTokenData AuthTokenData { get; set; }
	}
}
