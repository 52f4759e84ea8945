/*
 * Carries the client and destination service names as a data contract; FileAuthTokenData folds
 * both into the bytes it hashes.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.AuthenticationService.Contract
{
	[DataContract]
	public class AuthInfo
	{
		public AuthInfo(string client, string destinationService)
		{
			Client = client;
			DestinationService = destinationService;
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual string DestinationService { get; set; }
		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual string Client { get; set; }
	}
}
