/*
 * Read-only look of a material: a name, four colors as ints, and shininess, reflection and
 * transparency as doubles.
 */
namespace SelroLia.DOCs.Model.References.Materials
{
    public interface IVisualProperties
    {
        string Name { get; }
        int AmbientColor { get; }
        int DiffuseColor { get; }
        int SpecularColor { get; }
        int EmissiveColor { get; }
        double Shininess { get; }
        double Reflection { get; }
        double Transparency { get; }
    }
}
