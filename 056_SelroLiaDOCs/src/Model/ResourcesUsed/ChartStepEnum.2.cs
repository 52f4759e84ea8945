/*
 * Lists chart time steps from hour to year, with None for no step. Each value carries a
 * ResourceKeyDescription attribute that names the Texts type, the Texts resource key for that step
 * and Texts.ResourceDescription.
 */
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Resources.ProjectManagement;
using static SelroLia.DOCs.Common.Extensions.AdvancedEnumsExtensions;

namespace SelroLia.DOCs.Model.ResourcesUsed
{
    public enum ChartStepEnum
    {
        /// <summary>
        /// None is -1, so the real steps run from 0 for Hour to 5 for Year, in order of increasing
        /// length.
        /// </summary>
        [ResourceKeyDescription(typeof(Texts), nameof(Texts.WithoutStep), nameof(Texts.ResourceDescription))]
        None = -1,

        [ResourceKeyDescription(typeof(Texts), nameof(Texts.Hour), nameof(Texts.ResourceDescription))]
        Hour = 0,

        [ResourceKeyDescription(typeof(Texts), nameof(Texts.Day), nameof(Texts.ResourceDescription))]
        Day = 1,

        [ResourceKeyDescription(typeof(Texts), nameof(Texts.Week), nameof(Texts.ResourceDescription))]
        Week = 2,

        /// <summary>
        /// The member is named Mounth, but its attribute uses the Texts.Month key.
        /// </summary>
        [ResourceKeyDescription(typeof(Texts), nameof(Texts.Month), nameof(Texts.ResourceDescription))]
        Mounth = 3,

        [ResourceKeyDescription(typeof(Texts), nameof(Texts.Quarter), nameof(Texts.ResourceDescription))]
        Quarter = 4,

        [ResourceKeyDescription(typeof(Texts), nameof(Texts.Year), nameof(Texts.ResourceDescription))]
        Year = 5
    }
}
