namespace SelroLia.DOCs.Common
{

    /// <summary>
    /// Determines the operation to perform on a element
    /// </summary>
    public enum Operation
    {
        /// <summary>
        /// The element is deleted
        /// </summary>
        DELETE,

        /// <summary>
        /// The element is inserted
        /// </summary>
        INSERT,
        
        /// <summary>
        /// The element is unchanged
        /// </summary>
        EQUAL
    }
}
