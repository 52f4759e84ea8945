/*
 * Wraps one record of the labels reference as typed properties. Time, name and comment are read
 * and written through the object's indexer, keyed by the GUIDs in Fields, while the image can only
 * be read, as the object linked under Fields.Image.
 */
using System;

using SelroLia.DOCs.Model.References.Icons;

namespace SelroLia.DOCs.Model.References.Projects
{
    public class LabelReferenceObject : SpecialReferenceObject<LabelsReference>
    {
        public static class Fields
        {
            public static readonly Guid Time = new Guid( "DF6A5C5F-BEA7-4611-BAD2-91507279C8A9" );
            public static readonly Guid Name = new Guid( "5ECEF43E-8125-4C57-923F-A73BCB7F0E29" );
            public static readonly Guid Comment = new Guid( "61D591F7-8A43-49A2-874A-B8961482B009" );
            public static readonly Guid Image = new Guid( "A3D1A03B-B602-43FA-82EC-8C7AFD9D0D34" );
        }

        internal LabelReferenceObject( LabelsReference reference )
            : base( reference )
        {
        }

        public DateTime Time
        {
            get => this[Fields.Time].GetDateTime();
            set => this[Fields.Time].Value = value;
        }

        public String Name
        {
            get => this[Fields.Name].ToString();
            set => this[Fields.Name].Value = value;
        }

        public String Comment
        {
            get => this[Fields.Comment].ToString();
            set => this[Fields.Comment].Value = value;
        }

        public ImageReferenceObject ImageObject
        {
            // The as-cast gives null when the object returned for Fields.Image is not an
            // ImageReferenceObject, so callers must allow for a missing image.
            get => GetObject( Fields.Image ) as ImageReferenceObject;
        }
    }
}
