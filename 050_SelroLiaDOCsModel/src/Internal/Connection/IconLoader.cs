/*
 * Fetches an object's icon bytes of a given type through the connection's server, and skips the
 * call for object ids below 1.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Model.Internal.Connection
{
  internal static class IconLoader
  {
    public static byte[] Load(ServerConnection connection, IconType type, int objectId)
    {
      // An id of 0 or less gives null here, not the empty array that LoadAsync returns.
      return objectId >= 1 ?
        connection.Server.GetIcon(type, objectId) :
        null;
    }

    public static ValueTask<byte[]> LoadAsync(ServerConnection connection, IconType type, int objectId, CancellationToken token)
    {
      if (objectId < 1)
      {
        return new ValueTask<byte[]>(Array.Empty<byte>());
      }

      return connection.Server.GetIconAsync(type, objectId, token);
    }
  }
}
