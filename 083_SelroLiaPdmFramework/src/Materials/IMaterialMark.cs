namespace SelroLia.PdmFramework.Materials
{
    /// <summary>
    ///     Обертка для DbAdmin.IMaterialMark
    /// </summary>
    public interface IMaterialMark
    {
        /// <summary>
        /// Opens a selection and returns the physical properties the user picks.
        /// </summary>
        IPDMPhysicalProperties SelectPhysicalProperties();
    }
}
