/*
 * Merges the resources-loaded notifications from a loader and an update helper into one public
 * event, raised with the owning ResourcesManager as sender. When the load kind is
 * WorkTimeManagersLoaded, the owner's visible areas are refreshed before any subscriber is
 * notified.
 */
using System;
using SelroLia.DOCs.Model.ProjectManagement;
using SelroLia.DOCs.References.Documents;
using SelroLia.DOCs.References.ProjectManagement;

namespace SelroLia.DOCs.Model.ResourcesUsed
{
    internal sealed class ResourcesLoadedEventManager
    {
        private readonly ResourcesManager _owner;

        public ResourcesLoadedEventManager(ResourcesManagerLoader loader, UsedResourceUpdateHelper updateHelper, ResourcesManager owner)
        {
            _owner = owner;
            // Both sources feed the same OnResourcesLoadedEvent, so subscribers cannot tell which
            // one fired.
            loader.OnResourcesLoadedEvent += Loader_OnResourcesLoadedEvent;
            updateHelper.OnResourcesLoadedEvent += UpdateHelper_OnResourcesLoadedEvent;
        }

        private void UpdateHelper_OnResourcesLoadedEvent(object sender, ResourcesLoadEventArgs e)
        {
            OnResourcesLoadedEvent(e);
        }

        private void Loader_OnResourcesLoadedEvent(object sender, ResourcesLoadEventArgs e)
        {
            OnResourcesLoadedEvent(e);
        }

        public event ResourcesManager.ResourcesLoadedEventHandler ResourcesLoadedEvent;

        private void OnResourcesLoadedEvent(ResourcesLoadEventArgs e)
        {
            if (e.ResourceLoad == ResourceLoadEnum.WorkTimeManagersLoaded)
            {
                // The refresh comes first, so handlers of WorkTimeManagersLoaded see areas that
                // are already refreshed.
                _owner.RefreshVisibleAreas();
            }

            ResourcesLoadedEvent?.Invoke(_owner, e);
        }
    }

    public class ResourcesLoadEventArgs : EventArgs
    {
        public ResourcesLoadEventArgs(ResourceLoadEnum resourceLoad)
        {
            ResourceLoad = resourceLoad;
        }

        public ResourceLoadEnum ResourceLoad { get; set; }
    }
}
