/*
 * Orders configuration keys by instance name, then by product name, both case-insensitive in the
 * current culture; a null key sorts before any non-null one.
 */
using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.InstanceFinder
{
    public class ConfigurationKeyInfoComparer :
        IComparer<ConfigurationKeyInfo>
    {
        public int Compare(ConfigurationKeyInfo x, ConfigurationKeyInfo y)
        {
            if (x == null)
                return y == null ? 0 : -1;
            if (y == null)
                return 1;
            // Instance names "Main" and "main" tie here, so product name decides.
            int result = string.Compare(x.InstanceName, y.InstanceName, StringComparison.CurrentCultureIgnoreCase);
            if (result != 0)
                return result;
            return string.Compare(x.ProductName, y.ProductName, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
