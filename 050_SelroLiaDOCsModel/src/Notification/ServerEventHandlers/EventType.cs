/*
 * Kinds of server event as bit flags: Undefined is 0 and the others are 1, 2, 4 and 8, so a value
 * can combine several kinds.
 */
using System;
using SelroLia.DOCs.Common.Localization;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Notification.ServerEventHandlers
{
    [Flags]
    public enum EventType
    {
        Undefined = 0,
        Changed = 1 << 0,
        Created = 1 << 1,
        Deleted = 1 << 2,
        OnsetDate = 1 << 3
    }
}
