/*
 * Picks the CAD window mode that ITFlexCadFilePreview.ShowFile takes: Auto, 3D or 2D.
 */
namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    public enum SelroLiaCadWindowType
    {
        Auto,
        ThreeD,
        TwoD
    }
}
