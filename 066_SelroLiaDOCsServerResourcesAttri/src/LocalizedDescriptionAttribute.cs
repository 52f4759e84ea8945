/*
 * Description attribute whose text comes from the resource string with the given key.
 */
using System;
using System.ComponentModel;

namespace SelroLia.DOCs.ServerResources.Attributes
{
    [AttributeUsage(AttributeTargets.All)]
    public class LocalizedDescriptionAttribute : DescriptionAttribute
    {
        /// <summary>
        /// The lookup happens once for each constructed attribute instance.
        /// </summary>
        public LocalizedDescriptionAttribute(string resourceName) : base(AttributeStrings.GetValueFromResources(resourceName))
        {
        }
    }
}
