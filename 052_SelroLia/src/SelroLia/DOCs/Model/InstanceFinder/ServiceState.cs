/*
 * Lists the lifecycle states a service can be in, each tied to text for display. Running, Stopped
 * and Paused name only a key in the Texts resource class through ResourceKeyDescription, while the
 * four pending states also carry a fixed English Description.
 */
using System.ComponentModel;

using static SelroLia.DOCs.Common.Extensions.AdvancedEnumsExtensions;
using SelroLia.DOCs.Model.InstanceFinder.Resources;

namespace SelroLia.DOCs.Model.InstanceFinder
{
    public enum ServiceState
    {
        /// <summary>
        /// None is the default value 0 and carries only a Description, with no resource key.
        /// </summary>
        [Description("")]
        None = 0,

        [ResourceKeyDescription(typeof(Texts), nameof(Texts.ServiceRunning), nameof(Texts.ResourceDescription))]
        Running = 1,


        [ResourceKeyDescription(typeof(Texts), nameof(Texts.ServiceStopped), nameof(Texts.ResourceDescription))]
        Stopped = 2,


        [ResourceKeyDescription(typeof(Texts), nameof(Texts.ServicePaused), nameof(Texts.ResourceDescription))]
        Paused = 3,


        /// <summary>
        /// Pending states carry both attributes, so code reading either kind of description finds
        /// text.
        /// </summary>
        [Description("Start Pending")]
        [ResourceKeyDescription(typeof(Texts), nameof(Texts.ServiceStartPending), nameof(Texts.ResourceDescription))]
        StartPending = 4,


        [Description("Stop Pending")]
        [ResourceKeyDescription(typeof(Texts), nameof(Texts.ServiceStopPending), nameof(Texts.ResourceDescription))]
        StopPending = 5,


        [Description("Continue Pending")]
        [ResourceKeyDescription(typeof(Texts), nameof(Texts.ServiceContinuePending), nameof(Texts.ResourceDescription))]
        ContinuePending = 6,


        [Description("Pause Pending")]
        [ResourceKeyDescription(typeof(Texts), nameof(Texts.ServicePausePending), nameof(Texts.ResourceDescription))]
        PausePending = 7,
    }
}
