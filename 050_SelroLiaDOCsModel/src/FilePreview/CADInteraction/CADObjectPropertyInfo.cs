/*
 * Describes one property of a CAD object: a required name and description, a data type, an
 * optional unit and an untyped value. Equality and hashing use only the name, so instances that
 * differ in description, unit or value count as equal.
 */
using System;
using SelroLia.DOCs.Common.Helpers;

namespace SelroLia.DOCs.Model.FilePreview.CADInteraction
{
    /// <summary>
    /// Описывает данные об свойстве объекта ЖЦИ
    /// </summary>
    [Serializable]
    public class CADObjectPropertyInfo
    {
        /// <summary>
        /// Throws ArgumentException for a null, empty or whitespace name or description. The check
        /// also keeps GetHashCode from getting a null Name.
        /// </summary>
        public CADObjectPropertyInfo(string name, string description, CADObjectPropertiesTypes dataType)
        {
            if(String.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("name");
            }

            if(String.IsNullOrWhiteSpace(description))
            {
                throw new ArgumentException("description");
            }

            Name = name;
            Description = description;
            DataType = dataType;
        }

        public string Name { get; private set; }
        public string Description { get; private set; }
        public string MeasureUnit { get; set; }
        public CADObjectPropertiesTypes DataType { get; private set; }
        public object Value { get; set; }

        public override bool Equals(object obj)
        {
            if(obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            CADObjectPropertyInfo otherInfo = (CADObjectPropertyInfo)obj;

            // String.Compare with two arguments is culture-sensitive and case-sensitive, so "Len"
            // and "len" are not equal.
            return String.Compare(Name, otherInfo.Name) == 0;
        }

        public override int GetHashCode()
        {
            // Mixes the runtime type into the hash, which matches Equals rejecting objects of a
            // different type.
            return Name.GetHashCode() ^ this.GetType().GetHashCode();
        }

        public override string ToString()
        {
            return String.Format("{0}: {1}", Name, Description);
        }
    }
}
