/*
 * Trigger timing, DDL or DML kind, and DML events; the events are power-of-two flags, so Insert |
 * Update is 3.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Database.Structure
{
    public enum TriggerExecutionOrder
    {
        For,
        After,
        InsteadOf

    }

    public enum TriggerType
    {
        DDL,
        DML
    }

    [Flags]
    public enum TriggerDMLType
    {
        Insert = 0x01,
        Update = 0x02,
        Delete = 0x04
    }
}
