/*
 * Two-state choice with explicit numbers; Parameter, at 0, is the default.
 */
namespace SelroLia.DOCs.Model.Configuration.ControlSettings
{
    public enum CalculationValueType
    {
        Parameter = 0,
        Calculate = 1
    }
}
