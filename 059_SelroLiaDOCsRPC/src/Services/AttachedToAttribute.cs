/*
 * Method-only attribute carrying a Name string, stored as given with no check for null or empty.
 */
using System;

namespace SelroLia.DOCs.RPC.Services
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class AttachedToAttribute : Attribute
    {
        public AttachedToAttribute(string name)
        {
            this.Name = name;
        }

        public string Name { get; }
    }
}
