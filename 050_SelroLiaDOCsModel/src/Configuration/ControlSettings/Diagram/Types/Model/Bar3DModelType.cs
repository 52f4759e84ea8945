namespace SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram.Types.Model
{
    /// <summary>
    /// Lists the five shapes a 3D diagram bar can take.
    /// </summary>
    public enum Bar3DModelType
    {
        Box,
        Cone,
        Cylinder,
        Hexagon,
        Pyramid
    }
}
