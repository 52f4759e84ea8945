using System;

namespace SelroLia.DOCs.DatabaseObjects.Cache
{
    /// <summary>
    /// Thrown when the evretro cannot be found.
    /// </summary>
    public class EvreTroNotFoundException : Exception
    {
        public EvreTroNotFoundException()
        {
        }
    }

    /// <summary>
    /// Thrown when the system access groups cannot be found.
    /// </summary>
    public class SystemAccessGroupsNotFoundException : Exception
    {
        public SystemAccessGroupsNotFoundException()
        {
        }
    }
}
