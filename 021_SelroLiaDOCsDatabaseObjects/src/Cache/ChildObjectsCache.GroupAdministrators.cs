/*
 * Declares a parameterless exception type that carries no message or extra data.
 */
using System;

namespace SelroLia.DOCs.DatabaseObjects.Cache
{
    public class GroupAdministratorsNotFoundException : Exception
    {
        public GroupAdministratorsNotFoundException()
        {
        }
    }
}
