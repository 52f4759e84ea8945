/*
 * Copies serialized 2D and 3D point coordinates into new point objects, component by component; a
 * null input throws when its X is read.
 */
using SelroLia.DOCs.Model.FilePreview.CADService;

namespace SelroLia.DOCs.Model.FilePreview.Contract.Models.Converters
{
    internal static class PointDataConverterExtension
    {
        public static Point2D ConvertToPoint2D(this Point2DData point2DData)
        {
            return new Point2D(point2DData.X, point2DData.Y);
        }

        public static Point3D ConvertToPoint3D(this Point3DData point3DData)
        {
            return new Point3D(point3DData.X, point3DData.Y, point3DData.Z);
        }
    }
}
