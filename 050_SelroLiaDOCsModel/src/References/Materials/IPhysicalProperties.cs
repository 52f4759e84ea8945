/*
 * Read-only physical properties of a material, each a double, from Density to ThermalConductivity;
 * the interface fixes no units.
 */
namespace SelroLia.DOCs.Model.References.Materials
{
    public interface IPhysicalProperties
    {
        double Density { get; }
        double Stress { get; }
        double CompressionLimit { get; }
        double YieldStrength { get; }
        double SpecificHeat { get; }
        double Elasticity { get; }
        double Puasson { get; }
        double Expansion { get; }
        double ThermalConductivity { get; }
    }
}
