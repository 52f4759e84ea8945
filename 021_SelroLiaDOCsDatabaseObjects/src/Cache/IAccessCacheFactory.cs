/*
 * Splits making an AccessCache from preparing it: CreateAccessCache returns an instance and
 * InitializeAccessCache takes one in, so a caller can create first and initialize afterwards.
 */
using System.Collections.Concurrent;

using Res = SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways.Parameters;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.DatabaseObjects.Cache
{
    internal interface IAccessCacheFactory
    {
        AccessCache CreateAccessCache();

        void InitializeAccessCache(AccessCache accessCache);
    }
}
