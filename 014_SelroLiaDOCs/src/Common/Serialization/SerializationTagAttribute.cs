using System;

namespace SelroLia.DOCs.Common.Serialization
{
    /// <summary>
    /// The fixed number under which a member is written by the product's binary serializers,
    /// so members can be renamed or reordered without changing the stored form.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class SerializationTagAttribute : Attribute
    {
        public SerializationTagAttribute( int tag )
        {
            Tag = tag;
        }

        public int Tag { get; }
    }
}
