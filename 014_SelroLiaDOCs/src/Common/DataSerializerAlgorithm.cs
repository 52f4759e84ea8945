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
    }
}
