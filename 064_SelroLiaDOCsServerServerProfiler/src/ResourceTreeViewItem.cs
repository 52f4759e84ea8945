/*
 * Shows one locked resource of a deadlock. Description combines a lock-type label, the resource
 * name and optional details. Read adds child groups for the processes that own the lock and the
 * processes waiting on it.
 */
using System.Linq;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.DatabaseToolkit.Deadlocks;
using SelroLia.DOCs.ServerProfiler.UI;

namespace SelroLia.DOCs.Server.ServerProfiler.UI
{
    public class ResourceTreeViewItem : TreeViewItemBase
    {
        public ItemLock Resource { get; set; }

        public override string Description
        {
            get
            {
                if (Resource == null)
                    return string.Empty;

                string lockType = GetLockTypeDescription(Resource.ItemLockType);

                // For a resource named N with details D this yields "[type] N (D)"; with empty
                // details the trailing parenthesis is left out.
                string description = $"[{lockType}] {Resource.Name}";
                
                string resourceDetails = Resource.Details;
                if (!string.IsNullOrEmpty(resourceDetails))
                    description += $" ({resourceDetails})";

                return description;
            }
            set { }
        }

        public override void Read()
        {
            base.Read();

            // Rebuilt on each Read, so a null Resource leaves no children.
            Items = new System.Collections.ObjectModel.ObservableCollection<TreeViewItemBase>();

            if (Resource == null)
                return;

            if (Resource.OwnerProcesses != null && Resource.OwnerProcesses.Any())
            {
                // Owners are added before waiters, so the owners group comes first when both
                // exist.
                var ownersItem = TreeViewItemsFactory.CreateTreeViewItem<DeadlockProcessesTreeViewItem>(Resource.OwnerProcesses, this);
                // Set after creation, replacing the group's default label.
                ownersItem.Description = Properties.Resources.ProcessOwners;
                Items.Add(ownersItem);
            }

            if (Resource.WaiterProcesses != null && Resource.WaiterProcesses.Any())
            {
                // A null or empty waiter list adds no group.
                var waitesItem = TreeViewItemsFactory.CreateTreeViewItem<DeadlockProcessesTreeViewItem>(Resource.WaiterProcesses, this);
                waitesItem.Description = Properties.Resources.ProcessWaiters;
                Items.Add(waitesItem);
            }
        }

        private static string GetLockTypeDescription(ItemLockType itemLockType)
        {
            string lockType;
            // Four lock types map to localized resource strings.
            switch (itemLockType)
            {
                case ItemLockType.FileLock:
                    lockType = Properties.Resources.lockTypeFile;
                    break;
                case ItemLockType.PageLock:
                    lockType = Properties.Resources.lockTypePage;
                    break;
                case ItemLockType.KeyLock:
                    lockType = Properties.Resources.lockTypeKey;
                    break;
                case ItemLockType.RidLock:
                    lockType = Properties.Resources.lockTypeRid;
                    break;
                default:
                    // Lock types without their own resource string use the enum's text in upper
                    // case.
                    lockType = itemLockType.EnumToString().ToUpper();
                    break;
            }

            return lockType;
        }
    }
}
