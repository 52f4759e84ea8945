/*
 * Turns hierarchy link changes from a reference gateway into HierarchyItems notifications sent
 * through NotificationManager.NotifyParent. Each notification carries the gateway's master group
 * key id, the link's object and parent ids, a change kind and the gateway's client view id. The
 * single-record methods differ only in the ChangeType they pass. Each plural method calls its
 * single-record counterpart once per link, in enumeration order.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.ReferenceHierarchy
{
    internal static class ReferenceHierarchyNotifier
    {
        public static void NotifyAddRecord(
            ComplexHierarchyReferenceGateway gateway,
            HierarchyLinkData link)
        {
            // The master group key must be a PrimaryKey, or this cast throws InvalidCastException
            // before anything is sent.
            NotificationManager.NotifyParent(
                NotificationType.HierarchyItems,
                ((PrimaryKey)gateway.MasterGroup.Key).Id,
                link.ObjectId,
                link.ParentId,
                ChangeType.Added,
                gateway.ClientViewId);
        }

        public static void NotifyAddRecords(
            ComplexHierarchyReferenceGateway gateway,
            IEnumerable<HierarchyLinkData> links)
        {
            // An empty sequence sends nothing, while a null sequence throws before any
            // notification.
            foreach (var link in links)
            {
                NotifyAddRecord(gateway, link);
            }
        }

        public static void NotifyChangeRecord(
            ComplexHierarchyReferenceGateway gateway,
            HierarchyLinkData link)
        {
            NotificationManager.NotifyParent(
                NotificationType.HierarchyItems,
                ((PrimaryKey)gateway.MasterGroup.Key).Id,
                link.ObjectId,
                link.ParentId,
                ChangeType.Changed,
                gateway.ClientViewId);
        }

        public static void NotifyChangeRecords(
            ComplexHierarchyReferenceGateway gateway,
            IEnumerable<HierarchyLinkData> links)
        {
            foreach (var link in links)
            {
                // If one notification throws, the loop stops: earlier links stay notified and
                // later links get no notification.
                NotifyChangeRecord(gateway, link);
            }
        }

        public static void NotifyDeleteRecord(
            ComplexHierarchyReferenceGateway gateway,
            HierarchyLinkData link)
        {
            NotificationManager.NotifyParent(
                NotificationType.HierarchyItems,
                ((PrimaryKey)gateway.MasterGroup.Key).Id,
                link.ObjectId,
                link.ParentId,
                ChangeType.Deleted,
                gateway.ClientViewId);
        }

        public static void NotifyDeleteRecords(
            ComplexHierarchyReferenceGateway gateway,
            IEnumerable<HierarchyLinkData> links)
        {
            foreach (var link in links)
            {
                NotifyDeleteRecord(gateway, link);
            }
        }
    }
}
