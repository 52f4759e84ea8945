/*
 * Bit flags, so one value can combine events, for example Created | Deleted = 6.
 */
using System;

namespace SelroLia.DOCs.DatabaseObjects.ServerEvents
{
    [Flags]
    public enum ServerEventType
    {
        Changed = 1,
        Created = 2, 
        Deleted = 4,
        OnsetDate = 8, //наступление даты
    }
}
