/*
 * Turns a token string into a user Guid.
 */
using System;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Authorization
{
    public interface IJwtTokenManager
    {
        Guid GetUserGuid(string token);
    }
}
