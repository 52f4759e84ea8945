/*
 * Combines access-check switches as bit flags: Simple is 360 (256+64+32+8), Default adds
 * CheckStages and CheckInheritedLinks for 380, and Full adds IsAdmin for 381. IsAdmin is in Full
 * only, and bits 2 and 128 are unused.
 */
using System;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.AccessRights
{
    [Flags]
    internal enum AccessRightsOptions
    {
        None = 0,
        IsAdmin = 1,
        CheckInheritedLinks = 4,
        CheckAuthors = 8,
        CheckStages = 16,
        CheckReferences = 32,
        CheckObjects = 64,
        CheckCredentialAccess = 256,
        Simple = CheckCredentialAccess | CheckObjects | CheckReferences | CheckAuthors,
        Default = Simple | CheckStages | CheckInheritedLinks,
        Full = IsAdmin | Default,
    }
}
