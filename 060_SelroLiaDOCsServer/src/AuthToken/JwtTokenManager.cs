/*
 * Issues and checks HMAC-SHA256 signed JWTs that carry a user GUID as the name identifier claim,
 * with an optional AES-encrypted JSON payload. The signing key and the payload key are read lazily
 * from ApplicationServerService.Config and cached in static fields. When a configured value is
 * empty, a random key is made instead and kept only in memory. GenerateAuthToken produces tokens,
 * and ValidateToken checks signature and expiry before it returns the user id. GetUserGuid and
 * GetSensitiveData only parse the token.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Reflection;
using System.Security.Claims;
using System.Text;

using Microsoft.IdentityModel.Tokens;

using Newtonsoft.Json;

using SelroLia.DOCs.Common.Encryption;
using SelroLia.DOCs.Common.Helpers.Configuration;

namespace SelroLia.DOCs.Server.AuthToken;

internal static class JwtTokenManager
{
	/// <summary>
	/// Read once, at type initialization, from the entry assembly's configuration. A value of 30
	/// makes each token expire 30 minutes after it is created.
	/// </summary>
	private static int _minutesOfAccessTokenValidity  = new ConfigurationManagerHelper(Assembly.GetEntryAssembly())
		.GetInt32Setting("MinutesOfAccessTokenValidity");
	private static string _tokenSecretKey = string.Empty;
	private static string _sensitiveDataSecretKey = string.Empty;
	private static readonly string _sensitiveDataString = "sensitivedata";

	public static string GenerateAuthToken(Guid userGuid)
	{
		return GenerateAccessToken(userGuid);
	}

	private static string GenerateAccessToken(Guid userGuid, object sensitiveData = null)
	{
		var keyString = GetTokenSecretKey();
		// The key is the ASCII bytes of the key string, so ValidateToken has to build it the same
		// way to verify signatures.
		var key = new SymmetricSecurityKey(Encoding.ASCII.GetBytes(keyString));
		var tokenHandler = new JwtSecurityTokenHandler();
		var claims = new List<Claim>();

		// The handler writes ClaimTypes.NameIdentifier under the short name "nameid", which is the
		// claim type that ValidateToken and GetUserGuid look up.
		claims.Add(new Claim(ClaimTypes.NameIdentifier, userGuid.ToString()));

		// The payload is serialized to JSON and encrypted with the separate sensitive-data key;
		// GetSensitiveData reverses both steps.
		if (sensitiveData != null)
		{
			string encryptedData = AESHelper.Encrypt(JsonConvert.SerializeObject(sensitiveData), GetSensitiveDataSecretKey());
			claims.Add(new Claim(_sensitiveDataString, encryptedData));
		}

		var tokenDescriptor = new SecurityTokenDescriptor
		{
			Subject = new ClaimsIdentity(claims),
			Expires = DateTime.UtcNow.AddMinutes(_minutesOfAccessTokenValidity),
			SigningCredentials = new SigningCredentials(key, SecurityAlgorithms.HmacSha256Signature)
		};
		var token = (JwtSecurityToken)tokenHandler.CreateToken(tokenDescriptor);

		return tokenHandler.WriteToken(token);
	}

	private static string GetTokenSecretKey()
	{
		if (!string.IsNullOrEmpty(_tokenSecretKey))
			return _tokenSecretKey;

		_tokenSecretKey = ApplicationServerService.Config.TokenSeed;

		if (string.IsNullOrEmpty(_tokenSecretKey))
		{
			// Three GUID strings give 108 ASCII characters, so the key is 108 bytes. The key lives
			// only in this field, so tokens signed with it validate only within the same process.
			_tokenSecretKey = Guid.NewGuid().ToString() + Guid.NewGuid().ToString() + Guid.NewGuid().ToString();
		}

		return _tokenSecretKey;
	}

	private static string GetSensitiveDataSecretKey()
	{
		if (!string.IsNullOrEmpty(_sensitiveDataSecretKey))
			return _sensitiveDataSecretKey;

		_sensitiveDataSecretKey = ApplicationServerService.Config.SensitiveDataKey;

		if (string.IsNullOrEmpty(_sensitiveDataSecretKey))
		{
			_sensitiveDataSecretKey = Guid.NewGuid().ToString() + Guid.NewGuid().ToString() + Guid.NewGuid().ToString();
		}

		return _sensitiveDataSecretKey;
	}

	public static string ValidateToken(string token)
	{
		var keyString = GetTokenSecretKey();
		var key = new SymmetricSecurityKey(Encoding.ASCII.GetBytes(keyString));
		var tokenHandler = new JwtSecurityTokenHandler();
		// Throws when the signature or lifetime check fails; issuer and audience are not checked.
		// Lifetime is decided by LifetimeValidator below instead of the handler's own check.
		tokenHandler.ValidateToken(token, new TokenValidationParameters
		{
			ValidateIssuerSigningKey = true,
			ValidateIssuer = false,
			ValidateAudience = false,
			IssuerSigningKey = key,
			ValidateLifetime = true,
			LifetimeValidator = LifetimeValidator
		}, out SecurityToken validatedToken);

		var jwtToken = (JwtSecurityToken)validatedToken;

		var userGuid = jwtToken.Claims.First(claim => claim.Type == "nameid").Value;

		return userGuid;
	}

	public static Guid GetUserGuid(string token)
	{
		var tokenHandler = new JwtSecurityTokenHandler();
		// ReadToken only parses the token; unlike ValidateToken, it checks neither signature nor
		// expiry. A nameid value that is not a GUID gives Guid.Empty, while a missing claim makes
		// First throw.
		var securityToken = (JwtSecurityToken)tokenHandler.ReadToken(token);

		if (!Guid.TryParse(securityToken.Claims.First(claim => claim.Type == "nameid").Value, out Guid userGuid))
			return Guid.Empty;

		return userGuid;
	}

	public static T GetSensitiveData<T>(string token)
	{
		var tokenHandler = new JwtSecurityTokenHandler();
		var securityToken = (JwtSecurityToken)tokenHandler.ReadToken(token);

		string encryptedData = securityToken.Claims.FirstOrDefault(claim => claim.Type == _sensitiveDataString)?.Value;

		// A token without the sensitive-data claim gives default(T), which is null for reference
		// types.
		if (string.IsNullOrEmpty(encryptedData))
			return default;

		return JsonConvert.DeserializeObject<T>(AESHelper.Decrypt(encryptedData, GetSensitiveDataSecretKey()));
	}

	private static bool LifetimeValidator(DateTime? notBefore, DateTime? expires, SecurityToken tokenToValidate,
		TokenValidationParameters param)
	{
		// Only the expiry is checked, against UTC now and with no tolerance. notBefore is ignored,
		// and a token without an expiry is rejected.
		if (expires != null)
		{
			return expires > DateTime.UtcNow;
		}

		return false;
	}
}
