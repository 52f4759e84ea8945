/*
 * Class object variant that adds a reference id, with ReferenceClassId as an obsolete alias of the
 * base LinkedClassId. Clone goes through the copy constructor. During import,
 * GetExternalIdentifiers reports ReferenceId in slot 0 of the external lists, and ReplaceImported
 * maps it back through slot 0 of the external dictionaries.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class NomenclatureClassObject : ClassObject
	{
		public NomenclatureClassObject()
		{
            Rules = new List<NomenclatureRule>();
		}

        /// <summary>
        /// Copies ReferenceId on top of what the base copy constructor copies; Rules and
        /// LinkedInheritClasses are not copied here.
        /// </summary>
        protected NomenclatureClassObject(NomenclatureClassObject source) : base(source)
        {
            ReferenceId = source.ReferenceId;
        }

        [DataMember(Order = 100, EmitDefaultValue = false)]
        [System.ComponentModel.DefaultValue(0)]
        [XmlAttribute]
		public virtual int ReferenceId { get; set; }

        [System.ComponentModel.DefaultValue(0)]
        [XmlAttribute]
        [System.Obsolete]
		public int ReferenceClassId
        {
            get => LinkedClassId;
            set => LinkedClassId = value;
        }

        [DataMember(Order = 101, EmitDefaultValue = false)]
        [System.ComponentModel.DefaultValue(false)]
        [XmlAttribute]
        [System.Obsolete]
        public virtual bool LinkedInheritClasses { get; set; }

        [DataMember(Order = 102, EmitDefaultValue = false)]
        [XmlArray]
        [XmlArrayItem("Rule")]
        [System.Obsolete]
        public virtual List<NomenclatureRule> Rules { get; set; }

        public override ClassObject Clone()
        {
            return new NomenclatureClassObject(this);
        }

        public override void ReplaceImported(IImportContext context, IDictionary<int, int>[] external, ClassObject existingClassObject)
        {
            base.ReplaceImported(context, external, existingClassObject);

            // Non-positive ids are not mapped but negated, so -15 becomes 15 and 0 stays 0.
            if (ReferenceId <= 0)
            {
                ReferenceId = -ReferenceId;
                return;
            }

            // A positive id missing from external[0] becomes 0.
            ReferenceId = external[0].TryGetValue(ReferenceId, out int oldId) ? oldId : 0;
        }

		public override void GetExternalIdentifiers(List<int>[] external)
		{
            external[0].Add(ReferenceId);
		}
	}
}
