/*
 * Describes a generated parameter, whose calculation type, edit type and list type are fixed at
 * Static, AnyChangeDenied and None. Their setters discard whatever is assigned, whether by
 * deserialization or by Assign, so the getters cannot change. The parameter type is checked
 * against GeneratedParameterTypeValidator in the typed constructor and after Assign.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;

using System.Runtime.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Resources;
using System.Xml.Serialization;
using SelroLia.DOCs.ServerResources;

namespace SelroLia.DOCs.Data
{
    [DataContract, DebuggerDisplay("{GroupId}:{Key.Id} '{Caption}' ('{FieldName}') [{ParameterType}] [{SystemType}]")]
    public class GeneratedParameterInfo : ParameterInfo, ICloneable
    {
        /// <summary>
        /// Performs no type check, so ParameterType keeps whatever default the base gives it.
        /// </summary>
        public GeneratedParameterInfo()
        {
        }

        /// <summary>
        /// The check runs before the assignment, so an unsupported type throws and no instance is
        /// produced.
        /// </summary>
        public GeneratedParameterInfo(ParameterTypeId parameterTypeId)
        {
            GeneratedParameterTypeValidator.CheckGeneratedParameterType(parameterTypeId);
            ParameterType = parameterTypeId;
        }

        public GeneratedParameterInfo(object source) : base(source)
        {
        }

        [XmlIgnore]
        public override bool IsGenerated => true;

        [XmlIgnore]
        public override bool CanBeIndexed => true;

        [XmlIgnore]
        public override bool Encrypted => false;

        public override ParameterInfoType ParameterInfoType => ParameterInfoType.Generated;

        [DataMember(Order = 101, EmitDefaultValue = false), DefaultValue(ParameterCalculationType.Static), XmlAttribute]
        public override ParameterCalculationType CalculationType
        {
            get => ParameterCalculationType.Static;
            // Assigned values are ignored, so the getter always returns Static.
            set { }
        }

        [DataMember(Order = 102, EmitDefaultValue = false), DefaultValue(ParameterEditType.AnyChangeDenied), XmlAttribute]
        public override ParameterEditType EditType
        {
            get => ParameterEditType.AnyChangeDenied;
            set { }
        }

        [DataMember(Order = 103, EmitDefaultValue = false), DefaultValue(ParameterValueListType.None), XmlAttribute]
        public override ParameterValueListType ListType
        {
            get => ParameterValueListType.None;
            set { }
        }

        /// <summary>
        /// The check runs after the base copy so that it tests the type just copied in; on failure
        /// the object has already been overwritten.
        /// </summary>
        public override void Assign(object source)
        {
            base.Assign(source);

            GeneratedParameterTypeValidator.CheckGeneratedParameterType(ParameterType);
        }
    }
}
