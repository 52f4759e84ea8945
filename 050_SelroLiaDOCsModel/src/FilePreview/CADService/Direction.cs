/*
 * Names the three axes X, Y and Z, valued 0 to 2.
 */
namespace SelroLia.DOCs.Model.FilePreview.CADService
{
    public enum Direction
    {
        X, Y, Z
    }
}
