namespace SelroLia.PdmFramework.TechnicalRequirements
{
    /// <summary>
    /// An object that technical requirements can be attached to (see ITechnicalRequirementService).
    /// </summary>
    public interface ITechnicalRequirementSupport
    {
    }
}
