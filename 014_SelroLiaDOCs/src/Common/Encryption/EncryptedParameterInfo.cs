/*
 * Data-contract description of one encrypted parameter and the group that holds it: primary keys,
 * group type, captions, and table and field names. Instances are filled by constructor, by Assign
 * from another instance, or by Clone, which relies on the object-taking constructor calling
 * Assign. ToString builds readable text from the group type description and localized resource
 * formats.
 */
using System;
using System.Runtime.Serialization;
using System.Text;

using SelroLia.DOCs.Common.Resources;

namespace SelroLia.DOCs.Common.Encryption
{
    [DataContract]
    [Serializable]
    public class EncryptedParameterInfo : ICloneable
    {
        /// <summary>
        /// EmitDefaultValue false leaves zero keys, null strings and the default enum value out of
        /// the serialized form.
        /// </summary>
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual Int32 GroupPK { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual CommonParameterGroupType GroupType { get; set; }

        [DataMember(Order = 3, EmitDefaultValue = false)]
        public virtual String GroupCaption { get; set; }

        [DataMember(Order = 4, EmitDefaultValue = false)]
        public virtual String GroupTable { get; set; }


        [DataMember(Order = 5, EmitDefaultValue = false)]
        public virtual Int32 ParamPK { get; set; }

        [DataMember(Order = 6, EmitDefaultValue = false)]
        public virtual String ParamCaption { get; set; }

        [DataMember(Order = 7, EmitDefaultValue = false)]
        public virtual String ParamField { get; set; }

        public EncryptedParameterInfo() { }
        /// <summary>
        /// Copies from source through Assign; any source that is not an EncryptedParameterInfo
        /// leaves the cleared state.
        /// </summary>
        public EncryptedParameterInfo(Object source) { Assign(source); }

        public EncryptedParameterInfo(
            Int32 groupPK, CommonParameterGroupType groupType, string groupCaption, string groupTable,
            Int32 paramPK, string paramCaption, string paramField)
        {
            GroupPK = groupPK;
            GroupType = groupType;
            GroupCaption = groupCaption;
            GroupTable = groupTable;

            ParamPK = paramPK;
            ParamCaption = paramCaption;
            ParamField = paramField;
        }

        public void Clear()
        {
            GroupPK = default(Int32);
            // Reset uses Reference for the group type and empty strings, not null, for captions
            // and names.
            GroupType = CommonParameterGroupType.Reference;
            GroupCaption = string.Empty;
            GroupTable = string.Empty;

            ParamPK = default(Int32);
            ParamCaption = string.Empty;
            ParamField = string.Empty;
        }

        public void Assign(Object source)
        {
            // Assigning an object to itself returns before Clear, which would otherwise wipe the
            // very values to be copied.
            if (ReferenceEquals(this, source))
                return;

            Clear();

            if (source is EncryptedParameterInfo esource)
            {
                GroupPK = esource.GroupPK;
                GroupType = esource.GroupType;
                GroupCaption = esource.GroupCaption;
                GroupTable = esource.GroupTable;
                ParamPK = esource.ParamPK;
                ParamCaption = esource.ParamCaption;
                ParamField = esource.ParamField;
            }
        }

        /// <summary>
        /// Creates an instance of the runtime type through its object-taking constructor, so a
        /// derived class needs such a constructor for Clone to work.
        /// </summary>
        public virtual Object Clone() { return Activator.CreateInstance(GetType(), this); }

        private String DisplayString
        {
            get
            {
                var sb = new StringBuilder();

                // The type description prefix is always written. The length check below therefore
                // always passes, and the parameter label always starts a second line.
                sb.AppendFormat("{0}: ", EnumDescriptionConverter.GetEnumDescription(GroupType));
                if (!string.IsNullOrEmpty(GroupCaption)) sb.AppendFormat("'{0}' ", GroupCaption);
                // Resources.GroupTable and Resources.ParameterField are used as format strings
                // that receive the table or field name as argument 0.
                if (!string.IsNullOrEmpty(GroupTable)) sb.AppendFormat(Resources.Resources.GroupTable, GroupTable);

                if (sb.Length > 0)
                {
                    sb.AppendLine();
                    sb.Append(Resources.Resources.Parameter);
                }

                if (!string.IsNullOrEmpty(ParamCaption)) sb.AppendFormat("'{0}' ", ParamCaption);
                if (!string.IsNullOrEmpty(ParamField)) sb.AppendFormat(Resources.Resources.ParameterField, ParamField);

                if (sb.Length > 0) sb.AppendLine();

                return sb.ToString();
            }
        }

        public override string ToString() { return DisplayString; }
    }
}
