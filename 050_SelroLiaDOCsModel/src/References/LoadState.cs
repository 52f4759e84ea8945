/*
 * How much of a set is loaded: nothing, part of it, or all of it.
 */
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References
{
    public enum LoadState
    {
        NotLoaded,

        PartLoaded,

        Loaded
    }
}
