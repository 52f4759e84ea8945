namespace SelroLia.DOCs.Model
{
    using SelroLia.DOCs.Model.Configuration;

    /// <summary>
    /// Reads an object back from its XML text through <see cref="XmlSerializerManager"/>, in the
    /// form the log descriptions and search queries call it (<c>xml.Deserialize&lt;T&gt;()</c>).
    /// </summary>
    /// <remarks>
    /// Declared in SelroLia.DOCs.Model so that every namespace under it sees the extension without a
    /// using directive. Null, empty or blank text gives default(T).
    /// </remarks>
    public static class XmlStringExtensions
    {
        /// <summary>
        /// Without a connection: for XML whose types read nothing from the server connection.
        /// </summary>
        public static T Deserialize<T>(this string xml)
        {
            return XmlSerializerManager.Deserialize<T>(xml, (ServerConnection)null);
        }

        public static T Deserialize<T>(this string xml, ServerConnection connection, bool registerType = true)
        {
            return XmlSerializerManager.Deserialize<T>(xml, connection, registerType);
        }
    }
}
