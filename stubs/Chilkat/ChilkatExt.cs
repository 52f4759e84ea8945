// Stand-in for Chilkat .NET: the product's files import the namespace ChilkatExt.Imap but use no
// type of it. A namespace exists in an assembly only through a type, hence this empty marker.
namespace ChilkatExt.Imap
{
    internal static class NamespaceMarker
    {
    }
}
