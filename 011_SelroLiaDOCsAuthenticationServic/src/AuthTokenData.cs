/*
 * Data contract holding an access token, a refresh token and a refresh-token lifetime; both token
 * strings start empty rather than null.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.AuthenticationService.Contract
{
	[DataContract]
	public class AuthTokenData
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual string AccessToken { get; set; } = string.Empty;

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual string RefreshToken { get; set; } = string.Empty;

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual long RefreshTokenLifetime { get; set; }
	}
}
