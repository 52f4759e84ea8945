/*
 * Holds the access and refresh tokens from a login, plus an extension that turns
 * RefreshTokenLifetime, read as a Unix-seconds moment, into the time left from now.
 */
using System;

namespace SelroLia.DOCs.Model
{
	public class AuthToken
	{
		internal AuthToken( string accessToken, string refreshToken, long refreshTokenLifetime )
		{
			AccessToken = accessToken;
			RefreshToken = refreshToken;
			RefreshTokenLifetime = refreshTokenLifetime;
		}

		public string AccessToken { get; }

		public string RefreshToken { get; }

		public long RefreshTokenLifetime { get; }
	}

	public static class AuthTokenExtensions
	{
		public static TimeSpan GetExpirationTime( this AuthToken authToken )
		{
			if ( authToken == null )
				throw new ArgumentNullException( nameof( authToken ) );

			// For example, lifetime 1000 at now 940 gives 60 seconds; at now 1010 the result is
			// -10, which falls through to a zero TimeSpan.
			long refreshTokenLifetime = authToken.RefreshTokenLifetime - DateTimeOffset.Now.ToUnixTimeSeconds();

			if ( refreshTokenLifetime >= 0 )
				return TimeSpan.FromSeconds( refreshTokenLifetime );

			return new TimeSpan();
		}
	}
}
