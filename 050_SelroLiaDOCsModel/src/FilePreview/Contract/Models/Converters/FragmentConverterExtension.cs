/*
 * Rebuilds a fragment collection from serialized fragment data, keeping only the name and unique
 * id of each 2D and 3D entry.
 */
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.FilePreview.CADService;

namespace SelroLia.DOCs.Model.FilePreview.Contract.Models.Converters
{
    internal static class FragmentConverterExtension
    {
        public static FragmentCollection ConvertToFragmentCollection(this List<FragmentData> fragmentDatas)
        {
            var fragments2D = fragmentDatas.OfType<Fragment2DData>().Select(d => new Fragment2D(d.Name, d.UniqueId));
            var fragments3D = fragmentDatas.OfType<Fragment3DData>().Select(d => new Fragment3D(d.Name, d.UniqueId));
            var collection = new List<Fragment>();

            // The result lists all 2D fragments before all 3D ones; other subtypes and null
            // entries are skipped.
            collection.AddRange(fragments2D);
            collection.AddRange(fragments3D);

            return new FragmentCollection() { Collection = collection };
        }
    }
}
