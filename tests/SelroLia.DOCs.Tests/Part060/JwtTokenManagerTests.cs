using System;
using Microsoft.IdentityModel.Tokens;
using SelroLia.DOCs.Server.AuthToken;
using Xunit;

namespace SelroLia.DOCs.Tests.Part060
{
    public class JwtTokenManagerTests
    {
        // A client that signed in gets a token; on the next connection the server takes the user
        // back from it, and refuses a token whose signature does not match its key.
        [Fact]
        public void IssuedTokenValidatesToItsUser_AndATamperedOneIsRefused()
        {
            var user = Guid.NewGuid();

            string token = JwtTokenManager.GenerateAuthToken(user);

            Assert.Equal(user.ToString(), JwtTokenManager.ValidateToken(token));
            Assert.Equal(user, JwtTokenManager.GetUserGuid(token));

            string[] parts = token.Split('.');
            string forged = parts[0] + "." + parts[1] + "." + new string('A', parts[2].Length);
            Assert.ThrowsAny<SecurityTokenException>(() => JwtTokenManager.ValidateToken(forged));
        }
    }
}
