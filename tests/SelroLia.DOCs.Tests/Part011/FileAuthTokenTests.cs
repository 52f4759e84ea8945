/*
 * Signs file auth token data for a client and service over a content buffer, then checks
 * verification. A token verifies against an equal AuthInfo and a copy of the same bytes. It fails
 * with AuthenticationException once the content, the expiration date or the service name differs.
 */
using System;
using System.Text;
using SelroLia.DOCs.AuthenticationService.Contract;
using Xunit;

namespace SelroLia.DOCs.Tests.Part011
{
    public class FileAuthTokenTests
    {
        private static readonly AuthInfo Info = new AuthInfo("client-1", "FileServer");
        private static readonly byte[] Content = Encoding.UTF8.GetBytes("storage=1;file=42");

        /// <summary>
        /// Each call gives a new RequestId, with expiration five minutes after the request time.
        /// </summary>
        private static FileAuthTokenData SignedToken()
        {
            var data = new FileAuthTokenData
            {
                RequestDate = new DateTime(2026, 1, 1, 10, 0, 0, DateTimeKind.Utc),
                ExpirationDate = new DateTime(2026, 1, 1, 10, 5, 0, DateTimeKind.Utc),
                RequestId = Guid.NewGuid(),
            };
            data.Sign(Info, Content);
            return data;
        }

        [Fact]
        public void SignedTokenVerifiesWithSameRequest()
        {
            var token = new FileAuthToken(Info.Client, SignedToken());

            // The signature is 32 bytes. Verification uses new, equal objects rather than the
            // signed ones, so values are compared, not references.
            Assert.Equal(32, token.AuthTokenData.Signature.Length);
            token.AuthTokenData.Verify(new AuthInfo("client-1", "FileServer"), (byte[])Content.Clone());
        }

        [Fact]
        public void TamperedTokenFailsVerification()
        {
            var changedContent = SignedToken();
            // Content, expiry and service are each changed alone, showing that each one is covered
            // by the signature.
            Assert.Throws<AuthenticationException>(() => changedContent.Verify(Info, Encoding.UTF8.GetBytes("storage=1;file=43")));

            var changedExpiry = SignedToken();
            changedExpiry.ExpirationDate = changedExpiry.ExpirationDate.AddHours(1);
            Assert.Throws<AuthenticationException>(() => changedExpiry.Verify(Info, Content));

            var otherService = SignedToken();
            Assert.Throws<AuthenticationException>(() => otherService.Verify(new AuthInfo("client-1", "AppServer"), Content));
        }
    }
}
