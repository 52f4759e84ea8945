/*
 * Describes one table column for the schema model: name, type, size, nullability, defaults,
 * identity settings and sequence name, each written as an XML attribute. The DefaultValue
 * attributes let XmlSerializer omit any attribute whose value equals the stated default. Each
 * property initializer therefore has to match its attribute, so that an omitted attribute reads
 * back as the same value. Clone copies every property into a new instance.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Database.Structure.TableModel
{
    [DebuggerDisplay("'{Name}' {Type}({Length}/{Scale}) PK[{InPrimaryKey}] NL[{Nullable}]")]
    public class FieldInfo : ICloneable
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("InPrimaryKey")]
        [DefaultValue(false)]
        public bool InPrimaryKey { get; set; }

        [XmlAttribute("Type")]
        public ParameterTypeId Type { get; set; }

        /// <summary>
        /// -1 is both the initializer and the serializer default, so a new field and one read from
        /// XML without a Length attribute agree.
        /// </summary>
        [XmlAttribute("Length")]
        [DefaultValue(-1)]
        public int Length { get; set; } = -1;

        [XmlAttribute("Scale")]
        [DefaultValue(0)]
        public int Scale { get; set; }

        [XmlAttribute("Nullable")]
        [DefaultValue(false)]
        public bool Nullable { get; set; }

        [XmlAttribute("DefaultConstraint")]
        [DefaultValue(null)]
        public string DefaultConstraint { get; set; }

        [XmlAttribute("DefaultValue")]
        [DefaultValue(null)]
        public string DefaultValue { get; set; }

        [XmlAttribute("Identity")]
        [DefaultValue(false)]
        public bool Identity { get; set; }

        /// <summary>
        /// Identity defaults are maximum 0, minimum 1 and increment 1. Each initializer mirrors its
        /// DefaultValue attribute, which uses a long literal to match the property type.
        /// </summary>
        [XmlAttribute("IdentityMaxValue")]
        [DefaultValue(0L)]
        public long IdentityMaxValue { get; set; } = 0;

        [XmlAttribute("IdentityMinValue")]
        [DefaultValue(1L)]
        public long IdentityMinValue { get; set; } = 1;

        [XmlAttribute("IdentityIncrement")]
        [DefaultValue(1L)]
        public long IdentityIncrement { get; set; } = 1;

        [XmlAttribute("SequenceName")]
        public string SequenceName { get; set; }

        public override string ToString()
        {
            return Name;
        }

        #region ICloneable Members

        /// <summary>
        /// A member-wise copy of all thirteen properties; the string values are shared by
        /// reference.
        /// </summary>
        public object Clone()
        {
            return new FieldInfo
            {
                DefaultConstraint = DefaultConstraint,
                DefaultValue = DefaultValue,
                Identity = Identity,
                IdentityIncrement = IdentityIncrement,
                IdentityMaxValue = IdentityMaxValue,
                IdentityMinValue = IdentityMinValue,
                InPrimaryKey = InPrimaryKey,
                Length = Length,
                Name = Name,
                Nullable = Nullable,
                Scale = Scale,
                Type = Type,
                SequenceName = SequenceName
            };
        }

        #endregion
    }
}
