/*
 * Lists the nine shapes a 3D diagram marker can take, from Capsule at 0 to Star at 8.
 */
namespace SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram.Types.Model
{
    public enum Marker3DModelType
    {
        Capsule,
        Cone,
        Cube,
        Cylinder,
        Hexagon,
        Pyramid,
        RoundedCube,
        Sphere,
        Star
    }
}
