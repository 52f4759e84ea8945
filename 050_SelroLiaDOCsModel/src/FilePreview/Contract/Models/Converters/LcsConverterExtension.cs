/*
 * Turns serialized local coordinate systems into LCS objects by converting the origin and the
 * three axis points, either singly or as a whole list that keeps input order.
 */
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.FilePreview.CADService;

namespace SelroLia.DOCs.Model.FilePreview.Contract.Models.Converters
{
    internal static class LcsConverterExtension
    {
        public static LCS ConvertToLcs(this LcsData lcsData)
        {
            // A null lcsData, or a null point inside it, throws when its members are read.
            return new LCS(lcsData.Name, lcsData.UniqueId)
            {
                Origin = lcsData.Origin.ConvertToPoint3D(),
                PointX = lcsData.PointX.ConvertToPoint3D(),
                PointY = lcsData.PointY.ConvertToPoint3D(),
                PointZ = lcsData.PointZ.ConvertToPoint3D(),
            };
        }

        public static LCSCollection ConvertToLCSCollection(this List<LcsData> lcsDatas)
        {
            var lcss = lcsDatas.Select(d => d.ConvertToLcs()).ToList();

            return new LCSCollection() { Collection = lcss };
        }
    }
}
