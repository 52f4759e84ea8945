/*
 * Carries an encrypted session id in gRPC metadata under one binary key; the "-bin" suffix marks a
 * binary value in gRPC. Ids are encrypted and decrypted with AesOldHelper using a fixed string
 * key, and the helpers append, replace or read that single entry.
 */
namespace SelroLia.DOCs.GRPC.Communication;

using System.Linq;

using global::Grpc.Core;

using SelroLia.DOCs.Common.Encryption;
using SelroLia.DOCs.Common.Helpers;

internal static class SessionManager
{
    private const string _sessionKey = "tds-bin";
    private static readonly string _tds = "SESSION_KEY_PLACEHOLDER";

    public static byte[] Encrypt(string sessionId) => AesOldHelper.EncryptBytes(sessionId, _tds);

    public static void AppendSession(Metadata metadata, byte[]? sessionKey)
    {
        if (sessionKey == null)
        {
            return;
        }

        // Append keeps an existing entry, so the first session written wins.
        if (metadata.Any(p => p.Key == _sessionKey))
        {
            return;
        }

        metadata.Add(_sessionKey, sessionKey);
    }

    public static void ReplaceSession(Metadata metadata, byte[]? sessionKey)
    {
        var entry = metadata.FirstOrDefault(p => p.Key == _sessionKey);

        if (entry != null)
        {
            metadata.Remove(entry);
        }
        metadata.Add(_sessionKey, sessionKey);
    }

    public static byte[]? GetSession(Metadata metadata) => metadata.FirstOrDefault(h => h.Key == _sessionKey)?.ValueBytes;

    public static string? GetSessionId(byte[] bytes) => AesOldHelper.DecryptBytes(bytes, _tds);

    /// <summary>
    /// Skips decryption when the incoming bytes equal the cached bytes and returns the cached id.
    /// Otherwise it decrypts and returns the new bytes to be cached next. Metadata without the
    /// entry yields two nulls.
    /// </summary>
    public static (string? SessionId, byte[]? SessionBytes) GetSession(Metadata metadata, string? cacheId, byte[]? cacheBytes)
    {
        var bytes = metadata.FirstOrDefault(h => h.Key == _sessionKey)?.ValueBytes;

        if (bytes == null)
        {
            return (default, default);
        }

        if (cacheBytes != null
            && StreamHelper.EqualBytesLongUnrolled(bytes, cacheBytes))
        {
            return (cacheId, cacheBytes);
        }

        return (AesOldHelper.DecryptBytes(bytes, _tds), bytes);
    }
}
