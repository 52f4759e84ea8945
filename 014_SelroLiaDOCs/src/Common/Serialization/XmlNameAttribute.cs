using System;

namespace SelroLia.DOCs.Common.Serialization
{
    /// <summary>
    /// The external name under which a field (an enum member naming a data field) is written to
    /// and read from XML, so the member can be renamed without changing the stored form.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public sealed class XmlNameAttribute : Attribute
    {
        public XmlNameAttribute( string name )
        {
            Name = name;
        }

        public string Name { get; }
    }
}
