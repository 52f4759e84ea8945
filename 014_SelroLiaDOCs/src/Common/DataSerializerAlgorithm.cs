namespace SelroLia.DOCs.Common
{
    /// <summary>
    /// Default is zero. The other two members select the libraries named above.
    /// </summary>
    public enum DataSerializerAlgorithm
    {
        Default = 0,

        /// <summary>
        /// https://github.com/protobuf-net/protobuf-net
        /// </summary>
        Protobuf = 1,

        /// <summary>
        /// https://github.com/neuecc/ZeroFormatter
        /// </summary>
        ZeroFormatter = 2,

        // No algorithm chosen: the same value as Default (callers test for either name).
        None = Default,
        Text = 3,
        SystemBinary = 4,
        XmlFxc = 5,
        MessagePack = 6,
        Json = 7,
    }
}
