/*
 * Data contracts for saving reference data objects and for links between two objects; the link
 * type can also be written as XML. The save request and save result each wrap a
 * ReferenceDataObjectCollection. LinkInfo connects a parent object to an object and carries typed
 * parameters, which XML reaches only through SerializedParameters. ReplaceImported maps the link's
 * object and parameter ids to the new ids that an IImportContext recorded during an import.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Data
{
    [DataContract]
    public class ObjectSaveInfo
    {
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual ReferenceDataObjectCollection Objects { get; set; }
    }

    [DataContract]
    public class ObjectSaveResult
    {
        public ObjectSaveResult()
        {
            // The result starts with an empty collection, so callers can add objects without a
            // null check.
            Objects = new ReferenceDataObjectCollection();
        }

        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual ReferenceDataObjectCollection Objects { get; set; }
    }

    [DataContract]
    [XmlType("Link")]
    public class LinkInfo
    {
        public LinkInfo()
        {
            Parameters = new List<Parameter>();
        }
        /// <summary>
        /// parameterCount only sets the list's starting capacity; the list is still empty.
        /// </summary>
        public LinkInfo(int parameterCount)
        {
            Parameters = new List<Parameter>(parameterCount);
        }

        /// <summary>
        /// Each XmlArrayItem ties one concrete parameter type to an element name, for example
        /// Parameter&lt;int&gt; is written as &lt;Int32&gt;. The XML serializer cannot write a
        /// converted parameter whose type is not in this list.
        /// </summary>
        [XmlArray("Parameters")]
        [XmlArrayItem("Int32", typeof(Parameter<int>))]
        [XmlArrayItem("String", typeof(Parameter<string>))]
        [XmlArrayItem("Guid", typeof(Parameter<Guid>))]
        [XmlArrayItem("DateTime", typeof(Parameter<DateTime>))]
        [XmlArrayItem("Byte", typeof(Parameter<byte>))]
        [XmlArrayItem("Double", typeof(Parameter<double>))]
        [XmlArrayItem("Boolean", typeof(Parameter<bool>))]
        [XmlArrayItem("Single", typeof(Parameter<float>))]
        [XmlArrayItem("Decimal", typeof(Parameter<decimal>))]
        [XmlArrayItem("Int16", typeof(Parameter<Int16>))]
        [XmlArrayItem("Int64", typeof(Parameter<Int64>))]
        [XmlArrayItem("Blob", typeof(Parameter<byte[]>))]
        [XmlArrayItem("Null", typeof(NullParameter))]
        public List<Parameter> SerializedParameters
        {
            get
            {
                // An empty list is returned as the live Parameters instance. Otherwise every
                // parameter goes through CreateSerializableParameter into a new list, so edits to
                // that list do not reach Parameters.
                if (Parameters.Count == 0)
                    return Parameters;

                return Parameters.Select(p => p.CreateSerializableParameter()).ToList();
            }
            set => Parameters = value;
        }

        [DataMember(Order = 1, EmitDefaultValue = false)]
        [XmlIgnore]
        public virtual int Id { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        [XmlAttribute]
        public virtual Guid Guid { get; set; }

        [DataMember(Order = 3, EmitDefaultValue = false)]
        [XmlAttribute]
        public virtual int ParentId { get; set; }

        [DataMember(Order = 4, EmitDefaultValue = false)]
        [XmlAttribute]
        public virtual int ObjectId { get; set; }

        /// <summary>
        /// With DefaultValue(false), the XML serializer leaves out the IsMain attribute when it is
        /// false.
        /// </summary>
        [DataMember(Order = 5, EmitDefaultValue = false)]
        [System.ComponentModel.DefaultValue(false)]
        [XmlAttribute]
        public virtual bool IsMain { get; set; }

        [DataMember(Order = 6, EmitDefaultValue = false)]
        [XmlIgnore]
        public virtual List<Parameter> Parameters { get; set; }

        [DataMember(Order = 7, EmitDefaultValue = false)]
        [XmlIgnore]
        public virtual bool Deleted { get; set; }

        [DataMember(Order = 8, EmitDefaultValue = false)]
        [XmlIgnore]
        public virtual int ClienViewId { get; set; }

        [DataMember(Order = 9, EmitDefaultValue = false)]
        [XmlIgnore]
        public virtual int Version { get; set; }

        /// <summary>
        /// With DefaultValue(0), the XML serializer writes the attribute only when the value is not
        /// 0. The same holds for InsertedProductStructure.
        /// </summary>
        [DataMember(Order = 10, EmitDefaultValue = false)]
        [System.ComponentModel.DefaultValue(0)]
        [XmlAttribute]
        public virtual int ProductStructure { get; set; }

        [DataMember(Order = 11, EmitDefaultValue = false)]
        [System.ComponentModel.DefaultValue(0)]
        [XmlAttribute]
        public virtual int InsertedProductStructure { get; set; }

        [DataMember(Order = 12, EmitDefaultValue = false)]
        [XmlIgnore]
        public virtual int? OriginalLinkId { get; set; }

        /// <summary>
        /// Both ids must be non-zero on entry, or the method throws. Each id is replaced by its
        /// mapping in the given group. If either mapping is 0, the method returns false, but the
        /// ids have already been overwritten by then. Parameter ids are then remapped without a
        /// group; a missing parameter throws, and any parameters already remapped keep their new
        /// ids.
        /// </summary>
        public bool ReplaceImported(IImportContext context, int groupId)
        {
            if (ParentId == 0 || ObjectId == 0)
                throw new InvalidOperationException();

            ParentId = context.FindNewObject(ParentId, groupId, ImportedObjectType.Object);
            ObjectId = context.FindNewObject(ObjectId, groupId, ImportedObjectType.Object);

            if (ParentId == 0 || ObjectId == 0)
                return false;

            foreach (var parameter in Parameters)
            {
                // Ids from 2147483645 up to int.MaxValue (three values) are left unchanged; all
                // lower ids must have an import mapping.
                if (parameter.ParameterId < 2147483645)
                {
                    var newParameterId = context.FindNewObject(parameter.ParameterId, ImportedObjectType.Parameter);

                    if (newParameterId == 0)
                        throw new InvalidOperationException("Imported parameter not found");

                    parameter.ParameterId = newParameterId;
                }
            }

            return true;
        }

        /// <summary>
        /// After this, Parameters is null and is dropped from data-contract output.
        /// SerializedParameters and ReplaceImported both read Parameters, so a list must be
        /// assigned again before either is used.
        /// </summary>
        public void ClearParameters()
        {
            Parameters = null;
        }
    }
}
